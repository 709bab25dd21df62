using System;
using UnityEngine;

namespace PeldaRia.UI.Animations
{
    /// <summary>
    /// A value moving from a start to a target over a duration, read on demand: GetValue answers
    /// the value for the current Time.time, IsFinished once the duration has passed.
    /// </summary>
    public abstract class ValueAnimation<T>
    {
        private readonly float startTime;
        private readonly float duration;

        protected ValueAnimation(T from, T to, float duration, Action completed)
        {
            From = from;
            TargetValue = to;
            this.duration = duration;
            startTime = Time.time;
            Completed = completed;
        }

        public T From { get; }

        /// <summary>
        /// The value the animation ends at; it may be moved while the animation runs.
        /// </summary>
        public T TargetValue { get; set; }

        /// <summary>
        /// Handler the owner runs once the animation is finished.
        /// </summary>
        public Action Completed { get; set; }

        /// <summary>
        /// Progress from 0 to 1.
        /// </summary>
        public float Progress => duration <= 0 ? 1f : Mathf.Clamp01((Time.time - startTime) / duration);

        public bool IsFinished => Progress >= 1f;

        public float RemainingTime => Mathf.Max(0f, startTime + duration - Time.time);

        /// <summary>
        /// Moves the target while keeping the start and the timing.
        /// </summary>
        public void UpdateTargetValue(T to)
        {
            TargetValue = to;
        }

        public object GetValue()
        {
            return Interpolate(From, TargetValue, Progress);
        }

        protected abstract T Interpolate(T from, T to, float t);
    }

    public class FloatAnimation : ValueAnimation<float>
    {
        public FloatAnimation(float from, float to, float duration, Action completed = null)
            : base(from, to, duration, completed)
        {
        }

        protected override float Interpolate(float from, float to, float t)
        {
            return from + (to - from) * t;
        }
    }

    public class Vector3Animation : ValueAnimation<Vector3>
    {
        public Vector3Animation(Vector3 from, Vector3 to, float duration, Action completed = null)
            : base(from, to, duration, completed)
        {
        }

        /// <summary>
        /// Per-component interpolation (from, to, t); linear when not set.
        /// </summary>
        public Func<float, float, float, float> Interpolation { get; set; }

        protected override Vector3 Interpolate(Vector3 from, Vector3 to, float t)
        {
            var interpolation = Interpolation ?? ((a, b, f) => a + (b - a) * f);
            return new Vector3(interpolation(from.x, to.x, t), interpolation(from.y, to.y, t), interpolation(from.z, to.z, t));
        }
    }

    public class QuaternionAnimation : ValueAnimation<Quaternion>
    {
        public QuaternionAnimation(Quaternion from, Quaternion to, float duration, Action completed = null)
            : base(from, to, duration, completed)
        {
        }

        /// <summary>
        /// Spherical interpolation along the shorter arc.
        /// </summary>
        protected override Quaternion Interpolate(Quaternion from, Quaternion to, float t)
        {
            return Quaternion.Slerp(from, to, t);
        }
    }
}
