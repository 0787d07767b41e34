[System.Diagnostics.DebuggerStepThrough]
[System.CodeDom.Compiler.GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.ServiceModel.MessageContract(IsWrapped = false)]
internal sealed class AddGroupUserRequest2
{
    [System.ServiceModel.MessageBodyMember(Name = "AddGroupUser", Namespace = "http://seldanex.com/", Order = 0)]
    public ManageService.AddGroupUserRequestBody Body;

    public AddGroupUserRequest2()
    {
    }

    public AddGroupUserRequest2(ManageService.AddGroupUserRequestBody Body)
    {
        this.Body = Body;
    }
}
