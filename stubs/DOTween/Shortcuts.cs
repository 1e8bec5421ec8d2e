// Replacement for DOTween: the shortcut extensions that make tweens, their settings, DOVirtual and DOTween.Sequence.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class DOTween
    {
        public static Sequence Sequence()
        {
            return new Sequence();
        }
    }

    public static class DOVirtual
    {
        // Time scale is not modelled, so ignoreTimeScale changes nothing.
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            return new Tweener(null, delay, null) { _Ease = Ease.Linear, _OnComplete = callback };
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            // An ease set on a Sequence has no effect in this stub, because Sequence.Step never
            // reads _Ease. In DOTween, an ease on a Sequence eases its whole timeline.
            t._Ease = ease;
            return t;
        }

        public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween
        {
            t._Relative = isRelative;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t._OnComplete = action;
            return t;
        }

        // Tweens play on their own; Play is kept for the callers that ask for it.
        public static T Play<T>(this T t) where T : Tween
        {
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return new Tweener(target, duration, relative =>
            {
                Vector3 from = target.position;
                Vector3 to = relative ? from + endValue : endValue;
                return t => target.position = from + (to - from) * t;
            });
        }

        public static Tweener DOMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return new Tweener(target, duration, relative =>
            {
                float from = target.position.x;
                float to = relative ? from + endValue : endValue;
                return t =>
                {
                    Vector3 p = target.position;
                    p.x = snapping ? MathF.Round(from + (to - from) * t) : from + (to - from) * t;
                    target.position = p;
                };
            });
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return new Tweener(target, duration, relative =>
            {
                Vector3 from = target.localScale;
                Vector3 to = relative ? from + new Vector3(endValue, endValue, endValue) : new Vector3(endValue, endValue, endValue);
                return t => target.localScale = from + (to - from) * t;
            });
        }

        public static Tweener DOFloat(this Material target, float endValue, string property, float duration)
        {
            return new Tweener(target, duration, relative =>
            {
                float from = target.GetFloat(property);
                float to = relative ? from + endValue : endValue;
                return t => target.SetFloat(property, from + (to - from) * t);
            });
        }

        public static Tweener DOColor(this Image target, Color endValue, float duration)
        {
            return new Tweener(target, duration, relative =>
            {
                Color from = target.color;
                Color to = relative ? from + endValue : endValue;
                return t => target.color = from + (to - from) * t;
            });
        }
    }
}
