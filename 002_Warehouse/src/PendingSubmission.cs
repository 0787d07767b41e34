/*
 * Holds XML content and its file name, with retry count, last attempt time and last error.
 */
using System;

internal sealed class PendingSubmission
{
    public string XmlContent { get; set; }
    public string FileName { get; set; }
    public int RetryCount { get; set; }
    public DateTime? LastAttempt { get; set; }
    public string LastError { get; set; }
}
