using System.Reflection;

/// <summary>
/// One call made on a receipt printer driver, kept by its method name and arguments so that the
/// receipt can be printed again (a duplicate) by running the same calls on the driver.
/// </summary>
internal sealed class PrinterCommand
{
    readonly string _method;
    readonly object[] _args;

    public PrinterCommand(string method, object[] args)
    {
        _method = method;
        _args = args;
    }

    /// <summary>
    /// Calls the method of that name whose parameters take the kept arguments.
    /// </summary>
    public void Run(object driver)
    {
        driver.GetType().InvokeMember(_method,
            BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance,
            null, driver, _args);
    }
}
