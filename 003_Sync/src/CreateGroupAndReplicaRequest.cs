/*
 * Message contract for the CreateGroupAndReplica request. Because IsWrapped is false, the one body
 * member is serialized under its own element name and namespace, with no wrapper element around
 * it. The parameterless constructor leaves Body null.
 */
using System.ServiceModel;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;

[MessageContract(IsWrapped = false), DebuggerStepThrough, GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5"), EditorBrowsable(EditorBrowsableState.Advanced)]
internal sealed class CreateGroupAndReplicaRequest
{
    public CreateGroupAndReplicaRequest() { }
    public CreateGroupAndReplicaRequest(ManageService.CreateGroupAndReplicaRequestBody body)
    {
        this.Body = body;
    }

    [MessageBodyMember(Name = "CreateGroupAndReplica", Namespace = "http://service.example/", Order = 0)]
    public ManageService.CreateGroupAndReplicaRequestBody Body;
}
