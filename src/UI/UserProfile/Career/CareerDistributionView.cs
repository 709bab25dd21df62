/*
 * Draws a bar chart of how users spread across levels into a texture. The user's level bar is
 * drawn in that level's colour, with its badge placed just above the bar and its neighbours, under
 * a percentile comparison label. Each setter stores its data, switches between the graph and a
 * no-data placeholder, and requests layout. Each layout pass resizes the graph area and redraws
 * the whole texture.
 */
using System.Linq;
using Sydenor.Backend.Career.Levels;
using Sydenor.UI;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.UserProfile.Career
{
    public class CareerDistributionView : UIView
    {
        public const int ReferenceWidth = 512;
        public const int ReferenceHeight = 240;
        public const string NoDataPlaceholderUrl = "Images/Workouts/ilu-empty-state-no-data";
        /// <summary>
        /// Colour for every bar except the user's, and fallback highlight colour when no main level
        /// is given.
        /// </summary>
        private static readonly Color BaseBarColor = Colors.Workouts.White24;
        
        /// <summary>
        /// Half the gap between bars: each gap is BarSpacing * 2 = 4 pixels.
        /// </summary>
        private const int BarSpacing = 2;
        /// <summary>
        /// Minimum pixel height of every bar, so a level with a zero share still shows a stub.
        /// </summary>
        private const int GraphZeroLevel = 10;
        
        /// <summary>
        /// One-based level to highlight; a negative value hides the graph.
        /// </summary>
        private int userLevel;
        private int userPointsPercentile;
        private Color levelColor;
        /// <summary>
        /// Starts empty; SetStatisticalData replaces null with an empty array, so Length checks and
        /// Max never see null.
        /// </summary>
        private float[] levelDistribution = new float[0];
        
        private UILabel comparisonLabel;
        private UIRawImage graphImage;
        private UICachedRawImageView currentBadgeImage;
        private UIRawImage NoDataPlaceholderImage;
        private UILabel NoDataPlaceholderLabel;

        public void SetUserCareerData(int userLevel, CareerMainLevelData currentMainLevel, int userPointsPercentile)
        {
            this.userLevel = userLevel;
            this.userPointsPercentile = userPointsPercentile;
            this.levelColor = currentMainLevel?.GetColor() ?? BaseBarColor;
            
            this.currentBadgeImage.Url = currentMainLevel?.BadgeData?.Url;
            
            // A positive percentile picks the comparison text with the percentile as its argument;
            // zero or less picks the beginner text.
            comparisonLabel.Text = I18n.Other.Get(
                userPointsPercentile > 0 ? "careerPercentileComparison" : "careerPercentileComparisonBeginner", 
                userPointsPercentile);

            UpdateItemsVisibility();

            NeedsLayoutChildren = true;
        }

        public void SetStatisticalData(float[] levelDistribution)
        {
            this.levelDistribution = levelDistribution ?? new float[0];

            UpdateItemsVisibility();

            NeedsLayoutChildren = true;
        }
        
        protected override void Initialize()
        {
            base.Initialize();

            Size = new Vector2(ReferenceWidth, ReferenceHeight);
            SetCornerRadius(16f);
            BackgroundColor = Colors.Workouts.Surface;

            graphImage = UIRect.Create<UIRawImage>(transform, "graphImage");
            graphImage.Active = false;

            currentBadgeImage = UIRect.Create<UICachedRawImageView>(transform, "currentBadgeImage");
            currentBadgeImage.Size = new Vector2(34, 34);
            currentBadgeImage.Active = false;

            comparisonLabel = LabelFactory.Create(transform, 18, Fonts.Workouts.Roboto500);
            comparisonLabel.Color = Colors.Workouts.Light;
            comparisonLabel.name = "comparisonLabel";
            comparisonLabel.Alignment = TextAnchor.UpperLeft;
            comparisonLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
            
            NoDataPlaceholderImage = UIRect.Create<UIRawImage>(transform, "NoDataPlaceholderImage");
            NoDataPlaceholderImage.Texture = Resources.Load<Texture2D>(NoDataPlaceholderUrl);
            NoDataPlaceholderImage.Active = false;
            
            NoDataPlaceholderLabel = LabelFactory.Create(transform, 18, Fonts.Workouts.Roboto500);
            NoDataPlaceholderLabel.Color = Colors.Workouts.Light;
            NoDataPlaceholderLabel.name = "NoDataPlaceholderLabel";
            NoDataPlaceholderLabel.Alignment = TextAnchor.MiddleCenter;
            NoDataPlaceholderLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
            NoDataPlaceholderLabel.Text = I18n.Other.Get("careerDistributionGraphNoData");
            NoDataPlaceholderLabel.TrimSize();
            NoDataPlaceholderLabel.Active = false;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            var centerX = Width * 0.5f;
            
            // Label at 24,16; the graph spans the width minus 24 on each side, from 48 below the
            // label to 24 above the bottom.
            comparisonLabel.TrimSize(Width - 48);
            comparisonLabel.Position = new Vector2(24f, 16f);

            graphImage.Width = Width - 48;
            graphImage.CenterX = centerX;
            graphImage.Top = comparisonLabel.Bottom + 48;
            graphImage.Height = Height - graphImage.Top - 24;
            
            // The placeholder image scales with width: 120 square at the 512 reference width, 60
            // at 256.
            NoDataPlaceholderImage.Size = 120f / ReferenceWidth * Width * Vector2.one;
            NoDataPlaceholderImage.Center = new Vector2(centerX, 0.383333f * Height);
            
            NoDataPlaceholderLabel.Center = new Vector2(centerX, 0.81666f * Height);
            
            DrawGraph();
        }

        private void DrawGraph()
        {
            var levelCount = levelDistribution.Length;
            // Without data or a valid level, nothing is drawn and the placeholder is showing
            // instead.
            if (levelCount == 0 || userLevel < 0)
                return;

            var maxValue = levelDistribution.Max();
            
            var uiWidth = Mathf.CeilToInt(graphImage.Width);
            var uiHeight = Mathf.CeilToInt(graphImage.Height);

            // Maps a share linearly onto the height above the 10-pixel floor: height 200, max 0.4
            // and value 0.2 give round(0.5 * 190) + 10 = 105.
            int GetBarHeight(int p) => Mathf.RoundToInt(levelDistribution[p] / maxValue * (uiHeight - GraphZeroLevel)) + GraphZeroLevel;

            // Integer bar width, e.g. width 464 with 10 levels gives (464 - 36) / 10 = 42. The
            // texture is then 456 wide, and the image stretches it to 464.
            var barWidth = (uiWidth - BarSpacing * 2 * (levelCount - 1)) / levelCount;
            // Too many levels for the width, or all-zero data, returns before clearing, leaving
            // the previous texture as it was.
            if (barWidth <= 0 || maxValue == 0)
                return;

            var textureWidth = barWidth * levelCount + BarSpacing * 2 * (levelCount - 1);

            var tex = ClearGraphTexture(textureWidth, uiHeight);

            for (int i = 0; i < levelCount; i++)
            {
                var distributionLevel = i + 1;
                var offset = (barWidth + BarSpacing * 2) * i;
                var barHeight = GetBarHeight(i);

                // Bar i stands for level i + 1, matching the one-based userLevel.
                var color = distributionLevel == userLevel ? levelColor : BaseBarColor;
                tex.SetPixels32(
                    offset, 0, 
                    barWidth, barHeight, 
                    ColorArray(barWidth * barHeight, color));

                if (distributionLevel == userLevel)
                {
                    // Converts the bar centre from texture pixels to UI units using the stretch
                    // factor between texture and image width.
                    var scale = (float) uiWidth / textureWidth;
                    currentBadgeImage.CenterX = graphImage.Left + (offset + barWidth * 0.5f) * scale;
                    
                    var leftBarHeight = i > 0 ? GetBarHeight(i - 1) : 0;
                    var rightBarHeight = i < levelCount - 1 ? GetBarHeight(i + 1) : 0;
                    
                    // The badge sits 5.8 above the tallest of the bar and its direct neighbours,
                    // so it clears all three.
                    var neighbourMaxHeight = Mathf.Max(leftBarHeight, barHeight, rightBarHeight);
                    currentBadgeImage.Bottom = graphImage.Bottom - neighbourMaxHeight - 5.8f;
                }
            }
            
            // Uploads the changed pixels so the image shows them.
            tex.Apply();
        }

        private Texture2D ClearGraphTexture(int width, int height)
        {
            // Reuses the texture when its size matches, otherwise creates one. Point filtering and
            // clamping keep bar edges hard when the image stretches it.
            if (graphImage.Texture == null || graphImage.Texture.width != width || graphImage.Texture.height != height)
            {
                graphImage.Texture = new Texture2D(width, height, TextureFormat.RGBA32, false)
                {
                    wrapMode = TextureWrapMode.Clamp,
                    filterMode = FilterMode.Point
                };
            }
            
            ((Texture2D) graphImage.Texture).SetPixels32(0, 0, width, height, new Color32[width * height]);
            return (Texture2D) graphImage.Texture;
        }

        /// <summary>
        /// Fills a new array with one colour; default gives transparent pixels.
        /// </summary>
        private static Color32[] ColorArray(int size, Color32 color = default)
        {
            var colors = new Color32[size];
            
            for (int i = 0; i < colors.Length; i++)
                colors[i] = color;
            
            return colors;
        }

        private void UpdateItemsVisibility()
        {
            // The graph shows only with data, a non-negative level and a non-negative percentile.
            // The badge also needs the level within the bar count and a badge URL.
            if (levelDistribution.Length != 0 && userLevel >= 0 && userPointsPercentile >= 0)
            {
                graphImage.Active = comparisonLabel.Active = true;
                
                currentBadgeImage.Active = levelDistribution.Length >= userLevel 
                                           && !string.IsNullOrEmpty(currentBadgeImage.Url);
                
                NoDataPlaceholderLabel.Active = NoDataPlaceholderImage.Active = false;
            }
            else
            {
                graphImage.Active = currentBadgeImage.Active = comparisonLabel.Active = false;
                NoDataPlaceholderLabel.Active = NoDataPlaceholderImage.Active = true;
            }
        }
    }
}
