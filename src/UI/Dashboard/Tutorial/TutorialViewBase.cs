/*
 * Shared base for the dashboard tutorial overlay: it creates the dimming overlay, the per-step
 * info panel and the final panel, and attaches a TutorialViewController whose buttons drive the
 * steps. The controller calls FocusChanged with each step to show. A step with a View shows the
 * info panel, and one without a View shows the final panel. LayoutChildren places the info panel
 * above or below the focused view, while subclasses choose the side through GetInfoViewLocation
 * and lay out the Left and Right cases themselves.
 */
using Sydenor.Backend.Utils.Threading;
using Sydenor.UI.RemoteAnalytics;
using PeldaRia.UI;
using PeldaRia.UI.Util;
using UnityEngine;

namespace Sydenor.UI.Dashboard.Tutorial
{
    public abstract class TutorialViewBase : UIView
    {
        protected enum InfoViewLocation
        {
            Top,
            Bottom,
            Left,
            Right
        }

        /// <summary>
        /// Gap between the focused view and the info panel.
        /// </summary>
        protected const float InfoViewOffset = 38f;

        public TutorialInfoView InfoView { get; private set; }

        public TutorialFinalInfoView FinalView { get; private set; }

        public TutorialViewController Controller { get; private set; }

        protected TutorialOverlayView overlayView;
        protected TutorialStep currentStep;

        protected override void Awake()
        {
            base.Awake();
            Controller = AddComponent<TutorialViewController>();
            // Reports on Awake that the tutorial view was displayed; the send is not awaited.
            this.GetAnalytics().GetElementDisplayEvent("TutorialView").SendAsync().AsyncCall();
        }

        protected override void Start()
        {
            base.Start();
            // InfoView and FinalView are created in Initialize, so this wiring needs Initialize to
            // have run first. Next advances the steps, Skip sends the skip event and then
            // completes, and the final panel's button completes.
            InfoView.Initialize(Controller.Steps);
            InfoView.NextButton.OnClick.AddListener(Controller.NextStep);
            InfoView.SkipButton.OnClick.AddListener(Controller.SkipTutorial);
            FinalView.Initialize(Controller.Steps);
            FinalView.NextButton.OnClick.AddListener(Controller.CompleteTutorial);
        }

        public virtual void FocusChanged(TutorialStep tutorialStep)
        {
            // A null step leaves the current display as it is.
            if(tutorialStep == null)
            {
                return;
            }

            currentStep = tutorialStep;

            if (currentStep.View != null)
            {
                InfoView.Active = true;
                FinalView.Active = false;
                // The controller has already advanced CurrentStep when it calls here, so
                // CurrentStep - 1 is this step's zero-based index; the first step passes 0.
                InfoView.Set(currentStep.Title, currentStep.Description, Controller.CurrentStep - 1);
            }
            else
            {
                InfoView.Active = false;
                FinalView.Active = true;
            }

            NeedsLayoutChildren = true;
        }


        protected override void Initialize()
        {
            base.Initialize();
            overlayView = Create<TutorialOverlayView>(transform);
            InfoView = Create<TutorialInfoView>(transform);
            FinalView = Create<TutorialFinalInfoView>(transform);
        }

        protected abstract InfoViewLocation GetInfoViewLocation(UIView focusedView);

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            overlayView.Size = Size;
            overlayView.Center = Size / 2;

            if (currentStep == null)
            {
                return;
            }

            if (currentStep.View != null)
            {
                var location = GetInfoViewLocation(currentStep.View);
                // Layout Top grows downward while localPosition.y grows upward, so y is negated to
                // get the focused view's top.
                var tilePos = new Vector2(currentStep.View.transform.localPosition.x,
                    -currentStep.View.transform.localPosition.y);
                var stepCenterX = tilePos.x + currentStep.View.Width / 2;

                // Only Top and Bottom are handled here; subclasses place Left and Right after this
                // runs.
                switch (location)
                {
                    case InfoViewLocation.Bottom:
                    {
                        float stepBottom = tilePos.y + currentStep.View.Height;
                        InfoView.Top = stepBottom + InfoViewOffset;
                        InfoView.CenterX = stepCenterX;
                        // If centering pushes the panel past either edge, it is aligned with the
                        // matching edge of the focused view instead. Example: a view at x 20 that
                        // is 100 wide centers at 70, so a 300-wide panel would start at -80 and
                        // its left is set to 20.
                        if (InfoView.Right > Width)
                        {
                            InfoView.Right = tilePos.x + currentStep.View.Width;
                        }

                        if (InfoView.Left < 0)
                        {
                            InfoView.Left = tilePos.x;
                        }

                        // The panel sits below the view, so its pointer is drawn on its top side.
                        InfoView.LayoutPointer(TutorialInfoView.PointerLocation.Top);
                    }
                        break;
                    case InfoViewLocation.Top:
                    {
                        float stepUp = tilePos.y;
                        InfoView.Bottom = stepUp - InfoViewOffset;
                        InfoView.CenterX = stepCenterX;
                        if (InfoView.Right > Width)
                        {
                            InfoView.Right = tilePos.x + currentStep.View.Width;
                        }

                        if (InfoView.Left < 0)
                        {
                            InfoView.Left = tilePos.x;
                        }

                        InfoView.LayoutPointer(TutorialInfoView.PointerLocation.Bottom);
                    }
                        break;
                }
            }
            else
            {
                // The final step has no view, so its panel is centered on the screen.
                FinalView.Center = Size / 2;
            }
        }
    }
}
