/// <summary>
/// Message contract for the reply to annulling stock-taking for a portal location. Because it is
/// unwrapped, the single Body member is written as the message body itself, under the element name
/// given on it.
/// </summary>
[global::System.Diagnostics.DebuggerStepThroughAttribute()]
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
[global::System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
internal sealed class AnnullStockTakingForPortalLocationResponseMessage {
    
    [global::System.ServiceModel.MessageBodyMemberAttribute(Name="AnnullStockTakingForPortalLocationResponse", Namespace="http://cloud-service.example/", Order=0)]
    public ManageService.AnnullStockTakingForPortalLocationResponseBody Body;
    
    public AnnullStockTakingForPortalLocationResponseMessage() {
    }
    
    /// <summary>
    /// Wraps an already built reply body in a single step.
    /// </summary>
    public AnnullStockTakingForPortalLocationResponseMessage(ManageService.AnnullStockTakingForPortalLocationResponseBody body) {
        this.Body = body;
    }
}
