// ReSharper disable once CheckNamespace
// ReSharper disable once RedundantUsingDirective
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceModel;

[GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
[DebuggerStepThrough]
[MessageContract(IsWrapped = false)]
[EditorBrowsable(EditorBrowsableState.Advanced)]
internal sealed class CreateRegistrationResponseMessage
{
	[MessageBodyMember(Name = "CreateRegistrationResponse", Namespace = "http://seldanex.com/", Order = 0)]
	public ManageService.CreateRegistrationResponseBody Body;

	public CreateRegistrationResponseMessage()
	{
	}

	public CreateRegistrationResponseMessage(ManageService.CreateRegistrationResponseBody createRegistrationResponse)
	{
		this.Body = createRegistrationResponse;
	}
}
