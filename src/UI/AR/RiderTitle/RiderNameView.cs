/*
 * Builds a world-space rider name tag: a semi-transparent black panel with an avatar on the left
 * and a white name label to its right. Initialize creates the Canvas, the collider and both
 * children, then calls TrimSize, so the tag has a size before any text is set. The setters only
 * forward values to the avatar or the label. After a name change, callers must call TrimSize again
 * so the panel follows the new label width; LayoutChildren then places the children within that
 * size.
 */
using UnityEngine;
using PeldaRia.UI;
using Sydenor.UI.Common.Avatar;

namespace Sydenor.UI.AR.RiderTitle
{
    public class RiderNameView : UIView
    {
        public Canvas CanvasComponent { get; private set; }
        public BoxCollider BoxColliderComponent { get; private set; }
 
        public AvatarView AvatarView { get; private set; }
        public UILabel NameLabel { get; private set; }

        public const float DefaultAvatarBorderWidth = 2;

        private const float AvatarSize = 30;
        private const float AvatarInset = 2;
        private const float RightInset = 15;
        private const float Space = 10;

        protected override void Initialize()
        {
            base.Initialize();

            CanvasComponent = AddComponent<Canvas>();
            CanvasComponent.renderMode = RenderMode.WorldSpace;
            BoxColliderComponent = AddComponent<BoxCollider>();

            BackgroundColor = new Color(0f, 0f, 0f, 0.5f);

            //Avatar
            AvatarView = Create<AvatarView>(transform);
            AvatarView.BorderWidth = DefaultAvatarBorderWidth;
            AvatarView.Size = new Vector2(AvatarSize, AvatarSize);

            //Name
            NameLabel = Create<UILabel>(transform, "NameLabel");
            NameLabel.Color = Color.white;
            NameLabel.FontSize = 18;

            TrimSize();
        }

        public void SetAvatarUrl(string url)
        {
            AvatarView.Url = url;
        }

        public void SetAvatarResourceIcon(AvatarView.IconType iconType)
        {
            AvatarView.SetResourceIcon(iconType);
        }

        public void SetAvatarBorderColor(Color color)
        {
            AvatarView.BorderColor = color;
        }

        public void SetAvatarBorderWidth(float borderWidth)
        {
            AvatarView.BorderWidth = borderWidth;
        }

        public void SetName(string name)
        {
            NameLabel.Text = name;
        }

        public void TrimSize()
        {
            NameLabel.TrimSize();

            // With a 30-wide avatar and a 100-wide label this gives 2 + 30 + 10 + 100 + 15 = 157
            // wide and 2 * 2 + 30 = 34 high. The label is trimmed first so its width is current.
            Width = AvatarInset + AvatarView.Width + Space + NameLabel.Width + RightInset;
            Height = 2 * AvatarInset + AvatarView.Height;         
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The collider covers the central three quarters of the panel and has no depth, for
            // example 117.75 by 25.5 for a 157 by 34 tag.
            BoxColliderComponent.size = new Vector3(0.75f * Width, 0.75f * Height, 0f);

            //Avatar
            AvatarView.Left = AvatarInset;
            AvatarView.CenterY = 0.5f * Height;

            //Name
            NameLabel.Left = AvatarView.Right + Space;
            NameLabel.CenterY = 0.5f * Height;
        }
    }
}
