// Stands in for DOTween's easing: the standard Sine, Quad, Cubic, Quart, Quint, Expo, Circ,
// Elastic, Back and Bounce curves (in, out, in-out) and AnimationCurve easing, on the share of a
// loop played. Written for this project from the usual formulas.
using System;
using UnityEngine;

namespace DG.Tweening
{
    internal static class EaseFunctions
    {
        const float HalfPi = (float)(Math.PI / 2);
        const float TwoPi = (float)(Math.PI * 2);

        /// <summary>
        /// The eased value for t (0..1) of a loop lasting duration seconds. overshootOrAmplitude is
        /// the Back overshoot or the Elastic amplitude; period is the Elastic period in seconds
        /// (0: 0.3 of the loop, 0.45 for in-out).
        /// </summary>
        internal static float Evaluate(Ease ease, AnimationCurve curve, float t, float duration, float overshootOrAmplitude, float period)
        {
            if (curve != null)
            {
                float span = curve.length > 0 ? curve[curve.length - 1].time : 0f;
                return curve.Evaluate(t * span);
            }
            // Every standard ease starts at 0 and ends at 1.
            if (t <= 0f) return 0f;
            if (t >= 1f) return 1f;
            return Evaluate(ease, t, duration, overshootOrAmplitude, period);
        }

        static float Evaluate(Ease ease, float t, float duration, float s, float period)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - (float)Math.Cos(t * HalfPi);
                case Ease.OutSine: return (float)Math.Sin(t * HalfPi);
                case Ease.InOutSine: return -0.5f * ((float)Math.Cos(Math.PI * t) - 1f);
                case Ease.InQuad: return t * t;
                case Ease.OutQuad: return -t * (t - 2f);
                case Ease.InOutQuad:
                    t *= 2f;
                    if (t < 1f) return 0.5f * t * t;
                    t -= 1f;
                    return -0.5f * (t * (t - 2f) - 1f);
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: t -= 1f; return t * t * t + 1f;
                case Ease.InOutCubic:
                    t *= 2f;
                    if (t < 1f) return 0.5f * t * t * t;
                    t -= 2f;
                    return 0.5f * (t * t * t + 2f);
                case Ease.InQuart: return t * t * t * t;
                case Ease.OutQuart: t -= 1f; return -(t * t * t * t - 1f);
                case Ease.InOutQuart:
                    t *= 2f;
                    if (t < 1f) return 0.5f * t * t * t * t;
                    t -= 2f;
                    return -0.5f * (t * t * t * t - 2f);
                case Ease.InQuint: return t * t * t * t * t;
                case Ease.OutQuint: t -= 1f; return t * t * t * t * t + 1f;
                case Ease.InOutQuint:
                    t *= 2f;
                    if (t < 1f) return 0.5f * t * t * t * t * t;
                    t -= 2f;
                    return 0.5f * (t * t * t * t * t + 2f);
                case Ease.InExpo: return t <= 0f ? 0f : (float)Math.Pow(2, 10 * (t - 1f));
                case Ease.OutExpo: return t >= 1f ? 1f : 1f - (float)Math.Pow(2, -10 * t);
                case Ease.InOutExpo:
                    if (t <= 0f) return 0f;
                    if (t >= 1f) return 1f;
                    t *= 2f;
                    if (t < 1f) return 0.5f * (float)Math.Pow(2, 10 * (t - 1f));
                    return 0.5f * (2f - (float)Math.Pow(2, -10 * (t - 1f)));
                case Ease.InCirc: return -((float)Math.Sqrt(1f - t * t) - 1f);
                case Ease.OutCirc: t -= 1f; return (float)Math.Sqrt(1f - t * t);
                case Ease.InOutCirc:
                    t *= 2f;
                    if (t < 1f) return -0.5f * ((float)Math.Sqrt(1f - t * t) - 1f);
                    t -= 2f;
                    return 0.5f * ((float)Math.Sqrt(1f - t * t) + 1f);
                case Ease.InElastic:
                case Ease.OutElastic:
                case Ease.InOutElastic:
                    return Elastic(ease, t, duration, s, period);
                case Ease.InBack: return t * t * ((s + 1f) * t - s);
                case Ease.OutBack: t -= 1f; return t * t * ((s + 1f) * t + s) + 1f;
                case Ease.InOutBack:
                    s *= 1.525f;
                    t *= 2f;
                    if (t < 1f) return 0.5f * (t * t * ((s + 1f) * t - s));
                    t -= 2f;
                    return 0.5f * (t * t * ((s + 1f) * t + s) + 2f);
                case Ease.InBounce: return 1f - OutBounce(1f - t);
                case Ease.OutBounce: return OutBounce(t);
                case Ease.InOutBounce:
                    if (t < 0.5f) return 0.5f * (1f - OutBounce(1f - t * 2f));
                    return 0.5f * OutBounce(t * 2f - 1f) + 0.5f;
                default: // Unset: the default ease
                    return -t * (t - 2f);
            }
        }

        static float OutBounce(float t)
        {
            const float k = 7.5625f;
            if (t < 1f / 2.75f) return k * t * t;
            if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return k * t * t + 0.75f; }
            if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return k * t * t + 0.9375f; }
            t -= 2.625f / 2.75f;
            return k * t * t + 0.984375f;
        }

        static float Elastic(Ease ease, float t, float duration, float amplitude, float period)
        {
            if (t <= 0f) return 0f;
            if (t >= 1f) return 1f;
            // The period as a share of the loop.
            float p = period > 0f && duration > 0f ? period / duration : (ease == Ease.InOutElastic ? 0.45f : 0.3f);
            float a = amplitude;
            float shift;
            if (a < 1f)
            {
                a = 1f;
                shift = p / 4f;
            }
            else
            {
                shift = p / TwoPi * (float)Math.Asin(1f / a);
            }
            switch (ease)
            {
                case Ease.InElastic:
                    t -= 1f;
                    return -(a * (float)Math.Pow(2, 10 * t) * (float)Math.Sin((t - shift) * TwoPi / p));
                case Ease.OutElastic:
                    return a * (float)Math.Pow(2, -10 * t) * (float)Math.Sin((t - shift) * TwoPi / p) + 1f;
                default:
                    t = t * 2f - 1f;
                    if (t < 0f)
                        return -0.5f * (a * (float)Math.Pow(2, 10 * t) * (float)Math.Sin((t - shift) * TwoPi / p));
                    return a * (float)Math.Pow(2, -10 * t) * (float)Math.Sin((t - shift) * TwoPi / p) * 0.5f + 1f;
            }
        }
    }
}
