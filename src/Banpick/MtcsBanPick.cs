/*
 * Chooses bans and picks by Monte Carlo tree search over the ban/pick rule. The engine tracks the
 * real draft: athletes in the order they were added, picks, bans and each side's open pool. Every
 * Search builds a fresh tree rooted at that state. Each Sample copies the real lists, walks down
 * by Uct, expands one random untried move seeded with Prior, and finishes the draft with random
 * legal moves. It then backs the PredictionModel's blue win chance up every node on its path.
 * GetBest pairs picks with athletes by position and tries every order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Banpick.ML;

namespace Banpick
{
    /// <summary>
    /// Recommends bans and picks by Monte Carlo tree search: each sample walks the tree by the
    /// UCT rule, adds one move, plays the draft out at random and scores it with the prediction
    /// model. The career's win and lose counts give new picks a first estimate.
    /// </summary>
    public class MtcsBanPick : IBanPick
    {
        /// <summary>
        /// A node stands for the draft after Move, and Turn is the side to move from there.
        /// BlueWins / Visits is blue's mean chance over the node's samples, and Untried holds the
        /// moves not yet expanded.
        /// </summary>
        class Node
        {
            public int Move;
            public TeamType Turn;
            public int Visits;
            public float BlueWins;
            public List<Node> Children = new List<Node>();
            public List<int> Untried;
        }

        readonly List<AthleteCache> Blue = new List<AthleteCache>();
        readonly List<AthleteCache> Red = new List<AthleteCache>();
        readonly List<int> BluePick = new List<int>();
        readonly List<int> RedPick = new List<int>();
        /// <summary>
        /// Banned also holds global bans; GlobalBanCount lets GetNowTurn skip them when counting
        /// the rule's turns.
        /// </summary>
        readonly List<int> Banned = new List<int>();
        /// <summary>
        /// Each side's open pool is what that side may still pick and what the other side may still
        /// ban. Side-only bans take a champion out of one pool.
        /// </summary>
        readonly List<int> BlueRemains;
        readonly List<int> RedRemains;
        readonly PredictionModel Model;
        readonly GameConfig Config;
        readonly RandomWrapper Rnd;
        /// <summary>
        /// Wins and Loses are read by champion index; an index past their end counts as 0.
        /// </summary>
        readonly List<int> Wins;
        readonly List<int> Loses;
        readonly int Rule;
        readonly float Exploration;
        readonly int K;
        int GlobalBanCount;
        Strategy BlueStrategy;
        Strategy RedStrategy;

        public MtcsBanPick(PredictionModel model, GameConfig config, int patch, RandomWrapper rnd, List<int> wins, List<int> loses, int rule, float exploration, int k)
        {
            Model = model;
            Config = config;
            BlueRemains = config.GetChampionsByPatch(patch).Select(info => config.GetChampionIndex(info.Name)).ToList();
            // This is a copy, so BlueBan and RedBan can change the two pools apart.
            RedRemains = new List<int>(BlueRemains);
            Rnd = rnd;
            Wins = wins;
            Loses = loses;
            Rule = rule;
            Exploration = exploration;
            // K is the most samples a Search takes; 0 means 1000.
            K = k == 0 ? 1000 : k;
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
            (team == TeamType.Blue ? Blue : Red).Add(new AthleteCache(athlete));
        }

        public void Ban(ChampionInfo champ)
        {
            int idx = Config.GetChampionIndex(champ.Name);
            Banned.Add(idx);
            BlueRemains.Remove(idx);
            RedRemains.Remove(idx);
        }

        public void GlobalBan(ChampionInfo champ)
        {
            Ban(champ);
            GlobalBanCount++;
        }

        public void BlueBan(ChampionInfo champ)
        {
            // Blue can no longer pick it, and since red bans from blue's pool, red is no longer
            // offered it as a ban either.
            BlueRemains.Remove(Config.GetChampionIndex(champ.Name));
        }

        public void RedBan(ChampionInfo champ)
        {
            RedRemains.Remove(Config.GetChampionIndex(champ.Name));
        }

        public void Pick(ChampionInfo champ, TeamType team, Athlete athlete)
        {
            int idx = Config.GetChampionIndex(champ.Name);
            (team == TeamType.Blue ? BluePick : RedPick).Add(idx);
            BlueRemains.Remove(idx);
            RedRemains.Remove(idx);
        }

        public ChampionInfo RandomPick(TeamType team)
        {
            return Config.GetChampion((team == TeamType.Blue ? BlueRemains : RedRemains).RandomSelect(Rnd));
        }

        public ChampionInfo RandomBan(TeamType team)
        {
            // A ban draws from the other side's pool, which holds the champions that side could
            // still pick.
            return Config.GetChampion((team == TeamType.Blue ? RedRemains : BlueRemains).RandomSelect(Rnd));
        }

        public ChampionInfo RecommendBan(TeamType team, bool isPlayer, float timeLimit, bool rev)
        {
            // Bans and picks share one search: the rule's current turn, not the method called,
            // decides which moves the root offers.
            return Search(team, timeLimit, !isPlayer);
        }

        public ChampionInfo RecommendPick(TeamType team, bool isPlayer, float timeLimit, bool rev)
        {
            return Search(team, timeLimit, !isPlayer);
        }

        /// <summary>The team's picks in the athletes' order that scores best for it (worst with rev).</summary>
        public List<PickInfo> GetBest(TeamType team, bool rev = false)
        {
            var players = team == TeamType.Blue ? Blue : Red;
            var mine = team == TeamType.Blue ? BluePick : RedPick;
            var enemy = ToPicks(team == TeamType.Blue ? Red : Blue, team == TeamType.Blue ? RedPick : BluePick);
            List<PickInfo> best = null;
            float bestScore = 0;
            // Every order of the picks is scored, which is n! predictions (24 for four picks).
            // With no picks the single empty order wins, so an empty list comes back.
            foreach (var order in Permutations(mine))
            {
                var picks = ToPicks(players, order);
                // For red the score is Mid minus blue's chance, with red's order in the red slot;
                // with this model's Mid of 1 that is red's chance.
                float score = team == TeamType.Blue ? Predict(picks, enemy) : Model.Mid - Predict(enemy, picks);
                if (best == null || (rev ? score < bestScore : score > bestScore))
                {
                    best = picks;
                    bestScore = score;
                }
            }
            return best ?? new List<PickInfo>();
        }

        static IEnumerable<List<int>> Permutations(List<int> items)
        {
            // Each yielded list is new, so inserting the head into a tail leaves earlier results
            // unchanged. Example: [a, b] yields [a, b] then [b, a].
            if (items.Count <= 1)
            {
                yield return new List<int>(items);
                yield break;
            }
            for (int i = 0; i < items.Count; i++)
            {
                var rest = new List<int>(items);
                rest.RemoveAt(i);
                foreach (var tail in Permutations(rest))
                {
                    tail.Insert(0, items[i]);
                    yield return tail;
                }
            }
        }

        List<PickInfo> ToPicks(List<AthleteCache> players, List<int> champs)
        {
            var picks = new List<PickInfo>();
            // Athlete i gets champion i, and the extra entries of the longer list are dropped.
            for (int i = 0; i < champs.Count && i < players.Count; i++)
                picks.Add(new PickInfo(players[i], champs[i]));
            return picks;
        }

        float Predict(List<PickInfo> blue, List<PickInfo> red)
        {
            return Model.Predict(blue, red, BlueStrategy, RedStrategy);
        }

        (TeamType, int, bool) GetNowTurn(List<int> blue, List<int> red, List<int> ban)
        {
            // The index is the number of rule moves made. Example: two global bans, one turn ban
            // and one blue pick give 1 + 0 + 3 − 2 = 2.
            return BanpickUtil.GetTurns(Rule)[blue.Count + red.Count + ban.Count - GlobalBanCount];
        }

        /// <summary>The moves open at the turn: a pick from the team's own pool, a ban from the other's.</summary>
        List<int> Moves(TeamType turn, bool isPick, List<int> blue, List<int> red, List<int> ban)
        {
            // Blue picks and red bans draw on BlueRemains; red picks and blue bans draw on
            // RedRemains. The sample's own lists are filtered out because the pools change only
            // with real moves.
            var pool = (turn == TeamType.Blue) == isPick ? BlueRemains : RedRemains;
            return pool.Where(c => !blue.Contains(c) && !red.Contains(c) && !ban.Contains(c)).ToList();
        }

        static void Apply(int move, TeamType turn, bool isPick, List<int> blue, List<int> red, List<int> ban)
        {
            (!isPick ? ban : turn == TeamType.Blue ? blue : red).Add(move);
        }

        /// <summary>Blue's first estimate after a move: a pick's career win rate (for the picking side).</summary>
        float Prior(int move, TeamType turn, bool isPick)
        {
            if (!isPick)
                return 0.5f;
            int win = move < Wins.Count ? Wins[move] : 0;
            int lose = move < Loses.Count ? Loses[move] : 0;
            // This is the win rate with one win and one loss added, so an unseen champion scores
            // 0.5. Example: 3 wins and 1 loss give 4 / 6 ≈ 0.67, which is 0.33 for blue when red
            // picks it.
            float rate = (win + 1f) / (win + lose + 2f);
            return turn == TeamType.Blue ? rate : 1 - rate;
        }

        ChampionInfo Search(TeamType team, float timeLimit, bool lowest)
        {
            var (turn, _, isPick) = GetNowTurn(BluePick, RedPick, Banned);
            var root = new Node { Turn = turn, Untried = Moves(turn, isPick, BluePick, RedPick, Banned) };
            // With no open move, a random choice from the matching pool is returned instead.
            if (root.Untried.Count == 0)
                return isPick ? RandomPick(team) : RandomBan(team);

            DateTime start = DateTime.Now;
            for (int i = 0; i < K; i++)
            {
                Sample(root);
                // The clock is read every 100 samples; a negative timeLimit leaves K as the only
                // bound.
                if (i % 100 == 0 && timeLimit >= 0 && (DateTime.Now - start).TotalSeconds > timeLimit)
                    break;
            }

            // The most visited move, or with isPlayer false (read as MonteBanPick reads it) the move
            // that leaves the team's chance lowest.
            Func<Node, float> forTeam = n => team == TeamType.Blue ? n.BlueWins / n.Visits : 1 - n.BlueWins / n.Visits;
            var best = lowest ? root.Children.OrderBy(forTeam).First() : root.Children.OrderByDescending(n => n.Visits).First();
            return Config.GetChampion(best.Move);
        }

        void Sample(Node root)
        {
            // The sample works on copies, so its moves never touch the real draft.
            var blue = new List<int>(BluePick);
            var red = new List<int>(RedPick);
            var ban = new List<int>(Banned);
            var path = new List<Node> { root };
            var node = root;

            // Selection: down through fully expanded nodes, by the UCT value of the side to move.
            while (node.Untried.Count == 0 && node.Children.Count > 0)
            {
                var parent = node;
                node = parent.Children.OrderByDescending(c => Uct(parent, c)).First();
                // The move is applied for the parent's side, with ban or pick read from the turn
                // before the move is made.
                Apply(node.Move, parent.Turn, GetNowTurn(blue, red, ban).Item3, blue, red, ban);
                path.Add(node);
            }

            // Expansion: one new move.
            var (turn, left, isPick) = GetNowTurn(blue, red, ban);
            if (left > 0 && node.Untried.Count > 0)
            {
                int move = node.Untried[Rnd.Range(0, node.Untried.Count)];
                node.Untried.Remove(move);
                Apply(move, turn, isPick, blue, red, ban);
                var (nextTurn, nextLeft, nextPick) = GetNowTurn(blue, red, ban);
                // The child counts as one virtual visit valued at its prior. This means Uct never
                // divides by zero and a new pick starts at its career win rate. Once the draft is
                // over, it gets no untried moves.
                var child = new Node
                {
                    Move = move,
                    Turn = nextTurn,
                    Visits = 1,
                    BlueWins = Prior(move, turn, isPick),
                    Untried = nextLeft > 0 ? Moves(nextTurn, nextPick, blue, red, ban) : new List<int>()
                };
                node.Children.Add(child);
                path.Add(child);
            }

            // Rollout: random moves to the end of the draft.
            for ((turn, left, isPick) = GetNowTurn(blue, red, ban); left > 0; (turn, left, isPick) = GetNowTurn(blue, red, ban))
            {
                // The rollout stops early if the pool for the turn runs dry.
                var moves = Moves(turn, isPick, blue, red, ban);
                if (moves.Count == 0)
                    break;
                Apply(moves.RandomSelect(Rnd), turn, isPick, blue, red, ban);
            }

            // The value is blue's chance, with athletes paired to picks in the order both were
            // added.
            float value = Predict(ToPicks(Blue, blue), ToPicks(Red, red));
            // Each node on the path, root included, takes the same blue value, so a new child has
            // Visits 2 after its first sample.
            foreach (var n in path)
            {
                n.Visits++;
                n.BlueWins += value;
            }
        }

        float Uct(Node parent, Node child)
        {
            // The parent's side reads the child's mean from its own view and adds a bonus that
            // grows with parent visits and shrinks with child visits. Example: red parent with 99
            // visits, child with 10 visits and 6 blue wins, Exploration 1.4 gives 0.4 + 1.4 × √(ln
            // 100 / 10) ≈ 0.4 + 0.95 = 1.35.
            float blueRate = child.BlueWins / child.Visits;
            float rate = parent.Turn == TeamType.Blue ? blueRate : 1 - blueRate;
            return rate + Exploration * (float)Math.Sqrt(Math.Log(parent.Visits + 1) / child.Visits);
        }
    }
}
