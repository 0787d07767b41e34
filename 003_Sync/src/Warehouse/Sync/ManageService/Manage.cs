namespace Warehouse.Sync.ManageService {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.18408")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Web.Services.WebServiceBindingAttribute(Name="ManageSoap", Namespace="http://service.example/")]
    public class Manage : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback CreateRegistrationOperationCompleted;
        
        private System.Threading.SendOrPostCallback EditRegistrationOperationCompleted;
        
        private System.Threading.SendOrPostCallback ResetRegistrationPasswordOperationCompleted;
        
        private System.Threading.SendOrPostCallback ReqestAccessTokenOperationCompleted;
        
        private System.Threading.SendOrPostCallback CheckAccessTokenOperationCompleted;
        
        private System.Threading.SendOrPostCallback DeleteAccessTokenOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetAccessTokenTimeStampOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetAllAvailableLocalesOperationCompleted;
        
        private System.Threading.SendOrPostCallback CreateGroupAndReplicaOperationCompleted;
        
        private System.Threading.SendOrPostCallback AddReplicaOperationCompleted;
        
        private System.Threading.SendOrPostCallback EditReplicaOperationCompleted;
        
        private System.Threading.SendOrPostCallback DeleteReplicaOperationCompleted;
        
        private System.Threading.SendOrPostCallback WipeReplicaOperationCompleted;
        
        private System.Threading.SendOrPostCallback RequestGroupsInfoOperationCompleted;
        
        private System.Threading.SendOrPostCallback RequestUserProfileOperationCompleted;
        
        private System.Threading.SendOrPostCallback EditGroupInfoOperationCompleted;
        
        private System.Threading.SendOrPostCallback DeleteGroupOperationCompleted;
        
        private System.Threading.SendOrPostCallback AddGroupUserOperationCompleted;
        
        private System.Threading.SendOrPostCallback EditGroupUserOperationCompleted;
        
        private System.Threading.SendOrPostCallback DeleteGroupUserOperationCompleted;
        
        private System.Threading.SendOrPostCallback EditGroupOwnerOperationCompleted;
        
        private System.Threading.SendOrPostCallback ChangeServiceStateOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetVendingConnectorSettingsOperationCompleted;
        
        private System.Threading.SendOrPostCallback EditVendingConnectorSettingsOperationCompleted;
        
        private System.Threading.SendOrPostCallback AddVendingMachineOperationCompleted;
        
        private System.Threading.SendOrPostCallback EditVendingMachineOperationCompleted;
        
        private System.Threading.SendOrPostCallback DeleteVendingMachineOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetWebStoreConnectorSettingsOperationCompleted;
        
        private System.Threading.SendOrPostCallback EditWebStoreConnectorSettingsOperationCompleted;
        
        private System.Threading.SendOrPostCallback AddWebStoreOperationCompleted;
        
        private System.Threading.SendOrPostCallback EditWebStoreOperationCompleted;
        
        private System.Threading.SendOrPostCallback DeleteWebStoreOperationCompleted;
        
        private System.Threading.SendOrPostCallback SyncWebStoreNowOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetGettiConnectorSettingsOperationCompleted;
        
        private System.Threading.SendOrPostCallback EditGettiConnectorSettingsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetQuickBooksConnectorSettingsOperationCompleted;
        
        private System.Threading.SendOrPostCallback EditQuickBooksConnectorSettingsOperationCompleted;
        
        private System.Threading.SendOrPostCallback DisconnectQuickBooksConnectorOperationCompleted;
        
        private System.Threading.SendOrPostCallback SyncQuickBooksNowOperationCompleted;
        
        private System.Threading.SendOrPostCallback RefreshQuickBooksSettingsNowOperationCompleted;
        
        private System.Threading.SendOrPostCallback ChangeUserForOperationOperationCompleted;
        
        private System.Threading.SendOrPostCallback AddStockTakingForPortalLocationOperationCompleted;
        
        private System.Threading.SendOrPostCallback AnnullStockTakingForPortalLocationOperationCompleted;
        
        private System.Threading.SendOrPostCallback AnnullTransferForPortalLocationOperationCompleted;
        
        private System.Threading.SendOrPostCallback AnnullSaleForPortalLocationOperationCompleted;
        
        private System.Threading.SendOrPostCallback AddLicenseCodeOperationCompleted;
        
        private System.Threading.SendOrPostCallback ActivateLicenseByCodeOperationCompleted;
        
        private System.Threading.SendOrPostCallback RequestMobileLicenseTokenOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetServiceStatusOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;

        public Manage() {
            Url = Warehouse.Sync.Properties.Settings.Default.Warehouse_Sync_ManageService_Manage;
            if (this.IsLocalFileSystemWebService(this.Url)) {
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
        
        public event CreateRegistrationCompletedEventHandler CreateRegistrationCompleted;
        
        public event EditRegistrationCompletedEventHandler EditRegistrationCompleted;
        
        public event ResetRegistrationPasswordCompletedEventHandler ResetRegistrationPasswordCompleted;
        
        public event ReqestAccessTokenCompletedEventHandler ReqestAccessTokenCompleted;
        
        public event CheckAccessTokenCompletedEventHandler CheckAccessTokenCompleted;
        
        public event DeleteAccessTokenCompletedEventHandler DeleteAccessTokenCompleted;
        
        public event GetAccessTokenTimeStampCompletedEventHandler GetAccessTokenTimeStampCompleted;
        
        public event GetAllAvailableLocalesCompletedEventHandler GetAllAvailableLocalesCompleted;
        
        public event CreateGroupAndReplicaCompletedEventHandler CreateGroupAndReplicaCompleted;
        
        public event AddReplicaCompletedEventHandler AddReplicaCompleted;
        
        public event EditReplicaCompletedEventHandler EditReplicaCompleted;
        
        public event DeleteReplicaCompletedEventHandler DeleteReplicaCompleted;
        
        public event WipeReplicaCompletedEventHandler WipeReplicaCompleted;
        
        public event RequestGroupsInfoCompletedEventHandler RequestGroupsInfoCompleted;
        
        public event RequestUserProfileCompletedEventHandler RequestUserProfileCompleted;
        
        public event EditGroupInfoCompletedEventHandler EditGroupInfoCompleted;
        
        public event DeleteGroupCompletedEventHandler DeleteGroupCompleted;
        
        public event AddGroupUserCompletedEventHandler AddGroupUserCompleted;
        
        public event EditGroupUserCompletedEventHandler EditGroupUserCompleted;
        
        public event DeleteGroupUserCompletedEventHandler DeleteGroupUserCompleted;
        
        public event EditGroupOwnerCompletedEventHandler EditGroupOwnerCompleted;
        
        public event ChangeServiceStateCompletedEventHandler ChangeServiceStateCompleted;
        
        public event GetVendingConnectorSettingsCompletedEventHandler GetVendingConnectorSettingsCompleted;
        
        public event EditVendingConnectorSettingsCompletedEventHandler EditVendingConnectorSettingsCompleted;
        
        public event AddVendingMachineCompletedEventHandler AddVendingMachineCompleted;
        
        public event EditVendingMachineCompletedEventHandler EditVendingMachineCompleted;
        
        public event DeleteVendingMachineCompletedEventHandler DeleteVendingMachineCompleted;
        
        public event GetWebStoreConnectorSettingsCompletedEventHandler GetWebStoreConnectorSettingsCompleted;
        
        public event EditWebStoreConnectorSettingsCompletedEventHandler EditWebStoreConnectorSettingsCompleted;
        
        public event AddWebStoreCompletedEventHandler AddWebStoreCompleted;
        
        public event EditWebStoreCompletedEventHandler EditWebStoreCompleted;
        
        public event DeleteWebStoreCompletedEventHandler DeleteWebStoreCompleted;
        
        public event SyncWebStoreNowCompletedEventHandler SyncWebStoreNowCompleted;
        
        public event GetGettiConnectorSettingsCompletedEventHandler GetGettiConnectorSettingsCompleted;
        
        public event EditGettiConnectorSettingsCompletedEventHandler EditGettiConnectorSettingsCompleted;
        
        public event GetQuickBooksConnectorSettingsCompletedEventHandler GetQuickBooksConnectorSettingsCompleted;
        
        public event EditQuickBooksConnectorSettingsCompletedEventHandler EditQuickBooksConnectorSettingsCompleted;
        
        public event DisconnectQuickBooksConnectorCompletedEventHandler DisconnectQuickBooksConnectorCompleted;
        
        public event SyncQuickBooksNowCompletedEventHandler SyncQuickBooksNowCompleted;
        
        public event RefreshQuickBooksSettingsNowCompletedEventHandler RefreshQuickBooksSettingsNowCompleted;
        
        public event ChangeUserForOperationCompletedEventHandler ChangeUserForOperationCompleted;
        
        public event AddStockTakingForPortalLocationCompletedEventHandler AddStockTakingForPortalLocationCompleted;
        
        public event AnnullStockTakingForPortalLocationCompletedEventHandler AnnullStockTakingForPortalLocationCompleted;
        
        public event AnnullTransferForPortalLocationCompletedEventHandler AnnullTransferForPortalLocationCompleted;
        
        public event AnnullSaleForPortalLocationCompletedEventHandler AnnullSaleForPortalLocationCompleted;
        
        public event AddLicenseCodeCompletedEventHandler AddLicenseCodeCompleted;
        
        public event ActivateLicenseByCodeCompletedEventHandler ActivateLicenseByCodeCompleted;
        
        public event RequestMobileLicenseTokenCompletedEventHandler RequestMobileLicenseTokenCompleted;
        
        public event GetServiceStatusCompletedEventHandler GetServiceStatusCompleted;
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://service.example/CreateRegistration", RequestNamespace="http://service.example/", ResponseNamespace="http://service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("CreateRegistrationResult", DataType="base64Binary")]
        public byte[] CreateRegistration([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encIV, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encKey, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encPars) {
            object[] results = this.Invoke("CreateRegistration", new object[] {
                        encIV,
                        encKey,
                        encPars});
            return ((byte[])(results[0]));
        }
        
        public void CreateRegistrationAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
            this.CreateRegistrationAsync(encIV, encKey, encPars, null);
        }
        
        public void CreateRegistrationAsync(byte[] encIV, byte[] encKey, byte[] encPars, object userState) {
            if ((this.CreateRegistrationOperationCompleted == null)) {
                this.CreateRegistrationOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCreateRegistrationOperationCompleted);
            }
            this.InvokeAsync("CreateRegistration", new object[] {
                        encIV,
                        encKey,
                        encPars}, this.CreateRegistrationOperationCompleted, userState);
        }
        
        private void OnCreateRegistrationOperationCompleted(object arg) {
            if ((this.CreateRegistrationCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.CreateRegistrationCompleted(this, new CreateRegistrationCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://service.example/EditRegistration", RequestNamespace="http://service.example/", ResponseNamespace="http://service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("EditRegistrationResult", DataType="base64Binary")]
        public byte[] EditRegistration([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encIV, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encKey, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encPars) {
            object[] results = this.Invoke("EditRegistration", new object[] {
                        encIV,
                        encKey,
                        encPars});
            return ((byte[])(results[0]));
        }
        
        public void EditRegistrationAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
            this.EditRegistrationAsync(encIV, encKey, encPars, null);
        }
        
        public void EditRegistrationAsync(byte[] encIV, byte[] encKey, byte[] encPars, object userState) {
            if ((this.EditRegistrationOperationCompleted == null)) {
                this.EditRegistrationOperationCompleted = new System.Threading.SendOrPostCallback(this.OnEditRegistrationOperationCompleted);
            }
            this.InvokeAsync("EditRegistration", new object[] {
                        encIV,
                        encKey,
                        encPars}, this.EditRegistrationOperationCompleted, userState);
        }
        
        private void OnEditRegistrationOperationCompleted(object arg) {
            if ((this.EditRegistrationCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.EditRegistrationCompleted(this, new EditRegistrationCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://service.example/ResetRegistrationPassword", RequestNamespace="http://service.example/", ResponseNamespace="http://service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("ResetRegistrationPasswordResult", DataType="base64Binary")]
        public byte[] ResetRegistrationPassword([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encIV, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encKey, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encPars) {
            object[] results = this.Invoke("ResetRegistrationPassword", new object[] {
                        encIV,
                        encKey,
                        encPars});
            return ((byte[])(results[0]));
        }
        
        public void ResetRegistrationPasswordAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
            this.ResetRegistrationPasswordAsync(encIV, encKey, encPars, null);
        }
        
        public void ResetRegistrationPasswordAsync(byte[] encIV, byte[] encKey, byte[] encPars, object userState) {
            if ((this.ResetRegistrationPasswordOperationCompleted == null)) {
                this.ResetRegistrationPasswordOperationCompleted = new System.Threading.SendOrPostCallback(this.OnResetRegistrationPasswordOperationCompleted);
            }
            this.InvokeAsync("ResetRegistrationPassword", new object[] {
                        encIV,
                        encKey,
                        encPars}, this.ResetRegistrationPasswordOperationCompleted, userState);
        }
        
        private void OnResetRegistrationPasswordOperationCompleted(object arg) {
            if ((this.ResetRegistrationPasswordCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ResetRegistrationPasswordCompleted(this, new ResetRegistrationPasswordCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://service.example/ReqestAccessToken", RequestNamespace="http://service.example/", ResponseNamespace="http://service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("ReqestAccessTokenResult", DataType="base64Binary")]
        public byte[] ReqestAccessToken([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encIV, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encKey, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encPars) {
            object[] results = this.Invoke("ReqestAccessToken", new object[] {
                        encIV,
                        encKey,
                        encPars});
            return ((byte[])(results[0]));
        }
        
        public void ReqestAccessTokenAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
            this.ReqestAccessTokenAsync(encIV, encKey, encPars, null);
        }
        
        public void ReqestAccessTokenAsync(byte[] encIV, byte[] encKey, byte[] encPars, object userState) {
            if ((this.ReqestAccessTokenOperationCompleted == null)) {
                this.ReqestAccessTokenOperationCompleted = new System.Threading.SendOrPostCallback(this.OnReqestAccessTokenOperationCompleted);
            }
            this.InvokeAsync("ReqestAccessToken", new object[] {
                        encIV,
                        encKey,
                        encPars}, this.ReqestAccessTokenOperationCompleted, userState);
        }
        
        private void OnReqestAccessTokenOperationCompleted(object arg) {
            if ((this.ReqestAccessTokenCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ReqestAccessTokenCompleted(this, new ReqestAccessTokenCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://service.example/CheckAccessToken", RequestNamespace="http://service.example/", ResponseNamespace="http://service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("CheckAccessTokenResult", DataType="base64Binary")]
        public byte[] CheckAccessToken([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encIV, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encKey, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encPars) {
            object[] results = this.Invoke("CheckAccessToken", new object[] {
                        encIV,
                        encKey,
                        encPars});
            return ((byte[])(results[0]));
        }
        
        public void CheckAccessTokenAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
            this.CheckAccessTokenAsync(encIV, encKey, encPars, null);
        }
        
        public void CheckAccessTokenAsync(byte[] encIV, byte[] encKey, byte[] encPars, object userState) {
            if ((this.CheckAccessTokenOperationCompleted == null)) {
                this.CheckAccessTokenOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCheckAccessTokenOperationCompleted);
            }
            this.InvokeAsync("CheckAccessToken", new object[] {
                        encIV,
                        encKey,
                        encPars}, this.CheckAccessTokenOperationCompleted, userState);
        }
        
        private void OnCheckAccessTokenOperationCompleted(object arg) {
            if ((this.CheckAccessTokenCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.CheckAccessTokenCompleted(this, new CheckAccessTokenCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://service.example/DeleteAccessToken", RequestNamespace="http://service.example/", ResponseNamespace="http://service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("DeleteAccessTokenResult", DataType="base64Binary")]
        public byte[] DeleteAccessToken([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encIV, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encKey, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encPars) {
            object[] results = this.Invoke("DeleteAccessToken", new object[] {
                        encIV,
                        encKey,
                        encPars});
            return ((byte[])(results[0]));
        }
        
        public void DeleteAccessTokenAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
            this.DeleteAccessTokenAsync(encIV, encKey, encPars, null);
        }
        
        public void DeleteAccessTokenAsync(byte[] encIV, byte[] encKey, byte[] encPars, object userState) {
            if ((this.DeleteAccessTokenOperationCompleted == null)) {
                this.DeleteAccessTokenOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDeleteAccessTokenOperationCompleted);
            }
            this.InvokeAsync("DeleteAccessToken", new object[] {
                        encIV,
                        encKey,
                        encPars}, this.DeleteAccessTokenOperationCompleted, userState);
        }
        
        private void OnDeleteAccessTokenOperationCompleted(object arg) {
            if ((this.DeleteAccessTokenCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.DeleteAccessTokenCompleted(this, new DeleteAccessTokenCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://service.example/GetAccessTokenTimeStamp", RequestNamespace="http://service.example/", ResponseNamespace="http://service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("GetAccessTokenTimeStampResult", DataType="base64Binary")]
        public byte[] GetAccessTokenTimeStamp([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encIV, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encKey, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encPars) {
            object[] results = this.Invoke("GetAccessTokenTimeStamp", new object[] {
                        encIV,
                        encKey,
                        encPars});
            return ((byte[])(results[0]));
        }
        
        public void GetAccessTokenTimeStampAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
            this.GetAccessTokenTimeStampAsync(encIV, encKey, encPars, null);
        }
        
        public void GetAccessTokenTimeStampAsync(byte[] encIV, byte[] encKey, byte[] encPars, object userState) {
            if ((this.GetAccessTokenTimeStampOperationCompleted == null)) {
                this.GetAccessTokenTimeStampOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetAccessTokenTimeStampOperationCompleted);
            }
            this.InvokeAsync("GetAccessTokenTimeStamp", new object[] {
                        encIV,
                        encKey,
                        encPars}, this.GetAccessTokenTimeStampOperationCompleted, userState);
        }
        
        private void OnGetAccessTokenTimeStampOperationCompleted(object arg) {
            if ((this.GetAccessTokenTimeStampCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetAccessTokenTimeStampCompleted(this, new GetAccessTokenTimeStampCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://service.example/GetAllAvailableLocales", RequestNamespace="http://service.example/", ResponseNamespace="http://service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("GetAllAvailableLocalesResult", DataType="base64Binary")]
        public byte[] GetAllAvailableLocales([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encIV, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encKey, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encPars) {
            object[] results = this.Invoke("GetAllAvailableLocales", new object[] {
                        encIV,
                        encKey,
                        encPars});
            return ((byte[])(results[0]));
        }
        
        public void GetAllAvailableLocalesAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
            this.GetAllAvailableLocalesAsync(encIV, encKey, encPars, null);
        }
        
        public void GetAllAvailableLocalesAsync(byte[] encIV, byte[] encKey, byte[] encPars, object userState) {
            if ((this.GetAllAvailableLocalesOperationCompleted == null)) {
                this.GetAllAvailableLocalesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetAllAvailableLocalesOperationCompleted);
            }
            this.InvokeAsync("GetAllAvailableLocales", new object[] {
                        encIV,
                        encKey,
                        encPars}, this.GetAllAvailableLocalesOperationCompleted, userState);
        }
        
        private void OnGetAllAvailableLocalesOperationCompleted(object arg) {
            if ((this.GetAllAvailableLocalesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetAllAvailableLocalesCompleted(this, new GetAllAvailableLocalesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://service.example/CreateGroupAndReplica", RequestNamespace="http://service.example/", ResponseNamespace="http://service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("CreateGroupAndReplicaResult", DataType="base64Binary")]
        public byte[] CreateGroupAndReplica([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encIV, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encKey, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encPars) {
            object[] results = this.Invoke("CreateGroupAndReplica", new object[] {
                        encIV,
                        encKey,
                        encPars});
            return ((byte[])(results[0]));
        }
        
        public void CreateGroupAndReplicaAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
            this.CreateGroupAndReplicaAsync(encIV, encKey, encPars, null);
        }
        
        public void CreateGroupAndReplicaAsync(byte[] encIV, byte[] encKey, byte[] encPars, object userState) {
            if ((this.CreateGroupAndReplicaOperationCompleted == null)) {
                this.CreateGroupAndReplicaOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCreateGroupAndReplicaOperationCompleted);
            }
            this.InvokeAsync("CreateGroupAndReplica", new object[] {
                        encIV,
                        encKey,
                        encPars}, this.CreateGroupAndReplicaOperationCompleted, userState);
        }
        
        private void OnCreateGroupAndReplicaOperationCompleted(object arg) {
            if ((this.CreateGroupAndReplicaCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.CreateGroupAndReplicaCompleted(this, new CreateGroupAndReplicaCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://service.example/AddReplica", RequestNamespace="http://service.example/", ResponseNamespace="http://service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("AddReplicaResult", DataType="base64Binary")]
        public byte[] AddReplica([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encIV, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encKey, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encPars) {
            object[] results = this.Invoke("AddReplica", new object[] {
                        encIV,
                        encKey,
                        encPars});
            return ((byte[])(results[0]));
        }
        
        public void AddReplicaAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
            this.AddReplicaAsync(encIV, encKey, encPars, null);
        }
        
        public void AddReplicaAsync(byte[] encIV, byte[] encKey, byte[] encPars, object userState) {
            if ((this.AddReplicaOperationCompleted == null)) {
                this.AddReplicaOperationCompleted = new System.Threading.SendOrPostCallback(this.OnAddReplicaOperationCompleted);
            }
            this.InvokeAsync("AddReplica", new object[] {
                        encIV,
                        encKey,
                        encPars}, this.AddReplicaOperationCompleted, userState);
        }
        
        private void OnAddReplicaOperationCompleted(object arg) {
            if ((this.AddReplicaCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.AddReplicaCompleted(this, new AddReplicaCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://service.example/EditReplica", RequestNamespace="http://service.example/", ResponseNamespace="http://service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("EditReplicaResult", DataType="base64Binary")]
        public byte[] EditReplica([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encIV, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encKey, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encPars) {
            object[] results = this.Invoke("EditReplica", new object[] {
                        encIV,
                        encKey,
                        encPars});
            return ((byte[])(results[0]));
        }
        
        public void EditReplicaAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
            this.EditReplicaAsync(encIV, encKey, encPars, null);
        }
        
        public void EditReplicaAsync(byte[] encIV, byte[] encKey, byte[] encPars, object userState) {
            if ((this.EditReplicaOperationCompleted == null)) {
                this.EditReplicaOperationCompleted = new System.Threading.SendOrPostCallback(this.OnEditReplicaOperationCompleted);
            }
            this.InvokeAsync("EditReplica", new object[] {
                        encIV,
                        encKey,
                        encPars}, this.EditReplicaOperationCompleted, userState);
        }
        
        private void OnEditReplicaOperationCompleted(object arg) {
            if ((this.EditReplicaCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.EditReplicaCompleted(this, new EditReplicaCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://service.example/DeleteReplica", RequestNamespace="http://service.example/", ResponseNamespace="http://service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("DeleteReplicaResult", DataType="base64Binary")]
        public byte[] DeleteReplica([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encIV, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encKey, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encPars) {
            object[] results = this.Invoke("DeleteReplica", new object[] {
                        encIV,
                        encKey,
                        encPars});
            return ((byte[])(results[0]));
        }
        
        public void DeleteReplicaAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
            this.DeleteReplicaAsync(encIV, encKey, encPars, null);
        }
        
        public void DeleteReplicaAsync(byte[] encIV, byte[] encKey, byte[] encPars, object userState) {
            if ((this.DeleteReplicaOperationCompleted == null)) {
                this.DeleteReplicaOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDeleteReplicaOperationCompleted);
            }
            this.InvokeAsync("DeleteReplica", new object[] {
                        encIV,
                        encKey,
                        encPars}, this.DeleteReplicaOperationCompleted, userState);
        }
        
        private void OnDeleteReplicaOperationCompleted(object arg) {
            if ((this.DeleteReplicaCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.DeleteReplicaCompleted(this, new DeleteReplicaCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://service.example/WipeReplica", RequestNamespace="http://service.example/", ResponseNamespace="http://service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("WipeReplicaResult", DataType="base64Binary")]
        public byte[] WipeReplica([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encIV, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encKey, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encPars) {
            object[] results = this.Invoke("WipeReplica", new object[] {
                        encIV,
                        encKey,
                        encPars});
            return ((byte[])(results[0]));
        }
        
        public void WipeReplicaAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
            this.WipeReplicaAsync(encIV, encKey, encPars, null);
        }
        
        public void WipeReplicaAsync(byte[] encIV, byte[] encKey, byte[] encPars, object userState) {
            if ((this.WipeReplicaOperationCompleted == null)) {
                this.WipeReplicaOperationCompleted = new System.Threading.SendOrPostCallback(this.OnWipeReplicaOperationCompleted);
            }
            this.InvokeAsync("WipeReplica", new object[] {
                        encIV,
                        encKey,
                        encPars}, this.WipeReplicaOperationCompleted, userState);
        }
        
        private void OnWipeReplicaOperationCompleted(object arg) {
            if ((this.WipeReplicaCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.WipeReplicaCompleted(this, new WipeReplicaCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://service.example/RequestGroupsInfo", RequestNamespace="http://service.example/", ResponseNamespace="http://service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("RequestGroupsInfoResult", DataType="base64Binary")]
        public byte[] RequestGroupsInfo([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encIV, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encKey, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encPars) {
            object[] results = this.Invoke("RequestGroupsInfo", new object[] {
                        encIV,
                        encKey,
                        encPars});
            return ((byte[])(results[0]));
        }
        
        public void RequestGroupsInfoAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
            this.RequestGroupsInfoAsync(encIV, encKey, encPars, null);
        }
        
        public void RequestGroupsInfoAsync(byte[] encIV, byte[] encKey, byte[] encPars, object userState) {
            if ((this.RequestGroupsInfoOperationCompleted == null)) {
                this.RequestGroupsInfoOperationCompleted = new System.Threading.SendOrPostCallback(this.OnRequestGroupsInfoOperationCompleted);
            }
            this.InvokeAsync("RequestGroupsInfo", new object[] {
                        encIV,
                        encKey,
                        encPars}, this.RequestGroupsInfoOperationCompleted, userState);
        }
        
        private void OnRequestGroupsInfoOperationCompleted(object arg) {
            if ((this.RequestGroupsInfoCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RequestGroupsInfoCompleted(this, new RequestGroupsInfoCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://service.example/RequestUserProfile", RequestNamespace="http://service.example/", ResponseNamespace="http://service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("RequestUserProfileResult", DataType="base64Binary")]
        public byte[] RequestUserProfile([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encIV, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encKey, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encPars) {
            object[] results = this.Invoke("RequestUserProfile", new object[] {
                        encIV,
                        encKey,
                        encPars});
            return ((byte[])(results[0]));
        }
        
        public void RequestUserProfileAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
            this.RequestUserProfileAsync(encIV, encKey, encPars, null);
        }
        
        public void RequestUserProfileAsync(byte[] encIV, byte[] encKey, byte[] encPars, object userState) {
            if ((this.RequestUserProfileOperationCompleted == null)) {
                this.RequestUserProfileOperationCompleted = new System.Threading.SendOrPostCallback(this.OnRequestUserProfileOperationCompleted);
            }
            this.InvokeAsync("RequestUserProfile", new object[] {
                        encIV,
                        encKey,
                        encPars}, this.RequestUserProfileOperationCompleted, userState);
        }
        
        private void OnRequestUserProfileOperationCompleted(object arg) {
            if ((this.RequestUserProfileCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RequestUserProfileCompleted(this, new RequestUserProfileCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://service.example/EditGroupInfo", RequestNamespace="http://service.example/", ResponseNamespace="http://service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("EditGroupInfoResult", DataType="base64Binary")]
        public byte[] EditGroupInfo([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encIV, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encKey, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encPars) {
            object[] results = this.Invoke("EditGroupInfo", new object[] {
                        encIV,
                        encKey,
                        encPars});
            return ((byte[])(results[0]));
        }
        
        public void EditGroupInfoAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
            this.EditGroupInfoAsync(encIV, encKey, encPars, null);
        }
        
        public void EditGroupInfoAsync(byte[] encIV, byte[] encKey, byte[] encPars, object userState) {
            if ((this.EditGroupInfoOperationCompleted == null)) {
                this.EditGroupInfoOperationCompleted = new System.Threading.SendOrPostCallback(this.OnEditGroupInfoOperationCompleted);
            }
            this.InvokeAsync("EditGroupInfo", new object[] {
                        encIV,
                        encKey,
                        encPars}, this.EditGroupInfoOperationCompleted, userState);
        }
        
        private void OnEditGroupInfoOperationCompleted(object arg) {
            if ((this.EditGroupInfoCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.EditGroupInfoCompleted(this, new EditGroupInfoCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://service.example/DeleteGroup", RequestNamespace="http://service.example/", ResponseNamespace="http://service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("DeleteGroupResult", DataType="base64Binary")]
        public byte[] DeleteGroup([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encIV, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encKey, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encPars) {
            object[] results = this.Invoke("DeleteGroup", new object[] {
                        encIV,
                        encKey,
                        encPars});
            return ((byte[])(results[0]));
        }
        
        public void DeleteGroupAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
            this.DeleteGroupAsync(encIV, encKey, encPars, null);
        }
        
        public void DeleteGroupAsync(byte[] encIV, byte[] encKey, byte[] encPars, object userState) {
            if ((this.DeleteGroupOperationCompleted == null)) {
                this.DeleteGroupOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDeleteGroupOperationCompleted);
            }
            this.InvokeAsync("DeleteGroup", new object[] {
                        encIV,
                        encKey,
                        encPars}, this.DeleteGroupOperationCompleted, userState);
        }
        
        private void OnDeleteGroupOperationCompleted(object arg) {
            if ((this.DeleteGroupCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.DeleteGroupCompleted(this, new DeleteGroupCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://service.example/AddGroupUser", RequestNamespace="http://service.example/", ResponseNamespace="http://service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("AddGroupUserResult", DataType="base64Binary")]
        public byte[] AddGroupUser([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encIV, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encKey, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encPars) {
            object[] results = this.Invoke("AddGroupUser", new object[] {
                        encIV,
                        encKey,
                        encPars});
            return ((byte[])(results[0]));
        }
        
        public void AddGroupUserAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
            this.AddGroupUserAsync(encIV, encKey, encPars, null);
        }
        
        public void AddGroupUserAsync(byte[] encIV, byte[] encKey, byte[] encPars, object userState) {
            if ((this.AddGroupUserOperationCompleted == null)) {
                this.AddGroupUserOperationCompleted = new System.Threading.SendOrPostCallback(this.OnAddGroupUserOperationCompleted);
            }
            this.InvokeAsync("AddGroupUser", new object[] {
                        encIV,
                        encKey,
                        encPars}, this.AddGroupUserOperationCompleted, userState);
        }
        
        private void OnAddGroupUserOperationCompleted(object arg) {
            if ((this.AddGroupUserCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.AddGroupUserCompleted(this, new AddGroupUserCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://service.example/EditGroupUser", RequestNamespace="http://service.example/", ResponseNamespace="http://service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("EditGroupUserResult", DataType="base64Binary")]
        public byte[] EditGroupUser([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encIV, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encKey, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encPars) {
            object[] results = this.Invoke("EditGroupUser", new object[] {
                        encIV,
                        encKey,
                        encPars});
            return ((byte[])(results[0]));
        }
        
        public void EditGroupUserAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
            this.EditGroupUserAsync(encIV, encKey, encPars, null);
        }
        
        public void EditGroupUserAsync(byte[] encIV, byte[] encKey, byte[] encPars, object userState) {
            if ((this.EditGroupUserOperationCompleted == null)) {
                this.EditGroupUserOperationCompleted = new System.Threading.SendOrPostCallback(this.OnEditGroupUserOperationCompleted);
            }
            this.InvokeAsync("EditGroupUser", new object[] {
                        encIV,
                        encKey,
                        encPars}, this.EditGroupUserOperationCompleted, userState);
        }
        
        private void OnEditGroupUserOperationCompleted(object arg) {
            if ((this.EditGroupUserCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.EditGroupUserCompleted(this, new EditGroupUserCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://service.example/DeleteGroupUser", RequestNamespace="http://service.example/", ResponseNamespace="http://service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("DeleteGroupUserResult", DataType="base64Binary")]
        public byte[] DeleteGroupUser([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encIV, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encKey, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encPars) {
            object[] results = this.Invoke("DeleteGroupUser", new object[] {
                        encIV,
                        encKey,
                        encPars});
            return ((byte[])(results[0]));
        }
        
        public void DeleteGroupUserAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
            this.DeleteGroupUserAsync(encIV, encKey, encPars, null);
        }
        
        public void DeleteGroupUserAsync(byte[] encIV, byte[] encKey, byte[] encPars, object userState) {
            if ((this.DeleteGroupUserOperationCompleted == null)) {
                this.DeleteGroupUserOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDeleteGroupUserOperationCompleted);
            }
            this.InvokeAsync("DeleteGroupUser", new object[] {
                        encIV,
                        encKey,
                        encPars}, this.DeleteGroupUserOperationCompleted, userState);
        }
        
        private void OnDeleteGroupUserOperationCompleted(object arg) {
            if ((this.DeleteGroupUserCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.DeleteGroupUserCompleted(this, new DeleteGroupUserCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://service.example/EditGroupOwner", RequestNamespace="http://service.example/", ResponseNamespace="http://service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("EditGroupOwnerResult", DataType="base64Binary")]
        public byte[] EditGroupOwner([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encIV, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encKey, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encPars) {
            object[] results = this.Invoke("EditGroupOwner", new object[] {
                        encIV,
                        encKey,
                        encPars});
            return ((byte[])(results[0]));
        }
        
        public void EditGroupOwnerAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
            this.EditGroupOwnerAsync(encIV, encKey, encPars, null);
        }
        
        public void EditGroupOwnerAsync(byte[] encIV, byte[] encKey, byte[] encPars, object userState) {
            if ((this.EditGroupOwnerOperationCompleted == null)) {
                this.EditGroupOwnerOperationCompleted = new System.Threading.SendOrPostCallback(this.OnEditGroupOwnerOperationCompleted);
            }
            this.InvokeAsync("EditGroupOwner", new object[] {
                        encIV,
                        encKey,
                        encPars}, this.EditGroupOwnerOperationCompleted, userState);
        }
        
        private void OnEditGroupOwnerOperationCompleted(object arg) {
            if ((this.EditGroupOwnerCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.EditGroupOwnerCompleted(this, new EditGroupOwnerCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://service.example/ChangeServiceState", RequestNamespace="http://service.example/", ResponseNamespace="http://service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("ChangeServiceStateResult", DataType="base64Binary")]
        public byte[] ChangeServiceState([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encIV, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encKey, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encPars) {
            object[] results = this.Invoke("ChangeServiceState", new object[] {
                        encIV,
                        encKey,
                        encPars});
            return ((byte[])(results[0]));
        }
        
        public void ChangeServiceStateAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
            this.ChangeServiceStateAsync(encIV, encKey, encPars, null);
        }
        
        public void ChangeServiceStateAsync(byte[] encIV, byte[] encKey, byte[] encPars, object userState) {
            if ((this.ChangeServiceStateOperationCompleted == null)) {
                this.ChangeServiceStateOperationCompleted = new System.Threading.SendOrPostCallback(this.OnChangeServiceStateOperationCompleted);
            }
            this.InvokeAsync("ChangeServiceState", new object[] {
                        encIV,
                        encKey,
                        encPars}, this.ChangeServiceStateOperationCompleted, userState);
        }
        
        private void OnChangeServiceStateOperationCompleted(object arg) {
            if ((this.ChangeServiceStateCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ChangeServiceStateCompleted(this, new ChangeServiceStateCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://service.example/GetVendingConnectorSettings", RequestNamespace="http://service.example/", ResponseNamespace="http://service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("GetVendingConnectorSettingsResult", DataType="base64Binary")]
        public byte[] GetVendingConnectorSettings([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encIV, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encKey, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encPars) {
            object[] results = this.Invoke("GetVendingConnectorSettings", new object[] {
                        encIV,
                        encKey,
                        encPars});
            return ((byte[])(results[0]));
        }
        
        public void GetVendingConnectorSettingsAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
            this.GetVendingConnectorSettingsAsync(encIV, encKey, encPars, null);
        }
        
        public void GetVendingConnectorSettingsAsync(byte[] encIV, byte[] encKey, byte[] encPars, object userState) {
            if ((this.GetVendingConnectorSettingsOperationCompleted == null)) {
                this.GetVendingConnectorSettingsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetVendingConnectorSettingsOperationCompleted);
            }
            this.InvokeAsync("GetVendingConnectorSettings", new object[] {
                        encIV,
                        encKey,
                        encPars}, this.GetVendingConnectorSettingsOperationCompleted, userState);
        }
        
        private void OnGetVendingConnectorSettingsOperationCompleted(object arg) {
            if ((this.GetVendingConnectorSettingsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetVendingConnectorSettingsCompleted(this, new GetVendingConnectorSettingsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://service.example/EditVendingConnectorSettings", RequestNamespace="http://service.example/", ResponseNamespace="http://service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("EditVendingConnectorSettingsResult", DataType="base64Binary")]
        public byte[] EditVendingConnectorSettings([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encIV, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encKey, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encPars) {
            object[] results = this.Invoke("EditVendingConnectorSettings", new object[] {
                        encIV,
                        encKey,
                        encPars});
            return ((byte[])(results[0]));
        }
        
        public void EditVendingConnectorSettingsAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
            this.EditVendingConnectorSettingsAsync(encIV, encKey, encPars, null);
        }
        
        public void EditVendingConnectorSettingsAsync(byte[] encIV, byte[] encKey, byte[] encPars, object userState) {
            if ((this.EditVendingConnectorSettingsOperationCompleted == null)) {
                this.EditVendingConnectorSettingsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnEditVendingConnectorSettingsOperationCompleted);
            }
            this.InvokeAsync("EditVendingConnectorSettings", new object[] {
                        encIV,
                        encKey,
                        encPars}, this.EditVendingConnectorSettingsOperationCompleted, userState);
        }
        
        private void OnEditVendingConnectorSettingsOperationCompleted(object arg) {
            if ((this.EditVendingConnectorSettingsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.EditVendingConnectorSettingsCompleted(this, new EditVendingConnectorSettingsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://service.example/AddVendingMachine", RequestNamespace="http://service.example/", ResponseNamespace="http://service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("AddVendingMachineResult", DataType="base64Binary")]
        public byte[] AddVendingMachine([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encIV, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encKey, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encPars) {
            object[] results = this.Invoke("AddVendingMachine", new object[] {
                        encIV,
                        encKey,
                        encPars});
            return ((byte[])(results[0]));
        }
        
        public void AddVendingMachineAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
            this.AddVendingMachineAsync(encIV, encKey, encPars, null);
        }
        
        public void AddVendingMachineAsync(byte[] encIV, byte[] encKey, byte[] encPars, object userState) {
            if ((this.AddVendingMachineOperationCompleted == null)) {
                this.AddVendingMachineOperationCompleted = new System.Threading.SendOrPostCallback(this.OnAddVendingMachineOperationCompleted);
            }
            this.InvokeAsync("AddVendingMachine", new object[] {
                        encIV,
                        encKey,
                        encPars}, this.AddVendingMachineOperationCompleted, userState);
        }
        
        private void OnAddVendingMachineOperationCompleted(object arg) {
            if ((this.AddVendingMachineCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.AddVendingMachineCompleted(this, new AddVendingMachineCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://service.example/EditVendingMachine", RequestNamespace="http://service.example/", ResponseNamespace="http://service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("EditVendingMachineResult", DataType="base64Binary")]
        public byte[] EditVendingMachine([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encIV, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encKey, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encPars) {
            object[] results = this.Invoke("EditVendingMachine", new object[] {
                        encIV,
                        encKey,
                        encPars});
            return ((byte[])(results[0]));
        }
        
        public void EditVendingMachineAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
            this.EditVendingMachineAsync(encIV, encKey, encPars, null);
        }
        
        public void EditVendingMachineAsync(byte[] encIV, byte[] encKey, byte[] encPars, object userState) {
            if ((this.EditVendingMachineOperationCompleted == null)) {
                this.EditVendingMachineOperationCompleted = new System.Threading.SendOrPostCallback(this.OnEditVendingMachineOperationCompleted);
            }
            this.InvokeAsync("EditVendingMachine", new object[] {
                        encIV,
                        encKey,
                        encPars}, this.EditVendingMachineOperationCompleted, userState);
        }
        
        private void OnEditVendingMachineOperationCompleted(object arg) {
            if ((this.EditVendingMachineCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.EditVendingMachineCompleted(this, new EditVendingMachineCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://service.example/DeleteVendingMachine", RequestNamespace="http://service.example/", ResponseNamespace="http://service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("DeleteVendingMachineResult", DataType="base64Binary")]
        public byte[] DeleteVendingMachine([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encIV, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encKey, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encPars) {
            object[] results = this.Invoke("DeleteVendingMachine", new object[] {
                        encIV,
                        encKey,
                        encPars});
            return ((byte[])(results[0]));
        }
        
        public void DeleteVendingMachineAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
            this.DeleteVendingMachineAsync(encIV, encKey, encPars, null);
        }
        
        public void DeleteVendingMachineAsync(byte[] encIV, byte[] encKey, byte[] encPars, object userState) {
            if ((this.DeleteVendingMachineOperationCompleted == null)) {
                this.DeleteVendingMachineOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDeleteVendingMachineOperationCompleted);
            }
            this.InvokeAsync("DeleteVendingMachine", new object[] {
                        encIV,
                        encKey,
                        encPars}, this.DeleteVendingMachineOperationCompleted, userState);
        }
        
        private void OnDeleteVendingMachineOperationCompleted(object arg) {
            if ((this.DeleteVendingMachineCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.DeleteVendingMachineCompleted(this, new DeleteVendingMachineCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://service.example/GetWebStoreConnectorSettings", RequestNamespace="http://service.example/", ResponseNamespace="http://service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("GetWebStoreConnectorSettingsResult", DataType="base64Binary")]
        public byte[] GetWebStoreConnectorSettings([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encIV, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encKey, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encPars) {
            object[] results = this.Invoke("GetWebStoreConnectorSettings", new object[] {
                        encIV,
                        encKey,
                        encPars});
            return ((byte[])(results[0]));
        }
        
        public void GetWebStoreConnectorSettingsAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
            this.GetWebStoreConnectorSettingsAsync(encIV, encKey, encPars, null);
        }
        
        public void GetWebStoreConnectorSettingsAsync(byte[] encIV, byte[] encKey, byte[] encPars, object userState) {
            if ((this.GetWebStoreConnectorSettingsOperationCompleted == null)) {
                this.GetWebStoreConnectorSettingsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetWebStoreConnectorSettingsOperationCompleted);
            }
            this.InvokeAsync("GetWebStoreConnectorSettings", new object[] {
                        encIV,
                        encKey,
                        encPars}, this.GetWebStoreConnectorSettingsOperationCompleted, userState);
        }
        
        private void OnGetWebStoreConnectorSettingsOperationCompleted(object arg) {
            if ((this.GetWebStoreConnectorSettingsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetWebStoreConnectorSettingsCompleted(this, new GetWebStoreConnectorSettingsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://service.example/EditWebStoreConnectorSettings", RequestNamespace="http://service.example/", ResponseNamespace="http://service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("EditWebStoreConnectorSettingsResult", DataType="base64Binary")]
        public byte[] EditWebStoreConnectorSettings([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encIV, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encKey, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encPars) {
            object[] results = this.Invoke("EditWebStoreConnectorSettings", new object[] {
                        encIV,
                        encKey,
                        encPars});
            return ((byte[])(results[0]));
        }
        
        public void EditWebStoreConnectorSettingsAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
            this.EditWebStoreConnectorSettingsAsync(encIV, encKey, encPars, null);
        }
        
        public void EditWebStoreConnectorSettingsAsync(byte[] encIV, byte[] encKey, byte[] encPars, object userState) {
            if ((this.EditWebStoreConnectorSettingsOperationCompleted == null)) {
                this.EditWebStoreConnectorSettingsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnEditWebStoreConnectorSettingsOperationCompleted);
            }
            this.InvokeAsync("EditWebStoreConnectorSettings", new object[] {
                        encIV,
                        encKey,
                        encPars}, this.EditWebStoreConnectorSettingsOperationCompleted, userState);
        }
        
        private void OnEditWebStoreConnectorSettingsOperationCompleted(object arg) {
            if ((this.EditWebStoreConnectorSettingsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.EditWebStoreConnectorSettingsCompleted(this, new EditWebStoreConnectorSettingsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://service.example/AddWebStore", RequestNamespace="http://service.example/", ResponseNamespace="http://service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("AddWebStoreResult", DataType="base64Binary")]
        public byte[] AddWebStore([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encIV, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encKey, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encPars) {
            object[] results = this.Invoke("AddWebStore", new object[] {
                        encIV,
                        encKey,
                        encPars});
            return ((byte[])(results[0]));
        }
        
        public void AddWebStoreAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
            this.AddWebStoreAsync(encIV, encKey, encPars, null);
        }
        
        public void AddWebStoreAsync(byte[] encIV, byte[] encKey, byte[] encPars, object userState) {
            if ((this.AddWebStoreOperationCompleted == null)) {
                this.AddWebStoreOperationCompleted = new System.Threading.SendOrPostCallback(this.OnAddWebStoreOperationCompleted);
            }
            this.InvokeAsync("AddWebStore", new object[] {
                        encIV,
                        encKey,
                        encPars}, this.AddWebStoreOperationCompleted, userState);
        }
        
        private void OnAddWebStoreOperationCompleted(object arg) {
            if ((this.AddWebStoreCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.AddWebStoreCompleted(this, new AddWebStoreCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://service.example/EditWebStore", RequestNamespace="http://service.example/", ResponseNamespace="http://service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("EditWebStoreResult", DataType="base64Binary")]
        public byte[] EditWebStore([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encIV, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encKey, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encPars) {
            object[] results = this.Invoke("EditWebStore", new object[] {
                        encIV,
                        encKey,
                        encPars});
            return ((byte[])(results[0]));
        }
        
        public void EditWebStoreAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
            this.EditWebStoreAsync(encIV, encKey, encPars, null);
        }
        
        public void EditWebStoreAsync(byte[] encIV, byte[] encKey, byte[] encPars, object userState) {
            if ((this.EditWebStoreOperationCompleted == null)) {
                this.EditWebStoreOperationCompleted = new System.Threading.SendOrPostCallback(this.OnEditWebStoreOperationCompleted);
            }
            this.InvokeAsync("EditWebStore", new object[] {
                        encIV,
                        encKey,
                        encPars}, this.EditWebStoreOperationCompleted, userState);
        }
        
        private void OnEditWebStoreOperationCompleted(object arg) {
            if ((this.EditWebStoreCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.EditWebStoreCompleted(this, new EditWebStoreCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://service.example/DeleteWebStore", RequestNamespace="http://service.example/", ResponseNamespace="http://service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("DeleteWebStoreResult", DataType="base64Binary")]
        public byte[] DeleteWebStore([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encIV, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encKey, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encPars) {
            object[] results = this.Invoke("DeleteWebStore", new object[] {
                        encIV,
                        encKey,
                        encPars});
            return ((byte[])(results[0]));
        }
        
        public void DeleteWebStoreAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
            this.DeleteWebStoreAsync(encIV, encKey, encPars, null);
        }
        
        public void DeleteWebStoreAsync(byte[] encIV, byte[] encKey, byte[] encPars, object userState) {
            if ((this.DeleteWebStoreOperationCompleted == null)) {
                this.DeleteWebStoreOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDeleteWebStoreOperationCompleted);
            }
            this.InvokeAsync("DeleteWebStore", new object[] {
                        encIV,
                        encKey,
                        encPars}, this.DeleteWebStoreOperationCompleted, userState);
        }
        
        private void OnDeleteWebStoreOperationCompleted(object arg) {
            if ((this.DeleteWebStoreCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.DeleteWebStoreCompleted(this, new DeleteWebStoreCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://service.example/SyncWebStoreNow", RequestNamespace="http://service.example/", ResponseNamespace="http://service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("SyncWebStoreNowResult", DataType="base64Binary")]
        public byte[] SyncWebStoreNow([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encIV, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encKey, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encPars) {
            object[] results = this.Invoke("SyncWebStoreNow", new object[] {
                        encIV,
                        encKey,
                        encPars});
            return ((byte[])(results[0]));
        }
        
        public void SyncWebStoreNowAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
            this.SyncWebStoreNowAsync(encIV, encKey, encPars, null);
        }
        
        public void SyncWebStoreNowAsync(byte[] encIV, byte[] encKey, byte[] encPars, object userState) {
            if ((this.SyncWebStoreNowOperationCompleted == null)) {
                this.SyncWebStoreNowOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSyncWebStoreNowOperationCompleted);
            }
            this.InvokeAsync("SyncWebStoreNow", new object[] {
                        encIV,
                        encKey,
                        encPars}, this.SyncWebStoreNowOperationCompleted, userState);
        }
        
        private void OnSyncWebStoreNowOperationCompleted(object arg) {
            if ((this.SyncWebStoreNowCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SyncWebStoreNowCompleted(this, new SyncWebStoreNowCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://service.example/GetGettiConnectorSettings", RequestNamespace="http://service.example/", ResponseNamespace="http://service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("GetGettiConnectorSettingsResult", DataType="base64Binary")]
        public byte[] GetGettiConnectorSettings([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encIV, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encKey, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encPars) {
            object[] results = this.Invoke("GetGettiConnectorSettings", new object[] {
                        encIV,
                        encKey,
                        encPars});
            return ((byte[])(results[0]));
        }
        
        public void GetGettiConnectorSettingsAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
            this.GetGettiConnectorSettingsAsync(encIV, encKey, encPars, null);
        }
        
        public void GetGettiConnectorSettingsAsync(byte[] encIV, byte[] encKey, byte[] encPars, object userState) {
            if ((this.GetGettiConnectorSettingsOperationCompleted == null)) {
                this.GetGettiConnectorSettingsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetGettiConnectorSettingsOperationCompleted);
            }
            this.InvokeAsync("GetGettiConnectorSettings", new object[] {
                        encIV,
                        encKey,
                        encPars}, this.GetGettiConnectorSettingsOperationCompleted, userState);
        }
        
        private void OnGetGettiConnectorSettingsOperationCompleted(object arg) {
            if ((this.GetGettiConnectorSettingsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetGettiConnectorSettingsCompleted(this, new GetGettiConnectorSettingsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://service.example/EditGettiConnectorSettings", RequestNamespace="http://service.example/", ResponseNamespace="http://service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("EditGettiConnectorSettingsResult", DataType="base64Binary")]
        public byte[] EditGettiConnectorSettings([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encIV, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encKey, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encPars) {
            object[] results = this.Invoke("EditGettiConnectorSettings", new object[] {
                        encIV,
                        encKey,
                        encPars});
            return ((byte[])(results[0]));
        }
        
        public void EditGettiConnectorSettingsAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
            this.EditGettiConnectorSettingsAsync(encIV, encKey, encPars, null);
        }
        
        public void EditGettiConnectorSettingsAsync(byte[] encIV, byte[] encKey, byte[] encPars, object userState) {
            if ((this.EditGettiConnectorSettingsOperationCompleted == null)) {
                this.EditGettiConnectorSettingsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnEditGettiConnectorSettingsOperationCompleted);
            }
            this.InvokeAsync("EditGettiConnectorSettings", new object[] {
                        encIV,
                        encKey,
                        encPars}, this.EditGettiConnectorSettingsOperationCompleted, userState);
        }
        
        private void OnEditGettiConnectorSettingsOperationCompleted(object arg) {
            if ((this.EditGettiConnectorSettingsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.EditGettiConnectorSettingsCompleted(this, new EditGettiConnectorSettingsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://service.example/GetQuickBooksConnectorSettings", RequestNamespace="http://service.example/", ResponseNamespace="http://service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("GetQuickBooksConnectorSettingsResult", DataType="base64Binary")]
        public byte[] GetQuickBooksConnectorSettings([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encIV, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encKey, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encPars) {
            object[] results = this.Invoke("GetQuickBooksConnectorSettings", new object[] {
                        encIV,
                        encKey,
                        encPars});
            return ((byte[])(results[0]));
        }
        
        public void GetQuickBooksConnectorSettingsAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
            this.GetQuickBooksConnectorSettingsAsync(encIV, encKey, encPars, null);
        }
        
        public void GetQuickBooksConnectorSettingsAsync(byte[] encIV, byte[] encKey, byte[] encPars, object userState) {
            if ((this.GetQuickBooksConnectorSettingsOperationCompleted == null)) {
                this.GetQuickBooksConnectorSettingsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetQuickBooksConnectorSettingsOperationCompleted);
            }
            this.InvokeAsync("GetQuickBooksConnectorSettings", new object[] {
                        encIV,
                        encKey,
                        encPars}, this.GetQuickBooksConnectorSettingsOperationCompleted, userState);
        }
        
        private void OnGetQuickBooksConnectorSettingsOperationCompleted(object arg) {
            if ((this.GetQuickBooksConnectorSettingsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetQuickBooksConnectorSettingsCompleted(this, new GetQuickBooksConnectorSettingsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://service.example/EditQuickBooksConnectorSettings", RequestNamespace="http://service.example/", ResponseNamespace="http://service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("EditQuickBooksConnectorSettingsResult", DataType="base64Binary")]
        public byte[] EditQuickBooksConnectorSettings([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encIV, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encKey, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encPars) {
            object[] results = this.Invoke("EditQuickBooksConnectorSettings", new object[] {
                        encIV,
                        encKey,
                        encPars});
            return ((byte[])(results[0]));
        }
        
        public void EditQuickBooksConnectorSettingsAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
            this.EditQuickBooksConnectorSettingsAsync(encIV, encKey, encPars, null);
        }
        
        public void EditQuickBooksConnectorSettingsAsync(byte[] encIV, byte[] encKey, byte[] encPars, object userState) {
            if ((this.EditQuickBooksConnectorSettingsOperationCompleted == null)) {
                this.EditQuickBooksConnectorSettingsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnEditQuickBooksConnectorSettingsOperationCompleted);
            }
            this.InvokeAsync("EditQuickBooksConnectorSettings", new object[] {
                        encIV,
                        encKey,
                        encPars}, this.EditQuickBooksConnectorSettingsOperationCompleted, userState);
        }
        
        private void OnEditQuickBooksConnectorSettingsOperationCompleted(object arg) {
            if ((this.EditQuickBooksConnectorSettingsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.EditQuickBooksConnectorSettingsCompleted(this, new EditQuickBooksConnectorSettingsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://service.example/DisconnectQuickBooksConnector", RequestNamespace="http://service.example/", ResponseNamespace="http://service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("DisconnectQuickBooksConnectorResult", DataType="base64Binary")]
        public byte[] DisconnectQuickBooksConnector([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encIV, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encKey, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encPars) {
            object[] results = this.Invoke("DisconnectQuickBooksConnector", new object[] {
                        encIV,
                        encKey,
                        encPars});
            return ((byte[])(results[0]));
        }
        
        public void DisconnectQuickBooksConnectorAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
            this.DisconnectQuickBooksConnectorAsync(encIV, encKey, encPars, null);
        }
        
        public void DisconnectQuickBooksConnectorAsync(byte[] encIV, byte[] encKey, byte[] encPars, object userState) {
            if ((this.DisconnectQuickBooksConnectorOperationCompleted == null)) {
                this.DisconnectQuickBooksConnectorOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDisconnectQuickBooksConnectorOperationCompleted);
            }
            this.InvokeAsync("DisconnectQuickBooksConnector", new object[] {
                        encIV,
                        encKey,
                        encPars}, this.DisconnectQuickBooksConnectorOperationCompleted, userState);
        }
        
        private void OnDisconnectQuickBooksConnectorOperationCompleted(object arg) {
            if ((this.DisconnectQuickBooksConnectorCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.DisconnectQuickBooksConnectorCompleted(this, new DisconnectQuickBooksConnectorCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://service.example/SyncQuickBooksNow", RequestNamespace="http://service.example/", ResponseNamespace="http://service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("SyncQuickBooksNowResult", DataType="base64Binary")]
        public byte[] SyncQuickBooksNow([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encIV, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encKey, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encPars) {
            object[] results = this.Invoke("SyncQuickBooksNow", new object[] {
                        encIV,
                        encKey,
                        encPars});
            return ((byte[])(results[0]));
        }
        
        public void SyncQuickBooksNowAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
            this.SyncQuickBooksNowAsync(encIV, encKey, encPars, null);
        }
        
        public void SyncQuickBooksNowAsync(byte[] encIV, byte[] encKey, byte[] encPars, object userState) {
            if ((this.SyncQuickBooksNowOperationCompleted == null)) {
                this.SyncQuickBooksNowOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSyncQuickBooksNowOperationCompleted);
            }
            this.InvokeAsync("SyncQuickBooksNow", new object[] {
                        encIV,
                        encKey,
                        encPars}, this.SyncQuickBooksNowOperationCompleted, userState);
        }
        
        private void OnSyncQuickBooksNowOperationCompleted(object arg) {
            if ((this.SyncQuickBooksNowCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SyncQuickBooksNowCompleted(this, new SyncQuickBooksNowCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://service.example/RefreshQuickBooksSettingsNow", RequestNamespace="http://service.example/", ResponseNamespace="http://service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("RefreshQuickBooksSettingsNowResult", DataType="base64Binary")]
        public byte[] RefreshQuickBooksSettingsNow([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encIV, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encKey, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encPars) {
            object[] results = this.Invoke("RefreshQuickBooksSettingsNow", new object[] {
                        encIV,
                        encKey,
                        encPars});
            return ((byte[])(results[0]));
        }
        
        public void RefreshQuickBooksSettingsNowAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
            this.RefreshQuickBooksSettingsNowAsync(encIV, encKey, encPars, null);
        }
        
        public void RefreshQuickBooksSettingsNowAsync(byte[] encIV, byte[] encKey, byte[] encPars, object userState) {
            if ((this.RefreshQuickBooksSettingsNowOperationCompleted == null)) {
                this.RefreshQuickBooksSettingsNowOperationCompleted = new System.Threading.SendOrPostCallback(this.OnRefreshQuickBooksSettingsNowOperationCompleted);
            }
            this.InvokeAsync("RefreshQuickBooksSettingsNow", new object[] {
                        encIV,
                        encKey,
                        encPars}, this.RefreshQuickBooksSettingsNowOperationCompleted, userState);
        }
        
        private void OnRefreshQuickBooksSettingsNowOperationCompleted(object arg) {
            if ((this.RefreshQuickBooksSettingsNowCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RefreshQuickBooksSettingsNowCompleted(this, new RefreshQuickBooksSettingsNowCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://service.example/ChangeUserForOperation", RequestNamespace="http://service.example/", ResponseNamespace="http://service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("ChangeUserForOperationResult", DataType="base64Binary")]
        public byte[] ChangeUserForOperation([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encIV, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encKey, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encPars) {
            object[] results = this.Invoke("ChangeUserForOperation", new object[] {
                        encIV,
                        encKey,
                        encPars});
            return ((byte[])(results[0]));
        }
        
        public void ChangeUserForOperationAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
            this.ChangeUserForOperationAsync(encIV, encKey, encPars, null);
        }
        
        public void ChangeUserForOperationAsync(byte[] encIV, byte[] encKey, byte[] encPars, object userState) {
            if ((this.ChangeUserForOperationOperationCompleted == null)) {
                this.ChangeUserForOperationOperationCompleted = new System.Threading.SendOrPostCallback(this.OnChangeUserForOperationOperationCompleted);
            }
            this.InvokeAsync("ChangeUserForOperation", new object[] {
                        encIV,
                        encKey,
                        encPars}, this.ChangeUserForOperationOperationCompleted, userState);
        }
        
        private void OnChangeUserForOperationOperationCompleted(object arg) {
            if ((this.ChangeUserForOperationCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ChangeUserForOperationCompleted(this, new ChangeUserForOperationCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://service.example/AddStockTakingForPortalLocation", RequestNamespace="http://service.example/", ResponseNamespace="http://service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("AddStockTakingForPortalLocationResult", DataType="base64Binary")]
        public byte[] AddStockTakingForPortalLocation([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encIV, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encKey, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encPars) {
            object[] results = this.Invoke("AddStockTakingForPortalLocation", new object[] {
                        encIV,
                        encKey,
                        encPars});
            return ((byte[])(results[0]));
        }
        
        public void AddStockTakingForPortalLocationAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
            this.AddStockTakingForPortalLocationAsync(encIV, encKey, encPars, null);
        }
        
        public void AddStockTakingForPortalLocationAsync(byte[] encIV, byte[] encKey, byte[] encPars, object userState) {
            if ((this.AddStockTakingForPortalLocationOperationCompleted == null)) {
                this.AddStockTakingForPortalLocationOperationCompleted = new System.Threading.SendOrPostCallback(this.OnAddStockTakingForPortalLocationOperationCompleted);
            }
            this.InvokeAsync("AddStockTakingForPortalLocation", new object[] {
                        encIV,
                        encKey,
                        encPars}, this.AddStockTakingForPortalLocationOperationCompleted, userState);
        }
        
        private void OnAddStockTakingForPortalLocationOperationCompleted(object arg) {
            if ((this.AddStockTakingForPortalLocationCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.AddStockTakingForPortalLocationCompleted(this, new AddStockTakingForPortalLocationCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://service.example/AnnullStockTakingForPortalLocation", RequestNamespace="http://service.example/", ResponseNamespace="http://service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("AnnullStockTakingForPortalLocationResult", DataType="base64Binary")]
        public byte[] AnnullStockTakingForPortalLocation([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encIV, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encKey, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encPars) {
            object[] results = this.Invoke("AnnullStockTakingForPortalLocation", new object[] {
                        encIV,
                        encKey,
                        encPars});
            return ((byte[])(results[0]));
        }
        
        public void AnnullStockTakingForPortalLocationAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
            this.AnnullStockTakingForPortalLocationAsync(encIV, encKey, encPars, null);
        }
        
        public void AnnullStockTakingForPortalLocationAsync(byte[] encIV, byte[] encKey, byte[] encPars, object userState) {
            if ((this.AnnullStockTakingForPortalLocationOperationCompleted == null)) {
                this.AnnullStockTakingForPortalLocationOperationCompleted = new System.Threading.SendOrPostCallback(this.OnAnnullStockTakingForPortalLocationOperationCompleted);
            }
            this.InvokeAsync("AnnullStockTakingForPortalLocation", new object[] {
                        encIV,
                        encKey,
                        encPars}, this.AnnullStockTakingForPortalLocationOperationCompleted, userState);
        }
        
        private void OnAnnullStockTakingForPortalLocationOperationCompleted(object arg) {
            if ((this.AnnullStockTakingForPortalLocationCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.AnnullStockTakingForPortalLocationCompleted(this, new AnnullStockTakingForPortalLocationCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://service.example/AnnullTransferForPortalLocation", RequestNamespace="http://service.example/", ResponseNamespace="http://service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("AnnullTransferForPortalLocationResult", DataType="base64Binary")]
        public byte[] AnnullTransferForPortalLocation([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encIV, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encKey, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encPars) {
            object[] results = this.Invoke("AnnullTransferForPortalLocation", new object[] {
                        encIV,
                        encKey,
                        encPars});
            return ((byte[])(results[0]));
        }
        
        public void AnnullTransferForPortalLocationAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
            this.AnnullTransferForPortalLocationAsync(encIV, encKey, encPars, null);
        }
        
        public void AnnullTransferForPortalLocationAsync(byte[] encIV, byte[] encKey, byte[] encPars, object userState) {
            if ((this.AnnullTransferForPortalLocationOperationCompleted == null)) {
                this.AnnullTransferForPortalLocationOperationCompleted = new System.Threading.SendOrPostCallback(this.OnAnnullTransferForPortalLocationOperationCompleted);
            }
            this.InvokeAsync("AnnullTransferForPortalLocation", new object[] {
                        encIV,
                        encKey,
                        encPars}, this.AnnullTransferForPortalLocationOperationCompleted, userState);
        }
        
        private void OnAnnullTransferForPortalLocationOperationCompleted(object arg) {
            if ((this.AnnullTransferForPortalLocationCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.AnnullTransferForPortalLocationCompleted(this, new AnnullTransferForPortalLocationCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://service.example/AnnullSaleForPortalLocation", RequestNamespace="http://service.example/", ResponseNamespace="http://service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("AnnullSaleForPortalLocationResult", DataType="base64Binary")]
        public byte[] AnnullSaleForPortalLocation([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encIV, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encKey, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encPars) {
            object[] results = this.Invoke("AnnullSaleForPortalLocation", new object[] {
                        encIV,
                        encKey,
                        encPars});
            return ((byte[])(results[0]));
        }
        
        public void AnnullSaleForPortalLocationAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
            this.AnnullSaleForPortalLocationAsync(encIV, encKey, encPars, null);
        }
        
        public void AnnullSaleForPortalLocationAsync(byte[] encIV, byte[] encKey, byte[] encPars, object userState) {
            if ((this.AnnullSaleForPortalLocationOperationCompleted == null)) {
                this.AnnullSaleForPortalLocationOperationCompleted = new System.Threading.SendOrPostCallback(this.OnAnnullSaleForPortalLocationOperationCompleted);
            }
            this.InvokeAsync("AnnullSaleForPortalLocation", new object[] {
                        encIV,
                        encKey,
                        encPars}, this.AnnullSaleForPortalLocationOperationCompleted, userState);
        }
        
        private void OnAnnullSaleForPortalLocationOperationCompleted(object arg) {
            if ((this.AnnullSaleForPortalLocationCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.AnnullSaleForPortalLocationCompleted(this, new AnnullSaleForPortalLocationCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://service.example/AddLicenseCode", RequestNamespace="http://service.example/", ResponseNamespace="http://service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("AddLicenseCodeResult", DataType="base64Binary")]
        public byte[] AddLicenseCode([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encIV, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encKey, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encPars) {
            object[] results = this.Invoke("AddLicenseCode", new object[] {
                        encIV,
                        encKey,
                        encPars});
            return ((byte[])(results[0]));
        }
        
        public void AddLicenseCodeAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
            this.AddLicenseCodeAsync(encIV, encKey, encPars, null);
        }
        
        public void AddLicenseCodeAsync(byte[] encIV, byte[] encKey, byte[] encPars, object userState) {
            if ((this.AddLicenseCodeOperationCompleted == null)) {
                this.AddLicenseCodeOperationCompleted = new System.Threading.SendOrPostCallback(this.OnAddLicenseCodeOperationCompleted);
            }
            this.InvokeAsync("AddLicenseCode", new object[] {
                        encIV,
                        encKey,
                        encPars}, this.AddLicenseCodeOperationCompleted, userState);
        }
        
        private void OnAddLicenseCodeOperationCompleted(object arg) {
            if ((this.AddLicenseCodeCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.AddLicenseCodeCompleted(this, new AddLicenseCodeCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://service.example/ActivateLicenseByCode", RequestNamespace="http://service.example/", ResponseNamespace="http://service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("ActivateLicenseByCodeResult", DataType="base64Binary")]
        public byte[] ActivateLicenseByCode([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encIV, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encKey, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encPars) {
            object[] results = this.Invoke("ActivateLicenseByCode", new object[] {
                        encIV,
                        encKey,
                        encPars});
            return ((byte[])(results[0]));
        }
        
        public void ActivateLicenseByCodeAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
            this.ActivateLicenseByCodeAsync(encIV, encKey, encPars, null);
        }
        
        public void ActivateLicenseByCodeAsync(byte[] encIV, byte[] encKey, byte[] encPars, object userState) {
            if ((this.ActivateLicenseByCodeOperationCompleted == null)) {
                this.ActivateLicenseByCodeOperationCompleted = new System.Threading.SendOrPostCallback(this.OnActivateLicenseByCodeOperationCompleted);
            }
            this.InvokeAsync("ActivateLicenseByCode", new object[] {
                        encIV,
                        encKey,
                        encPars}, this.ActivateLicenseByCodeOperationCompleted, userState);
        }
        
        private void OnActivateLicenseByCodeOperationCompleted(object arg) {
            if ((this.ActivateLicenseByCodeCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ActivateLicenseByCodeCompleted(this, new ActivateLicenseByCodeCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://service.example/RequestMobileLicenseToken", RequestNamespace="http://service.example/", ResponseNamespace="http://service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("RequestMobileLicenseTokenResult", DataType="base64Binary")]
        public byte[] RequestMobileLicenseToken([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encIV, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encKey, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encPars) {
            object[] results = this.Invoke("RequestMobileLicenseToken", new object[] {
                        encIV,
                        encKey,
                        encPars});
            return ((byte[])(results[0]));
        }
        
        public void RequestMobileLicenseTokenAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
            this.RequestMobileLicenseTokenAsync(encIV, encKey, encPars, null);
        }
        
        public void RequestMobileLicenseTokenAsync(byte[] encIV, byte[] encKey, byte[] encPars, object userState) {
            if ((this.RequestMobileLicenseTokenOperationCompleted == null)) {
                this.RequestMobileLicenseTokenOperationCompleted = new System.Threading.SendOrPostCallback(this.OnRequestMobileLicenseTokenOperationCompleted);
            }
            this.InvokeAsync("RequestMobileLicenseToken", new object[] {
                        encIV,
                        encKey,
                        encPars}, this.RequestMobileLicenseTokenOperationCompleted, userState);
        }
        
        private void OnRequestMobileLicenseTokenOperationCompleted(object arg) {
            if ((this.RequestMobileLicenseTokenCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RequestMobileLicenseTokenCompleted(this, new RequestMobileLicenseTokenCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://service.example/GetServiceStatus", RequestNamespace="http://service.example/", ResponseNamespace="http://service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetServiceStatus() {
            object[] results = this.Invoke("GetServiceStatus", new object[0]);
            return ((string)(results[0]));
        }
        
        public void GetServiceStatusAsync() {
            this.GetServiceStatusAsync(null);
        }
        
        public void GetServiceStatusAsync(object userState) {
            if ((this.GetServiceStatusOperationCompleted == null)) {
                this.GetServiceStatusOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetServiceStatusOperationCompleted);
            }
            this.InvokeAsync("GetServiceStatus", new object[0], this.GetServiceStatusOperationCompleted, userState);
        }
        
        private void OnGetServiceStatusOperationCompleted(object arg) {
            if ((this.GetServiceStatusCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetServiceStatusCompleted(this, new GetServiceStatusCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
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
                        && (string.Compare(wsUri.Host, "localhost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }
    }
}
#pragma warning restore 1591
