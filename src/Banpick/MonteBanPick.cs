/*
 * Recommends bans and picks during a draft by running random playouts and then a game-tree search
 * over them. Draft state is kept as champion indexes: each side's picks, the bans, and a separate
 * remaining pool per side, which bans and picks update. MonteCarlo runs up to K random completions
 * through Search, stores them as paths in a Trie, and runs alpha-beta Minimax over that trie for
 * each candidate move. Leaves are scored by GetWeightDiff, which first assigns each side's
 * champions to its players in the best order found by trying permutations. GetNowTurn finds whose
 * move it is from the rule's turn table, using the number of moves made so far.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Banpick
{
    public class MonteBanPick : IBanPick
    {
        /// <summary>
        /// Players are kept in the order Add received them. The i-th champion of a pick list is
        /// paired with the i-th player of that side.
        /// </summary>
        readonly List<AthleteCache> Blue = new List<AthleteCache>();

        readonly List<AthleteCache> Red = new List<AthleteCache>();

        readonly List<int> BluePick = new List<int>();

        readonly List<int> RedPick = new List<int>();

        readonly List<int> Banned = new List<int>();

        readonly List<int> Champions;

        /// <summary>
        /// Champions blue may still take. BlueBan removes a champion from this pool only, while
        /// Ban, GlobalBan and Pick remove it from both pools.
        /// </summary>
        readonly List<int> BlueRemains;

        readonly List<int> RedRemains;

        readonly INewNetwork Network;

        readonly RandomWrapper Rnd;

        /// <summary>
        /// Number of playouts per recommendation; a k of 0 becomes 1000.
        /// </summary>
        readonly int K;

        readonly int Rule;

        /// <summary>
        /// Global bans are stored in Banned but subtracted in GetNowTurn, so they don't use up a
        /// slot of the turn table.
        /// </summary>
        int GlobalBanCount = 0;

        GameConfig Config;
        Strategy BlueStrategy;
        Strategy RedStrategy;

        public MonteBanPick(INewNetwork network, GameConfig config, int patch, RandomWrapper rnd, int rule, int k = 100000)
        {
            Network = network;

            // Champions are tracked by their config index, not by name.
            Champions = config.GetChampionsByPatch(patch).Select(info => config.GetChampionIndex(info.Name)).ToList();

            BlueRemains = new List<int>(Champions);
            RedRemains = new List<int>(Champions);
            Config = config;
            K = k;
            if (K == 0) K = 1000;
            Rule = rule;

            Rnd = rnd;
        }

        public void SetStrategy(Strategy blue, Strategy red)
        {
            BlueStrategy = blue;
            RedStrategy = red;
        }

        public void ApplyRandomWeight(RangeInfo range)
        {

        }

        public void Add(Athlete athlete, TeamType team)
        {
            if (team == TeamType.Blue)
                Blue.Add(new AthleteCache(athlete));
            else
                Red.Add(new AthleteCache(athlete));
        }

        public void Ban(ChampionInfo champ)
        {
            int champIdx = Config.GetChampionIndex(champ.Name);

            Banned.Add(champIdx);
            BlueRemains.Remove(champIdx);
            RedRemains.Remove(champIdx);
        }

        public void GlobalBan(ChampionInfo champ)
        {
            int champIdx = Config.GetChampionIndex(champ.Name);

            Banned.Add(champIdx);
            BlueRemains.Remove(champIdx);
            RedRemains.Remove(champIdx);
            GlobalBanCount++;
        }

        public void BlueBan(ChampionInfo champ)
        {
            int champIdx = Config.GetChampionIndex(champ.Name);
            BlueRemains.Remove(champIdx);
        }
        
        public void RedBan(ChampionInfo champ)
        {
            int champIdx = Config.GetChampionIndex(champ.Name);
            RedRemains.Remove(champIdx);
        }

        public List<PickInfo> GetBest(TeamType team, bool rev = false)
        {
            // Works on copies so the ordering search can't change the stored pick lists, then
            // pairs player i with the i-th champion of the best order.
            var players = team == TeamType.Blue ? Blue : Red;
            List<int> myPicked = team == TeamType.Blue ? BluePick : RedPick;
            List<int> enemyPicked = team == TeamType.Blue ? RedPick : BluePick;

            List<int> best = GetBest(team, new List<int>(myPicked), new List<int>(enemyPicked));

            List<PickInfo> res = new List<PickInfo>();
            for (int i = 0; i < best.Count; i++)
                res.Add(new PickInfo(players[i], best[i]));
            
            return res;
        }

        /// <summary>
        /// Tries every permutation of my picks, or take random ones, and keeps the order with the
        /// best ScoreSum against the fixed enemy picks. Red under a model other than Network takes
        /// the minimum instead of the maximum.
        /// </summary>
        List<int> GetBest(TeamType team, List<int> myPicked, List<int> enemyPicked, int take = -1)
        {
            List<List<int>> ordered = GetPermutations(myPicked, take);

            if ((Network is Network) || team == TeamType.Blue)
            {
                return ordered.MaxBy(c => ScoreSum(team, c, enemyPicked));
            }
            else
            {
                return ordered.MinBy(c => ScoreSum(team, c, enemyPicked));
            }
        }
        
        public void Pick(ChampionInfo champ, TeamType team, Athlete athlete)
        {
            int champIdx = Config.GetChampionIndex(champ.Name);

            if (team == TeamType.Blue)
                BluePick.Add(champIdx);
            else
                RedPick.Add(champIdx);

            BlueRemains.Remove(champIdx);
            RedRemains.Remove(champIdx);
        }
        
        /// <summary>
        /// Draws from the picking side's own pool.
        /// </summary>
        public ChampionInfo RandomPick(TeamType team)
        {
            int idx = ((team == TeamType.Blue) ? BlueRemains : RedRemains).RandomSelect(Rnd);
            return Config.GetChampion(idx);
        }
        
        /// <summary>
        /// A ban is drawn from the opposing side's pool, that is, from the champions the other team
        /// could still pick.
        /// </summary>
        public ChampionInfo RandomBan(TeamType team)
        {
            int idx = ((team == TeamType.Blue) ? RedRemains : BlueRemains).RandomSelect(Rnd);
            return Config.GetChampion(idx);
        }
        
        /// <summary>
        /// Bans and picks share MonteCarlo, which works out from the draft state whether the next
        /// move is a ban or a pick.
        /// </summary>
        public ChampionInfo RecommendBan(TeamType team, bool isPlayer, float timeLimit, bool rev)
        {
            return MonteCarlo(isPlayer, timeLimit, rev);
        }
        
        public ChampionInfo RecommendPick(TeamType team, bool isPlayer, float timeLimit, bool rev)
        {
            return MonteCarlo(isPlayer, timeLimit, rev);
        }

        ChampionInfo MonteCarlo(bool isPlayer, float timeLimit, bool rev)
        {
            // The search works on these copies, so the live draft is never changed.
            var clonedBlue = new List<int>(BluePick);
            var clonedRed = new List<int>(RedPick);
            var clonedBan = new List<int>(Banned);
            var clonedBlueRemain = new List<int>(BlueRemains);
            var clonedRedRemain = new List<int>(RedRemains);

            var (turn, _, isPick) = GetNowTurn(clonedBlue, clonedRed, clonedBan);

            int choice = -1;
            // Starts at the worst value for the chooser: the player maximizes and the other side
            // minimizes.
            float scoreSum = isPlayer ? float.NegativeInfinity : float.PositiveInfinity;

            Trie trie = new Trie();

            DateTime start = DateTime.Now;
            // Each playout gets fresh copies of the pick and ban lists because Search appends its
            // moves to them. The clock is checked every 100 playouts, and a negative timeLimit
            // turns the limit off.
            for (int i = 0; i < K; i++)
            {
                // Search runs from the mover's view for the player and from the opponent's view
                // otherwise, which changes the pool each side draws from.
                var ord = Search(clonedBlueRemain, clonedRedRemain, isPlayer ? turn : turn.Enemy(), new List<int>(clonedBlue), new List<int>(clonedRed), new List<int>(clonedBan));
                trie.Add(ord);
                
                if (i % 100 == 0 && timeLimit >= 0)
                {
                    if ((DateTime.Now - start).TotalSeconds > timeLimit)
                        break;
                }
            }

            var remainChamp = turn == TeamType.Blue ? clonedBlueRemain : clonedRedRemain;
            for (int i = 0; i < remainChamp.Count; i++)
            {
                // Only candidates that appeared as a first move in some playout are evaluated;
                // GetNode returns -1 for the rest.
                var node = trie.GetNode(remainChamp[i]);
                if (node == -1)
                    continue;

                // The candidate is applied, evaluated and undone in place, so SearchRemove must
                // run before the next candidate is tried.
                SearchAdd(remainChamp[i], turn, isPick, clonedBlue, clonedRed, clonedBan);
                
                // rev flips whether the search maximizes at the root.
                float res = Minimax(turn, trie, node, clonedBlue, clonedRed, clonedBan, float.NegativeInfinity, float.PositiveInfinity, rev ? !isPlayer : isPlayer);

                SearchRemove(turn, isPick, clonedBlue, clonedRed, clonedBan);

                if (isPlayer)
                {
                    if (scoreSum < res)
                    {
                        scoreSum = res;
                        choice = remainChamp[i];
                    }
                }
                else
                {
                    if (scoreSum > res)
                    {
                        scoreSum = res;
                        choice = remainChamp[i];
                    }
                }
            }

            return Config.GetChampion(choice);
        }

        /// <summary>
        /// A ban goes to the ban list whatever the turn; a pick goes to the side that is moving.
        /// </summary>
        void SearchAdd(int c, TeamType turn, bool isPick, List<int> blue, List<int> red, List<int> ban)
        {
            if (isPick == false)
            {
                ban.Add(c);
            }
            else
            {
                if (turn == TeamType.Blue)
                    blue.Add(c);
                else
                    red.Add(c);
            }
        }

        /// <summary>
        /// Undoes SearchAdd by dropping the last entry of the same list, so calls must nest in
        /// last-in-first-out order.
        /// </summary>
        void SearchRemove(TeamType turn, bool isPick, List<int> blue, List<int> red, List<int> ban)
        {
            if (isPick == false)
            {
                ban.RemoveAt(ban.Count - 1);
            }
            else
            {
                if (turn == TeamType.Blue)
                    blue.RemoveAt(blue.Count - 1);
                else
                    red.RemoveAt(red.Count - 1);
            }
        }

        /// <summary>
        /// Walks only the trie branches seen in playouts, applying each move in place and undoing
        /// it after the recursive call returns.
        /// </summary>
        float Minimax(TeamType team, Trie trie, int node, List<int> blue, List<int> red, List<int> ban, float alpha, float beta, bool maximize)
        {
            var (turn, slot, isPick) = GetNowTurn(blue, red, ban);
            // The second value is the number of moves left; zero means the draft is complete, so
            // the leaf is scored from team's view.
            if (slot == 0)
            {
                return GetWeightDiff(team, team == TeamType.Blue ? blue : red, team == TeamType.Blue ? red : blue);
            }

            if (maximize)
            {
                float maxEval = float.NegativeInfinity;
                foreach(var next in trie.GetNext(node))
                {
                    int nextIdx = next.Item1;
                    int champ = next.Item2;

                    SearchAdd(champ, turn, isPick, blue, red, ban);

                    var nextTurn = GetNowTurn(blue, red, ban).Item1;
                    // maximize flips only when the side to move changes, because a turn table can
                    // give one side consecutive moves.
                    float eval = Minimax(team, trie, nextIdx, blue, red, ban, alpha, beta, nextTurn == turn ? maximize : !maximize);

                    SearchRemove(turn, isPick, blue, red, ban);
                    
                    maxEval = UnityEngine.Mathf.Max(maxEval, eval);
                    // Alpha-beta cut: once alpha reaches beta, the minimizing caller won't choose
                    // this branch, so the remaining siblings are skipped.
                    alpha = UnityEngine.Mathf.Max(alpha, maxEval);
                    if (alpha >= beta)
                        break;
                }

                return maxEval;
            }
            else
            {
                float minEval = float.PositiveInfinity;
                foreach (var next in trie.GetNext(node))
                {
                    int nextIdx = next.Item1;
                    int champ = next.Item2;
                    SearchAdd(champ, turn, isPick, blue, red, ban);

                    var nextTurn = GetNowTurn(blue, red, ban).Item1;
                    float eval = Minimax(team, trie, nextIdx, blue, red, ban, alpha, beta, nextTurn == turn ? maximize : !maximize);

                    SearchRemove(turn, isPick, blue, red, ban);

                    minEval = UnityEngine.Mathf.Min(minEval, eval);
                    beta = UnityEngine.Mathf.Min(beta, minEval);
                    if (beta <= alpha)
                        break;
                }
                return minEval;
            }
        }

        /// <summary>
        /// Plays the draft to its end at random and returns the chosen indexes in order, which
        /// Trie.Add records as one path. Own picks are random draws from myRemain. Own bans and
        /// enemy picks walk the shuffled enemyRemain, and enemy bans walk myRemain, so each side
        /// bans from the other's pool.
        /// </summary>
        List<int> Search(List<int> blueRemain, List<int> redRemain, TeamType myTeam, List<int> blue, List<int> red, List<int> ban)
        {
            List<int> myRemain = new List<int>();
            List<int> enemyRemain = new List<int>();

            if (myTeam == TeamType.Blue)
            {
                for (int i = 0; i < blueRemain.Count; i++)
                    myRemain.Add(blueRemain[i]);

                for (int i = 0; i < redRemain.Count; i++)
                    enemyRemain.Add(redRemain[i]);
            }
            else
            {
                for (int i = 0; i < blueRemain.Count; i++)
                    enemyRemain.Add(blueRemain[i]);

                for (int i = 0; i < redRemain.Count; i++)
                    myRemain.Add(redRemain[i]);
            }

            Rnd.Shuffle(myRemain);
            Rnd.Shuffle(enemyRemain);

            // Shared by both pools so no champion is chosen twice in one playout; champion indexes
            // must be below 40.
            bool[] used = new bool[40];

            List<int> ord = new List<int>();
            int enemyRemainPtr = 0, myRemainPtr = 0;

            while (true)
            {
                var (turn, movesLeft, isPick) = GetNowTurn(blue, red, ban);
                if (movesLeft == 0)
                    break;

                if (turn == myTeam)
                {
                    if (isPick == true)
                    {
                        // Redraws until it hits an unused champion; the shuffled order matters
                        // only for the pointer walks.
                        int pick = myRemain.RandomSelect(Rnd);

                        while (used[pick] == true)
                        {
                            pick = myRemain.RandomSelect(Rnd);
                        }
                        used[pick] = true;

                        SearchAdd(pick, turn, isPick, blue, red, ban);

                        ord.Add(pick);
                    }
                    else
                    {
                        // The pointer only moves forward, skipping champions already taken in this
                        // playout.
                        while (used[enemyRemain[enemyRemainPtr]] == true)
                            enemyRemainPtr++;
                        used[enemyRemain[enemyRemainPtr]] = true;

                        SearchAdd(enemyRemain[enemyRemainPtr], turn, isPick, blue, red, ban);
                        ord.Add(enemyRemain[enemyRemainPtr]);
                    }
                }
                else
                {
                    if (isPick == true)
                    {
                        while (used[enemyRemain[enemyRemainPtr]] == true)
                            enemyRemainPtr++;
                        used[enemyRemain[enemyRemainPtr]] = true;

                        SearchAdd(enemyRemain[enemyRemainPtr], turn, isPick, blue, red, ban);

                        ord.Add(enemyRemain[enemyRemainPtr]);
                    }
                    else
                    {
                        while (used[myRemain[myRemainPtr]] == true)
                            myRemainPtr++;
                        used[myRemain[myRemainPtr]] = true;

                        SearchAdd(myRemain[myRemainPtr], turn, isPick, blue, red, ban);

                        ord.Add(myRemain[myRemainPtr]);
                    }
                }
            }

            return ord;
        }

        (TeamType, int, bool) GetNowTurn(List<int> bluePick, List<int> redPick, List<int> banned)
        {
            // Returns the side to move, the moves left and whether the move is a pick, taken from
            // the rule's turn table at the count of moves made minus global bans. Example: 2 blue
            // picks, 1 red pick and 3 bans, 2 of them global, give index 4.
            var turns = BanpickUtil.GetTurns(Rule);
            int used = bluePick.Count + redPick.Count + banned.Count - GlobalBanCount;
            return turns[used];
        }
        
        float ScoreSum(TeamType team, List<int> my, List<int> enemy)
        {
            // With a Network the score is the sum of each player's cached stat for the assigned
            // champion, so the enemy picks don't affect it.
            if (Network is Network)
            {
                var players = team == TeamType.Blue ? Blue : Red;
                List<PickInfo> picks = new List<PickInfo>();
                for (int i = 0; i < my.Count; i++)
                    picks.Add(new PickInfo(players[i], my[i]));
                return picks.Sum(p=>p.Cache.GetStatSum(p.ChampIndex));
            }
            else if(Network is MultiNetwork m)
            {
                // Both loops run my.Count times, so enemy needs at least as many entries. Players
                // come from Blue and Red in the same way whichever side team is.
                var blueChamps = team == TeamType.Blue ? my : enemy;
                var redChamps = team == TeamType.Blue ? enemy : my;
                List<PickInfo> blue = new List<PickInfo>(), red = new List<PickInfo>();
                for (int i = 0; i < my.Count; i++)
                    blue.Add(new PickInfo(Blue[i], blueChamps[i]));
                for (int i = 0; i < my.Count; i++)
                    red.Add(new PickInfo(Red[i], redChamps[i]));
                return m.OrderPredict(blue, red, BlueStrategy, RedStrategy);
            }
            return 0;
        }
        
        float GetWeightDiff(TeamType team, List<int> myPick, List<int> enemyPick)
        {
            // With take set to -1, GetBest tries all permutations. Both sides' picks are put in
            // their best player order before scoring.
            int take = -1;

            List<int> blueBest = GetBest(TeamType.Blue, team == TeamType.Blue ? myPick : enemyPick, team == TeamType.Blue ? enemyPick : myPick, take);
            List<int> redBest = GetBest(TeamType.Red, team == TeamType.Red ? myPick : enemyPick, team == TeamType.Red ? enemyPick : myPick, take);

            List<PickInfo> bluePick = new List<PickInfo>();
            List<PickInfo> redPick = new List<PickInfo>();
            for (int i = 0; i < blueBest.Count; i++)
                bluePick.Add(new PickInfo(Blue[i], blueBest[i]));
            for (int i = 0; i < redBest.Count; i++)
                redPick.Add(new PickInfo(Red[i], redBest[i]));

            List<PickInfo> mine = team == TeamType.Blue ? bluePick : redPick;
            List<PickInfo> enemy = team == TeamType.Blue ? redPick : bluePick;


            if (Network is Network n)
            {
                return n.GetWeightSum(mine, enemy);
            }
            else if (Network is IModel m)
            {
                var bluePredict = m.Predict(bluePick, redPick, BlueStrategy, RedStrategy);
                return team == TeamType.Blue ? bluePredict : Network.Mid - bluePredict; 
            }

            return 0;
        }

        /// <summary>
        /// Per-thread cache of index permutations by list length. The array has five slots, so
        /// lengths 0 to 4 are supported. A ThreadStatic field starts null on each thread, hence the
        /// lazy creation below.
        /// </summary>
        [ThreadStatic]
        static List<List<int>>[] Perms;
        List<List<int>> GetPermutations(List<int> arr, int take = -1)
        {
            if (Perms == null)
                Perms = new List<List<int>>[5];

            if (Perms[arr.Count] == null)
            {
                Perms[arr.Count] = new List<List<int>>();

                List<bool> used = new List<bool>();
                List<int> picked = new List<int>();
                List<int> init = new List<int>();
                for (int i = 0; i < arr.Count; i++)
                {
                    used.Add(false);
                    init.Add(i);
                }

                Permutate(used, init, picked, Perms[arr.Count]);
            }

            // Cached index patterns are mapped onto arr's values: for arr [7,3], the patterns
            // [0,1] and [1,0] give [7,3] and [3,7].
            if (take == -1)
                return Perms[arr.Count].Select(ls => ls.Select(i => arr[i]).ToList()).ToList();

            // With a take, the cached list itself is shuffled in place and its first take orders
            // are returned.
            Rnd.Shuffle(Perms[arr.Count]);
            return Perms[arr.Count].Take(take).Select(ls => ls.Select(i => arr[i]).ToList()).ToList();

        }

        /// <summary>
        /// Backtracking: marks an element used, recurses, then unmarks it and drops it again. Each
        /// full-length prefix is copied into result, giving n! orders.
        /// </summary>
        void Permutate(List<bool> used, List<int> arr, List<int> picked, List<List<int>> result)
        {
            if (picked.Count == arr.Count)
            {
                result.Add(new List<int>(picked));
                return;
            }

            for (int i = 0; i < arr.Count; i++)
            {
                if (used[i])
                    continue;

                used[i] = true;
                picked.Add(arr[i]);

                Permutate(used, arr, picked, result);

                used[i] = false;
                picked.RemoveAt(picked.Count - 1);
            }
        }
    }
}
