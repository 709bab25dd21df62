/*
 * Settings screen logic that sits between the settings view and the app, user and device managers,
 * all resolved from the IoC container in Awake. Start reloads the HLS video list, finds the view,
 * fills it first from local app settings and then from remote user settings, and then calls
 * NavigationInit. Each Update or Set method writes one value back through userManager.Save or
 * appSettingsManager.Save. Some of them compare with the stored value first and publish a change
 * message only when something changed. Most list settings are stored as values but shown as
 * dropdown indexes, so much of the code maps between the two.
 */
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Feature;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Route.Video;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Training;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.Translation;
using Sydenor.UI.Menu;
using Sydenor.UI.Training.Drafting;
using Sydenor.UI.Video;
using PeldaRia.UI.Controller;
using UnityEngine;

namespace Sydenor.UI.Menu.Settings
{
	public class SettingsViewController : ViewController
	{
		private AppSettingsManager appSettingsManager;

		private IUserManager userManager;

		private DeviceSetManager deviceSetManager;

		private FeatureManager featureManager;

		private RouteVideoManager videoManager;

		private TrainingManager trainingManager;

		private IVideoPlayerFactory videoPlayerFactory;

		private SettingsViewBase view;

		private I18n i18n;

		/// <summary>
		/// Filled in Initialize(AppSettingsData) during Start. UpdateVideoQuality indexes into it,
		/// so it must not run before Start.
		/// </summary>
		private int[] videoQualities;

		private string[] languages;

		/// <summary>
		/// Becomes true only at the end of Initialize(UserSettingsDataRemote). Until then
		/// ShowUpdateLanguageDialog does nothing.
		/// </summary>
		private bool isInitialized;

		/// <summary>
		/// Invoked once at the end of Start, after both settings sources have filled the view.
		/// </summary>
		public System.Action NavigationInit;

		public bool IsInitialized => isInitialized;

		public SettingsScreenController ScreenController { get; set; }

		public string[] SupportedLanguages => I18n.Instance.SupportedLangs;

		public string[] SupportedLanguagesLong => I18n.Instance.SupportedLangLongs;

		/// <summary>
		/// Always false in the Lorvavo build, whatever the user's rights.
		/// </summary>
		public bool CanChangeBikeSource
		{
			get
			{
				if (!BuildConfig.IsLorvavoApp)
				{
					return UserDataExtension.CanChangeBikeSource(userManager.GetUser());
				}
				return false;
			}
		}

		public bool CanUseSimulators => UserDataExtension.CanUseSimulators(userManager.GetUser());

		public bool CanShowRouteHash => UserDataExtension.CanShowRouteHash(userManager.GetUser());

		/// <summary>
		/// True when either the SydenorVideoPlayerV2 flag or the VideoPlayerWithHLS flag is set.
		/// </summary>
		public bool CanShowNewVideoSettings
		{
			get
			{
				if (!featureManager.HasFlag(FeatureFlag.SydenorVideoPlayerV2))
				{
					return featureManager.HasFlag(FeatureFlag.VideoPlayerWithHLS);
				}
				return true;
			}
		}

		/// <summary>
		/// Fixed at false, so the video quality list has no Auto entry and dropdown indexes map
		/// straight onto videoQualities.
		/// </summary>
		public bool ShowAutoVideoQuality => false;

		/// <summary>
		/// Each scale is multiplied by 100 and formatted with G7, so 1.25 becomes "125%".
		/// </summary>
		public string[] UIScaleItems => UserSettingsDataLocal.UiScaleValues.Select((float f) => (f * 100f).ToString("G7") + "%").ToArray();

		/// <summary>
		/// The getter returns -1 when the stored scale is not one of UiScaleValues. The setter uses
		/// the index directly, saves it to local settings, then publishes UIScaleChangedMessage.
		/// </summary>
		public int UiScaleIndex
		{
			get
			{
				return System.Array.IndexOf(UserSettingsDataLocal.UiScaleValues, userManager.GetLocalSettings().UIScale);
			}
			set
			{
				float uiScale = UserSettingsDataLocal.UiScaleValues[value];
				userManager.Save(delegate(UserSettingsDataLocal s)
				{
					s.UIScale = uiScale;
				});
				messenger.PublishOnUIThread(new UIScaleChangedMessage(uiScale));
			}
		}

		protected override void Awake()
		{
			base.Awake();
			appSettingsManager = IoC.Get<AppSettingsManager>();
			userManager = IoC.Get<IUserManager>();
			deviceSetManager = IoC.Get<DeviceSetManager>();
			i18n = I18n.Instance;
			featureManager = IoC.Get<FeatureManager>();
			videoPlayerFactory = IoC.Get<IVideoPlayerFactory>();
			videoManager = IoC.Get<RouteVideoManager>();
			trainingManager = IoC.Get<TrainingManager>();
		}

		/// <summary>
		/// The view is fetched before either Initialize call because both write to it. The remote
		/// settings are applied second so that isInitialized is set only after everything is
		/// filled.
		/// </summary>
		protected override void Start()
		{
			base.Start();
			videoManager.RouteHLSVideoManager.Reload();
			view = this.GetComponent<SettingsViewBase>();
			Initialize(appSettingsManager.Load());
			Initialize(userManager.GetRemoteSettings());
			System.Action navigationInit = this.NavigationInit;
			if (navigationInit != null)
			{
				navigationInit();
			}
		}

		private void Initialize(AppSettingsData settings)
		{
			SetSelectedLanguage(settings);
			videoQualities = RouteVideoData.StreamingQualities();
			view.SetVideoQualityItems(GetVideoQualityItems());
			// A stored quality that is not in the list falls back to the second item.
			int selectedIndex = System.Array.IndexOf(videoQualities, settings.VideoQuality);
			if (selectedIndex == -1)
			{
				selectedIndex = 1;
			}
			// With an Auto entry, slot 0 means auto and every real quality moves down one slot.
			if (ShowAutoVideoQuality && settings.AutoVideoQuality)
			{
				selectedIndex = 0;
			}
			else if (ShowAutoVideoQuality)
			{
				selectedIndex++;
			}
			view.SetVideoQualitySelectedItem(selectedIndex);
			view.SetGraphicsQualityItems(GetGraphicsQualityItems());
			view.SetGraphicsQualitySelectedItem(settings.GraphicsQuality);
			view.SetEnableSounds(settings.SoundsEnabled);
			if (CanChangeBikeSource)
			{
				view.InitializeGlobalBikeToggle(settings.UseGlobalBike);
			}
			InitializeSimulator();
		}

		/// <summary>
		/// Logs the simulator flags and the adapter states; a missing adapter logs an empty state.
		/// The simulator controls are filled only for users allowed to use simulators.
		/// </summary>
		private void InitializeSimulator()
		{
			string msgUseSim = $"UseSimulators: {deviceSetManager.UseSimulators};";
			string msgSimAdapter = $"{"SimulatorDeviceAdapter"} status: {deviceSetManager.SimulatorDeviceAdapter?.State}; ";
			string msgTechnoSimAdapter = $"{"LorvaVoSimulatorDeviceAdapter"} status: {deviceSetManager.LorvaVoSimulatorDeviceAdapter?.State}";
			log.Info(msgUseSim + msgSimAdapter + msgTechnoSimAdapter);
			if (CanUseSimulators)
			{
				// Picks the list entry nearest to the stored power, because the stored power may
				// not be one of the listed values.
				int selectedIndex = GetSimulatorIndexFromPower(deviceSetManager.SimulatorPower);
				view.InitializeSimulatorToggles(deviceSetManager.UseSimulators, deviceSetManager.SimulatorConstantPower);
				view.SetSimulatorPowerItems(GetSimulatorPowerValuesItems());
				view.SetSimulatorPowerSelectedItem(selectedIndex);
			}
		}

		private void InitializeRealityLevel(float realityLevel)
		{
			view.SetRealityLevelItems(GetRealityLevelItems());
			// Needs an exact float match. When nothing matches, -1 is passed to the view with no
			// fallback.
			int index = System.Array.IndexOf(UserSettingsDataRemote.RealityLevels, realityLevel);
			view.SetRealityLevelSelectedItem(index);
		}

		private void Initialize(UserSettingsDataRemote settings)
		{
			view.SetPowerUnitItems(GetPowerUnitItems());
			// The enum's integer value is used as the list index, so the order of
			// GetPowerUnitItems must follow the PowerUnit order. The same holds for
			// RiderCameraDistance below.
			view.SetPowerUnitSelectedItem((int)settings.PowerUnit);
			view.SetRouteAutopause(settings.RouteAutoPause);
			view.SetSaveWarmupCooldown(settings.SaveWarmupAndCooldownActivity);
			view.SetRiderCameraDistanceItems(GetRiderCameraDistanceItems());
			view.SetRiderCameraDistanceSelectedItem((int)settings.RiderCameraDistance);
			InitializeRealityLevel(settings.RealityLevel);
			view.SetDraftingItems(GetDraftingItems());
			int draftingDisplayUnitIndex = System.Array.IndexOf(UserSettingsDataRemote.DraftingDisplayUnitsVales, settings.DraftingDisplayUnit);
			// An unknown drafting unit selects the first item.
			view.SetDraftingSelectedItem((draftingDisplayUnitIndex < 0) ? 0 : draftingDisplayUnitIndex);
			view.SetRiderLabelsShown(settings.AreRiderLabelsEnabled());
			view.SetAllowPanorama(userManager.GetRemoteSettings().AllowPanorama);
			view.SetEnableLiveSegments(userManager.GetRemoteSettings().LiveSegmentsEnabled);
			view.SetEnableAutoCameraModeSwitch(userManager.GetRemoteSettings().AutoCameraModeSwitch);
			view.SetEnableDetailAltitudeChart(settings.ShowAltitudeDetail);
			view.SetEnableNearbyList(settings.ShowNearbyRiders);
			view.SetShowSplitInfo(settings.ShowSplitInfo);
			view.InitializeShowRouteHashToggle(settings.ShowRouteHash);
			view.SetGhostRiderCountItems(GetGhostRiderCountItems());
			view.SetGhostRiderCountSelectedItem(GetGhostRiderCountIndex(settings.GhostRiderCount));
			view.SetVideoPlayerItems(GetVideoPlayerItems());
			VideoPlayerType currentVideoPlayerType = videoPlayerFactory.ResolvePlayerPreference(settings.VideoPlayerPreference);
			// A compatible player type selects index 1, the legacy item, and anything else selects
			// index 0. UpdateVideoPlayer reverses this mapping.
			view.SetVideoPlayerSelectedItem(currentVideoPlayerType.IsCompatibleType() ? 1 : 0);
			view.InitializeRideNextEnableToggle(settings.RideNextEnabled);
			view.InitializeHideNetRidesToggle(settings.HideNetRiders);
			InitializeDebug(settings);
			// Set last, so language changes from the dropdown are only acted on once both settings
			// sources are applied.
			isInitialized = true;
		}

		private void InitializeDebug(UserSettingsDataRemote settings)
		{
		}

		public void UpdatePowerUnit(PowerUnit powerUnit)
		{
			userManager.Save(delegate(UserSettingsDataRemote s)
			{
				s.PowerUnit = powerUnit;
			});
		}

		public void UpdateAutoPause(bool enable)
		{
			userManager.Save(delegate(UserSettingsDataRemote s)
			{
				s.RouteAutoPause = enable;
			});
		}

		public void UpdateSaveWarmupCooldown(bool save)
		{
			userManager.Save(delegate(UserSettingsDataRemote s)
			{
				s.SaveWarmupAndCooldownActivity = save;
			});
		}

		public void UpdateRiderCameraDistance(RiderCameraDistance distance)
		{
			userManager.Save(delegate(UserSettingsDataRemote s)
			{
				s.RiderCameraDistance = distance;
			});
		}

		public void UpdateShowDetailAltitudeChart(bool enabled)
		{
			userManager.Save(delegate(UserSettingsDataRemote s)
			{
				s.ShowAltitudeDetail = enabled;
			});
		}

		public void UpdateShowNearbyList(bool enabled)
		{
			userManager.Save(delegate(UserSettingsDataRemote s)
			{
				s.ShowNearbyRiders = enabled;
			});
		}

		public void UpdateShowSplitInfo(bool enabled)
		{
			userManager.Save(delegate(UserSettingsDataRemote s)
			{
				s.ShowSplitInfo = enabled;
			});
		}

		public void UpdateVideoPlayer(int index)
		{
			// Index 0 maps to HighQuality and any other index maps to Compatibility.
			VideoPlayerPreference playerType = ((index == 0) ? VideoPlayerPreference.HighQuality : VideoPlayerPreference.Compatibility);
			// Skips the save when the preference is already stored.
			if (userManager.GetRemoteSettings().VideoPlayerPreference == playerType)
			{
				return;
			}
			userManager.Save(delegate(UserSettingsDataRemote s)
			{
				s.VideoPlayerPreference = playerType;
			});
		}

		/// <summary>
		/// Without Auto, a negative index means 720, and the value is saved and announced only when
		/// it differs from the stored one. With Auto, index 0 turns auto on and keeps the stored
		/// quality. Any other index is shifted down one: index 2 selects videoQualities[1] and
		/// clears auto.
		/// </summary>
		public void UpdateVideoQuality(int index)
		{
			if (!ShowAutoVideoQuality)
			{
				int quality = ((index < 0) ? 720 : videoQualities[index]);
				AppSettingsData currentSettings = appSettingsManager.Load();
				if (currentSettings.VideoQuality != quality)
				{
					appSettingsManager.Save(delegate(AppSettingsData s)
					{
						s.VideoQuality = quality;
					});
					messenger.PublishOnUIThread(new VideoQualityChangedMessage(quality, auto: false));
				}
				return;
			}
			AppSettingsData settings = appSettingsManager.Load();
			if (index == 0)
			{
				if (!settings.AutoVideoQuality)
				{
					appSettingsManager.Save(delegate(AppSettingsData s)
					{
						s.AutoVideoQuality = true;
					});
					messenger.PublishOnUIThread(new VideoQualityChangedMessage(settings.VideoQuality, auto: true));
				}
				return;
			}
			index--;
			int selectedQuality = ((index < 0) ? 720 : videoQualities[index]);
			// Saves even when the quality is unchanged if auto was on, so that choosing a fixed
			// quality always turns auto off.
			if (settings.VideoQuality != selectedQuality || settings.AutoVideoQuality)
			{
				appSettingsManager.Save(delegate(AppSettingsData s)
				{
					s.VideoQuality = selectedQuality;
					s.AutoVideoQuality = false;
				});
				messenger.PublishOnUIThread(new VideoQualityChangedMessage(selectedQuality, auto: false));
			}
		}

		/// <summary>
		/// Opens a confirmation dialog only after initialization and only when the index resolves
		/// to a language other than the current one. The main button applies the change. The right
		/// button restores the dropdown from the saved settings.
		/// </summary>
		public void ShowUpdateLanguageDialog(int index)
		{
			if (isInitialized && GetLangForIndex(index) != i18n.Lang)
			{
				LanguageChangeTwoButtonDialog dialog = ScreenController.ShowLanguageDialog();
				dialog.MainButtonClickAction = delegate
				{
					UpdateLanguage(index);
				};
				dialog.RightButtonClickAction = delegate
				{
					SetSelectedLanguage(appSettingsManager.Load());
				};
				dialog.SetLanguage(I18n.Instance.SupportedLangLongs[index]);
			}
		}

		/// <summary>
		/// A stored language that is not supported selects the first item.
		/// </summary>
		private void SetSelectedLanguage(AppSettingsData settings)
		{
			view.SetLanguageItems(SupportedLanguagesLong);
			string selectedLanguage = settings.Lang;
			int selectedIndex = System.Array.IndexOf(SupportedLanguages, selectedLanguage);
			if (selectedIndex == -1)
			{
				selectedIndex = 0;
			}
			view.SetLanguageSelectedItem(selectedIndex);
		}

		/// <summary>
		/// Switches I18n before saving and then publishes synchronously on the calling thread, so
		/// handlers already see the new language.
		/// </summary>
		private void UpdateLanguage(int index)
		{
			string lang = GetLangForIndex(index);
			if (!(lang == i18n.Lang))
			{
				i18n.SetLang(lang);
				appSettingsManager.Save(delegate(AppSettingsData s)
				{
					s.Lang = lang;
				});
				messenger.PublishOnCurrentThread(new SelectedLanguageChangedMessage(lang));
			}
		}

		/// <summary>
		/// Any out-of-range index, including -1, resolves to the default language.
		/// </summary>
		private string GetLangForIndex(int index)
		{
			if (index < 0 || index >= SupportedLanguages.Length)
			{
				return i18n.DefaultLang;
			}
			return SupportedLanguages[index];
		}

		public void UpdateDrafting(DraftingDisplayUnit displayUnit)
		{
			userManager.Save(delegate(UserSettingsDataRemote s)
			{
				s.DraftingDisplayUnit = displayUnit;
			});
		}

		public void UpdateShowRiderLabels(bool enable)
		{
			userManager.Save(delegate(UserSettingsDataRemote s)
			{
				// Maps the toggle onto the two-state visibility setting.
				s.RiderLabelsVisibility = (enable ? RiderLabelsVisibility.Show : RiderLabelsVisibility.Hide);
			});
		}

		/// <summary>
		/// The graphics quality is stored as the dropdown index itself. It is saved and announced
		/// only when it changed.
		/// </summary>
		public void UpdateGraphicsQuality(int quality)
		{
			AppSettingsData settings = appSettingsManager.Load();
			if (settings.GraphicsQuality != quality)
			{
				appSettingsManager.Save(delegate(AppSettingsData s)
				{
					s.GraphicsQuality = quality;
				});
				messenger.PublishOnUIThread(new GraphicsQualityChangedMessage(quality));
			}
		}

		public void UpdateRealityLevel(int index)
		{
			UserSettingsDataRemote settings = userManager.GetRemoteSettings();
			// A negative index means 1f, which is shown as 100%. The save is skipped when the
			// exact float is already stored.
			float realityLevel = ((index < 0) ? 1f : UserSettingsDataRemote.RealityLevels[index]);
			if (settings.RealityLevel != realityLevel)
			{
				userManager.Save(delegate(UserSettingsDataRemote s)
				{
					s.RealityLevel = realityLevel;
				});
			}
		}

		public void UpdateEnableSounds(bool enable)
		{
			appSettingsManager.Save(delegate(AppSettingsData s)
			{
				s.SoundsEnabled = enable;
			});
			// Applies the change at once to the SoundsController found in the scene, in addition
			// to saving it.
			Object.FindObjectOfType<Sydenor.UI.Sounds.SoundsController>().SetEnabled(enable);
		}

		public void UpdateAllowPanorama(bool enable)
		{
			userManager.Save(delegate(UserSettingsDataRemote s)
			{
				s.AllowPanorama = enable;
			});
		}

		public void UpdateLiveSegmentsEnablement(bool enable)
		{
			userManager.Save(delegate(UserSettingsDataRemote s)
			{
				s.LiveSegmentsEnabled = enable;
			});
		}

		public void UpdateAutoCameraModeSwitchEnablement(bool enable)
		{
			userManager.Save(delegate(UserSettingsDataRemote s)
			{
				s.AutoCameraModeSwitch = enable;
			});
		}

		private string[] GetPowerUnitItems()
		{
			return new string[2]
			{
				I18n.Settings.Get("settingsPowerUnitItemWattkg"),
				I18n.Settings.Get("settingsPowerUnitItemFtp")
			};
		}

		private string[] GetRiderCameraDistanceItems()
		{
			return new string[4]
			{
				I18n.Settings.Get("settingsRiderCameraDistanceItemMe"),
				I18n.Settings.Get("settingsRiderCameraDistanceItemNear"),
				I18n.Settings.Get("settingsRiderCameraDistanceItemMiddle"),
				I18n.Settings.Get("settingsRiderCameraDistanceItemFar")
			};
		}

		private string[] GetGraphicsQualityItems()
		{
			return new string[3]
			{
				I18n.Settings.Get("settingsGraphicsQualityItemLow"),
				I18n.Settings.Get("settingsGraphicsQualityItemNormal"),
				I18n.Settings.Get("settingsGraphicsQualityItemHigh")
			};
		}

		/// <summary>
		/// Items follow the order of videoQualities, so a dropdown index equals the array index,
		/// plus one when Auto is listed.
		/// </summary>
		private string[] GetVideoQualityItems()
		{
			if (ShowAutoVideoQuality)
			{
				List<string> qualities = new List<string> { "Auto" };
				qualities.AddRange(videoQualities.Select((int f) => f.ToString()));
				return qualities.ToArray();
			}
			return (from f in videoQualities
				select f.ToString()).ToArray();
		}

		private static string[] GetVideoPlayerItems()
		{
			return new string[2]
			{
				I18n.Settings.Get("settingsVideoPlayerItemNative"),
				I18n.Settings.Get("settingsVideoPlayerItemLegacy")
			};
		}

		private static string[] GetRealityLevelItems()
		{
			// Formatted like the UI scales, so 0.5 becomes "50%".
			return UserSettingsDataRemote.RealityLevels.Select((float f) => (f * 100f).ToString("G7") + "%").ToArray();
		}

		private static string[] GetDraftingItems()
		{
			return (from v in UserSettingsDataRemote.DraftingDisplayUnitsVales
				select v.HumanReadableValue()).ToArray();
		}

		public void SetUseGlobalBike(bool useGlobalBike)
		{
			// Does nothing when the bike source cannot be changed, which is always the case for
			// the Lorvavo build.
			if (CanChangeBikeSource)
			{
				// Saves the choice, then points the device set manager at the global or the
				// per-user storage.
				appSettingsManager.Save((AppSettingsData data) => data.UseGlobalBike = useGlobalBike);
				IDeviceSetsDao storage;
				if (useGlobalBike)
				{
					storage = IoC.Get<GlobalDeviceSetsDao>();
				}
				else
				{
					storage = IoC.Get<UserDeviceSetsDao>();
				}
				deviceSetManager.SetStorage(storage);
			}
		}

		/// <summary>
		/// Items follow the order of GhostRiderCountValues, which is what lets
		/// GetGhostRiderCountFromIndex turn a dropdown index back into a count.
		/// </summary>
		private static string[] GetGhostRiderCountItems()
		{
			return UserSettingsDataRemote.GhostRiderCountValues.Select((int v) => v.ToString()).ToArray();
		}

		/// <summary>
		/// The index is used unchecked, so it must be inside GhostRiderCountValues.
		/// </summary>
		private static int GetGhostRiderCountFromIndex(int index)
		{
			return UserSettingsDataRemote.GhostRiderCountValues[index];
		}

		/// <summary>
		/// A count that is not listed selects index 0.
		/// </summary>
		private static int GetGhostRiderCountIndex(int value)
		{
			int index = System.Array.IndexOf(UserSettingsDataRemote.GhostRiderCountValues, value);
			if (index != -1)
			{
				return index;
			}
			return 0;
		}

		public void UpdateGhostRiderCount(int index)
		{
			UserSettingsDataRemote settings = userManager.GetRemoteSettings();
			int count = GetGhostRiderCountFromIndex(index);
			// SaveIf gets false back when the count already matches, so the comparison is made on
			// the settings instance passed to the delegate.
			userManager.SaveIf(delegate(UserSettingsDataRemote s)
			{
				if (count == s.GhostRiderCount)
				{
					return false;
				}
				s.GhostRiderCount = count;
				return true;
			});
		}

		public void SetSimulatorEnabled(bool enable)
		{
			// Written straight to the device set manager rather than through the user settings.
			if (deviceSetManager != null)
			{
				deviceSetManager.UseSimulators = enable;
			}
		}

		public void SetSimulatorConstantPower(bool enabled)
		{
			if (deviceSetManager != null)
			{
				deviceSetManager.SimulatorConstantPower = enabled;
			}
		}

		public void SetShowRouteHash(bool enable)
		{
			userManager.Save(delegate(UserSettingsDataRemote s)
			{
				s.ShowRouteHash = enable;
			});
		}

		private static string[] GetSimulatorPowerValuesItems()
		{
			return UserSettingsDataRemote.SimulatorPowerValues.Select((int v) => v.ToString()).ToArray();
		}

		private static int GetSimulatorPowerFromIndex(int index)
		{
			return UserSettingsDataRemote.SimulatorPowerValues[index];
		}

		private static int GetSimulatorIndexFromPower(int value)
		{
			// Orders the values by distance to the given power and takes the first. OrderBy is
			// stable, so a tie goes to the earlier value: with values 100 and 150, a power of 125
			// selects 100. An empty array makes First throw.
			int closestPower = UserSettingsDataRemote.SimulatorPowerValues.OrderBy((int x) => System.Math.Abs(value - x)).First();
			return System.Array.IndexOf(UserSettingsDataRemote.SimulatorPowerValues, closestPower);
		}

		public void UpdateSimulatorPower(int powerValueIndex)
		{
			// The index goes straight into SimulatorPowerValues, matching the order that
			// GetSimulatorPowerValuesItems used to build the list.
			deviceSetManager.SimulatorPower = GetSimulatorPowerFromIndex(powerValueIndex);
		}

		public void UpdateRideNextEnable(bool on)
		{
			userManager.Save(delegate(UserSettingsDataRemote s)
			{
				s.RideNextEnabled = on;
			});
		}

		public void UpdateHideNetRides(bool on)
		{
			userManager.Save(delegate(UserSettingsDataRemote s)
			{
				s.HideNetRiders = on;
			});
		}
	}
}
