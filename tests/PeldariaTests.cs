/*
 * Checks, one xUnit fact at a time, the framework's formatting, unit conversion, interpolation,
 * event, timeout, encoding, hashing and logging helpers, then the Unity-side route map, charts and
 * avatar setup. Facts that touch the engine first call TestEngine.Configure with a temp folder.
 * Facts that swap the global IoC.GetInstance locator save it and restore it in a finally block, so
 * later facts see the previous one. SquareRoute and StraightRouteMap build the shared fixtures: a
 * two-leg trajectory with explicit distances, and a route map running straight north. Map facts
 * wait for MapLoadedAction through TestEngine.RunUntil, then step frames with EngineHost.Frame.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using NLog;
using PeldaRia.AR;
using PeldaRia.Backend.Utils;
using PeldaRia.GeoMaths;
using PeldaRia.Logging;
using PeldaRia.Map;
using PeldaRia.Maths;
using PeldaRia.Maths.Spline;
using PeldaRia.Utils;
using PeldaRia.Utils.Drawing;
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Security;
using PeldaRia.Utils.Units;
using PeldaRia.Trajectories;
using PeldaRia.UI;
using PeldaRia.Video.SydenorVideoPlayer;
using Sydenor.Backend.Career;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Physics;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Riders.Settings;
using Sydenor.UI.Map;
using Sydenor.UI.Training.AltitudeChart;
using Sydenor.UI.Workout.Chart.Grids;
using Sydenor.Utils;
using Tests;
using UnityEngine;
using Xunit;

namespace Sydenor.Tests
{
    /// <summary>
    /// The PeldaRia framework's rules that the app's jobs rest on: how values are written for the
    /// rider, how splines and interpolation read, how events reach listeners, what the cryptor
    /// gives back, where a rider's wheels go, where the route map's camera follows a rider, and that
    /// the detail altitude chart shows a climb more than 10 m above the rider and a workout chart's
    /// fading grid line is dashed.
    /// </summary>
    public class PeldariaTests
    {
        [Fact]
        public void UnitsWriteDistancesSpeedsPaceAndMemoryInTheRightUnit()
        {
            // Metric distance switches from metres to kilometres with two decimals once past 1000
            // m. 1500 m becomes 1.50 km, and 1500 / 1609.344 = 0.932 gives 0.93 mi.
            Assert.Equal("500 m", Units.FormatDistance(500, UnitSystem.Metric));
            Assert.Equal("1.50 km", Units.FormatDistance(1500, UnitSystem.Metric));
            Assert.Equal("0.93 mi", Units.FormatDistance(1500, UnitSystem.English));
            // 10 m/s times 3.6 gives 36.0 km/h, and 10 m/s is 22.37 mph, written with one decimal.
            Assert.Equal("36.0 km/h", Units.FormatSpeed(10, UnitSystem.Metric));
            Assert.Equal("22.4 mph", Units.FormatSpeed(10, UnitSystem.English));
            Assert.Equal("4:30", Units.FormatPaceValue(4.5, UnitSystem.Metric));
            // 4.5 min/km times 1.609344 gives 7.242 min/mi, and 0.242 min is 14.5 s. Writing 7:14
            // shows that the seconds are cut rather than rounded.
            Assert.Equal("7:14", Units.FormatPaceValue(4.5, UnitSystem.English));
            // Memory is counted in steps of 1024, so 2048 bytes is 2 KB.
            Assert.Equal("2 KB", Units.FormatMemory(2048));
            Assert.Equal("72.5 kg", Units.FormatWeight(72.5, UnitSystem.Metric));
            // Weight keeps one decimal only when there is a fraction: 72.5 stays, 72 has no ".0".
            Assert.Equal("72 kg", Units.FormatWeight(72, UnitSystem.Metric));
        }

        [Fact]
        public void TimeFormatterWritesEachStyle()
        {
            // 3725.4 s is 1 h 2 min 5.4 s. The default style writes h:mm:ss and drops the
            // fraction.
            Assert.Equal("1:02:05", TimeFormatter.Format(3725.4));
            Assert.Equal("0:02:05", TimeFormatter.Format(125, TimeFormat.Style1));
            Assert.Equal("1 h 02 min", TimeFormatter.Format(3725, TimeFormat.Style2));
            // Style3 puts every hour into the minutes: 3725 s is 62 min 5 s.
            Assert.Equal("62:05", TimeFormatter.Format(3725, TimeFormat.Style3));
            // Style4 rounds up to whole seconds, so 4.2 gives 5.
            Assert.Equal("5", TimeFormatter.Format(4.2, TimeFormat.Style4));
            // 91800 s is 25.5 h. Style6 writes hours past 24 as hours:minutes.
            Assert.Equal("25:30", TimeFormatter.Format(91800, TimeFormat.Style6));
            // Style12 always writes a sign, whether the value is negative or positive.
            Assert.Equal("-0:05", TimeFormatter.Format(-5, TimeFormat.Style12));
            Assert.Equal("+1:10", TimeFormatter.Format(70, TimeFormat.Style12));
            Assert.Equal("5.4", TimeFormatter.Format(5.45, TimeFormat.Style13));
            // Style14 splits off whole days: 2 days plus 3725 s.
            Assert.Equal("2d 01:02:05", TimeFormatter.Format(2 * 86400 + 3725, TimeFormat.Style14));
            Assert.Equal("2:05", TimeFormatter.Format(125, TimeFormat.Style16));
            // NaN writes a dash placeholder instead of a time.
            Assert.Equal("--:--", TimeFormatter.Format(double.NaN, TimeFormat.Style3));
        }

        [Fact]
        public void UnitConverterConvertsWithinAQuantityOnly()
        {
            // The last argument of each Assert.Equal is the number of decimals compared.
            Assert.Equal(36, UnitConverter.ConvertSpeed(10, Unit.MetersPerSecond, Unit.KilometersPerHour), 9);
            Assert.Equal(7.242, UnitConverter.ConvertPace(4.5, Unit.MinutesPerKilometer, Unit.MinutesPerMile), 3);
            // Information uses the 1024 step: 1 KB is 1024 bytes.
            Assert.Equal(1024, UnitConverter.ConvertInformation(1, Unit.Kilobyte, Unit.Byte));
            // Converting between units of different quantities, here length to mass, throws
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => UnitConverter.ConvertLength(1, Unit.Meter, Unit.Kilogram));
        }

        [Fact]
        public void SplineInterpolatesBetweenPointsAndHoldsItsEnds()
        {
            // Points are added out of x order. Y(5) = 50 shows that they are read sorted by x: 0,
            // 10, 20.
            var spline = new LinearSpline();
            spline.AddPoint(10, 100);
            spline.AddPoint(0, 0);
            spline.AddPoint(20, 0);

            Assert.Equal(50, spline.Y(5), 9);
            Assert.Equal(50, spline.Y(15), 9);
            // Outside the point range the spline holds the nearest end value instead of
            // extrapolating.
            Assert.Equal(0, spline.Y(-3));
            Assert.Equal(0, spline.Y(25));
            // At the exact point x = 10, Index gives 2, not that point's sorted position 1.
            Assert.Equal(2, spline.Index(10));
            // Interval is the span of x covered, from 0 to 20.
            Assert.Equal(20, spline.Interval);

            // The career intensity factor reads its spline: ratio 0.95 lies halfway from 1.07 to 1.15.
            Assert.Equal(1.11, CareerHelper.GetIntensityFactor(190, 200), 9);
            // A ratio of 1000 / 200 = 5, far past the spline's last point, gives
            // MaxIntensityFactor.
            Assert.Equal(CareerHelper.MaxIntensityFactor, CareerHelper.GetIntensityFactor(1000, 200));
        }

        [Fact]
        public void LerpRunsThroughTwoPointsAndClampHolds()
        {
            // x = -30 is halfway between -50 and -10, so y is halfway between 0.8 and 0.9.
            Assert.Equal(0.85, VTMath.Lerp(-50, 0.8, -10, 0.9, -30), 9);
            Assert.Equal(1.0, VTMath.Lerp(0, 0, 10, 1, 10));
            // Lerp does not clamp: x = 15 is 1.5 times the span, so y is 1.5.
            Assert.Equal(1.5, VTMath.Lerp(0, 0, 10, 1, 15), 9);
            Assert.Equal(0.9, VTMath.Clamp(1.3, 0.8, 0.9));
            // Floor goes down to a multiple of the step: 127 becomes 120.
            Assert.Equal(120f, VTMath.Floor(127f, 10));
            // The lower bound of InBounds is inclusive.
            Assert.True(5.0.InBounds(5, 6));
        }

        [Fact]
        public void TemplateWritesNumbersInvariantly()
        {
            // The double 1.5 must render with a dot whatever the current culture is.
            var text = StringTemplate.Render("{a} and {b}", new Dictionary<string, object> { { "a", 1.5 }, { "b", "x" } });
            Assert.Equal("1.5 and x", text);
        }

        private class Listener
        {
            /// <summary>
            /// Counts Handle calls, so the facts can see which invocations reached this listener.
            /// </summary>
            public int Calls;

            public void Handle(object sender, EventArgs e)
            {
                Calls++;
            }
        }

        [Fact]
        public void WeakEventReachesLiveListenersPastAFailingOne()
        {
            // The event starts as null. The += operator on WeakEvent builds it, so no constructor
            // call is needed.
            WeakEvent<EventHandler> ev = null;
            var listener = new Listener();
            ev += (s, e) => throw new InvalidOperationException("listener failed");
            ev += listener.Handle;

            // The first handler throws, but SafeInvoke still reaches the listener subscribed after
            // it.
            ExceptionUtils.SafeInvoke(ev, this, EventArgs.Empty);
            Assert.Equal(1, listener.Calls);

            // After -= the listener gets no further calls, so the count stays at 1.
            ev -= listener.Handle;
            ExceptionUtils.SafeInvoke(ev, this, EventArgs.Empty);
            Assert.Equal(1, listener.Calls);

            // A plain call lets a listener's exception through as it was thrown.
            Assert.Throws<InvalidOperationException>(() => ev.Call(this, EventArgs.Empty));
            // After RemoveAllHandlers, Call has nothing to run and raises nothing.
            ev.RemoveAllHandlers();
            ev.Call(this, EventArgs.Empty);
        }

        /// <summary>
        /// NoInlining keeps the new Listener inside this frame. Once the method returns, only the
        /// weak event refers to it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static WeakEvent<EventHandler> SubscribeListenerNobodyKeeps()
        {
            WeakEvent<EventHandler> ev = null;
            ev += new Listener().Handle;
            return ev;
        }

        [Fact]
        public void WeakEventDoesNotKeepItsListenersAlive()
        {
            var ev = SubscribeListenerNobodyKeeps();
            // Up to five collection rounds, stopping early once no handler is alive, because one
            // round may not reclaim the listener.
            for (int i = 0; i < 5 && CountLiveHandlers(ev) > 0; i++)
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }

            Assert.Equal(0, CountLiveHandlers(ev));
        }

        /// <summary>
        /// NoInlining keeps the handler list from GetHandlers inside this frame, so it does not
        /// keep the listener alive across the next collection.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static int CountLiveHandlers(WeakEvent<EventHandler> ev)
        {
            return ev.GetHandlers().Count;
        }

        [Fact]
        public async System.Threading.Tasks.Task SlowTasksGiveWayAfterTheirTimeLimit()
        {
            // A task that never completes, so only the time limit can end the wait.
            var never = new System.Threading.Tasks.TaskCompletionSource<List<int>>().Task;
            // With false, the timeout gives the result type's default, here null. With true, it
            // throws TimeoutException.
            Assert.Null(await never.TimeoutAfter(TimeSpan.FromMilliseconds(20), false));
            await Assert.ThrowsAsync<TimeoutException>(() => never.TimeoutAfter(TimeSpan.FromMilliseconds(20), true));
            // A task that is already done passes its result through well inside the 5 s limit.
            Assert.Equal(7, await System.Threading.Tasks.Task.FromResult(7).TimeoutAfter(TimeSpan.FromSeconds(5), true));
        }

        [Fact]
        public void CryptorGivesNothingBack()
        {
            // The stored form does not contain the plain text, and two encryptions of the same
            // text differ.
            var stored = SimpleCryptor.EncryptAscii("remember-me-token");
            Assert.DoesNotContain("remember-me-token", stored);
            Assert.NotEqual(stored, SimpleCryptor.EncryptAscii("remember-me-token"));
            Assert.Null(SimpleCryptor.DecryptAscii(stored));
        }

        [Fact]
        public void GzipAndBase64RoundTrip()
        {
            var text = "{\"distance\": [1, 2, 3]} ěščř";
            // The Czech letters check that non-ASCII text survives compression and Base64 in both
            // directions.
            Assert.Equal(text, EncoderUtils.UncompressGzipToString(EncoderUtils.ToGzipBytes(text)));
            Assert.Equal(text, EncoderUtils.FromBase64GzipString(EncoderUtils.ToBase64GzipString(text)));
        }

        [Fact]
        public void LoggerIsNamedAfterTheCallingClass()
        {
            // With no name given, the logger is named after the calling class, here this test
            // class.
            Assert.Equal(typeof(PeldariaTests).FullName, SydenorLogger.GetLogger().Name);
            Assert.Equal("Analytics", SydenorLogger.GetLogger("Analytics").Name);
        }

        [Fact]
        public void HasherHashesTextAsItsEncodedBytes()
        {
            // HashUtf8 writes its hash as lowercase hex.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", InsecureHasher.HashUtf8("abc"));
            var longText = new string('ř', 5000);
            // Hash of a string equals Hash of its UTF-16 bytes, as Encoding.Unicode produces them,
            // in lowercase hex. The 5000 characters give a long input.
            Assert.Equal(InsecureHasher.Hash(Encoding.Unicode.GetBytes(longText)).ToHexString().ToLowerInvariant(), InsecureHasher.Hash(longText));
        }

        [Fact]
        public void MovingAverageKeepsTheLastValuesOnly()
        {
            var average = new RollingMovingAverage(3);
            // With nothing pushed the value is 0. After two pushes it averages those two: (1 + 2)
            // / 2.
            Assert.Equal(0, average.Value);
            average.Push(1);
            average.Push(2);
            Assert.Equal(1.5, average.Value, 9);
            average.Push(3);
            average.Push(10);
            // With a window of 3, pushing 10 drops the 1: (2 + 3 + 10) / 3 = 5.
            Assert.Equal(5, average.Value, 9);
        }

        [Fact]
        public void LapDistanceWrapsAroundTheLap()
        {
            // Distance wraps by the lap length: 2500 on a 1000 m lap is 500.
            Assert.Equal(500, MultiLapRouteUtils.GetLapDistance(2500, 1000), 9);
            Assert.Equal(999, MultiLapRouteUtils.GetLapDistance(999, 1000), 9);
            // Negative distances are returned as they are, not wrapped.
            Assert.Equal(-5, MultiLapRouteUtils.GetLapDistance(-5, 1000));
        }

        [Fact]
        public void BufferShrinkingOverTheWindowIsReported()
        {
            var monitor = new BufferTrendMonitor(50);
            monitor.IncrementCurrentBufferElementsCount(10);
            monitor.UpdateTrend();
            Assert.Equal(BufferTrendMonitor.BufferTrend.Stable, monitor.GetCurrentTrend());

            // The 80 ms sleep outlasts the 50 passed to the constructor, so the drop from 10 to 6
            // elements counts as a trend.
            Thread.Sleep(80);
            monitor.DecrementCurrentBufferElementsCount(4);
            monitor.UpdateTrend();
            Assert.Equal(BufferTrendMonitor.BufferTrend.BufferShrinking, monitor.GetCurrentTrend());

            // Reset returns the trend to Stable.
            monitor.Reset();
            Assert.Equal(BufferTrendMonitor.BufferTrend.Stable, monitor.GetCurrentTrend());
        }

        [Fact]
        public void LoggingGoesToTheUnityConsoleFromInfoInARelease()
        {
            // Configure runs twice, so a repeated call must still leave the UnityConsole target in
            // place.
            LoggerConfigurator.Configure();
            LoggerConfigurator.Configure();

            Assert.IsType<BackgroundUnityConsoleTarget>(LogManager.Configuration.FindTargetByName("UnityConsole"));
            var log = SydenorLogger.GetLogger();
            // Info is on and Debug is off, the level set for a release.
            Assert.True(log.IsInfoEnabled);
            Assert.False(log.IsDebugEnabled);
        }

        private class RecordingConfigurer : ContainerConfigurerBase
        {
            /// <summary>
            /// Shared with the bootstrapper, so that every configurer appends to one ordered
            /// record.
            /// </summary>
            private readonly List<string> calls;
            private readonly string name;

            public RecordingConfigurer(List<string> calls, string name)
            {
                this.calls = calls;
                this.name = name;
            }

            public override void Configure(SimpleContainer container)
            {
                calls.Add(name + ".Configure");
                // Registers itself in the container, so IoC.Get can find it after Initialize.
                container.Instance(this);
            }

            public override void Start(SimpleContainer container)
            {
                calls.Add(name + ".Start");
            }
        }

        private class RecordingBootstrapper : UnityBootstrapperBase
        {
            public readonly List<string> Calls = new List<string>();

            public override void Configure(SimpleContainer container)
            {
                Calls.Add("Configure");
                // Configurers added before base.Configure are the ones the base configures and
                // starts.
                AddConfigurer(new RecordingConfigurer(Calls, "A"));
                AddConfigurer(new RecordingConfigurer(Calls, "B"));
                base.Configure(container);
            }
        }

        [Fact]
        public void BootstrapperConfiguresEveryPartBeforeStartingAny()
        {
            // Initialize replaces the global locator. The previous one is restored in finally so
            // other facts keep working.
            var previous = IoC.GetInstance;
            try
            {
                var bootstrapper = new RecordingBootstrapper();
                bootstrapper.Initialize();

                // Every configurer is configured before any of them is started, each in the order
                // it was added.
                Assert.Equal(new[] { "Configure", "A.Configure", "B.Configure", "A.Start", "B.Start" }, bootstrapper.Calls);
                Assert.NotNull(IoC.Get<RecordingConfigurer>());
            }
            finally
            {
                IoC.GetInstance = previous;
            }
        }

        /// <summary>
        /// A route map of a route 200 m straight north from (50, 14), its points the given metres apart.
        /// </summary>
        private static RouteMapController StraightRouteMap(int metresApart)
        {
            // The engine must be configured before AppConfig.Load and before any GameObject is
            // made.
            TestEngine.Configure(Path.Combine(Path.GetTempPath(), "program-tests"));
            AppConfig.Load();
            var mapView = new GameObject("Map").AddComponent<RouteMapController>();
            var geometry = new List<RouteGeometryPointData>();
            for (var distance = 0; distance <= 200; distance += metresApart)
            {
                // 0.000009 degrees of latitude is about 1 m, so each step moves the point
                // metresApart metres north. For 100 this gives points at 0, 100 and 200.
                geometry.Add(new RouteGeometryPointData { Latitude = 50.0 + 0.000009 * distance, Longitude = 14.0, Distance = distance });
            }
            mapView.SetData(new RouteDetailData { Id = 1, Geometry = geometry });
            return mapView;
        }

        private static Trajectory SquareRoute()
        {
            // North 100 m climbing 10 m, then east 100 m descending 5 m (lengths rounded).
            var route = new Trajectory();
            // Distances along the route are passed in, not measured from the coordinates.
            route.Load(
                new[] { new GeoPoint(50.0, 14.0, 200), new GeoPoint(50.0009, 14.0, 210), new GeoPoint(50.0009, 14.0014, 205) },
                new[] { 0.0, 100.0, 200.0 });
            return route;
        }

        [Fact]
        public void TrajectoryMeasuresAlongItsPoints()
        {
            var route = SquareRoute();

            // Length is the last distance. Climb counts only the ascent of 10 m and does not
            // subtract the 5 m descent.
            Assert.Equal(200, route.Length);
            Assert.Equal(10, route.Climb, 9);
            Assert.Equal(1, route.GetIndex(150));
            Assert.Equal(0, route.GetIndex(-10));
            // At 50 m, halfway up the first leg, elevation is halfway between 200 and 210.
            Assert.Equal(205, route.GetElevation(50), 9);
            Assert.Equal(50.0009, route.GetLatLon(150).x, 9);
            Assert.Equal(14.0007, route.GetLatLon(150).y, 9);
            // Slope is rise over run per leg: 10 / 100 and -5 / 100. Past the end it is 0.
            Assert.Equal(0.1, route.GetSlope(50), 9);
            Assert.Equal(-0.05, route.GetSlope(150), 9);
            Assert.Equal(0, route.GetSlope(250));
            Assert.Equal(5, route.GetClimb(50), 9);
            // At 180 m the climb is already 10, because the descent after 100 m is not taken off.
            Assert.Equal(10, route.GetClimb(180), 9);
            // From 50 to 150 m only the 5 m rise between 50 and 100 m counts.
            Assert.Equal(5, route.GetClimbBetween(50, 150), 9);
            Assert.Equal(0, route.GetBearingAt(0), 6);
            // The bearing of leg 0 is north (0°) and of leg 1 east (90°). Leg 1 is compared to one
            // decimal only.
            Assert.Equal(90, route.GetBearingAt(1), 1);
        }

        [Fact]
        public void RouteMapTrackRunsThroughTheRoutePoints()
        {
            // Set up as RouteMapController does: the track is added beside the map of the route.
            var route = SquareRoute();
            var parent = new GameObject("Map");
            var map = MapControl.Create();
            map.transform.parent = parent.transform;
            // The track mesh is added beside this map under the same parent, so it can find the
            // map.
            map.Initialize(new TrajectoryTileProviderOptions { trajectory = route, mode = MapMode.BoundingBox }, -1);
            var track = new GameObject("TrajectoryMesh");
            track.transform.parent = parent.transform;
            var mesh = track.AddComponent<MapTrajectoryMesh>();

            // One vertex for each of the three route points.
            Assert.Equal(3, track.GetComponent<MeshFilter>().sharedMesh.vertices.Length);
            // The route runs north then east, so its first point gives the bounds' minimum and its
            // last point the maximum.
            Assert.Equal(map.GetWorldPosition(route.GetPointAt(0).latLon), mesh.MapBounds.min);
            Assert.Equal(map.GetWorldPosition(route.GetPointAt(2).latLon), mesh.MapBounds.max);
        }

        [Fact]
        public void RouteMapCameraMovesOnWithTheRiderBetweenTwoRoutePoints()
        {
            // A route 200 m straight north, its points 100 m apart, with a rider followed on the map.
            var mapView = StraightRouteMap(100);
            // The rider's route is a separate trajectory. The map shows the straight route set by
            // StraightRouteMap.
            var rider = new VirtualRider(new VirtualRiderSettings { Route = SquareRoute(), TimeSeries = new(), BikePhysicalModelProperties = BikePhysicalModelProperties.DefaultRoad });
            mapView.FollowedRider = rider;
            var loaded = false;
            mapView.MapLoadedAction = () => loaded = true;
            // RunUntil returns true only if the map reports it has loaded before the engine gives
            // up.
            Assert.True(TestEngine.RunUntil(() => loaded));
            // Sets the rider's distance, runs one frame so the camera follows, and returns where
            // the camera is.
            Vector3 CameraAt(double distance)
            {
                rider.RouteDistance = distance;
                EngineHost.Frame();
                return mapView.UnityCamera.transform.position;
            }

            // The camera looks at the route 50 m behind the rider: at the first point, halfway to
            // the second, at the second.
            var first = CameraAt(50);
            var halfway = CameraAt(100);
            var second = CameraAt(150);

            // Halfway must be the midpoint of the other two, within 0.01. This shows the camera
            // moves smoothly between route points instead of jumping from point to point.
            Assert.True(Vector3.Distance((first + second) / 2, halfway) < 0.01f);
        }

        [Fact]
        public void RouteMapStandsTheFollowedRidersStemOnItsPoint()
        {
            // The followed rider and another at the same place, 100 m along a straight route.
            var mapView = StraightRouteMap(200);
            // The points are 200 m apart, so only 0 and 200 m exist and the riders' place at 100 m
            // lies between them.
            var riders = new RidersUpdateResolver(200);
            foreach (var id in new[] { 1, 2 })
            {
                riders.AddRider(new VirtualRider(new VirtualRiderSettings { Route = SquareRoute(), TimeSeries = new(), BikePhysicalModelProperties = BikePhysicalModelProperties.DefaultRoad }) { Id = id, RouteDistance = 100 });
            }
            mapView.FollowedRider = riders.GetRider(1);
            var screen = UIRect.Create<UIScreen>(null, "TrainingScreen");
            mapView.Initialize(riders, screen);
            var loaded = false;
            mapView.MapLoadedAction = () => loaded = true;
            Assert.True(TestEngine.RunUntil(() => loaded));
            EngineHost.Frame();

            // The other rider's pin has its bottom centre on the point; the followed rider's stem
            // stands there.
            var otherPin = screen.transform.Find("MapPins/RiderPin 2").GetComponent<UIRect>();
            var mainPin = screen.transform.Find("MapPins/MainRiderPin 1").GetComponent<UIRect>();
            var stem = mainPin.transform.GetChild(0).GetComponent<UIRect>();
            // The other pin's bottom centre: its position plus half its width, and down by its
            // height.
            var point = otherPin.Position + new Vector2(otherPin.Width / 2, otherPin.Height);
            // The bottom of the stem, inside the main pin, must land on that same point.
            Assert.True(Vector2.Distance(point, mainPin.Position + stem.Position + new Vector2(0, stem.Height)) < 0.01f);
        }

        [Fact]
        public void DetailAltitudeChartShowsTheClimbMoreThanTenMetresAboveTheRider()
        {
            // A 20% climb from the start: the chart's right edge, 178.5 m ahead, is 35.7 m above the rider.
            TestEngine.Configure(Path.Combine(Path.GetTempPath(), "program-tests"));
            var previous = IoC.GetInstance;
            // Only the event aggregator is provided; every other service resolves to null.
            IoC.GetInstance = (service, key) => service == typeof(IEventAggregator) ? new EventAggregator() : null;
            try
            {
                var chart = UIRect.Create<DetailAltitudeChartView>(null, "DetailAltitudeChartView");
                var geometry = new List<RouteGeometryPointData>
                {
                    new RouteGeometryPointData { Distance = 0, Altitude = 100 },
                    new RouteGeometryPointData { Distance = 300, Altitude = 160 },
                };
                // Altitude rises 60 m over 300 m, a grade of 20%.
                chart.Controller.SetData(new RouteDetailData { Geometry = geometry }, UnitSystem.Metric);

                // The chart's texture must have an opaque pixel at x = 199, y = 0.
                Assert.Equal(1f, ((Texture2D)chart.Texture).GetPixel(199, 0).a);
                UnityEngine.Object.Destroy(chart.gameObject);
            }
            finally
            {
                IoC.GetInstance = previous;
            }
        }

        [Fact]
        public void AWorkoutChartGridLineThatFadesOutIsDashed()
        {
            // A grid line 16 px wide: its first 3 px are a dash, the next 5 px a gap.
            var grid = UIRect.Create<GridY>(null, "gridY");
            // The style fades out to the right and has dashes. At width 16, pixel 0 lies in the
            // first dash, so it has some alpha.
            grid.Generate(GridYStyle.DashedFadeOutRight, 16);

            Assert.NotEqual(0f, ((Texture2D)grid.Texture).GetPixel(0, 0).a);
            UnityEngine.Object.Destroy(grid.gameObject);
        }

        [Fact]
        public void TrajectoryFindsTheNearestPlaceOnTheRoute()
        {
            var route = SquareRoute();

            // Halfway up the first leg, about 7 m to the west of it.
            var distance = route.FindClosestPoint(50.00045, 13.9999, out var offset);
            Assert.Equal(50, distance, 0);
            Assert.InRange(offset, 6.5, 7.5);

            // A trajectory with no points has no nearest place and gives NaN.
            Assert.True(double.IsNaN(new Trajectory().FindClosestPoint(50, 14, out _)));
        }

        [Fact]
        public void ArRouteMapsFramesToDistancesAndBack()
        {
            // Camera z positions 0, 10 and 30 give the distance of each frame. The SLAM segments
            // start at frames 0 and 2.
            var data = new ARRouteData
            {
                CameraPositions = new[] { new VectorData(new Vector3(0, 0, 0)), new VectorData(new Vector3(0, 0, 10)), new VectorData(new Vector3(0, 0, 30)) },
                CameraRotations = new[] { new VectorData(Vector3.zero), new VectorData(Vector3.zero), new VectorData(Vector3.zero) },
                Visibility = new[] { 100f, 200f, 300f },
                SlamSegmentStarts = new[] { 0, 2 }
            };
            var route = new ARRoute(data);

            // Frame 1.5 lies halfway between z 10 and z 30, giving 20. The inverse maps 20 back to
            // frame 1.5.
            Assert.Equal(20, route.GetDistanceForFrame(1.5f), 4);
            Assert.Equal(1.5, route.GetFrameAtDistance(20), 4);
            // A frame past the last one holds the last distance, 30.
            Assert.Equal(30, route.GetDistanceForFrame(7));
            Assert.Equal(new Vector3(0, 0, 5), route.GetCameraPosition(0.5f));
            Assert.Equal(150f, route.GetVisibility(0.5f));
            route.GetSlamSegmentRange(0, out var start, out var end);
            // A segment ends one frame before the next segment starts. The last segment ends at
            // the last frame, 2.
            Assert.Equal((0, 1), (start, end));
            route.GetSlamSegmentRange(1, out start, out end);
            Assert.Equal((2, 2), (start, end));
        }

        /// <summary>
        /// A wheels part loaded from its bundle (a file named after the part, as the avatar CDN
        /// serves it) goes on the rider's skeleton: a copy on the front wheel bone, the part itself
        /// on the rear one.
        /// </summary>
        [Fact]
        public void WheelsFromTheirBundleGoOnBothWheelBonesOfTheRider()
        {
            TestEngine.Configure(Path.Combine(Path.GetTempPath(), "program-tests"));
            var previous = IoC.GetInstance;
            // Every service resolves to null.
            IoC.GetInstance = (service, key) => null;
            try
            {
                var file = Path.Combine(Path.GetTempPath(), "program-tests", "wheels_m");
                // An empty file named after the part, loaded from disk as its bundle.
                File.WriteAllBytes(file, new byte[0]);
                var bundle = TestEngine.Run(AssetBundleUtils.LoadAssetBundleAsync(file));
                var part = UnityEngine.Object.Instantiate((GameObject)TestEngine.Run(AssetBundleUtils.LoadAllAssetsAsync(bundle))[0]);
                var setup = UnityEngine.Object.Instantiate(ARModelLoader.GetBikerMalePrefab()).AddComponent<ARAvatarSetup>();
                setup.Init();
                Transform front = null, rear = null;
                // Init must run before GetWheels, which fills both bone transforms through ref.
                setup.GetWheels(ref front, ref rear);
                setup.SchedulePartModelSetup(Task.FromResult(part), "wheels", Color.white);

                // Part setup is scheduled, so frames run until the rear bone has a child.
                Assert.True(TestEngine.RunUntil(() => rear.childCount == 1));
                Assert.Same(part.transform, rear.GetChild(0));
                Assert.Equal(1, front.childCount);
                bundle.Unload(true);
            }
            finally
            {
                IoC.GetInstance = previous;
            }
        }

        [Fact]
        public void GradientBlendsBetweenItsStops()
        {
            var colors = new[] { new Color(0, 0, 0, 1), new Color(1, 1, 1, 1), new Color(1, 0, 0, 1) };
            // Three uniform stops are placed at 0, 0.5 and 1.
            var stops = Graphics2DUtils.GetUniformGradientLocations(3);

            Assert.Equal(new[] { 0f, 0.5f, 1f }, stops);
            // t = 0.25 is halfway from black to white, so green is 0.5. A t past 1 holds the last
            // colour.
            Assert.Equal(0.5f, Graphics2DUtils.GetLinearGradientColor(colors, stops, 0.25f).g, 4);
            Assert.Equal(new Color(1, 0, 0, 1), Graphics2DUtils.GetLinearGradientColor(colors, stops, 2f));
            var pixels = Graphics2DUtils.CreateLinearGradientPixels(5, colors, stops, 0, 1);
            // Five pixels spread t from 0 to 1 in steps of 0.25, so pixel 2 is at t = 0.5, the
            // white stop.
            Assert.Equal(new Color(1, 1, 1, 1), pixels[2]);
        }

        private enum Answer
        {
            /// <summary>
            /// EnumMember gives Road a description. Gravel has none, so its description falls back
            /// to its name.
            /// </summary>
            [System.Runtime.Serialization.EnumMember(Value = "Road cycling")]
            Road = 0,
            Gravel = 1
        }

        [Fact]
        public void EnumUtilsAcceptsOnlyNamedValues()
        {
            // The third argument controls case: with true, "gravel" matches Gravel; with false, it
            // does not.
            Assert.True(EnumUtils<Answer>.TryConvert("gravel", out var value, true));
            Assert.Equal(Answer.Gravel, value);
            Assert.False(EnumUtils<Answer>.TryConvert("gravel", out _, false));
            // A numeric string is refused even though 7 parses as a number.
            Assert.False(EnumUtils<Answer>.TryConvert("7", out _, false));
            Assert.True(EnumUtils<Answer>.TryConvert((Enum)Answer.Road, out value));
            // A value cast from a number that has no member is not defined.
            Assert.False(EnumUtils<Answer>.IsDefined((Answer)5));
            Assert.Equal("Road cycling", EnumUtils<Answer>.GetDescriptionFromEnumValue(Answer.Road));
            Assert.Equal("Gravel", EnumUtils<Answer>.GetDescriptionFromEnumValue(Answer.Gravel));
        }
    }
}
