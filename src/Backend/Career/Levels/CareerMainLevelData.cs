/*
 * Adds a color string and sublevels to the shared level fields, with helpers that turn the color
 * into a Unity Color and read the level's points from its first sublevel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using NLog;
using Sydenor.UI;
using Sydenor.Utils;
using PeldaRia.Logging;
using UnityEngine;

namespace Sydenor.Backend.Career.Levels
{
	[System.Serializable]
	public class CareerMainLevelData : CareerLevelBase
	{
		[DataMember(Name = "color")]
		public string Color;
		[DataMember(Name = "sublevels")]
		public List<CareerLevelData> Sublevels;
	}

	public static class CareerMainLevelDataExtension
	{
		private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();
		
		public static Color GetColor( this CareerMainLevelData thiz ) {
			try {
				// Any exception from parsing is logged and replaced by dark gray, so callers
				// always receive a color.
				return thiz.Color.FromHex();
			} catch (Exception e) {
				Log.Error(e, $"Unable to parse Color: {thiz.Color}" );
				return Colors.DarkGray;
			}
		}
		
		/// <summary>
		/// Null or empty sublevels give 0; otherwise the first entry's points are used, so the list
		/// order decides the result.
		/// </summary>
		public static int CareerPoints(this CareerMainLevelData thiz) => thiz.Sublevels?.FirstOrDefault()?.CareerPoints ?? 0;
	}
}
