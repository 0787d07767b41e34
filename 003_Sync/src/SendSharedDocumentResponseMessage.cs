/// <summary>
/// Message contract for the reply to sending a shared document. The unwrapped
/// SendSharedDocumentResponse member forms the whole message body.
/// </summary>
[global::System.Diagnostics.DebuggerStepThroughAttribute()]
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
[global::System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
internal sealed class SendSharedDocumentResponseMessage {
    
    /// <summary>
    /// Order 0 makes this the first and only body part. The element name and namespace are what the
    /// serializer matches when it reads the reply.
    /// </summary>
    [global::System.ServiceModel.MessageBodyMemberAttribute(Name="SendSharedDocumentResponse", Namespace="http://cloud-service.example/", Order=0)]
    public ManageService.SendSharedDocumentResponseBody Body;
    
    public SendSharedDocumentResponseMessage() {
    }
    
    public SendSharedDocumentResponseMessage(ManageService.SendSharedDocumentResponseBody body) {
        this.Body = body;
    }
}
