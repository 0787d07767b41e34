using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Documenting;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Sync.Common;
using Warehouse.Sync.Common.Exchange;
using Warehouse.Sync.Common.RsGe;

/// <summary>The descriptions of documents shared through the cloud.</summary>
internal static partial class SharedDocumentExchange2
{
    internal static SharedDocumentDescription? DescribeDocumentWithContext(DocumentBase document)
    {
        // Describes the document under the document's own localization; the context is disposed on
        // return.
        using var context = new TranslationContext(document.Localization);
        return DescribeDocument(document);
    }

    public static SharedDocumentDescription? DescribeOperation(Operation operation) => operation switch
    {
        Sale sale => DescribeDocument(new SaleReceipt(sale)),
        Purchase purchase => DescribeDocument(new PurchaseReceipt(purchase)),
        _ => null,
    };

    public static SharedDocumentDescription? DescribeDocument(DocumentBase document)
    {
        // protocols and invoices are receipts too here, with lines of their own
        if (document is Receipt receipt && !(document is Protocol) && !(document is InvoiceBase))
        {
            var res = CreateDescription(receipt);
            res.Date = receipt.Date;
            res.Details = receipt.ReceiptDetails.Select(CreateDetailDescription).ToList();
            return res;
        }

        if (document is Protocol protocol)
        {
            var res = CreateDescription(protocol);
            res.Date = protocol.Date;
            res.Details = protocol.ProtocolDetails.Select(CreateDetailDescription).ToList();
            return res;
        }

        if (document is InvoiceBase invoice)
        {
            var res = CreateDescription(invoice);
            res.Date = invoice.Date;
            res.Details = invoice.Details.Select(CreateDetailDescription).ToList();
            return res;
        }

        return null;
    }

    private static SharedDocumentDescription CreateDescription(Receipt document)
    {
        var res = new SharedDocumentDescription()
        {
            Number = (document as InvoiceBase)?.DocumentNumber ?? document.ReceiptNumber,
            Title = document.Name,
            SupplierName = document.SupplierName,
            SupplierNumber = document.SupplierNumber,
            SupplierAddress = document.SupplierAddress,
            RecipientName = document.RecipientName,
            RecipientNumber = document.RecipientNumber,
            RecipientAddress = document.RecipientAddress,
            TotalPlusVAT = document.TotalPlusVat,
            Total = document.Total,
            SourceDocument = document,
        };
        // VAT is derived from the totals, e.g. TotalPlusVAT 120 and Total 100 give VAT 20.
        res.VAT = res.TotalPlusVAT - res.Total;
        return res;
    }

    private static SharedDocumentDetailDescription CreateDetailDescription(ReceiptDetail detail)
    {
        Item item = Item.GetByCode(detail.ItemCode);
        VATGroup vatGroup = item?.GetVATGroup();
        double vatRate = vatGroup?.VatValue ?? 0;
        var itemBarCode = item?.BarCode;

        // Falls back to the second barcode when the first is blank.
        if (string.IsNullOrWhiteSpace(itemBarCode))
        {
            itemBarCode = item?.BarCode2;
        }

        double vat = BusinessDomain.AppConfiguration.VATIncluded ? detail.Price * vatRate / (100 + vatRate) : detail.Price * vatRate / 100;
        double priceWithoutTax, priceWithTax;
        // When prices include VAT the stored price is gross and the net is derived: price 12 with
        // VAT 2 gives 10 net; otherwise 10 net gives 12 gross.
        if (BusinessDomain.AppConfiguration.VATIncluded)
        {
            priceWithTax = detail.Price;
            priceWithoutTax = priceWithTax - vat;
        }
        else
        {
            priceWithoutTax = detail.Price;
            priceWithTax = priceWithoutTax + vat;
        }

        return new SharedDocumentDetailDescription()
        {
            ItemCode = detail.ItemCode,
            ItemName = detail.ItemName,
            ItemBarcode = itemBarCode,
            MUnit = detail.MUnit,
            PriceWithoutTax = priceWithoutTax,
            PriceWithTax = priceWithTax,
            Tax = vat,
            TaxRate = vatRate,
            TaxCode = vatGroup?.Code,
            Quantity = detail.Quantity,
            Discount = detail.Discount,
            Currency = (Currency.Cache.GetById(detail.CurrencyId) ?? Currency.Default).Name,
        };
    }

    private static SharedDocumentDetailDescription CreateDetailDescription(InvoiceDetail detail)
    {
        var itemBarCode = detail.Item.BarCode;

        if (string.IsNullOrWhiteSpace(itemBarCode))
        {
            itemBarCode = detail.Item.BarCode2;
        }

        // the line's VAT is of all its quantity
        double vat = detail.Quantity == 0 ? 0 : detail.Vat / detail.Quantity;
        double priceWithoutTax, priceWithTax;
        if (BusinessDomain.AppConfiguration.VATIncluded)
        {
            priceWithTax = detail.Price;
            priceWithoutTax = priceWithTax - vat;
        }
        else
        {
            priceWithoutTax = detail.Price;
            priceWithTax = priceWithoutTax + vat;
        }

        return new SharedDocumentDetailDescription()
        {
            ItemCode = detail.ItemCode,
            ItemName = detail.ItemName,
            ItemBarcode = itemBarCode,
            MUnit = detail.MUnit,
            PriceWithoutTax = priceWithoutTax,
            PriceWithTax = priceWithTax,
            Tax = vat,
            TaxRate = detail.VatPercent,
            TaxCode = detail.Item?.GetVATGroup()?.Code,
            Quantity = detail.Quantity,
            Discount = detail.Discount,
            Currency = (Currency.Cache.GetById(detail.CurrencyId) ?? Currency.Default).Name,
        };
    }
}
