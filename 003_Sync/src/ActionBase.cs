/// <summary>
/// Abstract base whose subclasses put all their work in the parameterless Run method.
/// </summary>
internal abstract class ActionBase
{
    public abstract void Run();

    protected ActionBase()
    {
    }
}
