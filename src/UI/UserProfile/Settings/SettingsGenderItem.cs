/*
 * Settings row for gender that, while editing, replaces its value label with a two-item dropdown
 * and a save button, and writes the chosen index back through changeValueAction.
 */
using PeldaRia.UI;
using PeldaRia.UI.Dropdown;
using Sydenor.UI.Factories;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Sydenor.UI.UserProfile.Settings
{
    public class SettingsGenderItem : SettingsItem
    {
        public UIDropdown Dropdown;
        private UIView borderView;

        protected override void Initialize()
        {
            base.Initialize();
            
            // Items are added male first and female second, so these are the indices passed on
            // save; the dropdown stays hidden until editing starts.
            Dropdown = DropdownFactory.Workouts.Create(transform, "Dropdown", ButtonSize.Plain);
            Dropdown.AddItem(I18n.Other.Get("userProfileGenderMale"));
            Dropdown.AddItem(I18n.Other.Get("userProfileGenderFemale"));
            Dropdown.Hidden = true;
            
            // A rounded 1-pixel border is drawn over the item list; it is not masked and does not
            // catch clicks.
            borderView = UIRect.Create<UIView>(Dropdown.ItemsView.transform, "borderView");
            borderView.CornerRadius = 12 * Vector4.one;
            borderView.ImageComponent.maskable = false;
            borderView.RaycastTarget = false;
            borderView.BorderWidth = 1;
            borderView.BorderColor = Colors.Workouts.White24;
        }

        protected override void CheckForDeselectOnTvOS()
        {
            // Editing ends only when focus has left the dropdown, the save button, the row itself
            // and every dropdown item.
            if (EventSystem.current.currentSelectedGameObject != Dropdown.gameObject
                && EventSystem.current.currentSelectedGameObject != SaveButton.gameObject
                && EventSystem.current.currentSelectedGameObject != gameObject
                && !IsAnyOfDropdownSelected())
            {
                OnDeselect(null);
            }
        }

        private bool IsAnyOfDropdownSelected()
        {
            for (int i = 0; i < Dropdown.ItemCount; i++)
            {
                if (Dropdown.GetItem(i).gameObject == EventSystem.current.currentSelectedGameObject)
                {
                    return true;
                }
            }
            return false;
        }

        protected override void StartEdit()
        {
            valueLabel.Hidden = true;
            Dropdown.Hidden = false;
            SaveButton.Hidden = false;

            // Ends any other row's edit first, so only one settings item is edited at a time.
            if (currentlyEditedSettingsItem && currentlyEditedSettingsItem != this)
            {
                currentlyEditedSettingsItem.EndEdit();
            }

            currentlyEditedSettingsItem = this;
            
            // Starts the dropdown from the currently shown value and opens its list right away.
            Dropdown.Text = valueLabel.Text;
            Dropdown.ShowItems();

            editing = true;
        }

        public override void EndEdit()
        {
            SaveButton.Hidden = true;
            Dropdown.Hidden = true;
            valueLabel.Hidden = false;

            editing = false;
        }

        public override void SaveChanges()
        {
            if (Dropdown.SelectedIndex < 0)
            {
                // save nothing
                return;
            }
            
            // The index is passed on before the label text is updated to the chosen item's text.
            changeValueAction(Dropdown.SelectedIndex);
            
            string value = Dropdown.GetItem(Dropdown.SelectedIndex).Text;
            Dropdown.Text = value;
            SetValue(value);

            EndEdit();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Fixed-size dropdown placed 20 units right of the title column and centred
            // vertically.
            Dropdown.Width = 151;
            Dropdown.Height = 56;
            Dropdown.Left = titleColumnWidth + 20;
            Dropdown.CenterY = Height / 2;

            borderView.Size = Dropdown.ItemsView.Size;
            borderView.Position = Vector2.zero;
            
            // A zero items width means the list has not been laid out yet, so another layout pass
            // is requested to size the border again.
            if(Dropdown.ItemsView.Width == 0)
                NeedsLayoutChildren = true;
        }
    }
}
