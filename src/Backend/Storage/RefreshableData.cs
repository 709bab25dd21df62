/*
 * Stored record that adds a LastRefreshed timestamp to the Id from BaseData.
 */
using System;
using JetBrains.Annotations;

namespace Sydenor.Backend.Storage
{
	public class RefreshableData : BaseData
	{
		public DateTime LastRefreshed;
	}
}
