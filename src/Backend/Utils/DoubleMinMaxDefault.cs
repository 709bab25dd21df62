using System;
using PeldaRia.Utils.Units;

namespace Sydenor.Backend.Utils
{
	/// <summary>
	/// Helper double implementation used to store min and max values for specific range in some unit system.
	/// </summary>
	public class DoubleMinMaxDefault : ConvertibleMinMaxDefault<double>
	{
		/// <summary>
		/// Rounds range values to a fixed number of decimal places.
		/// </summary>
		private readonly int decimalPlaces;

		public DoubleMinMaxDefault(double min, double max, double def, Func<double, Unit, Unit, double> convertFunction, Unit metricUnit, Unit englishUnit,
			int decimalPlaces = 0) : base(min, max, def, convertFunction, metricUnit, englishUnit)
		{
			this.decimalPlaces = decimalPlaces;
		}

		public override double GetMin(UnitSystem unitSystem = UnitSystem.Metric)
		{
			// The bound is rounded inward to the given decimal places, so the rounded min stays
			// within the range, e.g. a min of 1.23 with 1 decimal place gives 1.3 rather than 1.2.
			double scale = Math.Pow(10, decimalPlaces);
			return Math.Ceiling(base.GetMin(unitSystem) * scale) / scale;
		}

		public override double GetMax(UnitSystem unitSystem = UnitSystem.Metric)
		{
			// Likewise, a max of 9.87 with 1 decimal place gives 9.8 rather than 9.9.
			double scale = Math.Pow(10, decimalPlaces);
			return Math.Floor(base.GetMax(unitSystem) * scale) / scale;
		}

		public override double GetDefault(UnitSystem unitSystem = UnitSystem.Metric)
		{
			return Math.Round(base.GetDefault(unitSystem), decimalPlaces);
		}
	}
}
