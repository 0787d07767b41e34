#pragma warning disable S3385, S1871, S125


[System.CodeDom.Compiler.GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.Diagnostics.DebuggerStepThrough]
[System.ServiceModel.MessageContract(IsWrapped=false)]
internal sealed class DeleteGroupRequestMessage
    {
    
    [System.ServiceModel.MessageBodyMember(Name="DeleteGroupUser", Namespace="http://seldanex.com/", Order=0)]
    public ManageService.DeleteGroupUserRequestBody DeleteGroupUserBody;
    
    public DeleteGroupRequestMessage()
        {
        }
    
    public DeleteGroupRequestMessage(ManageService.DeleteGroupUserRequestBody DeleteGroupUser)
        {
        this.DeleteGroupUserBody = DeleteGroupUser;
        }
    }

[System.CodeDom.Compiler.GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.Diagnostics.DebuggerStepThrough]
[System.ServiceModel.MessageContract(IsWrapped=false)]
internal sealed class DeleteGroupResponseMessage
    {
    
    [System.ServiceModel.MessageBodyMember(Name="DeleteGroupResponse", Namespace="http://seldanex.com/", Order=0)]
    public ManageService.DeleteGroupResponseBody DeleteGroupResponseBody;
    
    public DeleteGroupResponseMessage()
        {
        }
    
    public DeleteGroupResponseMessage(ManageService.DeleteGroupResponseBody DeleteGroupResponse)
        {
        this.DeleteGroupResponseBody = DeleteGroupResponse;
        }
    }

[System.CodeDom.Compiler.GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.Diagnostics.DebuggerStepThrough]
[System.ServiceModel.MessageContract(IsWrapped=false)]
internal sealed class GetWebAccessSettingsResponseMessage
    {
    
    [System.ServiceModel.MessageBodyMember(Name="GetWebAccessSettingsResponse", Namespace="http://seldanex.com/", Order=0)]
    public ManageService.GetWebAccessSettingsResponseBody GetWebAccessSettingsResponseBody;
    
    public GetWebAccessSettingsResponseMessage()
        {
        }
    
    public GetWebAccessSettingsResponseMessage(ManageService.GetWebAccessSettingsResponseBody GetWebAccessSettingsResponse)
        {
        this.GetWebAccessSettingsResponseBody = GetWebAccessSettingsResponse;
        }
    }

[System.CodeDom.Compiler.GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.Diagnostics.DebuggerStepThrough]
[System.ServiceModel.MessageContract(IsWrapped=false)]
internal sealed class DeleteVendingMachineRequestMessage
    {
    
    [System.ServiceModel.MessageBodyMember(Name="DeleteVendingMachine", Namespace="http://seldanex.com/", Order=0)]
    public ManageService.DeleteVendingMachineRequestBody DeleteVendingMachineBody;
    
    public DeleteVendingMachineRequestMessage()
        {
        }
    
    public DeleteVendingMachineRequestMessage(ManageService.DeleteVendingMachineRequestBody DeleteVendingMachine)
        {
        this.DeleteVendingMachineBody = DeleteVendingMachine;
        }
    }
