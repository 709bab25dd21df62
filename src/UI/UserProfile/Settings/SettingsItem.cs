/*
 * A single settings row shows a title column (with an optional icon), a value column and, for
 * editable rows, inline numeric editing. Clicking an editable row hides the value label and shows
 * an input field and a Save button. SaveChanges parses and range-checks the typed text, then
 * either passes the number to the row's callback or shows the error label. A static field holds
 * the row currently being edited, so starting an edit on one row ends it on another. Hover,
 * selection and editing switch the row between a normal look and a highlighted look. Every setter
 * that changes content requests a new layout.
 */
using System;
using PeldaRia.Maths;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using Sydenor.UI.Common;
using PeldaRia.UI.Util;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Sydenor.UI.UserProfile.Settings
{
    public class SettingsItem : UIButton
    {
        /// <summary>
        /// This is the initial row size set in Initialize. SettingsView later sets the width, while
        /// the 88-unit height is what it adds up to size itself.
        /// </summary>
        const float ReferenceWidth = 976;
        const float ReferenceHeight = 88;

        /// <summary>
        /// This title column width is used until SetTitleColumnWidth changes it. The right inset
        /// does double duty: the title ends at column − 20 and the value column starts at column +
        /// 20.
        /// </summary>
        const float DefaultTitleColumnWidth = 194;
        const float TitleColumnLeftInset = 40;
        const float TitleColumnRightInset = 20;

        private const string PencilIconPath = "Images/Workouts/Icons/icon-pencil";

        /// <summary>
        /// This field is shared by every row and holds the one row in edit mode. StartEdit ends any
        /// other row's edit before claiming it. OnDeselect clears it, but EndEdit on its own leaves
        /// it set.
        /// </summary>
        protected static SettingsItem currentlyEditedSettingsItem;

        protected UILabel valueLabel;
        protected float titleColumnWidth;
        protected UIImage editIcon;
        protected Action<double> changeValueAction;
        protected bool editing;

        UIImage titleIcon;
        UILabel titleLabel;
        UILabel wrongValueLabel;
        UIView topSeparatorView;
        UIView bottomSeparatorView;
        bool isEditable;
        /// <summary>
        /// This holds a Time.time deadline set 0.05 s after a click starts editing. Until then
        /// OnDeselect returns early and ActivateClick ignores further clicks. As a result, a
        /// deselect that arrives right after the click, such as focus moving into EditField, does
        /// not close the edit.
        /// </summary>
        float deselectTimeProtection;
        int minimalValue;
        int maximalValue;
        /// <summary>
        /// This is tracked by OnPointerEnter and OnPointerExit so that EndEdit can leave the
        /// highlighted look in place while the pointer is still over the row.
        /// </summary>
        bool pointerIsOver;

        public UIInputField EditField { get; private set; }
        public UIButton SaveButton { get; private set; }

        /// <summary>
        /// SetNormalState runs last because it touches the separators and the edit icon, which must
        /// already have been created above.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            titleColumnWidth = DefaultTitleColumnWidth;

            Size = new Vector2(ReferenceWidth, ReferenceHeight);

            titleIcon = UIRect.Create<UIImage>(transform);
            titleIcon.name = "titleIcon";
            titleIcon.Size = new Vector2(32, 32);
            // The icon stays hidden until SetIcon receives a non-null sprite.
            titleIcon.Hidden = true;

            titleLabel = LabelFactory.Create(transform, typeFace: FontTypeFace.Proportional);
            titleLabel.name = "titleLabel";
            titleLabel.Alignment = TextAnchor.MiddleRight;
            titleLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
            titleLabel.Font = Fonts.Workouts.Roboto400;
            titleLabel.FontSize = 24;
            titleLabel.Color = Colors.Workouts.White40;

            valueLabel = LabelFactory.Create(transform, typeFace: FontTypeFace.Proportional);
            valueLabel.name = "valueLabel";
            valueLabel.Alignment = TextAnchor.MiddleLeft;
            valueLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            valueLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            valueLabel.Font = Fonts.Workouts.Roboto700;
            valueLabel.FontSize = 24;
            valueLabel.Color = Colors.Workouts.White;

            wrongValueLabel = LabelFactory.Create(transform, typeFace: FontTypeFace.Proportional);
            wrongValueLabel.name = "wrongValueLabel";
            wrongValueLabel.Alignment = TextAnchor.MiddleRight;
            wrongValueLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
            wrongValueLabel.Font = Fonts.Workouts.Roboto400;
            wrongValueLabel.FontSize = 16;
            wrongValueLabel.Color = Colors.Workouts.ImperialRed;
            // SaveChanges reveals this label after invalid input, and EndEdit hides it again.
            wrongValueLabel.Hidden = true;

            editIcon = UIRect.Create<UIImage>(transform);
            editIcon.Sprite = Resources.Load<Sprite>(PencilIconPath);
            editIcon.name = "editIcon";
            editIcon.Size = new Vector2(32, 32);

            SaveButton = ButtonFactory.Workouts.CreateJonquil(transform, I18n.Other.Get("save"),
                size: ButtonSize.Small, iconPosition: IconPosition.Left);
            SaveButton.Label.FontSize = 16;
            SaveButton.OnClick.AddListener(SaveChanges);
            SaveButton.Hidden = true;
            
            topSeparatorView = UIRect.Create<UIView>(transform);
            topSeparatorView.name = "topSeparatorView";
            topSeparatorView.Height = 1;

            bottomSeparatorView = UIRect.Create<UIView>(transform);
            bottomSeparatorView.name = "bottomSeparatorView";
            bottomSeparatorView.Height = 1;

            EditField = UIRect.Create<UIInputField>(transform);
            EditField.name = "EditField";
            EditField.BackgroundColor = Colors.Clear;
            // The decimal content type limits what can be typed, but SaveChanges still parses and
            // bounds-checks the text.
            EditField.ContentType = TMP_InputField.ContentType.DecimalNumber;
            EditField.KeyboardType = TouchScreenKeyboardType.DecimalPad;
            EditField.Label.Font = Fonts.Workouts.Roboto700;
            EditField.Label.FontSize = 24;
            EditField.Insets = new Insets(0, 0, 0, 0);
            EditField.Label.Color = Colors.White;
            EditField.Hidden = true;
            EditField.OnEnterPressed.AddListener((_) => SaveChanges());

            // Every click reaches ActivateClick, which starts editing only on editable rows.
            OnClick.AddListener(ActivateClick);
            SetNormalState();
        }

        /// <summary>
        /// SettingsViewController.Update calls this every frame on desktop and tvOS. It does
        /// nothing when no row is being edited.
        /// </summary>
        public static void UpdateNavigationForTvOS()
        {
            if (currentlyEditedSettingsItem)
            {
                currentlyEditedSettingsItem.CheckForDeselectOnTvOS();
            }
        }

        /// <summary>
        /// This ends the edit once focus has moved to anything other than the edit field, the Save
        /// button or the row itself. It calls OnDeselect with null, so the deselect time guard
        /// still applies.
        /// </summary>
        protected virtual void CheckForDeselectOnTvOS()
        {
            if (EventSystem.current.currentSelectedGameObject != EditField.gameObject &&
                EventSystem.current.currentSelectedGameObject != SaveButton.gameObject &&
                EventSystem.current.currentSelectedGameObject != this.gameObject)
            {
                OnDeselect(null);
            }
        }

        /// <summary>
        /// After this call, clicks start editing and the highlighted look shows the pencil icon.
        /// SaveChanges checks input against minValue and maxValue and passes it to
        /// changeValueAction. The error text is trimmed so its width is known when LayoutChildren
        /// places it left of the Save button.
        /// </summary>
        public void SetEditable(int minValue, int maxValue, string wrongValueText, Action<double> changeValueAction)
        {
            isEditable = true;
            this.AddComponent<MouseOverPointer>();

            minimalValue = minValue;
            maximalValue = maxValue;
            wrongValueLabel.Text = wrongValueText;
            wrongValueLabel.TrimSize();
            this.changeValueAction = changeValueAction;

            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// With isEditable false, ActivateClick ignores clicks and the highlighted look hides the
        /// edit icon. The message is shown through wrongValueLabel.
        /// </summary>
        public void SetEditDisabledWithError(string errorText)
        {
            isEditable = false;
            wrongValueLabel.Text = errorText;
            wrongValueLabel.TrimSize();
            wrongValueLabel.Active = true;

            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// The field is cleared rather than pre-filled, so the user types a new value instead of
        /// editing the displayed text.
        /// </summary>
        protected virtual void StartEdit()
        {
            EditField.Hidden = false;
            valueLabel.Hidden = true;
            SaveButton.Hidden = false;

            // For a Unity object this implicit bool test is false both for null and for a
            // destroyed row.
            if (currentlyEditedSettingsItem && currentlyEditedSettingsItem != this)
            {
                currentlyEditedSettingsItem.EndEdit();
            }

            currentlyEditedSettingsItem = this;
            EditField.Text = "";
            EditField.ActivateInputField();
            editing = true;
        }

        /// <summary>
        /// For example, with bounds 100–500, typing "250" parses, passes the bounds check, calls
        /// the callback with 250.0 and ends editing. Typing "abc" or "900" fails, so the error
        /// label appears, the field is emptied and refocused, and the row stays in edit mode.
        /// Because double.TryParse is given no culture, the decimal separator follows the current
        /// culture.
        /// </summary>
        public virtual void SaveChanges()
        {
            var success = double.TryParse(EditField.Text, out double newValue) &&
                          newValue.InBounds(minimalValue, maximalValue);

            if (success)
            {
                changeValueAction(newValue);
                EndEdit();
            }
            else
            {
                wrongValueLabel.Hidden = false;
                EditField.Text = "";
                EditField.ActivateInputField();
            }
        }

        /// <summary>
        /// The row restores its display state, but the highlight is kept while the pointer is still
        /// over the row so the hover look does not drop out.
        /// </summary>
        public virtual void EndEdit()
        {
            EditField.Hidden = true;
            SaveButton.Hidden = true;
            wrongValueLabel.Hidden = true;
            valueLabel.Hidden = false;
            editing = false;

            if (!pointerIsOver)
            {
                SetNormalState();
            }
        }

        /// <summary>
        /// A null icon hides the title icon, which also drops its width from
        /// GetPreferredTitleColumnWidth.
        /// </summary>
        public void SetIcon(Sprite icon)
        {
            titleIcon.Sprite = icon;
            titleIcon.Hidden = icon == null;

            NeedsLayoutChildren = true;
        }

        public void SetTitle(string title)
        {
            titleLabel.Text = title;
            // Trimming makes titleLabel.Width match the text, and GetPreferredTitleColumnWidth
            // relies on that width.
            titleLabel.TrimSize();

            NeedsLayoutChildren = true;
        }

        public void SetValue(string value)
        {
            valueLabel.Text = value;
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Returning early when the width is unchanged means the repeated calls from
        /// SettingsView.LayoutChildren do not request yet another layout.
        /// </summary>
        public void SetTitleColumnWidth(float width)
        {
            if (titleColumnWidth == width)
            {
                return;
            }

            titleColumnWidth = width;
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// This gives the width the title content needs, including both insets. For example, a
        /// 32-wide icon and a 100-wide title give 32 + 16 + 100 + 40 + 20 = 208. The same title
        /// without an icon gives 100 + 60 = 160.
        /// </summary>
        public float GetPreferredTitleColumnWidth()
        {
            float result = 0;

            if (titleIcon.Hidden)
            {
                result += titleLabel.Width;
            }
            else
            {
                result += titleIcon.Width;
                // The 16-unit gap is added only when there is title text to separate from the
                // icon.
                if (titleLabel.Width > 0f)
                {
                    result += 16;
                    result += titleLabel.Width;
                }
            }

            result += TitleColumnLeftInset + TitleColumnRightInset;

            return result;
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);

            SetHighlightedState();
            pointerIsOver = true;
        }

        /// <summary>
        /// While editing, the highlighted look is kept even after the pointer leaves.
        /// </summary>
        public override void OnPointerExit(PointerEventData eventData)
        {
            base.OnPointerExit(eventData);
            pointerIsOver = false;

            if (editing) return;

            SetNormalState();
        }

        /// <summary>
        /// For example, a click at Time.time 10.00 sets the guard to 10.05. Any click at or before
        /// 10.05 is then ignored by the &gt;= test, and OnDeselect ignores calls before 10.05.
        /// </summary>
        private void ActivateClick()
        {
            if (!isEditable || deselectTimeProtection >= Time.time) return;

            deselectTimeProtection = Time.time + 0.05f;
            SetHighlightedState();
            StartEdit();
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);

            SetHighlightedState();
        }

        /// <summary>
        /// Inside the guard window this returns before calling the base method, so the base
        /// deselect handling is skipped as well.
        /// </summary>
        public override void OnDeselect(BaseEventData eventData)
        {
            if (Time.time < deselectTimeProtection) return;

            base.OnDeselect(eventData);

            SetNormalState();
            EndEdit();

            if (currentlyEditedSettingsItem == this)
            {
                currentlyEditedSettingsItem = null;
            }
        }

        /// <summary>
        /// In the normal look the top separator is hidden and the bottom separator uses the dimmer
        /// surface color.
        /// </summary>
        private void SetNormalState()
        {
            BackgroundColor = Colors.Clear;
            topSeparatorView.Hidden = true;
            topSeparatorView.BackgroundColor = Colors.Workouts.Surface;
            bottomSeparatorView.BackgroundColor = Colors.Workouts.Surface;
            editIcon.Hidden = true;
        }

        /// <summary>
        /// The pencil icon appears only on editable rows, so rows made read-only by
        /// SetEditDisabledWithError highlight without it.
        /// </summary>
        protected void SetHighlightedState()
        {
            BackgroundColor = Colors.Workouts.White8;
            topSeparatorView.Hidden = false;
            topSeparatorView.BackgroundColor = Colors.Workouts.White24;
            bottomSeparatorView.BackgroundColor = Colors.Workouts.White24;
            editIcon.Hidden = !isEditable;
        }

        /// <summary>
        /// The title is right-aligned against the column edge, and the icon sits 16 units to its
        /// left. The value label and EditField start at column + 20. The edit icon, Save button and
        /// error label are aligned from the right edge.
        /// </summary>
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            titleLabel.Right = titleColumnWidth - TitleColumnRightInset;
            titleLabel.CenterY = Height / 2;

            if (!titleIcon.Hidden)
            {
                titleIcon.Right = titleLabel.Left - 16;
                titleIcon.CenterY = Height / 2;
            }

            editIcon.Right = Width - 28;
            editIcon.CenterY = Height / 2;

            valueLabel.Left = titleColumnWidth + TitleColumnRightInset;
            valueLabel.CenterY = Height / 2;
            // For example, with width 976 and column 208, the edit icon spans 916–948 and the
            // value label starts at 228 with width 916 − 228 − 16 = 672. The edit field gets 916 −
            // 228 − 64 = 624. Both widths are clamped at 0 for narrow rows.
            valueLabel.Width = Mathf.Max(0, editIcon.Left - valueLabel.Left - 16);
            valueLabel.Height = titleLabel.Height;

            EditField.Width = Mathf.Max(0, editIcon.Left - valueLabel.Left - 64);
            EditField.Height = valueLabel.Height;
            EditField.Left = titleColumnWidth + TitleColumnRightInset;
            EditField.CenterY = Height / 2;
            EditField.Label.Height = valueLabel.Height;

            topSeparatorView.Width = Width;
            topSeparatorView.Left = 0;
            topSeparatorView.Top = 0;

            bottomSeparatorView.Width = Width;
            bottomSeparatorView.Left = 0;
            bottomSeparatorView.Bottom = Height;
            
            SaveButton.CenterY = Height / 2;
            SaveButton.Right = Width - 24;

            wrongValueLabel.Height = titleLabel.Height;
            wrongValueLabel.CenterY = Height / 2;
            // The error label is placed relative to the Save button, so it depends on SaveButton
            // having been positioned just above.
            wrongValueLabel.Right = SaveButton.Left - 24;
        }
    }
}
