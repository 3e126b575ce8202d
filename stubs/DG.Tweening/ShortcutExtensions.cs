// Stands in for DOTween's shortcut extension methods on engine types (Transform, Material and
// any Component's DOComplete / DOKill): each builds a tween whose target is that object.
// Written for this project.
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        // ---------------------------------------------------------------- Transform

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
            DOTween.To(() => target.localScale, v => target.localScale = v, endValue, duration).SetTarget(target);

        public static Tweener DOScale(this Transform target, float endValue, float duration) =>
            DOScale(target, new Vector3(endValue, endValue, endValue), duration);

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
            DOTween.To(() => target.localPosition, v => target.localPosition = snapping ? Snap(v) : v, endValue, duration)
                .SetTarget(target);

        /// <summary>Swings the local position towards punch and back (vibrato swings), ending where it started.</summary>
        public static Tweener DOPunchPosition(this Transform target, Vector3 punch, float duration, int vibrato = 10,
            float elasticity = 1f, bool snapping = false) =>
            new PunchTweener(() => target.localPosition, v => target.localPosition = snapping ? Snap(v) : v, punch, duration,
                vibrato, elasticity).SetTarget(target);

        /// <summary>Swings the local rotation (Euler angles) towards punch and back, ending where it started.</summary>
        public static Tweener DOPunchRotation(this Transform target, Vector3 punch, float duration, int vibrato = 10,
            float elasticity = 1f) =>
            new PunchTweener(() => target.localEulerAngles, v => target.localRotation = Quaternion.Euler(v), punch, duration,
                vibrato, elasticity).SetTarget(target);

        // ---------------------------------------------------------------- Material

        /// <summary>Tweens the named colour property of the material.</summary>
        public static Tweener DOColor(this Material target, Color endValue, string property, float duration) =>
            DOTween.To(() => target.GetColor(property), c => target.SetColor(property, c), endValue, duration).SetTarget(target);

        // ---------------------------------------------------------------- any target

        /// <summary>Completes the tweens whose target is this component; returns how many.</summary>
        public static int DOComplete(this Component target, bool withCallbacks = false) =>
            TweenManager.ForEachWithTarget(target, t => t.DoComplete(withCallbacks));

        /// <summary>Kills the tweens whose target is this component; returns how many.</summary>
        public static int DOKill(this Component target, bool complete = false) =>
            TweenManager.ForEachWithTarget(target, t => t.DoKill(complete));

        static Vector3 Snap(Vector3 v) => new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z));
    }
}
