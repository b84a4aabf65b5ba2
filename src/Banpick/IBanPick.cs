using System.Collections.Generic;

namespace Banpick
{
    /// <summary>A ban/pick engine: it follows the draft and recommends the AI's moves.</summary>
    public interface IBanPick
    {
        void SetStrategy(Strategy blue, Strategy red);

        void ApplyRandomWeight(RangeInfo range);

        void Add(Athlete athlete, TeamType team);

        void Ban(ChampionInfo champ);

        void GlobalBan(ChampionInfo champ);

        void BlueBan(ChampionInfo champ);

        void RedBan(ChampionInfo champ);

        void Pick(ChampionInfo champ, TeamType team, Athlete athlete);

        ChampionInfo RandomPick(TeamType team);

        ChampionInfo RandomBan(TeamType team);

        ChampionInfo RecommendBan(TeamType team, bool isPlayer, float timeLimit, bool rev);

        ChampionInfo RecommendPick(TeamType team, bool isPlayer, float timeLimit, bool rev);

        /// <summary>The team's picked champions, each given to the athlete best suited to it.</summary>
        List<PickInfo> GetBest(TeamType team, bool rev = false);
    }
}
