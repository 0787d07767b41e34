using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using Warehouse.Licensing.Properties;

namespace Warehouse.Licensing.Admin {
    using System.Xml.Serialization;
    using System.Web.Services;
    using System.Diagnostics;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Web.Services.WebServiceBindingAttribute(Name="ActivatorSoap", Namespace="http://obrarix.example/")]
    public class Activator : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback ReqestLicenseActivationOperationCompleted;
        
        private System.Threading.SendOrPostCallback RequestLicenseActivationOperationCompleted;
        
        private System.Threading.SendOrPostCallback RequestLicenseByCodeOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        public Activator() {
            this.Url = global::Warehouse.Licensing.Properties.Settings.Default.Warehouse_Licensing_Admin_Activator;
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public new string Url {
            get {
                return base.Url;
            }
            set {
                if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false)) 
                            && (this.IsLocalFileSystemWebService(value) == false))) {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }
        
        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public event ReqestLicenseActivationCompletedEventHandler ReqestLicenseActivationCompleted;
        
        public event RequestLicenseActivationCompletedEventHandler RequestLicenseActivationCompleted;
        
        public event RequestLicenseByCodeCompletedEventHandler RequestLicenseByCodeCompleted;
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://obrarix.example/ReqestLicenseActivation", RequestNamespace="http://obrarix.example/", ResponseNamespace="http://obrarix.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] ReqestLicenseActivation([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encIV, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encKey, byte[][] encLicense, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encLicCode, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encUser, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encCompany, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encActivationCode, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encActivationDetails) {
            object[] results = this.Invoke("ReqestLicenseActivation", new object[] {
                        encIV,
                        encKey,
                        encLicense,
                        encLicCode,
                        encUser,
                        encCompany,
                        encActivationCode,
                        encActivationDetails});
            return ((byte[])(results[0]));
        }
        
        public void ReqestLicenseActivationAsync(byte[] encIV, byte[] encKey, byte[][] encLicense, byte[] encLicCode, byte[] encUser, byte[] encCompany, byte[] encActivationCode, byte[] encActivationDetails) {
            this.ReqestLicenseActivationAsync(encIV, encKey, encLicense, encLicCode, encUser, encCompany, encActivationCode, encActivationDetails, null);
        }
        
        public void ReqestLicenseActivationAsync(byte[] encIV, byte[] encKey, byte[][] encLicense, byte[] encLicCode, byte[] encUser, byte[] encCompany, byte[] encActivationCode, byte[] encActivationDetails, object userState) {
            if ((this.ReqestLicenseActivationOperationCompleted == null)) {
                this.ReqestLicenseActivationOperationCompleted = new System.Threading.SendOrPostCallback(this.OnReqestLicenseActivationOperationCompleted);
            }
            this.InvokeAsync("ReqestLicenseActivation", new object[] {
                        encIV,
                        encKey,
                        encLicense,
                        encLicCode,
                        encUser,
                        encCompany,
                        encActivationCode,
                        encActivationDetails}, this.ReqestLicenseActivationOperationCompleted, userState);
        }
        
        private void OnReqestLicenseActivationOperationCompleted(object arg) {
            if ((this.ReqestLicenseActivationCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ReqestLicenseActivationCompleted(this, new ReqestLicenseActivationCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://obrarix.example/RequestLicenseActivation", RequestNamespace="http://obrarix.example/", ResponseNamespace="http://obrarix.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] RequestLicenseActivation([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encIV, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encKey, byte[][] encLicense, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encLicCode, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encUser, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encCompany, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encActivationCode, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encActivationDetails) {
            object[] results = this.Invoke("RequestLicenseActivation", new object[] {
                        encIV,
                        encKey,
                        encLicense,
                        encLicCode,
                        encUser,
                        encCompany,
                        encActivationCode,
                        encActivationDetails});
            return ((byte[])(results[0]));
        }
        
        public void RequestLicenseActivationAsync(byte[] encIV, byte[] encKey, byte[][] encLicense, byte[] encLicCode, byte[] encUser, byte[] encCompany, byte[] encActivationCode, byte[] encActivationDetails) {
            this.RequestLicenseActivationAsync(encIV, encKey, encLicense, encLicCode, encUser, encCompany, encActivationCode, encActivationDetails, null);
        }
        
        public void RequestLicenseActivationAsync(byte[] encIV, byte[] encKey, byte[][] encLicense, byte[] encLicCode, byte[] encUser, byte[] encCompany, byte[] encActivationCode, byte[] encActivationDetails, object userState) {
            if ((this.RequestLicenseActivationOperationCompleted == null)) {
                this.RequestLicenseActivationOperationCompleted = new System.Threading.SendOrPostCallback(this.OnRequestLicenseActivationOperationCompleted);
            }
            this.InvokeAsync("RequestLicenseActivation", new object[] {
                        encIV,
                        encKey,
                        encLicense,
                        encLicCode,
                        encUser,
                        encCompany,
                        encActivationCode,
                        encActivationDetails}, this.RequestLicenseActivationOperationCompleted, userState);
        }
        
        private void OnRequestLicenseActivationOperationCompleted(object arg) {
            if ((this.RequestLicenseActivationCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RequestLicenseActivationCompleted(this, new RequestLicenseActivationCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://obrarix.example/RequestLicenseByCode", RequestNamespace="http://obrarix.example/", ResponseNamespace="http://obrarix.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] RequestLicenseByCode([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encIV, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encKey, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encLicCode) {
            object[] results = this.Invoke("RequestLicenseByCode", new object[] {
                        encIV,
                        encKey,
                        encLicCode});
            return ((byte[])(results[0]));
        }
        
        public void RequestLicenseByCodeAsync(byte[] encIV, byte[] encKey, byte[] encLicCode) {
            this.RequestLicenseByCodeAsync(encIV, encKey, encLicCode, null);
        }
        
        public void RequestLicenseByCodeAsync(byte[] encIV, byte[] encKey, byte[] encLicCode, object userState) {
            if ((this.RequestLicenseByCodeOperationCompleted == null)) {
                this.RequestLicenseByCodeOperationCompleted = new System.Threading.SendOrPostCallback(this.OnRequestLicenseByCodeOperationCompleted);
            }
            this.InvokeAsync("RequestLicenseByCode", new object[] {
                        encIV,
                        encKey,
                        encLicCode}, this.RequestLicenseByCodeOperationCompleted, userState);
        }
        
        private void OnRequestLicenseByCodeOperationCompleted(object arg) {
            if ((this.RequestLicenseByCodeCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RequestLicenseByCodeCompleted(this, new RequestLicenseByCodeCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
        
        private bool IsLocalFileSystemWebService(string url) {
            if (((url == null) 
                        || (url == string.Empty))) {
                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }
    }
}
