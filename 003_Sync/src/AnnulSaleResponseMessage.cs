#pragma warning disable 1591

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
internal sealed class AnnulSaleResponseMessage
{
    
    [System.ServiceModel.MessageBodyMemberAttribute(Name="AnnullSaleForPortalLocationResponse", Namespace="http://seldanex.com/", Order=0)]
    public ManageService.AnnullSaleForPortalLocationResponseBody BodyContent;

    public AnnulSaleResponseMessage()
    {
    }
    
    public AnnulSaleResponseMessage(ManageService.AnnullSaleForPortalLocationResponseBody BodyContent)
    {
        this.BodyContent = BodyContent;
    }
}

#pragma warning restore 1591
