namespace SMART.Models.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.10.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {

        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }


        [global::System.Configuration.DefaultSettingValueAttribute("Data Source=10.5.3.112\\HQ;Initial Catalog=DevMon;Integrated Security=False")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.ConnectionString)]
        public string ConnectionString
        {
            get
            {
                return ((string)(this["ConnectionString"]));
            }
        }


        [global::System.Configuration.DefaultSettingValueAttribute("alerts@mail.example")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public string Email
        {
            get
            {
                return ((string)(this["Email"]));
            }
        }


        [global::System.Configuration.DefaultSettingValueAttribute("")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public string Password
        {
            get
            {
                return ((string)(this["Password"]));
            }
        }


        [global::System.Configuration.DefaultSettingValueAttribute("587")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public int PORT
        {
            get
            {
                return ((int)(this["PORT"]));
            }
        }


        [global::System.Configuration.DefaultSettingValueAttribute("smtp.gmail.com")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public string SMTP
        {
            get
            {
                return ((string)(this["SMTP"]));
            }
        }
    }
}
