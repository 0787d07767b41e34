[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
internal sealed class EditRsGeConnectorSettingsMessage
{
    
    [System.ServiceModel.MessageBodyMemberAttribute(Name="EditRsGeConnectorSettings", Namespace="http://service.example/", Order=0)]
    public ManageService.EditRsGeConnectorSettingsRequestBody Body;
    
    public EditRsGeConnectorSettingsMessage() {
    }

    public EditRsGeConnectorSettingsMessage(ManageService.EditRsGeConnectorSettingsRequestBody body) {
        this.Body = body;
    }
}
