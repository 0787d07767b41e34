using System.ServiceModel;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;

[MessageContract(IsWrapped=false)]
[DebuggerStepThrough()]
[GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
[EditorBrowsable(EditorBrowsableState.Advanced)]
internal sealed class AddVendingMachineResponseMessage
{
    [MessageBodyMember(Name="AddVendingMachineResponse", Namespace="http://service.example/", Order=0)]
    public ManageService.AddVendingMachineResponseBody Body;
    
    public AddVendingMachineResponseMessage() {
    }

    public AddVendingMachineResponseMessage(ManageService.AddVendingMachineResponseBody body) {
        this.Body = body;
    }
}
