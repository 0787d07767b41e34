using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceModel;

[DebuggerStepThrough]
[GeneratedCode ("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
[EditorBrowsable (EditorBrowsableState.Advanced)]
[MessageContract (IsWrapped = false)]
internal sealed class GetVendingConnectorSettingsRequestMessage
{
	[MessageBodyMember (Name = "GetVendingConnectorSettingsResponse", Namespace = "http://service.example/", Order = 0)]
	public ManageService.GetVendingConnectorSettingsResponseBody Body;

	public GetVendingConnectorSettingsRequestMessage ()
	{
	}

	public GetVendingConnectorSettingsRequestMessage (ManageService.GetVendingConnectorSettingsResponseBody body)
	{
		this.Body = body;
	}
}
