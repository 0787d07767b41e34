/// <summary>
/// Abstract LocationBase subclass adding only a protected parameterless constructor.
/// </summary>
internal abstract class OperationPageBase : LocationBase
{
    protected OperationPageBase() { }
}
