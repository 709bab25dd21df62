/*
 * Base for the split panels that sit to the left of the results grid. Initialize gives every panel
 * the same 368×95 size, a 16 corner radius, a background colour chosen by the subclass, and a
 * title label across the top 22 units. Subclasses write the title only through SetSplitPanelTitle.
 */
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training.Splits
{
    public abstract class SplitPanelViewBase : UIView
    {
        const int width = 368;
        const int height = 95;
        const int titleHeight = 22;
        UILabel panelTitle;

        /// <summary>
        /// This is called from inside Initialize before a subclass's own Initialize body runs, so
        /// an override must not depend on fields that the subclass creates there.
        /// </summary>
        protected abstract Color SetBackgroundColor ();

        protected override void Initialize()
        {
            base.Initialize();
            Size = new Vector2(width, height);
            SetCornerRadius(16);
            BackgroundColor = SetBackgroundColor ();
            panelTitle = LabelFactory.Create(transform, 16);
            panelTitle.Color = Colors.White;
            panelTitle.Size = new Vector2(width, titleHeight);
            panelTitle.Alignment = TextAnchor.LowerCenter;
        }

        protected void SetSplitPanelTitle(string title)
        {
            panelTitle.Text = title;
        }
    }
}
