using System.Diagnostics;
using System.Xml.Serialization;
using System.ServiceModel;
using System.ComponentModel;
using System.CodeDom.Compiler;

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
internal sealed class RequestUserProfileMessage
{
    [System.ServiceModel.MessageBodyMemberAttribute(Name="RequestUserProfileResponse", Namespace="http://seldanex.com/", Order=0)]
    public ManageService.RequestUserProfileResponseBody Body;
    
    public RequestUserProfileMessage() {
    }
    
    public RequestUserProfileMessage(ManageService.RequestUserProfileResponseBody Body) {
        this.Body = Body;
    }
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
internal sealed class EditVendingConnectorSettingsMessage
{
    [System.ServiceModel.MessageBodyMemberAttribute(Name="EditVendingConnectorSettingsResponse", Namespace="http://seldanex.com/", Order=0)]
    public ManageService.EditVendingConnectorSettingsResponseBody Body;
    
    public EditVendingConnectorSettingsMessage() {
    }
    
    public EditVendingConnectorSettingsMessage(ManageService.EditVendingConnectorSettingsResponseBody Body) {
        this.Body = Body;
    }
}
