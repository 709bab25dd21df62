/*
 * Shows a challenge detail web page in a centered web view on an overlay screen, with a round
 * close button that closes the overlay. SetUrl loads the page together with a script that hides a
 * cookie banner, an in-app campaign message and a support widget. The web view is created in
 * Initialize, so SetUrl only works after that has run. The web view's first LoadingStarted is
 * passed on once to subscribers of this screen's LoadingStarted, and then the handler detaches.
 */
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Factories;
using Sydenor.UI.WebBrowser;
using PeldaRia.UI;
using PeldaRia.Utils;
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.Dashboard.Challenge
{
    public class ChallengeDetailWebScreen : OverlayScreen
    {
        /// <summary>
        /// Backing store for the public LoadingStarted event; only ViewOnLoadingStarted raises it.
        /// </summary>
        private WeakEvent<EventHandler> loadingStarted;

        /// <summary>
        /// Upper limit, in layout units, on the web view width; see GetWebViewWeight.
        /// </summary>
        private const float DefaultWebViewWeight = 900f;

        private const float MaxWebViewSizeRatio = 0.9f;

        /// <summary>
        /// Each block checks that its element exists before it hides it, so running the script
        /// again after the elements are gone only repeats the checks.
        /// </summary>
        private const string DetailPageInitHideJScript =
            @"/*removing cookie banner*/
                                                            if (document.getElementById('cookiebanner')) {
                                                                document.getElementById('cookiebanner').style.display='none';
                                                                console.log('cookie banner removed removed');
                                                             }
                                                            /*removing braze campaign message*/
                                                            if (document.getElementsByClassName('ab-iam-root')[0]) {
                                                                document.getElementsByClassName('ab-iam-root')[0].remove();
                                                                document.body.classList.remove('ab-pause-scrolling');
                                                                console.log('braze campaign message removed');
                                                            }
                                                            /*removing support button*/
                                                            if (document.querySelector('[title=""Close message""]')) {
                                                                document.querySelector('[title=""Close message""]').parentNode.parentNode.parentNode.style.display='none';
                                                                console.log('support button removed');     
                                                            }";

        /// <summary>
        /// A string.Format template: doubled braces stay literal braces and {0} receives the hide
        /// script. The script is run at 1, 2 and 3 seconds so that elements the page adds late are
        /// also hidden.
        /// </summary>
        private const string DetailPageInitJScript =
            @"setTimeout(function () {{                                       
                                                            {0}
                                                        }}, 1000); 

                                                        setTimeout(function () {{                                       
                                                            {0}
                                                        }}, 2000);

                                                        setTimeout(function () {{                                       
                                                            {0}
                                                        }}, 3000);";

        private WebView view;

        private UIButton closeButton;

        private ChallengeDetailWebScreenController Controller { get; set; }

        public void SetUrl(string url)
        {
            // Builds the final script by putting the hide script into each of the three timed
            // blocks.
            view.Init(url, string.Format(DetailPageInitJScript, DetailPageInitHideJScript), true);
        }

        public event EventHandler LoadingStarted
        {
            add => loadingStarted += value;
            remove => loadingStarted -= value;
        }

        protected override void Awake()
        {
            base.Awake();

            Controller = AddComponent<ChallengeDetailWebScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            closeButton = ButtonFactory.Create(transform, style: ButtonStyle.Round);
            closeButton.name = nameof(closeButton);
            closeButton.Size = new Vector2(48, 48);
            closeButton.Image.Size = new Vector2(32, 32);
            closeButton.Icon = Resources.Load<Sprite>("Images/Common/closeOverlay");
            closeButton.BackgroundColor = Colors.Clear;
            closeButton.OnClick.AddListener(Close);
            view = UIRect.Create<WebView>(transform);

            // Detached again in ViewOnLoadingStarted after the first call, and in OnDestroy.
            view.LoadingStarted += ViewOnLoadingStarted;

            CloseOnEscape = true;
        }

        private void ViewOnLoadingStarted(object sender, EventArgs e)
        {
            // Unsubscribes first, so later page loads in the same view do not raise LoadingStarted
            // again.
            view.LoadingStarted -= ViewOnLoadingStarted;

            // Calls the weak event's subscribers through ExceptionUtils with this screen as
            // sender, and passes log to it.
            ExceptionUtils.SafeInvoke(loadingStarted, new object[] { this, EventArgs.Empty }, log);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Keeps the close button 10 units in from the right and top edges, anchored at x 1 and
            // y 0.
            closeButton.Layout(anchorMinX: 1, anchorMinY: 0, anchorMaxX: 1, anchorMaxY: 0, right: 10, top: 10);

            // With a 1920x1080 screen this gives 0.9*1920 = 1728, capped to 900, and a height of
            // 0.9*1080 = 972. An 800-wide screen gives 720.
            view.Size = new Vector2(GetWebViewWeight(), Size.y * MaxWebViewSizeRatio);
            // Centers the view with all four anchors at 0.5 and no offsets.
            view.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
        }

        /// <summary>
        /// Returns the smaller of 900 and 90% of the screen width.
        /// </summary>
        private float GetWebViewWeight()
        {
            if (MaxWebViewSizeRatio * Size.x > DefaultWebViewWeight)
                return DefaultWebViewWeight;

            return MaxWebViewSizeRatio * Size.x;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Also detaches here for the case where loading never started.
            view.LoadingStarted -= ViewOnLoadingStarted;
        }
    }
}
