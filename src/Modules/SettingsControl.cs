/*
 * Keeps login details across launches: user name, user guid and the remember-me flag in
 * Xamarin.Essentials Preferences, the password in SecureStorage. Save copies name and guid from
 * UserControl's in-memory session, and Logout clears the stored values and that session.
 */
using Xamarin.Essentials;

namespace SparkApp.Modules
{
    class SettingsControl
    {
        public static string UserName
        {
            get
            {
                return Preferences.Get("UserName", null);
            }
            set
            {
                Preferences.Set("UserName", value);
            }
        }

        public static string Password
        {
            get
            {
                // Blocks the calling thread until secure storage answers; if it holds nothing but
                // Preferences has a password, the value is moved into secure storage and removed
                // from Preferences.
                var stored = SecureStorage.GetAsync("Password").GetAwaiter().GetResult();
                if (stored == null)
                {
                    stored = Preferences.Get("Password", null);
                    if (stored != null)
                    {
                        SecureStorage.SetAsync("Password", stored).GetAwaiter().GetResult();
                        Preferences.Remove("Password");
                    }
                }
                return stored;
            }
            set
            {
                // The Preferences entry is cleared first, so after any set the password lives only
                // in secure storage, or nowhere when value is null.
                Preferences.Remove("Password");
                if (value == null)
                {
                    SecureStorage.Remove("Password");
                }
                else
                {
                    SecureStorage.SetAsync("Password", value).GetAwaiter().GetResult();
                }
            }
        }

        public static string UserGuid
        {
            get
            {
                return Preferences.Get("UserGuid", null);
            }
            set
            {
                Preferences.Set("UserGuid", value);
            }
        }

        public static bool RememberMe
        {
            get
            {
                // The key is spelled "RemeberMe"; reading with another spelling would miss values
                // already saved.
                return Preferences.Get("RemeberMe", false);
            }
            set
            {
                Preferences.Set("RemeberMe", value);
            }
        }

        public static void Logout()
        {
            UserName = null;
            Password = null;
            UserGuid = null;
            RememberMe = false;

            UserControl.Logout();
        }

        /// <summary>
        /// Reads UserControl.UserName and UserGuid, so call it after those are filled in, or nulls
        /// get saved.
        /// </summary>
        public static void Save(string _Password)
        {
            UserName = UserControl.UserName;
            Password = _Password;
            UserGuid = UserControl.UserGuid;
            RememberMe = true;
        }
    }
}
