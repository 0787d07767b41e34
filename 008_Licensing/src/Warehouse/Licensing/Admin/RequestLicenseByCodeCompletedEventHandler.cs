namespace Warehouse.Licensing.Admin {
    using System.Web.Services;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void RequestLicenseByCodeCompletedEventHandler(object sender, RequestLicenseByCodeCompletedEventArgs e);
}
