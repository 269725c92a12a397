// Stand-in for Unity's coroutine scheduler: a coroutine resumes after the Update pass of each frame once
// what it yielded is done (null: next frame; WaitForSeconds: scaled time; WaitForSecondsRealtime: real
// time; a Coroutine or a nested IEnumerator: when that one ends).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;
        public WaitForSeconds(float seconds) { Seconds = seconds; }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly float _until;
        public WaitForSecondsRealtime(float time) { _until = Time.unscaledTime + time; }
        public override bool keepWaiting => Time.unscaledTime < _until;
    }

    public sealed class Coroutine : YieldInstruction
    {
        private readonly MonoBehaviour _owner;
        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        private object _waitingOn;
        private float _resumeAt;
        private int _steppedFrame = -1;

        internal bool Done { get; private set; }

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            _owner = owner;
            if (routine == null) Done = true;
            else _stack.Push(routine);
        }

        internal void Stop()
        {
            Done = true;
            _stack.Clear();
            // Stopping here also stops the child coroutine being waited on, whereas in Unity a
            // coroutine started with StartCoroutine and yielded by another keeps running when that
            // other one is stopped.
            if (_waitingOn is Coroutine child) child.Stop();
        }

        internal bool Ready
        {
            get
            {
                if (Done || _steppedFrame == Time.frameCount) return false;
                switch (_waitingOn)
                {
                    case WaitForSeconds _: return Time.time >= _resumeAt;
                    case Coroutine c: return c.Done;
                    case CustomYieldInstruction y: return !y.keepWaiting;
                    default: return true;
                }
            }
        }

        internal void Step()
        {
            _steppedFrame = Time.frameCount;
            while (_stack.Count > 0)
            {
                var top = _stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception ex)
                {
                    // Unity logs the exception and ends the coroutine.
                    Debug.LogException(ex);
                    Stop();
                    return;
                }
                if (!moved) { _stack.Pop(); continue; }
                var y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { _stack.Push(nested); continue; }
                _waitingOn = y;
                if (y is WaitForSeconds w) _resumeAt = Time.time + w.Seconds;
                return;
            }
            Done = true;
            _owner?.Coroutines.Remove(this);
        }
    }
}
