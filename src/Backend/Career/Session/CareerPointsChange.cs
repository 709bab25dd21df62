/*
 * Stores two point values with their difference, computed once: old 120 and new 125.5 give 5.5.
 */
using System.Runtime.CompilerServices;

namespace Sydenor.Backend.Career.Session
{
	public readonly struct CareerPointsChange
	{
		public CareerPointsChange( double oldValue, double newValues )
		{
			OldValue = oldValue;
			NewValue = newValues;
			ValueDiff = NewValue - OldValue;
		}
		
		public double OldValue { get; }
		public double NewValue { get; }
		public double ValueDiff { get; }
	}
}
