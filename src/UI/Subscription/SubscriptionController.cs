using System;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Http.UrlProvider;
using Sydenor.Backend.Settings;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Subscription;
using Sydenor.Backend.User.Subscription.Model;
using Sydenor.Backend.User.Subscription.Store;
using Sydenor.Backend.User.Subscription.Store.Exceptions;
using Sydenor.Backend.Utils.Threading;
using Sydenor.UI.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Dashboard;
using Sydenor.UI.Workout.Dialogs;
using PeldaRia;
using PeldaRia.Configurations;
using PeldaRia.Logging;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using PeldaRia.UI.FlashMessage;

namespace Sydenor.UI.Subscription
{
    /// <summary>
    /// Subscribes to automatic updates of the UserSubscription instance and refreshes available controls accordingly.
    /// </summary>
    public class SubscriptionController : UIBehaviourWithLog, IHandle<UserSubscriptionUpdatedMessage>
    {
        public UIButton SubscriptionButton { get; set; }

        public Action<string> ProgressBarAction;

        public bool IsSubscriptionAllowed => AppConfig.CheckSubscription && !_buildConfig.IsLorvavoApp;

        private SydenorComUrlProvider _urlProvider;
        private IUserManager _userManager;
        private IUserSubscriptionManager _userSubscriptionManager;
        private IBuildConfig _buildConfig;
        private SubscriptionDialogNew _subscriptionDialog;
        private BaseDialog _moreInfoDialog;
        private IEventAggregator _messenger;
        private InAppSubscriptionPurchaseAnalytics _inAppSubscriptionPurchaseAnalytics;
        private UIScreen _parentScreen;

        protected override void Start()
        {
            base.Start();
            _parentScreen = GetComponentInParent<UIScreen>();
            if (_parentScreen == null)
            {
                const string errMessage = "SubscriptionController has to be a child of UIScreen";
                log.Error(errMessage);
                throw new Exception(errMessage);
            }
        }

        protected override void Awake()
        {
            base.Awake();
            _urlProvider = IoC.Get<SydenorComUrlProvider>();
            _userManager = IoC.Get<IUserManager>();
            _buildConfig = IoC.Get<IBuildConfig>();
            _userSubscriptionManager = IoC.Get<IUserSubscriptionManager>();
            _messenger = IoC.Get<IEventAggregator>();
            _messenger.SubscribeBeginOnUIThread(this);
            _inAppSubscriptionPurchaseAnalytics = new InAppSubscriptionPurchaseAnalytics(IoC.Get<Sydenor.Backend.AnalyticsNew.IAnalyticEventManager>());
        }

        public async Task SetSubscriptionAsync()
        {
            try
            {
                SetSubscription(await _userSubscriptionManager.GetUserSubscriptionAsync(false));
            }
            catch (Exception e)
            {
                log.Error(e, "Failed to get subscription info");
                SetSubscription(_userSubscriptionManager.UserSubscription);
            }
        }

        public bool UpdateDialogNavigation(UINavigation navigation)
        {
            if (_subscriptionDialog != null)
            {
                _subscriptionDialog.UpdateNavigation(navigation);
                return true;
            }

            if (_moreInfoDialog != null)
            {
                _moreInfoDialog.UpdateNavigation(navigation);
                return true;
            }

            return false;
        }

        public void ShowManageSubscriptionOptions()
        {            
            if (!_userSubscriptionManager.CanPurchaseSubscriptionInApp)
            {
                ShowSubscriptionWebPage();
                return;
            }

#if UNITY_EDITOR_WIN
            ShowSubscriptionWebPage();
#else
            ShowSubscriptionDialog();
#endif
        }

        protected override void OnDestroy()
        {
            _messenger.Unsubscribe(this);
            base.OnDestroy();
        }

        private void SetSubscription(UserSubscription subscription)
        {
            if (SubscriptionButton == null)
            {
                // NOTE: The following part is Target specific (IOs,Tablet ...) and this is the base class that all of them use
#if !UNITY_EDITOR_WIN
                // No exception is thrown here because triggering this error would flood log
                log.Error("SubscriptionButton or DialogsView is null");
#endif
                return;
            }

            var buttonActive = subscription != null && IsSubscriptionAllowed && ((subscription.IsTrialActive && !subscription.HasPendingSubscription) || subscription.IsExpired);
            SubscriptionButton.Active = buttonActive;
            if (!buttonActive) return;

            Waiting(false);

            SubscriptionButton.NeedsLayoutChildren = true;

            var action = GetButtonAction();
            SubscriptionButton.OnClick.RemoveAllListeners();
            SubscriptionButton.OnClick.AddListener(() => action?.Invoke());
        }

        private Action GetButtonAction()
        {
            return ShowManageSubscriptionOptions;
        }

        private async void ShowSubscriptionWebPage()
        {
            Waiting(true);
            try
            {
                var url = await _urlProvider.GetAuthenticatedUrl(SydenorComAuthenticatedUrl.SubscriptionCheckout);
                UIUtils.OpenUrl(url);
            }
            catch
            {
                UIUtils.OpenUrl(_urlProvider.GetPublicUrl(SydenorComPublicUrl.SubscriptionCheckout));
            }            
            Waiting(false);
        }

        private void ShowDialog(UIView dialog, bool modal = true)
        {
            _parentScreen.ShowDialog(dialog, modal);
        }

        private void HideDialog(UIView dialog, Action completedAction)
        {
            _parentScreen.HideDialog(dialog, completedAction);
        }

        private void ShowSubscriptionDialog()
        {
            _subscriptionDialog = UIRect.Create<SubscriptionDialogNew>();

            _subscriptionDialog.CloseAction = _ => HideDialog(_subscriptionDialog, () => _subscriptionDialog = null);
            _subscriptionDialog.PurchaseAction = _ =>
            {                
                PurchaseSubscriptionAsync().AsyncCall();
                HideDialog(_subscriptionDialog, () => _subscriptionDialog = null);
            };

            if (_buildConfig.IsIOs || _buildConfig.IsAndroid)
            {
                _subscriptionDialog.TermsOfUseAction = _ => UIUtils.OpenUrl("https://terms.example/terms-of-use");
                _subscriptionDialog.PrivacyPolicyAction = _ => UIUtils.OpenUrl("https://terms.example/privacy-policy");                
            }
            else if(AppConfig.TvOsOrEditorTvOs)
            {
                _subscriptionDialog.TermsOfUseAction = _ => FlashMessageFactory.Create(I18n.Dashboard.Get("subscriptionTermOfUseText", new object[] { "https://terms.example/terms-of-use" }), FlashMessageType.Info, FlashMessageLocation.Bottom).Show();
                _subscriptionDialog.PrivacyPolicyAction = _ => FlashMessageFactory.Create(I18n.Dashboard.Get("subscriptionPrivacyPolicyText", new object[] { "https://terms.example/privacy-policy" }), FlashMessageType.Info, FlashMessageLocation.Bottom).Show();
            }

            ShowDialog(_subscriptionDialog);
        }

        private void ProgressBar(string label)
        {
            Waiting(label != null);
            ProgressBarAction?.Invoke(label);
        }

        private void Waiting(bool start)
        {
            if (start)
            {
                SubscriptionButton.Text = I18n.General.Get("loading");
            }
            else
            {
                SubscriptionButton.Text = I18n.Dashboard.Get("subscriptionButtonUpgradeText");                
            }
            SubscriptionButton.SetPreferredWidth();
        }

        private async Task PurchaseSubscriptionAsync()
        {
            if (!_userSubscriptionManager.CanPurchaseSubscriptionInApp)
            {
                return;
            }

            try
            {
                ProgressBar(I18n.Dashboard.Get("subscriptionPurchaseProgressLabel"));

                await Task.Delay(TimeSpan.FromSeconds(5));

                // We just assume the first subscription for now because that's all we need
                await _userSubscriptionManager.PurchasePlan(_userSubscriptionManager.InAppSubscriptionPlans.First());

                _inAppSubscriptionPurchaseAnalytics?.WithSubscriptionPurchased(true);
            }
            catch (InAppStoreException exception)
            {
                FlashMessageFactory.CreateError(exception.HandleException(_inAppSubscriptionPurchaseAnalytics), FlashMessageLocation.Bottom).Show();
            }
            catch (Exception)
            {
                _inAppSubscriptionPurchaseAnalytics?.WithSubscriptionPurchased(false);
                FlashMessageFactory.CreateError(I18n.Dashboard.Get("subscriptionPurchaseFailedErrorMessage"), FlashMessageLocation.Bottom).Show();                
            }
            finally
            {
                _inAppSubscriptionPurchaseAnalytics?.SendAsync();
                ProgressBar(null);
                SetSubscriptionAsync().AsyncCall();
            }
        }

        void IHandle<UserSubscriptionUpdatedMessage>.Handle(UserSubscriptionUpdatedMessage message)
        {
            if (IsDestroyed() || message.CurrentUserSubscription == null)
                return;

            SetSubscription(message.CurrentUserSubscription);
        }        
    }
}
