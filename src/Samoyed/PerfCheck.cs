using System;
using System.Diagnostics;

namespace Samoyed
{
    /// <summary>Times the block of a using statement and logs how long it took under its name.</summary>
    public class PerfCheck : IDisposable
    {
        readonly string Name;
        readonly Stopwatch Watch = Stopwatch.StartNew();

        public PerfCheck(string name)
        {
            Name = name;
        }

        public void Dispose()
        {
            Watch.Stop();
            UnityEngine.Debug.Log($"{Name}: {Watch.ElapsedMilliseconds} ms");
        }
    }
}
