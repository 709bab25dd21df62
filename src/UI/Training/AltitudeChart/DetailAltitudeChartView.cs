/*
 * Draws a close-up altitude strip around the rider. It uses a 200 by 1 texture covering 300
 * distance units, with the rider pin fixed at 40.5% of the width. Each column takes its RGB from
 * the slope gradient and its alpha from altitude relative to the rider. UpdateChart is the
 * per-update entry point: it sets the slope readout and tilted indicator, stores startDistance and
 * referenceAltitude, places slope-change markers, then fills and uploads the texture. SetRoute
 * must supply geometry, and SetSlopeChanges a sorted list of geometry point indices, before
 * markers can appear. Awake creates the texture and color buffer that UpdateChart writes into.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.UI.Common;
using Sydenor.UI.Common.AltitudeChart;
using Sydenor.UI.Factories;
using Sydenor.UI.Training.LiveSegment;
using PeldaRia.Maths;
using PeldaRia.UI;
using PeldaRia.Utils;
using UnityEngine;

namespace Sydenor.UI.Training.AltitudeChart
{
    public class DetailAltitudeChartView : BaseAltitudeChartView
    {
        private const string slopeDetailBackgroundPath = @"Images/AltitudeChart/detail_profile_background";
        private const string slopeDetailForegroundPath = @"Images/AltitudeChart/detail_profile_foreground";
        private const string slopeMarkerPath = @"Images/AltitudeChart/dot_line";

        /// <summary>
        /// Width is both the texture's column count and the view's pixel width, so one column maps
        /// to one pixel.
        /// </summary>
        private const int width = 200;
        private const int height = 70;
        /// <summary>
        /// Route distance shown across the full width of the strip.
        /// </summary>
        private const double displayedLength = 300f;
        /// <summary>
        /// Degrees of indicator tilt per slope percent; a 4% slope tilts the foreground 4 × 1.5 = 6
        /// degrees.
        /// </summary>
        private const float slopeAngleMultiplier = 1.5f;
        /// <summary>
        /// Fraction of the width left of the rider: 0.405 × 200 = 81 px, which is 121.5 distance
        /// units behind the rider.
        /// </summary>
        private const double mainRiderOffset = 0.405;
        /// <summary>
        /// Pixels per distance unit: 200 / 300 ≈ 0.667, used to place slope-change markers.
        /// </summary>
        private const double scale = width / displayedLength;
        private const float verticalDifference = 10;
        private const float slopeDetailSize = 45;

        public MainRiderPinView MainRiderPin { get; private set; }

        /// <summary>
        /// Distance at column 0, recomputed by every UpdateChart call.
        /// </summary>
        private double startDistance;
        /// <summary>
        /// Rider altitude at the current distance; both the columns' alpha and the markers' heights
        /// are measured against it.
        /// </summary>
        private double referenceAltitude;

        private Texture2D altitudeTexture;
        private Sprite slopeMarkerSprite;

        private Color[] colors;

        private UIView slopeChangeMarkersView;
        /// <summary>
        /// Visible markers keyed by geometry point index, so a marker already on screen is not
        /// created twice.
        /// </summary>
        private readonly Dictionary<int, UIImage> slopeChangeMarkers = new Dictionary<int, UIImage>();
        /// <summary>
        /// Pool of hidden markers for reuse, capped at 10 entries by UpdateSlopeChanges.
        /// </summary>
        private readonly List<UIImage> recycledSlopeChangesMarkers = new List<UIImage>();
        private UIRect riderPinsRect;
        
        private UIImage slopeDetailBackground;
        private UIImage slopeDetailForeground;
        private UILabel slopeDetailPercentSignLabel;
        private UILabel slopeDetailLabel;

        /// <summary>
        /// Must be sorted ascending: IndexOfSlopeChange uses BinarySearch, and the marker loop
        /// stops at the first index past the window.
        /// </summary>
        private List<int> slopeChanges;

        protected override void Awake()
        {
            base.Awake();
            
            // One row is enough because every column holds a single color; Clamp stops edge
            // columns wrapping to the opposite side, and bilinear filtering blends neighbouring
            // columns.
            altitudeTexture = new Texture2D(width, 1, TextureFormat.ARGB32, false);
            altitudeTexture.wrapMode = TextureWrapMode.Clamp;
            altitudeTexture.filterMode = FilterMode.Bilinear;
            
            slopeMarkerSprite = Resources.Load<Sprite>(slopeMarkerPath);

            // Reused by every UpdateChart call; its length must equal the texture width for
            // SetPixels.
            colors = new Color[width];
        }

        protected override void Initialize()
        {
            base.Initialize();
            Size = new Vector2(width, height);

            slopeChangeMarkersView = UIRect.Create<UIView>(transform, "slopeChangeMarkersView");
            slopeChangeMarkersView.Size = Size;
            // if don't mask children, the markers would sometimes pop up at the very bottom of the view before falling down
            slopeChangeMarkersView.MaskChildren = true;
            
            // Created after the markers view, so the pins sit later in the sibling order and draw
            // above the markers.
            riderPinsRect = UIRect.Create<UIRect>(transform, "riderPinsRect");
            riderPinsRect.Size = Size;
            
            MainRiderPin = UIRect.Create<MainRiderPinView>(riderPinsRect.transform);
            MainRiderPin.SetRiderPositionBarHeight(17f);
            // Needs MainRiderPin created on the line above, because it only forwards the color to
            // the pin.
            SetFollowedRiderColor(Colors.Blue);

            // -------------------------------------------------------
            // Slope background
            
            slopeDetailBackground = UIRect.Create<UIImage>(transform, nameof(slopeDetailBackground));
            slopeDetailBackground.Size = new Vector2(slopeDetailSize, slopeDetailSize);
            slopeDetailBackground.Sprite = Resources.Load<Sprite>(slopeDetailBackgroundPath);
            slopeDetailBackground.RectTransform.pivot = new Vector2(0.5f, 0.5f);
            
            // -------------------------------------------------------
            // Slope foreground
            
            slopeDetailForeground = UIRect.Create<UIImage>(transform, nameof(slopeDetailForeground));
            slopeDetailForeground.Size = new Vector2(slopeDetailSize, slopeDetailSize);
            slopeDetailForeground.Sprite = Resources.Load<Sprite>(slopeDetailForegroundPath);
            slopeDetailForeground.RectTransform.pivot = new Vector2(0.5f, 0.5f);
            
            slopeDetailForeground.Color = Colors.Black;

            // -------------------------------------------------------
            // Percent sign for slope
            
            slopeDetailPercentSignLabel = LabelFactory.Create(slopeDetailBackground.transform, "%", 14, FontTypeFace.Proportional);
            slopeDetailPercentSignLabel.name = nameof(slopeDetailPercentSignLabel);
            slopeDetailPercentSignLabel.Color = Colors.Black;
            slopeDetailPercentSignLabel.Size = new Vector2(slopeDetailSize, 22.5f);

            
            // -------------------------------------------------------
            // Label for slope value
            
            slopeDetailLabel = LabelFactory.Create(transform, 14, FontTypeFace.Monospaced);
            slopeDetailLabel.name = nameof(slopeDetailLabel);
            slopeDetailLabel.Color = Colors.White;
            slopeDetailLabel.Size = new Vector2(slopeDetailSize, 19.5f);
            slopeDetailLabel.RectTransform.pivot = new Vector2(0.5f, 1);
        }
        
        /// <summary>
        /// Tints only the main rider pin; other pins are not touched here.
        /// </summary>
        public void SetFollowedRiderColor(Color color)
        {
            MainRiderPin.SetColor(color);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            // Centers the pin horizontally on column 81 (81 − 39/2 = 61.5 for the 39 px main pin),
            // with its bottom edge at y = 53.
            MainRiderPin.Position = new Vector2((float)(mainRiderOffset * width) - MainRiderPin.Width / 2, 53f - MainRiderPin.Height);

            // Background, foreground and value label share one point; with their centered pivots
            // the icon layers line up, and the label's top-center pivot hangs it from that point.
            slopeDetailBackground.Position = new Vector2(32.5f, 58.5f);
            slopeDetailForeground.Position = new Vector2(32.5f, 58.5f);

            slopeDetailPercentSignLabel.Layout(0.5f, 0f, 0.5f, 0f);
            slopeDetailLabel.Position = new Vector2(32.5f, 58.5f);
        }

        public void UpdateChart(double distance)
        {

            MainRiderPin.Active = true;

            // Slope is a fraction (0.05 means 5%), as the ×100 in the readout shows.
            double slope = RouteUtils.GetSlope(geometry, distance);
            SetCurrentSlopeText(slope);
            // Maps slope to gradient position (slope × 5 + 1) / 2: −20% gives 0, flat gives 0.5,
            // +20% gives 1; 6% gives 0.65. Steeper values clamp.
            Color color = colorGradient.GetPixelBilinear(Mathf.Clamp01((float)(slope * 5 + 1) / 2), 0);
            slopeDetailBackground.Color = color;
            slopeDetailForeground.RectTransform.rotation = Quaternion.Euler(0, 0, (float)slope*100*slopeAngleMultiplier);

            // Divides by width − 1 so that column 0 lands on startDistance and column 199 on
            // startDistance + 300 (step ≈ 1.5075).
            double step = displayedLength / (width - 1);

            // For a rider at 1000, the strip starts at 1000 − 121.5 = 878.5.
            startDistance = distance - displayedLength * mainRiderOffset;

            // Must be set before UpdateSlopeChanges, which places markers relative to this
            // altitude.
            referenceAltitude = RouteUtils.GetAltitude(geometry, distance);
            
            UpdateSlopeChanges(distance);

            // Starting point index for the column walk; the inner loop only ever moves it forward,
            // so all 200 samples need one pass over the geometry.
            int geometryPointIndex = RouteUtils.IndexOfPointForDistance(geometry, startDistance);
            
            // MinValue forces a gradient lookup on the first column; after that the color is
            // looked up again only when the segment slope changes.
            double previousSlope = double.MinValue;
            for (int i = 0; i < width; i++)
            {
                // Shadows the field. Negative distances before the route start clamp to 0.
                double startDistance = Math.Max(this.startDistance + i * step, 0);
                
                // Advances to the first point whose distance is not less than the sample, so the
                // sample lies between points index − 1 and index.
                for (; geometryPointIndex < geometry.Count && startDistance > geometry[geometryPointIndex].Distance; geometryPointIndex++) {}

                double altitude;
                if (geometryPointIndex == 0)
                {
                    // Sample at or before the first point: that point's altitude is used, drawn as
                    // flat.
                    altitude = (float)geometry[0].Altitude;
                    slope = 0;
                }
                else if (geometryPointIndex == geometry.Count)
                {
                    // Sample beyond the last point: the final altitude is used, drawn as flat.
                    altitude = (float)geometry[geometry.Count - 1].Altitude;
                    slope = 0;
                }
                else
                {
                    RouteGeometryPointData point1 = geometry[geometryPointIndex - 1];
                    RouteGeometryPointData point2 = geometry[geometryPointIndex];
                    
                    // Interpolates linearly between the two neighbouring points; for points (100,
                    // 50) and (200, 60), a sample at 150 gives altitude 55.
                    altitude = VTMath.Lerp(point1.Distance, point1.Altitude, point2.Distance, point2.Altitude, startDistance);
                    // Every column inside one geometry segment gets that segment's slope, so
                    // colors change in steps at the points.
                    slope = RouteUtils.GetSlopeAtSegment(geometry, geometryPointIndex-1);
                }

                if (slope != previousSlope)
                {
                    color = colorGradient.GetPixelBilinear(Mathf.Clamp01((float)(slope * 5 + 1) / 2), 0);
                    previousSlope = slope;
                }
                
                // Replaces the gradient's alpha with relative altitude, so each column carries
                // slope in RGB and height in alpha; the value is cast without clamping.
                color.a = (float)NormalizedAltitude(altitude, referenceAltitude);
                colors[i] = color;
            }
            
            // SetPixels only changes the CPU copy; Apply uploads it, and without that call the
            // chart would keep showing the old strip.
            altitudeTexture.SetPixels(colors);
            altitudeTexture.Apply();

            Texture = altitudeTexture;
        }

        /// <summary>
        /// Keeps the marker dictionary in line with the visible window, then repositions every
        /// marker. With no slope changes set, it returns early and leaves existing markers as they
        /// are.
        /// </summary>
        private void UpdateSlopeChanges(double distance)
        {
            if (slopeChanges.IsNullOrEmpty())
            {
                return;
            }
            
            // Same window as UpdateChart: 121.5 units behind the rider to 178.5 ahead.
            double startDistance = distance - displayedLength * mainRiderOffset;
            double endDistance = startDistance + displayedLength;
            int startChangeIndex = RouteUtils.IndexOfPointForDistance(geometry, startDistance);
            // Markers whose point index lies in [startChangeIndex, endChangeIndex] are kept; the
            // upper bound is one less than the index for the window end.
            int endChangeIndex = RouteUtils.IndexOfPointForDistance(geometry, endDistance) - 1;

            
            /*
             * Remove markers that are outside the window by recycling them
             */
            var indexToRemoveSlopeChangesMarkerKey = new List<int>();
            // Keys are collected first because removing from a Dictionary while enumerating its
            // Keys throws InvalidOperationException.
            foreach (var key in slopeChangeMarkers.Keys)
            {
                if (key < startChangeIndex || key > endChangeIndex)
                {
                    indexToRemoveSlopeChangesMarkerKey.Add(key);
                }
            }

            foreach (var indexToRemove in indexToRemoveSlopeChangesMarkerKey)
            {
                var slopeChangeMarker = slopeChangeMarkers[indexToRemove];
                slopeChangeMarkers.Remove(indexToRemove);
                
                // Up to 10 markers are hidden and pooled; any beyond that are destroyed.
                if (recycledSlopeChangesMarkers.Count < 10)
                {
                    recycledSlopeChangesMarkers.Add(slopeChangeMarker);
                    slopeChangeMarker.Active = false;
                }
                else
                {
                    Destroy(slopeChangeMarker.gameObject);
                }
            }
            
            /*
             * Add new markers that are in visible range.
             * Current implementation just creates markers, doesn't update their potentially changed colors
             */
            for (int i = IndexOfSlopeChange(startChangeIndex); i < slopeChanges.Count; i++)
            {
                // The list is sorted, so the loop starts at the first change at or after
                // startChangeIndex and stops at the first one past the window.
                var slopeChangeIndex = slopeChanges[i];
                if (slopeChangeIndex > endChangeIndex)
                {
                    break;
                }

                if (slopeChangeIndex >= startChangeIndex && slopeChangeIndex <= endChangeIndex)
                {
                    if (!slopeChangeMarkers.ContainsKey(slopeChangeIndex))
                    {
                        UIImage slopeMarkerImage;
                        if (recycledSlopeChangesMarkers.Count > 0)
                        {
                            // A pooled marker keeps the sprite, color and size it was created
                            // with, so only reactivation is needed.
                            slopeMarkerImage = recycledSlopeChangesMarkers[0];
                            slopeMarkerImage.Active = true;
                            recycledSlopeChangesMarkers.Remove(slopeMarkerImage);
                        }
                        else
                        {
                            // New markers are 2 px wide and the full chart height, parented under
                            // the masked markers view.
                            slopeMarkerImage = UIRect.Create<UIImage>(slopeChangeMarkersView.transform);
                            slopeMarkerImage.Sprite = slopeMarkerSprite;
                            slopeMarkerImage.Color = Colors.Black;
                            slopeMarkerImage.Size = new Vector2(2, height);
                        }
                        
                        // The marker's position is not set here; UpdateSlopeChangesMarkers places
                        // every marker afterwards.
                        slopeChangeMarkers.Add(slopeChangeIndex, slopeMarkerImage);
                    }
                }
            }
            
            UpdateSlopeChangesMarkers(distance);
        }
        
        private void SetCurrentSlopeText(double currentSlope)
        {
            // The sign comes from the raw slope, so zero shows "+". For example, −0.034 gives
            // "-3.4".
            slopeDetailLabel.Text = string.Format("{0}{1}", currentSlope < 0 ? "-" : "+", GetSlopeText(currentSlope*100));
        }

        private string GetSlopeText(double slope)
        {
            slope = Math.Abs(slope);

            // Magnitudes above 9.9 drop the decimal: 12.34 gives "12" and 9.95 gives "10", while 5
            // gives "5.0". Formatting follows the current culture's decimal separator.
            return slope > 9.9f ? slope.ToString("0") : slope.ToString("0.0");
        }
        
        private void UpdateSlopeChangesMarkers(double distance)
        {
            foreach (var slopeChange in slopeChangeMarkers)
            {
                int pointIndex = slopeChange.Key;
                double slopeChangeDistance = geometry[pointIndex].Distance;
                double slopeChangeAltitude = geometry[pointIndex].Altitude;
                float normalizedAltitude = (float)NormalizedAltitude(slopeChangeAltitude, referenceAltitude);
                // x = (point distance − rider distance) × scale + 81. A point 60 units ahead lands
                // at 40 + 81 = 121 px, and one 130 units behind at about −5.7 px.
                float offsetPx = (float)(slopeChangeDistance * scale) + width * 0.405f - (float)(distance * scale);
                // A point level with the rider has a normalized value of 0.25, giving y = 70 ×
                // 0.75 = 52.5.
                float positionY = height * (1 - normalizedAltitude);
            
                slopeChange.Value.Position = new Vector2(offsetPx, positionY);
            }
        }

        /// <summary>
        /// Returns the position of pointIndex in slopeChanges, or the insertion point if it is
        /// absent. For [3, 8, 15], searching 10 gives ~2, which becomes 2.
        /// </summary>
        private int IndexOfSlopeChange(int pointIndex)
        {
            int result = slopeChanges.BinarySearch(pointIndex);
            
            return result >= 0 ? result : ~result;
        }
        
        /// <summary>
        /// Maps altitude relative to the rider to alpha. Equal altitude gives 0.25, +5 m gives
        /// 0.625, and 10 m or more above gives 1. Below the rider the value goes negative; -3.33 m
        /// reaches 0.
        /// </summary>
        private double NormalizedAltitude(double altitude, double refAlt)
        {
            double rel = altitude - refAlt;

            if (rel < 10)
            {
                double d = rel / 10;
                return 0.25 + 0.75 * d;
            }
            else
            {
                return 1;
            }
        }

        /// <summary>
        /// Only stores the geometry; nothing is redrawn until the next UpdateChart call samples it.
        /// </summary>
        public override void SetRoute(RouteDetailData route, bool timeTrial = false)
        {
            geometry = route.Geometry;
        }

        /// <summary>
        /// Keeps the caller's list by reference; it must hold ascending geometry point indices.
        /// </summary>
        public void SetSlopeChanges(List<int> slopeChanges)
        {
            this.slopeChanges = slopeChanges;
        }

        protected override IAltitudeChartController CreateController()
        {
            // The controller is added as a component on this same GameObject.
            return AddComponent<DetailAltitudeChartController>();
        }
        
        protected override void Update()
        {
            // Runs every frame so the main rider pin stays last among its siblings and draws above
            // the other pins.
            MainRiderPin.SetAsLastSibling();
        }
    }
}
