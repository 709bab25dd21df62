/*
 * Base for altitude charts drawn as a raw image. Awake creates the controller through the
 * subclass's CreateController and loads the slope gradient texture that subclasses sample.
 * Initialize then applies the chart material, which subclasses may replace. Subclasses provide
 * SetRoute and CreateController.
 */
namespace Sydenor.UI.Common.AltitudeChart
{
    using System.Collections.Generic;
    using Sydenor.Backend.Route.Detail;
    using UnityEngine;
    using PeldaRia.UI;

    public abstract class BaseAltitudeChartView : UIRawImage
    {
        private const string AltitudeChartMaterialPath = "Materials/AltitudeChart/AltitudeChart";
        private const string ColorGradient = "Images/AltitudeChart/SlopeGradient";
       
        protected Texture2D colorGradient;
        protected List<RouteGeometryPointData> geometry;
        
        public IAltitudeChartController Controller { get; private set; }

        public abstract void SetRoute(RouteDetailData route, bool timeTrial = false);

        protected override void Awake()
        {
            base.Awake();
            
            // Called from Awake, so Controller exists before Initialize and any SetRoute call.
            Controller = CreateController();

            colorGradient = Resources.Load<Texture2D>(ColorGradient);

        }

        protected override void Initialize()
        {
            base.Initialize();

            RawImageComponent.material = GetAltitudeChartMaterial();
        }
        
        protected abstract IAltitudeChartController CreateController();

        /// <summary>
        /// Virtual so a subclass can return a different material; by default it is loaded from
        /// Resources on each call.
        /// </summary>
        protected virtual Material GetAltitudeChartMaterial()
        {
            return Resources.Load<Material>(AltitudeChartMaterialPath);
        }
    }
}
