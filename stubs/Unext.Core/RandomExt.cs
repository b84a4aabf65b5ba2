// Stand-in for Unext.Core's RandomExt.UnityRandom, the random source that LobbyTeamInfo.cs passes to
// RandomSelectIndex: draws from UnityEngine.Random.
using System.Collections.Generic;

namespace Unext.Core
{
    public static class RandomExt
    {
        public struct UnityRandom
        {
            public int Range(int minInclusive, int maxExclusive) => UnityEngine.Random.Range(minInclusive, maxExclusive);
        }
    }
}
