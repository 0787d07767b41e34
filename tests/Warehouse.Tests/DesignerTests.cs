using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Gtk;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Component.Documenting;
using Warehouse.DocumentDesigner;
using Warehouse.Presentation;
using Xunit;

namespace Warehouse.Tests
{
    /// <summary>
    /// 022's document designer: the page the add-in at /Warehouse/Presentation/DocumentDesigner gives,
    /// its template saved back, and template packages.
    /// </summary>
    public class DesignerTests
    {
        static DesignerTests ()
        {
            Application.Init ();
        }

        static WbpDocumentDesigner Open (Invoice invoice)
        {
            if (BusinessDomain.AppConfiguration == null)
                BusinessDomain.InitAppConfiguration ();
            BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "designer-addins"));
            IDocumentDesigner designer = AddinManager.GetExtensionObjects<IDocumentDesigner> ("/Warehouse/Presentation/DocumentDesigner").Single ();
            return (WbpDocumentDesigner) designer.GetPage (invoice);
        }

        static object Call (object target, string method, params object [] args) => target.GetType ().GetMethod (method).Invoke (target, args);

        static string TempFile (string extension) => Path.Combine (Path.GetTempPath (), "designer-" + System.Guid.NewGuid ().ToString ("N") + extension);

        [Fact]
        public void TheRegisteredDesignerOpensTheDocumentsFormAndDrawsIt ()
        {
            WbpDocumentDesigner page = Open (new Invoice ());
            var window = new Window ("designer") { page };
            window.ShowAll ();
            while (Application.EventsPending ())
                Application.RunIteration ();

            Assert.Equal ("Invoice", page.DocumentForm.FormName);
            // drawn on A4 when the form has no page size of its own
            Assert.Equal (595, page.DocumentForm.PageWidth);
            Assert.Contains (page.DocumentForm.GetXmlElement ().Descendants ("TextBox"), t => (string) t.Attribute ("text") == "Invoice No.");
            window.Destroy ();
        }

        [Fact]
        public void ASavedTemplateIsTheOneTheDocumentOpensWithNext ()
        {
            var invoice = new Invoice { TemplateFile = TempFile (".xml") };
            WbpDocumentDesigner page = Open (invoice);
            TextBox label = FindText (page.DocumentForm, "Invoice No.");
            label.Text = "Number";
            Assert.Null (FindText (page.DocumentForm, "Invoice No."));
            page.SaveTemplate ();

            WbpDocumentDesigner reopened = Open (invoice);
            Assert.NotNull (FindText (reopened.DocumentForm, "Number"));
            Assert.Null (FindText (reopened.DocumentForm, "Invoice No."));
            Assert.Equal (page.DocumentForm.GetXmlElement ().ToString (), reopened.DocumentForm.GetXmlElement ().ToString ());
        }

        [Fact]
        public void ALineEditedThroughItsEditorChangesTheSavedTemplate ()
        {
            var invoice = new Invoice { TemplateFile = TempFile (".xml") };
            new XElement ("Form", new XAttribute ("formName", "Invoice"), new XElement ("Section", new XElement ("HLine", new XAttribute ("thickness", "1")),
                new XElement ("Image", new XAttribute ("KeyAttachment", "logo.png"), new XAttribute ("sizeMode", "Stretch")))).Save (invoice.TemplateFile);
            WbpDocumentDesigner page = Open (invoice);
            page.DocumentForm.Attachments.Add (new FormAttachment { Key = "logo.png", Data = new Gdk.Pixbuf (Gdk.Colorspace.Rgb, false, 8, 4, 2).SaveToBuffer ("png") });
            var window = new Window ("designer") { page };
            window.ShowAll ();
            while (Application.EventsPending ())
                Application.RunIteration ();
            window.Destroy ();
            // the designer's line item (internal to the designer, as its editor is) opens its editor
            FormObject line = ((Section) page.DocumentForm.Children [0]).Children [0];
            object editor = Call (line, "View");
            Call (editor, "SubscribePropertyChanged", line, null);
            var widget = (Widget) Call (editor, "GetWidget");
            ChooseEditTests.Find<SpinButton> (widget, "spbThickness").Value = 2.5;
            ChooseEditTests.Find<CheckButton> (widget, "chkLength").Active = true;
            ChooseEditTests.Find<SpinButton> (widget, "spbLength").Value = 120;
            page.SaveTemplate ();

            XElement saved = XDocument.Load (invoice.TemplateFile).Root.Element ("Section").Element ("HLine");
            Assert.Equal ("2.5", (string) saved.Attribute ("thickness"));
            Assert.Equal ("120", (string) saved.Attribute ("length"));
            // the picture is the designer's too, and goes back as it came
            XElement picture = saved.ElementsAfterSelf ().Single ();
            Assert.Equal ("<Image KeyAttachment=\"logo.png\" sizeMode=\"Stretch\" />", picture.ToString ());
        }

        [Fact]
        public void AQRCodesEditorStopsAtTheHiddenFieldNamesAndLeavesItsTemplateAsItWas ()
        {
            var invoice = new Invoice { TemplateFile = TempFile (".xml") };
            new XElement ("Form", new XAttribute ("formName", "Invoice"), new XElement ("Section", new XElement ("QRCode", new XAttribute ("data", "7"), new XAttribute ("eccLevel", "H")))).Save (invoice.TemplateFile);
            WbpDocumentDesigner page = Open (invoice);
            FormObject code = ((Section) page.DocumentForm.Children [0]).Children [0];
            object editor = Call (code, "View");
            Assert.NotNull (ChooseEditTests.Find<ComboBox> ((Widget) Call (editor, "GetWidget"), "cboEccLevel"));
            // the field list starts with a hidden string, which is not shipped
            var error = Assert.Throws<System.Reflection.TargetInvocationException> (() => Call (editor, "SubscribePropertyChanged", code, null));
            Assert.IsType<System.NullReferenceException> (error.InnerException);
            page.SaveTemplate ();
            Assert.Equal ("<QRCode data=\"7\" eccLevel=\"H\" />", XDocument.Load (invoice.TemplateFile).Root.Element ("Section").Element ("QRCode").ToString ());
        }

        [Fact]
        public void ABarcodeTakesItsTypesSampleUnlessItsDataIsTypedInAndItsEditorStopsAtItsHiddenLayoutName ()
        {
            CoreBootstrap.EnsureStarted ();
            var invoice = new Invoice { TemplateFile = TempFile (".xml") };
            new XElement ("Form", new XAttribute ("formName", "Invoice"), new XElement ("Section", new XElement ("Barcode", new XAttribute ("type", "Ean13"), new XAttribute ("data", "42")))).Save (invoice.TemplateFile);
            WbpDocumentDesigner page = Open (invoice);
            var code = (Barcode) ((Section) page.DocumentForm.Children [0]).Children [0];
            // the designer shows the type's sample in place of the stored data
            Assert.Equal ("8495447000611", code.Settings.Data);
            Call (code, "SetBarcodeType", Warehouse.Component.BarCodeType.Upca);
            Assert.Equal ("071508999651", code.Settings.Data);
            code.GetType ().GetProperty ("CustomData").SetValue (code, true);
            code.Settings.Data = "12345678";
            Call (code, "SetBarcodeType", Warehouse.Component.BarCodeType.Ean8);
            Assert.Equal ("12345678", code.Settings.Data);
            var error = Assert.Throws<System.Reflection.TargetInvocationException> (() => Call (code, "View"));
            Assert.IsType<System.NullReferenceException> (error.InnerException);
            page.SaveTemplate ();
            XElement saved = XDocument.Load (invoice.TemplateFile).Root.Element ("Section").Element ("Barcode");
            Assert.Equal ("Ean8", (string) saved.Attribute ("type"));
            Assert.Equal ("12345678", (string) saved.Attribute ("data"));
        }

        [Fact]
        public void ATextBoxsEditorStopsAtTheHiddenFieldNamesAndItsFormatWrapAndTrimmingAreSaved ()
        {
            var invoice = new Invoice { TemplateFile = TempFile (".xml") };
            new XElement ("Form", new XAttribute ("formName", "Invoice"), new XElement ("Section",
                new XElement ("TextBox", new XAttribute ("text", "12.5"), new XAttribute ("format", "{0:F2}"), new XAttribute ("wrap", "true"), new XAttribute ("trimming", "EllipsisWord")))).Save (invoice.TemplateFile);
            WbpDocumentDesigner page = Open (invoice);
            var text = (TextBox) ((Section) page.DocumentForm.Children [0]).Children [0];
            Assert.Equal ("Text : 12.5", text.GetType ().GetProperty ("Name").GetValue (text));
            object editor = Call (text, "View");
            Assert.NotNull (ChooseEditTests.Find<ComboBox> ((Widget) Call (editor, "GetWidget"), "cboTrimming"));
            var error = Assert.Throws<System.Reflection.TargetInvocationException> (() => Call (editor, "SubscribePropertyChanged", text, null));
            Assert.IsType<System.NullReferenceException> (error.InnerException);
            page.SaveTemplate ();
            Assert.Equal ("<TextBox text=\"12.5\" format=\"{0:F2}\" wrap=\"true\" trimming=\"EllipsisWord\" />",
                XDocument.Load (invoice.TemplateFile).Root.Element ("Section").Element ("TextBox").ToString ());
        }

        [Fact]
        public void TheFormsPageHeaderAndFooterAreTurnedOnAndOffAndASectionsEditorPicksItsPlace ()
        {
            var invoice = new Invoice { TemplateFile = TempFile (".xml") };
            new XElement ("Form", new XAttribute ("formName", "Invoice"), new XElement ("Section", new XElement ("TextBox", new XAttribute ("text", "Body")))).Save (invoice.TemplateFile);
            WbpDocumentDesigner page = Open (invoice);
            object flags = System.Activator.CreateInstance (DesignerType ("SectionFlagsEditor"), true);
            Call (flags, "SubscribePropertyChanged", page.DocumentForm, null);
            var widget = (Widget) Call (flags, "GetWidget");
            ChooseEditTests.Find<CheckButton> (widget, "chkHeader").Active = true;
            ChooseEditTests.Find<CheckButton> (widget, "chkFooter").Active = true;
            Assert.NotNull (FindText (page.DocumentForm.PageHeader, "SectionRegion.Header"));
            Assert.Equal (Section.Appearance.AsPageFooter, page.DocumentForm.PageFooter.SectionType);
            ChooseEditTests.Find<CheckButton> (widget, "chkFooter").Active = false;
            Assert.Null (page.DocumentForm.PageFooter);

            // the body's section opens its own editor, which makes it the page footer
            var body = (Section) page.DocumentForm.Children [0];
            object editor = Call (body, "View");
            Call (editor, "SubscribePropertyChanged", body, null);
            ComboBox type = ChooseEditTests.Find<ComboBox> ((Widget) Call (editor, "GetWidget"), "cboSectionType");
            type.Active = 1;
            page.SaveTemplate ();
            XElement saved = XDocument.Load (invoice.TemplateFile).Root;
            Assert.Equal (new [] { "PageHeader", "PageFooter" }, saved.Elements ("Section").Select (e => (string) e.Attribute ("type")));
        }

        [Fact]
        public void AStylesBorderAndColoursAreKeptInItsTemplateAndDrawnWhileItsEditorStopsAtItsHiddenLayoutName ()
        {
            var text = new TextBox (new XElement ("TextBox", new XAttribute ("style", "width:20;height:20;border:2;bordercolor:#ff0000ff;bgcolor:#0000ffff;valign:bottom")), null);
            Assert.Equal ("width:20;height:20;valign:bottom;border:2;bordercolor:#FF0000ff;bgcolor:#0000FFff", text.Style.ToString ());
            using (var surface = new Cairo.ImageSurface (Cairo.Format.ARGB32, 20, 20)) {
                using (var context = new Cairo.Context (surface))
                using (Pango.Layout layout = Pango.CairoHelper.CreateLayout (context))
                using (new Warehouse.Component.Printing.DrawingProviderCairo (context, layout)) {
                    text.CalculateSize (20, 20);
                    text.Draw (new Warehouse.Business.Geometry.PointD (0, 0));
                }
                surface.Flush ();
                byte [] pixels = surface.Data;
                // ARGB32 keeps blue, green, red, alpha: the border is red, the room inside blue
                Assert.Equal (new byte [] { 0, 0, 255, 255 }, pixels.Skip (surface.Stride * 1 + 4).Take (4));
                Assert.Equal (new byte [] { 255, 0, 0, 255 }, pixels.Skip (surface.Stride * 10 + 40).Take (4));
            }

            var error = Assert.Throws<System.Reflection.TargetInvocationException> (() => System.Activator.CreateInstance (DesignerType ("DrawableObjectPage"), true));
            Assert.IsType<System.NullReferenceException> (error.InnerException);
        }

        [Fact]
        public void ThePrintPreviewOpensTheRegisteredDesignerOnItsDocumentAndShowsTheSavedFormOnReturn ()
        {
            var invoice = new Invoice { TemplateFile = TempFile (".xml") };
            Open (invoice);
            FrmMain main = new FrmMain ();
            typeof (PresentationDomain).GetProperty ("MainForm").GetSetMethod (true).Invoke (null, new object [] { main });
            try {
                FormHelper.PrintPreviewObject (invoice, null, "Invoice 7");
                var preview = Assert.IsType<WbpPrintPreview> (main.WorkBook.CurrentPage);
                Assert.Equal ("Invoice 7", preview.PageTitle);
                Warehouse.Component.Printing.PrintPreview pages = ChooseEditTests.Find<Warehouse.Component.Printing.PrintPreview> (preview, "previewControl");
                Assert.NotNull (FindText (pages.Document.FormToPrint, "Invoice No."));
                Button designer = ChooseEditTests.Find<Button> (preview, "btnDocumentDesigner");
                Assert.True (designer.Visible);

                designer.Click ();
                var page = Assert.IsType<WbpDocumentDesigner> (main.WorkBook.CurrentPage);
                FindText (page.DocumentForm, "Invoice No.").Text = "Number";
                page.SaveTemplate ();
                main.WorkBook.CurrentPage = preview;
                Assert.NotNull (FindText (pages.Document.FormToPrint, "Number"));
            } finally {
                typeof (PresentationDomain).GetProperty ("MainForm").GetSetMethod (true).Invoke (null, new object [] { null });
                main.Window.Destroy ();
            }
        }

        [Fact]
        public void TheDesignSurfaceStopsAtItsHiddenDragTargetWhileTheFormKeepsWhereEachObjectWasDrawnAndATableFollowsItsColumns ()
        {
            // the surface names its drag target by a hidden string, which is not shipped
            Assert.Throws<System.NullReferenceException> (() => new DesignerPrintPreview ());

            // what it picks objects by: the page each object was drawn on and where, inside the margins
            var form = new Form { PageWidth = 300, PageHeight = 220, PageMargins = new Warehouse.Business.Geometry.MarginsI (10, 10, 10, 10) };
            var boxes = Enumerable.Range (0, 3).Select (i => new TextBox { Text = "Line " + i, Style = { Height = 100 } }).ToList ();
            var box = new Warehouse.Component.Documenting.VBox ();
            box.Add (boxes [2]);
            form.Add (boxes [0]);
            form.Add (boxes [1]);
            form.Add (box);
            using (var surface = new Cairo.ImageSurface (Cairo.Format.Rgb24, 300, 220))
            using (var context = new Cairo.Context (surface))
            using (Pango.Layout layout = Pango.CairoHelper.CreateLayout (context))
            using (new Warehouse.Component.Printing.DrawingProviderCairo (context, layout)) {
                Assert.Equal (2, form.GetPageRows ());
                form.Draw (1, new Warehouse.Business.Geometry.PointD ());
            }
            Assert.Equal ((1, 1, 0.0, 0.0), (boxes [2].Distribution.UpperRow, boxes [2].Distribution.LowerRow, boxes [2].DrawLocation.X, boxes [2].DrawLocation.Y));
            Assert.True (boxes [2].Distribution.IsInAnyPage (1, 1, 2));
            Assert.False (boxes [2].Distribution.IsInAnyPage (1, 0, 1));
            Assert.Equal (1, form.Distribution.LowerRow);
            Assert.Same (box, boxes [2].GetParentBelow (form));
            Assert.True (boxes [2].IsDescendantOf (box) && !box.IsDescendantOf (boxes [2]));
            Assert.Equal (2, box.ParentPosition);

            // a table's rows follow its columns' order
            var lines = new BindableFieldsContainer (new Dictionary<string, object> { ["lines"] = new [] { new Line { Item = "Tea", Quantity = 2 } } });
            var table = (Warehouse.Component.Documenting.Table) DocumentHelper.FormObjectCreator.CreateObject (new XElement ("Table", new XAttribute ("sourceTable", "lines")), lines);
            List<string> Header () => table.Header.Children.Cast<TableCell> ().Select (cell => ((TextBox) cell.Children.Single ()).Text).ToList ();
            List<string> before = Header ();
            TableColumn first = table.Columns [0];
            table.Columns.RemoveAt (0);
            table.Columns.Add (first);
            Assert.Equal (before.Skip (1).Concat (before.Take (1)), Header ());
            Assert.Equal (2, table.Children.Count);
        }

        [Fact]
        public void ATablesBoundColumnDraggedOntoTheLastCellMovesAfterIt ()
        {
            var lines = new BindableFieldsContainer (new Dictionary<string, object> { ["lines"] = new [] { new Line { Item = "Tea", Quantity = 2 } } });
            var table = (Warehouse.Component.Documenting.Table) DocumentHelper.FormObjectCreator.CreateObject (new XElement ("Table", new XAttribute ("sourceTable", "lines")), lines);
            List<string> order = table.Columns.Select (c => c.HeaderText).ToList ();
            var row = (FormDrawableContainer) table.Children [0];
            object [] args = { row.Children [row.Children.Count - 1], row.Children [0] };
            Assert.True ((bool) typeof (DesignerPrintPreview).GetMethod ("SwitchTableColumns", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke (null, args));
            Assert.Equal (order.Skip (1).Concat (order.Take (1)), table.Columns.Select (c => c.HeaderText));
        }

        [Fact]
        public void AColumnAddedToATableWithoutAFooterHasItsFooterStyleEdited ()
        {
            Warehouse.Component.Documenting.Table table;
            using (new DesignScope ())
                table = (Warehouse.Component.Documenting.Table) System.Activator.CreateInstance (DesignerType ("DesignTable"));
            Call (table, "AddColumns", 2, true);
            table.Columns [1].FooterStyle.LoadFromString ("width:30");
            Assert.Equal ("width:30", table.Columns [1].FooterStyle.ToString ());
        }

        class Line
        {
            [FormMemberMapping ("item")]
            public string Item { get; set; }

            [FormMemberMapping ("quantity")]
            public double Quantity { get; set; }
        }

        static TextBox FindText (FormDrawableContainer container, string text) =>
            container.Children.OfType<TextBox> ().FirstOrDefault (t => t.Text == text)
            ?? container.Children.OfType<FormDrawableContainer> ().Select (c => FindText (c, text)).FirstOrDefault (t => t != null);

        [Fact]
        public void APackagedTemplateImportsWithItsAttachmentsAndOnlyAsItsOwnKind ()
        {
            WbpDocumentDesigner page = Open (new Invoice ());
            page.DocumentForm.Attachments.Add (new FormAttachment { Key = "logo.png", Format = "png", Data = new byte [] { 1, 2, 3 } });
            page.DocumentForm.Attachments.Add (new FormAttachment { Key = "unused.png", Format = "png", Data = new byte [] { 4 } });
            FindText (page.DocumentForm, "Invoice No.").Text = "Number";
            string file = TempFile (".template");
            page.PackageTemplate (page.DocumentForm.GetXmlElement (), file, new [] { "logo.png" });

            Assert.Null (WbpDocumentDesigner.UnpackageTemplate (out List<FormAttachment> none, file, "BarcodeTemplate"));
            WbpDocumentDesigner other = Open (new Invoice ());
            Assert.True (other.ImportTemplate (file));
            Assert.NotNull (FindText (other.DocumentForm, "Number"));
            FormAttachment logo = Assert.Single (other.DocumentForm.Attachments);
            Assert.Equal ("logo.png", logo.Key);
            Assert.Equal (new byte [] { 1, 2, 3 }, logo.Data);
        }
        static System.Type DesignerType (string name) => typeof (WbpDocumentDesigner).Assembly.GetType (name);

        static CustomConfig Keep (string category, string profile, string key, string subKey, string data) =>
            new CustomConfig { Category = category, Profile = profile, Key = key, SubKey = subKey, Format = "xml", Data = data == null ? null : System.Text.Encoding.UTF8.GetBytes (data) }.CommitChanges ();

        [Fact]
        public void ALoadedFormGoesToTheDesignersSchemaWhichKeepsItsStoredAttachmentsOutWithoutALicence ()
        {
            Open (new Invoice ());
            PresentationTests.ConnectNewDatabase ("designer-schema");
            string templates = Path.Combine (Path.GetTempPath (), "designer-schema-" + System.Guid.NewGuid ().ToString ("N"));
            Directory.CreateDirectory (templates);
            var invoice = new Invoice { TemplateFile = Path.Combine (templates, "Invoice.xml") };
            new XElement ("Form", new XAttribute ("formName", "Invoice"), new XElement ("Section")).Save (invoice.TemplateFile);
            Keep ("/Warehouse/Document/Schema/Attachment", Path.GetFileName (templates), "Invoice", "logo.png", "<png/>");

            Assert.Contains (DocumentSchemaProvider.All, p => p.GetType ().Name == "CustomDocumentSchemaProvider");
            Form form = Warehouse.Component.ComponentHelper.LoadForm (invoice);
            Assert.Equal ("Invoice", form.FormName);
            Assert.Empty (form.Attachments);
            var consumer = BusinessDomain.AllLicenseConsumers.Single (c => c.GetType () == DesignerType ("DocumentDesignerBusinessLicenseConsumer"));
            Assert.Equal (Warehouse.Business.Licensing.LicenseConsumerStatus.Invalid, consumer.Status);
            // the font chooser stops at its layout's name, a hidden string
            var error = Assert.Throws<System.Reflection.TargetInvocationException> (() => System.Activator.CreateInstance (DesignerType ("FontChooserDialog"), new ObjectFont { Underline = true }));
            Assert.IsType<System.NullReferenceException> (error.InnerException);
        }

        [Fact]
        public void TheSchemasInTheCustomConfigurationAreListedAndTheirFormsValidatedAndMapped ()
        {
            Open (new Invoice ());
            PresentationTests.ConnectNewDatabase ("designer-schemas");
            string builtIn = Path.Combine (Warehouse.Data.StoragePaths.DocumentTemplatesFolder, "Standard-" + System.Guid.NewGuid ().ToString ("N"));
            Directory.CreateDirectory (builtIn);
            try {
                Keep ("/Warehouse/Document/Schema", "Shop", "Invoice", Path.GetFileName (builtIn), "<Form formName=\"Invoice\" />");
                Keep ("/Warehouse/Document/Schema", "Shop", "Broken", string.Empty, "<Report />");
                DocumentSchemaProvider schema = DocumentSchemaProvider.All.Single (p => p.GetType ().Name == "CustomDocumentSchemaProvider");

                Assert.Equal ("Shop", schema.GetAllDocumentSchemas () [Path.Combine (Warehouse.Data.StoragePaths.CustomDocumentsFolder, "Shop")]);
                // a schema keeps the built-in folder it started from, by that folder's name
                Assert.Equal (builtIn, schema.GetDefaultTemplatesFolder (Path.Combine ("any", "Shop")));
                Assert.Equal (string.Empty, schema.GetDefaultTemplatesFolder (Path.Combine ("any", "Other")));

                var failed = new List<object> ();
                Assert.False (schema.ValidateAllForms (new WorkflowManagerBase (), e => { failed.Add (e.State ["formName"]); return true; }));
                Assert.Equal (new object [] { "Broken" }, failed);

                // the backup keeps custom files by their own path; a built-in folder's name maps by a hidden string
                System.Type backup = DesignerType ("DocumentDesignerConfigFileBackupPathsProvider");
                string custom = Path.Combine ("any", "Invoice.xml");
                Assert.Equal (custom, backup.GetMethod ("ResolveCustomDocumentPath").Invoke (null, new object [] { custom }));
                Assert.Throws<System.Reflection.TargetInvocationException> (() => backup.GetMethod ("ResolveCustomDocumentPath").Invoke (null, new object [] { builtIn }));
            } finally {
                Directory.Delete (builtIn);
            }
        }

        [Fact]
        public void AFooterRowsStyleBecomesItsTablesFooterStyle ()
        {
            var table = new Warehouse.Component.Documenting.Table ();
            var row = new TableRow ();
            table.Add (row);
            object binder = System.Activator.CreateInstance (DesignerType ("TableRowStyleBinder"), true);
            binder.GetType ().GetMethod ("SetComponent").Invoke (binder, new object [] { row });
            row.Style.LoadFromString ("width:30;hpadding:2");
            Assert.Equal ("width:30;hpadding:2", table.FooterStyle.ToString ());
        }
    
        static T Field<T> (object owner, string name) =>
            (T) owner.GetType ().GetField (name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue (owner);

        [Fact]
        public void ATablesColumnsAndRowsAreDesignedInItsEditorAndColumnsDialogAndKeptInTheSavedTemplate ()
        {
            var invoice = new Invoice { TemplateFile = TempFile (".xml") };
            invoice.ReceiptDetails.Add (new ReceiptDetail { ItemName = "Tea", Quantity = 2 });
            WbpDocumentDesigner page = Open (invoice);
            Warehouse.Component.Documenting.Table table;
            // a table dropped from the palette, made in design mode: one column, one row
            using (new DesignScope ())
                table = (Warehouse.Component.Documenting.Table) System.Activator.CreateInstance (DesignerType ("DesignTable"));
            page.DocumentForm.Add (table);
            table.RefreshBoundFields (new BindableFieldsContainer (invoice));
            Assert.Equal ((1, 1), (table.Columns.Count, table.Rows.Count));

            // its editor and columns dialog stop at the style editor's hidden layout name; what they do to the table:
            var error = Assert.Throws<System.Reflection.TargetInvocationException> (() => table.GetType ().GetMethod ("View").Invoke (table, null));
            Assert.IsType<System.NullReferenceException> (error.InnerException);
            Call (table, "AddColumns", 3, true);
            Call (table, "AddRows", 2);
            Assert.Equal ((3, 2), (table.Columns.Count, table.Rows.Count));
            Assert.All (table.Rows.Cast<TableRow> (), row => Assert.Equal (3, row.Children.Count));
            ((TextBox) table.Columns [2].ItemTemplate [0]).Text = "Last";
            TableColumn last = table.Columns [2];
            table.Columns.RemoveAt (2);
            table.Columns.Insert (0, last);
            page.SaveTemplate ();

            var saved = Warehouse.Component.ComponentHelper.LoadForm (invoice).Children.OfType<Warehouse.Component.Documenting.Table> ().Single ();
            Assert.Equal ((3, 2), (saved.Columns.Count, saved.Rows.Count));
            Assert.Equal ("Last", ((TextBox) saved.Columns [0].ItemTemplate [0]).Text);
            Assert.Equal (3, ((TableRow) saved.Rows [1]).Children.Count);

        }
    }
}
