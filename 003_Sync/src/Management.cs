using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceModel;

[DebuggerStepThrough]
[GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
[EditorBrowsable(EditorBrowsableState.Advanced)]
[MessageContract(IsWrapped = false)]
internal sealed class EditVendingMachineMessage
{

	[MessageBodyMember(Name = "EditVendingMachine", Namespace = "http://cloud.example/", Order = 0)]
	public ManageService.EditVendingMachineRequestBody EditVendingMachineBody;

	public EditVendingMachineMessage()
	{
	}

	public EditVendingMachineMessage(ManageService.EditVendingMachineRequestBody EditVendingMachineBody)
	{
		this.EditVendingMachineBody = EditVendingMachineBody;
	}
}

[DebuggerStepThrough]
[GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
[EditorBrowsable(EditorBrowsableState.Advanced)]
[MessageContract(IsWrapped = false)]
internal sealed class ChangeServiceStateMessage
{

	[MessageBodyMember(Name = "ChangeServiceState", Namespace = "http://cloud.example/", Order = 0)]
	public ManageService.ChangeServiceStateRequestBody ChangeServiceStateBody;

	public ChangeServiceStateMessage()
	{
	}

	public ChangeServiceStateMessage(ManageService.ChangeServiceStateRequestBody ChangeServiceStateBody)
	{
		this.ChangeServiceStateBody = ChangeServiceStateBody;
	}
}

[DebuggerStepThrough]
[GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
[EditorBrowsable(EditorBrowsableState.Advanced)]
[MessageContract(IsWrapped = false)]
internal sealed class AccessTokenMessage
{

	[MessageBodyMember(Name = "ReqestAccessToken", Namespace = "http://cloud.example/", Order = 0)]
	public ManageService.ReqestAccessTokenRequestBody AccessTokenBody;

	public AccessTokenMessage()
	{
	}

	public AccessTokenMessage(ManageService.ReqestAccessTokenRequestBody AccessTokenBody)
	{
		this.AccessTokenBody = AccessTokenBody;
	}
}
