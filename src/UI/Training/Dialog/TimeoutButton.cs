/*
 * Button with a radial countdown badge. Update advances the countdown every frame from the clock
 * and subtracts time spent paused. When the unpaused time passes CountdownDuration, TimedAction is
 * invoked once. Pause and Unpause only flip a flag that Update reads. The badge fill and the whole
 * seconds shown are both derived from the same elapsed values.
 */
using System;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.Utils.Clocks;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Training.Dialog
{
    public class TimeoutButton : UIButton
    {
        public int CountdownDuration { get; set; }
        public Action TimedAction;
        
        private const string CountdownBackground = "Images/Backgrounds/countdown_background_white";
 
        private double elapsedCountdownTime;
        private double elapsedPauseTime;
        
        private TimeSpan lastUpdate;
        
        private float countdownRatio;

        private bool paused;

        private UILabel countdownLabel;
        private UIImage countdownBackground;

        protected override void Initialize()
        {
            base.Initialize();

            // Half the height as the corner radius gives fully rounded ends.
            SetCornerRadius(Height / 2);
            
            countdownBackground = UIRect.Create<UIImage>(transform, "countdownBackground");
            countdownBackground.Sprite = Resources.Load<Sprite>(CountdownBackground);
            countdownBackground.Size = countdownBackground.NativeSize / 2;
            countdownBackground.ImageType = UnityEngine.UI.Image.Type.Filled;
            countdownBackground.FillMethod = UnityEngine.UI.Image.FillMethod.Radial360;
            countdownBackground.ImageComponent.fillOrigin = (int)UnityEngine.UI.Image.Origin360.Top;
            // The fill starts at the top and runs counter-clockwise as the ratio grows.
            countdownBackground.ImageComponent.fillClockwise = false;

            countdownLabel = Factories.LabelFactory.Create(countdownBackground.transform, 16, Fonts.DriveMonoExtraBold);
            countdownLabel.Size = new Vector2(countdownBackground.Width, countdownBackground.Height - 4);
            countdownLabel.name = "countdownLabel";

            SetPreferredWidth();
        }

        public void Pause()
        {
            if (paused)
                return;

            paused = true;
        }

        public void Unpause()
        {
            if (!paused)
                return;

            paused = false;
        }

        protected override void Start()
        {
            base.Start();
            
            // Setting lastUpdate in Start keeps the first frame's delta from counting time spent
            // before the button became active.
            lastUpdate = Clock.Now;
        }

        protected override void Update()
        {
            base.Update();

            // A zero or negative duration disables the countdown. It is also set to -1 after
            // firing, so TimedAction runs only once.
            if (CountdownDuration <= 0)
                return;

            var elapsedTime = Clock.SecondsSince(lastUpdate);
            lastUpdate = Clock.Now;
            elapsedCountdownTime += elapsedTime;
            
            if (paused)
            {
                // Paused time grows alongside total time, so the effective elapsed time, total
                // minus paused, stays frozen while paused.
                if (elapsedPauseTime < elapsedCountdownTime)
                    elapsedPauseTime += elapsedTime;
            }
            else
            {
                if (elapsedCountdownTime - elapsedPauseTime > CountdownDuration)
                {
                    TimedAction?.Invoke();
                    CountdownDuration = -1;
                }
            }

            countdownRatio = (float)(elapsedCountdownTime - elapsedPauseTime) / CountdownDuration;
            
            countdownBackground.FillAmount = countdownRatio;
            // Shows the remaining seconds rounded up and capped at the duration. For example, with
            // duration 10, total 4.3 and paused 1, it shows ceil(6.7) = 7 and the fill is 0.33.
            countdownLabel.Text = Mathf.Min(
                Mathf.CeilToInt((float)(CountdownDuration - elapsedCountdownTime + elapsedPauseTime)), CountdownDuration).ToString();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            countdownLabel.Top = 4;
            // The badge is centred in a square as high as the button, at its left end.
            countdownBackground.Center = new Vector2(Height / 2, Height / 2);
            Label.Right = Width - 24;
        }

        public override void SetPreferredWidth()
        {
            // The width is the badge plus the label plus 34 units of padding; it is recomputed in
            // Initialize once the badge exists.
            Width = countdownBackground.Width + Label.Width + 34;
            NeedsLayoutChildren = true;
        }
    }
}
