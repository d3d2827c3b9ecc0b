using System.IO.IsolatedStorage;

namespace Melleto.CcfClient.Common
{
    /// <summary>
    /// 应用程序设置：保存在 IsolatedStorageSettings 中，每次修改后立即保存。
    /// </summary>
    public static class AppSettings
    {
        private static IsolatedStorageSettings Settings
        {
            get { return IsolatedStorageSettings.ApplicationSettings; }
        }

        public static T GetValueOrDefault<T>(string key, T defaultValue)
        {
            T value;
            return Settings.TryGetValue<T>(key, out value) ? value : defaultValue;
        }

        public static void AddOrUpdateValue(string key, object value)
        {
            Settings[key] = value;
            Settings.Save();
        }

        public static void Remove(string key)
        {
            if (Settings.Remove(key))
            {
                Settings.Save();
            }
        }
    }
}
