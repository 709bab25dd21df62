/*
 * Calibration screen view: it builds a title bar with a close button and one centred status label,
 * and creates its CalibrationScreenController in Awake. SetStatus lets the controller replace the
 * label text each frame.
 */
using Sydenor.UI.Common;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Device
{
    public class CalibrationScreen : BaseScreen
    {
        public CalibrationScreenController Controller { get; private set; }
        private const int TitleHeight = 99;
        private DevicesTitleView titleView;
        private UILabel calibrationStatusLabel;

        protected override void Awake()
        {
            base.Awake();
            // Adding the controller in Awake lets callers reach it through Controller, for example
            // to call SetDevice, before its Start runs.
            Controller = AddComponent<CalibrationScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            CloseOnEscape = true; // Enable escape key

            titleView = Create<DevicesTitleView>(transform, "titleView");
            titleView.SetTitle(I18n.Settings.Get("devicesCalibrationScreenTitle"));
            titleView.CloseButtonAction = Close;
            titleView.Height = TitleHeight;

            calibrationStatusLabel = LabelFactory.Create(transform, 19, FontTypeFace.Proportional);
            calibrationStatusLabel.name = "calibrationStatusLabel";
            calibrationStatusLabel.Width = 500;
            calibrationStatusLabel.Height = 200;
            calibrationStatusLabel.Color = Colors.Black;
            calibrationStatusLabel.Alignment = TextAnchor.MiddleCenter;


            // Shows the screen title until the controller's first SetStatus call replaces it.
            calibrationStatusLabel.Text = I18n.Settings.Get("devicesCalibrationScreenTitle");
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            titleView.Width = Width;
            // The fixed 500 by 200 label is kept centred on the screen on every layout pass.
            calibrationStatusLabel.CenterX = Width * 0.5f;
            calibrationStatusLabel.CenterY = Height * 0.5f;
        }

        public void SetStatus(string statusText)
        {
            calibrationStatusLabel.Text = statusText;
        }
    }
}
