/*
 * Extends the regular route detail view with a laps label that carries a multi-lap icon. SetLaps
 * fills the label and shows it only for more than one lap. Each layout pass trims the label to fit
 * its text and places it at a fixed offset after the base layout.
 */
using Sydenor.UI.Common.Route;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.UI.Dashboard.Event
{
    public class OnlineRaceRouteDetailViewBase : RouteDetailRegularView
    {
        private const string MultiLapIcon = "Images/Icons/icon-multilap";

        protected UIImageLabel lapsLabel;
        
        protected override void Initialize()
        {
            base.Initialize();

            lapsLabel = ImageLabelFactory.Create(transform, Resources.Load<Sprite>(MultiLapIcon));
            lapsLabel.Image.Size = new Vector2(16f, 16f);
            lapsLabel.name = nameof(lapsLabel);
        }

        public void SetLaps(int laps)
        {
            lapsLabel.Text = laps.ToString();
            // Shown only for more than one lap; 0 or 1 hides it, while 3 shows "3". The relayout
            // request lets TrimSize fit the new text.
            lapsLabel.Active = laps > 1;
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            // Runs after the base layout, so subclasses that call this first can still move the
            // label afterwards.
            lapsLabel.TrimSize();
            lapsLabel.Left = 23f;
            lapsLabel.Top = 135f;
        }
    }
}
