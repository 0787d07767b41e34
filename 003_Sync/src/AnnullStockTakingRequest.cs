[System.Diagnostics.DebuggerStepThrough]
[System.CodeDom.Compiler.GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.ServiceModel.MessageContract(IsWrapped = false)]
internal sealed class AnnullStockTakingRequest
{
    [System.ServiceModel.MessageBodyMember(Name = "AnnullStockTakingForPortalLocation", Namespace = "http://seldanex.com/", Order = 0)]
    public ManageService.AnnullStockTakingForPortalLocationRequestBody Body;

    public AnnullStockTakingRequest()
    {
    }

    public AnnullStockTakingRequest(ManageService.AnnullStockTakingForPortalLocationRequestBody body)
    {
        Body = body;
    }
}
