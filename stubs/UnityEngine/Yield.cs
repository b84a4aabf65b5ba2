// Stand-in for Unity's yield instructions (WaitForSeconds, WaitUntil, WaitForEndOfFrame,
// CustomYieldInstruction), Coroutine and AsyncOperation; the engine loop in Engine.cs resumes
// coroutines on them.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Pred;
        public WaitUntil(Func<bool> predicate) { m_Pred = predicate; }
        public override bool keepWaiting => !m_Pred();
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Root;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal bool m_Done, m_EndOfFrame;
        internal int m_Frame;
        internal Func<bool> m_Ready;
        internal Coroutine() { }
        internal void Stop() { m_Done = true; m_Stack.Clear(); }
    }

    // Completes on a following frame: the engine calls Tick once per frame from the frame after it
    // was made, and Tick decides (through m_Step) when it is done.
    public class AsyncOperation : YieldInstruction
    {
        internal int m_Frame = EngineLoop.FrameCount + 1;
        internal Func<AsyncOperation, bool> m_Step;
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;

        internal AsyncOperation(Func<AsyncOperation, bool> step)
        {
            m_Step = step;
            Engine.Ops.Add(this);
        }

        internal void Tick()
        {
            if (isDone || !m_Step(this)) return;
            progress = 1f;
            isDone = true;
        }
    }
}
