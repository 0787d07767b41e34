/*
 * Makes a barcode element usable in the designer. Each new or XML-loaded barcode gets sample data
 * that suits its symbology. Changing the type loads the matching sample unless the user has marked
 * the data as custom. When the base barcode fails to render, the error size and drawing are
 * replaced with a red, translated error caption. Cloning runs inside a DesignScope.
 */
using System;
using NBarCodes;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Linq;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Component.Documenting;
using Warehouse.DocumentDesigner.Editors;

namespace Warehouse.DocumentDesigner.Designers
{
	public class BarcodeDesigner:Barcode,IDesignable
	{
		public BarcodeDesigner() {
			// Field initializers run before any constructor body, so the sample table is already
			// filled here. A Settings.Type that has no entry in it throws KeyNotFoundException.
			Settings.Data=dictBarcodeData[Settings.Type];
		}
		public BarcodeDesigner(XElement child,Hashtable boundFields):base(child,boundFields) {
			// Replaces whatever Data the base constructor read from the XML with the sample for
			// the loaded type.
			Settings.Data=dictBarcodeData[Settings.Type];
		}
		/// <summary>
		/// When true, ChangeType keeps the current Data instead of loading the sample for the new
		/// type.
		/// </summary>
		private bool customData;
		/// <summary>
		/// Sample payload for each symbology, looked up by the constructors and ChangeType. A type
		/// that is not listed here throws on lookup.
		/// </summary>
		private readonly IDictionary<BarCodeType,string> dictBarcodeData=new Dictionary<BarCodeType,string> {
			{BarCodeType.Standard2of5,"123456789100"},
			{BarCodeType.Interleaved2of5,"123456789100"},
			{BarCodeType.Upca,"1234567890"},
			{BarCodeType.Ean13,"5012345678900"},
			{BarCodeType.Ean8,"12345678"},
			{BarCodeType.Postnet,"LB101FR"},
			{BarCodeType.Code39,DataHelper.ProductName.ToUpper()},
			{BarCodeType.Upce,"01234565"},
			{BarCodeType.Code128,DataHelper.ProductName.ToUpper()}
		};
		public bool CustomData {
			get { return customData; }
			set { customData=value; }
		}
		public void ChangeType(BarCodeType newType) {
			// Data is set before Type, so the new type is applied with a payload that already
			// suits it.
			if(!CustomData) Settings.Data=dictBarcodeData[newType];
			Settings.Type=newType;
		}
		protected override SizeD SetSizeOnError() {
			base.SetSizeOnError();
			string errorText=Translator.GetString("Barcode error");
			ObjectFont errorFont=new ObjectFont { Size=14,Bold=true };
			SizeD size=DocumentHelper.DrawingProvider.MeasureString(errorText,errorFont);
			// Stores the size in visSize, which DrawError reads, so this must run first. For
			// example, a 100 x 16 caption gives a visSize of 100 x 36.
			return visSize=new SizeD(size.Width,size.Height+20);
		}
		protected override void DrawError(Cairo.PointD contStart) {
			base.DrawError(contStart);
			string errorText=Translator.GetString("Barcode error");
			// Moves the caption box down by half the error height minus 10. With a visSize height
			// of 36, the box starts 8 units below contStart.
			RectangleD r=new RectangleD(new Cairo.PointD(contStart.X,contStart.Y+visSize.Height/2-10),visSize);
			ObjectFont errorFont=new ObjectFont { Size=14,Bold=true };
			DocumentHelper.DrawingProvider.DrawString(r,errorText,Colors.Red,errorFont,TextTrimming.None,HorizontalAlignment.Center,true);
		}
		#region IDesignable Members
		public string Name {
			get { return Translator.GetString("Barcode"); }
		}
		public IEditor GetEditor() {
			return new BarcodeEditor();
		}
		#endregion
		public override object Clone() {
			using(DesignScope ds=new DesignScope()) {
				return base.Clone();
			}
		}
	}
}
