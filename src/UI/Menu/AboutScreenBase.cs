/*
 * Builds an about screen with two equal rounded columns: developer info, links, version and
 * optional update-check controls on the left, and customer-care contacts on the right. On iOS and
 * tvOS it adds a bottom strip with an account-deactivation link. Initialize creates every view
 * once; SetupSizes must run before any label is created or trimmed. LayoutChildren measures both
 * columns, gives both frames the larger height, then stacks each label below the one before it.
 * Update polls AboutScreenController every frame to toggle the update views, and
 * FillCustomerCareData fills in the contact values and asks for a new layout.
 */
using System;
using System.Globalization;
using Caliburn.Micro;
using PeldaRia.Configurations;
using Sydenor.Backend.Common.Misc.CustomerCare;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Title;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Menu
{
    /// <summary>
    /// Abstract base screen. Subclasses supply the title view through CreateTitleView and may
    /// override the sizes, the header, column and bottom layout, the link labels and navigation.
    /// </summary>
    public abstract class AboutScreenBase : BaseScreen
    {
        private const string SupportMail = "support@helpdesk.example";
        private const string SydenorLogoPath = "Images/sydenorLogoSmall";
        /// <summary>
        /// Lower bound for the column content height in UpdateBackgroundColumnsHeight, and the
        /// frame height used before the first layout pass.
        /// </summary>
        private const int MinTopFrameHeight = 406;

        /// <summary>
        /// Rounded frames that parent all left and right column content; both always get the same
        /// TopFramesWidth by TopFramesHeight size.
        /// </summary>
        protected UIView mainInfoBackgroundLeft;
        protected UIView mainInfoBackgroundRight;

        protected TitleViewBase title;
        protected UIImage logo;

        private UILabel developedTitleLabel;
        private UILabel companyLabel;
        private UILabel moreInfoTitleLabel;
        protected UILabel moreInfoLinkLabel;
        private UILabel versionTitleLabel;
        private UILabel versionLabel;
        private Button linkButton;

        /// <summary>
        /// The update-related views below are only created when controller.UpdateSupported is true
        /// and stay null otherwise, so every use of them checks that flag first.
        /// </summary>
        protected UIButton checkForUpdateButton;
        private UIRect updateCheckInProgress;
        private UIRect waitingIndicatorPlaceholder;
        private UIWaitingIndicatorView waitingIndicator;
        private UILabel updateCheckInProgressLabel;

        private UILabel upToDateLabel;
        private UIRect newVersionAvailable;
        protected UIButton updateButton;
        private UILabel newVersionLabel;

        private UILabel thirdPartyLibrariesLabel;
        protected UILabel thirdPartyLinkLabel;
        private Button thirdPartyButton;

        private UILabel customerCareLabel;
        private UILabel phoneWhatsAppDescriptionLabel;
        private UILabel phoneWhatAppNumberLabel;
        private UILabel phonesDescriptionLabel;
        private UILabel phonesNumber1Label;
        private UILabel phonesNumber2Label;
        private UILabel workingDaysLabel;
        private UILabel openingHoursDescriptionLabel;
        private UILabel openingHoursValuesLabel;
        private UILabel mailDescriptionLabel;
        protected UILabel mailValueLabel;
        /// <summary>
        /// Stays null unless the build is iOS or tvOS; LayoutDeactivateAccountBackground and
        /// CreateDeactivateAccountLinkLabel check for that.
        /// </summary>
        protected UIView deactivateAccountBackground;
        protected UILabel deactivateAccountButton;

        protected abstract TitleViewBase CreateTitleView();

        protected AboutScreenController controller;
        protected UINavigation navigation;
        private IBuildConfig buildConfig;

        /// <summary>
        /// Spacing and font sizes are zero until SetupSizes assigns them; subclasses may assign
        /// other values by overriding it.
        /// </summary>
        protected int spacing;
        protected int halfSpacing;
        protected int viewTitleSize;
        protected int regularSize;
        protected int largeSize;

        protected int sp8;
        protected int sp16;
        protected int sp22;
        protected int sp24;
        protected int sp32;
        protected int sp40;
        protected int sp112;
        /// <summary>
        /// Recomputed on every LayoutChildren pass from the measured column heights.
        /// </summary>
        protected int TopFramesWidth;
        protected int TopFramesHeight;
        protected int BottomFrameHeight;
        protected float contentWidth;

        protected virtual int DefaultViewHeight => 390;

        protected override void Awake()
        {
            base.Awake();

            // Initialize and Update read the controller, and SetupNavigation uses navigation, so
            // both components are added here.
            controller = AddComponent<AboutScreenController>();
            navigation = AddComponent<UINavigation>();
            // Resolved through the Caliburn.Micro IoC container; Initialize uses it to decide
            // whether the deactivate-account strip exists.
            buildConfig = IoC.Get<IBuildConfig>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            // Sizes must be set before any label is created, because LabelFactory.Create and
            // TrimSize use regularSize, viewTitleSize and contentWidth.
            CreateBackgroundImage();
            CloseOnEscape = true;

            SetupSizes();

            // The abstract factory lets each subclass choose its header. The close button it
            // exposes is also the default navigation target in SetupNavigation.
            title = CreateTitleView();
            title.CloseButtonAction = Close;
            title.SetTitle(I18n.Other.Get("menuAbout"));

            logo = UIRect.Create<UIImage>(transform, "logo");
            logo.Size = new Vector2(140, 20);
            logo.Sprite = Resources.Load<Sprite>(SydenorLogoPath);

            CreateLeftContent();
            CreateRightContent();

            // Only iOS and tvOS builds get the deactivate-account strip. On other platforms
            // deactivateAccountBackground and deactivateAccountButton stay null.
            if (buildConfig.IsIOs || buildConfig.IsTvOs)
            {
                deactivateAccountBackground = CreateBackground("deactivateAccountBackground");
                deactivateAccountButton = LabelFactory.Create(deactivateAccountBackground.transform, regularSize, Fonts.WorkSansBold);
                deactivateAccountButton.name = "deactivateAccountButton";
                deactivateAccountButton.Color = Colors.White50;
                CreateDeactivateAccountLinkLabel();
                deactivateAccountButton.TrimSize(contentWidth);
            }

            // Navigation is built last so the title's close button already exists when it is
            // registered.
            SetupNavigation();
        }

        protected virtual void SetupSizes()
        {
            halfSpacing = 12;
            spacing = 24;
            viewTitleSize = 25;
            regularSize = 16;
            largeSize = 19;

            sp8 = 8;
            sp16 = 16;
            sp22 = 22;
            sp24 = 24;
            sp32 = 32;
            sp40 = 40;
            sp112 = 112;

            TopFramesWidth = 420;
            TopFramesHeight = MinTopFrameHeight;
            BottomFrameHeight = 56;

            // Maximum label width inside a column. With the default 420 this gives 392, which
            // leaves 14 units on each side.
            contentWidth = TopFramesWidth - 28;
        }

        /// <summary>
        /// The number and opening-hours labels are created empty here; FillCustomerCareData fills
        /// them later.
        /// </summary>
        private void CreateRightContent()
        {
            mainInfoBackgroundRight = CreateBackground("mainInfoBackgroundRight");

            customerCareLabel = LabelFactory.Create(mainInfoBackgroundRight.transform, viewTitleSize, Fonts.WorkSansBlack);
            customerCareLabel.name = "customerCareLabel";
            customerCareLabel.Color = Colors.White;
            customerCareLabel.Text = I18n.Other.Get("aboutCustomerCare");
            customerCareLabel.TrimSize(contentWidth);

            phoneWhatsAppDescriptionLabel = LabelFactory.Create(mainInfoBackgroundRight.transform, regularSize, Fonts.WorkSansBold);
            phoneWhatsAppDescriptionLabel.name = "phoneWhatsAppDescriptionLabel";
            phoneWhatsAppDescriptionLabel.Color = Colors.White;
            phoneWhatsAppDescriptionLabel.Text = I18n.Other.Get("aboutPhoneWhatsUp");
            phoneWhatsAppDescriptionLabel.TrimSize(contentWidth);
            phoneWhatAppNumberLabel = LabelFactory.Create(mainInfoBackgroundRight.transform, largeSize, Fonts.WorkSansBlack);
            phoneWhatAppNumberLabel.name = "phoneWhatAppNumberLabel";
            phoneWhatAppNumberLabel.Color = Colors.White;
            phoneWhatAppNumberLabel.TrimSize(contentWidth);
            phonesDescriptionLabel = LabelFactory.Create(mainInfoBackgroundRight.transform, regularSize, Fonts.WorkSansBold);
            phonesDescriptionLabel.name = "phonesDescriptionLabel";
            phonesDescriptionLabel.Color = Colors.White;
            phonesDescriptionLabel.Text = I18n.Other.Get("aboutPhones");
            phonesDescriptionLabel.TrimSize(contentWidth);
            phonesNumber1Label = LabelFactory.Create(mainInfoBackgroundRight.transform, largeSize, Fonts.WorkSansBlack);
            phonesNumber1Label.name = "phonesNumber1Label";
            phonesNumber1Label.Color = Colors.White;
            phonesNumber1Label.TrimSize(contentWidth);
            phonesNumber2Label = LabelFactory.Create(mainInfoBackgroundRight.transform, largeSize, Fonts.WorkSansBlack);
            phonesNumber2Label.name = "phonesNumber2Label";
            phonesNumber2Label.Color = Colors.White;
            phonesNumber2Label.TrimSize(contentWidth);

            openingHoursDescriptionLabel = LabelFactory.Create(mainInfoBackgroundRight.transform, regularSize, Fonts.WorkSansBold);
            openingHoursDescriptionLabel.name = "openingHoursDescriptionLabel";
            openingHoursDescriptionLabel.Color = Colors.White;
            openingHoursDescriptionLabel.Text = I18n.Other.Get("aboutOpeningHours");
            openingHoursDescriptionLabel.TrimSize(contentWidth);
            workingDaysLabel = LabelFactory.Create(mainInfoBackgroundRight.transform, largeSize, Fonts.WorkSansBlack);
            workingDaysLabel.name = "workingDaysLabel";
            workingDaysLabel.Color = Colors.White;
            workingDaysLabel.Text = I18n.Other.Get("aboutOpeningDaysFromTo");
            workingDaysLabel.TrimSize(contentWidth);
            openingHoursValuesLabel = LabelFactory.Create(mainInfoBackgroundRight.transform, largeSize, Fonts.WorkSansBlack);
            openingHoursValuesLabel.name = "openingHoursValuesLabel";
            openingHoursValuesLabel.Color = Colors.White;
            openingHoursValuesLabel.TrimSize(contentWidth);

            mailDescriptionLabel = LabelFactory.Create(mainInfoBackgroundRight.transform, regularSize, Fonts.WorkSansBold);
            mailDescriptionLabel.name = "mailDescriptionLabel";
            mailDescriptionLabel.Color = Colors.White;
            mailDescriptionLabel.Text = I18n.Other.Get("aboutMailTo");
            mailDescriptionLabel.TrimSize(contentWidth);
            mailValueLabel = LabelFactory.Create(mainInfoBackgroundRight.transform, regularSize, Fonts.WorkSansBold);
            mailValueLabel.name = "mailValueLabel";
            mailValueLabel.Color = Colors.White40;
            mailValueLabel.Text = SupportMail;
            mailValueLabel.TrimSize(contentWidth);

            // Provisional size; UpdateBackgroundColumnsHeight replaces the height on each layout
            // pass.
            mainInfoBackgroundRight.Size = new Vector2(TopFramesWidth, TopFramesHeight);
        }

        /// <summary>
        /// The top offset centres the content block vertically in the frame. For example, if the
        /// right column is 430 tall and the left column shorter, TopFramesHeight becomes 430 + 48 =
        /// 478 and the first label starts at (478 - 430) / 2 = 24. Each later label hangs below the
        /// previous one's Bottom, with the same gaps that GetRightColumnHeight adds up.
        /// </summary>
        private void LayoutRight(float contentHeight)
        {
            customerCareLabel.Layout(0.5f, 0f, 0.5f, 0f, 0, (TopFramesHeight - contentHeight) / 2);
            phoneWhatsAppDescriptionLabel.Layout(0.5f, 0f, 0.5f, 0f, 0, customerCareLabel.Bottom + sp24);
            phoneWhatAppNumberLabel.Layout(0.5f, 0f, 0.5f, 0f, 0, phoneWhatsAppDescriptionLabel.Bottom + sp8);
            phonesDescriptionLabel.Layout(0.5f, 0f, 0.5f, 0f, 0, phoneWhatAppNumberLabel.Bottom + sp24);
            phonesNumber1Label.Layout(0.5f, 0f, 0.5f, 0f, 0, phonesDescriptionLabel.Bottom + sp8);
            phonesNumber2Label.Layout(0.5f, 0f, 0.5f, 0f, 0, phonesNumber1Label.Bottom + sp8);
            openingHoursDescriptionLabel.Layout(0.5f, 0f, 0.5f, 0f, 0, phonesNumber2Label.Bottom + sp24);
            workingDaysLabel.Layout(0.5f, 0f, 0.5f, 0f, 0, openingHoursDescriptionLabel.Bottom + sp8);
            openingHoursValuesLabel.Layout(0.5f, 0f, 0.5f, 0f, 0, workingDaysLabel.Bottom + sp8);
            mailDescriptionLabel.Layout(0.5f, 0f, 0.5f, 0f, 0, openingHoursValuesLabel.Bottom + sp24);
            mailValueLabel.Layout(0.5f, 0f, 0.5f, 0f, 0, mailDescriptionLabel.Bottom + sp8);
        }

        private void CreateLeftContent()
        {
            mainInfoBackgroundLeft = CreateBackground("mainInfoBackgroundLeft");

            developedTitleLabel = LabelFactory.Create(mainInfoBackgroundLeft.transform, viewTitleSize, Fonts.WorkSansBlack);
            developedTitleLabel.name = "developedTitleLabel";
            developedTitleLabel.Color = Colors.White;
            developedTitleLabel.Text = I18n.Other.Get("aboutDevelopedByTitle");
            developedTitleLabel.TrimSize(contentWidth);

            versionTitleLabel = LabelFactory.Create(mainInfoBackgroundLeft.transform, viewTitleSize, Fonts.WorkSansBlack);
            versionTitleLabel.name = "versionTitleLabel";
            versionTitleLabel.Color = Colors.White;
            versionTitleLabel.Text = I18n.Other.Get("aboutVersionNumberTitle");
            versionTitleLabel.TrimSize(contentWidth);

            companyLabel = LabelFactory.Create(mainInfoBackgroundLeft.transform, regularSize, Fonts.WorkSansBold);
            companyLabel.name = "companyLabel";
            companyLabel.Color = Colors.White;
            companyLabel.Text = I18n.Other.Get("aboutCompanyLabel");
            // Wrapping lets long localized texts break into several lines within contentWidth,
            // which makes the label taller. GetLeftColumnHeight picks that height up.
            companyLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            companyLabel.TrimSize(contentWidth);

            moreInfoTitleLabel = LabelFactory.Create(mainInfoBackgroundLeft.transform, regularSize, Fonts.WorkSansBold);
            moreInfoTitleLabel.Color = Colors.White;
            moreInfoTitleLabel.Text = I18n.Other.Get("aboutMoreInfoTitle");
            moreInfoTitleLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            moreInfoTitleLabel.TrimSize(contentWidth);

            moreInfoLinkLabel = LabelFactory.Create(mainInfoBackgroundLeft.transform, regularSize, Fonts.WorkSansBold);
            moreInfoLinkLabel.Color = Colors.White50;
            moreInfoLinkLabel.Text = I18n.Other.Get("aboutMoreInfoLink");
            moreInfoLinkLabel.TrimSize(contentWidth);
            // The text graphic must accept raycasts so the Unity Button added below can receive
            // clicks.
            moreInfoLinkLabel.TextComponent.raycastTarget = true;

            // The click handler is only attached when BuildConfig.IsLorvavoApp is false. The hover
            // pointer is added either way.
            if (!controller.BuildConfig.IsLorvavoApp)
            {
                linkButton = moreInfoLinkLabel.AddComponent<Button>();
                linkButton.onClick.AddListener(AboutScreenController.OpenSydenorWeb);
            }

            moreInfoLinkLabel.AddComponent<MouseOverPointer>();

            thirdPartyLibrariesLabel = LabelFactory.Create(mainInfoBackgroundLeft.transform, regularSize, Fonts.WorkSansBold);
            thirdPartyLibrariesLabel.Color = Colors.White;
            thirdPartyLibrariesLabel.Text = I18n.Other.Get("aboutThirdPartyTitle");
            thirdPartyLibrariesLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            thirdPartyLibrariesLabel.TrimSize(contentWidth);
            thirdPartyLinkLabel = LabelFactory.Create(mainInfoBackgroundLeft.transform, regularSize, Fonts.WorkSansBold);
            thirdPartyLinkLabel.name = "thirdPartyLinkLabel";
            thirdPartyLinkLabel.Color = Colors.White50;
            CreateThirdPartyLinkLabel();

            versionLabel = LabelFactory.Create(mainInfoBackgroundLeft.transform, regularSize, Fonts.WorkSansBlack);
            versionLabel.name = "versionLabel";
            versionLabel.Color = Colors.White;
            versionLabel.Text = controller.Version;
            versionLabel.TrimSize(contentWidth);

            // All update-check views share one slot under versionLabel; Update switches their
            // visibility from the controller's state.
            if (controller.UpdateSupported)
            {
                checkForUpdateButton = ButtonFactory.CreateGreen(mainInfoBackgroundLeft.transform,
                    I18n.Other.Get("aboutCheckForUpdateButton"), size: ButtonSize.Plain);
                checkForUpdateButton.name = "checkForUpdateButton";
                checkForUpdateButton.OnClick.AddListener(controller.ForceCheckForUpdate);

                updateCheckInProgress = UIRect.Create<UIRect>(mainInfoBackgroundLeft.transform, "updateCheckInProgress");
                updateCheckInProgress.Size = new Vector2(mainInfoBackgroundLeft.Width, 44);
                waitingIndicatorPlaceholder = UIRect.Create<UIRect>(updateCheckInProgress.transform, "waitingIndicatorPlaceholder");
                waitingIndicatorPlaceholder.Size = new Vector2(33, 33);
                // Created without a parent here and bound to the placeholder through SetTarget, so
                // it is drawn where the 33 by 33 placeholder sits.
                waitingIndicator = UIRect.Create<UIWaitingIndicatorView>("waitingIndicator");
                waitingIndicator.SetTarget(waitingIndicatorPlaceholder);
                waitingIndicator.BackgroundColor = Colors.White0;
                waitingIndicator.Show();

                updateCheckInProgressLabel = LabelFactory.Create(updateCheckInProgress.transform, regularSize, Fonts.WorkSansBold);
                updateCheckInProgressLabel.name = "updateCheckInProgressLabel";
                updateCheckInProgressLabel.Text = I18n.Other.Get("aboutCheckForUpdateLabel");

                upToDateLabel = LabelFactory.Create(mainInfoBackgroundLeft.transform, largeSize, Fonts.WorkSansBlack);
                upToDateLabel.name = "upToDateLabel";
                upToDateLabel.Text = I18n.Other.Get("aboutApplicationUpToDateLabel");
                upToDateLabel.Color = Colors.White;
                upToDateLabel.TrimSize(contentWidth);

                newVersionAvailable = UIRect.Create<UIRect>(mainInfoBackgroundLeft.transform);
                newVersionAvailable.name = "newVersionAvailable";
                newVersionAvailable.Size = new Vector2(mainInfoBackgroundLeft.Width, 44);
                newVersionLabel = LabelFactory.Create(newVersionAvailable.transform, regularSize, Fonts.WorkSansBold);
                newVersionLabel.name = "newVersionLabel";
                newVersionLabel.Color = Colors.White;
                newVersionLabel.Text = I18n.Other.Get("aboutNewVersionAvailableLabel");
                // Trimmed to its natural width with no limit. LayoutLeft trims it again before
                // sizing the newVersionAvailable block from it.
                newVersionLabel.TrimSize();
                updateButton = ButtonFactory.CreateGreen(newVersionAvailable.transform,
                    I18n.General.Get("updateButton"), size: ButtonSize.Plain);
                updateButton.name = "updateButton";
                updateButton.SetPreferredWidth();
                updateButton.OnClick.AddListener(controller.OpenUpdateScreenOrStore);
            }

            mainInfoBackgroundLeft.Size = new Vector2(TopFramesWidth, TopFramesHeight);
        }

        /// <summary>
        /// Uses the same centring rule as LayoutRight. The vertical gaps (sp24, sp16, none, sp16,
        /// none, sp40, sp16) must stay in step with GetLeftColumnHeight, or the content will no
        /// longer be centred.
        /// </summary>
        private void LayoutLeft(float contentHeight)
        {
            developedTitleLabel.Layout(0.5f, 0f, 0.5f, 0f, 0, (TopFramesHeight - contentHeight) / 2);
            companyLabel.Layout(0.5f, 0f, 0.5f, 0f, 0, developedTitleLabel.Bottom + sp24);
            moreInfoTitleLabel.Layout(0.5f, 0f, 0.5f, 0f, 0, companyLabel.Bottom + sp16);
            moreInfoLinkLabel.Layout(0.5f, 0f, 0.5f, 0f, 0, moreInfoTitleLabel.Bottom);
            thirdPartyLibrariesLabel.Layout(0.5f, 0f, 0.5f, 0f, 0, moreInfoLinkLabel.Bottom + sp16);
            thirdPartyLinkLabel.Layout(0.5f, 0f, 0.5f, 0f, 0, thirdPartyLibrariesLabel.Bottom);

            versionTitleLabel.Layout(0.5f, 0f, 0.5f, 0f, 0, thirdPartyLinkLabel.Bottom + sp40);
            versionLabel.Layout(0.5f, 0f, 0.5f, 0f, 0, versionTitleLabel.Bottom + sp16);

            if (controller.UpdateSupported)
            {
                updateCheckInProgressLabel.TrimSize();
                newVersionLabel.TrimSize();

                // The block wraps the label and the button. For example, with a 20-tall label and
                // a 44-tall button the block is 44 + 8 + 20 = 72 tall, and both children are
                // centred horizontally within it.
                newVersionAvailable.Size = new Vector2(Mathf.Max(updateButton.Width, newVersionLabel.Width), updateButton.Height + sp8 + newVersionLabel.Height);
                newVersionLabel.Top = 0;
                newVersionLabel.CenterX = newVersionAvailable.Width * 0.5f;
                updateButton.Top = newVersionLabel.Bottom;
                updateButton.CenterX = newVersionAvailable.Width * 0.5f;

                // The row width is the spinner placeholder (33) plus an 8 gap plus the label
                // width. The label sits just right of the spinner, centred on it vertically.
                updateCheckInProgress.Size = new Vector2(waitingIndicatorPlaceholder.Width + sp8 + updateCheckInProgressLabel.Width, 40);
                updateCheckInProgressLabel.Left = waitingIndicatorPlaceholder.Right + sp8;
                updateCheckInProgressLabel.CenterY = waitingIndicatorPlaceholder.CenterY;

                // These four views overlap in one slot below the version label, with slightly
                // different top offsets. Only the active ones are visible.
                checkForUpdateButton.Layout(0.5f, 0f, 0.5f, 0f, 0, versionLabel.Bottom + sp16);
                upToDateLabel.Layout(1f, 0f, 1f, 0f, 0, versionLabel.Bottom + sp22);
                newVersionAvailable.Layout(0.5f, 0f, 0.5f, 0f, 0, versionLabel.Bottom + sp8);
                updateCheckInProgress.Layout(0.5f, 0f, 0.5f, 0f, 0, versionLabel.Bottom + sp22);
            }
        }

        /// <summary>
        /// Called from CreateLeftContent right after thirdPartyLinkLabel is created. An override
        /// must keep the label trimmed, because GetLeftColumnHeight reads its height.
        /// </summary>
        protected virtual void CreateThirdPartyLinkLabel()
        {
            thirdPartyLinkLabel.Text = "https://help.example/third-party";
            thirdPartyLinkLabel.TrimSize(contentWidth);
            thirdPartyLinkLabel.TextComponent.raycastTarget = true;
            thirdPartyButton = thirdPartyLinkLabel.AddComponent<Button>();
            thirdPartyButton.onClick.AddListener(AboutScreenController.OpenThirdPartyLibraries);
            thirdPartyLinkLabel.AddComponent<MouseOverPointer>();
        }

        /// <summary>
        /// The base class only calls this after creating the button on iOS or tvOS; the guard makes
        /// any other call a no-op.
        /// </summary>
        protected virtual void CreateDeactivateAccountLinkLabel()
        {
            if (deactivateAccountButton == null)
            {
                return;
            }

            deactivateAccountButton.Text = I18n.Other.Get("aboutDeactivateAccount");
            deactivateAccountButton.TrimSize(contentWidth);
            deactivateAccountButton.TextComponent.raycastTarget = true;
            var button = deactivateAccountButton.AddComponent<Button>();
            button.onClick.AddListener(controller.OpenDeactivateAccountUrl);
            deactivateAccountButton.AddComponent<MouseOverPointer>();
        }

        /// <summary>
        /// Runs every frame. It returns early when updates are unsupported, because the update
        /// views were never created.
        /// </summary>
        protected override void Update()
        {
            base.Update();

            if (!controller.UpdateSupported)
            {
                return;
            }

            // The previous visibility is captured so navigation is rebuilt only when the check
            // button or the new-version block actually appears or disappears, not on every frame.
            bool previousState = checkForUpdateButton.Active;
            checkForUpdateButton.Active = controller.UpdateSupported && !controller.UpdateCheckInProgress && !controller.UpdateDownloaded;
            CheckUpdateNavigation(previousState, checkForUpdateButton.Active);

            updateCheckInProgress.Active = controller.UpdateCheckInProgress;
            // Both result views need UpdateDownloaded. IsApplicationUpToDate then decides between
            // the up-to-date label and the update button block.
            upToDateLabel.Active = controller.IsApplicationUpToDate && controller.UpdateDownloaded;
            previousState = newVersionAvailable.Active;
            newVersionAvailable.Active = !controller.IsApplicationUpToDate && controller.UpdateDownloaded;
            CheckUpdateNavigation(previousState, newVersionAvailable.Active);
        }

        /// <summary>
        /// Rebuilds navigation only when the visibility changed, so the focus topology matches
        /// which buttons are shown.
        /// </summary>
        private void CheckUpdateNavigation(bool wasActive, bool isActive)
        {
            if (wasActive == isActive)
            {
                return;
            }

            SetupNavigation();
        }

        /// <summary>
        /// Each frame is parented to the screen itself and drawn as a translucent white rounded
        /// rectangle with a radius of 16.
        /// </summary>
        private UIView CreateBackground(string gaName)
        {
            var background = UIRect.Create<UIView>(transform, gaName);
            background.SetCornerRadius(16);
            background.BackgroundColor = Colors.White8;
            return background;
        }

        /// <summary>
        /// The order matters. Heights are measured first, then the frames are resized and placed,
        /// then labels are positioned using the new TopFramesHeight. The bottom strip comes last
        /// because it reads mainInfoBackgroundLeft.Bottom.
        /// </summary>
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            LayoutHeader();

            int leftHeight = GetLeftColumnHeight();
            int rightHeight = GetRightColumnHeight();
            UpdateBackgroundColumnsHeight(leftHeight, rightHeight);

            LayoutBackgroundColumns();
            LayoutLeft(leftHeight);
            LayoutRight(rightHeight);
            LayoutDeactivateAccountBackground();
        }

        protected virtual void LayoutHeader()
        {
            // The title spans the full screen width at a fixed height of 32 along the top edge,
            // and the logo sits sp112 below the top.
            title.Size = new Vector2(Width, 32);
            title.Layout(0.5f, 0f, 0.5f, 0f, 0, 0);
            logo.Layout(0.5f, 0f, 0.5f, 0f, 0, sp112);
        }

        protected virtual void UpdateBackgroundColumnsHeight(int leftHeight, int rightHeight)
        {
            // Both frames take the taller column's height, but at least MinTopFrameHeight, plus
            // one spacing above and below. For example, columns of 380 and 390 give max(380, 390,
            // 406) + 48 = 454.
            float targetTopFrameHeight = Mathf.Max(leftHeight, rightHeight, MinTopFrameHeight);
            TopFramesHeight = Mathf.RoundToInt(targetTopFrameHeight + spacing + spacing);
            mainInfoBackgroundLeft.Size = new Vector2(TopFramesWidth, TopFramesHeight);
            mainInfoBackgroundRight.Size = new Vector2(TopFramesWidth, TopFramesHeight);
        }

        protected virtual void LayoutBackgroundColumns()
        {
            // Anchoring sets the vertical position under the logo. Then Right and Left pull the
            // two frames to either side of the screen centre, halfSpacing away from it. With Width
            // 1000 the left frame ends at 488 and the right one starts at 512, leaving a
            // spacing-wide gap.
            mainInfoBackgroundLeft.Layout(0.5f, 0f, 1.0f, 0f, 0, logo.Bottom + sp40);
            mainInfoBackgroundLeft.Right = Width * 0.5f - halfSpacing;
            mainInfoBackgroundRight.Layout(0.5f, 0f, 0f, 0f, 0, logo.Bottom + sp40);
            mainInfoBackgroundRight.Left = Width * 0.5f + halfSpacing;
        }

        protected virtual void LayoutDeactivateAccountBackground()
        {
            if (deactivateAccountBackground != null)
            {
                deactivateAccountBackground.Height = BottomFrameHeight;
                // The strip spans both frames and the gap between them: 420 * 2 + 24 = 864 with
                // the default sizes. It sits one spacing below the columns, and the link is
                // centred inside it.
                deactivateAccountBackground.Width = TopFramesWidth * 2 + spacing;
                deactivateAccountBackground.Top = mainInfoBackgroundLeft.Bottom + spacing;
                deactivateAccountBackground.CenterX = Width * 0.5f;
                deactivateAccountButton.Center = deactivateAccountBackground.Size / 2.0f;
            }
        }

        /// <summary>
        /// Does nothing while the navigation component is disabled. Otherwise it clears all entries
        /// and registers only the title's close button as the default focus. UpdateTopology must
        /// follow the additions.
        /// </summary>
        protected virtual void SetupNavigation()
        {
            if (!navigation.enabled)
            {
                return;
            }

            navigation.Clear();

            navigation.Default = navigation.Add(title.CloseButton.ButtonComponent);

            navigation.UpdateTopology();
        }

        /// <summary>
        /// Expects WhatsApp to hold at least one entry and Phone at least two; only the first of
        /// each is shown, plus the second phone number. Each label is re-trimmed because its text
        /// length changes its size.
        /// </summary>
        public void FillCustomerCareData(CustomerCareContactData customerCareData)
        {
            phoneWhatAppNumberLabel.Text = customerCareData.WhatsApp[0];
            phoneWhatAppNumberLabel.TrimSize(contentWidth);

            phonesNumber1Label.Text = customerCareData.Phone[0];
            phonesNumber1Label.TrimSize(contentWidth);
            phonesNumber2Label.Text = customerCareData.Phone[1];
            phonesNumber2Label.TrimSize(contentWidth);

            // Day names and the time format follow the current UI language. For example, Monday to
            // Friday in English gives "Monday – Friday".
            var culture = CultureInfo.CreateSpecificCulture(I18n.Instance.Lang);

            string dayFrom = culture.DateTimeFormat.GetDayName(customerCareData.DayFrom);
            string dayTo = culture.DateTimeFormat.GetDayName(customerCareData.DayTo);
            workingDaysLabel.Text = dayFrom + " – " + dayTo;
            workingDaysLabel.TrimSize(contentWidth);

            DateTime? startTime = customerCareData.GetLocalTimeFrom();
            DateTime? endTime = customerCareData.GetLocalTimeTo();

            // If either opening time is missing, the method returns here. The hours label keeps
            // its previous text, and the relayout flag below is not set.
            if (!startTime.HasValue || !endTime.HasValue)
                return;

            // The "t" pattern is the culture's short time format, for example "9:00 AM" in en-US
            // or "09:00" in de-DE.
            openingHoursValuesLabel.Text = startTime.Value.ToString("t", culture) + " – " + endTime.Value.ToString("t", culture);
            openingHoursValuesLabel.TrimSize(contentWidth);

            NeedsLayoutChildren = true; // have to re-layout after content changed size
        }

        /// <summary>
        /// Adds the exact label heights and gaps that LayoutLeft stacks, plus the update-row height
        /// when updates are supported. The total is rounded to an int for
        /// UpdateBackgroundColumnsHeight.
        /// </summary>
        private int GetLeftColumnHeight()
        {
            return Mathf.RoundToInt(developedTitleLabel.Height + sp24 + companyLabel.Height + sp16 + moreInfoTitleLabel.Height
                + moreInfoLinkLabel.Height + sp16 + thirdPartyLibrariesLabel.Height + thirdPartyLinkLabel.Height + sp40
                + versionTitleLabel.Height + sp16 + versionLabel.Height + (controller.UpdateSupported ? updateCheckInProgress.Height : 0));
        }

        /// <summary>
        /// Adds up all right-column labels with the same gap total that LayoutRight uses, four sp24
        /// and six sp8, though the terms are listed in a different order.
        /// </summary>
        private int GetRightColumnHeight()
        {
            return Mathf.RoundToInt(customerCareLabel.Height + sp24 + phoneWhatsAppDescriptionLabel.Height + sp8
                + phoneWhatAppNumberLabel.Height + sp24 + openingHoursDescriptionLabel.Height + sp8 + phonesDescriptionLabel.Height + sp24
                + phonesNumber1Label.Height + sp8 + phonesNumber2Label.Height + sp8 + workingDaysLabel.Height
                + sp8 + openingHoursValuesLabel.Height + sp24 + mailDescriptionLabel.Height + sp8 + mailValueLabel.Height);
        }
    }
}
