/*
 * Describes marketing dialog content as an immutable object: title, message, image, up to two
 * buttons and a close-button analytics id. Only the nested Builder can fill it, because the
 * property setters are private. The static factories build the three known dialogs from localized
 * text by chaining Builder calls and ending with Build. Anything a factory does not set stays
 * null, and IconMarketingDialog skips null buttons and null analytics ids.
 */
using System;
using Sydenor.Backend.User.Subscription.TrialExtension;
using Sydenor.UI.RemoteAnalytics.Model;
using Sydenor.UI.Localizations;
using PeldaRia.UI.Dialogs;

namespace Sydenor.UI.Dialog.Marketing
{
    public class BasicMarketingDialogViewModel : IMarketingDialogViewModel
    {
        /// <summary>
        /// This relative path is appended to the configured CDN base to form the image Uri. Both
        /// the limited access dialog and the returning user dialog use it.
        /// </summary>
        private const string BonusDialogImageUrl = "AppDialogImages/limited_access_dialog_picture.jpg";
        
        public string Title { get; private set; }
        public string Message { get; private set; }
        public Uri ImageUrl { get; private set; }
        public MarketingButtonViewModel PrimaryButton { get; private set; }
        public MarketingButtonViewModel SecondaryButton { get; private set; }
        public AnalyticsComponentButtonId CloseButtonAnalyticsId { get; private set; }

        /// <summary>
        /// The full variant: title, message, CDN image, an upgrade button with analytics, and an
        /// analytics id for the close button. It has no secondary button.
        /// </summary>
        public static BasicMarketingDialogViewModel CreateLimitedAccessDialog()
        {
            return new Builder()
                .WithTitle(I18n.Dashboard.Get("subscriptionLimitedAccessDialogSubscriptionExpired"))
                .WithMessage(I18n.Dashboard.Get("subscriptionLimitedAccessDialogMessage"))
                .WithImageUrl(Sydenor.Backend.Http.HttpUtils.CreateEndpointUri(
                    new Uri(Sydenor.Backend.Settings.AppConfig.CdnUrl), BonusDialogImageUrl
                ))
                .WithPrimaryButton(new MarketingButtonViewModel(title: I18n.Dashboard.Get("subscriptionButtonUpgradeText"), style: DialogActionStyle.Default, analyticId: new AnalyticsComponentButtonId(interactionId: "LimitedAccessDialog_BuyButton", uiId: "MarketingDialog_LimitedAccessDialog_BuyButton")))
                .WithAnalyticsCloseButton(new AnalyticsComponentButtonId(interactionId: "LimitedAccessDialog_CloseButton", uiId: "MarketingDialog_LimitedAccessDialog_CloseButton"))
                .Build();
        }
        
        /// <summary>
        /// Sets only the title: the success string when result.Success is true, otherwise the
        /// failure reason's localization. The continue button carries no analytics id, so it
        /// becomes a plain DialogAction.
        /// </summary>
        public static BasicMarketingDialogViewModel CreateExtendedTrialDialog(ExtendTrialApiGatewayOperationResult result)
        {
            return new Builder()
                .WithTitle(result.Success ? I18n.Dashboard.Get("extendedTrialDialogSuccessMessage") : result.FailureReason.ToLocalizationString())
                .WithPrimaryButton(new MarketingButtonViewModel(title: I18n.General.Get("continueButton"), style: DialogActionStyle.Default))
                .Build();
        }

        /// <summary>
        /// userName is passed as an argument to the localized message lookup. No close-button
        /// analytics id is set here.
        /// </summary>
        public static BasicMarketingDialogViewModel CreateReturningUserBonusDialog(string userName)
        {
            return new Builder()
                .WithTitle(I18n.Other.Get("returningUserBonusDialogTitle"))
                .WithMessage(I18n.Other.Get("returningUserBonusDialogMessage", userName))
                .WithImageUrl(Sydenor.Backend.Http.HttpUtils.CreateEndpointUri(
                    new Uri(Backend.Settings.AppConfig.CdnUrl), BonusDialogImageUrl
                ))
                .WithPrimaryButton(new MarketingButtonViewModel(title: I18n.Other.Get("returningUserBonusDialogPrimaryButtonTitle"), style: DialogActionStyle.Default, analyticId: new AnalyticsComponentButtonId(interactionId: "LimitedAccessDialog_BuyButton", uiId: "MarketingDialog_LimitedAccessDialog_BuyButton")))
                .Build();
        }

        /// <summary>
        /// Each With call overwrites its field and returns the same builder so calls can chain.
        /// Calling one twice keeps the last value.
        /// </summary>
        public class Builder
        {
            private string title;
            private string message;
            private Uri imageUrl;
            private MarketingButtonViewModel primaryButton;
            private MarketingButtonViewModel secondaryButton;
            private AnalyticsComponentButtonId closeButtonAnalyticsId;
            

            public Builder WithTitle(string title)
            {
                this.title = title;
                return this;
            }

            public Builder WithMessage(string message)
            {
                this.message = message;
                return this;
            }

            public Builder WithImageUrl(Uri imageUrl)
            {
                this.imageUrl = imageUrl;
                return this;
            }

            public Builder WithPrimaryButton(MarketingButtonViewModel primaryButton)
            {
                this.primaryButton = primaryButton;
                return this;
            }
            
            public Builder WithSecondaryButton(MarketingButtonViewModel secondaryButton)
            {
                this.secondaryButton = secondaryButton;
                return this;
            }
            
            public Builder WithAnalyticsCloseButton(AnalyticsComponentButtonId closeButtonAnalyticsId)
            {
                this.closeButtonAnalyticsId = closeButtonAnalyticsId;
                return this;
            }

            /// <summary>
            /// Copies the current field values into a new instance on each call, so one builder can
            /// produce several view models. Unset fields come out null.
            /// </summary>
            public BasicMarketingDialogViewModel Build()
            {
                return new BasicMarketingDialogViewModel
                {
                    Title = title,
                    Message = message,
                    ImageUrl = imageUrl,
                    PrimaryButton = primaryButton,
                    SecondaryButton = secondaryButton,
                    CloseButtonAnalyticsId = closeButtonAnalyticsId
                };
            }
        }
    }
}
