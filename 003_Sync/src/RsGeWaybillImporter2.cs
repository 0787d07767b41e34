/*
 * Imports the lines of a waybill into an operation and is registered as a data importer that uses
 * no file, folder or e-mail. Import first checks the licence. It then gets the waybill either from
 * a numeric id in the import settings or from a selection dialog. Next it matches or creates the
 * partner and may move the wizard page's date. Each waybill detail becomes an
 * OperationImportDescription, priced by GetImportPrice. Finally the waybill number is added to the
 * operation note and the waybill id is stored as a property.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.ComponentModel;
using Warehouse.Business;
using Warehouse.Business.Operations; 
using Warehouse.Presentation.Dialogs;
using Warehouse.Business.Entities;
using Warehouse.Business.Exchange;
using Warehouse.Business.Licensing;
using Warehouse.Data;
using Mono.Addins;
using Warehouse.Presentation;
using Warehouse.Sync.Common.RsGe;

/// <summary>
/// This attribute lets Mono.Addins find the importer at this extension path.
/// </summary>
[Extension("/Warehouse/Business/Exchange")]
sealed class RsGeWaybillImporter2 : IDataImporter
{
    #region IDataExchanger Members

    #region Properties

    public string ExchangeId
    {
		get
		{
			return StringResources.GetString( -1678098399 );
		}
    }

    public string ExchangeType
    {
		get
		{
			// The same resource as ExchangeId, passed through the translator for display.
			return Translator.GetString( StringResources.GetString( -1678098399 ) );
		}
    }

    public string[] FileMasks
    {
		get
		{
			return new string[ 0 ];
		}
    }

    public string DefaultFileExtension
    {
        get
        {
            return string.Empty;
        }
    }

    public string DefaultFileName
    {
        get
        {
            return null;
        }
    }

	public bool IsAvailable
	{
		get
		{
            // The importer is offered only when SharedDocumentExchange2 reports a replica id.
            return SharedDocumentExchange2.HasReplicaId();
		}
	}

    public bool UsesFile
    {
        get
        {
            return false;
        }
    }

    public bool AllowExportedFileOpen
    {
        get
        {
            return false;
        }
    }

    public bool AllowFileFormat
    {
        get
        {
            return false;
        }
    }

    public bool UsesFolder
    {
        get
        {
            return false;
        }
    }

    public bool UsesEmail
    {
        get
        {
            return false;
        }
    }

    public bool UsesEmailMessage
    {
        get
        {
            return false;
        }
    }

    public string Separator
    {
        get
        {
            return null;
        }
    }

    public object GetCustomWidget( DataExchangeSet exchangeSettings )
    {
        return null;
    }

    public bool SupportsType( Type type )
    {
        // IsAssignableFrom also accepts types derived from OperationImportDescription.
        return typeof( OperationImportDescription ).IsAssignableFrom( type );
    }

    public bool UsesPropertyMap
    {
        get
        {
            return false;
        }
    }

    public bool UsesEncoding
    {
        get
        {
            return false;
        }
    }

    public string[] GetDataHeaders( ImportSettings settings )
    {
        return null;
    }

    public void ImportWithPropertyMap( ImportSettings importSettings, out string[][] exportedData )
    {
        // Not supported because UsesPropertyMap is false.
        throw new NotSupportedException();
    }

    public void Import( ImportSettings settings, out object[] exportedData )
    {
        if( WarehouseLicenseConsumer.GetInstance().Status == LicenseConsumerStatus.NoLicense )
        {
            // Without a licence, nothing is imported. The message is the translated text formatted
            // with the product name, followed by the licence warning addon.
            throw new LicenseLimitationException( String.Format( Translator.GetString( StringResources.GetString( -1678094783 ) ), DataHelper.ProductName ) + Warehouse.Licensing.LicenseHelper.GetLicenseLimitationWarningAddon() );
        }

        // Assigned before any early return, so callers get an empty array rather than null when
        // there is no operation or the dialog is cancelled.
        exportedData = new object[ 0 ];

        Operation operation = settings.Container as Operation;
        if( operation == null )
        {
            return;
        }

        RsGeWaybillDescription waybill;

        // An id whose text does not parse as an int falls through to the selection dialog.
        if( settings.ImportEntityId != null && int.TryParse( settings.ImportEntityId.ToString(), out int waybillId ) )
        {
            waybill = WaybillPreviewBase<WaybillOperation, WaybillPriceOutDetail>.EnsureDetails( new RsGeWaybillDescription() { Id = waybillId }, false );
        }
        else
        {
            using( RsGeWaybillChooseDialog waybillSelector = new RsGeWaybillChooseDialog( operation ) )
            {
                // Any response other than Ok cancels the import with no rows.
                if( waybillSelector.Run() != Gtk.ResponseType.Ok )
                {
                    return;
                }

                waybill = WaybillPreviewBase<WaybillOperation, WaybillPriceOutDetail>.EnsureDetails( waybillSelector.SelectedItem, true );
            }
        }

        BusinessDomain.FeedbackProvider.TrackEvent( StringResources.GetString( -1678094635 ), StringResources.GetString( -1678075594 ), null );

        // For a sale the partner is the buyer; for any other operation it is the seller.
        bool isSale = operation is Sale;
        string partnerTin = isSale ? waybill.BuyerTin : waybill.SellerTin;
        string partnerName = isSale ? waybill.BuyerName : waybill.SellerName;

        WbpOperationBase currentWizardPage = settings.Sender as WbpOperationBase;

        Partner entity = null;

        // The partner is found by TIN first and then by name. A new one is created only when both
        // are present. For example, an empty TIN with a name that matches no partner leaves entity
        // null, and nothing is created.
        if( string.IsNullOrWhiteSpace( partnerTin ) == false )
        {
            entity = Partner.GetByBulstat( partnerTin );
        }
        
        if( entity == null && string.IsNullOrWhiteSpace( partnerName ) == false )
        {
            entity = Partner.GetByName( partnerName );
        }

        if( entity == null && string.IsNullOrWhiteSpace( partnerTin ) == false && string.IsNullOrWhiteSpace( partnerName ) == false )
        {
            entity = new Partner() { Name = partnerName, Bulstat = partnerTin }.CommitChanges();
        }

        // When Sender is not a WbpOperationBase, the partner and date are not applied, although a
        // new partner may already have been saved.
        if( entity != null && currentWizardPage != null )
        {
            currentWizardPage.SetPartner( entity );
        }

        if( waybill.BeganAt != null && currentWizardPage != null )
        {
            // Only the date parts are compared, and only an earlier start date asks the question;
            // a later one leaves the operation date alone.
            if( waybill.BeganAt.Value.Date < operation.Date )
            {
                if( Message.ShowQuestionDialog( Translator.GetString( StringResources.GetString( -1678097312 ) ), String.Format( Translator.GetString( StringResources.GetString( -1678097326 ) ), BusinessDomain.GetFormattedDate( waybill.BeganAt.Value ), BusinessDomain.GetFormattedDate( operation.Date ) ), string.Empty, StringResources.GetString( -1678077371 ), MessageButtons.Yes | MessageButtons.No, null ) == Gtk.ResponseType.Yes )
                {
                    currentWizardPage.SetDate( waybill.BeganAt.Value.Date );
                }
            }
        }

        // One row per detail. Code always takes the item barcode, but Barcode keeps it only when
        // it is a valid global or EAN-8 barcode. The VAT group name falls back from the tax code's
        // group to the default group, then to an empty string.
        exportedData = waybill.Details.Select( w => new OperationImportDescription
        {
            Code = w.ItemBarcode,
            ItemName = w.ItemName,
            Barcode = Warehouse.Business.BarcodeGenerators.BarcodeGenerator.IsValidGlobalBarcode( w.ItemBarcode ) || Warehouse.Business.BarcodeGenerators.BarcodeGenerator.IsValidEan8Barcode( w.ItemBarcode ) ? w.ItemBarcode : null,
            Price = RsGeWaybillImporter2.GetImportPrice( w ),
            Quantity = (double)w.Quantity,
            MUnit = w.ItemUnit,
            VATGroupName = VATGroup.Cache.GetByCode( w.TaxCode, OperationType.Any )?.Name ?? VATGroup.Cache.GetById( VATGroup.DefaultVATGroupId )?.Name ?? string.Empty
        } ).Cast<object>().ToArray();

        // Without a waybill number, the note and the stored id are left untouched.
        if( string.IsNullOrWhiteSpace( waybill.Number ) )
        {
            return;
        }

        if( string.IsNullOrWhiteSpace( operation.Note ) == false )
        {
            // A separator goes in only when the note already has text, so an empty note starts
            // directly with the waybill text.
            operation.Note += StringResources.GetString( -1678060253 );
        }
        operation.Note += string.Format( Translator.GetString( StringResources.GetString( -1678094665 ) ), waybill.Number );
        // Stored as a nullable long under a named property on the operation.
        operation.SetPropertyValue( StringResources.GetString( -1678075867 ), (long?) waybill.Id );
    }

	private static double GetImportPrice( RsGeWaybillDetailDescription w )
	{
		// Unit price is derived from the total so that the row reproduces it. For example, Total
		// 118 and Quantity 2 give 59. A zero quantity falls back to Price instead of dividing by
		// zero.
		decimal itemPrice = w.Quantity != 0
							  ? w.Total / w.Quantity
							  : w.Price;

		if( BusinessDomain.AppConfiguration.VATIncluded ||
			w.RsGeVatType == StringResources.GetString( -1678075612 ) ||
			w.RsGeVatType == StringResources.GetString( -1678075620 ) )
		{
			// The document is awaited to be VAT free if selling price(as stated in WHERP) is
			// the same as import price( as stated in RSGE ).If the selling price is not equal
			// to import price,it means that the operation is VAT reduced( manual RSGE document )
			// and the user should be urged to select goods from their stock whose selling price is
			// the same as imported ones( but their import price could be different ).

			// In both cases, the VAT in RSGE is considered to be included in imported document.
			return (double)itemPrice;
		}
		else
		{
			// Otherwise, VAT is substracted from import price,to get VAT-free value.
			VATGroup vatGroup = VATGroup.Cache.GetById( VATGroup.DefaultVATGroupId );

			// Removes the default group's VAT percentage from the price. For example, 59 with
			// VatValue 18 gives 59 × 100 / 118 = 50.
			return (double)itemPrice * 100 / ( 100 + vatGroup.VatValue );
		}
	}

    #endregion
    #endregion
}
