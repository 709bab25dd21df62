/*
 * Base record type carrying the integer Id that BaseDao.CheckId compares.
 */
using Caliburn.Micro;
using JetBrains.Annotations;
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.Storage
{
	public class BaseData
	{
		public int Id;
	}
}
