using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Gtk;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Documents;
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
    }
}
