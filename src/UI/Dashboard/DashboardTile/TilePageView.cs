/*
 * Base for pages in a dashboard tile, with hooks that do nothing by default: an empty navigation
 * box, no surrounding setup and no interactability change. MeasurePreferredHeight measures how
 * tall a label is for a given number of lines.
 */
using PeldaRia.UI;
using System;
using System.Linq;

namespace Sydenor.UI.Dashboard.DashboardTile
{
    public class TilePageView : UIView
    {
        public Action<bool> WaitingStateChanged;

        public Action NeedsNavigationUpdate;

        public virtual Common.Navigation.Node.NavBox Navigation(Common.Navigation.UINavigation navigation)
        {
            return new Common.Navigation.Node.NavBox();
        }

        public virtual void SetSurrounding(Common.Navigation.UINavigation navigation, Common.Navigation.Node.NavBox surrounding)
        {
        }

        public virtual void SetInteractable(bool value) { }

        /// <summary>
        /// Sets the text to the given number of lines of "Ég" and trims the label to read its
        /// height, then restores the original text and size. For 2 lines the text is "Ég\nÉg".
        /// </summary>
        public static float MeasurePreferredHeight(UILabel label, int lines)
        {
            string tmp = label.Text;
            var size = label.Size;
            label.Text = string.Join("\n", Enumerable.Repeat("Ég", lines).ToArray());

            label.TrimSize();

            float height = label.Height;

            label.Text = tmp;
            label.Size = size;

            return height;
        }
    }
}
