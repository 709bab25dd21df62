/*
 * Installer download states, from None through in progress to done or failed.
 */
namespace Sydenor.Backend.Updater
{
	public enum InstallerFileDownloadStatus
	{
		None,
		DownloadInProgress,
		Downloaded,
		Failed
	}
}
