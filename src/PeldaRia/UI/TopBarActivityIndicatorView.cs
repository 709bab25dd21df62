using UnityEngine;

namespace PeldaRia.UI
{
    /// <summary>
    /// A thin line along the top bar with a segment sweeping across it while an activity runs.
    /// StartActivity and StopActivity nest: the sweep shows until every started activity stopped.
    /// </summary>
    public class TopBarActivityIndicatorView : UIView
    {
        private const float SweepDuration = 1.2f;
        private const float SegmentFraction = 0.25f;

        private UIView segment;
        private int activities;
        private float startTime;

        private bool Running => activities > 0;

        public void StartActivity()
        {
            if (activities == 0)
            {
                startTime = Time.time;
            }

            activities++;
            segment.Active = true;
        }

        public void StopActivity()
        {
            activities = Mathf.Max(0, activities - 1);
            segment.Active = activities > 0;
        }

        protected override void Initialize()
        {
            base.Initialize();
            segment = Create<UIView>(transform, "segment");
            segment.BackgroundColor = Color.white;
            segment.Active = false;
        }

        protected override void Update()
        {
            base.Update();
            if (!Running)
            {
                return;
            }

            var width = Width * SegmentFraction;
            var cycles = (Time.time - startTime) / SweepDuration;
            var progress = cycles - Mathf.Floor(cycles);
            segment.Size = new Vector2(width, Height);
            segment.Position = new Vector2(-width + (Width + width) * progress, 0);
        }
    }
}
