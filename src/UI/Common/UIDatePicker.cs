/*
 * Lets the user pick a date from day, month and year dropdowns, each led by a placeholder item at
 * index 0. Because of the placeholder, the day and month indices equal the day and month numbers,
 * while the year is parsed from the year dropdown's label text. Each change recolors its dropdown
 * by placeholder state and revalidates; an incomplete or impossible date shows the error label and
 * a border and raises ErrorMessageVisibilityChanged once per change of state. Date returns
 * DateTime.MinValue until all three parts form a real calendar date.
 */
using PeldaRia.UI;
using PeldaRia.UI.Dropdown;
using Sydenor.UI.Factories;
using UnityEngine;
using UnityEngine.Events;
using System;

namespace Sydenor.UI.Common
{
	public class UIDatePicker : UIView
	{
		private const int MaxItemsHeight = 200;

		private float errorLabelWidth;

		private const int MinDay = 1;
		private const int MaxDay = 31;
		/// <summary>
		/// Year bounds and month names are computed once, in the static constructor, when the type
		/// is first used.
		/// </summary>
		private static readonly int MinYear;
		private static readonly int MaxYear;
		private static readonly string[] months;

		public UILabel Label { get; private set; }
		public UILabel ErrorLabel { get; private set; }
		public UIDropdown DayDropdown { get; private set; }
		public UIDropdown MonthDropdown { get; private set; }
		public UIDropdown YearDropdown { get; private set; }

		static UIDatePicker()
		{
			// The range covers the current year and the 100 years before it.
			MinYear = DateTime.Now.Year - 100;
			MaxYear = DateTime.Now.Year;

			// Localized month names in calendar order; the month dropdown shows only their first
			// three characters.
			months = new[]
			{
				I18n.General.Get("january"),
				I18n.General.Get("february"),
				I18n.General.Get("march"),
				I18n.General.Get("april"),
				I18n.General.Get("may"),
				I18n.General.Get("june"),
				I18n.General.Get("july"),
				I18n.General.Get("august"),
				I18n.General.Get("september"),
				I18n.General.Get("october"),
				I18n.General.Get("november"),
				I18n.General.Get("december")
			};
		}

		public Color NotSelectedBackgroundColor { get; set; } = Color.gray;
		public Color SelectedBackgroundColor { get; set; } = Color.white;
		public Color NotSelectedForegroundColor { get; set; } = Color.black;
		public Color SelectedForegroundColor { get; set; } = Color.black;

		public Action OnClick { get; set; }
		public Action OnSelect { get; set; }

		public Action ErrorMessageVisibilityChanged { get; set; }

		public float ErrorLabelTextSize
		{
			get => ErrorLabel.FontSize;
			set => ErrorLabel.FontSize = value;
		}

		public float ErrorLabelLineSpacing
		{
			get => ErrorLabel.TextComponent.lineSpacing;
			set => ErrorLabel.TextComponent.lineSpacing = value;
		}

		public string LabelText
		{
			get => Label.Text;
			set
			{
				Label.Text = value;
				Label.TrimSize();
			}
		}

		public string ErrorMessageText
		{
			get => ErrorLabel.Text;
			set
			{
				ErrorLabel.Text = value;
				// A width of 0 means SetErrorLabelTrimWidthLayout has not set one, so the label is
				// sized to its text alone.
				if (errorLabelWidth.Equals(0))
				{
					ErrorLabel.TrimSize();
					return;
				}

				ErrorLabel.TrimSize(errorLabelWidth);
			}
		}

		public DateTime Date
		{
			get
			{
				if (!ValidateInputDate())
				{
					// Incomplete or impossible dates yield DateTime.MinValue instead of throwing.
					return DateTime.MinValue;
				}

				int dayIndex = DayDropdown.SelectedIndex;
				int monthIndex = MonthDropdown.SelectedIndex;
				// Day index 3 is day 3 because index 0 is the placeholder; the same holds for
				// months.
				return new DateTime(int.Parse(YearDropdown.Label.Text), monthIndex, dayIndex);
			}
		}

		protected override void Initialize()
		{
			base.Initialize();

			BackgroundColor = Color.white;

			Label = UIRect.Create<UILabel>(transform, "Label");
			Label.TrimSize();
			Label.Alignment = TextAnchor.MiddleLeft;
			Label.HorizontalOverflow = HorizontalWrapMode.Wrap;
			Label.VerticalOverflow = VerticalWrapMode.Truncate;
			Label.Color = Color.black;

			ErrorLabel = UIRect.Create<UILabel>(transform, "ErrorLabel");
			ErrorLabel.TrimSize();
			ErrorLabel.Alignment = TextAnchor.MiddleCenter;
			ErrorLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
			ErrorLabel.VerticalOverflow = VerticalWrapMode.Truncate;
			ErrorLabel.Active = false;

			DayDropdown = DropdownFactory.Create(transform, "DayDropdown", ButtonSize.Plain);
			DayDropdown.MaxHeight = MaxItemsHeight;
			DayDropdown.Width = 45;
			// The font size is applied to each item as it is added.
			DayDropdown.OnItemAdded.AddListener(i => i.Label.FontSize = 14);
			DayDropdown.OnValueChanged.AddListener(_ => UpdateDropdownColors(DayDropdown));

			MonthDropdown = DropdownFactory.Create(transform, "MonthDropdown", ButtonSize.Plain);
			MonthDropdown.MaxHeight = MaxItemsHeight;
			MonthDropdown.Width = 45;
			MonthDropdown.OnItemAdded.AddListener(i => i.Label.FontSize = 14);
			MonthDropdown.OnValueChanged.AddListener(_ => UpdateDropdownColors(MonthDropdown));

			YearDropdown = DropdownFactory.Create(transform, "YearDropdown", ButtonSize.Plain);
			YearDropdown.MaxHeight = MaxItemsHeight;
			YearDropdown.Width = 80;
			YearDropdown.OnItemAdded.AddListener(i => i.Label.FontSize = 14);
			YearDropdown.OnValueChanged.AddListener(_ => UpdateDropdownColors(YearDropdown));

			Size = new Vector2(200, 40);

			// Each list begins with its placeholder, so the real entries start at index 1.
			DayDropdown.AddItem(I18n.General.Get("dayShortcut"));
			for (int i = MinDay; i <= MaxDay; i++)
			{
				DayDropdown.AddItem(i.ToString());
			}

			MonthDropdown.AddItem(I18n.General.Get("monthShortcut"));
			foreach (string month in months)
			{
				// Substring needs every localized month name to be at least three characters long.
				MonthDropdown.AddItem(month.Substring(0, 3));
			}

			YearDropdown.AddItem(I18n.General.Get("yearShortcut"));
			// Years are listed newest first, so index 1 is the current year.
			for (int i = MaxYear; i >= MinYear; i--)
			{
				YearDropdown.AddItem(i.ToString());
			}
		}

		protected override void Start()
		{
			// The placeholders are selected before the validation listeners are attached, so this
			// reset cannot run ValidateAndShowError through them.
			DayDropdown.SelectedIndex = 0;
			MonthDropdown.SelectedIndex = 0;
			YearDropdown.SelectedIndex = 0;

			DayDropdown.OnValueChanged.AddListener(_ => ValidateAndShowError());
			DayDropdown.OnClick.AddListener(() => OnClick?.Invoke());
			DayDropdown.OnSelected.AddListener(_ => OnSelect?.Invoke());

			MonthDropdown.OnValueChanged.AddListener(_ => ValidateAndShowError());
			MonthDropdown.OnClick.AddListener(() => OnClick?.Invoke());
			MonthDropdown.OnSelected.AddListener(_ => OnSelect?.Invoke());

			YearDropdown.OnValueChanged.AddListener(_ => ValidateAndShowError());
			YearDropdown.OnClick.AddListener(() => OnClick?.Invoke());
			YearDropdown.OnSelected.AddListener(_ => OnSelect?.Invoke());
		}

		private void UpdateDropdownColors(UIDropdown dropdown)
		{
			// Index 0 is the placeholder and gets the not-selected colors.
			dropdown.BackgroundColor = dropdown.SelectedIndex == 0 ? NotSelectedBackgroundColor : SelectedBackgroundColor;
			dropdown.Label.Color = dropdown.SelectedIndex == 0 ? NotSelectedForegroundColor : SelectedForegroundColor;
		}

		public void ValidateAndShowError()
		{
			bool valid = ValidateInputDate();
			// Returns when visibility already matches, so the border and the event change only
			// when validity flips.
			if (ErrorLabel.Hidden == valid)
			{
				return;
			}

			ErrorLabel.Hidden = valid;
			BorderWidth = valid ? 0 : 2;
			ErrorMessageVisibilityChanged?.Invoke();
		}

		private bool ValidateInputDate()
		{
			int dayIndex = DayDropdown.SelectedIndex;
			// Any dropdown still on its placeholder makes the date invalid.
			if (dayIndex == 0) return false;
			int monthIndex = MonthDropdown.SelectedIndex;
			if (monthIndex == 0) return false;
			int yearIndex = YearDropdown.SelectedIndex;
			if (yearIndex == 0) return false;

			if (!int.TryParse(YearDropdown.Label.Text, out int year))
			{
				return false;
			}

			try
			{
				// The constructor throws for days past the month's end, e.g. day 31 of month 4 or
				// 29 February in a non-leap year, and that counts as invalid.
				new DateTime(year, monthIndex, dayIndex);
			}
			catch (ArgumentOutOfRangeException)
			{
				return false;
			}

			return true;
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			Label.TrimSize();
			Label.Layout(0f, 0.5f, 0f, 0.5f, 10, 0, 0, 0);
			YearDropdown.Layout(1f, 0.5f, 1f, 0.5f, 0, 0, 10, 0);
			// The year dropdown is placed first; month and day are then chained leftward from it
			// with 10-unit gaps and shared vertical centers.
			MonthDropdown.Right = YearDropdown.Left - 10;
			MonthDropdown.CenterY = YearDropdown.CenterY;
			DayDropdown.Right = MonthDropdown.Left - 10;
			DayDropdown.CenterY = MonthDropdown.CenterY;

			ErrorLabel.Layout(0.5f, 1f, 0.5f, 0, 0, 0, 0, 0);
		}

		public void SetErrorLabelTrimWidthLayout(float width)
		{
			// The stored width is reused by ErrorMessageText on each later text change.
			errorLabelWidth = width;
			ErrorLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
			ErrorLabel.VerticalOverflow = VerticalWrapMode.Overflow;
			ErrorLabel.TrimSize(width);
		}
	}
}
