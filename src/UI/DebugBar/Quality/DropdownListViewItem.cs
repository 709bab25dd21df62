/*
 * A list row with a name label on the left and a dropdown on the right; Initialize builds both and
 * forwards each dropdown change to whatever DropdownValueChanged callback the owner assigns.
 */
using PeldaRia.UI.Dropdown;
using PeldaRia.UI.ListView;
using PeldaRia.UI;
using Sydenor.UI.Factories;
using System;

namespace Sydenor.UI.DebugBar.Quality {
    public class DropdownListViewItem : UIListViewItem {
        private UILabel nameLabel;

        private UIDropdown _dropdown;

        public Action<int> DropdownValueChanged { get; set; }

        protected override void Initialize() {
            base.Initialize();

            // SetName, SetDropdownItems and SetDropdownSelectedItem use the controls created here,
            // so they need Initialize to have run first.
            nameLabel = LabelFactory.Create(transform, 25, FontTypeFace.Proportional);
            nameLabel.name = nameof(nameLabel);
            nameLabel.Color = Colors.White;
            nameLabel.Alignment = UnityEngine.TextAnchor.MiddleLeft;
            nameLabel.HorizontalOverflow = UnityEngine.HorizontalWrapMode.Overflow;

            _dropdown = DropdownFactory.Create(transform, "dropdown", ButtonSize.Plain);
            _dropdown.OnValueChanged.AddListener(OnDropdownValueChanged);
        }

        public void SetName(string name) {
            nameLabel.Text = name;
            // Trimming after setting the text fits the label to the new name before the next
            // layout.
            nameLabel.TrimSize();
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();

            nameLabel.Layout(0f, 0.5f, 0f, 0.5f, 20, 0f, 0f, 0f);
            _dropdown.Layout(1f, 0.5f, 1f, 0.5f, 0f, 0f, 20, 0);
        }

        public void OnDropdownValueChanged(int value) {
            // If no callback is assigned, the change is ignored.
            DropdownValueChanged?.Invoke(value);
        }


        public void SetDropdownItems(string[] items) {
            _dropdown.SetItems(items);
        }

        public void SetDropdownSelectedItem(int index) {
            _dropdown.SelectedIndex = index;
        }
    }
}
