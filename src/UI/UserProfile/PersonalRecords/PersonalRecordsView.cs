/*
 * Shows personal records as a table: a title, two medal headers (all time and last month), and one
 * row per record type with its value labels, separated by 1-point delimiter lines. The controller
 * component added in Awake loads the data and calls Repopulate, which builds rows from
 * controller.Data. Each row adds one delimiter, so delimiters holds one more entry than lines;
 * index 0 sits under the headers. CalculateHeight derives the height from the delimiter count and
 * notifies the parent through NeedsLayoutChildrenInParent. With no rows the height is 0 and every
 * element is hidden.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using PeldaRia;
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using TMPro;
using UnityEngine;
using Sydenor.Backend.PersonalRecords.Model;

namespace Sydenor.UI.UserProfile.PersonalRecords
{
    public class PersonalRecordsView : UIView
    {
        private const string AllTimeHeaderIconPath = "Images/Icons/icon-medal-gold";
        private const string LastMonthHeaderIconPath = "Images/Icons/icon-medal-silver";

        /// <summary>
        /// Header label x inside its header; value labels use header.Left plus this, so they line
        /// up with the header text rather than the icon.
        /// </summary>
        private const float HeaderTextIndent = 54f;
        private const float HeaderBottomIndent = 48f;
        /// <summary>
        /// Vertical distance between successive row tops, also used per row in CalculateHeight.
        /// </summary>
        private const float LineHeight = 88f;

        public Action NeedsLayoutChildrenInParent;

        private readonly List<UIView> delimiters = new();
        /// <summary>
        /// lastMonth is null when a record type has no 30-day record.
        /// </summary>
        private readonly List<(UILabel type, UILabel allTime, UILabel lastMonth)> lines = new ();

        private PersonalRecordsViewController controller;

        private UILabel titleLabel;
        private UIView allTimeHeader;
        private UIView lastMonthHeader;

        protected override void Awake()
        {
            base.Awake();

            // The controller's own Awake finds this view with GetComponent on the same GameObject.
            controller = this.AddComponent<PersonalRecordsViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            titleLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            titleLabel.name = "titleLabel";
            titleLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            titleLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            titleLabel.HorizontalAlignment = HorizontalAlignmentOptions.Left;
            titleLabel.VerticalAlignment = VerticalAlignmentOptions.Middle;
            titleLabel.Font = Fonts.Workouts.BarlowCondensed500;
            titleLabel.FontSize = 56;
            titleLabel.Color = Colors.Workouts.White;
            titleLabel.Text = I18n.Other.Get("userProfilePersonalRecordsTitle").ToUpper();
            titleLabel.TrimSize();

            allTimeHeader = CreateHeader(
                I18n.Other.Get("userProfilePersonalRecordsAllTimeHeader").ToUpper(),
                AllTimeHeaderIconPath,
                Colors.Workouts.Jonquil,
                nameof(allTimeHeader)
            );

            lastMonthHeader = CreateHeader(
                I18n.Other.Get("userProfilePersonalRecordsLastMonthHeader").ToUpper(),
                LastMonthHeaderIconPath,
                Colors.Workouts.White,
                nameof(lastMonthHeader)
            );

            // Delimiter 0, which separates the headers from the first row; the row delimiters come
            // later, from CreateLine.
            AddDelimiter();

            CalculateHeight();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // With no rows the height is 0, so the title, headers and first delimiter are hidden
            // as well.
            if (lines.Count == 0)
            {
                titleLabel.Active = false;
                allTimeHeader.Active = false;
                lastMonthHeader.Active = false;
                delimiters[0].Active = false;

                return;
            }

            titleLabel.Active = true;
            allTimeHeader.Active = true;
            lastMonthHeader.Active = true;
            delimiters[0].Active = true;

            // Row type labels are right-aligned to the widest type label plus 60; for example, a
            // widest label of 120 puts every right edge at 180.
            var typeHeaderWidth = lines.Count > 0 ? lines.Max(line => line.type.Width) : 100f;
            var lastMonthHeaderWidth = lines.Count > 0 ? lines.Max(line => line.lastMonth != null ? line.lastMonth.Width : 0f) : 100f;

            // The last-month header needs at least 180 points from the right edge. Example: a
            // widest value of 90 gives 90 + 54 + 20 = 164, so 180 is used; a value of 150 gives
            // 224.
            lastMonthHeader.Left = Width - Mathf.Max(lastMonthHeaderWidth + HeaderTextIndent + 20f, 180f);
            // The all-time header is centred in the gap between the title and the last-month
            // header.
            allTimeHeader.CenterX = (titleLabel.Right + lastMonthHeader.Left) * 0.5f;
            lastMonthHeader.CenterY = allTimeHeader.CenterY = titleLabel.CenterY;

            delimiters.ForEach(delimiter =>
            {
                delimiter.Width = Width;
                delimiter.Left = 0f;
            });

            delimiters[0].Top = titleLabel.Bottom + HeaderBottomIndent;

            if (lines.Count == 0)
            {
                return;
            }

            for (var i = 0; i < lines.Count; i++)
            {
                var (type, allTime, lastMonth) = lines[i];
                // Example: with delimiter 0 at top 150, row 0 sits at 182 and row 1 at 270.
                var top = delimiters[0].Top + 32f + LineHeight * i;

                type.Top = top;
                type.Right = typeHeaderWidth + 60f;

                allTime.Top = top;
                allTime.Left = allTimeHeader.Left + HeaderTextIndent;

                if (lastMonth != null)
                {
                    lastMonth.Top = top;
                    lastMonth.Left = lastMonthHeader.Left + HeaderTextIndent;
                }

                // Delimiter i + 1 goes 32 below row i; this indexing depends on there being one
                // more delimiter than rows.
                delimiters[i + 1].Top = type.Bottom + 32f;
            }
        }

        /// <summary>
        /// Appends one row for each record type that has items, then recomputes the height. Nothing
        /// happens until the controller has data.
        /// </summary>
        public void Repopulate()
        {
            if (controller.Data == null)
            {
                return;
            }

            foreach (var (type, items) in controller.Data)
            {
                // Null or empty lists are skipped here because CreateLine throws on them.
                if (items is {Count: > 0})
                {
                    lines.Add(CreateLine(items, controller.UnitSystem));
                }
            }

            CalculateHeight();
        }

        private (UILabel type, UILabel allTime, UILabel lastMonth) CreateLine(
            [NotNull] IReadOnlyList<PersonalRecordItem> items, 
            UnitSystem unitSystem)
        {
            if (items is null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            if (items.Count == 0)
            {
                throw new ArgumentOutOfRangeException(nameof(items));
            }

            var typeLabel = LabelFactory.Create(transform, items[0].RootName, 24, Fonts.Workouts.Roboto400);
            typeLabel.name = $"typeName_{items[0].Type.ToString()}";
            typeLabel.Color = Colors.Workouts.White40;

            // Each type needs an all-time item, because First throws when none matches. A missing
            // 30-day item just yields null through FirstOrDefault.
            var allTimeLabel = CreateValueLabel(items.First(item => item is not null && item.Period is PersonalRecordPeriod.AllTime), unitSystem);
            var lastMonthLabel = CreateValueLabel(items.FirstOrDefault(item => item is not null && item.Period is PersonalRecordPeriod.Days30), unitSystem);

            // Adds one delimiter per row, keeping the count one ahead of lines.
            AddDelimiter();

            return (typeLabel, allTimeLabel, lastMonthLabel);
        }

        private void CalculateHeight()
        {
            // Example: a 60-high title and 3 rows (4 delimiters) give 60 + 48 + 3 × 88 = 372. The
            // parent is told so it can lay itself out again.
            Height = lines.Count > 0 ? titleLabel.Height + HeaderBottomIndent + (delimiters.Count - 1) * LineHeight : 0;
            NeedsLayoutChildrenInParent?.Invoke();
        }

        private void AddDelimiter()
        {
            var delimiter = UIRect.Create<UIView>(transform, "delimiter");
            delimiter.BackgroundColor = Colors.Workouts.Surface;
            delimiter.Height = 1f;
            delimiters.Add(delimiter);
        }

        private UIView CreateHeader(string text, string icon, Color color, string goName)
        {
            var header = UIRect.Create<UIView>(transform, goName);
            var headerLabel = LabelFactory.Create(header.transform, text, 20, Fonts.Workouts.Roboto700);
            headerLabel.Color = color;
            headerLabel.HorizontalAlignment = HorizontalAlignmentOptions.Left;
            headerLabel.VerticalAlignment = VerticalAlignmentOptions.Middle;
            headerLabel.EnableWordWrapping = true;
            headerLabel.OverflowMode = TextOverflowModes.Overflow;
            headerLabel.Position = new Vector2(HeaderTextIndent, -1);
            headerLabel.TrimSize();

            // The 73-point medal icon is placed partly left of the header's origin, with the text
            // starting at HeaderTextIndent.
            var iconImage = UIRect.Create<UIImage>(header.transform);
            iconImage.Sprite = Resources.Load<Sprite>(icon);
            iconImage.Size = Vector2.one * 73f;
            iconImage.Position = new Vector2(-21.4f, 0f);

            // The header width ends at the label's right edge, so the header measures from its
            // origin to the end of the text.
            header.Size = new Vector2(headerLabel.Right, 50);

            return header;
        }

        private UILabel CreateValueLabel(PersonalRecordItem item, UnitSystem unitSystem)
        {
            // Returns no label for a missing record, which leaves lastMonth null in the row.
            if (item is null)
            {
                return null;
            }

            // The value is formatted for the user's unit system at creation time, so a later unit
            // change needs new rows.
            var label = LabelFactory.Create(transform, PersonalRecordsHelper.FormatQuantity(item.Value, item.Type, unitSystem), 24, Fonts.Workouts.Roboto700);
            label.name = $"typeName_{item.RootName}";
            label.Color = Colors.Workouts.White;

            return label;
        }
    }
}
