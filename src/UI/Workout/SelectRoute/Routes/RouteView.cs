/*
 * A card-style button that shows one route: a rounded background screenshot, the route name,
 * distance and climb with separate unit labels, a country flag, and a hover overlay. Initialize
 * builds every child view once. Set either fills them from a route or switches the card to
 * placeholder mode when the route is null, then requests layout. LayoutChildren positions the
 * views differently in each mode. The pointer and selection handlers show or hide the overlay, but
 * never in placeholder mode.
 */
using Sydenor.Backend.Route.Info;
using Sydenor.UI.Common;
using PeldaRia.UI;
using Sydenor.UI.Factories;
using Sydenor.Utils;
using PeldaRia.Utils.Units;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Sydenor.UI.Workout.SelectRoute.Routes
{
    public class RouteView : UIButton
    {
        // MARK: - Constants
        public const int DefaultViewWidth = 382;
        /// <summary>
        /// RoutesListView uses this height, plus its vertical spacing, as the fixed row height. It
        /// uses the default width to work out how many columns fit.
        /// </summary>
        public const int DefaultViewHeight = 313;
        private const string IconsPathFormat = "Images/Icons/{0}";
        private const float Inset = 16;
        private const float VerticalSpace = 29;
        /// <summary>
        /// Caps the name label's height. It is also the offset below the image at which the second
        /// placeholder row is centred.
        /// </summary>
        private const int MaxNameLabelHeight = 58;

        // MARK: - Views
        private MouseOverPointer mouseOverPointer;
        private UILabel nameLabel;
        private UIImageLabel lengthLabel;
        private UILabel lengthUnitLabel;
        private UIImageLabel climbLabel;
        private UILabel climbUnitLabel;
        private CountryFlagImage flagImage;
        private UICachedRawImageView backgroundImageView;
        private UIView overlayBack;
        private UILabel overlayText;

        private UIView placeholderText1;
        private UIView placeholderText2;
        private UIView placeholderCircle;

        // MARK: - Properties
        private bool isPlaceholder;
        public bool IsPlaceholder => isPlaceholder;
        
        /// <summary>
        /// The same surface colour tints the skeleton bars and the background image until its
        /// texture has loaded.
        /// </summary>
        private Color PlaceholderColor => Colors.Workouts.Surface;

        // MARK: - Methods
        protected override void Initialize()
        {
            base.Initialize();

            // This size is only the initial one. RoutesListView overwrites Width for each column
            // layout, so layout code reads Width rather than the constant.
            Size = new Vector2(DefaultViewWidth, DefaultViewHeight);
            SetCornerRadius(Inset);

            // Set enables this only for real routes, so placeholder cards give no hover feedback.
            mouseOverPointer = this.AddComponent<MouseOverPointer>();

            // Three skeleton shapes: a long bar and a short bar with a circle. They are shown in
            // place of the name and stats row while the card has no route.
            placeholderText1 = UIRect.Create<UIView>(transform);
            placeholderText1.Size = new Vector2(296, 24);
            placeholderText1.SetCornerRadius(2f);
            placeholderText1.BackgroundColor = PlaceholderColor;
            
            placeholderText2 = UIRect.Create<UIView>(transform);
            placeholderText2.Size = new Vector2(72, Inset);
            placeholderText2.SetCornerRadius(2f);
            placeholderText2.BackgroundColor = PlaceholderColor;
            
            placeholderCircle = UIRect.Create<UIView>(transform);
            placeholderCircle.Size = new Vector2(Inset, Inset);
            placeholderCircle.SetCornerRadius(Inset / 2);
            placeholderCircle.BackgroundColor = PlaceholderColor;

            // The card itself stays transparent. The visible rounded surface is the background
            // image view.
            BackgroundColor = Color.clear;

            backgroundImageView = UIRect.Create<UICachedRawImageView>(transform, "backgroundImageView");
            backgroundImageView.Color = PlaceholderColor;
            backgroundImageView.SetCornerRadius(Inset);
            backgroundImageView.MaskChildren = true;
            // Until a texture arrives, the image is tinted with the placeholder colour. Switching
            // to white on load shows the texture in its own colours.
            backgroundImageView.Loaded = () =>
            {
                backgroundImageView.Color = Color.white;
            };

            // The overlay is parented to the image view, whose MaskChildren is on, so it is
            // clipped to the image's rounded corners and centred on it in LayoutChildren.
            overlayBack = UIRect.Create<UIView>(backgroundImageView.transform);
            overlayBack.BackgroundColor = Colors.Workouts.Malachite;
            overlayBack.SetCornerRadius(8f);
            overlayBack.Hidden = true;

            overlayText = LabelFactory.Create(overlayBack.transform, I18n.Workout.Get("selectThisRoute"), 24, Fonts.Workouts.Roboto700);
            overlayText.Color = Colors.Workouts.Black;

            nameLabel = LabelFactory.Create(transform, 24, Fonts.Workouts.Roboto700);
            nameLabel.name = "nameLabel";
            nameLabel.Color = Colors.White;
            nameLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            nameLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            nameLabel.Alignment = TextAnchor.UpperLeft;
            nameLabel.EnableAutoSizing = true;
            // Auto-sizing lets long names shrink from 24 down to 20 before wrapping is truncated
            // at MaxNameLabelHeight.
            nameLabel.FontSizeMin = nameLabel.FontSize - 4;
            nameLabel.FontSizeMax = nameLabel.FontSize;
            
            lengthLabel = ImageLabelFactory.Create(transform, 14, Fonts.Workouts.Roboto700);
            lengthLabel.name = "lengthLabel";
            lengthLabel.Sprite = Resources.Load<Sprite>(string.Format(IconsPathFormat, "icon-mainrider"));
            lengthLabel.Image.Size = new Vector2(Inset, 13.87f);
            lengthLabel.Image.Color = Colors.White70;
            lengthLabel.Space = 5;
            
            lengthUnitLabel = LabelFactory.Create(transform, 12, Fonts.Workouts.Roboto700);
            lengthUnitLabel.name = "lengthUnitLabel";

            climbLabel = ImageLabelFactory.Create(transform, 14, Fonts.Workouts.Roboto700);
            climbLabel.name = "climbLabel";
            climbLabel.Sprite = Resources.Load<Sprite>(string.Format(IconsPathFormat, "icon-climb-new"));
            climbLabel.Image.Size = new Vector2(13.33f, 8f);
            climbLabel.Image.Color = Colors.White50;
            climbLabel.Space = 5;
            
            climbUnitLabel = LabelFactory.Create(transform, 12, Fonts.Workouts.Roboto700);
            climbUnitLabel.name = "climbUnitLabel";

            flagImage = UIRect.Create<CountryFlagImage>(transform, "flagImage");
            flagImage.Size = new Vector2(24, Inset);
        }

        /// <summary>
        /// A null route puts the card in placeholder mode, and in that mode index only sets the
        /// fade. Alpha is 1 - index * 0.15, clamped: index 0 gives 1, index 3 gives 0.55, and index
        /// 7 and above give 0, an invisible card.
        /// </summary>
        public void Set(RouteInfoData route, UnitSystem unitSystem, int index)
        {
            isPlaceholder = route == null;

            if (isPlaceholder)
            {
                // Cards are recycled between rows, so clearing the URL and texture stops a
                // previous route's screenshot from showing under the skeleton.
                backgroundImageView.Url = null;
                backgroundImageView.Texture = null;
                Color color = PlaceholderColor;
                color.a = Mathf.Clamp01(1f - index * 0.15f);
                backgroundImageView.Color = color;
                
                placeholderText1.BackgroundColor = color;
                placeholderText2.BackgroundColor = color;
                placeholderCircle.BackgroundColor = color;
            }
            else
            {
                nameLabel.Text = route.Name;

                // Each formatted value is split into number and unit, shown in separate labels:
                // 14-point numbers and 12-point units, bottom-aligned in layout.
                var lengthParts = Utils.Units.FormatDistanceParts(route.Length, unitSystem);

                lengthLabel.Text = lengthParts[0];
                lengthUnitLabel.Text = lengthParts[1];
            
                var climbParts = Utils.Units.FormatClimbParts(route.Upclimb, unitSystem);

                climbLabel.Text = climbParts[0];
                climbUnitLabel.Text = climbParts[1];

                flagImage.CountryCode = route.CountryCode;

                backgroundImageView.Url = route.VideoScreen;

                // If the image for this URL is already loaded, no Loaded callback will restore the
                // tint, so it is set to white here. Otherwise the old texture is dropped and the
                // placeholder tint is kept until loading finishes.
                if (backgroundImageView.IsLoaded)
                {
                    backgroundImageView.Color = Color.white;
                }
                else
                {
                    backgroundImageView.Texture = null;
                    backgroundImageView.Color = PlaceholderColor;
                }
            }

            if (mouseOverPointer != null)
            {
                mouseOverPointer.enabled = isPlaceholder == false;
            }
            
            placeholderText1.Active = isPlaceholder;
            placeholderText2.Active = isPlaceholder;
            placeholderCircle.Active = isPlaceholder;
            nameLabel.Active = isPlaceholder == false;
            lengthLabel.Active = isPlaceholder == false;
            lengthUnitLabel.Active = isPlaceholder == false;
            climbLabel.Active = isPlaceholder == false;
            climbUnitLabel.Active = isPlaceholder == false;
            flagImage.Active =isPlaceholder == false;
            
            // Positions depend on the mode just chosen, so layout is deferred to LayoutChildren
            // rather than done here.
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The image takes the full card width and 213 of its 313 points of height. Both modes
            // place their text rows below its bottom edge.
            backgroundImageView.Size = new Vector2(Width, 213f);

            if (isPlaceholder)
            {
                placeholderText1.Left = 0;
                placeholderText1.CenterY = backgroundImageView.Bottom + VerticalSpace;
            
                placeholderCircle.Left = 0;
                placeholderCircle.CenterY = backgroundImageView.Bottom + MaxNameLabelHeight;
            
                placeholderText2.Left = placeholderCircle.Right + 8;
                placeholderText2.CenterY = backgroundImageView.Bottom + MaxNameLabelHeight;
                
                // Placeholder mode skips the overlay and label layout, since those views are
                // inactive.
                return;
            }

            // The overlay text gets its natural width, capped at the card width minus 80. The
            // overlay box adds 20 on each side and 10 above and below, with a minimum of 160 by
            // 56. For example, with a 382-wide card and 150-wide text, the box is 190 wide.
            var max = Width - 80;
            
            overlayText.TrimSize();
            
            if (overlayText.Width > max)
            {
                overlayText.TrimSize(max);
            }

            overlayBack.Width = Mathf.Max(160, overlayText.Width + 40);
            overlayBack.Height = Mathf.Max(56, overlayText.Height + 20);
            
            overlayBack.Center = backgroundImageView.Size * 0.5f;
            overlayText.Center = overlayBack.Size * 0.5f;
            
            // The name wraps at the card width and is then clipped to MaxNameLabelHeight. The
            // stats row is placed 8 below whatever height results.
            nameLabel.TrimSize(Width);
            if (nameLabel.Height > MaxNameLabelHeight)
            {
                nameLabel.Height = MaxNameLabelHeight;
            }
            nameLabel.Top = backgroundImageView.Bottom + 15;
            nameLabel.Left = 0f;
            
            lengthLabel.TrimSize();
            lengthLabel.Left = 0f;
            lengthLabel.Top = nameLabel.Bottom + 8;
            
            lengthUnitLabel.TrimSize();
            lengthUnitLabel.Left = lengthLabel.Right + 2f;
            lengthUnitLabel.Bottom = lengthLabel.Bottom;
            
            climbLabel.TrimSize();
            // Order along the row: distance number, its unit 2 to the right, then a 16 gap, then
            // climb and its unit, then another 16 gap and the flag. Each position depends on the
            // previous label's trimmed width.
            climbLabel.Left = lengthUnitLabel.Right + Inset;
            climbLabel.CenterY = lengthLabel.CenterY;
            
            climbUnitLabel.TrimSize();
            climbUnitLabel.Left = climbLabel.Right + 2f;
            climbUnitLabel.Bottom = climbLabel.Bottom;
            
            flagImage.Left = climbUnitLabel.Right + Inset;
            flagImage.Bottom = lengthLabel.Bottom;
        }

        /// <summary>
        /// Hover shows the "select this route" overlay. The placeholder check mirrors the disabled
        /// MouseOverPointer.
        /// </summary>
        public override void OnPointerEnter(PointerEventData eventData)
        {
            if (isPlaceholder)
            {
                return;
            }
            
            overlayBack.Hidden = false;
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            if (isPlaceholder)
            {
                return;
            }

            overlayBack.Hidden = true;
        }

        /// <summary>
        /// Selection by the event system reuses the hover handlers so a selected card shows the
        /// same overlay. Both handlers ignore the null event data.
        /// </summary>
        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            OnPointerEnter(null);
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            base.OnDeselect(eventData);
            OnPointerExit(null);
        }
    }
}
