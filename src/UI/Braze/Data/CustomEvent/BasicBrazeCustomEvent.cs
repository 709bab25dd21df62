/*
 * Custom event with a fixed name and a prefixed full name; Properties stay null here and are
 * filled in by subclasses through the protected setter.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using PeldaRia.Utils;
using Sydenor.Backend.Settings;

namespace Sydenor.UI.Braze.Data.CustomEvent
{
    /// <summary>
    /// Custom event whose sent name carries the app prefix; "x" becomes "sydenor_app_x".
    /// </summary>
    public class BasicBrazeCustomEvent : IBrazeCustomEvent
    {
        private const string BrazeSydenorAppPrefix = "sydenor_app_";
        
        public BasicBrazeCustomEvent([NotNull] string name)
        {
            // A name that EmptyToNull turns into null throws ArgumentNullException before FullName
            // is built.
            Name = StringUtils.EmptyToNull(name) ?? throw new ArgumentNullException(nameof(name));
            FullName = BrazeSydenorAppPrefix + name;
        }

        public static IBrazeCustomEvent BrazeTestEvent1
        {
            get
            {
                // Null when the configured debug-panel event name is null or empty; the controller
                // then logs a warning instead of sending.
                return !string.IsNullOrEmpty(AppConfig.BrazeConfig.BrazeDebugPanelCustomEvent) ? new BasicBrazeCustomEvent(AppConfig.BrazeConfig.BrazeDebugPanelCustomEvent) : null;
            }
        }

        public string Name { get; }
        public string FullName { get; }
        public Dictionary<string, object> Properties { get; protected set; }
    }
}
