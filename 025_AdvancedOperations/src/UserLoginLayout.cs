/*
 * Draws and lays out a full-screen login screen: background colour and image, up to three
 * decorative images, a rounded login panel holding a user selector, password entry, optional
 * message and version lines, a pinpad, an error overlay and a loading panel. The constructor picks
 * every visual from the dark or light theme of FullscreenSettingsAddin and wires pinpad presses to
 * handler lists that callers fill through the Add/Remove methods. OnSizeAllocated recomputes
 * positions only when the size changes, choosing a portrait layout when width is less than height
 * and a landscape layout otherwise. OnDraw paints the parts in a fixed back-to-front order and
 * then enables or disables the selector and pinpad depending on whether the error or loading
 * overlay is showing.
 */
using System;
using System.Collections.Generic;
using Cairo;
using Gdk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Geometry;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Widgets;
using Warehouse.Widgets.CustomDraw;
using PointD = Warehouse.Business.Geometry.PointD;
using Color = Cairo.Color;
using Rectangle = Gdk.Rectangle;

/// <summary>
/// Componente para autenticação e seleção do usuário em telas.
/// </summary>
internal sealed class UserLoginLayout : LayoutBase
{
    /// <summary>
    /// Cor de fundo da tela.
    /// </summary>
    private readonly Color colorBackground;

    /// <summary>
    /// Fundo da tela.
    /// </summary>
    private readonly Pixbuf imageBackground;

    /// <summary>
    /// Imagem superior.
    /// </summary>
    private readonly ResizeableImage imageUpper;

    /// <summary>
    /// Imagem central.
    /// </summary>
    private readonly ResizeableImage imageCenter;

    /// <summary>
    /// Imagem inferior.
    /// </summary>
    private readonly ResizeableImage imageLower;

    /// <summary>
    /// Fundo arredondado da tela de login.
    /// </summary>
    private readonly RoundedBackground rndLogin;

    /// <summary>
    /// Painel de seleção de usuário.
    /// </summary>
    private readonly UserSelectorWidget userSelectPanel;

    /// <summary>
    /// Texto de mensagem de login.
    /// </summary>
    private readonly TextMessage txtLoginMessage;

    /// <summary>
    /// Texto da versão.
    /// </summary>
    private readonly TextMessage txtVersion;

    /// <summary>
    /// Painel de entradas e Pinpad de login.
    /// </summary>
    private readonly Pinpad pinpad;

    /// <summary>
    /// Texto de erro.
    /// </summary>
    private readonly RoundedError rndError;

    /// <summary>
    /// Mensagem de carregamento ao logar usuários
    /// </summary>
    private readonly UserPagedLayoutDialog loadingMessagePanel;

    /// <summary>
    /// Ponto de referencia para a imagem de fundo.
    /// </summary>
    private PointD backgroundPoint;

    /// <summary>
    /// Determina que a imagem de background exista.
    /// </summary>
    private bool existBackgroundImage;

    /// <summary>
    /// Determina que a imagem DE cima exista.
    /// </summary>
    private bool existImageUpper;

    /// <summary>
    /// Determina que a imagem DO meio exista.
    /// </summary>
    private bool existImageCenter;

    /// <summary>
    /// Determina que a imagem DE baixo exista.
    /// </summary>
    private bool existImageLower;

    /// <summary>
    /// Largura do widget no último size_allocate.
    /// </summary>
    private int widgetWidth;

    /// <summary>
    /// Altura do widget no último size_allocate.
    /// </summary>
    private int widgetHeight;

    /// <summary>
    /// Handler lists invoked by the pinpad's positive and negative buttons; they are read at press
    /// time, so handlers added after construction still receive presses.
    /// </summary>
    private EventHandler positivePressedEvent;
    private EventHandler negativePressedEvent;
    /// <summary>
    /// Shared by the pinpad (as its Entry) and the layout, so GetPassword and SetPassword work on
    /// the same text the pinpad edits.
    /// </summary>
    private readonly PasswordEntry passwordEntry;

    /// <summary>
    /// Ctor.
    /// </summary>
    /// <param name="isDark"></param>
    /// <param name="loginAction"></param>
    public UserLoginLayout(bool isDark, Warehouse.Presentation.Dialogs.UserLoginBase.LoginAction loginAction)
        : base(false)
    {
        var config = FullscreenSettingsAddin.Addin;

        // Every visual element has a dark and a light variant; isDark picks one set for the life
        // of this layout.
        colorBackground = isDark ? config.GetDarkBackgroundColor() : config.GetLightBackgroundColor();
        imageBackground = isDark ? config.GetDarkBackgroundImage() : config.GetLightBackgroundImage();
        imageUpper = isDark ? config.CreateDarkUpperImage(this) : config.CreateLightUpperImage(this);
        imageCenter = isDark ? config.CreateDarkCentralImage(this) : config.CreateLightCentralImage(this);
        imageLower = isDark ? config.CreateDarkLowerImage(this) : config.CreateLightLowerImage(this);
        rndLogin = isDark ? config.CreateRoundedBackground(this) : config.CreateTranslucentBackground(this);

        userSelectPanel = new UserSelectorWidget(this);

        loadingMessagePanel = new UserPagedLayoutDialog(this, userSelectPanel)
        {
            Visible = false
        };

        // Picking a user raises the loading overlay, except when the login only permits an
        // operation; while it is visible OnDraw disables input.
        userSelectPanel.AddSelectionChangedHandler((sender, e) =>
        {
            if (loginAction != Warehouse.Presentation.Dialogs.UserLoginBase.LoginAction.PermitOperation)
            {
                loadingMessagePanel.Visible = true;
            }
        });

        passwordEntry = new PasswordEntry(this);

        txtLoginMessage = new TextMessage(this, null)
        {
            Visible = false
        };

        // Only the first provider that reports a message is used; the loop stops there, and with
        // none the message line stays hidden and empty.
        foreach (var provider in Mono.Addins.AddinManager.GetExtensionObjects<Warehouse.Presentation.Dialogs.IUserLoginMessageProvider>("/Warehouse/Forms/MessageBoard"))
        {
            string msg;
            ErrorSeverity severity;
            if (provider.TryGetMessage(out msg, out severity))
            {
                txtLoginMessage.Text = msg;
                txtLoginMessage.MessageSeverity = severity;
                txtLoginMessage.Visible = true;

                break;
            }
        }

        // The layout code only positions the error box; it stays hidden until ShowError.
        rndError = new RoundedError(this, -1);

        txtVersion = new TextMessage(this, null)
        {
            MessageSeverity = ErrorSeverity.None,
            Visible = false
        };

        var showVersion = isDark ? config.DarkFullscreenShowVersion : config.LightFullscreenShowVersion;
        if (showVersion)
        {
            // The text ends in the version number, and its non-blank value is what makes the
            // layout reserve space for the version line.
            txtVersion.Text = DataHelper.ProductFullName + " - " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            txtVersion.Visible = true;
        }

        pinpad = new Pinpad(this, Translator.GetString("password", null), null, -1, null, null, null, null)
        {
            Entry = passwordEntry
        };
        // The relay checks for null because no handler may have been added yet.
        pinpad.PositivePressed += (sender, e) =>
        {
            if (positivePressedEvent != null)
            {
                positivePressedEvent.Invoke(sender, e);
            }
        };
        pinpad.NegativePressed += (sender, e) =>
        {
            if (negativePressedEvent != null)
            {
                negativePressedEvent(sender, e);
            }
        };


        // The remaining statements only report usage: the chosen theme, and which background,
        // upper, central and lower visuals differ from their default state (custom image versus
        // colour).
        BusinessDomain.FeedbackProvider.TrackEvent("PDVtouch", isDark ? "full_dark" : "full_light", null);

        var background = isDark ? config.DarkFullscreenBackgroundColor : config.LightFullscreenBackgroundColor;
        var background_image = isDark ? config.DarkFullscreenBackgroundImage : config.LightFullscreenBackgroundImage;
        if (background != Warehouse.Widgets.CustomizableImageState.Default || background_image != Warehouse.Widgets.CustomizableImageState.Default)
        {
            BusinessDomain.FeedbackProvider.TrackEvent("PDVtouch", "full_bk_color_image", null);
        }

        var upper = isDark ? config.DarkFullscreenUpperImage : config.LightFullscreenUpperImage;
        if (upper != Warehouse.Widgets.CustomizableImageState.Default)
        {
            BusinessDomain.FeedbackProvider.TrackEvent("PDVtouch", upper == Warehouse.Widgets.CustomizableImageState.Custom ? "full_superior_image" : "full_superior_color", null);
        }

        var central = isDark ? config.DarkFullscreenCentralImage : config.LightFullscreenCentralImage;
        if (central != Warehouse.Widgets.CustomizableImageState.Default)
        {
            BusinessDomain.FeedbackProvider.TrackEvent("PDVtouch", central == Warehouse.Widgets.CustomizableImageState.Custom ? "full_central_image" : "full_central_color", null);
        }

        var lower = isDark ? config.DarkFullscreenLowerImage : config.LightFullscreenLowerImage;
        if (lower != Warehouse.Widgets.CustomizableImageState.Default)
        {
            BusinessDomain.FeedbackProvider.TrackEvent("PDVtouch", lower == Warehouse.Widgets.CustomizableImageState.Custom ? "full_inferior_image" : "full_inferior_color", null);
        }
    }

    public Pinpad GetPinpad()
    {
        return pinpad;
    }


    public void AddPositiveHandler(EventHandler eventHandler)
    {
        positivePressedEvent += eventHandler;
    }

    public void RemovePositiveHandler(EventHandler eventHandler)
    {
        positivePressedEvent -= eventHandler;
    }

    public void AddNegativeHandler(EventHandler eventHandler)
    {
        negativePressedEvent += eventHandler;
    }

    public void RemoveNegativeHandler(EventHandler eventHandler)
    {
        negativePressedEvent -= eventHandler;
    }

    public User GetSelectedUser()
    {
        return userSelectPanel.GetSelectedUser();
    }

    public string GetPassword()
    {
        return passwordEntry.Text;
    }

    public void SetPassword(string value)
    {
        // Ignored while the pinpad is hidden or disabled; Sensitive is updated in OnDraw, so this
        // follows the state at the last draw.
        if (pinpad.Visible && pinpad.Sensitive) passwordEntry.Text = value;
    }

    public bool IsErrorVisible()
    {
        return rndError.Visible;
    }

    protected override void OnSizeRequested(ref Gtk.Requisition requisition)
    {
        base.OnSizeRequested(ref requisition);
        
        // The base fills the requisition first and the rounded background then receives the same
        // requisition by reference.
        rndLogin.OnSizeRequested(ref requisition);
    }


    protected override void OnSizeAllocated(Rectangle allocation)
    {
        // Forward
        base.OnSizeAllocated(allocation);

        //--- Layout specific:
        var area = allocation;

        // Not enough space for useful widget.
        if (area.Width < 100 || area.Height < 100) return;

        #region Not specific
        // Layout runs only when the size actually changes, so later changes to the message or
        // version text are not placed until the next resize.
        if (area.Width == widgetWidth && area.Height == widgetHeight) return;

        widgetWidth = area.Width;
        widgetHeight = area.Height;

        // Example: area 800x600 with a 1024x768 image is smaller in both directions, so the image
        // is centred at (-112, -84); area 1280x720 is not narrower, so X = 0 and Y = 720 - 768 =
        // -48, aligning the image's bottom edge with the widget's.
        if (imageBackground != null)
        {
            // Abaixo utiliza-se a imagem como fundo. Calcula-se a posição de colocação
            if (area.Width < imageBackground.Width && area.Height < imageBackground.Height)
            {
                backgroundPoint.X = (area.Width - imageBackground.Width) / 2;
                backgroundPoint.Y = (area.Height - imageBackground.Height) / 2;
            }
            else
            {
                backgroundPoint.X = 0;
                backgroundPoint.Y = area.Height - imageBackground.Height;
            }

            existBackgroundImage = true;
        }
        #endregion

        // A square area counts as landscape.
        if (area.Width < area.Height)
        {
            UpdateLayoutPortrait(area);
        }
        else
        {
            UpdateLayoutLandscape(area);
        }

        // The loading overlay always covers the whole widget area.
        loadingMessagePanel.Allocation = area.GetRectangleD();


    }

    /// <summary>
    /// Atualiza as alocações to layout em layout de paisagem (largura maior que altura)
    /// </summary>
    /// <param name="area"></param>
    private void UpdateLayoutLandscape(Rectangle area)
    {
        // --- Principal:
        var halfWidth = area.Width / 2;

        // Imagem central na parte esquerda.
        if (imageCenter != null)
        {
            // Leaves 92 pixels above and below for the upper and lower images; e.g. at 1024x768,
            // halfWidth 512 gives the central image (30, 92, 452, 584).
            var hCenter = area.Height - 92 - 92;
            if (halfWidth - 60 > 10 && hCenter > 10)
            {
                imageCenter.Allocation = new RectangleD(30, (area.Height - hCenter) / 2, halfWidth - 60, hCenter);

                existImageCenter = true;
            }
            else
            {
                existImageCenter = false;
            }
        }

        // Imagem inferior na parte esquerda.
        if (imageLower != null)
        {
            // The lower and upper images need the same width test and a height over 184 (two
            // 92-pixel strips); otherwise they are flagged as absent and OnDraw skips them.
            if (halfWidth - 60 > 10 && area.Height > 184)
            {
                imageLower.Allocation = new RectangleD(30, area.Height - 92, halfWidth - 60, 92);

                existImageLower = true;
            }
            else
            {
                existImageLower = false;
            }
        }

        // ---------------------------------

        // Imagem superior na parte esquerda.
        if (imageUpper != null)
        {
            if (halfWidth - 60 > 10 && area.Height > 184)
            {
                imageUpper.Allocation = new RectangleD(30, 0, halfWidth - 60, 92);

                existImageUpper = true;
            }
            else
            {
                existImageUpper = false;
            }
        }
        // ---------------------------------


        // --- Rounded Login:

        //margens
        var xM = area.Width * 45 / 1024;
        // Margins scale from a 1024x768 reference: at 1024x768 the login panel sits in the right
        // half at (557, 80) with size 422x608 when area.X and area.Y are 0.
        var yM = area.Height * 80 / 768;
        RectangleD RoundedLoginAllocation = new RectangleD(
            area.X + xM + halfWidth,
            area.Y + yM,
            halfWidth - 2 * xM,
            area.Height - 2 * yM
            );

        rndLogin.Allocation = RoundedLoginAllocation;

        //margens
        var xR = area.Width * 28 / 1024;
        var yT = area.Height * 22 / 768;
        var userLabelHeight = area.Height * 68 / 768;
        // User selector strip sits 22/768 of the height below the panel top and is 68/768 of the
        // height tall (68 px at 768).
        RectangleD ibLoginAllocation = new RectangleD(
            RoundedLoginAllocation.X + xR,
            RoundedLoginAllocation.Y + yT,
            RoundedLoginAllocation.Width - 2 * xR,
            userLabelHeight);

        userSelectPanel.Allocation = ibLoginAllocation;

        int xRightPinRect, xLeftPinRect;
        int wPinRect = area.Width * 28 / 1024;
        int hPinRect = area.Height * 22 / 768;
        RectangleD passwordEntryAllocation = new RectangleD(
            RoundedLoginAllocation.X + wPinRect,
            ibLoginAllocation.Y + ibLoginAllocation.Height + hPinRect,
            RoundedLoginAllocation.Width - 2 * wPinRect,
            area.Height * 57 / 768);

        passwordEntry.Allocation = passwordEntryAllocation;

        // The message line takes the slot just under the password entry, and
        // passwordEntryAllocation is reused for it so the pinpad is positioned below whichever
        // line comes last.
        if (!string.IsNullOrWhiteSpace(txtLoginMessage.Text))
        {
            passwordEntryAllocation = new RectangleD(
                RoundedLoginAllocation.X + wPinRect,
                passwordEntryAllocation.Y + passwordEntryAllocation.Height + hPinRect,
                RoundedLoginAllocation.Width - 2 * wPinRect,
                area.Height * 57 / 768);

            txtLoginMessage.Allocation = passwordEntryAllocation;
        }

        // Pinpad:
        xRightPinRect = area.Width * 100 / 1024;
        // Despite its name this value is a vertical gap from the height (36 px at 768); it spaces
        // the pinpad above and below.
        xLeftPinRect = area.Height * 36 / 768;
        int alturaReservada;
        // When version text is set, its line is pinned to the bottom of the login panel and its
        // height plus padding is kept out of the pinpad area.
        if (!string.IsNullOrWhiteSpace(txtVersion.Text))
        {
            int hText = area.Height * 30 / 768;
            int ypad = hPinRect;

            var yRectText = RoundedLoginAllocation.Y + RoundedLoginAllocation.Height - hText - ypad;
            txtVersion.Allocation = new RectangleD(RoundedLoginAllocation.X + wPinRect, yRectText, RoundedLoginAllocation.Width - 2 * wPinRect, hText);
            alturaReservada = hText + ypad;
        }
        else
        {
            alturaReservada = 0;
        }

        // Height is what remains between the last entry and the panel bottom; at 1024x768 with a
        // version line and no message: 688 - 249 - 52 - 72 = 315 at Y 285, width 422 - 200 = 222.
        RectangleD PinpadAllocation = new RectangleD(
            RoundedLoginAllocation.X + xRightPinRect,
            passwordEntryAllocation.Y + passwordEntryAllocation.Height + xLeftPinRect,
            RoundedLoginAllocation.Width - 2 * xRightPinRect,
            RoundedLoginAllocation.Y + RoundedLoginAllocation.Height - passwordEntryAllocation.Y - passwordEntryAllocation.Height - alturaReservada - 2 * xLeftPinRect);

        pinpad.Allocation = PinpadAllocation;

        // The error box covers the whole login panel, and its button rectangle is copied from the
        // pinpad's positive button after the pinpad has been given its new allocation.
        rndError.Allocation = RoundedLoginAllocation;
        rndError.ButtonAllocation = pinpad.PositiveButton.Allocation;
    }

    /// <summary>
    /// Atualiza as alocações to layout em layout de retrato (altura maior que largura)
    /// </summary>
    /// <param name="area"></param>
    private void UpdateLayoutPortrait(Rectangle area)
    {
        // --- Principal:
        //margens
        var xL = area.Width * 165 / 768;
        // Portrait margins scale from a 768x1024 reference: at that size xL = 165, yT = 213 and yB
        // = 137.
        var yT = area.Height * 213 / 1024;
        var yB = area.Height * 137 / 1024;

        var wLimite = area.Width - 60;
        var hLimite = area.Height * 127 / 1024;

        if (imageCenter != null)
        {
            if (wLimite > 10 && hLimite > 10)
            {
                // The central image is centred vertically inside the top margin; at 768x1024 it is
                // (30, 43, 708, 127).
                var icNormal = new RectangleD(
                    30,
                    (yT - hLimite) / 2,
                    wLimite,
                    hLimite);

                imageCenter.Allocation = icNormal;
                existImageCenter = true;
            }
            else
            {
                existImageCenter = false;
            }
        }

        RectangleD rightIconNormal,
           leftIconNormal;

        // Rect:
        hLimite = area.Height * 87 / 1024;

        // The bottom strip uses a smaller height (87 px at 1024) and is centred inside the bottom
        // margin.
        if (wLimite > 10 && hLimite > 10)
        {
            // With both images the strip is split in two halves: the lower image goes left and the
            // upper image right; at 768x1024 they are (30, 912, 324, 87) and (414, 912, 324, 87).
            if (imageLower != null && imageUpper != null)
            {
                wLimite = area.Width / 2 - 60;

                rightIconNormal = new RectangleD(
                    30,
                    area.Height - yB + (yB - hLimite) / 2,
                    wLimite,
                    hLimite);

                imageLower.Allocation = rightIconNormal;

                existImageLower = true;

                leftIconNormal = new RectangleD(
                    area.Width / 2 + 30,
                    area.Height - yB + (yB - hLimite) / 2,
                    wLimite,
                    hLimite);

                imageUpper.Allocation = leftIconNormal;

                existImageUpper = true;
            }
            else if (imageLower != null)
            {
                rightIconNormal = new RectangleD(
                    30,
                    area.Height - yB + (yB - hLimite) / 2,
                    wLimite,
                    hLimite);

                imageLower.Allocation = rightIconNormal;

                existImageLower = true;
            }
            else if (imageUpper != null)
            {
                leftIconNormal = new RectangleD(
                    30,
                    area.Height - yB + (yB - hLimite) / 2,
                    wLimite,
                    hLimite);

                imageUpper.Allocation = leftIconNormal;

                existImageUpper = true;
            }
        }
        else
        {
            // When the strip is too small, only existing images are flagged absent so OnDraw skips
            // them.
            if (imageLower != null)
            {
                existImageLower = false;
            }

            if (imageUpper != null)
            {
                existImageUpper = false;
            }
        }

        // --- Rounded Login:
        // Margens
        RectangleD RoundedLoginAllocation = new RectangleD(
            area.X + xL,
            area.Y + yT,
            area.Width - 2 * xL,
            area.Height - yT - yB);

        rndLogin.Allocation = RoundedLoginAllocation;

        // From here on the sizes use the landscape 1024x768 reference ratios with the portrait
        // width and height, and the inner arrangement matches the landscape one.
        var userSelectPanelHeight = area.Height * 68 / 768;
        var xR1 = area.Width * 28 / 1024;
        var yT1 = area.Height * 22 / 768;
        RectangleD userSelectPanelAllocation = new RectangleD(
            RoundedLoginAllocation.X + xR1,
            RoundedLoginAllocation.Y + yT1,
            RoundedLoginAllocation.Width - 2 * xR1,
            userSelectPanelHeight);

        userSelectPanel.Allocation = userSelectPanelAllocation;

        //--- PassWord:

        // margens
        int xRightPinRect, xLeftPinRect;
        var wPinRect = area.Width * 28 / 1024;
        var hPinRect = area.Height * 22 / 768;
        var passwordEntryHeight = area.Height * 57 / 768;
        RectangleD passwordEntryAllocation = new RectangleD(
            RoundedLoginAllocation.X + wPinRect,
            userSelectPanelAllocation.Y + userSelectPanelAllocation.Height + hPinRect,
            RoundedLoginAllocation.Width - 2 * wPinRect,
            passwordEntryHeight);

        passwordEntry.Allocation = passwordEntryAllocation;

        if (!string.IsNullOrWhiteSpace(txtLoginMessage.Text))
        {
            passwordEntryAllocation = new RectangleD(
                RoundedLoginAllocation.X + wPinRect,
                passwordEntryAllocation.Y + passwordEntryAllocation.Height + hPinRect,
                RoundedLoginAllocation.Width - 2 * wPinRect,
                passwordEntryHeight);

            txtLoginMessage.Allocation = passwordEntryAllocation;
        }

        // Mensagem de versão. -----------
        xRightPinRect = area.Width * 100 / 1024;
        xLeftPinRect = area.Height * 36 / 768;
        int alturaReservada; if (!string.IsNullOrWhiteSpace(txtVersion.Text))
        {
            int hText = area.Height * 30 / 768;
            int ypad = hPinRect;

            var yRectText = RoundedLoginAllocation.Y + RoundedLoginAllocation.Height - hText - ypad;
            txtVersion.Allocation = new RectangleD(RoundedLoginAllocation.X + wPinRect, yRectText, RoundedLoginAllocation.Width - 2 * wPinRect, hText);
            alturaReservada = hText + ypad;
        }
        else
        {
            alturaReservada = 0;
        }

        // Same remainder rule as landscape: the space from the last entry to the panel bottom,
        // minus the version reservation and two vertical gaps.
        RectangleD PinpadAllocation = new RectangleD(
            RoundedLoginAllocation.X + xRightPinRect,
            passwordEntryAllocation.Y + passwordEntryAllocation.Height + xLeftPinRect,
            RoundedLoginAllocation.Width - 2 * xRightPinRect,
            RoundedLoginAllocation.Y + RoundedLoginAllocation.Height - passwordEntryAllocation.Y - passwordEntryAllocation.Height - alturaReservada - 2 * xLeftPinRect);

        pinpad.Allocation = PinpadAllocation;

        // --- Erro:
        rndError.Allocation = RoundedLoginAllocation;
        // Copied after pinpad.Allocation is assigned, as in the landscape layout.
        rndError.ButtonAllocation = pinpad.PositiveButton.Allocation;
    }


    protected override void OnDraw(CustomDrawContext context)
    {
        context.SetColor(colorBackground);
        var affected = Allocation;
        // The background rectangle is enlarged by the allocation's own X and Y offsets before it
        // is filled with the theme colour.
        affected.Inflate(affected.X, affected.Y);
        context.Rectangle(affected.X, affected.Y, affected.Width, affected.Height);
        context.Fill();

        // Set only once a size allocation has placed the image, so nothing is painted before the
        // first layout.
        if (existBackgroundImage)
        {
            context.SetSourcePixbuf(imageBackground, backgroundPoint.X, backgroundPoint.Y);
            context.Paint();
        }

        // Desenha as imagens existentes.
        if (existImageUpper)
        {
            imageUpper.OnDraw(context);
        }

        if (existImageCenter)
        {
            imageCenter.OnDraw(context);
        }

        if (existImageLower)
        {
            imageLower.OnDraw(context);
        }

        // Paint order is back to front: the error box and loading overlay come last so they appear
        // on top of the inputs.
        rndLogin.OnDraw(context);
        userSelectPanel.OnDraw(context);
        passwordEntry.OnDraw(context);
        txtLoginMessage.OnDraw(context);
        txtVersion.OnDraw(context);
        pinpad.OnDraw(context);
        rndError.OnDraw(context);
        loadingMessagePanel.OnDraw(context);

        // Input is re-enabled or disabled on every draw from the overlay visibility, so ShowError
        // or a user pick blocks the selector and pinpad from the next redraw.
        if (rndError.Visible || loadingMessagePanel.Visible)
        {
            userSelectPanel.Sensitive = false;
            pinpad.Sensitive = false;
        }
        else
        {
            userSelectPanel.Sensitive = true;
            pinpad.Sensitive = true;
        }
    }

    public void ShowError(string text)
    {
        // Text is set before the box is shown so the new message is what appears.
        rndError.Text = text;
        rndError.Visible = true;
    }

    public void HideError()
    {
        rndError.Visible = false;
    }

    public void LoadUsers(List<User> loginUsers)
    {
        // The selector gets the list along with the last logged-in user id from the configuration;
        // the loading panel gets the same list.
        userSelectPanel.SetUsers(loginUsers, BusinessDomain.AppConfiguration.LastLoggedInUserId);
        loadingMessagePanel.SetUsers(loginUsers);
    }
}
