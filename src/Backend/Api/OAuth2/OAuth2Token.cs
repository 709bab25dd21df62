/*
 * Access and refresh token pair with a local expiry time. The expiry is set when the object is
 * created: one minute ahead when AppConfig.AlwaysRefreshToken is set, otherwise one hour ahead.
 */
using System;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.Api.OAuth2
{
    public class OAuth2Token
    {
        public string AccessToken;
        public string RefreshToken;
        public DateTime ExpiredAt = AppConfig.AlwaysRefreshToken ? DateTimeUtils.Now.AddMinutes(1) : DateTimeUtils.Now.AddHours(1);

        public bool IsExpiredNow()
        {
	        // A token created at 10:00 without the refresh flag counts as expired from exactly
	        // 11:00 onward, that instant included.
	        return this.ExpiredAt <= DateTimeUtils.Now;
        }

        public bool IsAccessTokenValid() {
            return !string.IsNullOrEmpty(this.AccessToken);
        }
        public bool IsRefreshTokenValid() {
            return !string.IsNullOrEmpty(this.RefreshToken);
        }
    }
}
