/*
 * Orders levels by CareerPoints ascending, placing null first; equal points compare as 0, so e.g.
 * 100 sorts before 250.
 */
using System.Collections.Generic;

namespace Sydenor.Backend.Career.Levels
{
	public class CareerLevelComparer : IComparer<CareerLevelData>
	{
		public int Compare( CareerLevelData x, CareerLevelData y ) {
			if( ReferenceEquals(x, y) ) return 0;
			if( x == null ) return -1;
			if( y == null ) return 1;
			if( x.CareerPoints != y.CareerPoints ) return x.CareerPoints > y.CareerPoints ? 1 : -1;
			
			return 0;
		}
	}
}
