using System;

namespace Sydenor.Backend.Utils
{
	/// <summary>
	/// Helper class used to store min and max values for specific range.
	/// </summary>
	public class MinMaxDefault<T> where T : IComparable<T>
	{
		/// <summary>
		/// Min is not checked against Max here; if Min is greater than Max, no value is valid.
		/// </summary>
		public readonly T Min;
		public readonly T Max;
		public readonly T Default;

		public MinMaxDefault(T min, T max, T def)
		{
			Min = min;
			Max = max;
			Default = def;
		}

		public bool IsValid(T value)
		{
			return value.CompareTo(Min) >= 0 && value.CompareTo(Max) <= 0;
		}

		public T GetValidOrDefault(T value)
		{
			// Default is returned as it is, even when it lies outside the range.
			return IsValid(value) ? value : Default;
		}
	}
}
