/*
 * Shows one image, given as raw bytes, in a dialog with an italic description underneath and a
 * Close button. The constructor stores the description before calling Initialize and afterwards
 * places the picture into the loaded layout as a disabled image button, so clicking it does
 * nothing.
 */
using System;
using Glade;
using Warehouse.AdvancedOperations.Editors;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Gtk;

namespace Warehouse.Widgets.Dialogs
{
    public class ImageViewer : DialogBase
    {
        private readonly string description;
        private readonly Image image;

        [Widget] private Dialog dlgImageViewer;
        [Widget] private Alignment algImage;
        [Widget] private Alignment algDescription;
        [Widget] private Button btnClose;

        public ImageViewer(byte[] imageData, string description)
        {
            this.description = description;
            image = imageData.LoadGtkImage();
            Initialize();

            // Made insensitive so the picture cannot be clicked, and drawn without a rounded
            // border.
            var imageBtn = new ImageButtonWidget(imageData, 0, false);
            imageBtn.Sensitive = false;
            imageBtn.RoundBorder = false;
            algImage.Add(imageBtn);
        }

        public override string HelpFile
        {
            get { return "Image_Viewer"; }
        }

        public override Dialog DialogControl
        {
            get { return dlgImageViewer; }
        }

        protected override void InitializeForm()
        {
            this.LoadLocalGlade("ImageViewer");

            btnClose.SetChildImage(FormHelper.LoadImage("Close"));
            dlgImageViewer.Icon = FormHelper.LoadImage("OK").Pixbuf;

            base.InitializeForm();
            InitializeFormStrings();
        }

        protected override void InitializeFormStrings()
        {
            base.InitializeFormStrings();
            // A wrapping label, so a long description breaks across lines instead of widening the
            // dialog.
            var desc = new WrapLabel() { Markup = new PangoStyle() { Italic = true, Text = description } };
            desc.Show();
            algDescription.Add(desc);

            btnClose.SetChildLabelText(Translator.GetString("Close"));
            dlgImageViewer.Title = Translator.GetString("Image viewer");
        }

        private void btnClose_Clicked(object sender, EventArgs e)
        {
            // Responding with Close ends the caller's Run call.
            dlgImageViewer.Respond(ResponseType.Close);
        }
    }
}
