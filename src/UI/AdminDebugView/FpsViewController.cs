/*
 * Feeds the sibling FpsView from the shared FpsCounter and refreshes the text on every tenth frame
 * index.
 */
using PeldaRia.UI.Controller;
using UnityEngine;

namespace Sydenor.UI.AdminDebugView
{
    public class FpsViewController : ViewController
    {
        private Sydenor.Utils.FpsCounter fpsCounter;
        private FpsView view;

        protected override void Awake()
        {
            base.Awake();

            view = GetComponent<FpsView>();
        }

        protected override void Start()
        {
            base.Start();

            fpsCounter = Sydenor.Utils.FpsCounter.SharedInstance;
        }

        private void Update()
        {
            UpdateFps();
        }

        private void UpdateFps()
        {
            // The counter is only fetched in Start; while it is null, no update happens.
            if (fpsCounter == null)
            {
                return;
            }

            // Frame indexes 20 and 30 update the text, while 21 to 29 do not.
            if (fpsCounter.FrameIndex % 10 == 0)
            {
                view.SetFps(fpsCounter.Fps);
            }
        }
    }
}
