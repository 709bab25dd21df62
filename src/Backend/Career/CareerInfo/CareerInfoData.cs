/*
 * Holds the user's career totals, FTP, intensity-factor flag, points coefficient and a date
 * history keyed by string. DeepCopy gives an independent copy.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Sydenor.Backend.Storage;
using Sydenor.Utils;

namespace Sydenor.Backend.Career.CareerInfo
{
	public class CareerInfoData: BaseData
	{
		[DataMember( Name = "points" )]
		public int CareerPointsOverall;
		
		[DataMember( Name = "ftp" )]
		public int CareerFtp;
		
		[DataMember( Name = "rifEnabled" )]
		public bool IntensityFactorComputation;

		[DataMember( Name = "pointsCoef" )]
		public double CareerPointsCoefficient;
		
		[DataMember( Name = "history" )]
		public SortedDictionary<string, DateTime> History;
	}
	
	public static class CareerInfoDataExtension
	{
		public static CareerInfoData DeepCopy( this CareerInfoData source ) {
			if(source == null) return null;
			
			return new CareerInfoData {
				Id = source.Id,
				CareerPointsOverall = source.CareerPointsOverall,
				CareerFtp = source.CareerFtp,
				IntensityFactorComputation = source.IntensityFactorComputation,
				CareerPointsCoefficient = source.CareerPointsCoefficient,
				History = source.History == null ? null : new SortedDictionary<string, DateTime>(source.History)
			};
		}
	}
}
