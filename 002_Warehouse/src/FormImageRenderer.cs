/*
 * Renders an item label to a PNG. RenderLabelFile picks a template key from the LabelTemplate, and
 * LoadTemplate reads that template's XML and attachments from CustomConfig. SaveImage draws the
 * bound Form onto a white Cairo surface of the label's pixel size. ApplyThreshold then reduces the
 * picture to black, white and pure red, and the result is written as barcode.png under the folder
 * given to the constructor. A missing template, or an error while saving, gives null.
 */
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Documents;
using Warehouse.Business.Geometry;
using Warehouse.Component;
using Warehouse.Component.Printing;
using Warehouse.Component.Documenting;
using Warehouse.Data;
using Cairo;
using System;
using Format = Cairo.Format;
using Path = System.IO.Path;
using PointD = Warehouse.Business.Geometry.PointD;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

/// <summary>
/// The <see cref="FormImageRenderer" /> class provides functionality for at item label export.
/// </summary>
sealed class FormImageRenderer
{
	/// <summary>
	/// Output folder, created on first render if it does not exist.
	/// </summary>
	private readonly string path;
	
	public FormImageRenderer (string path)
	{
		this.path = path;
	}

	public string RenderLabelFile (string barcode, LabelTemplate lc, Item i, bool promo)
	{
		string templateKey;

		string filePath;
		int width;
		int height;

		// A null item selects the blank label; otherwise promo chooses between the promo and
		// standard templates. An empty key means no such label is configured and nothing is
		// written.
		if (i != null) {
			templateKey = promo ? lc.PromoLabel : lc.StandardLabel;
		} else {
			templateKey = lc.BlankLabel;
		}
		if (string.IsNullOrEmpty(templateKey)) {
			return null;
		}

		// try to obtain the template
		var dataOutput = LoadTemplate (templateKey);
		if (dataOutput == null) {
			ErrorHandling.LogError ("Template " + templateKey + " not found for the batch export." + barcode, ErrorSeverity.Warning);
			return null;
		}

		width = lc.PixelWidth;
		height = lc.PixelHeight;

		// file path
		filePath = Path.Combine(path, barcode + ".png");

		// The barcode is the file name, so rendering the same barcode again writes to the same
		// path.
		try {
			// create directory
			if (!Directory.Exists(path)) {
				Directory.CreateDirectory(path);
			}

			SaveImage(dataOutput, i, width, height, filePath);
			return filePath;
		} catch (Exception e) {
			// log file
			ErrorHandling.LogException(e);
			return null;
		}
	}

	private void SaveImage(FormTemplate dataOutput, Item i, int width, int height, string filePath)
	{
		// Argb32 uses 4 bytes per pixel, and ApplyThreshold relies on that.
		ImageSurface surface = new ImageSurface(Format.Argb32, width, height);
		using (Context surfaceContext = new Context(surface))
		{
			// Filled white first so that areas the form does not draw come out white after
			// thresholding.
			surfaceContext.SetColor(Colors.White);
			surfaceContext.Rectangle(0, 0, width, height);
			surfaceContext.Fill();

			using (var layout = PangoCairoHelper.CreateLayout(surfaceContext))
			using (var drawingProvider = new DrawingProviderCairo(surfaceContext, layout))
			{
				// prepare data object
				var form = i != null
					? new Form(dataOutput.GetRoot(), new BindableFieldsContainer(i))
					: new Form(dataOutput.GetRoot(), new BindableFieldsContainer(new object()));
				{
					// Page size matches the surface so the form lays out over the whole label.
					form.PageWidth = (float)width;
					form.PageHeight = (float)height;

					if (dataOutput.GetAttachments() != null)
					{
						form.Attachments.AddRange(dataOutput.GetAttachments());
					}
					form.Draw(0, new PointD());
				}
			}

			// thresholding to get high contrast
			ApplyThreshold(surface, width, height);

			// save
			surface.WriteToPng(filePath);
		}
		// Runs after the using block, so the context is disposed before the surface it drew on.
		CairoExtensions.HardDispose(surface, 0);
	}

	private static void ApplyThreshold(ImageSurface surface, int width, int height)
	{
		// Flush makes pending drawing visible in the pixel bytes before they are read. MarkDirty
		// at the end tells Cairo the memory was changed outside its drawing calls.
		surface.Flush();

		// The bytes are edited in this managed array and copied back to DataPtr at the end.
		byte[] data = surface.Data;
		int stride = surface.Stride;

		for (int y = 0; y < height; y++)
		{
			for (int x = 0; x < width; x++)
			{
				// Rows are stride bytes apart, which can exceed width × 4. The code reads blue,
				// green and red at offsets 0, 1 and 2 and leaves alpha alone.
				int pixelOffset = y * stride + x * 4;
				byte b = data[pixelOffset + 0];
				byte g = data[pixelOffset + 1];
				byte r = data[pixelOffset + 2];

				// keep red pixels pure red, so they are readable by the printer
				if (r > 180 && g < 100 && b < 100)
				{
					data[pixelOffset + 0] = 0;
					data[pixelOffset + 1] = 0;
					data[pixelOffset + 2] = 255;
				}
				else
				{
					// recount to the grayscale
					var value = (byte) ((r * 299 + g * 587 + b * 114) / 1000);
					// Luma weights 0.299, 0.587 and 0.114 scaled by 1000. For example, r=200,
					// g=150, b=100 fails the red test because g is not below 100. It gives
					// (59800+88050+11400)/1000 = 159, which is above 128, so the pixel turns
					// white.
					value = value > 128 ? (byte) 255 : (byte) 0;
					data[pixelOffset + 0] = value;
					data[pixelOffset + 1] = value;
					data[pixelOffset + 2] = value;
				}
			}
		}

		System.Runtime.InteropServices.Marshal.Copy(data, 0, surface.DataPtr, data.Length);
		surface.MarkDirty();
	}

	private static FormTemplate LoadTemplate (string key)
	{
		// Only the first match for the key is used; no match means no template.
		var customConfigs = CustomConfig.Get (StringResolver.Lookup (-1335697328), string.Empty, key, string.Empty, null, null, true);
		if (customConfigs.Count == 0) {
			return null;
		}

		var customConfig = customConfigs[0];

		// A record with no data counts as no template.
		if (customConfig.Data == null || customConfig.Data.Length == 0) {
			return null;
		}
		
		try
		{
			XElement xDocument = customConfig.GetXmlData().Root;
			// Attachments come from a second lookup under the same key, and each record's SubKey
			// becomes the attachment key.
			var attachments = CustomConfig.Get(StringResolver.Lookup(-1335697332), string.Empty, key, null, null, null, true).Select(
				_ => new FormAttachment
				{
					Id = _.Id,
					Key = _.SubKey,
					Format = _.Format,
					Data = _.Data
				}).ToList();
			return new FormTemplate(xDocument, attachments);
		}
		catch (Exception ex)
		{
			ErrorHandling.LogException(ex);
			return null;
		}
	}

	/// <summary>
	/// Container for template content data.
	/// </summary>
	private sealed class FormTemplate
	{
		private readonly XElement xml;
		private readonly List<FormAttachment> attachments;

		public FormTemplate(XElement xml, List<FormAttachment> attachments)
		{
			this.xml = xml;
			this.attachments = attachments;
		}

		public XElement GetRoot()
		{
			return xml;
		}

		public List<FormAttachment> GetAttachments()
		{
			return attachments;
		}
	}
}
