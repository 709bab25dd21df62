using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PeldaRia.UI.Dropdown
{
    /// <summary>
    /// A button showing the chosen item's text; a click opens ItemsView, a list of the items
    /// ItemHeight tall under the button, or over it where the screen ends below (at most MaxHeight
    /// tall when MaxHeight is set, the items scrolling within it). Choosing an item closes the list,
    /// makes it the selected one and raises OnValueChanged with its index.
    /// Setting SelectedIndex in code raises nothing.
    /// </summary>
    public class UIDropdown : UIButton
    {
        /// <summary>
        /// Sorting order of the open list's canvas, over the other canvases of the screen.
        /// </summary>
        private const int ItemsSortingOrder = 30000;

        private readonly List<UIDropdownItem> items = new List<UIDropdownItem>();
        private int selectedIndex = -1;

        public UIScrollView ItemsView { get; private set; }

        public float ItemHeight { get; set; } = 30;

        /// <summary>
        /// Upper bound for the height of the open list; zero means none.
        /// </summary>
        public float MaxHeight { get; set; }

        public UnityEvent<int> OnValueChanged { get; } = new UnityEvent<int>();

        /// <summary>
        /// Raised with each item as it is added, before it is shown.
        /// </summary>
        public UnityEvent<UIDropdownItem> OnItemAdded { get; } = new UnityEvent<UIDropdownItem>();

        public int ItemCount => items.Count;

        /// <summary>
        /// Index of the chosen item, -1 for none; the button shows its text.
        /// </summary>
        public int SelectedIndex
        {
            get => selectedIndex;
            set
            {
                selectedIndex = value >= 0 && value < items.Count ? value : -1;
                Text = selectedIndex >= 0 ? items[selectedIndex].Label.Text : string.Empty;
                for (var i = 0; i < items.Count; i++)
                {
                    items[i].ToggleComponent.isOn = i == selectedIndex;
                }
            }
        }

        public UIDropdownItem GetItem(int index)
        {
            return items[index];
        }

        /// <summary>
        /// Replaces the items; the first one is selected when there are any.
        /// </summary>
        public void SetItems(IEnumerable<string> texts)
        {
            foreach (var item in items)
            {
                Destroy(item.gameObject);
            }

            items.Clear();
            foreach (var text in texts)
            {
                AddItem(text);
            }

            SelectedIndex = items.Count > 0 ? 0 : -1;
        }

        public UIDropdownItem AddItem(string text)
        {
            var item = Create<UIDropdownItem>(ItemsView.Content.transform, text);
            item.Label.Text = text;
            var index = items.Count;
            item.Chosen = () => Choose(index);
            items.Add(item);
            OnItemAdded.Invoke(item);
            ItemsView.NeedsLayoutChildren = true;
            NeedsLayoutChildren = true;
            return item;
        }

        /// <summary>
        /// Opens the list of items over the rest of the screen, in its own canvas; the chosen item
        /// (the first when none is chosen) takes the selection. As in Unity's dropdown, each item's
        /// navigation leads down and right to the next item, up and left to the one before.
        /// </summary>
        public void ShowItems()
        {
            ItemsView.Active = true;
            ItemsView.SetAsLastSibling();
            var canvas = ItemsView.GetComponent<Canvas>();
            canvas.overrideSorting = true;
            canvas.sortingOrder = ItemsSortingOrder;
            NeedsLayoutChildren = true;
            for (var i = 0; i < items.Count; i++)
            {
                var previous = i > 0 ? items[i - 1].ToggleComponent : null;
                var next = i < items.Count - 1 ? items[i + 1].ToggleComponent : null;
                items[i].ToggleComponent.navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnUp = previous, selectOnLeft = previous, selectOnDown = next, selectOnRight = next };
            }

            if (items.Count > 0)
            {
                items[Mathf.Max(selectedIndex, 0)].ToggleComponent.Select();
            }
        }

        /// <summary>
        /// Closes the list of items; the dropdown takes the selection back.
        /// </summary>
        public void HideItems()
        {
            ItemsView.Active = false;
            ButtonComponent.Select();
        }

        protected override void Initialize()
        {
            base.Initialize();
            ItemsView = Create<UIScrollView>(transform, "ItemsView");
            ItemsView.AddComponent<GraphicRaycaster>();
            ItemsView.Active = false;
            OnClick.AddListener(() =>
            {
                if (ItemsView.Active)
                {
                    HideItems();
                }
                else
                {
                    ShowItems();
                }
            });
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            var height = items.Count * ItemHeight;
            if (MaxHeight > 0)
            {
                height = Mathf.Min(height, MaxHeight);
            }

            ItemsView.Size = new Vector2(Width, height);

            // As in Unity's dropdown, a list that would pass the bottom of the screen opens over the
            // button.
            var fitsBelow = !TryGetPositionOnScreen(out var onScreen, out var screen) || onScreen.y + Height + height <= screen.Height;
            ItemsView.Position = new Vector2(0, fitsBelow ? Height : -height);
            ItemsView.Content.Size = new Vector2(Width, items.Count * ItemHeight);
            for (var i = 0; i < items.Count; i++)
            {
                items[i].Size = new Vector2(Width, ItemHeight);
                items[i].Position = new Vector2(0, i * ItemHeight);
            }
        }

        private void Choose(int index)
        {
            HideItems();
            var changed = index != selectedIndex;
            SelectedIndex = index;
            if (changed)
            {
                OnValueChanged.Invoke(index);
            }
        }
    }
}
