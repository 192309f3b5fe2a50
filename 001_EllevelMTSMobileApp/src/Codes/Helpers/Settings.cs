/*
 * Stores the session values in Xamarin.Essentials Preferences, one key per property, so they
 * survive restarts. A key that was never set reads back as an empty string, not null. Every get
 * and set goes straight to the store.
 */
using System.Collections.Generic;
using Ellevel.MTS.MobileApp.Codes.Models;
using Xamarin.Essentials;

namespace Ellevel.MTS.MobileApp.Codes.Helpers
{
    /// <summary>
    /// The session values kept on the device across restarts; SystemParameters is held in memory
    /// and starts empty until MainPage loads it.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// Keys come from nameof, so renaming a property leaves its saved value under the old key,
        /// unread.
        /// </summary>
        public static string Token
        {
            get { return Preferences.Get(nameof(Token), string.Empty); }
            set { Preferences.Set(nameof(Token), value); }
        }

        public static string JwtToken
        {
            get { return Preferences.Get(nameof(JwtToken), string.Empty); }
            set { Preferences.Set(nameof(JwtToken), value); }
        }

        public static string LoggedUserProperty
        {
            get { return Preferences.Get(nameof(LoggedUserProperty), string.Empty); }
            set { Preferences.Set(nameof(LoggedUserProperty), value); }
        }

        public static string LicenceUserName
        {
            get { return Preferences.Get(nameof(LicenceUserName), string.Empty); }
            set { Preferences.Set(nameof(LicenceUserName), value); }
        }

        public static string DeviceId
        {
            get { return Preferences.Get(nameof(DeviceId), string.Empty); }
            set { Preferences.Set(nameof(DeviceId), value); }
        }

        /// <summary>
        /// Kept only in memory, so the list is empty again after each restart.
        /// </summary>
        public static IList<SysParameterModel> SystemParameters { get; set; } = new List<SysParameterModel>();
    }
}
