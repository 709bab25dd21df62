/*
 * Adapts the hardware info panel for Lorvavo. Labels and values are white and laid out in a
 * two-row, four-column grid of firmware, serial, software and hardware. The sensor location,
 * manufacturer and model labels are kept hidden.
 */
using System.Collections.Generic;
using PeldaRia;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Device.Lorvavo
{
    public class HWInfoViewLorvavo: HWInfoView
    {
        /// <summary>
        /// Fraction of the panel width for each column; the fourth is given 0.
        /// </summary>
        private static readonly float[] columnPercentileWidths = {0.25f, 0.25f, 0.25f, 0f};
        
        protected override float[] ColumnPercentileWidths => columnPercentileWidths;

        protected override void Initialize()
        {
            base.Initialize();

            // Hiding is applied here and again after ShowEmpty, so these six labels end up hidden
            // whatever the base call set.
            foreach (UILabel label in HiddenLabels)
                label.Hidden = true;
        }

        protected override Color LabelColor => Colors.White;
        protected override Color ValueColor => Colors.White;


        protected override UILabel[][] Layout => new[]
        {
            new[] { firmwareLabel, firmwareValueLabel, serialLabel, serialValueLabel },
            new[] { softwareLabel, softwareValueLabel, hardwareLabel, hardwareValueLabel }
        };

        public override void ShowEmpty(bool showEmpty = true)
        {
            base.ShowEmpty(showEmpty);

            // labels hidden for lorvavo
            foreach (UILabel label in HiddenLabels) label.Hidden = true;
        }

        /// <summary>
        /// Builds a new array from the current label fields on each access.
        /// </summary>
        private IEnumerable<UILabel> HiddenLabels => new[]
        {
            sensorLocationLabel,
            sensorLocationValueLabel,
            manufactureLabel,
            manufactureValueLabel,
            modelLabel,
            modelValueLabel
        };
    }
}
