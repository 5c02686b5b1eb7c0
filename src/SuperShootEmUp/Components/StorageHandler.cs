/*
 * Stores and reads application settings by key in isolated storage, using the public name fields
 * as the keys. Set adds a new key or overwrites an existing one, then saves at once, so each call
 * writes the settings out.
 */
using System.IO.IsolatedStorage;

namespace SuperShootEmUp.Components
{
    public static class StorageHandler
    {
        #region Variable names

        public static string MusicEnabledName = "MusicEnabled";
        public static string SfxEnabledName = "SfxEnabled";
        public static string FirstPlay = "FirstPlay";
        public static string InstanceIDName = "InstanceID";

        #endregion

        #region Methods

        public static void Set(string name, object value)
        {
            if (IsolatedStorageSettings.ApplicationSettings.Contains(name) == true)
            {
                IsolatedStorageSettings.ApplicationSettings[name] = value;
            }
            else
            {
                IsolatedStorageSettings.ApplicationSettings.Add(name, value);
            }
            IsolatedStorageSettings.ApplicationSettings.Save();
        }

        public static object Get(string name)
        {
            // An absent key gives null, the same as a stored null, so callers can't tell the two
            // apart.
            return IsolatedStorageSettings.ApplicationSettings.Contains(name) ? IsolatedStorageSettings.ApplicationSettings[name] : null;
        }
        #endregion

    }
}
