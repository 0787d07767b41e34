/*
 * Lets the user choose whether an item shows no image, the default image, one custom image or a
 * slide show of up to nine images, and edits the stored images behind those choices.
 * InitializeForm reads the CustomConfig records for the category, profile and key: the record with
 * an empty sub-key is the custom image, and records with sub-keys "0" to "8" are slides. Adding,
 * replacing and removing images change only in-memory state, with changed records collected for
 * saving and removed stored records collected by id for deletion. Save applies both, falls back to
 * another state if the chosen one has no image, and closes the dialog with Ok.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Glade;
using Warehouse.AdvancedOperations.Editors;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Gtk;

namespace Warehouse.Widgets.Dialogs
{
    public class ImageCustomization : DialogBase
    {
        /// <summary>
        /// Category, profile and key select the stored records and are copied onto every record
        /// this dialog creates.
        /// </summary>
        private readonly string _category;
        private readonly string _profile;
        private readonly string _key;
        /// <summary>
        /// Starting state, used only to pick the radio button that is active when the form opens.
        /// </summary>
        private readonly CustomizableImageState _imageState;
        /// <summary>
        /// Ids of stored records to delete on Save; a record whose id is here is drawn as an empty
        /// slot even though it is still held in memory.
        /// </summary>
        private readonly HashSet<long> _imagesIdToDelete = new HashSet<long>();
        /// <summary>
        /// Records to commit on Save; being a set, a record changed several times is committed
        /// once.
        /// </summary>
        private readonly HashSet<CustomConfig> _dataToSave = new HashSet<CustomConfig>();
        /// <summary>
        /// Stamped onto new records only; loaded records keep their own value.
        /// </summary>
        private readonly long? _workstationId;
        /// <summary>
        /// Both delegates are handed to every empty image picker so that it can read and update the
        /// last folder used.
        /// </summary>
        private readonly Func<string> _getLastChooseItemImageFolder;
        private readonly Action<string> _setLastChooseItemImageFolder;
        private readonly bool _allowDefault;
        private readonly bool _allowSlideShow;
        /// <summary>
        /// Starting speed in milliseconds, preselected in the speed combo and added to its presets
        /// when it is not one of them.
        /// </summary>
        private readonly int _slideShowSpeed;
        private readonly SlideShowEffect _slideShowEffect;
        /// <summary>
        /// Without it the slide show settings are shown but disabled, with a warning label.
        /// </summary>
        private readonly bool _hasProLicense;

        /// <summary>
        /// Index i of this array and of _btnCustomRemove belongs to slide slot i, the same index
        /// used in _customImages.
        /// </summary>
        private Alignment[] _algCustomImages;
        private Button[] _btnCustomRemove;
        /// <summary>
        /// Always nine entries once loaded, one per slot, with null for an empty slot.
        /// </summary>
        private List<CustomConfig> _customImages;
        /// <summary>
        /// Null when there is no custom image; a stored record marked for deletion stays here so
        /// that adding a new image can reuse it.
        /// </summary>
        private CustomConfig _itemImage;

        #region Form Fields

        [Widget] private Dialog dlgImageCustomization;
        [Widget] private RadioButton rbnNone;
        [Widget] private RadioButton rbnDefault;
        [Widget] private RadioButton rbnCustom;
        [Widget] private Button btnRemoveCustom;
        [Widget] private RadioButton rbnSlideShow;
        [Widget] private Alignment algImage;
        [Widget] private Label lblImageHeightGuard;
        [Widget] private Label lblLicenseWarning;
        [Widget] private Table tblSlideShow;
        [Widget] private Alignment algSlide1;
        [Widget] private Button btnSlide1;
        [Widget] private Alignment algSlide2;
        [Widget] private Button btnSlide2;
        [Widget] private Alignment algSlide3;
        [Widget] private Button btnSlide3;
        [Widget] private Alignment algSlide4;
        [Widget] private Button btnSlide4;
        [Widget] private Alignment algSlide5;
        [Widget] private Button btnSlide5;
        [Widget] private Alignment algSlide6;
        [Widget] private Button btnSlide6;
        [Widget] private Alignment algSlide7;
        [Widget] private Button btnSlide7;
        [Widget] private Alignment algSlide8;
        [Widget] private Button btnSlide8;
        [Widget] private Alignment algSlide9;
        [Widget] private Button btnSlide9;
        [Widget] private Label lblSlideShowSpeed;
        [Widget] private ComboBox cboSlideShowSpeed;
        [Widget] private Label lblSlideShowEffect;
        [Widget] private ComboBox cboSlideShowEffect;
        [Widget] private Button btnOK;
        [Widget] private Button btnCancel;

        public ImageCustomization(string category, string profile, string key, CustomizableImageState imageState, long? workstationId, Func<string> getLastChooseItemImageFolder, Action<string> setLastChooseItemImageFolder, bool allowDefault = true, bool allowSlideShow = false, int slideShowSpeed = 5000, SlideShowEffect slideShowEffect = SlideShowEffect.None, bool hasProLicense = false)
        {
            _category = category;
            _profile = profile;
            _key = key;
            _imageState = imageState;
            _workstationId = workstationId;
            _getLastChooseItemImageFolder = getLastChooseItemImageFolder;
            _setLastChooseItemImageFolder = setLastChooseItemImageFolder;
            _allowDefault = allowDefault;
            _allowSlideShow = allowSlideShow;
            _slideShowSpeed = slideShowSpeed;
            _slideShowEffect = slideShowEffect;
            _hasProLicense = hasProLicense;

            Initialize();
        }

        public override Dialog DialogControl
        {
            get { return dlgImageCustomization; }
        }

        protected override bool SaveDialogSettings
        {
            get { return false; }
        }

        /// <summary>
        /// Read from the radio buttons, not from _imageState, so it reflects the user's choice and
        /// any fallback Save applied; Custom is the result when none of the other three is active.
        /// </summary>
        public CustomizableImageState ImageState
        {
            get
            {
                if (rbnNone.Active)
                    return CustomizableImageState.None;
                if (rbnDefault.Active)
                    return CustomizableImageState.Default;
                if (rbnSlideShow.Active)
                    return CustomizableImageState.SlideShow;
                return CustomizableImageState.Custom;
            }
        }

        /// <summary>
        /// Key of the selected speed entry, in milliseconds.
        /// </summary>
        public int SlideShowSpeed
        {
            get { return (int)cboSlideShowSpeed.GetSelectedValue(); }
        }

        public SlideShowEffect SlideShowEffect
        {
            get { return (SlideShowEffect)cboSlideShowEffect.GetSelectedValue(); }
        }

        /// <summary>
        /// Loads the layout and the stored images: the one with no sub-key is the custom image, the
        /// ones whose sub-key is a slot number are the slides.
        /// </summary>
        protected override void InitializeForm()
        {
            this.LoadLocalGlade("ImageCustomization");
            base.InitializeForm();

            // The nine slot widgets are gathered into arrays so that slot logic can work by index.
            _algCustomImages = new[] { algSlide1, algSlide2, algSlide3, algSlide4, algSlide5, algSlide6, algSlide7, algSlide8, algSlide9 };
            _btnCustomRemove = new[] { btnSlide1, btnSlide2, btnSlide3, btnSlide4, btnSlide5, btnSlide6, btnSlide7, btnSlide8, btnSlide9 };
            for (int i = 0; i < _btnCustomRemove.Length; i++)
            {
                // The loop variable is shared across iterations, so each handler captures its own
                // copy; otherwise every button would remove the slot at the final value of i.
                var position = i;
                _btnCustomRemove[i].Clicked += (o, args) => RemoveSlide(position);
            }

            List<CustomConfig> stored = CustomConfig.Get(_category, _profile, _key);
            // If several records share a sub-key, only the first one is used.
            _itemImage = stored.FirstOrDefault(c => c.SubKey == string.Empty);
            // For each slot index 0 to 8 this takes the record whose sub-key is that number, or
            // null, giving exactly nine entries.
            _customImages = Enumerable.Range(0, _algCustomImages.Length)
                .Select(i => stored.FirstOrDefault(c => c.SubKey == i.ToString())).ToList();

            // Union drops a duplicate and OrderBy keeps the list sorted: a speed of 5000 leaves
            // the five presets, while 7000 adds a sixth entry between 5000 and 10000, labelled 7
            // seconds.
            cboSlideShowSpeed.Load(new[] { 3000, 5000, 10000, 15000, 30000 }.Union(new[] { _slideShowSpeed }).OrderBy(ms => ms)
                .Select(ms => new KeyValuePair<int, string>(ms, string.Format(Translator.GetString("{0} seconds"), ms / 1000d))).ToList(),
                "Key", "Value", _slideShowSpeed);
            cboSlideShowEffect.Load(new[] {
                new KeyValuePair<SlideShowEffect, string>(SlideShowEffect.None, Translator.GetString("None")),
                new KeyValuePair<SlideShowEffect, string>(SlideShowEffect.CrossFade, Translator.GetString("Cross fade")),
                new KeyValuePair<SlideShowEffect, string>(SlideShowEffect.FadeOutFadeIn, Translator.GetString("Fade out, fade in"))
            }, "Key", "Value", _slideShowEffect);

            rbnDefault.Visible = _allowDefault;
            rbnSlideShow.Visible = _allowSlideShow;
            // Custom and any other value fall to the default branch and select the custom radio
            // button.
            switch (_imageState)
            {
                case CustomizableImageState.None:
                    rbnNone.Active = true;
                    break;
                case CustomizableImageState.Default:
                    rbnDefault.Active = true;
                    break;
                case CustomizableImageState.SlideShow:
                    rbnSlideShow.Active = true;
                    break;
                default:
                    rbnCustom.Active = true;
                    break;
            }

            // Widgets are built before the visibility handlers run, and the handlers are called
            // directly with a null sender to match the starting radio button.
            AddCustomImage();
            RenderSlides();
            ManagementButtons(null, EventArgs.Empty);
            ManagementSlideShow(null, EventArgs.Empty);
            InitializeFormStrings();
        }

        protected override void InitializeFormStrings()
        {
            base.InitializeFormStrings();

            dlgImageCustomization.Title = Translator.GetString("Image customization");
            rbnNone.Label = Translator.GetString("None").GetUnderscoreString();
            rbnDefault.Label = Translator.GetString("Default").GetUnderscoreString();
            rbnCustom.Label = Translator.GetString("Custom").GetUnderscoreString();
            btnRemoveCustom.SetChildLabelText(new PangoStyle { Color = Colors.DarkBlue, Underline = true, Text = Translator.GetString("Remove") }, true);
            rbnSlideShow.Label = Translator.GetString("Slide Show");
            lblLicenseWarning.SetText(Translator.GetString("\n\nSlideshow feature requires Warehouse POS Professional license"));
            lblSlideShowSpeed.SetText(Translator.GetString("Slideshow speed:"));
            lblSlideShowEffect.SetText(Translator.GetString("Slideshow effect:"));
            btnOK.SetChildLabelText(Translator.GetString("Save and Close"));
            btnCancel.SetChildLabelText(Translator.GetString("Cancel"));
        }

        /// <summary>
        /// Rebuilds the single custom-image area: an empty picker when there is no image or it is
        /// marked for deletion, otherwise a button showing the image that opens a viewer when
        /// clicked and accepts a replacement file; the Remove link is visible only in the second
        /// case.
        /// </summary>
        private void AddCustomImage()
        {
            this.algImage.DestroyChild();
            ImageButtonWidget imageButton;
            if (this._itemImage == null || this._imagesIdToDelete.Contains(this._itemImage.Id))
            {
                ImageButtonEmptyWidget imageButton1 = new ImageButtonEmptyWidget(0, this._getLastChooseItemImageFolder, this._setLastChooseItemImageFolder);
                imageButton1.ImageAdded += new EventHandler<ImageSelectedArgs>(this._imageButton_ImageAdded);
                this.algImage.Add(imageButton1);
                this.btnRemoveCustom.Visible = false;
                return;
            }
            imageButton = new ImageButtonWidget(this._itemImage.Data, 0, false);
            imageButton.ImageSelected += delegate (object o, ImageSelectedArgs args)
            {
                // The viewer is disposed as soon as its modal run returns.
                using (ImageViewer imageViewer = new ImageViewer(this._itemImage.Data, string.Empty))
                {
                    imageViewer.Run();
                }
            };
            imageButton.ImageAdded += new EventHandler<ImageSelectedArgs>(this._imageButton_ImageAdded);
            this.algImage.Add(imageButton);
            this.btnRemoveCustom.Visible = true;
        }

        /// <summary>
        /// Handles a file chosen for the custom image; if it cannot be loaded as an image with a
        /// pixbuf, an error is shown and nothing changes.
        /// </summary>
        private void _imageButton_ImageAdded(object sender, ImageSelectedArgs e)
        {
            Image img;
            try
            {
                img = CairoExtensions.LoadGtkImage(e.FilePath);
                if (img.Pixbuf == null)
                    throw new NullReferenceException("Error converting file: " + e.FilePath);
            }
            catch (Exception ex)
            {
                MessageError.ShowDialog(string.Format(Translator.GetString("Can't convert file {0} to image, it may be invalid or not an image at all"), e.FilePath),
                    ErrorSeverity.Error, ex,
                    MessageButtons.OK);
                return;
            }
            ItemImage entityImage = new ItemImage();
            // Conversion goes through an ItemImage only to obtain the format and data bytes copied
            // onto the config record below.
            CairoExtensions.LoadFromImage(entityImage, img, false, e.FilePath);

            // A new record gets an empty sub-key, which marks it as the custom image; a stored
            // record that was marked for deletion is unmarked so the new image overwrites the same
            // record instead.
            if (_itemImage == null)
                _itemImage = new CustomConfig { Category = _category, Profile = _profile, Key = _key, SubKey = string.Empty, WorkstationId = _workstationId };
            else if (_itemImage.Id > 0)
                _imagesIdToDelete.Remove(_itemImage.Id);

            _itemImage.Format = entityImage.Format;
            _itemImage.Data = entityImage.Data;
            _dataToSave.Add(_itemImage);

            // Redraws so the area switches from the empty picker to the image.
            AddCustomImage();
        }

        /// <summary>
        /// Rebuilds all nine slide slots from _customImages. A filled slot can be viewed, replaced
        /// or removed; an empty slot is enabled only when it directly follows the last filled slot
        /// seen so far, so slides are added in order. With slots 0 and 1 filled, slot 2 is enabled
        /// and slots 3 to 8 are disabled.
        /// </summary>
        private void RenderSlides()
        {
            int lastImagePosition = -1;
            for (int i = 0; i < _algCustomImages.Length; i++)
            {
                // Copied so each slot's handlers keep their own index.
                var j = i;
                Alignment alignment = _algCustomImages[i];
                alignment.DestroyChild();
                var customImage = _customImages[i];

                if (customImage != null && !_imagesIdToDelete.Contains(customImage.Id))
                {
                    var imageButton = new ImageButtonWidget(customImage.Data, 0, false);
                    imageButton.ImageSelected += delegate (object o, ImageSelectedArgs args)
                    {
                        using (var imageViewer = new ImageViewer(customImage.Data, string.Empty))
                        {
                            imageViewer.Run();
                        }
                    };
                    imageButton.ImageAdded += delegate (object o, ImageSelectedArgs args)
                    {
                        AddSlide(args.FilePath, j);
                    };
                    alignment.Add(imageButton);
                    _btnCustomRemove[i].Visible = true;
                    lastImagePosition = i;
                }

                else
                {
                    var imageButton = new ImageButtonEmptyWidget(0, _getLastChooseItemImageFolder, _setLastChooseItemImageFolder);
                    imageButton.ImageAdded += (o, args) => AddSlide(args.FilePath, j);
                    imageButton.Sensitive = i == lastImagePosition + 1;
                    alignment.Add(imageButton);
                    _btnCustomRemove[i].Visible = false;
                }
            }
        }

        /// <summary>
        /// Loads the chosen file into the given slot, reusing the slot's record if it has one or
        /// creating a record whose sub-key is the slot number; a file that does not load as an
        /// image shows an error and changes nothing.
        /// </summary>
        private void AddSlide(string filePath, int slotNumber)
        {
            Image img;
            try
            {
                img = CairoExtensions.LoadGtkImage(filePath);
                if (img.Pixbuf == null)
                    throw new NullReferenceException("Error converting file: " + filePath);
            }
            catch (Exception ex)
            {
                MessageError.ShowDialog(string.Format(Translator.GetString("Can't convert file {0} to image, it may be invalid or not an image at all"), filePath),
                    ErrorSeverity.Error, ex,
                    MessageButtons.OK);
                return;
            }

            ItemImage itemImage = new ItemImage();
            CairoExtensions.LoadFromImage(itemImage, img, false, filePath);

            var customConfig = _customImages[slotNumber];

            if (customConfig == null)
            {
                customConfig = new CustomConfig { Category = _category, Profile = _profile, Key = _key, SubKey = slotNumber.ToString(), WorkstationId = _workstationId };
            }

            customConfig.Format = itemImage.Format;
            customConfig.Data = itemImage.Data;
            _customImages[slotNumber] = customConfig;
            _dataToSave.Add(customConfig);

            // Redraws so the filled slot shows its image and the next empty slot becomes enabled.
            RenderSlides();
        }

        /// <summary>
        /// Called only from a slot's remove button, which RenderSlides shows only for filled slots,
        /// so the entry here is not null.
        /// </summary>
        private void RemoveSlide(int position)
        {
            var customConfig = _customImages[position];

            // Only a record that already exists in storage (positive id) needs deleting; an
            // unsaved one is simply dropped.
            if (customConfig.Id > 0)
                _imagesIdToDelete.Add(customConfig.Id);

            _dataToSave.Remove(customConfig);

            // Removing and appending null shifts later slides down by one and keeps the list at
            // nine entries.
            _customImages.RemoveAt(position);
            _customImages.Add(null);

            // Renumbers the shifted records so their sub-keys match their new slots, stopping at
            // the first empty slot. Removing slot 1 of three moves the old slot 2 record to index
            // 1 with sub-key "1" and queues it for saving. The bound of 8 reaches every shifted
            // record because index 8 always holds the appended null.
            for (int i = position; i < 8; i++)
            {
                var image = _customImages[i];
                if (image == null)
                    break;

                image.SubKey = i.ToString();
                _dataToSave.Add(image);
            }

            RenderSlides();
        }
        #endregion

        #region Event Handler
        /// <summary>
        /// The custom image area and its height label are shown only while Custom is selected.
        /// </summary>
        private void ManagementButtons(object o, EventArgs args)
        {
            this.algImage.Visible = this.rbnCustom.Active;
            this.lblImageHeightGuard.Visible = this.rbnCustom.Active;
        }

        /// <summary>
        /// The license decides whether the slide show settings can be used, and the Slide Show
        /// radio button decides whether they are visible.
        /// </summary>
        private void ManagementSlideShow(object o, EventArgs args)
        {
            if (_hasProLicense)
            {
                this.tblSlideShow.Sensitive = true;
                this.lblLicenseWarning.Visible = false;
            }
            else
            {
                this.tblSlideShow.Sensitive = false;
                this.lblLicenseWarning.Visible = true;
            }

            this.tblSlideShow.Visible = this.rbnSlideShow.Active;
        }

        /// <summary>
        /// Drops any pending save of the custom image. A stored record is kept but marked for
        /// deletion so a later add can reuse it, and an unsaved record is discarded.
        /// </summary>
        private void RemoveCustomImage(object sender, EventArgs e)
        {
            this._dataToSave.Remove(this._itemImage);
            if (_itemImage?.Id > 0)
                this._imagesIdToDelete.Add(this._itemImage.Id);
            else
                this._itemImage = null;

            AddCustomImage();
        }

        /// <summary>
        /// Deletions run before commits, so a renumbered slide is never stored alongside the
        /// deleted record whose sub-key it took.
        /// </summary>
        private void Save(object sender, EventArgs e)
        {
            foreach (var imageId in _imagesIdToDelete)
            {
                CustomConfig.Delete(imageId);
                // A deleted custom image leaves no image, so the fallback below applies.
                if (_itemImage?.Id == imageId)
                    _itemImage = null;
            }

            // Both pending sets are cleared after use, so nothing is applied twice.
            _imagesIdToDelete.Clear();

            foreach (var toSave in _dataToSave)
            {
                toSave.CommitChanges();
            }

            _dataToSave.Clear();

            // A state with nothing to show is replaced: Custom without an image, or Slide Show
            // with slot 0 empty, becomes Default when allowed and None otherwise; since ImageState
            // reads the radio buttons, the caller sees the replaced state.
            if (ImageState == CustomizableImageState.Custom && _itemImage == null)
            {
                if (_allowDefault)
                    this.rbnDefault.Active = true;
                else
                    this.rbnNone.Active = true;
            }

            else if (ImageState == CustomizableImageState.SlideShow && _customImages[0] == null)
            {
                if (_allowDefault)
                    this.rbnDefault.Active = true;
                else
                    this.rbnNone.Active = true;
            }

            dlgImageCustomization.Respond(ResponseType.Ok);
        }

        private void Cancel_Button(object sender, EventArgs e)
        {
            // Nothing is deleted or committed; the pending changes end with the dialog.
            dlgImageCustomization.Respond(ResponseType.Cancel);
        }
        #endregion
    }
}
