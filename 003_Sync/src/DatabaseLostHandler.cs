/*
 * Adds a Resync button to the database-connection-lost error message, and when that button's
 * response comes back it runs the resync under a progress dialog. Both steps act only when a
 * replica id exists and the license status is Valid, so the button is offered and acted on under
 * the same condition.
 */
using Gtk;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Licensing;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

[Extension("/Warehouse/Presentation/DatabaseConnectionLostHandler")]
internal sealed class DatabaseLostHandler : IDatabaseConnectionLostHandler
{
    public DatabaseLostHandler()
    {
    }

    public void OnErrorMessageCreated(MessageError messageError)
    {
        if (!DatabaseSyncManager.HasReplicaId() || WarehouseLicenseConsumer.GetInstance().Status != LicenseConsumerStatus.Valid)
        {
            return;
        }

        // OR-ing the flag keeps any buttons already set on the message.
        messageError.Buttons |= MessageButtons.Reset;
        messageError.SetButtonText(MessageButtons.Reset, Translator.GetString("Resync"));
    }

    public bool OnErrorMessageResponse(ResponseType response)
    {
        if (!DatabaseSyncManager.HasReplicaId() || WarehouseLicenseConsumer.GetInstance().Status != LicenseConsumerStatus.Valid)
        {
            return false;
        }

        // Only the Resync (Reset) button's response triggers the resync; everything else is left to other handlers.
        if (response != ResponseType.Reject)
        {
            return false;
        }

        AppAccessManager.RunWithProgressDialog();

        return true;
    }
}
