/*
 * Provides the work page where a purchase return is created or edited, built on the shared
 * operation page with price rules. Construction shows the icon and header fields, then
 * ReInitializeForm either loads an existing return by id or starts a new one with a single blank
 * detail, and binds the grid to it. Saving runs validation, a subscription check and the payment
 * dialog, then commits and applies final price rules, clearing price-rule changes on any failure.
 * After a successful save it may print, then closes the page when editing or resets it for another
 * new return.
 */
using Gtk;
using System;
using Newtonsoft.Json;
using Warehouse.Presentation;
using static Warehouse.AdvancedOperations.Business.Configuration;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Component.ListView;
using Warehouse.Component.Printing;
using Warehouse.Data.DataBinding;
using Warehouse.Data.Model;
using Warehouse.Business.Licensing;
using Warehouse.Presentation.Dialogs;
using Warehouse.AdvancedOperations.Business.Documents;
using Warehouse.Business.Documents;
using Warehouse.Component;
using static Warehouse.Business.Translator;

namespace Warehouse.AdvancedOperations.Presentation.Operations
{

    sealed class PurchaseReturnPage : WbpOperationWithPriceRules<Business.Operations.PurchaseReturn, Business.Operations.PurchaseReturnDetail>
	{
        public PurchaseReturnPage () : this (null)
        {
            // This constructor starts a new return, and it sets the starting cursor column to the
            // item column only after the form has been initialized.
            cursorAtColumn = colItem.Index;
        }

        public PurchaseReturnPage (long? id)
        {
			InitializeForm (id);
        }

        public override string PageDescription
        {
            get
            {
                return "Purchase return";
            }
        }

        public override string HelpFile
        {
            get
            {
                return "advanced-operations/purchases-returns/purchase-return/";
            }
        }

        public override string PageTitle
        {
            get
            {
                // The title is cached in pageTitle on first read, so it reflects the operation's
                // state at that moment.
                if (pageTitle == null)
                {
                    // A deleted state takes precedence over edit mode; a loaded return being
                    // edited shows its formatted number, and anything else is labelled new.
                    if (operation?.State == OperationState.Deleted)
                    {
                        pageTitle = GetString ("Purchase return (deleted)");
                    }
                    else if (editMode && operation != null)
                    {
                        pageTitle = string.Format ("{0} {1}", GetString ("Purchase return"), operation.FormattedOperationNumber);
                    }
                    else
                    {
                        pageTitle = GetString ("Purchase return (new)");
                    }
                }

                return pageTitle;
            }
        }

        private void InitializeForm (long? id)
		{
			Image icon = FormHelper.LoadLocalImage ("images/purchase_return.png");
			evbIcon.Add (icon);
			icon.Show ();
			
			PartnerVisible = true;
			LocationVisible = true;
			UserVisible = true;
			DateVisible = true;

			// The discount button appears when either percent or value discounts are enabled.
			if (BusinessDomain.AppConfiguration.EnablePercentDiscounts || BusinessDomain.AppConfiguration.EnableValueDiscounts)
			{
				btnAddDiscount.Visible = true;
			}

            btnAddRemoveVAT.Visible = true;

            // Import is offered only when at least one data importer is registered.
            btnImport.Visible = BusinessDomain.DataImporters.Count > 0;

			ReInitializeForm (id);

			CheckTrialLicense ();
		}

		protected override void ReInitializeForm (long? id)
		{
			base.ReInitializeForm (id);

			if (id.HasValue)
			{
				// A null lookup means no return with this id and is reported as
				// OperationNotFoundException.
				operation = Business.Operations.PurchaseReturn.GetById (id.Value);
				if (operation == null)
				{
					throw new Warehouse.Business.Operations.OperationNotFoundException ();
				}
				SetPartnerName (operation.PartnerId);
				SetLocationName (operation.LocationId);
				SetUserName (operation.UserId);
				SetDate (operation.Date);
                SetNote ();
				SetOperationTotalAndEditMode ();
			}
			else
			{
				// A new return begins with one blank detail row and records the logged-in user and
				// current workstation before the header fields are filled.
				operation = new Business.Operations.PurchaseReturn ();
				operation.AddNewDetail ();
                operation.LoggedUserId = BusinessDomain.LoggedInUser.Id;
				operation.WorkstationId = BusinessDomain.CurrentWorkstation.Id;
				SetPartnerName ();
				SetLocationName ();
				SetUser (BusinessDomain.LoggedInUser);
				SetDate (BusinessDomain.Today);
                SetNote ();
                SetOperationTotalAndNewMode ();
			}

			// These run after operation is assigned in either branch, so the grid shows the loaded
			// or newly created return.
			InitializeGrid ();
			BindGrid ();
			LoadGridsAndPanelsState ();
		}

		protected override void InitializePurchasePriceColumn (Warehouse.Component.ListView.ColumnController o)
		{
			base.InitializePurchasePriceColumn (o);
			// Unlike the base setup, purchase prices can be edited here and are shown as prices
			// with VAT in the document currency.
			colPurchasePrice.ListCell.IsEditable = true;
			colPurchasePrice.ListCell.PropertyName = "PriceWithVATDocCurrency";
		}
		
		/// <summary>
		/// Left empty so the sale price column receives none of the base initialization.
		/// </summary>
		protected override void InitializeSalePriceColumn (Warehouse.Component.ListView.ColumnController o)
		{
		}

		public override void OnPageAdding ()
		{
			// Opening the page is refused without the ProcessPurchaseReturns right;
			// OnPageAddingFinish runs only when access is granted.
			if (! BusinessDomain.RestrictionTree.HasAccess (TaskIds.ProcessPurchaseReturns))
			{
				throw new WorkPageAddException (GetString ("You do not have the necessary rights to process purchase returns!"));
			}
			OnPageAddingFinish ();
		}

		private static void CheckTrialLicense ()
		{
			// Once this flag is set the check returns at once, so the warning is shown at most
			// once while the flag stays set.
			if (LicenseStatusConsumer.GetFeatureFlag05 ())
			{
				return;
			}

			LicenseStatusConsumer licenseStatus = LicenseStatusConsumer.GetInstance ();

			// Only an active subscription skips the warning; a null instance is treated like any
			// other status.
			if (licenseStatus != null && licenseStatus.Status == LicenseConsumerStatus.ActiveSubscription)
			{
				return;
			}

            LicenseManager.ShowErrorDialog (Translator.GetString ("The trial version allows only 3 documents per day. To cancel the limitation, please buy a license."));
            LicenseStatusConsumer.SetFeatureFlag05 (true);
		}

        protected override void LotsEvaluate<TD> (System.ComponentModel.BindingList<TD> list, TD dg, bool ask = false)
        {
            // Always passes true for ask, whatever value the caller supplied.
            base.LotsEvaluate (list, dg, true);
        }

        public override void OnOperationSave (bool isPrintRequired)
		{
			// Header validation and then detail validation must both pass; a false from either
			// ends the save with nothing committed.
			if (!OperationValidate (true))
			{
				return;
			}

            if (!OperationDetailsValidate(true, false, false))
            {
                return;
            }

			LicenseStatusConsumer licenseStatus = LicenseStatusConsumer.GetInstance ();

			// Unlike CheckTrialLicense, which only warns, saving stops here unless there is an
			// active subscription.
			if (licenseStatus == null || licenseStatus.Status != LicenseConsumerStatus.ActiveSubscription)
			{
				LicenseManager.ShowErrorDialog (GetString ("The license is invalid. Please buy a license and restart the app."));
				return;
			}

			if (!BeforeOperationSaved ())
			{
				return;
			}

			PaymentSettings settings;
			// Cancelling the payment dialog clears price-rule changes and abandons the save; the
			// change-returned choice is written back to Addin only on Ok.
			using (EditNewPayment dialog = new EditNewPayment (operation))
			{
				dialog.ChangeIsReturned = Addin.ReturnChangeIsReturned;
				ResponseType response = (ResponseType) dialog.Run ();
				if (response != ResponseType.Ok)
				{
					ClearDetailsFromPriceRules ();
					return;
				}

				Addin.ReturnChangeIsReturned = dialog.ChangeIsReturned;
				settings = dialog.GetSettings (this);
			}

			// External payments are processed, the operation prepared and committed, final price
			// rules applied, and then the payment settings' after-save step runs.
			try
			{
				settings.ProcessExternalPayments (operation);
				PrepareOperationForSaving ();
				CommitOperation ();
				ApplyFinalPriceRules ();
				settings.OnAfterOperationSaved ();
			}
			catch (InsufficientItemAvailabilityException ex)
			{
				// A shortfall clears price-rule changes with false as the argument and moves grid
				// editing to the named item so its quantity can be corrected.
				MessageError.ShowDialog (string.Format (GetString ("Error saving the purchase return: item {0} is not available in requested qty!"), ex.ItemName), ErrorSeverity.Error, ex);
				ClearDetailsFromPriceRules (false);
				EditGridField (ex.ItemName);
				return;
			}
			catch (Exception ex)
			{
				// Any other failure is shown as critical and clears price-rule changes with the
				// default call.
				MessageError.ShowDialog (GetString ("Error saving the purchase return!"), ErrorSeverity.Critical, ex);
                ClearDetailsFromPriceRules ();
				return;
			}

			bool shouldPrintDocument = false;

			// A stored Yes prints, a stored No skips, and ShouldAsk prompts, storing the answer
			// when the user asks to remember it; without a printer nothing is printed.
			if (PrinterHelper.IsPrintingAvailable ())
			{
				AskDialogState state = BusinessDomain.AppConfiguration.GetPrintDocument<PurchaseReturnDocument> ();

				if (state == AskDialogState.ShouldAsk)
				{
					using (MessageYesNoRemember dialog = new MessageYesNoRemember (GetString ("Print document?"), string.Empty, GetString ("Do you want to print the document?"), ConfigurationNames.SaveEditedPurchaseReturn))
					{
						ResponseType response = (ResponseType) dialog.Run ();

						if 	(response == ResponseType.Yes)
						{
							shouldPrintDocument = true;
						}

						if (dialog.RememberChoice)
						{
							BusinessDomain.AppConfiguration.SetPrintDocument<PurchaseReturnDocument> (response == ResponseType.Yes ? AskDialogState.Yes : AskDialogState.No);
						}
					}
				}
				else if (state == AskDialogState.Yes)
				{
					shouldPrintDocument = true;
				}
			}

			if (shouldPrintDocument)
			{
				// The document is built only once pending work has completed; a print error is
				// reported but leaves the committed return in place.
				if (WaitForPendingOperationCompletion ())
				{
					try
					{
                        PurchaseReturnDocument document = new PurchaseReturnDocument(operation);
						FormHelper.PrintPreviewObject(document);
					}
					catch (Exception ex)
					{
						MessageError.ShowDialog (GetString ("Error printing the purchase return!"), ErrorSeverity.Critical, ex);
					}
				}
			}

            OnOperationSaved();

			// An edited return closes the page; a new one resets the form to a fresh return for
			// the next entry.
			if (editMode)
			{
				OnPageClose ();
			}
			else
			{
				ReInitializeForm (null);
			}
		}

		protected override void CommitOperation ()
		{
			operation.Commit ();
		}

		protected override Message GetAskSaveEditDialog ()
		{
			return new MessageOkCancel (GetString ("Please confirm you changes before exiting"), string.Empty, GetString ("Do you want to save the changes to the purchase return?"), ConfigurationNames.SaveEditedPurchaseReturn);
		}

		protected override Message GetAskSaveNewDialog ()
		{
			return new MessageOkCancel (GetString ("Please confirm operation data before exiting"), string.Empty, GetString ("Do you want to save the purchase return?"), ConfigurationNames.SaveEditedPurchaseReturn);
		}

		protected override string GetNoValidRowsWarning ()
		{
			return GetString ("The return must contain at least one valid row!");
		}

		protected override string GetInsufficientAvailabilityWarning ()
		{
			return GetString ("You cannot complete a return with no or insufficient availabilty of the returned items!");
		}
	}
}
