using System;
using System.Collections.Generic;
using System.Linq;
using PeldaRia.UI.Controller;
using PeldaRia.UI.Dialogs;
using PeldaRia.UI.Events;
using PeldaRia.UI.Util;
using Sydenor.UI.Dialog;
using UnityEngine.UI;

namespace PeldaRia.UI
{
    /// <summary>
    /// A whole screen: a view that fills the screen stack, holds its dialogs and may carry a
    /// ScreenControllerBase on the same GameObject. Escape closes the top screen when
    /// CloseOnEscape is set.
    /// </summary>
    public class UIScreen : UIView
    {
        private UIDialogsView dialogs;

        /// <summary>
        /// Layout family used in the editor, where the player platform says nothing about it.
        /// </summary>
        public static PlatformType EditorPlatformType { get; set; } = PlatformType.Desktop;

        /// <summary>
        /// Overlay screens leave the screen below them shown.
        /// </summary>
        public ScreenStyle Style { get; set; }

        public bool CloseOnEscape { get; set; }

        /// <summary>
        /// When set, the screen stays active while other screens cover it.
        /// </summary>
        public bool KeepActive { get; set; }

        /// <summary>
        /// How many dialogs this screen shows over itself.
        /// </summary>
        public int DialogCount => dialogs == null ? 0 : dialogs.DialogCount;

        public bool IsOnTop
        {
            get
            {
                var screens = GetComponentInParent<ScreensController>();
                return screens != null && screens.Top == this;
            }
        }

        /// <summary>
        /// Creates the screen type of the current layout family: TDesktop, TMobile or TTvOS.
        /// </summary>
        public static TBase CreateScreen<TBase, TDesktop, TMobile, TTvOS>()
            where TBase : UIScreen
            where TDesktop : TBase
            where TMobile : TBase
            where TTvOS : TBase
        {
            switch (UIScreenUtil.Platform())
            {
                case PlatformType.Mobile:
                    return Create<TMobile>();
                case PlatformType.TvOS:
                    return Create<TTvOS>();
                default:
                    return Create<TDesktop>();
            }
        }

        /// <summary>
        /// Creates a screen of type T, the same on every layout family.
        /// </summary>
        public static T CreateScreen<T>() where T : UIScreen
        {
            return Create<T>();
        }

        public ScreenControllerBase GetController()
        {
            return GetComponent<ScreenControllerBase>();
        }

        public T GetController<T>() where T : ScreenControllerBase
        {
            return GetComponent<T>();
        }

        /// <summary>
        /// Shows a dialog centred over the screen; a modal one dims the screen and blocks its
        /// input.
        /// </summary>
        public virtual void ShowDialog(UIView dialog, bool modal = true, Action completed = null)
        {
            if (dialogs == null)
            {
                dialogs = CreateDialogsView();
            }

            dialogs.SetAsLastSibling();
            dialogs.ShowDialog(dialog, modal, completed);
        }

        /// <summary>
        /// Shows a modal dialog.
        /// </summary>
        public void ShowDialog(UIView dialog)
        {
            ShowDialog(dialog, true, null);
        }

        public virtual void HideDialog(UIView dialog, Action completed = null)
        {
            if (dialogs == null)
            {
                completed?.Invoke();
                return;
            }

            dialogs.HideDialog(dialog, completed);
        }

        /// <summary>
        /// Takes the screen off its stack (or destroys it outside one).
        /// </summary>
        public virtual void Close()
        {
            var screens = GetComponentInParent<ScreensController>();
            if (screens != null)
            {
                screens.Remove(this);
            }
            else
            {
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Escape on the top screen goes to the last escape handler on it that is an open dialog
        /// (which closes itself unless it blocks escape) or blocks escape; with none, it closes the
        /// screen, through its controller when it has one, if CloseOnEscape is set. Screens that
        /// handle their dialogs themselves override this.
        /// </summary>
        public virtual void OnEscape()
        {
            var handler = IsOnTop ? GetComponentsInChildren<IEscapeHandler>().LastOrDefault(h => h.BlockEscape || h is BaseDialog) : null;
            if (handler != null)
            {
                handler.OnEscape();
                return;
            }

            if (!CloseOnEscape || !IsOnTop)
            {
                return;
            }

            var controller = GetController();
            if (controller != null)
            {
                controller.Close();
            }
            else
            {
                Close();
            }
        }

        /// <summary>
        /// Links the selectables for keyboard and controller navigation: each gets explicit
        /// neighbours from its entry in connections, keyed by its index in selectables.
        /// </summary>
        public void SetExplicitNavigation(List<Selectable> selectables, Dictionary<int, NavigationConnection> connections)
        {
            Selectable At(int index) => index >= 0 && index < selectables.Count ? selectables[index] : null;

            for (var i = 0; i < selectables.Count; i++)
            {
                var selectable = selectables[i];
                if (selectable == null)
                {
                    continue;
                }

                var connected = connections.TryGetValue(i, out var connection);
                selectable.navigation = new Navigation
                {
                    mode = Navigation.Mode.Explicit,
                    selectOnRight = connected ? At(connection.Right) : null,
                    selectOnLeft = connected ? At(connection.Left) : null,
                    selectOnDown = connected ? At(connection.Down) : null,
                    selectOnUp = connected ? At(connection.Up) : null
                };
            }
        }

        /// <summary>
        /// Gives the screen its own canvas, nested in the root canvas, with the raycaster that takes
        /// the screen's clicks (a GraphicRaycaster brings its Canvas): enabling that canvas shows
        /// and hides the screen's GUI.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            AddComponent<GraphicRaycaster>();
        }

        protected virtual UIDialogsView CreateDialogsView()
        {
            var view = Create<UIDialogsView>(transform, "dialogsView");
            view.Stretch();
            return view;
        }
    }
}
