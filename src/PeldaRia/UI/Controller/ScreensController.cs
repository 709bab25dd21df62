using System.Collections.Generic;
using Caliburn.Micro;
using UnityEngine;

namespace PeldaRia.UI.Controller
{
    /// <summary>
    /// The app's screen stack. Screens are children of this object, each stretched over it, the
    /// last one on top. Only the top screen is active, unless a covered screen keeps itself
    /// active or the screen above it is an overlay. Whenever a screen becomes the top one its
    /// controller's OnAppear runs and a ScreenAppearedMessage is published; a screen taken off
    /// the stack gets OnClose and is destroyed. Escape is passed to the top screen.
    /// </summary>
    public class ScreensController : MonoBehaviourWithLog
    {
        private readonly List<UIScreen> screens = new List<UIScreen>();

        /// <summary>
        /// The stack, bottom first.
        /// </summary>
        public List<UIScreen> Screens => screens;

        public UIScreen Top => screens.Count == 0 ? null : screens[screens.Count - 1];

        public void Push(UIScreen screen)
        {
            var covered = Top;
            Attach(screen);
            screens.Add(screen);
            if (covered != null)
            {
                covered.GetController()?.OnFocus(false);
            }

            UpdateActiveScreens();
            Appear(screen, true);
        }

        /// <summary>
        /// Puts a screen into the stack at index, under the screens above that index.
        /// </summary>
        public void Insert(UIScreen screen, int index)
        {
            if (index >= screens.Count)
            {
                Push(screen);
                return;
            }

            Attach(screen);
            screens.Insert(index, screen);
            screen.transform.SetSiblingIndex(index);
            UpdateActiveScreens();
        }

        /// <summary>
        /// Takes the top screen off the stack.
        /// </summary>
        public void Pop()
        {
            if (Top != null)
            {
                Remove(Top);
            }
        }

        /// <summary>
        /// Pops until screen is on top; nothing happens when screen is not in the stack.
        /// </summary>
        public void PopTo(UIScreen screen)
        {
            if (!screens.Contains(screen))
            {
                return;
            }

            while (Top != screen)
            {
                Discard(Top);
            }

            UpdateActiveScreens();
            Appear(screen, false);
        }

        /// <summary>
        /// Pops every screen but the first one.
        /// </summary>
        public void PopToFirst()
        {
            if (screens.Count > 1)
            {
                PopTo(screens[0]);
            }
        }

        /// <summary>
        /// Takes every screen off the stack.
        /// </summary>
        public void Clear()
        {
            while (screens.Count > 0)
            {
                Discard(Top);
            }
        }

        /// <summary>
        /// Takes a screen off the stack wherever it is; when it was on top the screen below
        /// appears.
        /// </summary>
        public void Remove(UIScreen screen)
        {
            if (!screens.Contains(screen))
            {
                return;
            }

            var wasTop = Top == screen;
            Discard(screen);
            UpdateActiveScreens();
            if (wasTop && Top != null)
            {
                Appear(Top, false);
            }
        }

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape) && Top != null)
            {
                Top.OnEscape();
            }
        }

        private void Attach(UIScreen screen)
        {
            screen.Parent = transform;
            screen.Stretch();
        }

        private void Discard(UIScreen screen)
        {
            screens.Remove(screen);
            var controller = screen.GetController();
            if (controller != null)
            {
                controller.OnClose();
            }

            Destroy(screen.gameObject);
        }

        private void Appear(UIScreen screen, bool pushed)
        {
            log.Info($"Screen appeared: {screen.GetType().Name}");
            var controller = screen.GetController();
            if (controller != null)
            {
                controller.OnFocus(true);
                controller.OnAppear(pushed);
            }

            IoC.Get<IEventAggregator>().PublishOnCurrentThread(new ScreenAppearedMessage(screen, pushed));
        }

        /// <summary>
        /// The top screen is active; a covered screen is active when it keeps itself active or
        /// every screen above it is an overlay.
        /// </summary>
        private void UpdateActiveScreens()
        {
            var shown = true;
            for (var i = screens.Count - 1; i >= 0; i--)
            {
                var screen = screens[i];
                screen.Active = shown || screen.KeepActive;
                shown = shown && screen.Style == ScreenStyle.Overlay;
            }
        }
    }
}
