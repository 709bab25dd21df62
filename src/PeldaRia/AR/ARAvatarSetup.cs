/*
 * Builds an avatar out of separately loaded part models that share one skeleton. Callers queue a
 * default model or a loading task for each category. Update, on the main thread, drains those
 * queues: it installs a finished task, shows the default while a task is still pending, and
 * releases whichever model is not used. Installing a part rebinds its renderers to the
 * CharacterMainSkeleton bones, merges them into the skeleton's LOD group if there is one, tints
 * them and records them in usedParts. Replaced parts are destroyed and their asset ids are
 * reported through the static PartReleaseAction. Init must run before any part is installed,
 * because it fetches the skeleton.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JetBrains.Annotations;
using UnityEngine;
using Caliburn.Micro;
using Sydenor.Backend.Feature;
using PeldaRia.Assetbundles;
using PeldaRia.AR;
using PeldaRia.AR.Objects;
using PeldaRia.Logging;
using PeldaRia.Utils;
using Object = UnityEngine.Object;

namespace PeldaRia.AR
{
   public class ARAvatarSetup : MonoBehaviour
   {
      #region Variables for animator controllers

      /// <summary>
      /// Categories whose first install triggers the one-time animator rebind in
      /// DoInitialAnimatorReset.
      /// </summary>
      private static readonly string[] AnimatedCategories = { "head", "body", "shoes", "gloves", "jersey", "socks" };
      private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();

      public struct UsedPartData
      {
         public Renderer[] AllRenderers;
         public string AssetPath;
         public GameObject Parent;
         public Color PartColor;
      }

      #endregion

      private List<Renderer> allRenderers = new List<Renderer>();
      /// <summary>
      /// Gender and frame type come from the last installed frame part. needRecalculation is raised
      /// at install and cleared by Update when it loads the matching controller.
      /// </summary>
      private (string gender, string frameType, bool needRecalculation) animationSetup = ("", "road", false);
      /// <summary>
      /// Set by Init. When true, every renderer of a newly installed part starts disabled.
      /// </summary>
      private bool disableRenderersOnInit;
      /// <summary>
      /// Cleared the first time a category from AnimatedCategories is installed, so that install
      /// forces a rebind only once.
      /// </summary>
      private bool firstTimeAnimatorResetNeeded = true;
      private Sydenor.Backend.Feature.IFeatureManager featureManager;
      private CharacterMainSkeleton mainSkeleton;
      /// <summary>
      /// Holds at most one pending default per category; replacing an entry releases the previous
      /// model.
      /// </summary>
      private readonly ConcurrentDictionary<string, (GameObject, Color)> scheduledDefaults =
          new ConcurrentDictionary<string, (GameObject, Color)>();

      // Up to one task and one default can be scheduled per avatar and type.
      // Once scheduled setup is done the default is removed and destroyed
      private readonly ConcurrentDictionary<string, (Task<GameObject>, Color)> scheduledSetups =
          new ConcurrentDictionary<string, (Task<GameObject>, Color)>();

      /// <summary>
      /// Set after a part is merged into the LOD group. Update recalculates bounds once and clears
      /// it, so several installs in one frame cost one recalculation.
      /// </summary>
      private bool needsRecalculateLodGroups;

      /// <summary>
      /// Raised on this instance after each part, wheel or body part, has been installed and
      /// recorded.
      /// </summary>
      public Action<UsedPartData> PartAddedAction;
      /// <summary>
      /// Static and shared by every avatar: it receives the asset id of any part this class no
      /// longer uses.
      /// </summary>
      public static Action<string> PartReleaseAction;

      /// <summary>
      /// Installed parts keyed by category. Wheels are stored twice, under the category plus "_1"
      /// (front) and "_2" (rear).
      /// </summary>
      private readonly ConcurrentDictionary<string, UsedPartData> usedParts =
          new ConcurrentDictionary<string, UsedPartData>();

      // only used in the new animator to check if this avatar should be using the new animator or not
      private bool UseNewAnimator => featureManager?.HasFlag(FeatureFlag.NewAnimator) ?? false;
      /// <summary>
      /// Snapshot rebuilt by UpdateRenderersAndMaterials, so it only reflects parts installed
      /// before that call.
      /// </summary>
      public List<Renderer> AllRenderers => allRenderers;

      /// <summary>
      /// Reports the asset ids of installed parts, releases models from pending tasks once they
      /// finish, and destroys pending defaults that carry metadata.
      /// </summary>
      private void OnDestroy()
      {
         usedParts.Where(x => !string.IsNullOrEmpty(x.Value.AssetPath))
           .ForEach(x => PartReleaseAction?.Invoke(x.Value.AssetPath));
         scheduledSetups.ForEach(x => ReleasePartAfterLoad(x.Value.Item1));
         scheduledDefaults.ForEach(x => ReleasePart(x.Value.Item1));
      }

      #region Public API

      /// <summary>
      /// Collects renderers from any parts already recorded. The feature manager is only resolved
      /// from the IoC container if none is set yet.
      /// </summary>
      public void Init(bool disableRenderersOnInit = false)
      {
         this.disableRenderersOnInit = disableRenderersOnInit;
         mainSkeleton = gameObject.GetComponent<CharacterMainSkeleton>();
         UpdateRenderersAndMaterials();

         featureManager ??= IoC.Get<FeatureManager>();
      }

      /// <summary>
      /// The source holds a single wheel. The front bone gets a copy made by Instantiate, while the
      /// rear bone reuses and reparents the source itself, so the caller gives up the source
      /// object.
      /// </summary>
      public void SetupWheels(GameObject source, string category, Color color)
      {
         var frontWheel = mainSkeleton.FrontWheelBone;
         SetupWheelInternal(source, category + "_1", color, frontWheel.position, frontWheel.rotation, frontWheel,
             false);
         var rearWheel = mainSkeleton.RearWheelBone;
         SetupWheelInternal(source, category + "_2", color, rearWheel.position, rearWheel.rotation, rearWheel,
             true);
         UpdateRenderersAndMaterials();
      }

      private void SetupWheelInternal(GameObject source, string category, Color color, Vector3 position,
        Quaternion rotation,
        Transform bone, bool useSource)
      {
         // Clears the slot first. A null source therefore removes the wheel without adding a new
         // one.
         if (usedParts.TryRemove(category, out var oldEntry))
         {
            Destroy(oldEntry.Parent);
            if (!string.IsNullOrEmpty(oldEntry.AssetPath))
            {
               PartReleaseAction?.Invoke(oldEntry.AssetPath);
            }
         }

         if (source == null)
         {
            return;
         }

         var usedPartData = new UsedPartData();
         GameObject model;
         if (useSource)
         {
            model = source;
            model.transform.SetParent(bone);
            model.transform.position = position;
            model.transform.rotation = rotation;
         }
         else
         {
            model = Instantiate(source, position, rotation, bone);
         }

         var modelData = model.GetComponent<CharacterPartData>();
         var allRenderers = new List<MeshRenderer>();
         // Part LOD level i is appended to the skeleton's LOD i-1. For example, a part with three
         // levels adds level 1 to LOD 0 and level 2 to LOD 1, and its level 0 renderers are
         // destroyed. The skeleton needs at least LodLevels.Length-1 LODs.
         if (mainSkeleton.LodGroup)
         {
            var lods = mainSkeleton.LodGroup.GetLODs();
            for (var i = 1; i < modelData.LodLevels.Length; i++)
            {
               var renderers = lods[i - 1].renderers.ToList();
               renderers.AddRange(modelData.LodLevels[i].LodRenderers);
               lods[i - 1].renderers = renderers.ToArray();
            }

            var lod = modelData.LodLevels[0];
            foreach (var childRenderer in lod.LodRenderers)
            {
               Destroy(childRenderer.gameObject);
            }

            mainSkeleton.LodGroup.SetLODs(lods);
            // Only the MeshRenderers of levels 1 and up are recorded as this part's renderers.
            for (var i = 1; i < modelData.LodLevels.Length; i++)
            {
               lod = modelData.LodLevels[i];
               for (var j = 0; j < lod.MeshRenderers.Count; j++)
               {
                  allRenderers.Add(lod.MeshRenderers[j]);
               }
            }
         }
         else
         {
            // Without a LOD group, level 0 is kept and every higher level is destroyed.
            var lod = modelData.LodLevels[0];
            for (var j = 0; j < lod.MeshRenderers.Count; j++)
            {
               allRenderers.Add(lod.MeshRenderers[j]);
            }

            for (var i = 1; i < modelData.LodLevels.Length; i++)
            {
               var childLod = modelData.LodLevels[i];
               foreach (var childRenderer in childLod.LodRenderers)
               {
                  Destroy(childRenderer.gameObject);
               }
            }
         }

         if (disableRenderersOnInit)
         {
            allRenderers.ForEach(x => x.enabled = false);
         }

         model.transform.localScale = Vector3.one;

         usedPartData.Parent = model;
         usedPartData.AllRenderers = allRenderers.ToArray();
         usedPartData.PartColor = color;
         // Only the rear wheel (the reused source) carries the asset id. The asset is therefore
         // reported once per wheel pair, when the rear slot is replaced.
         usedPartData.AssetPath = useSource ? GetAssetPath(source) : null;
         usedParts.TryAdd(category, usedPartData);
         SetPartColor(usedPartData, color);
         model.layer = gameObject.layer;
         // Every child takes the avatar's layer, so the wheels render and cull with the avatar.
         model.GetComponentsInChildren<Transform>().ForEach(x => x.gameObject.layer = gameObject.layer);
         PartAddedAction?.Invoke(usedPartData);
      }


      /// <summary>
      /// Wraps an install. `this == null` uses Unity's overloaded equality to detect a destroyed
      /// component. On any failure the loaded model is destroyed and its asset id reported; only
      /// the destroyed-component case is swallowed.
      /// </summary>
      private void SetupPartModel(GameObject loadedModel, string category, Color color)
      {
         try
         {
            if (this == null)
            {
               throw new ArgumentException("Setup destroyed before the part could be set");
            }

            SetupPartModelInternal(loadedModel, category, color);
            // Rebinds on the first animated category, or once both queues are empty, so a batch of
            // scheduled parts causes a single rebind after its last install.
            if (DoInitialAnimatorReset(category)
               || (!scheduledDefaults.Any() && !scheduledSetups.Any()))
            {
               ResetAnimator();
            }
         }
         catch (Exception exception)
         {
            // if setup fails, remove model and renderers of failed part
            var assetInfo = loadedModel.GetComponent<ARAvatarPartMetaData>();
            var partAssetId = assetInfo == null ? string.Empty : assetInfo.AssetId;
            Destroy(loadedModel);
            if (PartReleaseAction != null && !string.IsNullOrEmpty(partAssetId))
            {
               PartReleaseAction(partAssetId);
            }

            // rethrow exception if it's not an expected unnecessary setup
            if (exception.Message != "Setup destroyed before the part could be set")
            {
               throw;
            }
         }
      }

      [UsedImplicitly]
      public void ResetAnimator()
      {
         // Queued through MonoBehaviour.Invoke with zero delay rather than run inline.
         Invoke(nameof(ResetAnimatorInternal), 0f);
      }

      private void ResetAnimatorInternal()
      {
         // Rebinds the Animator on this object through AnimatorRefresher.
         AnimatorRefresher.RebindSafe(GetComponent<Animator>());
      }

      /// <summary>
      /// Returns true at most once per instance: the first time a category from AnimatedCategories
      /// is installed.
      /// </summary>
      private bool DoInitialAnimatorReset(string category)
      {
         if (firstTimeAnimatorResetNeeded && AnimatedCategories.Contains(category))
         {
            firstTimeAnimatorResetNeeded = false;
            return true;
         }

         return false;
      }

      // Only one default can be scheduled per type. It is set up
      // in the next Update call, a previously scheduled default is released.
      // Call should be done on the main thread.
      public void SetupDefaultPart(GameObject part, string category, Color color)
      {
         // The replaced default is released at once. The new one waits for the next Update.
         scheduledDefaults.AddOrUpdate(category, (part, color),
             (x, old) =>
             {
                ReleasePart(old.Item1);
                return (part, color);
             });
      }

      // Only one task and/or default can be scheduled per type. The task is
      // awaited in the Update calls and set up once it is completed. After setup
      // is done, the task reference is removed. Call should be done on the main thread.
      public void SchedulePartModelSetup(Task<GameObject> loadingTask, string category, Color color)
      {
         // The replaced task is not cancelled. Its model is released whenever the task completes.
         scheduledSetups.AddOrUpdate(category, (loadingTask, color),
             (x, old) =>
             {
                ReleasePartAfterLoad(old.Item1);
                return (loadingTask, color);
             });
      }

      /// <summary>
      /// As async void, callers don't wait for it. A null result leaves nothing to release.
      /// </summary>
      private async void ReleasePartAfterLoad(Task<GameObject> loadingTask)
      {
         var part = await loadingTask;
         if (part == null)
         {
            return;
         }

         ReleasePart(part);
      }

      /// <summary>
      /// Parts without ARAvatarPartMetaData are left untouched and are not destroyed.
      /// </summary>
      private void ReleasePart(GameObject part)
      {
         var assetInfo = part.GetComponent<ARAvatarPartMetaData>();
         if (assetInfo == null)
         {
            return;
         }

         var partAssetId = assetInfo == null ? string.Empty : assetInfo.AssetId;
         Destroy(part);
         if (!string.IsNullOrEmpty(partAssetId))
         {
            PartReleaseAction?.Invoke(partAssetId);
         }
      }

      /// <summary>
      /// Wheels are diverted to SetupWheels. Any other part has its renderers moved onto the
      /// skeleton, after which the emptied model is destroyed.
      /// </summary>
      private void SetupPartModelInternal(GameObject loadedModel, string category, Color color)
      {
         switch (AvatarConstants.StringToPartType(category))
         {
            case PartType.Wheels:
               // Wheels are not set up in the same way as other parts
               // 360 model contains both wheels so need to create models
               SetupWheels(loadedModel, category, color);
               return;
            case PartType.Head:
               // A head installed after a body takes the body's color, whatever color was
               // requested.
               if (this.usedParts.TryGetValue("body", out var body))
               {
                  color = body.PartColor;
               }

               break;
            case PartType.BodyType:
               // A new body type pushes its color to an existing head, both in the stored record
               // and on its renderers.
               if (this.usedParts.TryGetValue("head", out var head))
               {
                  var updatedHead = head;
                  updatedHead.PartColor = color;
                  this.usedParts.TryUpdate("head", updatedHead, head);
                  SetPartColor(head, color);
               }

               break;
         }

         // The old part is removed before the null check, so a null model just clears the
         // category.
         if (this.usedParts.TryRemove(category, out var oldPartRenderers))
         {
            foreach (var rend in oldPartRenderers.AllRenderers)
            {
               Destroy(rend.gameObject);
            }

            if (!string.IsNullOrEmpty(oldPartRenderers.AssetPath) && PartReleaseAction != null)
            {
               PartReleaseAction(oldPartRenderers.AssetPath);
            }
         }

         if (loadedModel == null)
         {
            return;
         }

         loadedModel.transform.localScale = Vector3.one;
         var partData = loadedModel.GetComponent<CharacterPartData>();
         // Models without CharacterPartData can't be bound and are released instead of installed.
         if (partData == null)
         {
            ReleasePart(loadedModel);
            return;
         }

         var usedParts = new UsedPartData();
         var allRenderers = new List<Renderer>();
         Transform[] skeletonBones;
         // Selected by the part's own Type: frames and wheels bind to bike bones, and everything
         // else binds to character bones.
         if (partData.Type == PartType.Frame || partData.Type == PartType.Wheels)
         {
            skeletonBones = mainSkeleton.BonesBike;
         }
         else
         {
            skeletonBones = mainSkeleton.BonesCharacter;
         }

         // Uses the same level-to-LOD offset as the wheels. Level 0 renderers are never
         // reparented, so they are destroyed along with loadedModel further down.
         if (mainSkeleton.LodGroup)
         {
            var lods = mainSkeleton.LodGroup.GetLODs();
            for (var i = 1; i < partData.LodLevels.Length; i++)
            {
               var renderers = lods[i - 1].renderers.ToList();
               renderers.AddRange(partData.LodLevels[i].LodRenderers);
               lods[i - 1].renderers = renderers.ToArray();
            }

            mainSkeleton.LodGroup.SetLODs(lods);
            for (var i = 1; i < partData.LodLevels.Length; i++)
            {
               var lod = partData.LodLevels[i];
               foreach (var skinnedMeshIndexedRenderer in lod.SkinnedMeshRenderers)
               {
                  skinnedMeshIndexedRenderer.SkinnedMeshRenderer.transform.parent = transform;
                  // Each index selects a skeleton bone. For example, Indexes {4, 7} gives bones
                  // skeletonBones[4] and skeletonBones[7]. A negative RootIndex falls back to the
                  // first mapped bone.
                  var bones = skinnedMeshIndexedRenderer.Indexes.Select(x => skeletonBones[x]).ToArray();
                  var rootBone = skinnedMeshIndexedRenderer.RootIndex >= 0
                     ? skeletonBones[skinnedMeshIndexedRenderer.RootIndex]
                     : bones[0];
                  skinnedMeshIndexedRenderer.SkinnedMeshRenderer.rootBone = rootBone;
                  skinnedMeshIndexedRenderer.SkinnedMeshRenderer.bones = bones;
                  allRenderers.Add(skinnedMeshIndexedRenderer.SkinnedMeshRenderer);
               }

               for (var j = 0; j < lod.MeshRenderersIndexes.Count; j++)
               {
                  // Passing false keeps each renderer's local offset relative to its new bone.
                  lod.MeshRenderers[j].transform.SetParent(skeletonBones[lod.MeshRenderersIndexes[j]], false);
                  allRenderers.Add(lod.MeshRenderers[j]);
               }
            }
         }
         else
         {
            // Without a LOD group only level 0 is reparented. Higher levels stay under loadedModel
            // and are destroyed with it.
            var lod = partData.LodLevels[0];
            foreach (var skinnedMeshIndexedRenderer in lod.SkinnedMeshRenderers)
            {
               try
               {
                  skinnedMeshIndexedRenderer.SkinnedMeshRenderer.transform.parent = transform;
                  // The array is sized by the renderer's existing bone count, so slots beyond
                  // Indexes stay null. A bad index throws, is logged, and skips only that
                  // renderer, which may already have been moved under the avatar.
                  var bones = new Transform[skinnedMeshIndexedRenderer.SkinnedMeshRenderer.bones.Length];
                  for (int i = 0; i < skinnedMeshIndexedRenderer.Indexes.Length; i++)
                  {
                     bones[i] = skeletonBones[skinnedMeshIndexedRenderer.Indexes[i]];
                  }
               
                  skinnedMeshIndexedRenderer.SkinnedMeshRenderer.bones = bones;
                  var rootBone = skinnedMeshIndexedRenderer.RootIndex >= 0
                     ? skeletonBones[skinnedMeshIndexedRenderer.RootIndex]
                     : bones[0];
                  skinnedMeshIndexedRenderer.SkinnedMeshRenderer.rootBone = rootBone;
                  allRenderers.Add(skinnedMeshIndexedRenderer.SkinnedMeshRenderer);   
               }
               catch (Exception e)
               {
                  Debug.LogWarning(e);
               }
               
            }

            for (var j = 0; j < lod.MeshRenderersIndexes.Count; j++)
            {
               lod.MeshRenderers[j].transform.SetParent(skeletonBones[lod.MeshRenderersIndexes[j]], false);
               allRenderers.Add(lod.MeshRenderers[j]);
            }
         }

         if (disableRenderersOnInit)
         {
            allRenderers.ForEach(x => x.enabled = false);
         }

         usedParts.AllRenderers = allRenderers.ToArray();
         // Empty when the model has no metadata, in which case nothing is reported on release.
         usedParts.AssetPath = GetAssetPath(loadedModel);
         usedParts.PartColor = color;
         this.usedParts.TryAdd(category, usedParts);
         // Only each renderer's own object gets the layer; its children keep theirs.
         usedParts.AllRenderers.ForEach(x => x.gameObject.layer = gameObject.layer);

         // Only a frame changes the animation setup. The controller swap itself happens in Update.
         if (category == "frame")
         {
            animationSetup = (GetGender(loadedModel), GetFrameType(loadedModel), true);
         }

         // Destroys the emptied shell. Renderers reparented above survive because they are no
         // longer its children.
         Destroy(loadedModel);
         UpdateRenderersAndMaterials();
         SetPartColor(usedParts, color);
         if (mainSkeleton.LodGroup)
         {
            needsRecalculateLodGroups = true;
         }

         PartAddedAction?.Invoke(usedParts);
      }

      private RuntimeAnimatorController LoadAnimationController(string frameType, string gender)
      {
         // With the NewAnimator flag, "Male New" is used for every combination. Otherwise road and
         // gravel share controllers. For example, ("timetrial", "female") gives "Female Animator
         // TT". Unknown values yield a null name, which concatenates to the folder path alone.
         var controllerName = UseNewAnimator
            ? "Male New"
            : frameType switch
            {
               "road" => gender switch
               {
                  "male" => "Male Animator",
                  "female" => "Female Animator",
                  _ => null
               },
               "gravel" => gender switch
               {
                  "male" => "Male Animator",
                  "female" => "Female Animator",
                  _ => null
               },
               "timetrial" => gender switch
               {
                  "male" => "Male Animator TT",
                  "female" => "Female Animator TT",
                  _ => null
               },
               _ => null
            };

         return (RuntimeAnimatorController)Resources.Load("Models/Biker/Anim/" + controllerName);
      }

      /// <summary>
      /// Order: LOD bounds first, then the per-category queues, then the animator swap. A frame
      /// installed in this pass gets its controller in the same Update.
      /// </summary>
      private void Update()
      {
         if (needsRecalculateLodGroups)
         {
            if (mainSkeleton != null && mainSkeleton.LodGroup != null)
            {
               mainSkeleton.LodGroup.RecalculateBounds();
            }

            needsRecalculateLodGroups = false;
         }

         foreach (var category in AvatarConstants.AllCategoriesStrings)
         {
            // A pending task is taken out and put back. If another entry for the category claimed
            // the slot in between, the pending task's model is released when it finishes.
            if (scheduledSetups.TryRemove(category, out var loadTask))
            {
               if (!loadTask.Item1.IsCompleted)
               {
                  if (!scheduledSetups.TryAdd(category, loadTask))
                  {
                     // couldn't schedule again remove loaded asset separately
                     ReleasePartAfterLoad(loadTask.Item1);
                  }

                  // use default in the meantime
                  if (scheduledDefaults.TryRemove(category, out var defaultWithColor) &&
                     defaultWithColor.Item1 != null)
                  {
                     // The default is removed as it is shown, so later frames don't install it
                     // again.
                     SetupPartModel(defaultWithColor.Item1, category, defaultWithColor.Item2);
                  }
               }
               else
               {
                  var model = loadTask.Item1.Result;
                  if (model != null)
                  {
                     // A null result keeps the current part. Any leftover default is still
                     // released below.
                     SetupPartModel(model, category, loadTask.Item2);
                  }

                  // cleanup default if still around
                  if (scheduledDefaults.TryRemove(category, out var defaultPart))
                  {
                     ReleasePart(defaultPart.Item1);
                  }
               }
            }
            else if (scheduledDefaults.TryRemove(category, out var defaultWithColor) &&
                defaultWithColor.Item1 != null)
            {
               // With no task queued, a default is installed directly.
               SetupPartModel(defaultWithColor.Item1, category, defaultWithColor.Item2);
            }
         }

         if (animationSetup.needRecalculation)
         {
            // The flag is cleared before loading, so a failed load is logged once and not retried
            // every frame.
            animationSetup = (animationSetup.gender, animationSetup.frameType, false);
            var animator = GetComponent<Animator>();
            var runtimeAnimator = LoadAnimationController(animationSetup.frameType, animationSetup.gender);
            if (runtimeAnimator != null)
            {
               AnimatorRefresher.ReplaceController(animator, runtimeAnimator);
            }
            else
            {
               Log.Error($"Failed to load {animationSetup.gender} animation controller " +
                  $"while switching frame type to \"{animationSetup.frameType}\"!");
            }
         }
      }

      /// <summary>
      /// Returns the wheel bones from the skeleton, not the wheel models.
      /// </summary>
      public void GetWheels(ref Transform frontWheel, ref Transform rearWheel)
      {
         frontWheel = mainSkeleton.FrontWheelBone;
         rearWheel = mainSkeleton.RearWheelBone;
      }

      public void SetupPartModelColor(string category, Color color)
      {
         // While a task is pending, only its stored color changes, and that color is applied at
         // install. Categories that hold just a default, or nothing at all, are ignored.
         if (scheduledSetups.TryGetValue(category, out var loadingModel))
         {
            scheduledSetups.TryUpdate(category, (loadingModel.Item1, color), loadingModel);
            return;
         }

         if (usedParts.TryGetValue(category, out var rendererInfo))
         {
            var updatedInfo = rendererInfo;
            updatedInfo.PartColor = color;
            usedParts.TryUpdate(category, updatedInfo, rendererInfo);
            SetPartColor(rendererInfo, color);
         }
      }


      /// <summary>
      /// Each renderer's property block is read, changed and written back, which keeps its other
      /// properties. Destroyed renderers are skipped through Unity's null check.
      /// </summary>
      private void SetPartColor(UsedPartData partRenderer, Color color)
      {
         if (partRenderer.AllRenderers == null)
         {
            return;
         }

         foreach (var childRenderer in partRenderer.AllRenderers.Where(x => x != null))
         {
            MaterialPropertyBlock matPropertyBlock = new MaterialPropertyBlock();
            childRenderer.GetPropertyBlock(matPropertyBlock);
            matPropertyBlock.SetColor(RiderRenderer.ShaderID.colorCustom, color);
            childRenderer.SetPropertyBlock(matPropertyBlock);
         }
      }

      /// <summary>
      /// Returns the metadata AssetId, or an empty string when the part has no metadata.
      /// </summary>
      private String GetAssetPath(GameObject part)
      {
         var assetInfo = part.GetComponent<ARAvatarPartMetaData>();
         return assetInfo == null ? string.Empty : assetInfo.AssetId;
      }

      /// <summary>
      /// An empty frame type makes LoadAnimationController return null, unless the new animator is
      /// active.
      /// </summary>
      private String GetFrameType(GameObject part)
      {
         var assetInfo = part.GetComponent<ARAvatarPartMetaData>();
         return assetInfo == null ? string.Empty : assetInfo.FrameType;
      }

      private String GetGender(GameObject part)
      {
         var assetInfo = part.GetComponent<ARAvatarPartMetaData>();
         return assetInfo == null ? string.Empty : assetInfo.Gender;
      }

      /// <summary>
      /// Flattens the renderers of every recorded part, wheels included, into one new list.
      /// </summary>
      private void UpdateRenderersAndMaterials()
      {
         allRenderers = usedParts.SelectMany(x => x.Value.AllRenderers).ToList();
      }

      #endregion
   }
}
