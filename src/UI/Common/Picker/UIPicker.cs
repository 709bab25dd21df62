/*
 * Base picker that shows the current value on a round button, Item, and on click opens a grid
 * palette of choices beside it. Subclasses fill the palette in Set and decide how a value is shown
 * and which palette item matches it. Picking an item closes the palette, updates Item and raises
 * ItemChangedAction. A second click, a left press outside the palette, or escape also closes it,
 * and every toggle waits one frame before layout and, if the palette is open, before building
 * explicit navigation for the grid.
 */
using System;
using System.Collections;
using PeldaRia.UI;
using PeldaRia.UI.Events;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Sydenor.UI.Common.Picker
{
    public abstract class UIPicker<T> : UIView, IEscapeHandler
    {
        /// <summary>
        /// Only three distinct values exist and every other name is an alias, so RightTop equals
        /// TopLeft and LeftCenter equals TopCenter. LayoutChildren handles TopCenter and TopRight
        /// and throws for TopLeft and its aliases.
        /// </summary>
        public enum PaletteAlignmentEnum
        {
            TopLeft,
            TopCenter,
            TopRight,
            RightTop = TopLeft,
            RightCenter = TopCenter,
            RightBottom = TopRight,
            BottomLeft = TopLeft,
            BottomCenter = TopCenter,
            BottomRight = TopRight,
            LeftTop = TopLeft,
            LeftCenter = TopCenter,
            LeftBottom = TopRight
        }

        private const int maxColumnCount = 5;

        private PaletteAlignmentEnum palleteAlignment = PaletteAlignmentEnum.TopRight;

        protected UIView paletteGrid;
        private GridLayoutGroup paletteLayout;

        public abstract UIPickerItem<T> Item { get; }

        public PaletteAlignmentEnum PalleteAlignment
        {
            get => palleteAlignment;
            set
            {
                palleteAlignment = value;
                NeedsLayoutChildren = true;
            }
        }

        protected int ItemCount => paletteGrid.transform.childCount;

        /// <summary>
        /// Reads the live column count from the grid, which Set may lower below maxColumnCount.
        /// </summary>
        private int ColumnCount =>
            paletteGrid.GetComponent<GridLayoutGroup>().constraintCount;

        public Action<T> ItemChangedAction { get; set; }

        public bool BlockEscape => paletteGrid.Active;

        protected override void Initialize()
        {
            base.Initialize();
            paletteGrid = Create<UIView>(transform);
            paletteGrid.BackgroundColor = Colors.White15;
            paletteGrid.SetCornerRadius(16.0f);

            // The size fitter sizes the grid from the layout's preferred size: five 50 px columns
            // with 10 px spacing and 10 px padding make it 10 + 5 × 50 + 4 × 10 + 10 = 310 px
            // wide.
            var contentSizer = paletteGrid.AddComponent<ContentSizeFitter>();
            contentSizer.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            contentSizer.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            paletteLayout = paletteGrid.AddComponent<GridLayoutGroup>();
            paletteLayout.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            paletteLayout.constraintCount = maxColumnCount;
            paletteLayout.cellSize = new Vector2(50.0f, 50.0f);
            paletteLayout.spacing = new Vector2(10.0f, 10.0f);
            paletteLayout.padding = new RectOffset(10, 10, 10, 10);

            paletteGrid.Active = false;
            Item.ButtonComponent.onClick.AddListener(PickerClicked);
            BackgroundColor = Colors.Clear;
        }

        protected override void Update()
        {
            base.Update();
            HideOnOutsideClick();
        }

        public void PickerClicked()
        {
            paletteGrid.Active = !paletteGrid.Active;
            if (paletteGrid.Active)
            {
                paletteGrid.RectTransform.localPosition = new Vector3(
                    paletteGrid.RectTransform.localPosition.x,
                    paletteGrid.RectTransform.localPosition.y,
                    Parent.localPosition.z - 1000);
            }
            else
            {
                EventSystem.current?.SetSelectedGameObject(Item.gameObject);
            }

            StartCoroutine(SetLayoutInCoroutine());
        }

        /// <summary>
        /// Active is checked again after the frame, so a palette closed in between gets no
        /// navigation.
        /// </summary>
        private IEnumerator SetLayoutInCoroutine()
        {
            yield return null;
            NeedsLayoutChildren = true;
            if (paletteGrid.Active)
            {
                SetupNavigation();
            }
        }

        /// <summary>
        /// Gives each palette item explicit targets from its grid position, then selects the item
        /// GetSelectedItemIndex returns. Left and right follow child order across rows, so with 5
        /// columns item 5 goes left to item 4 at the end of the row above.
        /// </summary>
        protected virtual void SetupNavigation()
        {
            for (int i = 0; i < paletteGrid.transform.childCount; ++i)
            {
                var currentItem = GetPickerItem(i);
                var itemLeft = GetPickerItemLeft(i);
                var itemRight = GetPickerItemRight(i);
                var itemAbove = GetPickerItemAbove(i);
                var itemBelow = GetPickerItemBelow(i);

                var nav = currentItem.ButtonComponent.navigation;
                nav.mode = UnityEngine.UI.Navigation.Mode.Explicit;
                nav.selectOnLeft = itemLeft != null ? itemLeft.ButtonComponent : null;
                nav.selectOnRight = itemRight != null ? itemRight.ButtonComponent : null;
                nav.selectOnUp = itemAbove != null ? itemAbove.ButtonComponent : null;
                nav.selectOnDown = itemBelow != null ? itemBelow.ButtonComponent : null;
                currentItem.ButtonComponent.navigation = nav;
            }

            EventSystem.current?.SetSelectedGameObject(GetPickerItem(GetSelectedItemIndex()).gameObject);
        }

        private UIPickerItem<T> GetPickerItemLeft(int currentItemIndex)
        {
            return currentItemIndex != 0 ? GetPickerItem(currentItemIndex - 1) : null;
        }

        private UIPickerItem<T> GetPickerItemRight(int currentItemIndex)
        {
            return currentItemIndex < ItemCount - 1 ? GetPickerItem(currentItemIndex + 1) : null;
        }

        private UIPickerItem<T> GetPickerItemAbove(int currentItemIndex)
        {
            return currentItemIndex >= ColumnCount
                ? GetPickerItem(Math.Max(currentItemIndex - ColumnCount, 0))
                : null;
        }

        /// <summary>
        /// Never returns null, because a target past the end is clamped to the last item: with 7
        /// items in 5 columns, items 2, 3 and 4 go down to item 6, and item 6 goes down to itself.
        /// </summary>
        private UIPickerItem<T> GetPickerItemBelow(int currentItemIndex)
        {
            return GetPickerItem(Math.Min(currentItemIndex + ColumnCount, ItemCount - 1));
        }

        protected UIPickerItem<T> GetPickerItem(int index)
        {
            return paletteGrid.transform.GetChild(index).GetComponent<UIPickerItem<T>>();
        }

        private void HideOnOutsideClick()
        {
            if (!paletteGrid.Active)
            {
                return;
            }

            // Any left-button press outside the palette closes it; presses on the picker button
            // are left to the button's own click, which toggles it.
            if (Input.GetMouseButton(0) && !RectTransformUtility.RectangleContainsScreenPoint(
                    paletteGrid.RectTransform,
                    Input.mousePosition,
                    Camera.main)
                && !RectTransformUtility.RectangleContainsScreenPoint(
                    Item.RectTransform,
                    Input.mousePosition,
                    Camera.main))
            {
                paletteGrid.Active = false;
            }
        }

        /// <summary>
        /// Shrinks the grid to one column per item when there are fewer than maxColumnCount items,
        /// so 3 items give 3 columns; 5 or more leave the current count unchanged.
        /// </summary>
        public virtual void Set(T currentSelectedItem, params T[] allItems)
        {
            if (allItems.Length < maxColumnCount)
            {
                paletteLayout.constraintCount = allItems.Length;
            }
        }

        /// <summary>
        /// Items can only be clicked while the palette is open, so PickerClicked here closes it and
        /// returns selection to the button before the new value is shown and reported.
        /// </summary>
        protected void ItemSelected(T item)
        {
            PickerClicked();
            SetItem(item);
            ItemChangedAction?.Invoke(item);
        }

        public abstract void SetItem(T item);
        protected abstract int GetSelectedItemIndex();

        /// <summary>
        /// Sizes this view to Item and centres Item in it. For TopRight the palette goes below Item
        /// with its left edge 10 px further left; for TopCenter it is vertically centred on Item
        /// and ends 10 px to its left.
        /// </summary>
        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            Size = Item.Size;
            Item.Layout(0.5f, 0.5f, 0.5f, 0.5f);

            switch (palleteAlignment)
            {
                case PaletteAlignmentEnum.TopCenter:
                    paletteGrid.CenterY = Item.CenterY;
                    paletteGrid.Right = Item.Left - 10f;
                    break;
                case PaletteAlignmentEnum.TopRight:
                    paletteGrid.Top = Item.Bottom + 10f;
                    paletteGrid.Left = Item.Left - 10f;
                    break;
                default:
                    throw new Exception("not implemented");
            }
        }

        /// <summary>
        /// Escape acts only while the palette is open, which is also when BlockEscape is true.
        /// </summary>
        public void OnEscape()
        {
            if (paletteGrid.Active)
            {
                paletteGrid.Active = false;
                EventSystem.current?.SetSelectedGameObject(Item.gameObject);
            }
        }
    }
}
