// Stand-in for DOTween (namespace DG.Tweening). Nothing is animated: a tween sets its end value at once
// and is complete from the start, so its completion callback is called as soon as it is given.
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public abstract class Tween
    {
    }

    public sealed class Tweener : Tween
    {
    }

    public static class TweenSettingsExtensions
    {
        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            return t;
        }

        /// <summary>
        /// The tween is already complete, so the callback is called now.
        /// </summary>
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            action?.Invoke();
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
        {
            target.localPosition = endValue;
            return new Tweener();
        }

        public static Tweener DOScaleY(this Transform target, float endValue, float duration)
        {
            Vector3 scale = target.localScale;
            scale.y = endValue;
            target.localScale = scale;
            return new Tweener();
        }

        /// <summary>
        /// No tween is ever running, so none is killed.
        /// </summary>
        public static int DOKill(this Component target, bool complete = false)
        {
            return 0;
        }
    }

    public static class DOTween
    {
        /// <summary>
        /// No tween is ever running, so none is killed.
        /// </summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            return 0;
        }
    }
}
