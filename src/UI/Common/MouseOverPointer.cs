/*
 * Swaps the system cursor while the pointer is over this UI object: entering shows the look chosen
 * by Pointer, and leaving or disabling the object restores the default look. Every instance shares
 * one static list of cursor looks, indexed by the integer value of MousePointerType, so the enum
 * order and the list order must match. Each entry loads its texture from Resources on first use
 * and keeps it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Sydenor.UI.Common
{
    public class MouseOverPointer : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        private class PointerDefinition
        {
            public string ResourcePath { get; }
            public Vector2 HotSpot { get; }
            public CursorMode CursorMode { get; }
            private Texture2D texture;

            public Texture2D Texture
            {
                get
                {
                    // Unity's bool test also counts a destroyed texture as missing, so it is
                    // loaded again. An entry without a path loads nothing and passes a null
                    // texture, which Unity treats as the system cursor.
                    if (!texture && ResourcePath != "")
                    {
                        texture = Resources.Load<Texture2D>(ResourcePath);
                    }
                    return texture;
                }
            }

            public PointerDefinition(string resourcePath = "", Vector2? hotSpot = null, CursorMode cursorMode = CursorMode.Auto)
            {
                ResourcePath = resourcePath;
                HotSpot = hotSpot ?? Vector2.zero;
                CursorMode = cursorMode;
            }

            public void Set()
            {
                Cursor.SetCursor(Texture, HotSpot, CursorMode);
            }
        }

        private static readonly ReadOnlyCollection<PointerDefinition> PointerResourceList = new List<PointerDefinition>
        {                                                                                  
            new (),
            new ("Images/pointers/PointerButtonHover", new Vector2(7, 0)),
            new ("Images/pointers/PointerWaiting")
        }.AsReadOnly();

        public MousePointerType Pointer { get; set; } = MousePointerType.Hand;

        void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
        {
            var button = GetComponent<Selectable>();
            // A Selectable that is disabled or not interactable keeps the current cursor. Objects
            // without a Selectable always change it.
            if (button == null || (button.enabled && button.interactable))
                Show();
        }

        void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
        {
            Hide();
        }

        private void Show() => SetPointer(Pointer);
        private void Hide() => SetPointer(MousePointerType.Default);

        private void SetPointer(MousePointerType type)
        {
            PointerResourceList[(int)type].Set();
        }

        /// <summary>
        /// Restores the default so the cursor does not stay changed when the object goes away while
        /// hovered.
        /// </summary>
        void OnDisable() => Hide();
    }
}
