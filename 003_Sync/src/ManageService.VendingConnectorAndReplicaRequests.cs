using System.Diagnostics;
using System.ServiceModel;
using System.CodeDom.Compiler;


[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
internal sealed class GetVendingConnectorSettingsRequest {
    [System.ServiceModel.MessageBodyMemberAttribute(Name="GetVendingConnectorSettings", Namespace="http://seldanex.com/", Order=0)]
    public ManageService.GetVendingConnectorSettingsRequestBody Body;
    
    public GetVendingConnectorSettingsRequest() {
    }
    
    public GetVendingConnectorSettingsRequest(ManageService.GetVendingConnectorSettingsRequestBody Body) {
        this.Body = Body;
    }
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
internal sealed class EditReplicaRequest {
    [System.ServiceModel.MessageBodyMemberAttribute(Name="EditReplica", Namespace="http://seldanex.com/", Order=0)]
    public ManageService.EditReplicaRequestBody Body;
    
    public EditReplicaRequest() {
    }
    
    public EditReplicaRequest(ManageService.EditReplicaRequestBody Body) {
        this.Body = Body;
    }
}
