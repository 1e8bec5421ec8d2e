// Stand-in for the Unity engine: coroutines and their yield instructions
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _Seconds;

        public WaitForSeconds(float seconds)
        {
            _Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        enum Wait { Frame, Seconds, EndOfFrame, Other }

        internal readonly MonoBehaviour _Owner;
        readonly IEnumerator _Routine;
        internal bool _Done, _Stopped;
        Wait _Wait;
        double _Until;
        // The frame (and whether its end-of-frame step) of the last yield: a routine never resumes in
        // the same step it yielded in.
        int _YieldFrame;
        bool _YieldedAtEnd;
        readonly List<Coroutine> _Waiters = new List<Coroutine>();

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            _Owner = owner;
            _Routine = routine;
        }

        internal bool Finished => _Done || _Stopped;

        // Runs the routine up to its next yield and notes what it waits for.
        internal void Step()
        {
            while (true)
            {
                bool more;
                try
                {
                    more = _Routine.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                    more = false;
                }
                if (_Stopped)
                {
                    return;
                }
                if (!more)
                {
                    Finish();
                    return;
                }
                _YieldFrame = Host.s_Frame;
                _YieldedAtEnd = Host.s_AtEndOfFrame;
                object y = _Routine.Current;
                Coroutine inner = null;
                switch (y)
                {
                    case null:
                        _Wait = Wait.Frame;
                        return;
                    case WaitForSeconds w:
                        _Wait = Wait.Seconds;
                        _Until = Time.s_Time + w._Seconds;
                        return;
                    case WaitForEndOfFrame _:
                        _Wait = Wait.EndOfFrame;
                        return;
                    case IEnumerator nested:
                        inner = _Owner.StartCoroutine(nested);
                        break;
                    case Coroutine c:
                        inner = c;
                        break;
                    // Any other yielded value resumes after one frame. Unity does the same for
                    // unknown values, but its own instructions, such as an AsyncOperation, wait
                    // for their own event.
                    default:
                        _Wait = Wait.Frame;
                        return;
                }
                if (inner != null && !inner.Finished)
                {
                    _Wait = Wait.Other;
                    inner._Waiters.Add(this);
                    return;
                }
            }
        }

        void Finish()
        {
            _Done = true;
            _Owner._Routines.Remove(this);
            foreach (Coroutine w in _Waiters.ToArray())
            {
                if (!w.Finished)
                {
                    w.Step();
                }
            }
        }

        internal void Stop()
        {
            _Stopped = true;
            _Owner._Routines.Remove(this);
        }

        // One scheduler pass: after Update (atEnd false) or at the end of the frame (atEnd true).
        internal static void RunAll(bool atEnd)
        {
            List<Coroutine> all = Host.s_Coroutines;
            int count = all.Count;
            for (int i = 0; i < count; i++)
            {
                Coroutine co = all[i];
                if (co.Finished)
                {
                    continue;
                }
                bool resume = atEnd
                    ? co._Wait == Wait.EndOfFrame && !(co._YieldFrame == Host.s_Frame && co._YieldedAtEnd)
                    : co._YieldFrame < Host.s_Frame && (co._Wait == Wait.Frame || co._Wait == Wait.Seconds && Time.s_Time + 1e-6 >= co._Until);
                if (resume)
                {
                    co.Step();
                }
            }
            all.RemoveAll(c => c.Finished);
        }
    }
}
