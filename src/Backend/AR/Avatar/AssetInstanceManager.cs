/*
 * Loads avatar part prefabs from asset bundles, instantiates them, and unloads them when they are
 * no longer used, backed by catalog tables of parts, defaults and presets. InitAsync must finish
 * first, because it loads the bundle manifest that later loads and unloads need and fills the
 * lookup tables. A part request goes through LoadPrefabAsync, which shares one task per asset id,
 * then LoadNewPrefabAsync, which loads dependency bundles in staged order before the prefab bundle
 * itself. activeInstances counts live instances: InstantiatePrefab raises the count and the
 * release callback on ARAvatarSetup lowers it. prefabDependenciesUsage counts which loaded prefabs
 * use each dependency bundle, so UnloadPrefab can release a shared bundle once its count reaches
 * zero.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Common;
using Sydenor.Backend.Common.Cancellation;
using Sydenor.Backend.User;
using PeldaRia.AR;
using PeldaRia.Logging;
using UnityEngine;
using UnityEngine.Profiling;
using Object = UnityEngine.Object;

namespace Sydenor.Backend.AR.Avatar
{
	public class AssetInstanceManager : IAssetInstanceManager
	{
		/// <summary>
		/// Handed to the loader helper in the constructor.
		/// </summary>
		private const int MaxParallelPartLoadThread = 3;

		private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();
		/// <summary>
		/// GetAvatarParts sorts setup parts by this value, lowest first. A category not listed gets
		/// CategoryPriority.Count, which is 13, so it sorts after "head" (11) but before "body"
		/// (99).
		/// </summary>
		private static readonly Dictionary<string, int> CategoryPriority = new Dictionary<string, int>
		{
			{ "frame", 0 },
			{ "wheels", 1 },
			{ "helmet", 2 },
			{ "shoes", 3 },
			{ "glasses", 4 },
			{ "jersey", 5 },
			{ "hair", 6 },
			{ "watch", 7 },
			{ "bibs", 8 },
			{ "socks", 9 },
			{ "gloves", 10 },
			{ "head", 11 },
			{ "body", 99 },
		};

		/// <summary>
		/// When true, UnloadPrefab returns early for any asset that IsDefault reports as a default
		/// part. The constructor sets it to true.
		/// </summary>
		public bool DontUnloadDefaults { get; set; }
		/// <summary>
		/// Entries leave the in-progress maps through ContinueWith callbacks when their jobs end,
		/// so this stays true until every pending prefab and dependency job has finished.
		/// </summary>
		public bool LoadingPartsInProgress => !prefabLoadInProgress.IsEmpty || !dependencyLoadInProgress.IsEmpty;

		/// <summary>
		/// The index of the first matching prefix is the load stage. The empty string matches every
		/// name, so it is the catch-all last stage: "tex_a" is stage 0, "mat_b" is stage 1 and any
		/// other name is stage 2.
		/// </summary>
		private readonly string[] dependencyLoadingOrder = { "tex_", "mat_", "" };

		private readonly AssetInstanceManagerHelper loader;
		private readonly IAvatarAssetManager avatarAssetManager;

		/// <summary>
		/// Keyed by category, then by part Id.
		/// </summary>
		private readonly Dictionary<string, Dictionary<string, PartDetailData>> categorizedPartData;
		/// <summary>
		/// Keyed by the caller's outer key, which GetDefaultPart and IsDefault look up with a
		/// gender, then by category.
		/// </summary>
		private readonly Dictionary<string, Dictionary<string, AvatarPart>> defaultPartData;
		private readonly Dictionary<string, AvatarPresetData> presetData;
		private readonly Dictionary<string, AvatarPresetData> defaultPresetData;

		/// <summary>
		/// The bundle is kept next to its prefab so that UnloadPrefab and ForceUnloadAll can unload
		/// it later.
		/// </summary>
		private readonly ConcurrentDictionary<string, (GameObject, AssetBundle)> loadedPrefabs;
		/// <summary>
		/// Holds one shared task per asset id being loaded, together with the cancellation source
		/// that joining callers add their tokens to.
		/// </summary>
		private readonly ConcurrentDictionary<string
			, (Task<GameObject>, MetaCancellationTokenSource)> prefabLoadInProgress = new ConcurrentDictionary<string
				, (Task<GameObject>, MetaCancellationTokenSource)>();

		private readonly ConcurrentDictionary<string, (Object[], AssetBundle)> loadedDependencies;
		private readonly ConcurrentDictionary<string
			, (Task<bool>, MetaCancellationTokenSource)> dependencyLoadInProgress = new ConcurrentDictionary<string
				, (Task<bool>, MetaCancellationTokenSource)>();

		/// <summary>
		/// Live instance count per asset id. InstantiatePrefab raises it and OnInstanceDestroyed
		/// lowers it.
		/// </summary>
		private readonly ConcurrentDictionary<string, int> activeInstances;
		/// <summary>
		/// Number of loaded prefabs that use each dependency bundle. It only rises when a prefab is
		/// actually added to loadedPrefabs.
		/// </summary>
		private readonly ConcurrentDictionary<string, int> prefabDependenciesUsage;
		/// <summary>
		/// Set by InitAsync. LoadNewPrefabAsync and UnloadPrefab both read it.
		/// </summary>
		private AssetBundleManifest manifest;

		public AssetInstanceManagerUnloadHeuristics Heuristics { get; }

		public AssetInstanceManager(IAvatarAssetManager avatarAssetManager)
		{
			this.avatarAssetManager = avatarAssetManager;

			categorizedPartData = new Dictionary<string, Dictionary<string, PartDetailData>>();
			defaultPartData = new Dictionary<string, Dictionary<string, AvatarPart>>();
			presetData = new Dictionary<string, AvatarPresetData>();
			defaultPresetData = new Dictionary<string, AvatarPresetData>();

			loadedPrefabs = new ConcurrentDictionary<string, (GameObject, AssetBundle)>();
			loadedDependencies = new ConcurrentDictionary<string, (Object[], AssetBundle)>();
			activeInstances = new ConcurrentDictionary<string, int>();
			prefabDependenciesUsage = new ConcurrentDictionary<string, int>();

			// Destroyed part instances report their asset id back through this static hook, which
			// keeps activeInstances accurate.
			ARAvatarSetup.PartReleaseAction = OnInstanceDestroyed;

			DontUnloadDefaults = true;
			loader = new AssetInstanceManagerHelper(avatarAssetManager, MaxParallelPartLoadThread);
			// Heuristics gets UnloadPrefab as the action it calls to unload prefabs. It hears
			// about usage through MarkPrefabUsage and MarkUnusedPrefab.
			Heuristics = new AssetInstanceManagerUnloadHeuristics(UnloadPrefab);
		}

		public IEnumerable<string> GetCategories()
		{
			return categorizedPartData.Keys;
		}

		/// <summary>
		/// The manifest is loaded first, so if that step throws, the tables keep their previous
		/// contents. Duplicate part Ids within a category, duplicate categories within a default
		/// group, or duplicate preset Ids throw from ToDictionary or Add.
		/// </summary>
		public async Task InitAsync(Dictionary<string, List<PartDetailData>> parts, Dictionary<string, List<AvatarPart>> defaultParts, List<AvatarPresetData> presets, Dictionary<string, AvatarPresetData> defaultPresets, CancellationToken ct = default)
		{
			await LoadManifestAsync(ct);

			categorizedPartData.Clear();
			foreach (KeyValuePair<string, List<PartDetailData>> category in parts)
			{
				categorizedPartData.Add(category.Key, category.Value.ToDictionary(x => x.Id));
			}

			defaultPartData.Clear();
			foreach (KeyValuePair<string, List<AvatarPart>> category in defaultParts)
			{
				defaultPartData.Add(category.Key, category.Value.ToDictionary(x => x.Category));
			}

			presetData.Clear();
			foreach (AvatarPresetData p in presets)
			{
				presetData.Add(p.Id, p);
			}

			defaultPresetData.Clear();
			foreach (KeyValuePair<string, AvatarPresetData> dp in defaultPresets)
			{
				defaultPresetData.Add(dp.Key, dp.Value);
			}
		}

		public PartDetailData GetPartData(string category, string partId)
		{
			return categorizedPartData.TryGetValue(category, out Dictionary<string, PartDetailData> parts)
				&& parts.TryGetValue(partId, out PartDetailData data) ? data : null;
		}

		/// <summary>
		/// Scans every category in turn and returns the first part whose PartAssetId matches, or
		/// null.
		/// </summary>
		public PartDetailData GetPartData(string assetId)
		{
			return categorizedPartData.SelectMany(x => x.Value.Values).FirstOrDefault(x => x.PartAssetId == assetId);
		}

		public AvatarPresetData GetPresetData(string presetId)
		{
			return presetData.TryGetValue(presetId, out AvatarPresetData data) ? data : null;
		}

		public IReadOnlyDictionary<string, AvatarPresetData> GetAllPresetsData()
		{
			return presetData;
		}

		/// <summary>
		/// Only the first part is checked; the preset is used only when there are no parts. For
		/// example, a setup with no parts and PresetId "7" takes its gender from preset "7". Every
		/// failure throws ArgumentException.
		/// </summary>
		public UserGender GetSetupGender(UserAvatarSetup setup)
		{
			if (setup == null)
			{
				throw new ArgumentException("Couldn't decide gender, setup is null!", nameof(setup));
			}

			AvatarPart part = setup.Parts.FirstOrDefault();
			if (part != null)
			{
				PartDetailData partData = GetPartData(part.Category, part.Id);
				if (partData == null)
				{
					throw new ArgumentException($"Couldn't decide gender, invalid part in setup - category: \"{part.Category}\", id: \"{part.Id}\"", nameof(setup));
				}

				return partData.Gender.ConvertGender();
			}

			if (!string.IsNullOrEmpty(setup.PresetId))
			{
				AvatarPresetData presetData = GetPresetData(setup.PresetId);
				if (presetData == null)
				{
					throw new ArgumentException($"Couldn't decide gender, no parts and preset id is invalid: \"{setup.PresetId}\"", nameof(setup));
				}

				return presetData.Gender.ConvertGender();
			}

			throw new ArgumentException($"Couldn't decide gender, setup is empty!", nameof(setup));
		}

		public UserAvatarSetup ApplyForcedPreset(UserAvatarSetup setup, int presetId)
		{
			// Presets are keyed by string Id, so the number is converted to a string before
			// lookup.
			AvatarPresetData presetData = GetPresetData(presetId.ToString());
			if (presetData == null)
			{
				Log.Warn($"Trying to dress rider in forced preset, but the preset is invalid! ({presetId})");
				return setup;
			}

			return setup.ApplyForcedPreset(presetData);
		}

		/// <summary>
		/// If the gender cannot be determined, or no preset id is given for that gender, the setup
		/// is returned unchanged rather than throwing.
		/// </summary>
		public UserAvatarSetup ApplyForcedPreset(UserAvatarSetup setup, int? malePresetId, int? femalePresetId)
		{
			UserGender gender;
			try
			{
				gender = GetSetupGender(setup);
			}
			catch (ArgumentException ex)
			{
				Log.Warn("Couldn't determine gender while applying forced preset: " + ex.Message);
				return setup;
			}

			int? presetId = gender == UserGender.
				Male ? malePresetId : femalePresetId;

			if (!presetId.HasValue)
			{
				return setup;
			}

			AvatarPresetData presetData = GetPresetData(presetId.Value.ToString());
			if (presetData == null)
			{
				Log.Warn($"Trying to dress rider in forced preset, but the preset is invalid! ({presetId.Value})");
				return setup;
			}

			return setup.ApplyForcedPreset(presetData);
		}

		/// <summary>
		/// Road and gravel frames are kept. Any other frame is replaced, together with the wheels,
		/// by the defaults for the frame's gender. The result is a new setup, so the input is not
		/// modified.
		/// </summary>
		public UserAvatarSetup ApplyForcedRoadBike(UserAvatarSetup setup)
		{
			if (setup.IsNullOrEmpty())
			{
				return setup;
			}

			AvatarPart frame = setup.Parts.FirstOrDefault(x => x.Category == "frame");
			if (frame == null)
			{
				return setup;
			}

			PartDetailData frameData = GetPartData("frame", frame.Id);
			if (frameData == null)
			{
				return setup;
			}

			if (frameData.Subcategory == "road" || frameData.Subcategory == "gravel")
			{
				return setup;
			}

			List<AvatarPart> parts = setup.Parts.
				Where(x => x.Category != "frame" && x.Category != "wheels").
				ToList();

			parts.Add(GetDefaultPart(frameData.Gender, "frame"));
			parts.Add(GetDefaultPart(frameData.Gender, "wheels"));

			return new UserAvatarSetup
			{
				PresetId = setup.PresetId,
				Parts = parts,
			};
		}

		public AvatarPart GetDefaultPart(string gender, string category)
		{
			return defaultPartData.TryGetValue(gender, out Dictionary<string, AvatarPart> parts)
				&& parts.TryGetValue(category, out AvatarPart part) ? part : null;
		}

		public AvatarPresetData GetDefaultPreset(string gender)
		{
			return defaultPresetData.TryGetValue(gender, out AvatarPresetData data) ? data : null;
		}

		public bool IsPrefabLoaded(string category, string partId)
		{
			PartDetailData partData = GetPartData(category, partId);
			return partData != null && loadedPrefabs.ContainsKey(partData.PartAssetId);
		}

		/// <summary>
		/// Only instantiates when the default prefab is already in loadedPrefabs, for example after
		/// LoadDefaultPrefabsAsync. Otherwise it returns (null, Color.white) without starting a
		/// load.
		/// </summary>
		public (GameObject, Color) LoadDefaultPart(string gender, string category)
		{
			AvatarPart partSetup = GetDefaultPart(gender, category);
			PartDetailData partDetail = GetPartData(category, partSetup.Id);
			if (!loadedPrefabs.TryGetValue(partDetail?.PartAssetId, out (GameObject, AssetBundle) value))
			{
				return (null, Color.white);
			}

			return (InstantiatePrefab(value.Item1, partDetail.PartAssetId), partSetup.Color.ToUnityColor());
		}

		public async Task<GameObject> LoadPartAsync(string category, string partId, CancellationToken ct = default)
		{
			PartDetailData data = GetPartData(category, partId);
			if (data == null)
			{
				Log.Error($"Failed to load avatar part, no data for following combination: [{category} : {partId}]");
				return null;
			}

			return await LoadPartAsync(data.PartAssetId, ct);
		}

		/// <summary>
		/// A cancelled load also returns null, so the error is logged only when no cancellation was
		/// requested.
		/// </summary>
		public async Task<GameObject> LoadPartAsync(string assetId, CancellationToken ct = default)
		{
			GameObject assetPrefab = await LoadPrefabAsync(assetId, ct);
			if (assetPrefab == null)
			{
				if (!ct.IsCancellationRequested)
				{
					Log.Error($"Failed to load avatar part {assetId}!");
				}

				return null;
			}

			return InstantiatePrefab(assetPrefab, assetId);
		}

		/// <summary>
		/// All parts load in parallel. A part missing from the catalog makes the result false, but
		/// the other parts still load. An empty setup yields true because All over no results is
		/// true.
		/// </summary>
		public async Task<bool> LoadPrefabsAsync(UserAvatarSetup setup, CancellationToken ct = default)
		{
			bool[] results = await Task.WhenAll(GetAvatarParts(setup).Select(async x =>
			{
				if (x.Item2 == null)
				{
					return false;
				}

				GameObject assetPrefab = await LoadPrefabAsync(x.Item2.PartAssetId, ct);
				if (ct.IsCancellationRequested || assetPrefab == null)
				{
					return false;
				}

				return true;
			}));

			return results.All(x => x);
		}

		public async Task<bool> LoadDefaultPrefabsAsync(CancellationToken ct = default)
		{
			// ToArray fixes the set of default parts before the loads start in parallel. The
			// result is true only if every default part is in the catalog and loads.
			bool[] results = await Task.WhenAll(defaultPartData.Values.
				SelectMany(x => x.Values).
				ToArray().
				Select(async x =>
					{
						PartDetailData partData = GetPartData(x.Category, x.Id);
						if (partData == null)
						{
							return false;
						}

						GameObject assetPrefab = await LoadPrefabAsync(partData.PartAssetId, ct);
						if (ct.IsCancellationRequested || assetPrefab == null)
						{
							return false;
						}

						return true;
					}));

			return results.All(x => x);
		}

		/// <summary>
		/// Loads one prefab at a time, and only for clothing categories. Preset ids that are not
		/// found, and parts missing from the catalog, are skipped silently.
		/// </summary>
		public async Task LoadPresetsAsync(List<string> presetIDs, CancellationToken ct = default)
		{
			IEnumerable<AvatarPart> parts = presetIDs
				.Select(x => GetPresetData(x))
				.Where(x => x != null)
				.SelectMany(y => y.Parts);

			foreach (AvatarPart part in parts)
			{
				if (AvatarExtension.ClothesCategories.Contains(part.Category))
				{
					PartDetailData assetData = GetPartData(part.Category, part.Id);
					if (assetData != null)
					{
						await LoadPrefabAsync(assetData.PartAssetId, ct);
					}
				}
			}
		}
		
		/// <summary>
		/// Each part's load task is handed to avatarSetup before it is awaited, so the avatar can
		/// attach the model when it arrives. Loads start in CategoryPriority order.
		/// </summary>
		public async Task SetupAvatarAsync(ARAvatarSetup avatarSetup, UserAvatarSetup setup, CancellationToken ct = default)
		{
			await Task.WhenAll(GetAvatarParts(setup).Select(async x =>
			{
				if (x.Item2 == null)
				{
					return;
				}
				
				Task<GameObject> partDownload = LoadPartAsync(x.Item2.PartAssetId, ct);
				avatarSetup.SchedulePartModelSetup(partDownload, x.Item1.Category, x.Item1.Color.ToUnityColor());
				await partDownload;
			}));
		}

		/// <summary>
		/// A null gender returns every part in the category. An unknown category throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public List<PartDetailData> GetCategoryParts(string gender, string category)
		{
			if (categorizedPartData.TryGetValue(category, out Dictionary<string, PartDetailData> parts))
			{
				if (gender == null)
				{
					return parts.Values.ToList();
				}

				return parts.Values.Where(x => x.Gender == gender).ToList();
			}

			throw new ArgumentOutOfRangeException($"Specified category \"{category}\" doesn't exist!");
		}

		public void UnloadUnusedResources()
		{
			// ToList takes a snapshot, because UnloadPrefab removes entries from loadedPrefabs
			// during the loop. Default parts can remain loaded when DontUnloadDefaults is set.
			foreach (var assetId in loadedPrefabs.Keys.Where(x => !activeInstances.ContainsKey(x) || activeInstances[x] == 0).ToList())
			{
				UnloadPrefab(assetId);
			}
		}

		/// <summary>
		/// The tracking maps are cleared before the bundles are unloaded, and in-flight jobs are
		/// then cancelled and dropped. activeInstances is left as it is. Unload(true) also unloads
		/// the assets loaded from each bundle.
		/// </summary>
		public void ForceUnloadAll()
		{
			Heuristics.Clear();

			var bundles = loadedPrefabs.Select(x => x.Value.Item2).ToList();
			bundles.AddRange(loadedDependencies.Select(x => x.Value.Item2));
			
			loadedPrefabs.Clear();
			loadedDependencies.Clear();
			prefabDependenciesUsage.Clear();
			
			bundles.ForEach(x => x.Unload(true));

			foreach (KeyValuePair<string, (Task<bool>, MetaCancellationTokenSource)> job in dependencyLoadInProgress)
			{
				job.Value.Item2.Cancel();
			}
			dependencyLoadInProgress.Clear();
			
			foreach (KeyValuePair<string, (Task<GameObject>, MetaCancellationTokenSource)> job in prefabLoadInProgress)
			{
				job.Value.Item2.Cancel();
			}
			prefabLoadInProgress.Clear();
		}

		/// <summary>
		/// Finds the part and its category by asset id, then compares its Id with the default part
		/// for that gender and category. Missing keys are logged and treated as not default.
		/// </summary>
		private bool IsDefault(string assetId)
		{
			string category = null;
			PartDetailData asset = null;
			foreach (KeyValuePair<string, Dictionary<string, PartDetailData>> c in categorizedPartData)
			{
				asset = c.Value.Values.FirstOrDefault(x => x.PartAssetId == assetId);
				if (asset != null)
				{
					category = c.Key;
					break;
				}
			}

			if (asset != null)
			{
				try
				{
					return defaultPartData[asset.Gender][category].Id == asset.Id;
				}
				catch (KeyNotFoundException)
				{
					Log.Warn($"Default parts doesn't contain either gender \"{asset.Gender}\" or category \"{asset.Category}\" (part {assetId})");
				}
			}

			return false;
		}

		/// <summary>
		/// The manifest bundle is unloaded with false on success, so the loaded AssetBundleManifest
		/// object stays usable. On failure the bundle is fully unloaded before the exception is
		/// thrown.
		/// </summary>
		private async Task LoadManifestAsync(CancellationToken ct)
		{
			AssetBundle manifestBundle = AssetBundle.LoadFromFile(await avatarAssetManager.GetManifestAsync(ct));
			if (manifestBundle == null)
			{
				throw new Exception("Loading manifest asset bundle failed.");
			}

			manifest = manifestBundle.LoadAsset<AssetBundleManifest>("AssetBundleManifest");
			if (manifest == null)
			{
				manifestBundle.Unload(true);
				throw new Exception("Loading manifest asset bundle failed.");
			}
			manifestBundle.Unload(false);
		}

		/// <summary>
		/// This is a lazy iterator, so parts are sorted and looked up as the caller enumerates. A
		/// part missing from the catalog is still yielded with a null detail, and each caller
		/// decides what to do with it.
		/// </summary>
		private IEnumerable<(AvatarPart, PartDetailData)> GetAvatarParts(UserAvatarSetup setup)
		{
			IOrderedEnumerable<AvatarPart> parts = setup.Parts.OrderBy(part =>
			{
				return CategoryPriority.ContainsKey(part.Category) ? CategoryPriority[part.Category] : CategoryPriority.Count;
			});

			foreach (AvatarPart part in parts)
			{
				PartDetailData partData = GetPartData(part.Category, part.Id);
				if (partData == null)
				{
					Log.Warn($"Avatar contains unknown part: {part.Category}/{part.Id}!");
				}

				yield return (part, partData);
			}
		}

		/// <summary>
		/// The first caller for an asset id creates a cancellation source linked to its token and
		/// starts the job. Later callers join the same task and add their own token to that source.
		/// The ContinueWith removes the entry once the job ends, success or not.
		/// </summary>
		private async Task<GameObject> LoadPrefabAsync(string assetId, CancellationToken ct)
		{
			if (loadedPrefabs.TryGetValue(assetId, out (GameObject, AssetBundle) prefab))
			{
				return prefab.Item1;
			}

			Task<GameObject> job = null;
			prefabLoadInProgress.AddOrUpdate(assetId
				, x =>
				{
					MetaCancellationTokenSource selfCts = new MetaCancellationTokenSource(ct);
					job = LoadNewPrefabAsync(assetId, selfCts.Token);
					job.ContinueWith(j => prefabLoadInProgress.TryRemove(x, out _));
					return (job, selfCts);
				}
				, (d, jobInProgress) =>
				{
					job = jobInProgress.Item1;
					jobInProgress.Item2.AddToken(ct);
					return jobInProgress;
				});

			return await job;
		}

		/// <summary>
		/// Dependencies load before the prefab bundle. Cancellation and failures return null
		/// instead of throwing.
		/// </summary>
		private async Task<GameObject> LoadNewPrefabAsync(string assetId, CancellationToken ct)
		{
			string[] dependencies = manifest.GetAllDependencies(assetId);
			AssetBundle bundle = null;
			GameObject prefab = null;
			try
			{
				if (!await LoadDependencyAssetBundlesAsync(dependencies, ct))
				{
					throw new Exception($"Failed to all dependencies for prefab {assetId}!");
				}

				if (ct.IsCancellationRequested)
				{
					return null;
				}
				
				(prefab, bundle) = await loader.RequestPrefabBundleLoad(assetId, ct);

				if (prefab == null)
				{
					throw new ArgumentNullException(nameof(prefab), $"Failed to load prefab {assetId} from asset bundle");
				}
			}
			catch (OperationCanceledException)
			{
				return null;
			}
			catch (Exception ex)
			{
				Log.Warn(ex, $"Trying to load prefab {assetId} failed with {ex.Message}!");
				return null;
			}

			// Dependency usage counts rise only when the prefab is newly added, so a prefab that
			// is already present is not counted twice.
			if (loadedPrefabs.TryAdd(assetId, (prefab, bundle)))
			{
				foreach (string dependency in dependencies)
				{
					prefabDependenciesUsage.AddOrUpdate(dependency, 1, (_, x) => x + 1);
				}
			}
			else
			{
				Log.Warn($"failed to add loaded prefab {assetId} already loaded!");
			}
			return prefab;
		}

		/// <summary>
		/// Refuses to unload while instances are live. Otherwise it unloads the prefab bundle, then
		/// lowers the usage count of each dependency and unloads any dependency whose count reaches
		/// zero.
		/// </summary>
		private void UnloadPrefab(string assetId)
		{
			if (DontUnloadDefaults && IsDefault(assetId))
			{
				return;
			}

			if (activeInstances.TryGetValue(assetId, out int instanceCount) && instanceCount > 0)
			{
				Log.Warn($"Trying to unload prefab {assetId}, that is currently still being used (in {activeInstances[assetId]} instances)!");
				return;
			}

			activeInstances.TryRemove(assetId, out int _);

			if (loadedPrefabs.TryRemove(assetId, out (GameObject, AssetBundle) prefab))
			{
				try
				{
					prefab.Item2.Unload(true);
				}
				catch (MissingReferenceException)
				{
				}
			}

			string[] dependencies = manifest.GetAllDependencies(assetId);
			for (int index = 0; index < dependencies.Length; index++)
			{
				string dependency = dependencies[index];
				if (!prefabDependenciesUsage.ContainsKey(dependency))
				{
					Log.Warn($"Part dependency {dependency} usage is not tracked!");
					return;
				}

				// The key is known to exist at this point, so this always decrements. For example,
				// a count of 2 becomes 1 and the bundle stays loaded; a count of 1 becomes 0 and
				// the bundle is unloaded.
				int usageCount = prefabDependenciesUsage.AddOrUpdate(dependency, 0, (_, x) => x - 1);

				if (usageCount <= 0)
				{
					if (usageCount < 0)
					{
						Log.Warn($"Part dependency {dependency} usage counting failed!");
					}
					UnloadDependency(dependency);
				}
			}
		}

		private int GetDependencyLoadingOrder(string assetId)
		{
			for (int index = 0; index < dependencyLoadingOrder.Length; index++)
			{
				if (assetId.StartsWith(dependencyLoadingOrder[index]))
				{
					return index;
				}
			}

			throw new IndexOutOfRangeException($"Asset Bundle Name \"{assetId}\" failed to match with LoadingOrder prefixes to determine load order!");
		}

		/// <summary>
		/// Raises the live count and attaches metadata carrying the asset id, which the release
		/// path reports back. It also tells Heuristics the prefab is in use.
		/// </summary>
		private GameObject InstantiatePrefab(GameObject prefab, string assetId)
		{
			GameObject spawn = Object.Instantiate(prefab);
			activeInstances.AddOrUpdate(assetId, 1, (_, x) => x + 1);

			ARAvatarPartMetaData meta = spawn.AddComponent<ARAvatarPartMetaData>();
			PartDetailData data = GetPartData(assetId);
			meta.AssetId = assetId;
			meta.FrameType = data.Subcategory;
			meta.Gender = data.Gender;
			
			Heuristics.MarkPrefabUsage(assetId);
			return spawn;
		}

		/// <summary>
		/// Ignores empty ids, untracked ids and counts that are already zero. When the decrement
		/// reaches 0, the prefab is handed to Heuristics as unused.
		/// </summary>
		private void OnInstanceDestroyed(string assetId)
		{
			if (String.IsNullOrEmpty(assetId))
			{
				Log.Warn("Attempting to release null reference part");
				return;
			}
			
			if (!activeInstances.ContainsKey(assetId))
			{
				Log.Warn($"Prefab usage of {assetId} is not tracked!");
				return;
			}

			if (activeInstances[assetId] <= 0)
			{
				Log.Warn($"Prefab usage of {assetId} tracking failed!");
				return;
			}

			if (activeInstances.AddOrUpdate(assetId, 0, (_, x) => x - 1) == 0)
			{
				Heuristics.MarkUnusedPrefab(assetId);
			}
		}
		  
		/// <summary>
		/// Bundles are grouped into stages by prefix, and each stage gets a semaphore that starts
		/// at 0, so its new jobs block. Stages are then released one at a time and awaited in
		/// order, so textures load before materials and materials before everything else. A failure
		/// in one stage makes the result false, but later stages still run.
		/// </summary>
		private async Task<bool> LoadDependencyAssetBundlesAsync(IEnumerable<string> bundles, CancellationToken ct = default)
		{
			List<string>[] heuristics = dependencyLoadingOrder.Select(_ => new List<string>()).ToArray();
			foreach (string assetId in bundles)
			{
				heuristics[GetDependencyLoadingOrder(assetId)].Add(assetId);
			}

			List<(List<Task<bool>>, SemaphoreSlim)> loadingQueues = new List<(List<Task<bool>>, SemaphoreSlim)>(); 
			foreach (List<string> dependencyLoadingBundles in heuristics)
			{
				if (dependencyLoadingBundles.Count == 0)
				{
					continue;
				}

				SemaphoreSlim semaphore = new SemaphoreSlim(0, dependencyLoadingBundles.Count);
				List<Task<bool>> loadings = new List<Task<bool>>();
				// Bundles that are already loaded are skipped. Jobs already running for another
				// prefab are joined instead of being started again.
				foreach (string assetId in dependencyLoadingBundles.Where(x => !loadedDependencies.TryGetValue(x, out _)))
				{
					dependencyLoadInProgress.AddOrUpdate(assetId
						, x =>
						{
							MetaCancellationTokenSource selfCts = new MetaCancellationTokenSource(ct);
							Task<bool> job = LoadNewDependencyJob(x, semaphore, selfCts.Token);
							job.ContinueWith(j => dependencyLoadInProgress.TryRemove(x, out _));
							loadings.Add(job);
							return (job, selfCts);
						}
						, (assetId, jobInProgress) =>
						{
							loadings.Add(jobInProgress.Item1);
							jobInProgress.Item2.AddToken(ct);
							return jobInProgress;
						});
				}

				loadingQueues.Add((loadings, semaphore));
			}

			bool result = true;
			foreach (var queue in loadingQueues)
			{
				if (queue.Item1.Count == 0)
				{
					continue;
				}

				// The semaphore's maximum equals the group size. For example, a stage with 3 new
				// jobs gets Release(3), which lets all three through at once.
				queue.Item2.Release(queue.Item1.Count);
				if ((await Task.WhenAll(queue.Item1)).Any(x => !x))
				{
					result = false;
				}

			}

			return result;
		}

		/// <summary>
		/// The job waits until its stage is released. It checks loadedDependencies again because
		/// the bundle may have been loaded in the meantime.
		/// </summary>
		private async Task<bool> LoadNewDependencyJob(string assetId, SemaphoreSlim semaphore, CancellationToken ct)
		{
			await semaphore.WaitAsync(ct);
			if (ct.IsCancellationRequested)
			{
				return false;
			}

			try
			{
				if (loadedDependencies.ContainsKey(assetId))
				{
					return true;
				}

				loadedDependencies.TryAdd(assetId, await loader.RequestDependencyBundleLoad(assetId, ct));
				return true;
			}
			catch (OperationCanceledException)
			{
				return false;
			}
			catch (Exception ex)
			{
				Log.Warn(ex, $"Trying to load dependency {assetId} failed with {ex.Message}!");
				return false;
			}
		}

		/// <summary>
		/// Removes the bundle only when its usage is tracked and has dropped to zero.
		/// </summary>
		private void UnloadDependency(string assetId)
		{
			if (!prefabDependenciesUsage.ContainsKey(assetId))
			{
				Log.Warn($"Part dependency {assetId} usage is not tracked!");
				return;
			}

			if (prefabDependenciesUsage[assetId] > 0)
			{
				Log.Warn($"Trying to unload prefab dependency {assetId}, that is currently still being used (in {prefabDependenciesUsage[assetId]} prefabs)!");
				return;
			}

			prefabDependenciesUsage.TryRemove(assetId, out _);
			if (loadedDependencies.TryRemove(assetId, out (Object[], AssetBundle) dependency))
			{
				try
				{
					dependency.Item2.Unload(true);
				}
				catch (MissingReferenceException)
				{
				}
			}
		}
		
		/// <summary>
		/// Sums the runtime memory of the objects loaded from the bundle. A bundle that is not
		/// loaded counts as 0.
		/// </summary>
		private long GetDependencySize(string assetId)
		{
			if (!loadedDependencies.TryGetValue(assetId, out (Object[], AssetBundle) dependencies))
			{
				return 0;
			}

			return dependencies.Item1.Sum(x => Profiler.GetRuntimeMemorySizeLong(x));
		}
		
		public Dictionary<string, int> GetPartDataCountByCategoryDebug()
		{
			return categorizedPartData.ToDictionary(x => x.Key, x => x.Value.Count);
		}

		public int GetPrefabCountDebug()
		{
			return loadedPrefabs.Values.Count;
		}
		
		public int GetUsedPrefabCountDebug()
		{
			// Counts asset ids that have at least one live instance.
			return activeInstances.Count(x => x.Value > 0);
		}

		public int GetActiveInstancesCountDebug()
		{
			return activeInstances.Values.Sum();
		}

		public Dictionary<string, int> GetDependencyCountByTypeDebug()
		{
			// Groups loaded dependency bundles by their first three characters, for example "tex"
			// and "mat".
			return loadedDependencies.GroupBy(x => x.Key.Substring(0, 3)).ToDictionary(x => x.Key, x => x.Count());
		}

		public long GetDependencyMemoryUsageDebug()
		{
			return loadedDependencies.Keys.Sum(x => GetDependencySize(x));
		}
	}
}
