/*
 * Exercises the program's device flows inside the test engine. An ANT adapter scan finds a
 * controllable trainer, which then connects and follows a target power. A trainer picked in a scan
 * list becomes the power source. A cancelled autoscan writes an analytics event naming where it
 * started. An autoscan check screen on tvOS with no adapter leaves only Close usable. Tests that
 * replace the static IoC resolver restore the saved one in finally, and tests that start a
 * TestServer dispose it through TestEngine.Run; every wait goes through TestEngine.RunUntil, whose
 * result is asserted true.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Caliburn.Micro;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using Sydenor.Backend;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Ant;
using Sydenor.Backend.Device.Autoscan;
using Sydenor.Backend.Device.Autoscan.Model;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Device.Extensions;
using Sydenor.Backend.Device.Messages;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Login;
using Sydenor.UI.Device;
using Sydenor.UI.Login.Segmentation;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Handles discovery messages so the scan test can learn, through the event aggregator it
    /// subscribes this instance to, which device the adapter found.
    /// </summary>
    public class AntTrainerTests : IHandle<DeviceDiscoveredMessage>
    {
        /// <summary>
        /// Holds the latest discovered device; each message overwrites it, and it stays null until
        /// the first one arrives.
        /// </summary>
        private DeviceInfo found;

        /// <summary>
        /// Runs for every DeviceDiscoveredMessage published on the aggregator this instance is
        /// subscribed to.
        /// </summary>
        void IHandle<DeviceDiscoveredMessage>.Handle(DeviceDiscoveredMessage message) => found = message.DeviceInfo;

        /// <summary>
        /// The program's ANT adapter scans the stick, finds the trainer in range as a controllable
        /// power source, connects it, and its power follows the target power the program sends.
        /// </summary>
        [Fact]
        public void TheAntTrainerIsFoundConnectedAndFollowsTargetPower()
        {
            // A temp directory named with a GUID in "N" form (32 hex digits, no hyphens) gives
            // each run its own data location.
            TestEngine.Configure(Path.Combine(Path.GetTempPath(), "program-ant-test-" + Guid.NewGuid().ToString("N")));
            // IoC.GetInstance is static and shared across tests, so the current resolver is kept
            // and put back in finally.
            var previous = IoC.GetInstance;
            var messenger = new EventAggregator();
            // The stub answers only IEventAggregator, with null for anything else, so code that
            // resolves the aggregator publishes to the one this test listens on.
            IoC.GetInstance = (service, key) => service == typeof(IEventAggregator) ? messenger : null;
            // Subscribing before StartScan means the first discovery message cannot be missed.
            messenger.Subscribe(this);
            var adapter = new AntDeviceAdapter(DeviceEnvironment.GetInstance());
            try
            {
                Assert.True(adapter.StartScan());
                // The ?. yields a nullable bool while found is null; comparing it with true turns
                // that case into false, so the wait continues until a device declares the
                // CyclingControllable flag.
                Assert.True(TestEngine.RunUntil(() => found?.SupportedSourceTypes.HasFlag(DeviceSourceType.CyclingControllable) == true));
                adapter.StopScan();

                // The device is created from the latest discovered info, which the previous wait
                // guaranteed is controllable.
                var trainer = adapter.CreateDevice(found);
                // Waiting for a first power reading as well as the connection keeps the later
                // .Value read from running on a null CurrentValue.
                Assert.True(TestEngine.RunUntil(() => trainer.IsConnected && trainer.CurrentValue(SydenorAttribute.Power) != null));
                Assert.True(trainer.SupportedCommands.HasFlag(CommandType.SetTargetPower));
                Assert.True(trainer.SendCommand(CommandFactory.SetTargetPower(230)));
                // The sent target is 230, so this wait passes only once the trainer's reported
                // power has moved to exactly that value.
                Assert.True(TestEngine.RunUntil(() => trainer.CurrentValue(SydenorAttribute.Power).Value == 230));
            }
            finally
            {
                // The adapter is disposed before the resolver is restored, while the stub
                // aggregator is still the one resolved.
                adapter.Dispose();
                IoC.GetInstance = previous;
            }
        }

        /// <summary>
        /// The trainer picked once in the power source's scan list connects and becomes the power
        /// source.
        /// </summary>
        [Fact]
        public void TheTrainerPickedInTheScanListBecomesThePowerSource()
        {
            var server = new TestServer();
            try
            {
                server.StartProgram("program-scan-list-test");
                // Signing up runs to completion through TestEngine.Run, so a logged-in user exists
                // before the scan list starts.
                TestEngine.Run(IoC.Get<ILoginManager>().SignUpAsync("scan.rider@example.com", "secret1", false));
                var list = UIRect.Create<ScanListView>(null, "list");
                list.Controller.SetSourceType(DeviceSourceType.CyclingPower);
                // A null Data makes the ?. comparison false, so this waits for the list to be both
                // built and non-empty.
                Assert.True(TestEngine.RunUntil(() => list.Controller.Data?.Count > 0));

                // Selects the list entry at 0, 0, the only point in this test where a device is
                // chosen.
                list.Controller.ItemSelected(0, 0);
                // Single() also asserts that the pick created exactly one device in the set's
                // adapter.
                var trainer = IoC.Get<DeviceSetManager>().DeviceAdapter.GetDevices().Single();
                Assert.True(TestEngine.RunUntil(() => trainer.IsConnected));
                // The set manager must return that same instance for CyclingPower, which is what
                // makes it the power source.
                Assert.Equal(trainer, IoC.Get<DeviceSetManager>().GetDevice(DeviceSourceType.CyclingPower));
            }
            finally
            {
                // Dispose runs inside Task.Run, and the lambda returns true only so the work
                // becomes a Task<bool> for TestEngine.Run to wait on.
                TestEngine.Run(Task.Run(() => { server.Dispose(); return true; }));
            }
        }

        /// <summary>
        /// The autoscan that the tour's ride starts with no paired trainer runs, and its analytics
        /// event, sent when it is cancelled, says it was started from the tour.
        /// </summary>
        [Fact]
        public void TheAutoscanOfTheToursRideTellsWhereItStartedFrom()
        {
            var server = new TestServer();
            try
            {
                server.StartProgram("program-autoscan-test");
                TestEngine.Run(IoC.Get<ILoginManager>().SignUpAsync("new.rider@example.com", "secret1", false));
                // The controller gets a no-op callback and the tour origin, and is cancelled at
                // once; the cancellation is what sends the analytics event.
                new AutoscanController(() => { }, AutoscanStartFromType.TourStartTraining).Cancel();

                var analytics = Path.Combine(server.DataDir, "analytics.json");
                // Returns null while the file is absent or holds no device_autoscan_event entry;
                // otherwise it parses the file as a JSON array and takes the first matching entry.
                JsonNode Scan() => File.Exists(analytics) ? JsonNode.Parse(File.ReadAllText(analytics)).AsArray().FirstOrDefault(e => e["name"]?.ToString() == "device_autoscan_event") : null;
                Assert.True(TestEngine.RunUntil(() => Scan() != null));
                // The TourStartTraining origin must appear in the event's params as the text
                // TOUR-START-TRAINING.
                Assert.Equal("TOUR-START-TRAINING", Scan()["event"]["params"]["started_from"]?.ToString());
            }
            finally
            {
                TestEngine.Run(Task.Run(() => { server.Dispose(); return true; }));
            }
        }

        /// <summary>
        /// On an Apple TV, where no ANT stick starts and no BLE adapter is found, the autoscan check
        /// screen that the onboarding pushes starts with its connect buttons off and Close selected.
        /// </summary>
        [Fact]
        public void TheAutoscanCheckScreenStartedWithNoAdapterOnOffersOnlyClose()
        {
            var server = new TestServer();
            try
            {
                server.StartProgram("program-autoscan-check-test");
                // The engine is reconfigured for tvOS on the same persistent data path; finally
                // sets it back without the platform.
                TestEngine.Configure(Application.persistentDataPath, RuntimePlatform.tvOS);
                TestEngine.Run(IoC.Get<ILoginManager>().SignUpAsync("tv.rider@example.com", "secret1", false));
                // An EventSystem has to exist so that EventSystem.current can report the selected
                // object.
                var events = new GameObject("EventSystem").AddComponent<EventSystem>();
                var screens = new GameObject("Screens", typeof(RectTransform)).AddComponent<ScreensController>();
                // Unlike the ride screen in the companion tests, which fills the fourth type
                // argument with its Apple TV variant, this screen uses the desktop screen in that
                // slot as well.
                screens.Push(UIScreen.CreateScreen<AutoscanCheckScreenBase, AutoscanCheckScreenDesktop, AutoscanCheckScreenMobile, AutoscanCheckScreenDesktop>());
                // One frame lets the pushed screen set up its buttons before they are inspected.
                EngineHost.Frame();

                // Searches the top screen's children by name; Single throws if the name matches no
                // button or more than one.
                UIButton Button(string name) => screens.Top.GetComponentsInChildren<UIButton>().Single(b => b.name == name);
                Assert.False(Button("StartScanButton").Interactable);
                Assert.False(Button("ConnectManuallyButton").Interactable);
                // The selection is compared with the game object of Close's underlying button
                // component, not with the UIButton itself.
                Assert.Equal(Button("CloseButton").ButtonComponent.gameObject, EventSystem.current.currentSelectedGameObject);
                UnityEngine.Object.Destroy(screens.gameObject);
                UnityEngine.Object.Destroy(events.gameObject);
                // Destroy takes effect at the end of a frame, so one more frame removes both
                // objects before the test ends.
                EngineHost.Frame();
            }
            finally
            {
                TestEngine.Configure(Application.persistentDataPath);
                TestEngine.Run(Task.Run(() => { server.Dispose(); return true; }));
            }
        }
    }
}
