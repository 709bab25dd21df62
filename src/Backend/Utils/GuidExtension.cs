/*
 * Formats Guids as hyphenated text in upper or lower case, and builds a Guid from a long.
 */
using System;

namespace Sydenor.Backend.Utils
{
	public static class GuidExtension
	{
		public static string OsxString(this Guid guid)
		{
			return guid.ToString("D").ToUpper();
		}
		
		public static string AndroidString(this Guid guid)
		{
			return guid.ToString("D");
		}
		
		/// <summary>
		/// On little-endian machines, 1 gives 00000001-0000-0000-0000-000000000000.
		/// </summary>
		public static Guid FromLong(long source)
		{
			var dest = new byte[16];
			Array.Copy(BitConverter.GetBytes(source), dest, 8);
			return new Guid(dest);
		}
	}
}
