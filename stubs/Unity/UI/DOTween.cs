// Stand-in for DOTween (namespace DG.Tweening): tweens reach their end value at once; nothing is drawn in between.
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease { Unset, Linear, OutBack }

    public class Tween
    {
        public Ease ease { get; internal set; } = Ease.Unset;
    }

    public class Tweener : Tween { }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        /// <summary>Sets the local scale to endValue at once: callers never wait for the tween, so the duration is not played out.</summary>
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            if (target != null) target.localScale = endValue;
            return new Tweener();
        }
    }
}
