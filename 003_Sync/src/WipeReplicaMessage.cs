using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceModel;


[DebuggerStepThroughAttribute()]
[GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
[EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
[MessageContractAttribute(IsWrapped=false)]
internal sealed class WipeReplicaMessage
{
    
    [MessageBodyMemberAttribute(Name="WipeReplicaResponse", Namespace="http://seldanex.com/", Order=0)]
    public ManageService.WipeReplicaResponseBody WipeReplicaBody;
    
    public WipeReplicaMessage()
    {
    }
    
    public WipeReplicaMessage(ManageService.WipeReplicaResponseBody WipeReplicaResponse)
    {
        this.WipeReplicaBody = WipeReplicaResponse;
    }
}
