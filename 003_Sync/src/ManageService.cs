using System.CodeDom.Compiler;
using System.ServiceModel;

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
internal sealed class GetGdprSettingsRequest {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Name="GetGDPRSettings", Namespace="http://seldanex.com/", Order=0)]
    public ManageService.GetGDPRSettingsRequestBody Body;
    
    public GetGdprSettingsRequest() {
    }
    
    public GetGdprSettingsRequest(ManageService.GetGDPRSettingsRequestBody Body) {
        this.Body = Body;
    }
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
internal sealed class GetRsGeWaybillByIdRequest {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Name="GetRsGeWaybillById", Namespace="http://seldanex.com/", Order=0)]
    public ManageService.GetRsGeWaybillByIdRequestBody Body;
    
    public GetRsGeWaybillByIdRequest() {
    }
    
    public GetRsGeWaybillByIdRequest(ManageService.GetRsGeWaybillByIdRequestBody Body) {
        this.Body = Body;
    }
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
internal sealed class GetSharedDocumentRequest {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Name="GetSharedDocument", Namespace="http://seldanex.com/", Order=0)]
    public ManageService.GetSharedDocumentRequestBody Body;
    
    public GetSharedDocumentRequest() {
    }
    
    public GetSharedDocumentRequest(ManageService.GetSharedDocumentRequestBody Body) {
        this.Body = Body;
    }
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
internal sealed class ChangeUserForOperationRequest {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Name="ChangeUserForOperation", Namespace="http://seldanex.com/", Order=0)]
    public ManageService.ChangeUserForOperationRequestBody Body;
    
    public ChangeUserForOperationRequest() {
    }
    
    public ChangeUserForOperationRequest(ManageService.ChangeUserForOperationRequestBody Body) {
        this.Body = Body;
    }
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
internal sealed class ChangeUserForOperationResponse {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Name="ChangeUserForOperationResponse", Namespace="http://seldanex.com/", Order=0)]
    public ManageService.ChangeUserForOperationResponseBody Body;
    
    public ChangeUserForOperationResponse() {
    }
    
    public ChangeUserForOperationResponse(ManageService.ChangeUserForOperationResponseBody Body) {
        this.Body = Body;
    }
}
