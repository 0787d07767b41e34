/*
 * Shows a recipe's product image, product name and a table of ingredients with quantity and unit,
 * all sized by the kitchen display font setting. The constructor stores the recipe and language
 * code before Initialize, because InitializeForm and InitializeFormStrings read both.
 * InitializeForm loads the glade form and adds the first product's image if the cache has one. It
 * then builds the text inside a TranslationContext for the language code. When that code is blank,
 * names and units come straight from the recipe details; otherwise they are looked up per item in
 * the localization sets.
 */
using System;
using System.Linq;
using Glade;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation;
using Item = Warehouse.Business.Entities.Item;

internal sealed class RecipePreviewDialog : DialogBase
{
    #region Fields

    [Widget] private Dialog dlgRecipePreview;
    [Widget] private Button btnClose;
    [Widget] private Alignment algImage;
    [Widget] private Label lblRecipeForValue;
    [Widget] private Table tblIngredients;
    private readonly String _languageCode;
    /// <summary>
    /// Only DetailsProd[0] and the DetailsMat entries are read; at least one product detail is
    /// required, since both the indexer and First throw on an empty list.
    /// </summary>
    private readonly ComplexRecipe _complexRecipeDetaisl;

    #endregion Fields

    #region Constructors

    public RecipePreviewDialog(ComplexRecipe complexRecipeDetaisl, string languageCode)
    {
        _complexRecipeDetaisl = complexRecipeDetaisl;
        _languageCode = languageCode;
        Initialize();
    }

    #endregion Constructors

    #region Destructors

    //No-Unmanaged-Resources: No need for destructor. 

    #endregion Destructors

    #region Properties

    public override Dialog DialogControl => dlgRecipePreview;
    protected override bool SaveDialogSettings => false;

    #endregion Properties

    #region Methods

    protected override void InitializeForm()
    {
        ComponentHelper.LoadLocalGlade(this, "RecipePreview.glade", "dlgRecipePreview");

        dlgRecipePreview.Icon = FormHelper.LoadImage("Icons.16x16.domino.ico").Pixbuf;

        btnClose.SetChildImage(FormHelper.LoadImage("Icons.16x16.dialog_cancel.png"));

        // The Close button answers Close, not Cancel.
        btnClose.Clicked += delegate { dlgRecipePreview.Respond(ResponseType.Close); };

        base.InitializeForm();

        // Without a cached image, the image area is neither filled nor shown.
        ItemImage image = ItemImage.Cache.Get(_complexRecipeDetaisl.DetailsProd[0].ItemId);

        if (image != null)
        {
            ImageEventBox imageBox = new ImageEventBox(image);
            imageBox.Show();
            algImage.Add(imageBox);
            algImage.Show();

            // Image height grows with the font setting: 1 to 4 map to 70, 130, 185 and 240 pixels,
            // and any other value to 300.
            switch (KitchenDisplayConfig.Addin.FontSize)
            {
                case 1:  algImage.HeightRequest = 70;  break;
                case 2:  algImage.HeightRequest = 130; break;
                case 3:  algImage.HeightRequest = 185; break;
                case 4:  algImage.HeightRequest = 240; break;
                default: algImage.HeightRequest = 300; break;
            }

            Gdk.Pixbuf picture = image.Data.LoadGtkImage().Pixbuf;
            // Width keeps the picture's aspect ratio inside the box padding; with height 130,
            // paddings of 5 and a 400x200 picture, width = 2*5 + (130-10)*400/200 = 250, rounded
            // up.
            algImage.WidthRequest = (int)Math.Ceiling(2 * imageBox.GetHorizontalPadding() + (double)(algImage.HeightRequest - 2 * imageBox.GetVerticalPadding()) * (double)picture.Width / picture.Height);

        }

        // Translator strings requested inside this block use the recipe's language code, and
        // disposing the context right after limits it to these strings.
        using (var ctx = new TranslationContext(_languageCode))
        {
            InitializeFormStrings();
        }
    }

    protected override void InitializeFormStrings()
    {
        base.InitializeFormStrings();

        dlgRecipePreview.Title = Translator.GetString("Recipe Preview");

        // A non-blank language code switches both the title and every ingredient to localized
        // names taken through the item cache and its localization set.
        if (!string.IsNullOrWhiteSpace(_languageCode))
        {
            // The title names the first product's item.
            Item itemDetails = Item.Cache.GetById(_complexRecipeDetaisl.DetailsProd.Select(t => t.ItemId).First());
            LocalizationSet localization = LocalizationSet.Cache.GetForEntity<Item>(itemDetails.Id);
            lblRecipeForValue.Markup = ApearanceStyle().GetMarkup(localization.GetLocalizedPropertyValue(itemDetails, () => itemDetails.Name2, _languageCode));
        }
        else
        {
            lblRecipeForValue.Markup = ApearanceStyle().GetMarkup(_complexRecipeDetaisl.DetailsProd.Select(t => t.ItemName).First());
        }

        PangoStyle IngredientApearanceStyle = GetIngredientApearanceStyle();

        // Each ingredient fills one table row i with three cells: name, quantity and unit.
        for (int i = 0; i < _complexRecipeDetaisl.DetailsMat.Count; i++)
        {
            ComplexRecipeDetail ingredientDetails = _complexRecipeDetaisl.DetailsMat[i];
            string itemName, mUnitName;

            if (!string.IsNullOrWhiteSpace(_languageCode))
            {
                Item itemDetails = Item.Cache.GetById(ingredientDetails.ItemId);
                LocalizationSet localization = LocalizationSet.Cache.GetForEntity<Item>(itemDetails.Id);
                itemName = localization.GetLocalizedPropertyValue(itemDetails, () => itemDetails.Name2, _languageCode);
                // The unit comes from the item's MUnit localization, with the detail's own unit
                // name passed as the suggested value.
                mUnitName = localization.GetSuggestedPropertyValue(() => itemDetails.MUnit, ingredientDetails.MUnitName, _languageCode);
            }
            else
            {
                itemName = ingredientDetails.ItemName;
                mUnitName = ingredientDetails.MUnitName;
            }

            // Attach takes the left, right, top and bottom cell edges; only the name column
            // expands horizontally, while the quantity and unit columns keep their natural width.
            tblIngredients.Attach(new Label
            {
                Markup = IngredientApearanceStyle.GetMarkup(itemName),
                Xalign = 0f
            }, 0, 1, (uint)i, (uint)i + 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 0);

            tblIngredients.Attach(new Label
            {
                Markup = IngredientApearanceStyle.GetMarkup(ingredientDetails.Quantity.ToString()),
                Xalign = 0f
            }, 1, 2, (uint)i, (uint)i + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);

            tblIngredients.Attach(new Label
            {
                Markup = IngredientApearanceStyle.GetMarkup(mUnitName),
                Xalign = 0f
            }, 2, 3, (uint)i, (uint)i + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
        }

        // ShowAll is needed because newly created Gtk labels are hidden.
        tblIngredients.ShowAll();

        btnClose.SetChildLabelText(Translator.GetString("Close"));
    }

    /// <summary>
    /// Title style grows one size step per FontSize value, from Small (not bold) at 1 to XXLarge
    /// for any value outside 1 to 4.
    /// </summary>
    private static PangoStyle ApearanceStyle()
    {
        switch (KitchenDisplayConfig.Addin.FontSize)
        {
            case 1:
                return new PangoStyle
                {
                    Size = PangoStyle.TextSize.Small,
                };
            case 2:
                return new PangoStyle
                {
                    Size = PangoStyle.TextSize.Medium,
                    Bold = true
                };
            case 3:
                return new PangoStyle
                {
                    Size = PangoStyle.TextSize.Large,
                    Bold = true
                };
            case 4:
                return new PangoStyle
                {
                    Size = PangoStyle.TextSize.XLarge,
                    Bold = true
                };
            default:
                return new PangoStyle
                {
                    Size = PangoStyle.TextSize.XXLarge,
                    Bold = true
                };
        }

    }

    /// <summary>
    /// Ingredient style sits one size below the title for every setting except 1, where both are
    /// Small and not bold.
    /// </summary>
    private static PangoStyle GetIngredientApearanceStyle()
    {
        switch (KitchenDisplayConfig.Addin.FontSize)
        {
            case 1:
                return new PangoStyle
                {
                    Size = PangoStyle.TextSize.Small,
                };
            case 2:
                return new PangoStyle
                {
                    Size = PangoStyle.TextSize.Small,
                    Bold = true
                };
            case 3:
                return new PangoStyle
                {
                    Size = PangoStyle.TextSize.Medium,
                    Bold = true
                };
            case 4:
                return new PangoStyle
                {
                    Size = PangoStyle.TextSize.Large,
                    Bold = true
                };
            default:
                return new PangoStyle
                {
                    Size = PangoStyle.TextSize.XLarge,
                    Bold = true
                };
        }

    }

    #endregion Methods
}
