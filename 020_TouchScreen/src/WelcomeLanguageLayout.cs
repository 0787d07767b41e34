/*
 * Shows a kiosk welcome screen with a localized message, one toggle button per configured language
 * and an accept button. The constructor builds the language buttons, with the session's language
 * first, or an error message when none can be shown. Picking a language updates the session and
 * retranslates the texts; OnLayoutShown resyncs the buttons with the session on each show. The
 * wide and narrow arrange methods stack message, language grid and accept button, and pressing
 * accept or recognizing an identification raises the matching handlers subscribed through the Add
 * and Remove methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Warehouse.Data;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Widgets.CustomDraw;
using Warehouse.Widgets.CustomDraw.Themes;
using Warehouse.Business.Geometry;
using Warehouse.Business.Devices;

sealed class WelcomeLanguageLayout : ReservationLayoutBase
{
    /// <summary>
    /// Kiosk settings supplying languages, themes and the custom welcome message.
    /// </summary>
    readonly KioskSettings widget;
    readonly OrderSession session;
    readonly RoundedMessage message;
    readonly TextMessage noModeEnabledMessage;
    readonly CustomDrawButton okButton;
    readonly List<CustomDrawToggleButton> customButtons=new List<CustomDrawToggleButton>();
    EventHandler continued;
    EventHandler<IdentificationReadArgs> identificationRecognized;
    /// <summary>
    /// Guards ActiveButtonChanged against the toggles it triggers itself.
    /// </summary>
    bool ignoreChanges;

    public WelcomeLanguageLayout(KioskSettings widget, OrderSession session)
        : base(widget, true)
    {
        this.widget = widget;
        this.session = session;

        this.message = new RoundedMessage(this)
        {
            Type = RoundedMessage.MessageType.Custom
        };

        // Language buttons need the option turned on and at least one configured language.
        if (widget.ShowLanguageSelection && widget.AvailableLanguages != null &&
            widget.AvailableLanguages.Length > 0)
        {
            // Maps each installed locale name to its native name with a capital first letter, used
            // as the button text.
            var availableLanguages = BusinessDomain.GetAvailableLocales().ToDictionary(l => l.Name, l => l.NativeName.ToFirstUpper());

            // Puts the session's language first and keeps the rest in configured order, e.g.
            // configured de, en, fr with session en gives en, de, fr.
            var locales = widget.AvailableLanguages.Where(l => l != session.GetLanguage()).ToList();
            locales.Insert(0, session.GetLanguage());

            var buttonTheme = widget.GetButtonTheme();

            foreach (var locale in locales)
            {
                string text;
                // Configured locales not among the installed ones get no button.
                if (!availableLanguages.TryGetValue(locale, out text))
                {
                    continue;
                }

                // Only the session's language starts active; each button reports toggles with its
                // own locale captured.
                customButtons.Add(new CustomDrawToggleButton(this, text, 0, 0, null, true)
                {
                    Theme = buttonTheme
                }.SetIsButtonActive(locale == session.GetLanguage(), true).OnToggled(activeButton => ActiveButtonChanged(activeButton, locale)));
            }
        }

        // noModeEnabledMessage is created only when no language button exists, so it is null
        // whenever language buttons exist.
        if (customButtons.Count == 0)
        {
            noModeEnabledMessage = new TextMessage(this, null)
            {
                MessageSeverity = ErrorSeverity.Error,
                Foreground = widget.GetMessageTheme().PanelFgColor
            };
        }

        okButton = new CustomDrawButton(this, null, null, -1, true)
        {
            Theme = ButtonThemeMainAction.Instance
        }.OnPressed(OkButtonPressed);
    }

    /// <summary>
    /// Adds the handler without a lock: the loop retries CompareExchange until no other add or
    /// remove changed the field in between, so concurrent changes are not lost. The three methods
    /// below work the same way.
    /// </summary>
    public void AddContinued(EventHandler value)
    {
        EventHandler current = continued;
        EventHandler previous;
        do
        {
            previous = current;
            current = Interlocked.CompareExchange(ref continued, (EventHandler)Delegate.Combine(previous, value), previous);
        } while (current != previous);
    }

    public void RemoveContinued(EventHandler value)
    {
        EventHandler current = continued;
        EventHandler previous;
        do
        {
            previous = current;
            current = Interlocked.CompareExchange(ref continued, (EventHandler)Delegate.Remove(previous, value), previous);
        } while (current != previous);
    }

    public void AddIdentificationRecognized(EventHandler<IdentificationReadArgs> value)
    {
        EventHandler<IdentificationReadArgs> current = identificationRecognized;
        EventHandler<IdentificationReadArgs> previous;
        do
        {
            previous = current;
            current = Interlocked.CompareExchange(ref identificationRecognized, (EventHandler<IdentificationReadArgs>)Delegate.Combine(previous, value), previous);
        } while (current != previous);
    }

    public void RemoveIdentificationRecognized(EventHandler<IdentificationReadArgs> value)
    {
        EventHandler<IdentificationReadArgs> current = identificationRecognized;
        EventHandler<IdentificationReadArgs> previous;
        do
        {
            previous = current;
            current = Interlocked.CompareExchange(ref identificationRecognized, (EventHandler<IdentificationReadArgs>)Delegate.Remove(previous, value), previous);
        } while (current != previous);
    }

    public override void OnLayoutShown()
    {
        base.OnLayoutShown();
        UpdateTexts();
        // Maps the button text back to a locale name, the inverse of the constructor's map, so
        // only the session language's button ends up active; a text with no match leaves the
        // locale null and the button off.
        var availableLanguages = BusinessDomain.GetAvailableLocales().ToDictionary(l => l.NativeName.ToFirstUpper(), l => l.Name);
        foreach (CustomDrawToggleButton button in customButtons)
        {
            string language;
            availableLanguages.TryGetValue(button.Text, out language);
            button.Active = (language == session.GetLanguage());
        }
    }

    void UpdateTexts()
    {
        // The context is disposed in finally, even if building a text throws.
        var translationContext = new TranslationContext(session.GetLanguage());
        try
        {
            var locStr = LocalizationSet.FromJson(widget.CustomWelcomeMessageLocalizationString);

            // Takes the custom welcome message for the session's language; a blank or whitespace
            // result falls back to the translated welcome and introduce document texts on two
            // lines.
            var welcomeMessage = locStr.GetLocalizedPropertyValue(
                widget,
                () => widget.CustomWelcomeMessage,
                session.GetLanguage());
            if (string.IsNullOrWhiteSpace(welcomeMessage))
            {
                welcomeMessage = Translator.GetString("welcome") +
                    Environment.NewLine + Translator.GetString("introduceDocument");
            }
            message.Text = welcomeMessage;

            if (noModeEnabledMessage != null)
            {
                noModeEnabledMessage.Text = Translator.GetString("theUsersCannotIdentified");
            }

            this.okButton.Text = Translator.GetString("acceptButton");
        }
        finally
        {
            translationContext.Dispose();
        }
    }

    void ActiveButtonChanged(CustomDrawButton button, string newLocale)
    {
        // Setting Active on other buttons below fires their toggle callbacks, which return here at
        // once.
        if (ignoreChanges)
        {
            return;
        }

        try
        {
            ignoreChanges = true;
            var toggleButton = (CustomDrawToggleButton)button;
            // Activating a button turns off all the others and switches the session language,
            // giving radio behaviour; deactivating the active button turns it back on, so one
            // language always stays selected.
            if (toggleButton.Active)
            {
                foreach (var customButton in customButtons)
                {
                    if (customButton != button)
                    {
                        customButton.Active = false;
                    }
                }
                session.SetLanguage(newLocale);
                UpdateTexts();
            }
            else
            {
                toggleButton.Active = true;
            }
        }
        finally
        {
            ignoreChanges = false;
        }
    }

    void OkButtonPressed(CustomDrawButton btn)
    {
        if (continued != null)
        {
            continued(btn, EventArgs.Empty);
        }
    }

    protected override void OnWideLayoutArranged(Gdk.Rectangle sizePx, RectangleD allocation)
    {
        // Margins scale from a 1024 by 768 reference, horizontal capped at 28: width 800 gives 21
        // and width 1280 gives 28, while height 768 gives a vertical margin of 28.
        int margin = Math.Min(28, sizePx.Width * 28 / 1024);
        int verticalMargin = sizePx.Height * 28 / 768;

        allocation.Inflate(-margin, -verticalMargin);

        // The message takes 230/768 of the height from the top and the accept button 70/768 from
        // the bottom, each followed by a vertical margin gap; the language grid gets what remains.
        this.message.Allocation = allocation.CutFromTop(sizePx.Height * 230 / 768);

        allocation.CutFromTop(verticalMargin);

        this.okButton.Allocation = allocation.CutFromBottom(sizePx.Height * 70 / 768);

        allocation.CutFromBottom(verticalMargin);

        if (customButtons.Count > 0)
        {
            // Buttons fill at most two columns with 10-unit gaps, and rows are capped at 100 high.
            // With 3 buttons: 2 columns, 2 rows, cell width (W - 10) / 2, and button 2 sits in
            // column 0 of row 1, one cell height plus 10 below the first row.
            int numCols = Math.Min(2, customButtons.Count);
            int numRows = numCols > 0 ? (customButtons.Count + numCols - 1) / numCols : 0;
            double customButtonsCellWidth = (allocation.Width - (numCols - 1) * 10) / numCols;
            double customButtonsCellHeight = Math.Min(100, (allocation.Height - (numRows - 1) * 10) / numRows);

            for (int i = 0; i < customButtons.Count; i++)
            {
                var customButton = customButtons[i];
                int col = i % numCols;
                int row = i / numCols;
                customButton.Allocation = new RectangleD
                {
                    X = allocation.X + col * customButtonsCellWidth + (col > 0 ? col * 10 : 0),
                    Y = allocation.Y + row * customButtonsCellHeight + (row > 0 ? row * 10 : 0),
                    Width = customButtonsCellWidth,
                    Height = customButtonsCellHeight
                };
            }
        }
        else
        {
            // Only reached with no buttons; noModeEnabledMessage is always non-null then.
            this.noModeEnabledMessage.Allocation = allocation;
        }
    }

    protected override void OnNarrowLayoutArranged(Gdk.Rectangle sizePx, RectangleD allocation)
    {
        // Same arrangement as the wide layout with the 768 and 1024 reference sizes swapped, e.g.
        // width 600 gives a margin of 21 and height 1024 a vertical margin of 28.
        int margin = Math.Min(28, sizePx.Width * 28 / 768);
        int verticalMargin = sizePx.Height * 28 / 1024;

        allocation.Inflate(-margin, -verticalMargin);

        this.message.Allocation = allocation.CutFromTop(sizePx.Height * 230 / 1024);

        allocation.CutFromTop(verticalMargin);

        this.okButton.Allocation = allocation.CutFromBottom(sizePx.Height * 70 / 1024);

        allocation.CutFromBottom(verticalMargin);

        if (customButtons.Count > 0)
        {
            int numCols = Math.Min(2, customButtons.Count);
            int numRows = numCols > 0 ? (customButtons.Count + numCols - 1) / numCols : 0;
            double customButtonsCellWidth = (allocation.Width - (numCols - 1) * 10) / numCols;
            double customButtonsCellHeight = Math.Min(100, (allocation.Height - (numRows - 1) * 10) / numRows);

            for (int i = 0; i < customButtons.Count; i++)
            {
                var customButton = customButtons[i];
                int col = i % numCols;
                int row = i / numCols;
                customButton.Allocation = new RectangleD
                {
                    X = allocation.X + col * customButtonsCellWidth + (col > 0 ? col * 10 : 0),
                    Y = allocation.Y + row * customButtonsCellHeight + (row > 0 ? row * 10 : 0),
                    Width = customButtonsCellWidth,
                    Height = customButtonsCellHeight
                };
            }
        }
        else
        {
            this.noModeEnabledMessage.Allocation = allocation;
        }
    }

    protected override void OnDrawOverlay(CustomDrawContext context)
    {
        // Drawn in order: message, language buttons, error message if present, then the accept
        // button.
        this.message.OnDraw(context);
        foreach (var b in customButtons)
        {
            b.OnDraw(context);
        }
        if (noModeEnabledMessage != null)
        {
            noModeEnabledMessage.OnDraw(context);
        }
        okButton.OnDraw(context);
    }

    public override void OnIdentificationRecognized (object sender, IdentificationReadArgs usersMethod)
    {
        // Forwards the recognized identification to subscribers with the original sender; nothing
        // happens when none are subscribed.
        if (this.identificationRecognized != null)
        {
            this.identificationRecognized(sender, usersMethod);
        }
    }
}
