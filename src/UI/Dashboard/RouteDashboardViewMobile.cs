/*
 * Lays out the mobile route dashboard as a horizontal scroll strip of tiles followed by the
 * challenges view, with a preview indicator just below it that follows the scroll offset.
 * PrepareTileLayout builds the scroll view, its horizontal layout and the preview before
 * CreateTiles and CreateChallengesView parent their content into the scroll content, so it has to
 * run first. LayoutChildren places everything inside fixed margins and switches the content size
 * fitter from MinSize to PreferredSize one frame later. UpdateView starts UpdatePreview, which
 * hides the preview when there are no challenges and otherwise sizes it a frame later.
 */
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Dashboard
{
    public class RouteDashboardViewMobile : RouteDashboardViewBase
    {
        UIScrollView scrollView;
        ContentSizeFitter contentSizeFitter;
        RouteDashboardMobilePreview dashboardTilePreview;

        protected override void PrepareTileLayout()
        {
            base.PrepareTileLayout();
            scrollView = UIRect.Create<UIScrollView>(transform);
            scrollView.Vertical = false;
            scrollView.Viewport.SetCornerRadius(16);
            // The lambda reads dashboardTilePreview when it fires, so it drives the preview
            // created further down in this method on every scroll change.
            scrollView.OnValueChanged.AddListener(v =>
            {
                dashboardTilePreview.UpdateFramePosition(scrollView.Width, scrollView.Content.Position.x);
            });
            // Only the scrollbar's game object is destroyed; the scroll view itself keeps
            // scrolling horizontally.
            Destroy(scrollView.HorizontalScrollBar.gameObject);

            var layout       = scrollView.Content.AddComponent<HorizontalLayoutGroup>();
            contentSizeFitter = scrollView.Content.AddComponent<ContentSizeFitter>();
            layout.spacing = 40;
            // Children keep their own sizes, since CreateTiles gives each tile an explicit size;
            // the group only places them 40 units apart.
            layout.childControlWidth = false;
            layout.childControlHeight = false;
            layout.childForceExpandWidth = false;
            layout.childForceExpandHeight = false;

            dashboardTilePreview = UIRect.Create<RouteDashboardMobilePreview>(transform);
            dashboardTilePreview.Active = false;
        }

        protected override System.Collections.Generic.List<DashboardTile.DashboardTileView> CreateTiles()
        {
            var tiles = base.CreateTiles();
            foreach (var tile in tiles)
            {
                // Each tile gets a 447x230 size and moves into the scroll content, so the
                // horizontal layout group arranges it.
                tile.SetSizeByVisibleTile(new Vector2(447, 230));
                tile.Parent = scrollView.Content.transform;
            }
            // Moving the challenges view to the last sibling puts it after all the tiles in the
            // strip.
            ChallengesView.SetAsLastSibling();
            return tiles;
        }

        public void ResetScroll()
        {
            scrollView.ContentOffsetX = 0;
        }

        protected override void CreateChallengesView()
        {
            // The view is created inside the scroll content so it scrolls with the tiles, which
            // needs scrollView from PrepareTileLayout.
            ChallengesView = UIRect.Create<Challenge.ChallengesViewMobile>(scrollView.Content.transform);
        }

        public System.Collections.IEnumerator UpdatePreview()
        {
            // With no challenge children, or with the challenges view inactive, the preview is
            // hidden and nothing else is done.
            if (ChallengesView.transform.childCount == 0 || !ChallengesView.Active)
            {
                dashboardTilePreview.Active = false;
                yield break;
            }

            yield return null; // wait for trim

            dashboardTilePreview.Active = true;
            // The count passed is the challenge children plus 3, so 2 challenges give 5, together
            // with viewport and content widths.
            dashboardTilePreview.Set(3 + ChallengesView.transform.childCount, scrollView.Width,
                                     scrollView.Content.Width);
        }

        public override void UpdateView()
        {
            base.UpdateView();
            // Run as a coroutine so the one-frame wait inside UpdatePreview does not hold up
            // UpdateView.
            StartCoroutine(UpdatePreview());
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.MinSize;

            // The view takes its parent's size before the margins below are computed from Width
            // and Height.
            Size = ParentSize;
            Layout(0, 0, 0, 0, 0, 0, 0, 0);

            // A 45-unit margin on each side and 134 above and below: a 1000x800 view gives a
            // 910x532 scroll view from x 45 to 955 and y 134 to 666.
            scrollView.Width  = Width - 90;
            scrollView.Height = Height - 268;

            scrollView.Left   = 45;
            scrollView.Right  = Width - 45;
            scrollView.Top    = 134;
            scrollView.Bottom = Height - 134;

            // The preview is centred under the scroll view and overlaps its bottom edge by 10.
            dashboardTilePreview.CenterX = scrollView.CenterX;
            dashboardTilePreview.Top     = scrollView.Bottom - 10;

            StartCoroutine(LayoutInNextFrame());

            // Syncs the preview with the current content offset right away, without waiting for a
            // scroll event.
            dashboardTilePreview.UpdateFramePosition(scrollView.Width, scrollView.Content.Position.x);
        }

        System.Collections.IEnumerator LayoutInNextFrame()
        {
            // Resolves an issue that the new list items are not correctly aligned after adding
            yield return null;
            contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
        }
    }
}
