using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Caliburn.Micro;
using NLog;
using PeldaRia.Backend.Utils;
using PeldaRia.Logging;
using PeldaRia.Maths;
using PeldaRia.Maths.Spline;
using PeldaRia.Utils;
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Security;
using PeldaRia.Utils.Units;
using PeldaRia.Trajectories;
using PeldaRia.Video.SydenorVideoPlayer;
using Sydenor.Backend.Career;
using Sydenor.Utils;
using Xunit;

namespace Sydenor.Tests
{
    /// <summary>
    /// The PeldaRia framework's rules that the app's jobs rest on: how values are written for the
    /// rider, how splines and interpolation read, how events reach listeners, and what the
    /// cryptor gives back.
    /// </summary>
    public class PeldariaTests
    {
        [Fact]
        public void UnitsWriteDistancesSpeedsPaceAndMemoryInTheRightUnit()
        {
            Assert.Equal("500 m", Units.FormatDistance(500, UnitSystem.Metric));
            Assert.Equal("1.50 km", Units.FormatDistance(1500, UnitSystem.Metric));
            Assert.Equal("0.93 mi", Units.FormatDistance(1500, UnitSystem.English));
            Assert.Equal("36.0 km/h", Units.FormatSpeed(10, UnitSystem.Metric));
            Assert.Equal("22.4 mph", Units.FormatSpeed(10, UnitSystem.English));
            Assert.Equal("4:30", Units.FormatPaceValue(4.5, UnitSystem.Metric));
            Assert.Equal("7:14", Units.FormatPaceValue(4.5, UnitSystem.English));
            Assert.Equal("2 KB", Units.FormatMemory(2048));
            Assert.Equal("72.5 kg", Units.FormatWeight(72.5, UnitSystem.Metric));
            Assert.Equal("72 kg", Units.FormatWeight(72, UnitSystem.Metric));
        }

        [Fact]
        public void TimeFormatterWritesEachStyle()
        {
            Assert.Equal("1:02:05", TimeFormatter.Format(3725.4));
            Assert.Equal("0:02:05", TimeFormatter.Format(125, TimeFormat.Style1));
            Assert.Equal("1 h 02 min", TimeFormatter.Format(3725, TimeFormat.Style2));
            Assert.Equal("62:05", TimeFormatter.Format(3725, TimeFormat.Style3));
            Assert.Equal("5", TimeFormatter.Format(4.2, TimeFormat.Style4));
            Assert.Equal("25:30", TimeFormatter.Format(91800, TimeFormat.Style6));
            Assert.Equal("-0:05", TimeFormatter.Format(-5, TimeFormat.Style12));
            Assert.Equal("+1:10", TimeFormatter.Format(70, TimeFormat.Style12));
            Assert.Equal("5.4", TimeFormatter.Format(5.45, TimeFormat.Style13));
            Assert.Equal("2d 01:02:05", TimeFormatter.Format(2 * 86400 + 3725, TimeFormat.Style14));
            Assert.Equal("2:05", TimeFormatter.Format(125, TimeFormat.Style16));
            Assert.Equal("--:--", TimeFormatter.Format(double.NaN, TimeFormat.Style3));
        }

        [Fact]
        public void UnitConverterConvertsWithinAQuantityOnly()
        {
            Assert.Equal(36, UnitConverter.ConvertSpeed(10, Unit.MetersPerSecond, Unit.KilometersPerHour), 9);
            Assert.Equal(7.242, UnitConverter.ConvertPace(4.5, Unit.MinutesPerKilometer, Unit.MinutesPerMile), 3);
            Assert.Equal(1024, UnitConverter.ConvertInformation(1, Unit.Kilobyte, Unit.Byte));
            Assert.Throws<ArgumentException>(() => UnitConverter.ConvertLength(1, Unit.Meter, Unit.Kilogram));
        }

        [Fact]
        public void SplineInterpolatesBetweenPointsAndHoldsItsEnds()
        {
            var spline = new LinearSpline();
            spline.AddPoint(10, 100);
            spline.AddPoint(0, 0);
            spline.AddPoint(20, 0);

            Assert.Equal(50, spline.Y(5), 9);
            Assert.Equal(50, spline.Y(15), 9);
            Assert.Equal(0, spline.Y(-3));
            Assert.Equal(0, spline.Y(25));
            Assert.Equal(2, spline.Index(10));

            // The career intensity factor reads its spline: ratio 0.95 lies halfway from 1.07 to 1.15.
            Assert.Equal(1.11, CareerHelper.GetIntensityFactor(190, 200), 9);
            Assert.Equal(CareerHelper.MaxIntensityFactor, CareerHelper.GetIntensityFactor(1000, 200));
        }

        [Fact]
        public void LerpRunsThroughTwoPointsAndClampHolds()
        {
            Assert.Equal(0.85, VTMath.Lerp(-50, 0.8, -10, 0.9, -30), 9);
            Assert.Equal(1.0, VTMath.Lerp(0, 0, 10, 1, 10));
            Assert.Equal(1.5, VTMath.Lerp(0, 0, 10, 1, 15), 9);
            Assert.Equal(0.9, VTMath.Clamp(1.3, 0.8, 0.9));
            Assert.Equal(120f, VTMath.Floor(127f, 10));
            Assert.True(5.0.InBounds(5, 6));
        }

        [Fact]
        public void TemplateWritesNumbersInvariantly()
        {
            var text = StringTemplate.Render("{a} and {b}", new Dictionary<string, object> { { "a", 1.5 }, { "b", "x" } });
            Assert.Equal("1.5 and x", text);
        }

        private class Listener
        {
            public int Calls;

            public void Handle(object sender, EventArgs e)
            {
                Calls++;
            }
        }

        [Fact]
        public void WeakEventReachesLiveListenersPastAFailingOne()
        {
            WeakEvent<EventHandler> ev = null;
            var listener = new Listener();
            ev += (s, e) => throw new InvalidOperationException("listener failed");
            ev += listener.Handle;

            ExceptionUtils.SafeInvoke(ev, this, EventArgs.Empty);
            Assert.Equal(1, listener.Calls);

            ev -= listener.Handle;
            ExceptionUtils.SafeInvoke(ev, this, EventArgs.Empty);
            Assert.Equal(1, listener.Calls);
        }

        [Fact]
        public void CryptorGivesNothingBack()
        {
            var stored = SimpleCryptor.EncryptAscii("remember-me-token");
            Assert.DoesNotContain("remember-me-token", stored);
            Assert.NotEqual(stored, SimpleCryptor.EncryptAscii("remember-me-token"));
            Assert.Null(SimpleCryptor.DecryptAscii(stored));
        }

        [Fact]
        public void GzipAndBase64RoundTrip()
        {
            var text = "{\"distance\": [1, 2, 3]} ěščř";
            Assert.Equal(text, EncoderUtils.UncompressGzipToString(EncoderUtils.ToGzipBytes(text)));
            Assert.Equal(text, EncoderUtils.FromBase64GzipString(EncoderUtils.ToBase64GzipString(text)));
        }

        [Fact]
        public void LoggerIsNamedAfterTheCallingClass()
        {
            Assert.Equal(typeof(PeldariaTests).FullName, SydenorLogger.GetLogger().Name);
            Assert.Equal("Analytics", SydenorLogger.GetLogger("Analytics").Name);
        }

        [Fact]
        public void HasherHashesTextAsItsEncodedBytes()
        {
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", InsecureHasher.HashUtf8("abc"));
            var longText = new string('ř', 5000);
            Assert.Equal(InsecureHasher.Hash(Encoding.Unicode.GetBytes(longText)).ToHexString().ToLowerInvariant(), InsecureHasher.Hash(longText));
        }

        [Fact]
        public void MovingAverageKeepsTheLastValuesOnly()
        {
            var average = new RollingMovingAverage(3);
            Assert.Equal(0, average.Value);
            average.Push(1);
            average.Push(2);
            Assert.Equal(1.5, average.Value, 9);
            average.Push(3);
            average.Push(10);
            Assert.Equal(5, average.Value, 9);
        }

        [Fact]
        public void LapDistanceWrapsAroundTheLap()
        {
            Assert.Equal(500, MultiLapRouteUtils.GetLapDistance(2500, 1000), 9);
            Assert.Equal(999, MultiLapRouteUtils.GetLapDistance(999, 1000), 9);
            Assert.Equal(-5, MultiLapRouteUtils.GetLapDistance(-5, 1000));
        }

        [Fact]
        public void BufferShrinkingOverTheWindowIsReported()
        {
            var monitor = new BufferTrendMonitor(50);
            monitor.IncrementCurrentBufferElementsCount(10);
            monitor.UpdateTrend();
            Assert.Equal(BufferTrendMonitor.BufferTrend.Stable, monitor.GetCurrentTrend());

            Thread.Sleep(80);
            monitor.DecrementCurrentBufferElementsCount(4);
            monitor.UpdateTrend();
            Assert.Equal(BufferTrendMonitor.BufferTrend.BufferShrinking, monitor.GetCurrentTrend());

            monitor.Reset();
            Assert.Equal(BufferTrendMonitor.BufferTrend.Stable, monitor.GetCurrentTrend());
        }

        [Fact]
        public void LoggingGoesToTheUnityConsoleFromInfoInARelease()
        {
            LoggerConfigurator.Configure();
            LoggerConfigurator.Configure();

            Assert.IsType<BackgroundUnityConsoleTarget>(LogManager.Configuration.FindTargetByName("UnityConsole"));
            var log = SydenorLogger.GetLogger();
            Assert.True(log.IsInfoEnabled);
            Assert.False(log.IsDebugEnabled);
        }

        private class RecordingConfigurer : ContainerConfigurerBase
        {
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
                AddConfigurer(new RecordingConfigurer(Calls, "A"));
                AddConfigurer(new RecordingConfigurer(Calls, "B"));
                base.Configure(container);
            }
        }

        [Fact]
        public void BootstrapperConfiguresEveryPartBeforeStartingAny()
        {
            var previous = IoC.GetInstance;
            try
            {
                var bootstrapper = new RecordingBootstrapper();
                bootstrapper.Initialize();

                Assert.Equal(new[] { "Configure", "A.Configure", "B.Configure", "A.Start", "B.Start" }, bootstrapper.Calls);
                Assert.NotNull(IoC.Get<RecordingConfigurer>());
            }
            finally
            {
                IoC.GetInstance = previous;
            }
        }
    }
}
