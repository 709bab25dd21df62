/*
 * Shows a row of text tabs in a horizontally scrolling view, with a colored label and an underline
 * marking the selected tab. SetTabs rebuilds the buttons only when the titles change. LayoutTabs
 * packs the buttons left to right and sizes the scroll content to their total width, and SelectTab
 * recolors the labels and moves the underline. Clicking a tab selects it and reports its index
 * through TabSelected.
 */
using System;
using System.Collections.Generic;
using PeldaRia.UI;
using Sydenor.UI.Common;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Workout.Common.TabBar
{
    public class TabBarView : UIScrollView
    {
        #region Public Properties

        public Action<int> TabSelected { get; set; }
        public int SelectedIndex => selectedIndex;

        #endregion
        
        #region Static

        private const float TabHeight = 48f;
        
        private const float TabInnerInset = 16;
        private const float UnderlineHeight = 2f;
        

        private static readonly Color SelectedColor = Colors.Workouts.Jonquil;
        private static readonly Color DeselectedColor = Colors.Workouts.Light;
        private static readonly Color DisabledColor = Colors.Workouts.White24;

        #endregion

        #region Fields

        private readonly List<UIButton> tabs = new List<UIButton>();
        private UIView underlineView;
        /// <summary>
        /// -1 means nothing is selected, and SelectedTab also treats any index past the last tab as
        /// no selection.
        /// </summary>
        private int selectedIndex = -1;

        #endregion

        #region Private Properties

        private UIButton SelectedTab => selectedIndex == -1 || selectedIndex > tabs.Count - 1 ? null : tabs[selectedIndex];

        #endregion

        #region Initialization

        protected override void Initialize()
        {
            base.Initialize();

            Destroy(HorizontalScrollBar.gameObject);

            Vertical = false;

            // The underline is created before any tab, so it sits earlier among Content's children
            // and draws beneath the tabs, whose backgrounds are clear.
            underlineView = Create<UIView>(Content.transform, "underlineView");
            underlineView.Height = UnderlineHeight;
            underlineView.BackgroundColor = SelectedColor;
        }

        public void SetTabs(params string[] texts)
        {
            // Equal titles in the same order leave the existing buttons untouched. Otherwise every
            // button is replaced, and selectedIndex keeps its old value.
            if (!NeedsUpdateTabs(texts)) return;
            ClearTabs();
            AddTabs(texts);
            LayoutChildrenIfNeeded();
        }

        private void AddTabs(params string[] texts)
        {
            foreach (var text in texts)
            {
                AddTab(text);
            }
        }

        private void AddTab(string text)
        {
            var tab = CreateTab(text);

            tabs.Add(tab);
            
            NeedsLayoutChildren = true;
        }


        public List<UIButton> GetTabs()
        {
            // Returns the live list, not a copy, so a caller's changes affect the bar.
            return tabs;
        }

        private void ClearTabs()
        {
            foreach (var kvp in tabs)
            {
                // Unity destroys these objects at the end of the frame, but the list is cleared at
                // once so no later lookup finds them.
                Destroy(kvp.gameObject);
            }

            tabs.Clear();
        }

        private UIButton CreateTab(string text)
        {
            var tab = Create<UIButton>(Content.transform);
            tab.name = $"Tab {tabs.Count + 1}";
            tab.Text = text;
            tab.OnClick.AddListener(() =>
            {
                // The index is looked up at click time. If the tab is no longer in the list, -1
                // clears the selection and TabSelected is not raised.
                var index = tabs.IndexOf(tab);
                SelectTab(index);
                if (index != -1)
                    TabSelected?.Invoke(index);
            });

            // Color tint transitions act on the label text rather than on the clear background.
            tab.ButtonComponent.targetGraphic = tab.Label.TextComponent;
            var colors = tab.ButtonComponent.colors;
            colors.disabledColor = DisabledColor;
            colors.highlightedColor = SelectedColor;
            colors.selectedColor = Colors.Workouts.White;
            colors.pressedColor = Colors.Workouts.White;
            tab.ButtonComponent.colors = colors;

            tab.BackgroundColor = Colors.Clear;
            tab.LeftInset = TabInnerInset;
            tab.RightInset = TabInnerInset;

            tab.MinWidth = 44;

            tab.Label.Font = Fonts.Workouts.BarlowCondensed400;
            tab.Label.FontSize = 32;
            tab.Label.Color = DeselectedColor;

            tab.AddComponent<MouseOverPointer>();
            
            return tab;
        }

        public void SelectTab(int index)
        {
            var previouslySelected = SelectedTab;
            if (previouslySelected != null)
                previouslySelected.Label.Color = DeselectedColor;

            // Any int is accepted. An out-of-range value just leaves no tab highlighted, and the
            // underline stays where it was.
            selectedIndex = index;
            var justSelected = SelectedTab;
            if (justSelected != null)
                justSelected.Label.Color = SelectedColor;
            
            LayoutUnderlineView();
        }

        #endregion

        #region LayoutChildren

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            var tabsLength = LayoutTabs();

            // The content is as wide as all tabs together, so the view can scroll when the tabs
            // overflow.
            Content.Size = new Vector2(tabsLength, Height);
            
            LayoutUnderlineView();
        }

        private float LayoutTabs()
        {
            var x = 0f;
            var y = Height / 2;
            foreach (var tab in tabs)
            {
                tab.SetPreferredWidth();
                tab.SetCornerRadius(24);
                tab.Height = TabHeight;
                tab.Left = x;
                tab.CenterY = y;

                // Tabs touch with no gap: widths 120 and 90 put the second tab's left edge at 120
                // and return 210.
                x = tab.Right;
            }

            return x;
        }

        private void LayoutUnderlineView()
        {
            var selected = SelectedTab;
            if (selected == null) return;
            underlineView.Width = selected.Width;
            underlineView.CenterX = selected.CenterX;
            underlineView.Bottom = selected.Bottom;
        }

        #endregion

        #region Private Methods

        private bool NeedsUpdateTabs(params string[] texts)
        {
            // Titles are compared by ordinal string equality, so a change in letter case counts as
            // different.
            if (tabs.Count != texts.Length) return true;

            for (var i = 0; i < tabs.Count; i++)
            {
                if (!string.Equals(tabs[i].Text, texts[i]))
                    return true;
            }

            return false;
        }

        #endregion
    }
}
