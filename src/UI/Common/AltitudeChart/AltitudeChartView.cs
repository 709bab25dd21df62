/*
 * Draws a route's elevation profile as a 1024 by 1 texture. Each pixel's colour comes from a slope
 * gradient, and its alpha comes from the normalized altitude at the matching distance. SetRoute
 * stores the geometry, length, climb and altitude extremes, then GenerateChart fills the texture.
 * GenerateChart also fills a cached array of normalized altitudes, which NormalizedAltitudeFast
 * looks up without querying the geometry again. The view also has an optional hash label sized to
 * at most a third of the width.
 */
namespace Sydenor.UI.Common.AltitudeChart
{
    using System;
    using Sydenor.Backend.Route;
    using Sydenor.Backend.Route.Detail;
    using Sydenor.UI.Factories;
    using UnityEngine;
    using PeldaRia.UI;

    /// <summary>
    /// A chart that displays the elevation changes along a route.
    /// The displayed range changes based on the minimal and maximal altitude in the route.
    /// </summary>
    public class AltitudeChartView : BaseAltitudeChartView
    {
        /// <summary>
        /// Horizontal sample count of the chart texture and of the cached altitude array.
        /// </summary>
        private const int TextureWidth = 1024;

        /// <summary>
        /// Minimum altitude span used for scaling, so flat routes are not stretched to full height.
        /// A route from 100 to 180 m is divided by 500, so its top reaches 0.25 + 0.75 * 0.16 =
        /// 0.37.
        /// </summary>
        private const double ShrinkThreshold = 500;

        protected UILabel routeHashLabel;

        protected double minAltitude;
        protected double maxAltitude;
        protected double routeClimb;
        protected double routeLength;

        private float[] normalizedAltitudes;

        protected override void Initialize()
        {
            base.Initialize();
            
            Height = 70;

            routeHashLabel = LabelFactory.Create(transform, 12, FontTypeFace.Proportional);
            routeHashLabel.name = "routeHashLabel";
            routeHashLabel.Color = Colors.White;
            routeHashLabel.Alignment = TextAnchor.MiddleRight;
            routeHashLabel.FontStyle = TMPro.FontStyles.Normal;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            routeHashLabel.Layout(1, 1, 1, 1, 0, 0, 5, 5);
            routeHashLabel.Height = 35;
            routeHashLabel.Bottom = Height;
        }

        public override void SetRoute(RouteDetailData route, bool timeTrial = false)
        {
            geometry = route.Geometry;
            routeLength = route.RouteInfo.Length;
            routeClimb = route.RouteInfo.Upclimb;

            minAltitude = RouteUtils.MinAltitude(route.Geometry);
            maxAltitude = RouteUtils.MaxAltitude(route.Geometry);

            GenerateChart();
        }

        private void GenerateChart()
        {
            int textureWidth = TextureWidth;
            
            normalizedAltitudes = new float[textureWidth];
            
            Texture2D texture = new Texture2D(textureWidth, 1, TextureFormat.RGBA32, false);
            texture.wrapMode = TextureWrapMode.Clamp;

            // Spreads the samples evenly over the route, including both ends: pixel 0 is at
            // distance 0 and pixel 1023 is at routeLength.
            double distancePerPixel = routeLength / (textureWidth - 1);
            for (int x = 0; x < textureWidth; x++)
            {
                double distance = x * distancePerPixel;
                double slope = RouteUtils.GetSlope(geometry, distance);

                // Maps slope to a gradient position with (slope * 5 + 1) / 2, clamped to 0..1. A
                // slope of 0 gives 0.5, 0.2 gives 1 and -0.2 gives 0, so steeper slopes use the
                // end colours.
                Color color = colorGradient.GetPixelBilinear(Mathf.Clamp01((float)((slope * 5f + 1f) / 2f)), 0);

                float normalizedAltitude = (float)NormalizedAltitude(distance);
                // The alpha channel carries the normalized altitude of this sample.
                color.a = normalizedAltitude;
                texture.SetPixel(x, 0, color);

                normalizedAltitudes[x] = normalizedAltitude;
            }
            // Uploads the pixels set above; without it the texture keeps its initial contents.
            texture.Apply();

            Texture = texture;
        }

        /// <summary>
        /// Returns chart offset for NormalizedAltitude calculation
        /// </summary>
        /// <returns>offset</returns>
        protected virtual double GetChartOffset()
        {
            return 0.25f;
        }
        
        /// <summary>
        /// Scales altitude into offset..1. With the 0.25 offset, the lowest point maps to 0.25, and
        /// a 500 m or wider span reaches 1 at its highest point. Returns 0 when no route is set.
        /// </summary>
        public double NormalizedAltitude(double distance)
        {
            if (geometry == null)
                return 0;

            double altitude = RouteUtils.GetAltitude(geometry, distance);

            double offset = GetChartOffset();
            double difference = Math.Max(maxAltitude - minAltitude, ShrinkThreshold);
            double diff = Math.Abs(difference) > double.Epsilon ? (altitude - minAltitude) / difference : 0;

            return offset + (1 - offset) * diff;
        }

        /// <summary>
        /// Nearest cached sample, truncated and without interpolation. With a length of 10000 and a
        /// distance of 2500, the index is 255.75, so 255. Needs SetRoute to have filled the cache
        /// first.
        /// </summary>
        public float NormalizedAltitudeFast(double distance)
        {
            int index = (int)Mathf.Clamp((float)(distance / routeLength) * (normalizedAltitudes.Length - 1), 0, normalizedAltitudes.Length - 1);

            return normalizedAltitudes[index];
        }

        protected override IAltitudeChartController CreateController()
        {
            return this.AddComponent<AltitudeChartController>();
        }
        
        public void SetRouteHash(string hash)
        {
            // A null or empty hash hides the label. Otherwise the label shows the hash, trimmed to
            // a third of the view's width. Layout is marked dirty in both cases.
            if (string.IsNullOrEmpty(hash))
            {
                routeHashLabel.Hidden = true;
            }
            else
            {
                routeHashLabel.Hidden = false;
                routeHashLabel.Text = hash;
                routeHashLabel.TrimSize(Width / 3f);
            }

            NeedsLayoutChildren = true;
        }
    }
}
