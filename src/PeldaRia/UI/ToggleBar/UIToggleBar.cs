using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PeldaRia.UI.ToggleBar
{
    /// <summary>
    /// A row of segments of which one is selected. Segments share the width left after Inset on
    /// both sides and Space between them, inset by InnerOffset inside the bar. Clicking a segment,
    /// or setting SelectedIndex in code, selects it and raises OnValueChanged with its index when
    /// that differs from the selected one.
    /// </summary>
    public class UIToggleBar : UIView, ISelectHandler
    {
        private readonly List<UIToggleBarItem> items = new List<UIToggleBarItem>();
        private int selectedIndex = -1;
        private Selectable selectable;

        public UnityEvent<int> OnValueChanged { get; } = new UnityEvent<int>();

        /// <summary>
        /// Raised with each segment as it is added.
        /// </summary>
        public UnityEvent<UIToggleBarItem> OnItemAdded { get; } = new UnityEvent<UIToggleBarItem>();

        public UnityEvent<UIToggleBar> OnSelected { get; } = new UnityEvent<UIToggleBar>();

        public Selectable SelectableComponent
        {
            get
            {
                if (selectable == null)
                {
                    selectable = GetComponent<Selectable>() ?? gameObject.AddComponent<Selectable>();
                }

                return selectable;
            }
        }

        /// <summary>
        /// Padding inside each segment on either side of its content, used by SetPreferredWidth.
        /// </summary>
        public float Inset { get; set; } = 20;

        public float Space { get; set; }

        public Vector2 InnerOffset { get; set; }

        public int ItemCount => items.Count;

        public int SelectedIndex
        {
            get => selectedIndex;
            set
            {
                var index = value >= 0 && value < items.Count ? value : -1;
                if (index == selectedIndex)
                {
                    return;
                }

                selectedIndex = index;
                for (var i = 0; i < items.Count; i++)
                {
                    items[i].IsSelected = i == selectedIndex;
                }

                OnValueChanged.Invoke(selectedIndex);
            }
        }

        public UIToggleBarItem GetItem(int index)
        {
            return items[index];
        }

        public void AddTextItems(params string[] texts)
        {
            foreach (var text in texts)
            {
                var item = Create<UIToggleBarTextItem>(transform, text);
                item.Label.Text = text;
                AddItem(item);
            }
        }

        /// <summary>
        /// Adds a text segment with an icon before its label.
        /// </summary>
        public void AddLabeledTemplateItem(Sprite icon, string text)
        {
            var item = Create<UIToggleBarTextItem>(transform, text);
            item.Label.Text = text;
            item.Icon.Sprite = icon;
            item.Icon.SetNativeSize();
            item.Icon.Active = icon != null;
            AddItem(item);
        }

        public void RemoveAllItems()
        {
            foreach (var item in items)
            {
                Destroy(item.gameObject);
            }

            items.Clear();
            selectedIndex = -1;
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Width that gives every segment the width of the widest content plus Inset on both
        /// sides.
        /// </summary>
        public void SetPreferredWidth()
        {
            var widest = 0f;
            foreach (var item in items)
            {
                widest = Mathf.Max(widest, item.PreferredWidth);
            }

            var count = items.Count;
            Width = count * (widest + 2 * Inset) + Mathf.Max(0, count - 1) * Space + 2 * InnerOffset.x;
            NeedsLayoutChildren = true;
        }

        public void OnSelect(BaseEventData eventData)
        {
            OnSelected.Invoke(this);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            var count = items.Count;
            if (count == 0)
            {
                return;
            }

            var itemWidth = (Width - 2 * InnerOffset.x - (count - 1) * Space) / count;
            var itemHeight = Height - 2 * InnerOffset.y;
            for (var i = 0; i < count; i++)
            {
                items[i].Size = new Vector2(itemWidth, itemHeight);
                items[i].Position = new Vector2(InnerOffset.x + i * (itemWidth + Space), InnerOffset.y);
            }
        }

        private void AddItem(UIToggleBarItem item)
        {
            var index = items.Count;
            item.Chosen = () => SelectedIndex = index;
            items.Add(item);
            OnItemAdded.Invoke(item);
            item.IsSelected = index == selectedIndex;
            NeedsLayoutChildren = true;
        }
    }
}
