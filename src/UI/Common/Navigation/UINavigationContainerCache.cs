/*
 * Keeps one highlight container per type key, created lazily under the given transform and reused
 * for every node that maps to the same key. The key is the node's explicit Type if set. Otherwise
 * it is the rect's class name, then class name plus "/" plus object name, whichever has a creator,
 * and "default" otherwise.
 */
using System;
using System.Collections.Generic;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common.Navigation
{
    public class UINavigationContainerCache
    {
        private readonly Dictionary<string, UINavigationContainer> highlightObjectCache =
            new Dictionary<string, UINavigationContainer>();

        public UINavigationContainer GetContainer(Node node, Transform transform)
        {
            string type = GetNodeType(node);
            UINavigationContainer container = highlightObjectCache.GetValueOrDefault(type);

            if (container != null)
            {
                return container;
            }

            return CreateAndAddContainer(transform, type);
        }

        /// <summary>
        /// An explicit Type is returned without checking for a creator. For example, a UIDropdown
        /// rect resolves to "UIDropdown", while a class with no case, named "X", tries "Class/X"
        /// and then "default".
        /// </summary>
        private static string GetNodeType(Node node)
        {
            string type = node.Type;
            if (type != null)
            {
                return type;
            }

            type = node.Rect.GetType().Name;
            if (ContainerCreator(type) != null)
            {
                return type;
            }

            type += "/" + node.Rect.name;
            if (ContainerCreator(type) != null)
            {
                return type;
            }

            return "default";
        }

        /// <summary>
        /// Stored under its key, so later nodes of the same type share this instance; it starts at
        /// the origin.
        /// </summary>
        private UINavigationContainer CreateAndAddContainer(Transform transform, string type)
        {
            UINavigationContainer container = ContainerCreator(type).Invoke(transform);
            container.Position = new Vector2(0, 0);
            highlightObjectCache.Add(type, container);

            return container;
        }

        /// <summary>
        /// FocusChange calls this before showing only the container needed for the new selection.
        /// </summary>
        public void HideCachedContainers()
        {
            foreach (KeyValuePair<string, UINavigationContainer> entry in highlightObjectCache)
            {
                entry.Value.Active = false;
            }
        }

        private static Func<Transform, UINavigationContainer> ContainerCreator(string type)
        {
            switch (type)
            {
                case "default":
                    return (transform) => UIRect.Create<UINavigationContainerDefault>(transform, null);
                case "UIDropdown":
                    return (transform) => UIRect.Create<UINavigationContainerDropdown>(transform, null);
                case "UIDropdownItem":
                    return (transform) => UIRect.Create<UINavigationContainerDropdownItem>(transform, null);
                case "HighlightParent":
                    return (transform) => UIRect.Create<UINavigationContainerHighlightParent>(transform, null);
                case "UIToggleBar":
                    return (transform) => UIRect.Create<UINavigationContainerToggleBar>(transform, null);
                case "UIToggleBarTextItem":
                    return (transform) => UIRect.Create<UINavigationContainerToggleBarTextItem>(transform, null);
                default:
                    return null;
            }
        }
    }
}
