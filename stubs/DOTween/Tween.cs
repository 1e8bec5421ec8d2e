// Replacement for DOTween: tweens, sequences, eases and the hidden object that advances them every frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease
    {
        Linear,
        InSine,
        OutQuad,
        OutExpo
    }

    public abstract class Tween
    {
        internal float _Duration;
        internal float _Elapsed;
        internal Ease _Ease = Ease.OutQuad;
        internal bool _Relative;
        internal bool _InSequence;
        internal TweenCallback _OnComplete;
        private bool _Started;
        private UnityEngine.Object _Target;

        internal Tween(UnityEngine.Object target, float duration)
        {
            _Target = target;
            _Duration = duration;
            TweenRunner.Add(this);
        }

        // Only a target that was set and since destroyed counts; delayed calls and sequences have none.
        private bool TargetLost => !ReferenceEquals(_Target, null) && _Target == null;

        /// <summary>Advances by dt; true once the tween has ended (or was dropped with its target).</summary>
        internal virtual bool Step(float dt)
        {
            if (TargetLost)
            {
                return true;
            }
            if (!_Started)
            {
                // The start value is read on the first update, not at creation.
                _Started = true;
                Begin();
            }
            _Elapsed += dt;
            float p = _Duration <= 0f ? 1f : MathF.Min(1f, _Elapsed / _Duration);
            Apply(Evaluate(_Ease, p));
            if (p < 1f)
            {
                return false;
            }
            _OnComplete?.Invoke();
            return true;
        }

        internal virtual void Begin()
        {
        }

        internal virtual void Apply(float t)
        {
        }

        private static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - MathF.Cos(t * MathF.PI / 2f);
                case Ease.OutExpo: return t >= 1f ? 1f : 1f - MathF.Pow(2f, -10f * t);
                default: return t * (2f - t);
            }
        }
    }

    public class Tweener : Tween
    {
        // Called once at start with the relative flag; returns the setter for an eased 0..1 progress.
        private readonly Func<bool, Action<float>> _Setup;
        private Action<float> _Apply;

        internal Tweener(UnityEngine.Object target, float duration, Func<bool, Action<float>> setup) : base(target, duration)
        {
            _Setup = setup;
        }

        internal override void Begin()
        {
            _Apply = _Setup?.Invoke(_Relative);
        }

        internal override void Apply(float t)
        {
            _Apply?.Invoke(t);
        }
    }

    public sealed class Sequence : Tween
    {
        private readonly List<Tween> _Items = new List<Tween>();
        private int _Index;

        internal Sequence() : base(null, 0f)
        {
        }

        public Sequence Append(Tween t)
        {
            // An appended tween runs only inside the sequence.
            t._InSequence = true;
            _Items.Add(t);
            return this;
        }

        internal override bool Step(float dt)
        {
            while (_Index < _Items.Count)
            {
                Tween t = _Items[_Index];
                if (!t.Step(dt))
                {
                    return false;
                }
                _Index++;
                // Time left over from the finished tween goes to the next one.
                dt = MathF.Max(0f, t._Elapsed - t._Duration);
                if (dt <= 0f)
                {
                    break;
                }
            }
            if (_Index < _Items.Count)
            {
                return false;
            }
            _OnComplete?.Invoke();
            return true;
        }
    }

    /// <summary>The hidden "[DOTween]" object: advances every running tween in its Update.</summary>
    internal class TweenRunner : MonoBehaviour
    {
        private static TweenRunner _Instance;
        private readonly List<Tween> _Tweens = new List<Tween>();

        internal static void Add(Tween t)
        {
            // Made again after a scene reset destroyed it; the tweens it held went with it.
            if (_Instance == null)
            {
                var go = new GameObject("[DOTween]");
                _Instance = go.AddComponent<TweenRunner>();
            }
            _Instance._Tweens.Add(t);
        }

        private void Update()
        {
            // Tweens made by callbacks during this pass wait for the next update. The running ones
            // are packed to the front in place, in order, and the ended ones cut out in one go.
            int n = _Tweens.Count, kept = 0;
            for (int i = 0; i < n; i++)
            {
                Tween t = _Tweens[i];
                if (!t._InSequence && !t.Step(Time.deltaTime))
                {
                    _Tweens[kept++] = t;
                }
            }
            _Tweens.RemoveRange(kept, n - kept);
        }
    }
}
