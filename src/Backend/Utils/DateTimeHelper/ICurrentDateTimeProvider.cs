/*
 * Current time as DateTime and as Unix time in milliseconds.
 */
using System;

namespace Sydenor.Backend.Utils.DateTimeHelper
{
	public interface ICurrentDateTimeProvider
	{
		DateTime GetNow();
		long UnixTimeMilliseconds();
	}
}
