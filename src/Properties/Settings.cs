/*
 * Typed access to the application settings through one shared, synchronized instance.
 * ClientProperties and SelectedFScannerId are per-user and start empty; ConexionBD is
 * application-scoped and is the connection string that every query command opens.
 */
namespace BELDETOR.Biometria.Properties
{
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ClientProperties
        {
            get { return ((string)(this["ClientProperties"])); }
            set { this["ClientProperties"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SelectedFScannerId
        {
            get { return ((string)(this["SelectedFScannerId"])); }
            set { this["SelectedFScannerId"] = value; }
        }

        /// <summary>
        /// Application-scoped, so this property has no setter; the tests change the value through
        /// the indexer, Settings.Default["ConexionBD"], and restore it afterwards.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Host=localhost;Database=beldetor;Username=beldetor;Password=beldetor")]
        public string ConexionBD
        {
            get { return ((string)(this["ConexionBD"])); }
        }
    }
}
