/*
 * A row of CareerProgressBar segments that widen from left to right and fill in order for a value
 * from 0 to the segment count. Setting ProgressBarCount creates or destroys bars to match.
 * SetValue fills whole bars and then one partial bar. Layout scales every reference width and gap
 * by the ratio of actual to reference width.
 */
using System.Collections.Generic;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.UserProfile.Career
{
    public class CareerProgressView : UIRect
    {
        public const int DefaultProgressBarCount = 10;

        private const float ReferenceHeight = 8f;
        private const float ReferenceSpace = 12f;
        
        private readonly List<CareerProgressBar> progressBars = new List<CareerProgressBar>();

        private float value;
        private int progressBarCount;

        public int ProgressBarCount
        {
            get => progressBarCount;
            set
            {
                if (progressBarCount != value)
                {
                    progressBarCount = value;
                    UpdateProgressBars();
                }
            }
        }
        
        protected override void Initialize()
        {
            base.Initialize();

            // The count is set before Size because the reference width depends on it: 10 bars give
            // 9 * 12 + 330 + 120 = 558.
            ProgressBarCount = DefaultProgressBarCount;
            Size = new Vector2(GetReferenceWidth(), ReferenceHeight);
        }

        public void SetValue(float value)
        {
            // Example: 3.4 with 10 bars fills bars 0 to 2, sets bar 3 to 0.4 and leaves the rest
            // empty.
            value = Mathf.Clamp(value, 0, ProgressBarCount);
            if (this.value == value)
                return;
            this.value = value;
            UpdateProgress();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            var referenceWidth = GetReferenceWidth();
            // Scale keeps proportions: a width of 279 against 558 gives 0.5, so gaps become 6.
            var scale = Width / referenceWidth;
            
            var space = scale * ReferenceSpace;
            var offsetX = 0f;
            
            for (int i = 0; i < progressBars.Count; i++)
            {
                var bar = progressBars[i];
                
                bar.Width = scale * GetProgressBarReferenceWidth(i);
                bar.Height = Height;
                bar.Position = new Vector2(offsetX, 0);
                
                offsetX = bar.Right + space;
            }
        }

        private void UpdateProgressBars()
        {
            // Extra bars are removed from the end and their GameObjects destroyed; missing bars
            // are appended with one-based names.
            while (progressBars.Count > ProgressBarCount)
            {
                var lastIndex = progressBars.Count - 1;
                var bar = progressBars[lastIndex];
                progressBars.RemoveAt(lastIndex);
                Destroy(bar.gameObject);
            }

            for (int i = progressBars.Count; i < ProgressBarCount; i++)
            {
                var bar = UIRect.Create<CareerProgressBar>(transform);
                bar.name = $"progressBar{i + 1}";
                progressBars.Add(bar);
            }
            
            NeedsLayoutChildren = true;
        }

        private void UpdateProgress()
        {
            // All bars are reset first, so a lower value empties bars filled earlier.
            foreach (var bar in progressBars)
            {
                bar.SetValue(0);
            }

            var integralProgress = (int)value;
            var fractionalProgress = value - integralProgress;
            for (var i = 0; i < integralProgress && i < ProgressBarCount; i++)
            {
                progressBars[i].SetValue(1);
            }

            // When the value equals the count, every bar is full and there is no partial bar to
            // index.
            if (integralProgress < ProgressBarCount)
            {
                progressBars[integralProgress].SetValue(fractionalProgress);
            }
        }

        private float GetReferenceWidth()
        {
            var width = (ProgressBarCount - 1) * ReferenceSpace;

            for (var i = 0; i < ProgressBarCount; i++)
            {
                width += GetProgressBarReferenceWidth(i);
            }

            return width;
        }

        private float GetProgressBarReferenceWidth(int index)
        {
            // Bar i has reference width i(i+1) + 12: 12, 14, 18, 24, up to 102 for the tenth bar.
            return index * (index + 1) + 12;
        }
    }
}
