/*
 * Mobile variant of the About screen. It replaces the base sizes with fixed values rounded to
 * whole pixels, places the logo below a 32-pixel title, and makes both top background frames tall
 * enough for the taller content column.
 */
using Sydenor.UI.Common.Title;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Menu
{
    public class AboutScreenMobile : AboutScreenBase
    {
        private const int MinTopFrameHeight = 300;

        protected override TitleViewBase CreateTitleView()
        {
            return UIRect.Create<TitleViewMobile>(transform);
        }

        protected override void SetupSizes()
        {
            // Each value is rounded with Mathf.RoundToInt; for example 9.84 becomes 10 and 19.68
            // becomes 20.
            halfSpacing = Mathf.RoundToInt(9.84f);
            spacing = Mathf.RoundToInt(19.68f);
            viewTitleSize = Mathf.RoundToInt(20.5f);
            regularSize = Mathf.RoundToInt(13.12f);
            largeSize = Mathf.RoundToInt(15.58f);
            sp8 = Mathf.RoundToInt(6.56f);
            sp16 = Mathf.RoundToInt(13.12f);
            sp22 = Mathf.RoundToInt(18.04f);
            sp24 = Mathf.RoundToInt(19.68f);
            sp32 = Mathf.RoundToInt(26.24f);
            sp40 = Mathf.RoundToInt(32.8f);
            sp112 = Mathf.RoundToInt(91.84f);

            TopFramesWidth = Mathf.RoundToInt(344.40f);
            // Starts at the minimum; UpdateBackgroundColumnsHeight raises it once the column
            // heights are known.
            TopFramesHeight = MinTopFrameHeight;
            BottomFrameHeight = 32;

            // 344.40 rounds to 344; minus 22.96 gives 321.04, which rounds to 321.
            contentWidth = Mathf.RoundToInt(TopFramesWidth - 22.96f);
        }

        protected override void LayoutHeader()
        {
            title.Size = new Vector2(Width, 32);
            title.Layout(0.5f, 0, 0.5f, 0);

            logo.Layout(anchorMinX: 0.5f, anchorMinY: 0f, anchorMaxX: 0.5f, anchorMaxY: 0f,
                top: title.Bottom + sp40);
        }

        protected override void UpdateBackgroundColumnsHeight(int leftHeight, int rightHeight)
        {
            // Example: columns of 250 and 420 give 420, and with spacing at 20 the frames become
            // 460 high; columns shorter than 300 still give 340. Both frames get the same size so
            // they line up.
            var contentHeight = Mathf.Max(leftHeight, rightHeight, MinTopFrameHeight);
            TopFramesHeight = Mathf.RoundToInt(contentHeight + spacing + spacing);

            mainInfoBackgroundLeft.Size = new Vector2(TopFramesWidth, TopFramesHeight);
            mainInfoBackgroundRight.Size = new Vector2(TopFramesWidth, TopFramesHeight);
        }
    }
}
