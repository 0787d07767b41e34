using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceModel;

[DebuggerStepThrough()]
[GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
[EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
[MessageContractAttribute(IsWrapped=false)]
internal sealed class EditRegistrationResponseMessage
{
    
    [MessageBodyMemberAttribute(Name="EditRegistrationResponse", Namespace="http://seldanex.com/", Order=0)]
    public global::ManageService.EditRegistrationResponseBody Body;
    
    public EditRegistrationResponseMessage()
    {
    }
    
    public EditRegistrationResponseMessage(global::ManageService.EditRegistrationResponseBody body)
    {
        this.Body = body;
    }
}

[DebuggerStepThrough()]
[GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
[EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
[MessageContractAttribute(IsWrapped=false)]
internal sealed class EditGroupUserMessage
{
    
    [MessageBodyMemberAttribute(Name="EditGroupUser", Namespace="http://seldanex.com/", Order=0)]
    public global::ManageService.EditGroupUserRequestBody Body;
    
    public EditGroupUserMessage()
    {
    }
    
    public EditGroupUserMessage(global::ManageService.EditGroupUserRequestBody body)
    {
        this.Body = body;
    }
}

[DebuggerStepThrough()]
[GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
[EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
[MessageContractAttribute(IsWrapped=false)]
internal sealed class EditGroupOwnerMessage
{
    
    [MessageBodyMemberAttribute(Name="EditGroupOwner", Namespace="http://seldanex.com/", Order=0)]
    public global::ManageService.EditGroupOwnerRequestBody Body;
    
    public EditGroupOwnerMessage()
    {
    }
    
    public EditGroupOwnerMessage(global::ManageService.EditGroupOwnerRequestBody body)
    {
        this.Body = body;
    }
}

[DebuggerStepThrough()]
[GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
[EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
[MessageContractAttribute(IsWrapped=false)]
internal sealed class GetRsGeWaybillByNumberMessage
{
    
    [MessageBodyMemberAttribute(Name="GetRsGeWaybillByNumberResponse", Namespace="http://seldanex.com/", Order=0)]
    public global::ManageService.GetRsGeWaybillByNumberResponseBody Body;
    
    public GetRsGeWaybillByNumberMessage()
    {
    }
    
    public GetRsGeWaybillByNumberMessage(global::ManageService.GetRsGeWaybillByNumberResponseBody body)
    {
        this.Body = body;
    }
}
