/*
 * Document page for barcodes, built on VBox, that shows a localized name and an empty NullEditor
 * view.
 */
using System;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Cairo;
using Gdk;
using QRCoder;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Component.Documenting;
using Warehouse.DocumentDesigner;
using Warehouse.Presentation.Dialogs;

internal sealed class BarCodeElement : VBox, IDocumentPage
{
	public BarCodeElement()
	{
	}

	public BarCodeElement(XElement e, BindableFieldsContainer o)
	: base(e, o)
	{
	}

	public string Name
	{
		get
		{
			return Translator.GetString(StringDecoder.Decode(-653588268), null);
		}
	}

	public IPageView View()
	{
		return new NullEditor();
	}

	public override object Clone()
	{
		// Cloning runs inside a DesignScope, which is disposed in finally so the scope ends even
		// if base.Clone throws.
		DesignScope scope = new DesignScope();
		try
		{
			return base.Clone();
		} finally
		{
			((IDisposable)scope).Dispose();
		}
	}
}
