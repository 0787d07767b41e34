#pragma warning disable 1591

/// <remarks/>
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
internal sealed class AnnullTransferForPortalLocationRequest {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Name="AnnullTransferForPortalLocation", Namespace="http://seldanex.com/", Order=0)]
    public ManageService.AnnullTransferForPortalLocationRequestBody Body;
    
    public AnnullTransferForPortalLocationRequest() {
    }
    
    public AnnullTransferForPortalLocationRequest(ManageService.AnnullTransferForPortalLocationRequestBody Body) {
        this.Body = Body;
    }
}
