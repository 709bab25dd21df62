/*
 * Hosts stacked dialogs in one child container that lays them out vertically and centered. It
 * turns itself into a dimming, input-blocking overlay whenever any dialog is modal. Dialogs are
 * created as children of that container, and every query reads its children, so the transform
 * hierarchy is the only record of what is shown. Each Update compares the child count with the
 * last value seen to raise NumberOfDialogsChanged. It also recomputes raycast blocking, background
 * and close-button visibility. The close button hides dialogs one per frame.
 */
using System;
using System.Collections;
using Sydenor.UI.Factories;
using PeldaRia;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Dialog
{
    public class DialogsView : UIView
    {
        private VerticalLayoutGroup layout;
        private UIRect dialogsRect;

        public UIButton CloseButton { get; private set; }
        
        public System.Action NumberOfDialogsChanged { get; set; }
        
        /// <summary>
        /// Scans children in order and stops at the first modal one; with no children it returns
        /// false.
        /// </summary>
        public bool IsModalDialogDisplayed
        {
            get
            {
                for (int i = 0; i < dialogsRect.transform.childCount; i++)
                {
                    if (GetDialog(i).Modal)
                    {
                        return true;
                    }
                }

                return false;
            }
           
        }
        /// <summary>
        /// Last child count seen by Update; it starts at 0, so the first dialog added fires
        /// NumberOfDialogsChanged.
        /// </summary>
        private int displayedDialogs = 0;

        /// <summary>
        /// Matters only while a modal dialog is shown, since the close button is visible only when
        /// both conditions hold.
        /// </summary>
        public bool AllowsCloseOfOverlay { get; set; }

        public bool IsAnyDialogDisplayed => dialogsRect.transform.childCount > 0;

        protected override void Initialize()
        {
            base.Initialize();

            dialogsRect = UIRect.Create<UIRect>(transform);

            // Control and force-expand are off, so each dialog keeps the size from its own
            // GetDialogSize and is stacked with 20 units between neighbours.
            layout = dialogsRect.AddComponent<VerticalLayoutGroup>();
            layout.spacing = 20;
            layout.childAlignment = TextAnchor.MiddleCenter;
            layout.childControlHeight = false;
            layout.childControlWidth = false;
            layout.childForceExpandHeight = false;
            layout.childForceExpandWidth = false;

            CloseButton = ButtonFactory.Create(transform, null, null);
            CloseButton.name = "CloseButton";
            CloseButton.Size = new Vector2(48,48);
            CloseButton.Image.Size = new Vector2(25,25); 
            CloseButton.Icon = Resources.Load<Sprite>("Images/Common/closeOverlay");
            CloseButton.BackgroundColor = Colors.Clear;
            CloseButton.OnClick.AddListener(() =>
            {
                StartCoroutine(HideAllDialogs());
            });
            
        }
        
        protected override void Update()
        {
            base.Update();
            // Polling catches dialogs added or destroyed by any path, including Hide, without
            // callbacks. Two changes within one frame that cancel out raise no event.
            if(displayedDialogs != dialogsRect.transform.childCount)
            {
                displayedDialogs = dialogsRect.transform.childCount;
                NumberOfDialogsChanged?.Invoke();
            }
            RaycastTarget = IsModalDialogDisplayed;
            CloseButton.Active = IsModalDialogDisplayed && AllowsCloseOfOverlay;
            BackgroundColor = IsModalDialogDisplayed ? Colors.Black90 : Colors.Clear;
        }

        /// <summary>
        /// The new dialog becomes the last child, so it sits at the bottom of the stack and has
        /// index GetDialogsCount() - 1 for GetDialog(int).
        /// </summary>
        public T ShowDialog<T>() where T : BaseDialog
        {
            return UIRect.Create<T>(dialogsRect.transform);
        }

        /// <summary>
        /// Destroy only takes effect at the end of the frame, so the yield lets the hidden child
        /// leave the hierarchy before the next check. Without it, GetDialog(0) would keep returning
        /// the same dialog and the loop would not end.
        /// </summary>
        private IEnumerator HideAllDialogs()
        {
            while (IsAnyDialogDisplayed)
            {
                GetDialog(0).Hide();
                yield return null;
            }
        }
        
        public void HideDialog<T>() where T : BaseDialog
        {
            var dialog = GetDialog<T>();
            if (dialog != null)
            {
                dialog.Hide();
            }
        }

        /// <summary>
        /// Returns the first match found under the container, or null. With several dialogs of type
        /// T only that one is returned, and HideDialog closes only it.
        /// </summary>
        public T GetDialog<T>() where T : BaseDialog
        {
            return dialogsRect.transform.GetComponentInChildren<T>();
        }

        public bool IsDialogDisplayed<T>() where T : BaseDialog
        {
            return dialogsRect.transform.GetComponentInChildren<T>() != null;
        }

        public int GetDialogsCount()
        {
            return dialogsRect.transform.childCount;
        }

        /// <summary>
        /// An index at or past the child count gives null instead of an exception.
        /// </summary>
        public BaseDialog GetDialog(int i)
        {
            if (i >= dialogsRect.transform.childCount) return null;
            return dialogsRect.transform.GetChild(i).GetComponent<BaseDialog>();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            // The container tracks this view's full size, so the layout centers dialogs within the
            // whole overlay.
            dialogsRect.Size = Size;
            
            CloseButton.Layout(1, 0, 1, 0, 0, 20, 20, 0);
        }
    }
}
