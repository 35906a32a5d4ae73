// Stand-in for DOTween (Demigiant's tween engine): the tweener that drives one value of a target
// through a getter and a setter.
using System;
using UnityEngine;

namespace DG.Tweening.Core
{
    public sealed class TweenerCore<T> : Tweener
    {
        private readonly Func<T> getter;
        private readonly Action<T> setter;
        private readonly Func<T, T, float, T> lerp;
        private readonly T endValue;
        private readonly bool endsOnStart;
        private T startValue;

        /// <summary>endsOnStart: a shake, which ends back on its start value.</summary>
        internal TweenerCore(UnityEngine.Object target, Func<T> getter, Action<T> setter, T endValue, float duration, Func<T, T, float, T> lerp, bool endsOnStart = false)
        {
            this.target = target;
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration;
            this.lerp = lerp;
            this.endsOnStart = endsOnStart;
        }

        internal override void Startup()
        {
            startValue = getter();
        }

        internal override void Apply(float ratio)
        {
            setter(lerp(startValue, endValue, ratio));
        }

        internal override void ApplyEnd()
        {
            setter(endsOnStart ? startValue : endValue);
        }

        /// <summary>
        /// DOTween warns and keeps the old start when the new start value is of the wrong type, but
        /// this stub converts it: Vector2 and Vector3 into each other, other values through
        /// Convert.ChangeType.
        /// </summary>
        internal override void SetStart(object value)
        {
            if (value is Vector3 && typeof(T) == typeof(Vector2))
            {
                value = (Vector2)(Vector3)value;
            }
            else if (value is Vector2 && typeof(T) == typeof(Vector3))
            {
                value = (Vector3)(Vector2)value;
            }
            else if (!(value is T))
            {
                value = Convert.ChangeType(value, typeof(T));
            }
            startValue = (T)value;
            setter(startValue);
        }
    }
}
