/*
 * Base round button for picker items, with an inner Foreground inset by a border and corner radii
 * of half their widths. With size 50 and border 3, the button is 50 by 50 with radius 25 and the
 * Foreground is 44 by 44 with radius 22, centred by LayoutChildren and leaving a 3 px white ring.
 */
using System;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common.Picker
{
    public abstract class UIPickerItem<T> : UIButton
    {
        private const int size = 50;
        private const int borderWidth = 3;

        public Action<T> ItemClickedAction { get; set; }
        public UIView Foreground { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();
            Foreground = Create<UIView>(transform);
            SetSizes(size, borderWidth);
            BackgroundColor = Colors.White;
            AddComponent<MouseOverPointer>();
        }

        private void SetSizes(int diameter, int borderWidth)
        {
            Size = new Vector2(diameter, diameter);
            Foreground.Size = new Vector2(diameter - 2 * borderWidth, diameter - 2 * borderWidth);
            SetCornerRadius(diameter / 2);
            Foreground.SetCornerRadius((diameter - 2 * borderWidth) / 2);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            Foreground.Layout(0.5f, 0.5f, 0.5f, 0.5f);
        }

        public abstract void SetItem(T item);
    }
}
