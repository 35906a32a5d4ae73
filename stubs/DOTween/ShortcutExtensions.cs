// Stand-in for DOTween (Demigiant's tween engine): the shortcut methods (DOMove, DOFade, ...) of the
// core and of its UI and Sprite modules, each making a tween on its target.
using System;
using System.Text;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public enum RotateMode
    {
        Fast,
        FastBeyond360,
        WorldAxisAdd,
        LocalAxisAdd
    }

    public enum ScrambleMode
    {
        None,
        All,
        Uppercase,
        Lowercase,
        Numerals,
        Custom
    }

    /// <summary>Snapping and rotate modes are accepted and ignored.</summary>
    public static class ShortcutExtensions
    {
        private static readonly System.Random random = new System.Random();

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Make(target, () => target.position, v => target.position = v, endValue, duration, Lerp);
        }

        /// <summary>
        /// DOTween's Fast mode turns along the shortest way, but this stub lerps each Euler angle
        /// on its own, so a turn from 350 to 10 degrees sweeps back through 180 instead of crossing
        /// 0.
        /// </summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return Make(target, () => target.eulerAngles, v => target.eulerAngles = v, endValue, duration, Lerp);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return Make(target, () => target.localScale, v => target.localScale = v, endValue, duration, Lerp);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return Make(target, () => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration, Lerp);
        }

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return Make(target, () => target.sizeDelta, v => target.sizeDelta = v, endValue, duration, Lerp);
        }

        /// <summary>Jitters the anchored position around its start, fading out, and ends back on the start.</summary>
        public static Tweener DOShakeAnchorPos(this RectTransform target, float duration, float strength = 100, int vibrato = 10, float randomness = 90, bool snapping = false, bool fadeOut = true)
        {
            Func<Vector2, Vector2, float, Vector2> shake = (start, end, t) =>
            {
                float power = strength * (fadeOut ? 1f - t : 1f);
                return new Vector2(start.x + UnityEngine.Random.Range(-power, power), start.y + UnityEngine.Random.Range(-power, power));
            };
            return TweenManager.Add(new TweenerCore<Vector2>(target, () => target.anchoredPosition, v => target.anchoredPosition = v, Vector2.zero, duration, shake, true));
        }

        public static Tweener DOColor(this Image target, Color endValue, float duration)
        {
            return Make(target, () => target.color, v => target.color = v, endValue, duration, Lerp);
        }

        public static Tweener DOFillAmount(this Image target, float endValue, float duration)
        {
            endValue = Math.Max(0f, Math.Min(1f, endValue));
            return Make(target, () => target.fillAmount, v => target.fillAmount = v, endValue, duration, Lerp);
        }

        public static Tweener DOColor(this Text target, Color endValue, float duration)
        {
            return Make(target, () => target.color, v => target.color = v, endValue, duration, Lerp);
        }

        public static Tweener DOFade(this Text target, float endValue, float duration)
        {
            return Make(target, () => target.color.a, a => target.color = WithAlpha(target.color, a), endValue, duration, Lerp);
        }

        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            return Make(target, () => target.color.a, a => target.color = WithAlpha(target.color, a), endValue, duration, Lerp);
        }

        /// <summary>Writes the end text from the left over the start text (or over scrambled characters).</summary>
        public static Tweener DOText(this Text target, string endValue, float duration, bool richTextEnabled = true, ScrambleMode scrambleMode = ScrambleMode.None, string scrambleChars = null)
        {
            endValue = endValue ?? "";
            Func<string, string, float, string> write = (start, end, t) =>
            {
                start = start ?? "";
                int shown = (int)(end.Length * t);
                StringBuilder text = new StringBuilder(end.Substring(0, shown));
                string chars = ScrambleChars(scrambleMode, scrambleChars);
                if (chars == null)
                {
                    return text.Append(start.Length > shown ? start.Substring(shown) : "").ToString();
                }
                for (int i = shown; i < end.Length; i++)
                {
                    text.Append(chars[random.Next(chars.Length)]);
                }
                return text.ToString();
            };
            return Make(target, () => target.text, v => target.text = v, endValue, duration, write);
        }

        /// <summary>Stops every live tween on the target (completing it when complete is true); returns how many.</summary>
        public static int DOKill(this Component target, bool complete = false)
        {
            return TweenManager.Kill(target, complete);
        }

        private static Tweener Make<T>(UnityEngine.Object target, Func<T> getter, Action<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
        {
            return TweenManager.Add(new TweenerCore<T>(target, getter, setter, endValue, duration, lerp));
        }

        private static string ScrambleChars(ScrambleMode mode, string custom)
        {
            const string upper = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            const string lower = "abcdefghijklmnopqrstuvwxyz";
            const string digits = "0123456789";
            switch (mode)
            {
                case ScrambleMode.All:
                    return upper + lower + digits;
                case ScrambleMode.Uppercase:
                    return upper;
                case ScrambleMode.Lowercase:
                    return lower;
                case ScrambleMode.Numerals:
                    return digits;
                case ScrambleMode.Custom:
                    return string.IsNullOrEmpty(custom) ? null : custom;
                default:
                    return null;
            }
        }

        private static Color WithAlpha(Color color, float alpha)
        {
            color.a = alpha;
            return color;
        }

        private static float Lerp(float a, float b, float t)
        {
            return a + (b - a) * t;
        }

        private static Vector2 Lerp(Vector2 a, Vector2 b, float t)
        {
            return new Vector2(Lerp(a.x, b.x, t), Lerp(a.y, b.y, t));
        }

        private static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            return new Vector3(Lerp(a.x, b.x, t), Lerp(a.y, b.y, t), Lerp(a.z, b.z, t));
        }

        private static Color Lerp(Color a, Color b, float t)
        {
            return new Color(Lerp(a.r, b.r, t), Lerp(a.g, b.g, t), Lerp(a.b, b.b, t), Lerp(a.a, b.a, t));
        }
    }
}
