using System.ServiceModel;

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
internal sealed class AddStockTakingForPortalLocationMessage {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Name="AddStockTakingForPortalLocation", Namespace="http://seldanex.com/", Order=0)]
    public ManageService.AddStockTakingForPortalLocationRequestBody Body;
    
    public AddStockTakingForPortalLocationMessage() {
    }
    
    public AddStockTakingForPortalLocationMessage(ManageService.AddStockTakingForPortalLocationRequestBody body) {
        this.Body = body;
    }
}
