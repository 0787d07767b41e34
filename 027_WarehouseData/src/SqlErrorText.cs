namespace Warehouse.Data;

/// <summary>
/// What a database error is worth saying to the person who could not save, and
/// how much bare SQL a sub-form may show.
/// </summary>
public static class SqlErrorText
{
    /// <summary>
    /// Longest statement text shown before it is cut.
    /// </summary>
    public const int MaximoDeSentencia = 200;

    /// <summary>The exception and every inner exception below it, outermost first.</summary>
    public static string Describe(Exception? e)
    {
        if (e == null)
            return string.Empty;

        var partes = new List<string>();
        // Walks every InnerException, so the deepest cause comes last; a null exception gives an
        // empty string.
        for (Exception? actual = e; actual != null; actual = actual.InnerException)
            partes.Add($"{actual.GetType().Name}: {actual.Message}");

        return string.Join(" <- ", partes);
    }

    /// <summary>The statement on one line, with its tail cut off.</summary>
    public static string Trim(string? commandText, int maximo = MaximoDeSentencia)
    {
        if (string.IsNullOrEmpty(commandText))
            return string.Empty;

        var sola = commandText.Replace('\n', ' ').Replace('\r', ' ').Trim();
        // Line breaks become spaces first, so the cut counts visible characters; with the default
        // 200, a 250-character statement shows 200 plus "...".
        return sola.Length <= maximo ? sola : sola[..maximo] + "...";
    }
}
