/*
 * Extends the shared level fields with the points value, read from the points key, that
 * CareerLevelComparer sorts by.
 */
using System.Runtime.Serialization;
using NLog;
using Sydenor.UI;
using Sydenor.Utils;
using PeldaRia.Logging;
using UnityEngine;

namespace Sydenor.Backend.Career.Levels
{
	[System.Serializable]
	public class CareerLevelData : CareerLevelBase
	{
		[DataMember(Name = "points")]
		public int CareerPoints;
	}
}
