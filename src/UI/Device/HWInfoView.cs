/*
 * Shows a device's hardware details as a grid of caption and value labels. Initialize creates
 * seven caption-value pairs, caches the Layout grid in the layout field and styles each cell, with
 * even columns as captions and odd columns as values. LayoutChildren splits the height equally
 * among rows and places each cell by fractional column widths, stretching a label across any empty
 * cells after it in its row. Subclasses can override the grid, widths and colours. The setters
 * only replace value text, and ShowEmpty toggles visibility of every label.
 */
using System.Linq;

using PeldaRia.UI;

using UnityEngine;

using Sydenor.UI.Factories;

namespace Sydenor.UI.Device
{
    public class HWInfoView : UIView
    {
        protected UILabel manufactureLabel;
        protected UILabel manufactureValueLabel;

        protected UILabel firmwareLabel;
        protected UILabel firmwareValueLabel;

        protected UILabel softwareLabel;
        protected UILabel softwareValueLabel;

        protected UILabel hardwareLabel;
        protected UILabel hardwareValueLabel;

        protected UILabel serialLabel;
        protected UILabel serialValueLabel;

        protected UILabel modelLabel;
        protected UILabel modelValueLabel;

        protected UILabel sensorLocationLabel;
        protected UILabel sensorLocationValueLabel;

        /// <summary>
        /// Fractions of the view width per column; the last entry is filled in by Initialize.
        /// </summary>
        private static readonly float[] columnPercentileWidths = { 0.35F, 0.18F, 0.32F, 0 }; 
        /// <summary>
        /// Overrides must return at least four entries, since Initialize writes index 3 and layout
        /// reads widths by column index.
        /// </summary>
        protected virtual float[] ColumnPercentileWidths => columnPercentileWidths;

        private float labelHeight;

        /// <summary>
        /// Rows of labels indexed by column; a null cell lets the previous label in the row extend
        /// across it.
        /// </summary>
        protected UILabel[][] layout;

        protected override void Initialize()
        {
            base.Initialize();

            // The fourth column takes what remains: 1 - (0.35 + 0.18 + 0.32) = 0.15. The default
            // array is static, so this write is shared by every instance that does not override
            // the widths.
            ColumnPercentileWidths[3] = 1 - ColumnPercentileWidths.Take(3).Sum();

            manufactureLabel = LabelFactory.Create(transform, 12);
            manufactureLabel.name = nameof(manufactureLabel);
            manufactureLabel.Text = I18n.Settings.Get("deviceManufacturerNameLabel");

            manufactureValueLabel = LabelFactory.Create(transform, 12);
            manufactureValueLabel.name = nameof(manufactureValueLabel);

            softwareLabel = LabelFactory.Create(transform, 12);
            softwareLabel.name = nameof(softwareLabel);
            softwareLabel.Text = I18n.Settings.Get("deviceSoftwareRevisionLabel");
            
            softwareValueLabel = LabelFactory.Create(transform, 12);
            softwareValueLabel.name = nameof(softwareValueLabel);

            firmwareLabel = LabelFactory.Create(transform, 12);
            firmwareLabel.name = nameof(firmwareLabel);
            firmwareLabel.Text = I18n.Settings.Get("deviceFirmwareRevisionLabel");
            
            firmwareValueLabel = LabelFactory.Create(transform, 12);
            firmwareValueLabel.name = nameof(firmwareValueLabel);

            hardwareLabel = LabelFactory.Create(transform, 12);
            hardwareLabel.name = nameof(hardwareLabel);
            hardwareLabel.Text = I18n.Settings.Get("deviceHardwareRevisionLabel");
            
            hardwareValueLabel = LabelFactory.Create(transform, 12);
            hardwareValueLabel.name = nameof(hardwareValueLabel);

            serialLabel = LabelFactory.Create(transform, 12);
            serialLabel.name = nameof(serialLabel);
            serialLabel.Text = I18n.Settings.Get("deviceSerialNumberLabel");
            
            serialValueLabel = LabelFactory.Create(transform, 12);
            serialValueLabel.name = nameof(serialValueLabel);

            modelLabel = LabelFactory.Create(transform, 12);
            modelLabel.name = nameof(modelLabel);
            modelLabel.Text = I18n.Settings.Get("deviceModelNumberLabel");
            
            modelValueLabel = LabelFactory.Create(transform, 12);
            modelValueLabel.name = nameof(modelValueLabel);

            sensorLocationLabel = LabelFactory.Create(transform, 12);
            sensorLocationLabel.name = nameof(sensorLocationLabel);
            sensorLocationLabel.Text = I18n.Settings.Get("deviceSensorLocationLabel");
            
            sensorLocationValueLabel = LabelFactory.Create(transform, 12);
            sensorLocationValueLabel.name = nameof(sensorLocationValueLabel);

            // Layout builds new arrays on each access, so the grid is read once here and this
            // cached copy serves layout and SetFontSize.
            layout = Layout;
            for (byte i = 0; i < layout.Length; i++)
            {
                for (byte j = 0; j < layout[i].Length; j++)
                {
                    // Unity's object test skips null cells and destroyed labels.
                    if (layout[i][j])
                    {
                        layout[i][j].Alignment = TextAnchor.MiddleLeft;
                        layout[i][j].TextComponent.lineSpacing = 0.7f;
                        // Columns 0 and 2 are captions, columns 1 and 3 values.
                        layout[i][j].Color = j % 2 == 0 ? LabelColor : ValueColor;
                    }
                }
            }

        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Example: a 120-high view with four rows gives each row 30.
            labelHeight = Height / layout.Length;
      
            UILabel last = null;
            for (byte y = 0; y < layout.Length; y++)
            {
                for (byte x = 0; x < layout[y].Length; x++)
                {
                    if (layout[y][x])
                    {
                        last = layout[y][x];
                        LayoutLabel(last, x, y);
                    }
                    else if (last)
                    {
                        // In the manufacturer row the value label spans columns 1 to 3, 0.18 +
                        // 0.32 + 0.15 = 0.65 of the width. last is reset after each row, so a null
                        // cell at the start of a row widens nothing.
                        last.Width += ColumnPercentileWidths[x] * Width;
                    }
                }

                last = null;
            }
        }

        protected virtual Color LabelColor => Colors.Black;
        protected virtual Color ValueColor => Colors.Black80;

        /// <summary>
        /// Four rows of caption-value pairs; the manufacturer has the first row to itself.
        /// </summary>
        protected virtual UILabel[][] Layout => new[]
        {
            new[]{ manufactureLabel, manufactureValueLabel, null, null },
            new[]{ firmwareLabel, firmwareValueLabel, serialLabel, serialValueLabel, },
            new[]{ softwareLabel, softwareValueLabel, modelLabel, modelValueLabel, },
            new[]{ hardwareLabel, hardwareValueLabel, sensorLocationLabel, sensorLocationValueLabel, },
        };

        public void SetFontSize(int size)
        {
            // Only labels in the cached grid change, so any label an override leaves out of Layout
            // keeps its size.
            for (byte i = 0; i < layout.Length; i++)
            {
                for (byte j = 0; j < layout[i].Length; j++)
                {
                    if (layout[i][j])
                    {
                        layout[i][j].FontSize = size;
                    }
                }
            }
        }

        private void LayoutLabel(UIRect label, byte x, byte y)
        {
            // Width is the column's fraction of the view width; height is one row.
            label.Size = new Vector2(ColumnPercentileWidths[x] * Width, labelHeight);
            // The left edge is the sum of the earlier column fractions; for x = 2 that is (0.35 +
            // 0.18) × Width = 0.53 × Width.
            label.Left = ColumnPercentileWidths.Take(x).Sum() * Width;
            label.Top = y * labelHeight;
        }

        /// <summary>
        /// The default true hides every caption and value label; passing false shows them again.
        /// </summary>
        public virtual void ShowEmpty(bool showEmpty = true)
        {
            manufactureLabel.Hidden = showEmpty;
            manufactureValueLabel.Hidden = showEmpty;
            sensorLocationLabel.Hidden = showEmpty;
            sensorLocationValueLabel.Hidden = showEmpty;
            firmwareLabel.Hidden = showEmpty;
            firmwareValueLabel.Hidden = showEmpty;
            softwareLabel.Hidden = showEmpty;
            softwareValueLabel.Hidden = showEmpty;
            hardwareLabel.Hidden = showEmpty;
            hardwareValueLabel.Hidden = showEmpty;
            serialLabel.Hidden = showEmpty;
            serialValueLabel.Hidden = showEmpty;
            modelLabel.Hidden = showEmpty;
            modelValueLabel.Hidden = showEmpty;
        }
 
        public void Clear()
        {
            // Null values become empty text, so each field shows its caption with a blank value.
            SetManufacturer(null);
            SetFwRevision(null);
            SetSwRevision(null);
            SetHwRevision(null);
            SetSerial(null);
            SetModel(null);
            SetLocation(null);
        }

        public void SetManufacturer(string value)
        {
            manufactureValueLabel.Text = value ?? "";
        }

        public void SetFwRevision(string value)
        {
            firmwareValueLabel.Text = value ?? "";
        }

        public void SetSwRevision(string value)
        {
            softwareValueLabel.Text = value ?? "";
        }

        public void SetHwRevision(string value)
        {
            hardwareValueLabel.Text = value ?? "";
        }

        public void SetSerial(string value)
        {
            serialValueLabel.Text = value ?? "";
        }

        public void SetModel(string value)
        {
            modelValueLabel.Text = value ?? "";
        }

        public void SetLocation(string value)
        {
            sensorLocationValueLabel.Text = value ?? "";
        }
    }
}
