using System;
using System.Collections.Generic;
using UnityEngine;

namespace PeldaRia.UI.Dialogs
{
    /// <summary>
    /// Layer over a screen that holds its dialogs, each centred. While a modal dialog is shown the
    /// layer is tinted with ModalOverlayColor and takes the input meant for the screen below.
    /// </summary>
    public class UIDialogsView : UIView
    {
        private readonly List<UIView> dialogs = new List<UIView>();
        private readonly HashSet<UIView> modalDialogs = new HashSet<UIView>();

        public Color ModalOverlayColor { get; set; } = new Color(0, 0, 0, 0.5f);

        private bool IsModalDialogDisplayed => modalDialogs.Count > 0;

        /// <summary>
        /// How many dialogs are shown.
        /// </summary>
        public int DialogCount => dialogs.Count;

        public void ShowDialog(UIView dialog, bool modal, Action completed)
        {
            dialog.Parent = transform;
            dialog.SetAsLastSibling();
            // Anchored by its centre, so a dialog sized after it is shown stays centred.
            dialog.Layout(0.5f, 0.5f, 0.5f, 0.5f);
            dialogs.Add(dialog);
            if (modal)
            {
                modalDialogs.Add(dialog);
            }

            UpdateOverlay();
            completed?.Invoke();
        }

        public void HideDialog(UIView dialog, Action completed)
        {
            dialogs.Remove(dialog);
            modalDialogs.Remove(dialog);
            if (dialog != null)
            {
                Destroy(dialog.gameObject);
            }

            UpdateOverlay();
            completed?.Invoke();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            foreach (var dialog in dialogs)
            {
                if (dialog != null)
                {
                    dialog.Center = Size / 2;
                }
            }
        }

        private void UpdateOverlay()
        {
            BackgroundColor = IsModalDialogDisplayed ? ModalOverlayColor : Color.clear;
            RaycastTarget = IsModalDialogDisplayed;
        }
    }
}
