/*
 * Provides a base for dialogs with a title and up to two buttons. Subclasses decide whether each
 * button exists by returning a button or null from the factory methods. Each button ignores clicks
 * unless the dialog is on top, and otherwise hides the dialog before running its action.
 * LayoutChildren uses one arrangement when both buttons exist and a centered one when only one
 * does.
 */
using System;
using PeldaRia.UI;
using Sydenor.UI.Factories;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Dialog
{
    public abstract class TwoButtonDialog : BaseDialog
    {
        protected const int DefaultTitleHeight = 36;

        protected UILabel dialogTitleLabel;

        public UIButton RightButton;
        public Action RightButtonClickAction { get; set; }

        /// <summary>
        /// May return null to leave out the right button, and every later use checks for that.
        /// </summary>
        protected abstract UIButton CreateRightButton(Transform parent);
        protected abstract string GetDialogTitle();

        protected override void Initialize()
        {
            base.Initialize();

            dialogTitleLabel = LabelFactory.Create(transform, GetDialogTitle(), 16);
            dialogTitleLabel.name = nameof(dialogTitleLabel);
            // Truncate cuts off title text that does not fit the height from GetDialogTitleSize.
            dialogTitleLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            dialogTitleLabel.Size = GetDialogTitleSize();

            MainButton = CreateMainButton(transform);
            if (MainButton != null)
            {
                MainButton.name = "MainButton";
                MainButton.OnClick.AddListener(() =>
                {
                    // Clicks on a dialog covered by another are dropped. Hide runs before the
                    // callback, so the callback sees the dialog already hidden.
                    if (!IsOnTop())
                        return;

                    Hide();
                    MainButtonClickAction?.Invoke();
                });
            }

            RightButton = CreateRightButton(transform);
            if (RightButton != null)
            {
                RightButton.name = "RightButton";
                RightButton.OnClick.AddListener(() =>
                {
                    if (!IsOnTop())
                        return;

                    Hide();
                    RightButtonClickAction?.Invoke();
                });
            }
        }

        protected override void Start()
        {
            base.Start();

            // Focuses the main button only for the top dialog, so a dialog opened underneath does
            // not take the selection.
            if (IsOnTop() && MainButton != null)
            {
                MainButton.ButtonComponent.Select();
            }
        }

        protected override void SetDialogColors()
        {
            base.SetDialogColors();

            if (dialogTitleLabel != null)
                dialogTitleLabel.Color = Modal ? Colors.Black : Colors.White;
        }

        protected virtual Vector2 GetDialogTitleSize()
        {
            // Uses the dialog Width at the moment Initialize calls this, and subclasses can
            // override it for a different title box.
            return new Vector2(Width, DefaultTitleHeight);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            dialogTitleLabel.Layout(0.5f, 0, 0.5f, 0, 0, 0, 0, 0);
            // When both buttons exist, each gets its own anchors and offsets. Whichever button
            // exists alone gets the same centered arguments.
            if (MainButton != null && RightButton != null)
            {
                MainButton.Layout(0.5f, 1, 1, 1, 0, 0, 10, 15);
                RightButton.Layout(0.5f, 1, 0, 1, 10, 0, 0, 15);
            }
            else if (MainButton != null)
            {
                MainButton.Layout(0.5f, 1, 0.5f, 1, 0, 0, 0, 15);
            }
            else if (RightButton != null)
            {
                RightButton.Layout(0.5f, 1, 0.5f, 1, 0, 0, 0, 15);
            }
        }
    }
}
