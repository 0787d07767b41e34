using System;
using Gtk;
using Warehouse.Business;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Server;

/// <summary>
/// Builds the messages shown when the local web service cannot reserve its address or secure port.
/// The copy button puts the commands on the clipboard.
/// </summary>
static class ErrorDialogs
{
    /// <summary>
    /// Must run before the server starts, or these failures have no handler to report them.
    /// </summary>
    public static void RegisterHandlers()
    {
        ServerDomain.AccessDeniedHandler = OnAccessDenied;
        ServerDomain.AccessDeniedHttpsHandler = OnAccessDeniedHttps;
    }

    static void OnAccessDenied(string domainName, string requestUri)
    {
        string shortUri = requestUri.Replace(StringResolver.Lookup(-1335691031), StringResolver.Lookup(-1335691129));
        string anchorForDownloadStatics = StringResolver.Lookup(-1335691125) + shortUri + StringResolver.Lookup(-1335691096);
        string c = string.Format(StringResolver.Lookup(-1335690942),
            string.Format(Translator.GetString(StringResolver.Lookup(-1335690885)), domainName),
            Translator.GetString(StringResolver.Lookup(-1335690960)),
            anchorForDownloadStatics,
            Translator.GetString(StringResolver.Lookup(-1335690765)));
        // Without a main window there is no GTK loop for a dialog, so the text goes to the
        // console.
        if (PresentationDomain.MainForm == null)
        {
            System.Console.WriteLine(c);
            return;
        }

        MessageError dialog = new MessageError(c, ErrorSeverity.Warning, null);
        dialog.Buttons = MessageButtons.Copy | MessageButtons.Ok;
        using (MessageError message = dialog)
        {
            message.SetButtonText(MessageButtons.Copy,
                Translator.GetString(StringResolver.Lookup(-1335690878)));
            message.SetButtonImage(MessageButtons.Copy,
                FormHelper.LoadImage(StringResolver.Lookup(-1335690831)));

            // The Copy button is the one that returns Reject; every other response just closes the
            // dialog.
            if (message.Run() != ResponseType.Reject)
                return;

            Clipboard.Get(Gdk.Selection.Clipboard).Text = anchorForDownloadStatics;
        }
    }

    static void OnAccessDeniedHttps(string domainName, string requestUri, string port)
    {
        System.Uri uri = new System.Uri(requestUri);
        string shortUri = requestUri.Replace(StringResolver.Lookup(-1335691031), StringResolver.Lookup(-1335691129));
        // A new GUID on every call, so each message shows a different identifier.
        string sessionId = StringResolver.Lookup(-1335690840) +
            System.Guid.NewGuid().ToString().ToUpperInvariant() + StringResolver.Lookup(-1335690672);
        string anchorForDownloadStatics = StringResolver.Lookup(-1335691125) + shortUri + StringResolver.Lookup(-1335691096);
        string portInstruction = string.Format(StringResolver.Lookup(-1335690664),
            uri.Port, port, sessionId);
        string c = string.Format(StringResolver.Lookup(-1335690749),
            string.Format(Translator.GetString(StringResolver.Lookup(-1335690885)), domainName),
            Translator.GetString(StringResolver.Lookup(-1335690705)),
            anchorForDownloadStatics, portInstruction,
            Translator.GetString(StringResolver.Lookup(-1335690765)));

        if (PresentationDomain.MainForm == null)
        {
            System.Console.WriteLine(c);
            return;
        }

        MessageError dialog = new MessageError(c, ErrorSeverity.Warning, null);
        dialog.Buttons = MessageButtons.Copy | MessageButtons.Ok;
        using (MessageError message = dialog)
        {
            message.SetButtonText(MessageButtons.Copy,
                Translator.GetString(StringResolver.Lookup(-1335690573)));
            message.SetButtonImage(MessageButtons.Copy,
                FormHelper.LoadImage(StringResolver.Lookup(-1335690831)));

            if (message.Run() != ResponseType.Reject)
                return;

            // The clipboard gets both the address command and the port command, joined by a
            // separator.
            Clipboard.Get(Gdk.Selection.Clipboard).Text =
                anchorForDownloadStatics + StringResolver.Lookup(-1335690577) + portInstruction;
        }
    }
}
