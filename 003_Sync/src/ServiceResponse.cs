/*
 * Holds a service call's byte-array result and decodes it three ways through ClientSessionHelper:
 * as a string dictionary, as text, or as gzip-decompressed text. Each accessor returns null while
 * there is no result. ExtractErrorMessage builds on GetText to find an error message inside the
 * reply.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

internal sealed class ServiceResponse : ServiceCall<byte[]>
{
    /// <summary>The error the service answers with when it could not pass a notice on to the group's replicas.</summary>
    public const string CommunicationError = "CommunicationError";

    public Dictionary<string, string> GetHeaders()
    {
        if (result == null) return null;

        return ClientSessionHelper.DecryptDictionary(result);
    }

    public string GetText()
    {
        if (result == null) return null;

        return ClientSessionHelper.DecryptToString(result);
    }

    public string GetRawString()
    {
        if (result == null) return null;

        return ClientSessionHelper.DecryptGzipToString(result);
    }

    /// <summary>
    /// Returns null when the text is empty or whitespace, or when the pattern does not match;
    /// otherwise it returns the value of the pattern's named group.
    /// </summary>
    public string ExtractErrorMessage()
    {
        string text = GetText();
        if (string.IsNullOrWhiteSpace(text)) return null;

        Match match = Regex.Match(text, StringResources.GetString(-1678058863), RegexOptions.Compiled);
        if (!match.Success) return null;

        return match.Groups[StringResources.GetString(-1678059168)].Value;
    }
}
