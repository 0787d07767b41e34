/*
 * Holds the application-scoped settings for the licensing assembly, exposed through a single
 * shared instance. Its one setting supplies the endpoint that the SOAP activation client reads in
 * its constructor as its starting Url. The value comes from the application configuration, falling
 * back to the default given in the attribute.
 */
using System;
using System.Diagnostics;
using System.Configuration;
using Warehouse.Licensing.Admin;

namespace Warehouse.Licensing.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Wrapped with ApplicationSettingsBase.Synchronized so that every caller shares one
        /// thread-safe instance.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        /// Application scope makes this read-only at run time, so it can only be changed through
        /// configuration.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost/Admin/Activator.asmx")]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        public string Warehouse_Licensing_Admin_Activator {
            get {
                return ((string)(this["Warehouse_Licensing_Admin_Activator"]));
            }
        }
    }
}
