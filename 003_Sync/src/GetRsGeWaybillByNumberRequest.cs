[System.Diagnostics.DebuggerStepThrough]
[System.CodeDom.Compiler.GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.ServiceModel.MessageContract(IsWrapped = false)]
internal sealed class GetRsGeWaybillByNumberRequest
{
    [System.ServiceModel.MessageBodyMember(Name = "GetRsGeWaybillByNumber", Namespace = "http://seldanex.com/", Order = 0)]
    public ManageService.GetRsGeWaybillByNumberRequestBody Body;

    public GetRsGeWaybillByNumberRequest()
    {
    }

    public GetRsGeWaybillByNumberRequest(ManageService.GetRsGeWaybillByNumberRequestBody Body)
    {
        this.Body = Body;
    }
}
