/// <summary>
/// Message contract for the request that deletes a replica. With wrapping off, the DeleteReplica
/// body member is written directly as the message body rather than inside an extra wrapper element.
/// </summary>
[global::System.Diagnostics.DebuggerStepThroughAttribute()]
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
[global::System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
internal sealed class DeleteReplicaRequestMessage {
    
    [global::System.ServiceModel.MessageBodyMemberAttribute(Name="DeleteReplica", Namespace="http://cloud-service.example/", Order=0)]
    public ManageService.DeleteReplicaRequestBody Body;
    
    public DeleteReplicaRequestMessage() {
    }
    
    /// <summary>
    /// Stores the given body as it is.
    /// </summary>
    public DeleteReplicaRequestMessage(ManageService.DeleteReplicaRequestBody body) {
        this.Body = body;
    }
}
