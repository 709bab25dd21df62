/*
 * Draws the training altitude chart: the route profile, a row with the route name and the distance
 * and climb covered and remaining, the followed rider's pin, a group leader pin, pins for rider
 * clusters, Strava segment bands and time-trial split markers. SetRoute fills the labels and, for
 * time trials, schedules the split markers. UpdateFollowedRiderPin, UpdateGroupLeaderPin and
 * UpdatePins are then fed rider data. Each maps a route distance to x by dividing it by
 * routeLength and to y through NormalizedAltitudeFast. Cluster pins and range segments are pooled
 * and reused by index. LayoutChildren recomputes the label row, the Strava band sizes and the
 * split markers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PeldaRia.UI;
using Sydenor.Backend.LiveSegment.Model;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Riders;
using Sydenor.UI.Common.AltitudeChart;
using Sydenor.UI.Factories;
using Sydenor.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Sydenor.UI.Training.AltitudeChart
{
    public class TrainingAltitudeChartView : AltitudeChartView 
    {
        /// <summary>
        /// While true, UpdateGroupLeaderPin stops right after making sure the pin exists, so the
        /// leader pin keeps its old position during a drag.
        /// </summary>
        public bool MainRiderDragging { get; set; }
        public MainRiderPinTrainingView MainRiderPin { get;  private set; }
        public GroupRideLeaderPinView GroupLeaderPin { get; private set; }

        public Action MainRiderPinCreated { get; set; }
        /// <summary>
        /// Copied from rider.IsAtFinish on each followed-rider update; while true, drag deltas from
        /// the main pin are ignored.
        /// </summary>
        public bool MainRiderAtFinish { get; set; }
        
        /// <summary>
        /// Entry i belongs to cluster i of the latest UpdatePins call; the pool below holds pins
        /// deactivated when the cluster count shrank.
        /// </summary>
        private List<RiderPinViewBase> groupPins = new List<RiderPinViewBase>();
        private Stack<RiderPinViewBase> groupPinsPool = new Stack<RiderPinViewBase>();
        /// <summary>
        /// Holds one band per multi-rider cluster, in the order those clusters appear, so its index
        /// is separate from groupPins.
        /// </summary>
        private List<UIRawImage> groupSegment = new List<UIRawImage>();
        private Stack<UIRawImage> groupSegmentPool = new Stack<UIRawImage>();
        /// <summary>
        /// Each CreateStravaLiveSegments call appends a band that is never pooled or removed here;
        /// LayoutChildren sizes all of them.
        /// </summary>
        private List<UIRawImage> stravaSegments = new List<UIRawImage>();
        /// <summary>
        /// Stays null until ShowSplitMarkers runs, so UpdateSplits does nothing for routes that are
        /// not time trials.
        /// </summary>
        private List<RouteDetailSplitData> routeSplits;
        
        private UIRect splitsRect;
        private UIRect pinsRect;
        private UIRect clustersRect;

        private UILabel routeNameLabel;
        
        private Material clusterSegmentMat;
        private Material stravaSegmentMat;
        
        private const string AltitudeChartMaterialPath = "Materials/AltitudeChart/TrainingAltitudeChart";
        private const string ClusterSegmentMaterialPath = "Materials/AltitudeChart/TrainingAltitudeClusterSegment";
        private const string StravaSegmentMaterialPath = "Materials/AltitudeChart/TrainingAltitudeStravaSegment";
        
        private const  string ClimbIcon = "Images/Icons/icon-climb-new";
        private const  string LengthIcon = "Images/Icons/icon-dist-new";
        
        private UILabel gainedDistanceLabel;
        private UILabel gainedClimbLabel;
        private UIImageLabel remainingDistanceLabel;
        private UIImageLabel remainingClimbLabel;
        
        private double mainRiderDistance;
        private double gainedClimb;
        private double remainingDistance;
        private double remainingClimb;
        
        private IReadOnlyList<RidersCluster> clusters;

        protected override void Initialize()
        {
            base.Initialize();
            
            Height = 100;
            
            // Creation order sets sibling order under this view, so cluster bands sit below the
            // pins and split markers sit above both.
            clustersRect = UIRect.Create<UIRect>(transform, "clustersRect");
            pinsRect = UIRect.Create<UIRect>(transform, "pinsRect");
            splitsRect = UIRect.Create<UIRect>(transform, "splitsRect");
            routeNameLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            routeNameLabel.name = "routeNameLabel";
            routeNameLabel.Color = Colors.White;
            routeNameLabel.EnableWordWrapping = false;
            
            gainedDistanceLabel = LabelFactory.Create(transform, 16, FontTypeFace.Monospaced);
            gainedDistanceLabel.name = "gainedDistanceLabel";
            gainedDistanceLabel.Color = Colors.White;
            gainedDistanceLabel.EnableWordWrapping = false;

            gainedClimbLabel = LabelFactory.Create(transform, 16, FontTypeFace.Monospaced);
            gainedClimbLabel.name = "gainedClimbLabel";
            gainedClimbLabel.Color = Colors.White;
            gainedClimbLabel.EnableWordWrapping = false;

            // Remaining values carry an icon and a dimmer colour; their widths are fixed later in
            // SetValueLabels.
            remainingDistanceLabel = ImageLabelFactory.Create(transform, Resources.Load<Sprite>(LengthIcon), string.Empty, 16, FontTypeFace.Monospaced);
            remainingDistanceLabel.name = "remainingDistanceLabel";
            remainingDistanceLabel.Image.Size = new Vector2(18f, 10f);
            remainingDistanceLabel.Label.Color = Colors.White50;
            remainingDistanceLabel.Image.Color = Colors.White50;
            remainingDistanceLabel.Label.EnableWordWrapping = false;

            remainingClimbLabel = ImageLabelFactory.Create(transform, Resources.Load<Sprite>(ClimbIcon), string.Empty, 16, FontTypeFace.Monospaced);
            remainingClimbLabel.name = "remainingClimbLabel";
            remainingClimbLabel.Image.Size = new Vector2(17f, 10f);
            remainingClimbLabel.Label.Color = Colors.White50;
            remainingClimbLabel.Image.Color = Colors.White50;
            remainingClimbLabel.Label.EnableWordWrapping = false;

            clusterSegmentMat = Resources.Load<Material>(ClusterSegmentMaterialPath);
            stravaSegmentMat = Resources.Load<Material>(StravaSegmentMaterialPath);
        }

        protected override IAltitudeChartController CreateController()
        {
            return AddComponent<TrainingAltitudeChartController>();
        }
      
        protected override Material GetAltitudeChartMaterial() {
            return Resources.Load<Material>(AltitudeChartMaterialPath);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // All three layers cover the whole chart, so the normalized positions computed for
            // bands, pins and markers share one coordinate space.
            clustersRect.Size = Size;
            pinsRect.Size = Size;
            splitsRect.Size = Size;

            float leftRightPadding = 45f;
            float gapBetweenDistanceAndClimbLabel = 15f;
            
            float valuesWidth = gainedDistanceLabel.Width + remainingDistanceLabel.Width + gainedClimbLabel.Width +
                                remainingClimbLabel.Width + gapBetweenDistanceAndClimbLabel * 3;
            // The name, padding and four values are centred as one row. For example, a name 100
            // wide and values 60, 70, 50 and 60 wide give 240 + 45 + 45 = 330 for the values, 100
            // + 45 + 330 = 475 in total, so the name's left edge sits at CenterX - 237.5.
            float leftAlignmentWidth = routeNameLabel.Width + leftRightPadding + valuesWidth;
            
            routeNameLabel.Left = CenterX - leftAlignmentWidth / 2;
            routeNameLabel.Bottom = Height - 10;

            gainedDistanceLabel.CenterY = routeNameLabel.CenterY;
            gainedClimbLabel.CenterY = routeNameLabel.CenterY;
            remainingDistanceLabel.CenterY = routeNameLabel.CenterY;
            remainingClimbLabel.CenterY = routeNameLabel.CenterY;
            gainedDistanceLabel.Left = routeNameLabel.Right + leftRightPadding;
            remainingDistanceLabel.Left = gainedDistanceLabel.Right + gapBetweenDistanceAndClimbLabel;
            gainedClimbLabel.Left = remainingDistanceLabel.Right + gapBetweenDistanceAndClimbLabel;
            remainingClimbLabel.Left = gainedClimbLabel.Right + gapBetweenDistanceAndClimbLabel;

            foreach (var segment in stravaSegments)
            {
                segment.Size = new Vector2(segment.UvRect.width * Size.x, Size.y);
                segment.Position = new Vector2((segment.UvRect.x + segment.UvRect.width * 0.5f) * Size.x, 0);
            }
            
            // Split markers are placed from Width and Height, so they must be recomputed whenever
            // the chart is resized.
            UpdateSplits();
        }

        public override void SetRoute(RouteDetailData route, bool timeTrial = false)
        {
            base.SetRoute(route, timeTrial);

            SetRouteLabel(route);
            SetValueLabels(route);

            if (timeTrial)
            {
                // Only time trials get split markers; the coroutine stores the splits one frame
                // later.
                StartCoroutine(ShowSplitMarkers(route.Splits));
            }

            // The label texts and widths changed, so the row has to be laid out again.
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Every label first shows the full-route length or climb. Widths are trimmed to those
        /// texts and padded by 5, and UpdateUnits later changes only the texts, without resizing.
        /// </summary>
        private void SetValueLabels(RouteDetailData route)
        {
            gainedClimbLabel.Text = Units.FormatClimb(route.RouteInfo.Upclimb, Controller.UnitSystem);
            gainedDistanceLabel.Text =  Units.FormatDistance(route.RouteInfo.Length, Controller.UnitSystem);
            remainingClimbLabel.Text = Units.FormatClimb(route.RouteInfo.Upclimb, Controller.UnitSystem);
            remainingDistanceLabel.Text = Units.FormatDistance(route.RouteInfo.Length, Controller.UnitSystem);
            
            gainedDistanceLabel.TrimSize();
            gainedClimbLabel.TrimSize();
            remainingDistanceLabel.TrimSize();
            remainingClimbLabel.TrimSize();

            remainingDistanceLabel.Label.Width += 5;
            remainingClimbLabel.Label.Width += 5;
            gainedDistanceLabel.Width += 5;
            gainedClimbLabel.Width += 5;

            // Remaining values align left next to their icon; covered values align right, so they
            // grow toward the route name.
            remainingClimbLabel.Label.HorizontalAlignment = HorizontalAlignmentOptions.Left;
            remainingDistanceLabel.Label.HorizontalAlignment = HorizontalAlignmentOptions.Left;
            gainedClimbLabel.HorizontalAlignment = HorizontalAlignmentOptions.Right;
            gainedDistanceLabel.HorizontalAlignment = HorizontalAlignmentOptions.Right;
        }

        private void SetRouteLabel(RouteDetailData route)
        {
            routeNameLabel.Text = route.RouteInfo.Name;
            routeNameLabel.TrimSize();
            routeNameLabel.Width += 5;
            routeNameLabel.Height += 2;
        }

        /// <summary>
        /// Re-formats the values cached by the last UpdateFollowedRiderPin in the controller's
        /// current unit system; before the first such call all four values are zero.
        /// </summary>
        public void UpdateUnits()
        {
            gainedClimbLabel.Text = Units.FormatClimb(gainedClimb, Controller.UnitSystem);
            gainedDistanceLabel.Text =  Units.FormatDistance(mainRiderDistance, Controller.UnitSystem);
            remainingClimbLabel.Text = Units.FormatClimb(remainingClimb, Controller.UnitSystem);
            remainingDistanceLabel.Text = Units.FormatDistance(remainingDistance, Controller.UnitSystem);
        }

        protected override double GetChartOffset()
        {
            return 0.5;
        }
        
        /// <summary>
        /// A pooled pin is reactivated and returned as it was left. A new pin is made under
        /// pinsRect and named with the current groupPins count, which is its index once the caller
        /// adds it.
        /// </summary>
        private RiderPinViewBase RequestPin ()
        {
            if(groupPinsPool.Count > 0) {
                var pin = groupPinsPool.Pop();
                pin.Active = true;
                return pin;
            }
            
            var view = UIRect.Create<RiderPinView>(pinsRect.transform, $"RiderPinView #{groupPins.Count}");
            view.Color = Color.white;

            return view;
        }

        private void StorePin (RiderPinViewBase pin)
        {
            pin.Active = false;
            groupPinsPool.Push(pin);
        }
        
        /// <summary>
        /// Start and width are stored as fractions of the route in UvRect. Distance 500 starting at
        /// 2000 on a 10000 route gives 0.2 and 0.05. The band gets the chart's texture and has no
        /// size until the next LayoutChildren.
        /// </summary>
        public void CreateStravaLiveSegments(double segmentStart, double distance,string name)
        {
            var start = (float) (segmentStart / routeLength);
            var width = (float) (distance / routeLength);
            var segment = UIRect.Create<UIRawImage>(clustersRect.transform, "Strava Segment " + name);
            segment.RawImageComponent.material = stravaSegmentMat;
            segment.RectTransform.pivot = new Vector2(0.5f, 1f);
            segment.UvRect = new Rect(start, segment.UvRect.y, width, segment.UvRect.height);
            segment.Texture = Texture;
            stravaSegments.Add(segment);
        }

        /// <summary>
        /// Works like RequestPin, but pooled bands are hidden and unhidden rather than deactivated,
        /// and new ones get the cluster material and a top-centre pivot.
        /// </summary>
        private UIRawImage RequestSegment()
        {
            if (groupSegmentPool.Count > 0)
            {
                var segment = groupSegmentPool.Pop();
                segment.Hidden = false;
                return segment;
            }
            
            var view = UIRect.Create<UIRawImage>(clustersRect.transform, $"Cluster Segment #{groupSegment.Count}");
            view.RawImageComponent.material = clusterSegmentMat;
            view.RectTransform.pivot = new Vector2(0.5f,1f);
            view.Texture = Texture;
            return view;
        }

        private void StoreSegment(UIRawImage segment)
        {
            segment.Hidden = true;
            groupSegmentPool.Push(segment);
        }
        
        /// <summary>
        /// Creates the blue main pin on first use. It centres the pin on x and puts its bottom on
        /// the profile. At distance 2500 on a 10000 route with an 800-wide chart and a 20-wide pin,
        /// its left edge is at 0.25 * 800 - 10 = 190.
        /// </summary>
        public void UpdateFollowedRiderPin(IRouteRider rider)
        {
            if(MainRiderPin == null) {
                CreateMainRiderPin(Colors.Blue);
            }

            var distance = rider.RouteDistance;
            var x = (float)(distance / routeLength);
            var y = NormalizedAltitudeFast(distance);
            
            MainRiderPin.Position = new Vector2(x * Size.x - MainRiderPin.Size.x/2,
                                                Size.y * (1 - y) - MainRiderPin.Size.y);
            MainRiderAtFinish = rider.IsAtFinish;
            mainRiderDistance = rider.RouteDistance;
            gainedClimb = rider.Route.GetClimb(mainRiderDistance);
            remainingDistance = routeLength - mainRiderDistance;
            // Remaining climb is the route's total climb minus the climb the route reports up to
            // the rider's distance.
            remainingClimb = routeClimb - rider.Route.GetClimb(mainRiderDistance);
            
            UpdateUnits();
            
            if (Controller.SpectatorMode)
            {
                MainRiderPin.PinColor = rider.UserColor;
            }
            
            // Moving the pin to last sibling draws it above every cluster pin in pinsRect.
            MainRiderPin.SetAsLastSibling();
        }

        public void UpdateGroupLeaderPin(IRouteRider rider)
        {
            if(GroupLeaderPin == null)
            {
                // The leader pin is created once and then only moved and recoloured.
                GroupLeaderPin = UIRect.Create<GroupRideLeaderPinView>(pinsRect.transform);
            }

            if (MainRiderDragging)
            {
                return;
            }
            
            if(Controller.SpectatorMode)
            {
                // In spectator mode a Button is added once. Its listeners are cleared on every
                // call, so a click reports only the latest rider's id.
                var pinClickDetector = GroupLeaderPin.GetComponent<Button>();
                if(pinClickDetector == null)
                {
                    pinClickDetector = GroupLeaderPin.AddComponent<Button>();
                }
                
                pinClickDetector.onClick.RemoveAllListeners();
                pinClickDetector.onClick.AddListener(()=>
                {
                    Controller.RiderPinClickedAction?.Invoke(rider.Id);
                });
            }
            
            var distance = rider.RouteDistance;
            var x = (float)(distance / routeLength);
            var y = NormalizedAltitudeFast(distance);
            
            GroupLeaderPin.Position = new Vector2(x * Size.x - GroupLeaderPin.Size.x/2,
                                                Size.y * (1 - y) - GroupLeaderPin.Size.y);
            GroupLeaderPin.SetColor(rider.UserColor);
            GroupLeaderPin.SetAsLastSibling();
        }

        public void CleanGroupLeader()
        {
            // Only the GameObject is destroyed; the property still holds the reference.
            if (GroupLeaderPin != null)
            {
                UnityEngine.Object.Destroy(GroupLeaderPin.gameObject);
            }
        }
        
        /// <summary>
        /// Each cluster gets the pin at its own index. A single rider is drawn at MaxDistance with
        /// an icon for its type. A group shows its rider count at the midpoint of its range, 3
        /// units higher, above a band spanning MinDistance to MaxDistance. Unused pins and bands
        /// are then sent back to the pools.
        /// </summary>
        public void UpdatePins(IReadOnlyList<RidersCluster> clustersUpdate)
        {
            clusters = clustersUpdate;
            
            var size = Size;
            var segmentCount = 0;

            for (var i = 0; i < clusters.Count; i++)
            {
                var cluster = clusters[i];
                var x = (float)(cluster.MaxDistance / routeLength);

                if (groupPins.Count <= i)
                {
                    groupPins.Add(RequestPin());
                }

                var pin = groupPins[i];

                if(Controller.SpectatorMode)
                {
                    var pinClickDetector = pin.GetComponent<Button>();
                    if(pinClickDetector == null)
                    {
                        pinClickDetector = pin.AddComponent<Button>();
                    }
                    
                    pinClickDetector.onClick.RemoveAllListeners();
                    // The lambda captures this iteration's cluster, so each pin reports the first
                    // rider of its own cluster.
                    pinClickDetector.onClick.AddListener(()=>
                    {
                        Controller.RiderPinClickedAction?.Invoke(cluster.FirstRider.Id);
                    });
                }
                
                if (cluster.RidersCount == 1)
                {
                    var rider = cluster.FirstRider;
                    switch (rider)
                    {
                        case GhostRider gRider:
                            pin.SetIcon(RiderPinViewBase.IconType.Ghost);
                            pin.SetIconContent(rider.UserColor);
                            break;
                        case StravaRider sRider:
                            switch (sRider.EffortType)
                            {
                                case EffortType.Kom:
                                    pin.SetIcon(RiderPinViewBase.IconType.StravaKom);
                                    break;
                                case EffortType.Qom:
                                    pin.SetIcon(RiderPinViewBase.IconType.StravaQom);
                                    break;
                                case EffortType.Pr:
                                    pin.SetIcon(RiderPinViewBase.IconType.StravaPr);
                                    break;
                            }

                            pin.SetIconContent(Colors.Strava);
                            break;
                        default:
                            pin.SetIcon(RiderPinViewBase.IconType.Default);
                            pin.SetIconContent(rider.UserColor);
                            break;
                    }
                    

                    var y = NormalizedAltitudeFast(cluster.MaxDistance);
                    pin.Position = new Vector2(x * size.x - pin.Size.x /2 , size.y * (1- y) - pin.Size.y);
                }
                else
                {
                    pin.SetIcon(RiderPinViewBase.IconType.Default);
                    pin.SetTextContent(cluster.RidersCount);

                    if (groupSegment.Count == segmentCount)
                    {
                        groupSegment.Add(RequestSegment());
                    }

                    var segment = groupSegment[segmentCount];
                    var startX = (float)(cluster.MinDistance / routeLength);

                    // For a cluster from 1000 to 3000 on a 10000 route and an 800-wide chart,
                    // startX is 0.1 and x is 0.3. That gives a band 160 wide centred at 0.4 * 800
                    // * 0.5 = 160, which also centres the pin.
                    segment.Size = new Vector2((x - startX) * size.x, size.y);
                    segment.Position = new Vector2((startX + x) * size.x * 0.5f, 0);
                    segment.UvRect = new Rect(startX, segment.UvRect.y, x - startX, segment.UvRect.height);
                    var normalizedPos = NormalizedAltitudeFast((cluster.MaxDistance + cluster.MinDistance) / 2d);
                    pin.Position = new Vector2((x + startX) / 2 * size.x - pin.Size.x / 2,
                        size.y * (1 - normalizedPos) - pin.Size.y - 3);
                    
                    segmentCount++;
                }
            }

            // Removing at index clusters.Count trims the surplus one by one. For example, 5 pins
            // and 3 clusters remove index 3 twice.
            while (clusters.Count < groupPins.Count)
            {
                StorePin(groupPins[clusters.Count]);
                groupPins.RemoveAt(clusters.Count);
            }

            while (segmentCount < groupSegment.Count)
            {
                StoreSegment(groupSegment[segmentCount]);
                groupSegment.RemoveAt(segmentCount);
            }
        }

        /// <summary>
        /// The inverse of the x mapping: position 200 on an 800-wide chart of a 10000 route gives
        /// 2500.
        /// </summary>
        public double PositionToDistance(double position)
        {
            return routeLength * position / Width;
        }
        
        /// <summary>
        /// Waits one frame, so the splits are stored and drawn on the frame after SetRoute.
        /// </summary>
        private IEnumerator ShowSplitMarkers(List<RouteDetailSplitData> splits) {
            yield return null;
            routeSplits = splits;
            UpdateSplits();
        }
        
        private void UpdateSplits()
        {
            if (routeSplits == null)
                return;
            
            for (var i = 0; i < routeSplits.Count; i++) {
                var splitsParentTransform = splitsRect.transform;
                // Markers are reused by child index under splitsRect, and a new one is created
                // only once the existing children run out.
                var splitMarker = (i < splitsParentTransform.childCount
                    ? splitsParentTransform.GetChild(i).GetComponent<AltitudeChartSplitMarker>()
                    : UIRect.Create<AltitudeChartSplitMarker>(splitsParentTransform));
                
                var splitData = routeSplits[i];
                float distanceInPercentage = (float) (splitData.Distance / routeLength);
                float heightInPercentage = NormalizedAltitudeFast(splitData.Distance);
                var splitX = distanceInPercentage * Width;
                // With Height 100 and normalized altitude 0.6, the marker's y is 60 - 100 + 5 =
                // -35; it is set on localPosition directly.
                var splitY = Height * heightInPercentage - Height + 5f;
                splitMarker.transform.localPosition = new Vector3(splitX, splitY, 0);
            }
        }

        private void CreateMainRiderPin(Color mainRiderColor)
        {
            MainRiderPin = UIRect.Create<MainRiderPinTrainingView>(pinsRect.transform);
            MainRiderPin.PinColor = mainRiderColor;
            // The pin's controller reports drag deltas through MainRiderPinDistanceChangeAction
            // below.
            MainRiderPin.GetComponent<MainRiderPinController>().PerformDistanceChangeAction = 
                MainRiderPinDistanceChangeAction;
            MainRiderPin.SetRiderPositionBarHeight(Height);

            // A dragger is attached only when the controller allows pin dragging; otherwise the
            // pin can't be moved by the user.
            if ((Controller as TrainingAltitudeChartController).AllowPinDrag)
            {
                var dragger = MainRiderPin.AddComponent<MainRiderPositionDragger>();
                dragger.AltitudeChart = this;
            }

            MainRiderPinCreated?.Invoke();
        }

        /// <summary>
        /// The delta is a fraction of the route. At 2500 on a 10000 route, a delta of 0.05 requests
        /// 2500 + 500 = 3000. Nothing is sent when dragging is off or the rider is at the finish.
        /// </summary>
        private void MainRiderPinDistanceChangeAction(float routeDistanceDelta)
        {
            var controller = Controller as TrainingAltitudeChartController;
            
            if(controller == null) {
                return;
            }
            
            if (controller.AllowPinDrag && !MainRiderAtFinish)
            {
                controller.MainRiderPositionChangedAction?.Invoke(mainRiderDistance + 
                                                                   controller.RouteLength * routeDistanceDelta);
            }
        }
    }
}
