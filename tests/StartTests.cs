using System;
using System.IO;
using System.Reflection;
using PeldaRia.UI.Controller;
using Sydenor.UI;
using Sydenor.UI.Common;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        /// <summary>
        /// The start scene as the example builds it: the preloader starts the backend and adds the
        /// UIController, which with nobody remembered shows the login screen.
        /// </summary>
        [Fact]
        public void TheStartEndsOnTheLoginScreenWhenNobodyIsRemembered()
        {
            TestEngine.Configure(Path.Combine(Path.GetTempPath(), "program-start-test-" + Guid.NewGuid().ToString("N")));

            new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            new GameObject("EventSystem").AddComponent<EventSystem>();
            var canvas = new GameObject("Canvas", typeof(RectTransform));
            canvas.AddComponent<Canvas>();
            canvas.AddComponent<MyCanvasScaler>();
            var preloaderObject = new GameObject("UIControllerPreloader");
            preloaderObject.SetActive(false);
            var preloader = preloaderObject.AddComponent<UIControllerPreloader>();
            Set(preloader, "gameObjectToPlaceUIController", canvas);
            Set(preloader, "background", new GameObject("Background", typeof(RectTransform)).AddComponent<Image>());
            Set(preloader, "logo", new GameObject("Logo", typeof(RectTransform)).AddComponent<Image>());
            Set(preloader, "text", new GameObject("Text", typeof(RectTransform)).AddComponent<TextMeshProUGUI>());
            Set(preloader, "fadeDuration", 0.1f);
            preloaderObject.SetActive(true);

            ScreensController screens = null;
            TestEngine.RunUntil(() => (screens = canvas.GetComponentInChildren<ScreensController>(true))?.Top != null);
            Application.Quit();

            Assert.NotNull(screens);
            Assert.Equal("LoginScreenDesktop", screens.Top.GetType().Name);
        }

        private static void Set(object target, string name, object value)
        {
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }
    }
}
