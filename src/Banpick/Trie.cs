using System.Collections.Generic;

namespace Banpick
{
    /// <summary>
    /// Sampled move sequences sharing their common beginnings. Node 0 is the root; a node's
    /// children are the moves that followed it in some sample.
    /// </summary>
    public class Trie
    {
        readonly List<Dictionary<int, int>> Children = new List<Dictionary<int, int>> { new Dictionary<int, int>() };

        public void Add(List<int> sequence)
        {
            int node = 0;
            foreach (var move in sequence)
            {
                if (!Children[node].TryGetValue(move, out var child))
                {
                    child = Children.Count;
                    Children.Add(new Dictionary<int, int>());
                    Children[node].Add(move, child);
                }
                node = child;
            }
        }

        /// <summary>The node of a first move, or -1 when no sample began with it.</summary>
        public int GetNode(int move)
        {
            return Children[0].TryGetValue(move, out var node) ? node : -1;
        }

        /// <summary>The children of a node, as (node, move).</summary>
        public IEnumerable<(int, int)> GetNext(int node)
        {
            foreach (var pair in Children[node])
                yield return (pair.Value, pair.Key);
        }
    }
}
