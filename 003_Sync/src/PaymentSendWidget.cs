/*
 * Supplies a payment-dialog widget that offers to send the saved operation to RS.GE as a waybill.
 * Initialize builds two check buttons and decides whether the feature applies. A visibility toggle
 * stores its state in SyncConfiguration and shows or hides the send checkbox. PrepareSettings
 * captures the user's choice and hooks the save event, after which Settings_AfterOperationSaved
 * opens a NewWaybillDialog for the saved operation. Initialize must run before PrepareSettings and
 * before MainWidget is read, since the buttons are created there.
 */
using Gtk;
using Mono.Addins;
using System;
using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Presentation;
using Warehouse.Sync.Common;
using Action = System.Action;

[Extension("/Warehouse/Presentation/PaymentWidget")]
internal sealed class PaymentSendWidget : IPaymentWidget
{
    CheckButton _checkButton;
    CheckButton _visibilityButton;

    bool _isStampValid;
    /// <summary>
    /// Snapshot of the send choice taken in PrepareSettings, so toggling the box afterwards does
    /// not change what happens after saving.
    /// </summary>
    bool _showInPaymentSendToRsGe;

    private Action _totalChanged;

    #region Constructors

    public PaymentSendWidget()
    {
    }

    #endregion

    #region Properties

    public int Order
    {
        get { return 10; }
    }

    public Widget MainWidget
    {
        get { return _checkButton; }
    }

    public Widget VisibilityWidget
    {
        get { return _visibilityButton; }
    }

    public bool AllowPartiallyPaidSalesToBeSaved
    {
        get { return true; }
    }

    public event Action OperationTotalChanged
    {
        // Lock-free add: the compare-exchange is retried until no other thread has replaced the
        // delegate between the read and the swap.
        add
        {
            Action prevHandler = _totalChanged;
            Action newHandler;

            do
            {
                newHandler = prevHandler;

                // Add new handler to the copy of the delegate
                newHandler += value;

                // Copy the local copy of the delegate using interlock
                prevHandler = System.Threading.Interlocked.CompareExchange(ref _totalChanged, newHandler, prevHandler);
            }
            while (prevHandler != newHandler);
        }
        remove
        {
            Action prevHandler = _totalChanged;
            Action newHandler;

            do
            {
                newHandler = prevHandler;

                // Remove handler from the copy of the delegate
                newHandler -= value;

                // Copy the local copy of the delegate using interlock
                prevHandler = System.Threading.Interlocked.CompareExchange(ref _totalChanged, newHandler, prevHandler);
            }
            while (prevHandler != newHandler);
        }
    }

    #endregion

    #region Methods

    public void Initialize(Operation operation)
    {
        _checkButton = new CheckButton(Translator.GetString("Send waybill to RS.GE"));
        _visibilityButton = new CheckButton(String.Format(Translator.GetString("Show {0} field in payment"), Translator.GetString("Send waybill to RS.GE")));

        // The feature applies only when a replica id exists, the operation type is inbound, and
        // the RsGeConnector service is both enabled and configured.
        _isStampValid = SharedDocumentExchange2.HasReplicaId() &&
                        SharedDocumentExchange2.IsInboundOperation(operation.OperationType) &&
                        ServiceHelper.CheckServiceEnabled(ServiceType.RsGeConnector) &&
                        ServiceHelper.CheckServiceConfigured(ServiceType.RsGeConnector);

        if (_isStampValid && SyncConfiguration.GetInstance().ShowInPaymentSendToRsGe)
        {
            _checkButton.Show();
        }

        if (_isStampValid)
        {
            _visibilityButton.Show();
        }

        // The box reflects the stored setting even when hidden. It is set before the Toggled
        // handler is attached, so this assignment does not write the setting back.
        _visibilityButton.Active = SyncConfiguration.GetInstance().ShowInPaymentSendToRsGe;
        _visibilityButton.Toggled += _visibilityButton_Toggled;
    }

    private void _visibilityButton_Toggled(object sender, EventArgs e)
    {
        SyncConfiguration.GetInstance().ShowInPaymentSendToRsGe = _visibilityButton.Active;

        _checkButton.Visible = _visibilityButton.Active;
    }

    public void PrepareSettings(PaymentSettings settings)
    {
        // A hidden checkbox counts as not chosen, even if it is ticked.
        _showInPaymentSendToRsGe = _checkButton.Visible && _checkButton.Active;

        settings.AfterOperationSaved += Settings_AfterOperationSaved;
    }

    private void Settings_AfterOperationSaved(object sender, OperationSavedEventArgs e)
    {
        if (!_showInPaymentSendToRsGe)
        {
            return;
        }

        using (var window = new NewWaybillDialog(SharedDocumentExchange2.DescribeOperation(e.Operation)))
        {
            window.Run();
        }
    }

    #endregion
}
