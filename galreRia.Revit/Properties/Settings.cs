using System.Configuration;

namespace galreRia.Revit.Properties
{
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// The access token of the last sign-in; empty after log out.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Token
        {
            get => (string)this["Token"];
            set => this["Token"] = value;
        }

        /// <summary>
        /// Base address for all API requests.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("https://external-api.mapsite.example")]
        public string ApiUrl => (string)this["ApiUrl"];
    }
}
