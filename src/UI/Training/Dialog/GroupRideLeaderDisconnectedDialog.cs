/*
 * Shows a fixed-size group-ride notice with an icon, a small gray title and a large white message,
 * stacked and centred horizontally. Each element is built once in Initialize, and LayoutChildren
 * places it at a fixed vertical offset.
 */
using Sydenor.UI.Dialog;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training.Dialog
{
    public class GroupRideLeaderDisconnectedDialog : BaseDialog
    {
        private const string GroupRideIcon = "Images/Icons/icon-groupride";
        
        private UIImage icon;
        private UILabel titleLabel;
        private UILabel descriptionLabel;
        
        protected override void Initialize()
        {
            base.Initialize();
            
            icon = UIRect.Create<UIImage>(transform);
            icon.Sprite = Resources.Load<Sprite>(GroupRideIcon);
            icon.Size = new Vector2(46, 46);
            icon.Color = Colors.White;
            
            titleLabel = Factories.LabelFactory.Create(transform, 14, Fonts.WorkSansBold);
            titleLabel.Text = I18n.Training.Get("groupRideLeaderDisconnectedDialogTitle");
            titleLabel.Color = Colors.LightGray;
            titleLabel.Alignment = TextAnchor.MiddleCenter;
            titleLabel.Size = new Vector2(Width, 20);
            
            descriptionLabel = Factories.LabelFactory.Create(transform, 36, Fonts.WorkSansBold);
            descriptionLabel.Text = I18n.Training.Get("groupRideLeaderDisconnectedText");
            descriptionLabel.Color = Colors.White;
            descriptionLabel.Alignment = TextAnchor.MiddleCenter;
            descriptionLabel.Size = new Vector2(239, 80);
        }

        /// <summary>
        /// Returning null leaves the dialog without a main action button, so nothing here gives the
        /// user a button to press.
        /// </summary>
        protected override UIButton CreateMainButton(Transform parent)
        {
            return null;
        }

        /// <summary>
        /// The size is fixed at 368 by 213, so the 239-wide, 80-high description must fit inside it
        /// whatever the localized text length.
        /// </summary>
        protected override Vector2 GetDialogSize()
        {
            return new Vector2(368, 213);
        }

        /// <summary>
        /// The vertical offsets stack the elements: the 46-high icon sits at 23, the title at 91
        /// and the description at 111, just below the 20-high title.
        /// </summary>
        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            icon.Layout(0.5f, 0, 0.5f, 0, 0, 23, 0, 0);
            titleLabel.Layout(0.5f, 0, 0.5f, 0, 0, 91, 0, 0);
            descriptionLabel.Layout(0.5f, 0, 0.5f, 0, 0, 111, 0, 0);
        }
    }    
}
