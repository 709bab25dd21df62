/*
 * A "personal data" panel has a heading, a separator and six SettingsItem rows stacked beneath
 * them. Awake attaches a SettingsViewController, which fills in the values and makes rows
 * editable. The setter methods turn raw values into display text for each row. LayoutChildren
 * stacks the rows in list order and gives all of them the widest preferred title column, so the
 * value columns line up.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend;
using Sydenor.Backend.Career;
using Sydenor.Backend.User;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.UI.UserProfile.Settings
{
    public class SettingsView : UIView
    {
        const float ReferenceWidth = 976;

        /// <summary>
        /// The separator and the first row start at this offset, and SetPreferredHeight begins its
        /// sum from it too.
        /// </summary>
        const float SettingsItemsTop = 104;

        UILabel titleLabel;
        UIView separatorView;
        List<SettingsItem> settingsItems;

        public SettingsItem UsernameItem { get; private set; }
        public SettingsItem DateOfBirthItem { get; private set; }
        
        public SettingsGenderItem GenderItem { get; private set; }

        public SettingsItem WeightItem { get; private set; }
        public SettingsItem HeightItem { get; private set; }
        public SettingsItem FtpItem { get; private set; }

        /// <summary>
        /// The controller added here finds this view with GetComponent in its own Awake.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            this.AddComponent<SettingsViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            titleLabel = LabelFactory.Create(transform, typeFace: FontTypeFace.Proportional);
            titleLabel.name = "titleLabel";
            titleLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            titleLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            titleLabel.Alignment = TextAnchor.MiddleLeft;
            titleLabel.Font = Fonts.Workouts.BarlowCondensed500;
            titleLabel.FontSize = 56;
            titleLabel.Color = Colors.Workouts.White;
            titleLabel.Text = I18n.Other.Get("personalData").ToUpper();

            separatorView = UIRect.Create<UIView>(transform);
            separatorView.name = "separatorView";
            separatorView.Height = 1;
            separatorView.BackgroundColor = Colors.Workouts.Surface;

            UsernameItem = CreateSettingsItem(I18n.Other.Get("profileUsername"));
            UsernameItem.name = "UsernameItem";

            DateOfBirthItem = CreateSettingsItem(I18n.Other.Get("profileDateOfBirth"));
            DateOfBirthItem.name = "DateOfBirthItem";
            
            GenderItem = CreateGenderSettingsItem(I18n.Other.Get("profileGender"));
            GenderItem.name = "GenderItem";
            
            WeightItem = CreateSettingsItem(I18n.Other.Get("profileWeight"));
            WeightItem.name = "WeightItem";
            
            HeightItem = CreateSettingsItem(I18n.Other.Get("profileHeight"));
            HeightItem.name = "HeightItem";

            FtpItem = CreateSettingsItem(I18n.Other.Get("profileFtp"));
            FtpItem.name = "FtpItem";

            // The on-screen order is taken from this list, with FTP at the top and username at the
            // bottom, regardless of creation order. Only rows in this list are counted for height
            // and title width.
            settingsItems = new List<SettingsItem>
            {
                FtpItem,
                WeightItem,
                GenderItem,
                DateOfBirthItem,
                HeightItem,
                UsernameItem
            };

            Width = ReferenceWidth;
            // The height is the offset plus each row's current Height. With six rows at their
            // 88-unit reference height, that is 104 + 528 = 632.
            SetPreferredHeight();
        }

        public void SetUserName(string username)
        {
            UsernameItem.SetValue(username);
        }

        /// <summary>
        /// A default DateTime is treated as not set and shows a localized placeholder instead of a
        /// formatted date.
        /// </summary>
        public void SetDateOfBirth(DateTime date)
        {
            if (date != default(DateTime))
            {
                DateOfBirthItem.SetValue(CareerHelper.FormatDate(date));
                return;
            }

            DateOfBirthItem.SetValue(I18n.Other.Get("profileDateOfBirthNotSet"));
        }

        /// <summary>
        /// Any gender other than Male or Female is shown as "-".
        /// </summary>
        public void SetGender(UserGender gender)
        {
            string result = "-";
            
            if (gender == UserGender.Male)
            {
                result = I18n.Other.Get("userProfileGenderMale");
            }else if (gender == UserGender.Female)
            {
                result = I18n.Other.Get("userProfileGenderFemale");
            }
            
            GenderItem.SetValue(result);
        }

        public void SetWeight(double kilograms, UnitSystem unitSystem)
        {
            var formattedWeight = Utils.Units.FormatWeight(kilograms, unitSystem);
            WeightItem.SetValue(formattedWeight);
        }

        /// <summary>
        /// Height arrives in centimeters and is converted to meters before formatting, so 180 cm is
        /// passed on as 1.8.
        /// </summary>
        public void SetHeight(double centimeters, UnitSystem unitSystem)
        {
            var formattedHeight = Utils.Units.FormatHeight(
                UnitConverter.ConvertLength(centimeters, Unit.Centimeter, Unit.Meter),
                unitSystem);
            HeightItem.SetValue(formattedHeight);
        }

        public void SetFtp(int ftp)
        {
            FtpItem.SetValue(ftp.ToString());
        }

        public void SetPreferredHeight()
        {
            float newHeight = SettingsItemsTop;

            foreach (var item in settingsItems)
            {
                newHeight += item.Height;
            }

            Height = newHeight;
        }

        /// <summary>
        /// The default null icon leaves the title icon hidden.
        /// </summary>
        private SettingsItem CreateSettingsItem(string title, Sprite icon = null)
        {
            var item = UIRect.Create<SettingsItem>(transform, "item");
            item.SetTitle(title);
            item.SetIcon(icon);

            return item;
        }
        
        private SettingsGenderItem CreateGenderSettingsItem(string title, Sprite icon = null)
        {
            var item = UIRect.Create<SettingsGenderItem>(transform, "item");
            item.SetTitle(title);
            item.SetIcon(icon);

            return item;
        }

        /// <summary>
        /// The rows are placed end to end, each starting at the previous row's bottom. The shared
        /// title column is computed only after that, so every row's title label has already been
        /// trimmed by SetTitle.
        /// </summary>
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            titleLabel.TrimSize();
            titleLabel.Width = Width;
            titleLabel.Position = new Vector2(0, 0);

            separatorView.Width = Width;
            separatorView.Left = 0;
            separatorView.Top = SettingsItemsTop;

            float top = separatorView.Top;
            foreach (var item in settingsItems)
            {
                item.Width = Width;
                item.Left = 0;
                item.Top = top;
                top = item.Bottom;
            }

            var titleColumnWidth = GetTitleColumnWidth();

            foreach (var item in settingsItems)
            {
                item.SetTitleColumnWidth(titleColumnWidth);
            }
        }

        /// <summary>
        /// This returns the largest preferred width over all rows, or 0 for an empty list. For
        /// example, rows needing 160 and 208 give 208 for every row.
        /// </summary>
        private float GetTitleColumnWidth()
        {
            var result = 0f;

            for (int i = 0; i < settingsItems.Count; i++)
            {
                result = Mathf.Max(settingsItems[i].GetPreferredTitleColumnWidth(), result);
            }

            return result;
        }
    }
}
