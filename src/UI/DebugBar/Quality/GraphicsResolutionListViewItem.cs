/*
 * A list row with a fixed "Graphics Resolution" label and a dropdown; Initialize builds both and
 * forwards each dropdown change to the owner's GraphicsResolutionDropdownValueChanged callback.
 * The dropdown is also exposed as a property so the owner can access it directly.
 */
using PeldaRia.UI.Dropdown;
using PeldaRia.UI.ListView;
using PeldaRia.UI;
using Sydenor.UI.Factories;
using System;

namespace Sydenor.UI.DebugBar.Quality {
    public class GraphicsResolutionListViewItem : UIListViewItem {
        private UILabel nameLabel;

        public UIDropdown GraphicsResolutionDropdown { get; private set; }

        public Action<int> GraphicsResolutionDropdownValueChanged { get; set; }

        protected override void Initialize() {
            base.Initialize();

            nameLabel = LabelFactory.Create(transform, 25, FontTypeFace.Proportional);
            nameLabel.name = nameof(nameLabel);
            nameLabel.Text = "Graphics Resolution";
            nameLabel.Color = Colors.White;
            nameLabel.Alignment = UnityEngine.TextAnchor.MiddleLeft;
            nameLabel.HorizontalOverflow = UnityEngine.HorizontalWrapMode.Overflow;
            // The text is fixed, so trimming once here sizes the label for every layout.
            nameLabel.TrimSize();

            GraphicsResolutionDropdown = DropdownFactory.Create(transform, "GraphicsResolutionDropdown", ButtonSize.Plain);
            GraphicsResolutionDropdown.OnValueChanged.AddListener(OnGraphicsResolutionDropdownValueChanged);
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();

            nameLabel.Layout(0f, 0.5f, 0f, 0.5f, 20, 0f, 0f, 0f);
            GraphicsResolutionDropdown.Layout(1f, 0.5f, 1f, 0.5f, 0f, 0f, 20, 0);
        }

        public void OnGraphicsResolutionDropdownValueChanged(int quality) {
            // The index passed on is the selected dropdown position; with no callback assigned, it
            // is ignored.
            GraphicsResolutionDropdownValueChanged?.Invoke(quality);
        }


        /// <summary>
        /// This must run after Initialize, which creates the dropdown that the items are written
        /// to.
        /// </summary>
        public void SetGraphicsResolutionItems(string[] items) {
            GraphicsResolutionDropdown.SetItems(items);
        }

        public void SetGraphicsResolutionSelectedItem(int index) {
            GraphicsResolutionDropdown.SelectedIndex = index;
        }
    }
}
