/*
 * Shows a compact 200×70 card with the main rider's time gap to the leader and a highlighted block
 * for power savings. Initialize builds the labels once: the gap labels sit on the card itself,
 * while the savings labels are children of a 100×70 dark-gray background so they are placed
 * relative to it. UpdateMainRider rewrites the captions and values from the gap and savings
 * numbers. LayoutChildren then positions each element with the UI library's Layout call.
 */
using Sydenor.Backend.Training.Riders;
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using Sydenor.UI.Factories;

namespace Sydenor.UI.Training.Magnet
{
    public class SimpleMagnetView : MagnetViewBase
    {
        UILabel timeLossValueLabel;
        UILabel timeLossLabel;
        UILabel powerSavingsValueLabel;
        UILabel powerSavingsLabel;
        UIView powerSavingsBackground;

        protected override void Initialize()
        {
            base.Initialize();

            Size = new UnityEngine.Vector2(200, 70);
            BackgroundColor = Colors.Black;
            SetCornerRadius(16);

            powerSavingsBackground = UIRect.Create<UIView>(transform);
            powerSavingsBackground.Size = new UnityEngine.Vector2(100, 70);
            powerSavingsBackground.BackgroundColor = Colors.DarkGray;
            powerSavingsBackground.SetCornerRadius(16);

            timeLossValueLabel = LabelFactory.Create(transform, 36, FontTypeFace.Monospaced);
            timeLossValueLabel.Color = Colors.White;
            timeLossValueLabel.Size = new UnityEngine.Vector2(90, 50);
            timeLossValueLabel.Alignment = UnityEngine.TextAnchor.MiddleRight;
            // Auto-sizing lets long formatted times shrink to fit the 90×50 box instead of
            // spilling over, starting from a maximum size of 36.
            timeLossValueLabel.EnableAutoSizing = true;
            timeLossValueLabel.FontSizeMax = 36;

            timeLossLabel = LabelFactory.Create(transform, 12, FontTypeFace.Proportional);
            timeLossLabel.Color = Colors.White;
            timeLossLabel.Size = new UnityEngine.Vector2(100, 10);
            timeLossLabel.Alignment = UnityEngine.TextAnchor.MiddleCenter;

            powerSavingsValueLabel = LabelFactory.Create(powerSavingsBackground.transform, 36, FontTypeFace.Monospaced);
            powerSavingsValueLabel.Color = Colors.Yellow;
            powerSavingsValueLabel.Size = new UnityEngine.Vector2(90, 50);
            powerSavingsValueLabel.Alignment = UnityEngine.TextAnchor.MiddleRight;
            powerSavingsValueLabel.EnableAutoSizing = true;
            powerSavingsValueLabel.FontSizeMax = 36;

            powerSavingsLabel = LabelFactory.Create(powerSavingsBackground.transform, 12, FontTypeFace.Proportional);
            powerSavingsLabel.Color = Colors.Yellow;
            powerSavingsLabel.Text = I18n.Training.Get("magnetViewPowerSavings");
            powerSavingsLabel.Size = new UnityEngine.Vector2(100, 10);
            powerSavingsLabel.Alignment = UnityEngine.TextAnchor.MiddleCenter;

            // The inherited overlay is moved after everything created above, which in Unity's UI
            // makes it draw on top of those labels and backgrounds.
            leaderDisconnectedOverlay.SetAsLastSibling();
        }

        public override void UpdateMainRider(double gapSeconds, double savings)
        {
            // Only a positive gap reads as behind, so a gap of exactly zero shows the "ahead"
            // caption.
            timeLossLabel.Text = gapSeconds > 0 ? I18n.Training.Get("magnetViewBehindLeader") : I18n.Training.Get("magnetViewAheadOfLeader");
            // The value shows the absolute gap and the caption carries the direction, so −3.2 and
            // 3.2 produce the same number with different captions.
            timeLossValueLabel.Text = TimeFormatter.Format(System.Math.Abs(gapSeconds), TimeFormat.Style15);
            // The "0" format rounds to a whole number, so 12.6 is shown as "13%".
            powerSavingsValueLabel.Text = string.Format("{0:0}%", savings);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            powerSavingsBackground.Layout(1, 1, 1, 1, 0, 0, 0, 0);

            timeLossValueLabel.Layout(0, 0.5f, 0, 0.5f, 0, 0, 0, 5);
            timeLossLabel.Layout(0.25f, 1, 0.5f, 1, 0, 0, 0, 10);

            powerSavingsValueLabel.Layout(0, 0.5f, 0, 0.5f, 0, 0, 0, 5);
            powerSavingsLabel.Layout(0.5f, 1, 0.5f, 1, 0, 0, 0, 10);
        }
    }
}
