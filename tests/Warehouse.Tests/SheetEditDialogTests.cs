using System;
using Warehouse.Business;
using Xunit;

namespace Warehouse.Tests
{
    /// <summary>
    /// The servers add-in's label template editor (002's SheetEditDialog): it offers 014's sheets
    /// and labels and saves the template with the sheet chosen and its size in pixels.
    /// </summary>
    public class SheetEditDialogTests : UnlicensedTests
    {
        [Fact]
        public void TheTemplateIsSavedWithItsSheetAndTheSizeTheSheetNameGives ()
        {
            Gtk.Application.Init ();
            database = PresentationTests.ConnectNewDatabase ("sheet-edit");
            var warehouse = typeof (BusinessDomain).Assembly;
            Type labels = warehouse.GetType ("LabelTemplate");
            object template = Activator.CreateInstance (labels);
            labels.GetProperty ("Name").SetValue (template, "Shelf");
            labels.GetProperty ("SheetName").SetValue (template, "A4 Sheet");

            object dialog = Activator.CreateInstance (warehouse.GetType ("SheetEditDialog"), template);
            dialog.GetType ().GetMethod ("BuildConfig").Invoke (dialog, null);
            labels.GetMethod ("InvalidateCache").Invoke (null, null);

            object stored = labels.GetMethod ("FindByName").Invoke (null, new object [] { "Shelf" });
            Assert.Equal ("A4 Sheet", labels.GetProperty ("SheetName").GetValue (stored));
            Assert.Equal (296, labels.GetProperty ("PixelWidth").GetValue (stored));
        }
    }
}
