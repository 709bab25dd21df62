/*
 * Builds and hosts an avatar model under this view. Setup resolves the gender from the avatar
 * setup and keeps the existing skeleton when the gender is unchanged; otherwise it instantiates a
 * fresh skeleton with an attached ARAvatarSetup and then has the asset instance manager dress it
 * through SetupModelAsync. Subclasses supply the skeleton prefab and the rotation, and may
 * override Layer. The manager is fetched from IoC in Awake, so Awake must run before Setup, and
 * SetupPart and SetPartColor need the avatarSetup that only Setup creates.
 */
using PeldaRia.AR;
using Caliburn.Micro;
using NLog;
using UnityEngine;
using PeldaRia.UI;
using Sydenor.Backend.Avatar;

namespace Sydenor.UI.Common.Models
{
    public abstract class BaseModelView : UIView
    {

        /// <summary>
        /// Resolved once in Awake and shared by Setup, SetupPart and SetupModelAsync for every
        /// load.
        /// </summary>
        protected Backend.AR.Avatar.IAssetInstanceManager assetInstanceManager;
        protected Backend.Avatar.Model.UserAvatarSetup setup;

        /// <summary>
        /// Added to the model in Setup, so it lives and dies with the current model.
        /// </summary>
        protected ARAvatarSetup avatarSetup;
        protected GameObject model;
        /// <summary>
        /// Gender the current model was built for; the next Setup compares against it to decide
        /// whether the skeleton can be reused.
        /// </summary>
        protected string gender;


        protected abstract GameObject GetModelSkeleton(string gender);

        protected abstract Quaternion GetModelRotation();

        public bool Initialized
        {
            get { return model != null; }
        }

        protected virtual int Layer => 5;

        protected override void Awake()
        {
            base.Awake();

			assetInstanceManager = Caliburn.Micro.IoC.Get<Backend.AR.Avatar.IAssetInstanceManager>();
        }

        public virtual async System.Threading.Tasks.Task Setup(Backend.Avatar.Model.UserAvatarSetup setup, System.Threading.CancellationToken ct = default)
        {
            this.setup = setup;
            string newGender;

            // If the gender lookup or conversion throws, Setup returns quietly: the model stays as
            // it was, but the setup field already holds the new setup.
            try {
                newGender = assetInstanceManager.GetSetupGender(setup).ConvertGender();
            }
            catch {
                return;
            }

            // For example, a model built for "male" that receives a setup resolving to "female" is
            // destroyed and rebuilt; the same gender keeps the model and only redresses it.
            if (model != null && gender != newGender) {
                Destroy(model);
                model = null;
            }

            gender = newGender;

            if (model == null) {
                model = Instantiate(GetModelSkeleton(gender), transform);
                avatarSetup = model.AddComponent<ARAvatarSetup>();

                // Only the root object's layer is set here.
                model.layer = Layer;
                avatarSetup.Init(false);
            }

            // The transform is reset on every call, so a reused model also picks up the current
            // GetModelRotation value.
            model.transform.localRotation = GetModelRotation();
            model.transform.localScale = Vector3.one;
            model.transform.localPosition = Vector3.zero;

            // Cancellation is checked after the synchronous skeleton work, so a cancelled call
            // still leaves a positioned skeleton but skips loading parts.
            if (ct.IsCancellationRequested) {
                return;
            }

            await SetupModelAsync(setup, ct);
        }

        public async System.Threading.Tasks.Task SetupPart(string category, string partId, Color color, System.Threading.CancellationToken ct = default)
        {
			// The load task goes to avatarSetup before it is awaited, so scheduling the part does
			// not wait for the load; the await below only checks for failure.
			var partLoadTask = assetInstanceManager.LoadPartAsync(category, partId, ct);
            avatarSetup.SchedulePartModelSetup(partLoadTask, category, color);

			// A null part is logged only when not cancelled, so cancelled loads stay silent.
			if (await partLoadTask == null && !ct.IsCancellationRequested) {
				log.Error($"Failed to load avatar part [{category} : {partId}]");
			}
        }

        public void SetPartColor(string category, Color color)
        {
            avatarSetup.SetupPartModelColor(category, color);
        }

        /// <summary>
        /// The model may have been moved out from under this view, as a subclass does, so it is
        /// destroyed explicitly rather than as a child.
        /// </summary>
        protected override void OnDestroy()
        {
            if (model != null)
                Destroy(model);
            
            base.OnDestroy();
        }

        /// <summary>
        /// Default dressing hands avatarSetup and the user setup to the manager; overrides call
        /// this first and then do their own work.
        /// </summary>
        protected virtual async System.Threading.Tasks.Task SetupModelAsync(Backend.Avatar.Model.UserAvatarSetup setup, System.Threading.CancellationToken ct = default)
        {
			await assetInstanceManager.SetupAvatarAsync(avatarSetup, setup, ct);
        }
    }
}
