using System.ComponentModel;
using System.Diagnostics;
using System.ServiceModel;

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[MessageContractAttribute(IsWrapped=false)]
internal sealed class ResetRegistrationPasswordResponseMessage
{
	
	[System.ServiceModel.MessageBodyMemberAttribute(Name="ResetRegistrationPasswordResponse", Namespace="http://cloud.example/", Order=0)]
	public ManageService.ResetRegistrationPasswordResponseBody Body;
	
	public ResetRegistrationPasswordResponseMessage()
	{
	}
	
	public ResetRegistrationPasswordResponseMessage(ManageService.ResetRegistrationPasswordResponseBody Body)
	{
		this.Body = Body;
	}
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[MessageContractAttribute(IsWrapped=false)]
internal sealed class GetAccessTokenTimeStampRequestMessage
{
	
	[System.ServiceModel.MessageBodyMemberAttribute(Name="GetAccessTokenTimeStamp", Namespace="http://cloud.example/", Order=0)]
	public ManageService.GetAccessTokenTimeStampRequestBody Body;
	
	public GetAccessTokenTimeStampRequestMessage()
	{
	}
	
	public GetAccessTokenTimeStampRequestMessage(ManageService.GetAccessTokenTimeStampRequestBody Body)
	{
		this.Body = Body;
	}
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[MessageContractAttribute(IsWrapped=false)]
internal sealed class DeleteGroupRequestMessage2
{
	
	[System.ServiceModel.MessageBodyMemberAttribute(Name="DeleteGroup", Namespace="http://cloud.example/", Order=0)]
	public ManageService.DeleteGroupRequestBody Body;
	
	public DeleteGroupRequestMessage2()
	{
	}
	
	public DeleteGroupRequestMessage2(ManageService.DeleteGroupRequestBody Body)
	{
		this.Body = Body;
	}
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[MessageContractAttribute(IsWrapped=false)]
internal sealed class CreateGroupAndReplicaResponseMessage
{
	
	[System.ServiceModel.MessageBodyMemberAttribute(Name="CreateGroupAndReplicaResponse", Namespace="http://cloud.example/", Order=0)]
	public ManageService.CreateGroupAndReplicaResponseBody Body;
	
	public CreateGroupAndReplicaResponseMessage()
	{
	}
	
	public CreateGroupAndReplicaResponseMessage(ManageService.CreateGroupAndReplicaResponseBody Body)
	{
		this.Body = Body;
	}
}
