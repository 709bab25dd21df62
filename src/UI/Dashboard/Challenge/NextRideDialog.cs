/*
 * Shows a modal dialog for one challenge with its title, logo, point count and a horizontal strip
 * of clickable tiles, one per route or workout segment. SetData turns each segment into a tile of
 * the matching kind and keeps the tiles in a list. LayoutChildren sizes the scroll content from
 * that list and lays the tiles out in a row. A tile click passes its route or workout to
 * RouteSelectedAction or WorkoutSelectedAction. GetTilesButtonComponents exposes the tiles' Button
 * components in the same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend.Challenge;
using Sydenor.Backend.Challenge.Models;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.User;
using Sydenor.Backend.Workout;
using Sydenor.UI.ChangeRoute.Routes;
using Sydenor.UI.Common;
using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using Sydenor.UI.Workout.Common.Cards;
using Sydenor.UI.Workout.SelectWorkout;
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;
using Resources = UnityEngine.Resources;

namespace Sydenor.UI.Dashboard.Challenge
{
    public class NextRideDialog : BaseDialog
    {
        private const int DialogWidth = 800;
        private const int DialogHeight = 354;
        private const int CloseButtonSize = 24;
        private const int LogoSize = 94;
        private const int CoinIconSize = 24;
        private const int RoutesSpacing = 16;
        
        private const string CloseButtonIcon = "Images/Workouts/Icons/icon-close-dialog";
        private const string CoinIcon = "Images/Workouts/sydenor-coin";

        /// <summary>
        /// Route tiles and workout cards both use this size, so the content width can be computed
        /// from the tile count alone.
        /// </summary>
        private static readonly Vector2 RouteViewSize = new Vector2(284, 188);

        /// <summary>
        /// This holds tiles in the order the segments were given. It drives the layout, the content
        /// width and GetTilesButtonComponents.
        /// </summary>
        private readonly List<UIView> routeTiles = new List<UIView>();

        private UILabel titleLabel;
        private UICachedImageView logo;
        private UIImageLabel pointsLabel;
        private UIScrollView routesScrollView;
        private UnitSystem unitSystem;
        public Action<RouteInfoData> RouteSelectedAction { get; set; }
        public Action<WorkoutData> WorkoutSelectedAction { get; set; }

        protected override void Awake()
        {
            base.Awake();

            // The unit system is read once here and passed to every route tile built later in
            // SetData.
            unitSystem = IoC.Get<IUserManager>().GetUser().UnitSystem;
        }

        protected override void Initialize()
        {
            base.Initialize();
            
            BlockEscape = false;
            Modal = true;
            MaskChildren = true;

            MainButton = CreateMainButton(transform);
            MainButton.name = "MainButton";
            MainButton.OnClick.AddListener(() => MainButtonClickAction?.Invoke());
            MainButton.Size = new Vector2(CloseButtonSize, CloseButtonSize);
            MainButton.Image.Size = new Vector2(CloseButtonSize, CloseButtonSize);

            titleLabel = LabelFactory.Create(transform, 25, Fonts.WorkSansBold);
            titleLabel.name = "titleLabel";
            titleLabel.Color = Colors.White;

            logo = UIRect.Create<UICachedImageView>(transform);
            logo.name = "logo";
            logo.Size = new Vector2(LogoSize, LogoSize);

            pointsLabel = ImageLabelFactory.Create(transform, 19, FontTypeFace.Proportional);
            pointsLabel.name = "pointsLabel";
            pointsLabel.Label.Color = Colors.Workouts.Light;
            pointsLabel.Image.Sprite = Resources.Load<Sprite>(CoinIcon);
            pointsLabel.Image.Size = new Vector2(CoinIconSize, CoinIconSize);
            pointsLabel.Space = 8f;

            routesScrollView = ScrollViewFactory.Create(transform);
            routesScrollView.name = "routesScrollView";
            // Scrolling is horizontal only and the scroll bar object is destroyed. Viewport
            // masking is off, while the dialog itself masks its children.
            routesScrollView.Vertical = false;
            routesScrollView.Viewport.MaskChildren = false;

            Destroy(routesScrollView.HorizontalScrollBar.gameObject);
        }

        protected override UIButton CreateMainButton(Transform parent)
        {
            return ButtonFactory.CreateIconButton(parent, Resources.Load<Sprite>(CloseButtonIcon));
        }

        protected override Vector2 GetDialogSize()
        {
            return new Vector2(DialogWidth, DialogHeight);
        }

        protected override void SetDialogColors()
        {
            BackgroundColor = Colors.Workouts.Surface;

            BorderColor = Colors.Workouts.White16;
            BorderWidth = 1f;
        }

        /// <summary>
        /// segments must be non-null because the foreach enumerates it directly. A segment that is
        /// neither RouteInfoData nor WorkoutData gets no tile.
        /// </summary>
        public void SetData(ChallengeItem challenge, List<IChallengeSegmentData> segments)
        {
            titleLabel.Text = challenge.Title;
            logo.Url = challenge.LogoUrl;
            pointsLabel.Text = challenge.CareerPoints.ToString();
            // Zero points hides the coin label, but its text is still set.
            pointsLabel.Hidden = challenge.CareerPoints == 0;

            routeTiles.Clear();

            // A null segment matches neither type pattern, so it is skipped here.
            foreach (var segment in segments)
            {
                if (segment is RouteInfoData route)
                {
                    AddRouteTile(route);
                }
                else if (segment is WorkoutData workout)
                {
                    AddWorkoutTile(workout);
                }
            }

            NeedsLayoutChildren = true;
        }

        private void AddRouteTile(RouteInfoData route)
        {
            if (route == null)
            {
                return;
            }
            
            var routeView = UIRect.Create<RouteViewBase>(routesScrollView.Content.transform);
            routeView.Size = RouteViewSize;
            routeView.Set(route, 0f, unitSystem);
            routeView.OnClick.AddListener(() =>
            {
                RouteSelectedAction?.Invoke(route);
            });

            routeTiles.Add(routeView);
        }

        private void AddWorkoutTile(WorkoutData workout)
        {
            if (workout == null)
            {
                return;
            }

            var workoutView = UIRect.Create<WorkoutCardSmall>(routesScrollView.Content.transform, "workoutSmallCard");
            workoutView.Size = RouteViewSize;
            
            workoutView.Set(workout);

            // The card gets its click handling from an added SelectableCard.
            // GetTilesButtonComponents later looks up that same component.
            workoutView.AddComponent<SelectableCard>();
            workoutView.GetComponent<SelectableCard>().OnClick.AddListener(() =>
            {
                WorkoutSelectedAction?.Invoke(workout);
            });

            routeTiles.Add(workoutView);
        }

        /// <summary>
        /// The Select is deferred, so the result reflects routeTiles at the time it is enumerated.
        /// A tile of any other type yields null.
        /// </summary>
        public IEnumerable<Button> GetTilesButtonComponents()
        {
            return routeTiles.Select(x =>
            {
                switch (x)
                {
                    case RouteViewBase r:
                        return r.ButtonComponent;
                    case WorkoutCardSmall w:
                        return w.GetComponent<SelectableCard>().ButtonComponent;
                    default:
                        return null;
                }
            });
        }

        private float GetRoutesContentWidth()
        {
            // Each tile counts its width plus one spacing. For example, 3 tiles give 3 × 284 + 3 ×
            // 16 = 900, which is wider than the 752 viewport of an 800-wide dialog, so the strip
            // scrolls.
            return routeTiles.Count * RouteViewSize.x + routeTiles.Count * RoutesSpacing;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            MainButton.Top = 16f;
            MainButton.Right = Width - 16f;

            titleLabel.TrimSize();
            titleLabel.Top = 42f;
            // Left 137 places the text to the right of the logo, which spans 24 to 118.
            titleLabel.Left = 137f;

            logo.Top = 24f;
            logo.Left = 24f;

            pointsLabel.TrimSize();
            pointsLabel.Top = 76f;
            pointsLabel.Left = 137f;

            routesScrollView.Size = new Vector2(Width - 48f, RouteViewSize.y);
            routesScrollView.Content.Size = new Vector2(GetRoutesContentWidth(), RouteViewSize.y);
            routesScrollView.Top = 142f;
            routesScrollView.Left = 24f;

            // The same RoutesSpacing is used here and in GetRoutesContentWidth, so the content
            // size matches the row that is laid out.
            HorizontalLayout.LayoutGroup(routeTiles, Vector2.zero, RoutesSpacing);
        }
    }
}
