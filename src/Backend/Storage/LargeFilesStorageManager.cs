/*
 * File-based StorageManager that keeps its files under AppConfig.LargeDataDir instead of the
 * default data directory.
 */
using JetBrains.Annotations;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Storage
{
	[UsedImplicitly]
	public class LargeFilesStorageManager : StorageManager
	{
		
		protected override void InitDir() {
			dir = AppConfig.LargeDataDir;
		}
	}
}
