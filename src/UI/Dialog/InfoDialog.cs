/*
 * Shows a fixed-size modal message dialog with a title, a description and one OK button that hides
 * the dialog by default. Subclasses supply the text through the two abstract getters, which
 * Initialize reads once. Later text changes go through TitleText and DescriptionText.
 */
using PeldaRia.UI;
using Sydenor.UI.Factories;
using UnityEngine;

namespace Sydenor.UI.Dialog
{
    public abstract class InfoDialog : BaseDialog
    {
        private const int width = 368;
        private const int height = 190;
        private const int titleHeight = 36;
        private const int descriptionHeight = 100;
        
        private UILabel titleLabel;
        private UILabel descriptionLabel;

        /// <summary>
        /// Reads and writes the label directly, so it throws until Initialize has created
        /// titleLabel.
        /// </summary>
        public string TitleText
        {
            get => titleLabel.Text;
            set => titleLabel.Text = value;
        }

        public string DescriptionText
        {
            get => descriptionLabel.Text;
            set => descriptionLabel.Text = value;
        }

        protected abstract string GetTitleText();
        protected abstract string GetDescriptionText();


        protected override UIButton CreateMainButton(Transform parent)
        {
            return ButtonFactory.CreateGreen(parent, I18n.General.Get("okButton"));
        }

        protected override Vector2 GetDialogSize()
        {
            return new Vector2(width, height);
        }

        protected override void Initialize()
        {
            base.Initialize();

            // Both labels start white here, and SetDialogColors switches them to black whenever
            // Modal is true.
            titleLabel = LabelFactory.Create(transform, GetTitleText(), 19);
            titleLabel.Color = Colors.White;
            titleLabel.Size = new Vector2(width, titleHeight);
            descriptionLabel = LabelFactory.Create(transform, GetDescriptionText(), 16);
            descriptionLabel.Color = Colors.White;
            // The description is 20 narrower than the dialog, so 368 - 20 = 348, which leaves a
            // margin around it.
            descriptionLabel.Size = new Vector2(width - 20, descriptionHeight);
            
            MainButton = CreateMainButton(transform);
            // The lambda reads MainButtonClickAction at click time, so replacing the action after
            // Initialize still takes effect.
            MainButton.OnClick.AddListener(() => MainButtonClickAction?.Invoke());

            Modal = true;

            MainButtonClickAction = Hide;
        }
        
        protected override void SetDialogColors()
        {
            base.SetDialogColors();
            // The null checks let this run before Initialize has created the labels.
            if (titleLabel != null)
                titleLabel.Color = Modal ? Colors.Black : Colors.White;
            if (descriptionLabel != null)
                descriptionLabel.Color = Modal ? Colors.Black : Colors.White;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            titleLabel.Layout(0.5f, 0, 0.5f, 0, 0, 0, 0, 0);
            // titleHeight is passed as an offset so the description sits below the 36-high title
            // band.
            descriptionLabel.Layout(0.5f, 0, 0.5f, 0, 0, titleHeight, 0, 0);
            MainButton.Layout(0.5f, 1, 0.5f, 1, 0, 0, 0, 10);
        }
    }
}
