/*
 * Draws one remembered user as a clear 68x110 button tile. It holds a 52x52 avatar with a coloured
 * border and background, the name label along the bottom, and a small round remove button near the
 * avatar's top-right corner. Set binds the user's Id, name, avatar URL and colour, and it attaches
 * the remove callback.
 */
using Sydenor.UI.Common.Avatar;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.Login.User
{
    public class UserListViewItem : UIButton
    {
        public const float DefaultWidth = 68;
        public const float DefaultHeight = 110;

        private AvatarView avatar;
        private UILabel userNameLabel;
        
        public UIButton RemoveButton { get; set; }

        /// <summary>
        /// UserListViewBase matches pages against this to find the one to remove.
        /// </summary>
        public int UserId { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();

            // background button
            BackgroundColor = Colors.Clear;

            // userimageview
            avatar = UIRect.Create<AvatarView>(transform);
            avatar.AllowsMouseOver = true;
            avatar.BorderWidth = 2;
            avatar.Size = new Vector2(52, 52);

            RemoveButton = ButtonFactory.CreateWhite(transform, null, Resources.Load<Sprite>("Images/Icons/close-mini"), ButtonSize.Small, ButtonStyle.Round);
            RemoveButton.Image.Size = new Vector2(9, 9);
            RemoveButton.Image.Color = Colors.Black;
            
            // label
            userNameLabel = LabelFactory.Create(transform, 12);
            userNameLabel.Alignment = TextAnchor.UpperCenter;
            // The font shrinks from the initial size of 12 down to 10 to fit longer names.
            userNameLabel.EnableAutoSizing = true;
            userNameLabel.FontSizeMin = 10;
            userNameLabel.FontSizeMax = userNameLabel.FontSize;
            userNameLabel.Height = 45;
            Size = new Vector2(DefaultWidth, DefaultHeight);
            SetCornerRadius(4);
        }

        public void Set(int userId, string userName, string avatarUrl, Color avatarBackgroundColor, System.Action<int> removeButtonClickedAction)
        {
            UserId = userId;
            userNameLabel.Text = userName;
            avatar.Url = avatarUrl;
            avatar.BorderColor = avatarBackgroundColor;
            avatar.BackgroundColor = avatarBackgroundColor;
            // The lambda reads UserId when clicked, so it reports the Id from the latest Set call.
            RemoveButton.OnClick.AddListener(() => removeButtonClickedAction(UserId));
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            avatar.Layout(0.5f, 0, 0.5f, 0, 0, 6, 0, 0);
            
            RemoveButton.Top = 0;
            // The remove button sits on the tile's top edge, with its right edge 6 units past the
            // avatar's right edge.
            RemoveButton.Right = avatar.Right + 6;

            // The label spans the full tile width so centered names use all the available space.
            userNameLabel.Width = Width;
            userNameLabel.Layout(0.5f, 1, 0.5f, 1, 0, 0, 0, 0);
        }
    }
}
