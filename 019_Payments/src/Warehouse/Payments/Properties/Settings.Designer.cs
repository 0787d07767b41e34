namespace Warehouse.Payments.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "12.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://ps1.merchantware.net/Merchantware/ws/RetailTransaction/v4/CreditIDTech.asmx" +
            "")]
        public string Warehouse_Payments_MerchantwareIDTech_CreditIDTechEnhanced {
            get {
                return ((string)(this["Warehouse_Payments_MerchantwareIDTech_CreditIDTechEnhanced"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://ps1.merchantware.net/Merchantware/ws/RetailTransaction/v4/CreditMagensa10.asm" +
            "x")]
        public string Warehouse_Payments_MerchantwareMagtek_CreditMagensa10 {
            get {
                return ((string)(this["Warehouse_Payments_MerchantwareMagtek_CreditMagensa10"]));
            }
        }
    }
}
