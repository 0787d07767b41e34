[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
internal sealed class EditGroupUserResponseWrapper
{
    [System.ServiceModel.MessageBodyMemberAttribute(Name="EditGroupUserResponse", Namespace="http://sync.example/", Order=0)]
    public ManageService.EditGroupUserResponseBody Body;
    
    public EditGroupUserResponseWrapper() {
    }
    
    public EditGroupUserResponseWrapper(ManageService.EditGroupUserResponseBody Body) {
        this.Body = Body;
    }
}
