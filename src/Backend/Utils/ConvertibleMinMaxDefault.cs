using System;
using PeldaRia.Utils.Units;

namespace Sydenor.Backend.Utils
{
	/// <summary>
	/// Helper class used to store min and max values for specific range in some unit system.
	/// </summary>
	public class ConvertibleMinMaxDefault<T> : MinMaxDefault<T> where T : IComparable<T>
	{
		private readonly Unit metricUnit;
		private readonly Unit englishUnit;
		private readonly Func<T, Unit, Unit, T> convertFunction;

		/// <summary>
		/// Min, max and default are stored in metric units and converted to the English unit system
		/// on request.
		/// </summary>
		public ConvertibleMinMaxDefault(T min, T max, T def, Func<T, Unit, Unit, T> convertFunction, Unit metricUnit, Unit englishUnit) : base(min, max, def)
		{
			this.convertFunction = convertFunction;
			this.metricUnit = metricUnit;
			this.englishUnit = englishUnit;
		}

		public bool IsValid(T value, UnitSystem unitSystem = UnitSystem.Metric)
		{
			// The value must be in the given unit system; the bounds are converted to that system
			// before comparing, and both ends are inclusive.
			return value.CompareTo(Value(Min, unitSystem)) >= 0 && value.CompareTo(Value(Max, unitSystem)) <= 0;
		}

		/// <summary>
		/// Converts from one unit system to another.
		/// </summary>
		public T Convert(T value, UnitSystem fromSystem, UnitSystem toSystem = UnitSystem.Metric)
		{
			// Converting between two identical systems still passes through the conversion
			// function with the same unit twice.
			return convertFunction.Invoke(value, GetUnit(fromSystem), GetUnit(toSystem));
		}

		/// <summary>
		/// Gets min value for specific unit system.
		/// </summary>
		public virtual T GetMin(UnitSystem unitSystem = UnitSystem.Metric)
		{
			return Value(Min, unitSystem);
		}

		/// <summary>
		/// Gets max value for specific unit system.
		/// </summary>
		public virtual T GetMax(UnitSystem unitSystem = UnitSystem.Metric)
		{
			return Value(Max, unitSystem);
		}

		/// <summary>
		/// Gets default value for specific unit system.
		/// </summary>
		public virtual T GetDefault(UnitSystem unitSystem = UnitSystem.Metric)
		{
			return Value(Default, unitSystem);
		}

		private T Value(T value, UnitSystem unitSystem)
		{
			// Only metric-to-English conversion happens here; any other system value is treated as
			// English.
			return unitSystem == UnitSystem.Metric ? value : convertFunction(value, metricUnit, englishUnit);
		}

		private Unit GetUnit(UnitSystem unitSystem)
		{
			return unitSystem == UnitSystem.Metric ? metricUnit : englishUnit;
		}
	}
}
