/*
 * Draws one country row: a bold white name on the left and a right-pointing arrow icon on the
 * right. SetCountryName changes the text and flags a relayout. LayoutChildren sizes the label to
 * the space left between the two insets and the arrow.
 */
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using UnityEngine;

namespace Sydenor.UI.Login.SignUp
{
    public class CountryListViewItem : UIListViewItem
    {
        private const int Inset = 22;

        /// <summary>
        /// The data source reports this as the height of every country row.
        /// </summary>
        public const int ViewHeight = 45;

        private UILabel countryNameLabel;
        private UIImage arrow;

        protected override void Initialize()
        {
            base.Initialize();

            // country name
            countryNameLabel = LabelFactory.Create(transform, 19, Fonts.WorkSansBold);
            countryNameLabel.Color = Colors.White;
            countryNameLabel.Alignment = TextAnchor.MiddleLeft;
            // Text wraps horizontally, and lines that do not fit the 23-unit label height are cut
            // off.
            countryNameLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            countryNameLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;

            // arrow image
            arrow = UIRect.Create<UIImage>(transform);
            arrow.Sprite = Resources.Load<Sprite>("Images/Icons/arrow-right");
            arrow.Size = new Vector2(11, 22);
        }

        public void SetCountryName(string country)
        {
            countryNameLabel.Text = country;
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The label width leaves Inset on both sides, the arrow's width and a 5-unit gap. A
            // 375-wide row gives 375 - 44 - 11 - 5 = 315.
            countryNameLabel.Size = new Vector2(Width - Inset * 2 - arrow.Width - 5, 23);
            countryNameLabel.Layout(0, 0.5f, 0, 0.5f, Inset, 0, 0, 0);

            arrow.Layout(1, 0.5f, 1, 0.5f, 0, 0, Inset, 0);
        }
    }
}
