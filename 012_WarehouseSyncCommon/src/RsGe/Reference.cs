namespace Warehouse.Sync.Common.RsGe {
    
    
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class send_waybil_vdResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string send_waybil_vdResult;
        
        public send_waybil_vdResponseBody() {
        }
        
        public send_waybil_vdResponseBody(string send_waybil_vdResult) {
            this.send_waybil_vdResult = send_waybil_vdResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class send_waybillRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="send_waybill", Namespace="http://tempuri.org/", Order=0)]
        public Warehouse.Sync.Common.RsGe.send_waybillRequestBody Body;
        
        public send_waybillRequest() {
        }
        
        public send_waybillRequest(Warehouse.Sync.Common.RsGe.send_waybillRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class send_waybillRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string su;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string sp;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public int waybill_id;
        
        public send_waybillRequestBody() {
        }
        
        public send_waybillRequestBody(string su, string sp, int waybill_id) {
            this.su = su;
            this.sp = sp;
            this.waybill_id = waybill_id;
        }
    }
    
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class send_waybillResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="send_waybillResponse", Namespace="http://tempuri.org/", Order=0)]
        public Warehouse.Sync.Common.RsGe.send_waybillResponseBody Body;
        
        public send_waybillResponse() {
        }
        
        public send_waybillResponse(Warehouse.Sync.Common.RsGe.send_waybillResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class send_waybillResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string send_waybillResult;
        
        public send_waybillResponseBody() {
        }
        
        public send_waybillResponseBody(string send_waybillResult) {
            this.send_waybillResult = send_waybillResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class send_waybill_transporterRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="send_waybill_transporter", Namespace="http://tempuri.org/", Order=0)]
        public Warehouse.Sync.Common.RsGe.send_waybill_transporterRequestBody Body;
        
        public send_waybill_transporterRequest() {
        }
        
        public send_waybill_transporterRequest(Warehouse.Sync.Common.RsGe.send_waybill_transporterRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class send_waybill_transporterRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string su;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string sp;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public int waybill_id;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=3)]
        public System.DateTime begin_date;
        
        public send_waybill_transporterRequestBody() {
        }
        
        public send_waybill_transporterRequestBody(string su, string sp, int waybill_id, System.DateTime begin_date) {
            this.su = su;
            this.sp = sp;
            this.waybill_id = waybill_id;
            this.begin_date = begin_date;
        }
    }
    
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class send_waybill_transporterResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="send_waybill_transporterResponse", Namespace="http://tempuri.org/", Order=0)]
        public Warehouse.Sync.Common.RsGe.send_waybill_transporterResponseBody Body;
        
        public send_waybill_transporterResponse() {
        }
        
        public send_waybill_transporterResponse(Warehouse.Sync.Common.RsGe.send_waybill_transporterResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class send_waybill_transporterResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int send_waybill_transporterResult;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string waybill_number;
        
        public send_waybill_transporterResponseBody() {
        }
        
        public send_waybill_transporterResponseBody(int send_waybill_transporterResult, string waybill_number) {
            this.send_waybill_transporterResult = send_waybill_transporterResult;
            this.waybill_number = waybill_number;
        }
    }
    
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class update_service_userRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="update_service_user", Namespace="http://tempuri.org/", Order=0)]
        public Warehouse.Sync.Common.RsGe.update_service_userRequestBody Body;
        
        public update_service_userRequest() {
        }
        
        public update_service_userRequest(Warehouse.Sync.Common.RsGe.update_service_userRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class update_service_userRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string user_name;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string user_password;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string ip;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string name;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=4)]
        public string su;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=5)]
        public string sp;
        
        public update_service_userRequestBody() {
        }
        
        public update_service_userRequestBody(string user_name, string user_password, string ip, string name, string su, string sp) {
            this.user_name = user_name;
            this.user_password = user_password;
            this.ip = ip;
            this.name = name;
            this.su = su;
            this.sp = sp;
        }
    }
    
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class update_service_userResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="update_service_userResponse", Namespace="http://tempuri.org/", Order=0)]
        public Warehouse.Sync.Common.RsGe.update_service_userResponseBody Body;
        
        public update_service_userResponse() {
        }
        
        public update_service_userResponse(Warehouse.Sync.Common.RsGe.update_service_userResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class update_service_userResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public bool update_service_userResult;
        
        public update_service_userResponseBody() {
        }
        
        public update_service_userResponseBody(bool update_service_userResult) {
            this.update_service_userResult = update_service_userResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class what_is_my_ipRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="what_is_my_ip", Namespace="http://tempuri.org/", Order=0)]
        public Warehouse.Sync.Common.RsGe.what_is_my_ipRequestBody Body;
        
        public what_is_my_ipRequest() {
        }
        
        public what_is_my_ipRequest(Warehouse.Sync.Common.RsGe.what_is_my_ipRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute()]
    public partial class what_is_my_ipRequestBody {
        
        public what_is_my_ipRequestBody() {
        }
    }
    
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class what_is_my_ipResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="what_is_my_ipResponse", Namespace="http://tempuri.org/", Order=0)]
        public Warehouse.Sync.Common.RsGe.what_is_my_ipResponseBody Body;
        
        public what_is_my_ipResponse() {
        }
        
        public what_is_my_ipResponse(Warehouse.Sync.Common.RsGe.what_is_my_ipResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class what_is_my_ipResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string what_is_my_ipResult;
        
        public what_is_my_ipResponseBody() {
        }
        
        public what_is_my_ipResponseBody(string what_is_my_ipResult) {
            this.what_is_my_ipResult = what_is_my_ipResult;
        }
    }
}
