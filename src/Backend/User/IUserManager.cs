/*
 * Gives the user and local and remote settings, each read by a getter and edited through
 * IDataEditable; also refreshes the user and fetches an estimated FTP.
 */
using System.Threading.Tasks;
using Sydenor.Backend.Refreshing;
using Sydenor.Backend.Storage;
using Sydenor.Backend.User.Settings;

namespace Sydenor.Backend.User
{
    public interface IUserManager : IRefreshable,
	    IDataEditable<UserSettingsDataRemote>,
	    IDataEditable<UserSettingsDataLocal>,
        IDataEditable<UserData>
    {
        UserSettingsDataRemote GetRemoteSettings();        
        UserSettingsDataLocal GetLocalSettings();
        
        UserData GetUser();

        Task<int> GetEstimatedUserFtp();

        Task<UserData> RefreshUser();
    }
}
