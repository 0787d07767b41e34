/*
 * Shows a touch-screen price check dialog. A scanned barcode looks up an item and displays its
 * name, sale price, any active promotion price and its image, and a countdown then resets the
 * view. Barcodes arrive either through the scanner callback registered in OnBeforeShown or as key
 * presses buffered in scanner_helper and flushed by a debouncer or by Enter; both paths end in
 * ScannerDataReceived. A System.Timers timer counts seconds on a pool thread and marshals progress
 * and reset back through ComponentHelper.Invoke. When the scale is enabled, a background loop
 * polls the weight every 500 ms and prices it from the fields set by ProcessItem, until OnClosing
 * clears show_weight.
 */
using Gtk;
using Glade;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;
using Warehouse.Component;
using Warehouse.Presentation.Dialogs;
using Timer = System.Timers.Timer;
using business = Warehouse.Business;
using component = Warehouse.Component;
using data = Warehouse.Data;
using presentation = Warehouse.Presentation;

namespace Warehouse.TouchScreen.Dialogs
{
    public class PriceChecker : DialogBase, ITouchFriendlyCustomizable
    {
        #region attributes

        [Widget]
        private Dialog dlgPriceChecker = null;
        [Widget]
        private Label lblInstruction = null;
        [Widget]
        private Label lblItemName = null;
        [Widget]
        private Label lblPrice = null;
        [Widget]
        private Label lblPromoPrice = null;
        [Widget]
        private Image imgItem = null;
        [Widget]
        private Label lblWeight = null;
        [Widget]
        private Label lblTotal = null;
        [Widget]
        private Image imgBarcode = null;
        [Widget]
        private ProgressBar prgClose = null;
        [Widget]
        private Button btnClose = null;

        private business.Entities.Item item;
        private double priceValue;
        /// <summary>
        /// Volatile because the scale loop reads it on another thread; setting it false ends that
        /// loop after its current pass.
        /// </summary>
        private volatile bool show_weight = false;
        private business.Entities.PriceGroup price_group;
        private long location_id;
        /// <summary>
        /// -1 means no promotion; any value of 0 or more replaces the regular price in the display
        /// and in the weight total.
        /// </summary>
        private double promo_price = -1;
        private Timer timer;
        /// <summary>
        /// Seconds the current countdown started from and seconds still left; the timer thread
        /// decrements close_counter.
        /// </summary>
        private int initial_close_counter, close_counter;

        private component.GtkDebounceHelper scanner_debounce;
        /// <summary>
        /// Collects characters typed by a keyboard-style scanner until Enter or the debounce delay
        /// flushes them.
        /// </summary>
        private readonly System.Text.StringBuilder scanner_helper = new System.Text.StringBuilder();

        #endregion

        public PriceChecker()
        {
            base.Initialize();
        }

        public override Dialog DialogControl => this.dlgPriceChecker;
        protected override bool SaveDialogSettings => false;

        protected override void InitializeForm()
        {            
            component.ComponentHelper.LoadLocalGlade(this, "Warehouse.TouchScreen.Dialogs.PriceChecker.glade", "dlgPriceChecker");
            this.dlgPriceChecker.Icon = presentation.FormHelper.LoadImage("pricechecker.png")?.Pixbuf;
            this.imgBarcode.Pixbuf = presentation.FormHelper.LoadImage("scanbarcode.png")?.Pixbuf;

            this.lblInstruction.SetText(business.Translator.GetString("Please scan item"));

            // Runs after 300 with no new signal; buffers of two characters or fewer are dropped as
            // stray typing, and the buffer is cleared either way.
            this.scanner_debounce = new component.GtkDebounceHelper(() =>
            {
                if (scanner_helper.Length > 2)
                {
                    ScannerDataReceived(null, new business.Devices.IdentificationReadArgs(scanner_helper.ToString()));
                }

                scanner_helper.Clear();
            }, 300);
            this.dlgPriceChecker.KeyPressEvent += DlgPriceChecker_KeyPressEvent;

            this.btnClose.SetChildLabelText(business.Translator.GetString("Close"));
            this.btnClose.SetChildImage(presentation.FormHelper.LoadImage(component.StockIcons.Ok));
            // OnClosing runs before Respond, so the timer, scanner callback and scale loop are
            // told to stop before the dialog returns.
            this.btnClose.Clicked += delegate
            {
                this.OnClosing();
                this.dlgPriceChecker.Respond(ResponseType.Close);
            };

            this.ResetView();

            base.InitializeForm();
        }

        protected override void OnBeforeShown()
        {
            base.OnBeforeShown();

            var addin = TouchScreenConfig.Addin;
            this.price_group = (business.Entities.PriceGroup)addin.PriceCheckerPriceGroup;
            // Stays 0 unless the Location price group is configured with a location id; a non-zero
            // id is kept even when the location lookup fails, and it is later passed to the price
            // lookup.
            this.location_id = 0;
            if (this.price_group == business.Entities.PriceGroup.Location && addin.PriceCheckerLocationId > 0)
            {
                this.location_id = addin.PriceCheckerLocationId;
                var location = business.Entities.Location.Cache.GetById(location_id);
                if (location != null)
                {
                    this.price_group = location.PriceGroup;
                }
            }

            // Registered here and removed in OnClosing with the same method, so the callback is
            // tied to the dialog's lifetime.
            presentation.PresentationDomain.EnableBarcodeScanner(ScannerDataReceived);

            if (business.BusinessDomain.AppConfiguration.ElectronicScaleEnabled)
            {
                StartScaleReading();
            }
        }

        private void DlgPriceChecker_KeyPressEvent(object o, KeyPressEventArgs args)
        {
            // A set return value means an earlier handler has already claimed this key, so it is
            // neither buffered nor allowed to restart the debounce.
            if (args.RetVal != null)
            {
                return;
            }

            // Each key restarts the debounce delay, so a fast scanner's whole code is buffered
            // before the flush.
            this.scanner_debounce.Signal();

            if (args.Event.Key == Gdk.Key.Return || args.Event.Key == Gdk.Key.KP_Enter)
            {
                // Enter with a short buffer is not consumed and passes on to normal dialog
                // handling; the pending debounce then clears the buffer.
                if (scanner_helper.Length > 2)
                {
                    this.scanner_debounce.ExecuteIfDebouncing();
                    args.RetVal = true;
                }
            }
            else
            {
                // Non-character keys such as Shift map to 0 and are skipped.
                char c = (char)Gdk.Keyval.ToUnicode((uint)args.Event.Key);

                if (c != '\0')
                {
                    scanner_helper.Append(c);
                    args.RetVal = true;
                }
            }
        }

        private void ScannerDataReceived(object o, business.Devices.IdentificationReadArgs args)
        {
            var item = business.Entities.Item.GetByBarCode(args.Identification);
            if (item == null)
            {
                this.ResetViewItemNotFound();
            }
            else
            {
                ProcessItem(item);
            }
        }

        /// <summary>
        /// Returns to the idle scan prompt; the weight labels are left to the scale loop.
        /// </summary>
        private void ResetView()
        {
            this.item = null;
            this.promo_price = -1;

            this.lblInstruction.Visible = true;
            this.lblItemName.Visible = false;
            this.lblPrice.Visible = false;
            this.lblPromoPrice.Visible = false;
            this.imgBarcode.Visible = true;
            this.imgItem.Visible = false;
            this.prgClose.Visible = false;
        }

        /// <summary>
        /// Shows the not-found message in the item name label and starts the shorter 5-second
        /// countdown.
        /// </summary>
        private void ResetViewItemNotFound()
        {
            this.item = null;
            this.promo_price = -1;

            this.lblInstruction.Visible = true;
            this.lblItemName.Visible = true;
            this.lblItemName.SetText(business.Translator.GetString("Item with that barcode has not been found"));
            
            this.lblPrice.Visible = false;
            this.lblPromoPrice.Visible = false;
            this.imgBarcode.Visible = false;
            this.imgItem.Visible = false;

            ResetCloseTimer(5);
        }

        private void ProcessItem(business.Entities.Item item)
        {
            this.item = item;
            // Prices and the measure unit come from the item's sale-operation form.
            var operation_item = item.GetForOperationType(data.OperationType.Sale);

            this.lblInstruction.Visible = false;
            this.lblItemName.Visible = true;
            this.lblItemName.SetText(item.Name);
            this.imgBarcode.Visible = false;

            // Uses the price group and location settled in OnBeforeShown.
            priceValue = operation_item.GetPriceGroupPrice(price_group, false, 0, location_id);

            this.lblPrice.Visible = true;
            var fontSize = new PangoStyle { ExactSize = 33 };

            var priceText = business.Entities.Currency.ToString(priceValue) + "/" + operation_item.MUnit;
            // Only the first active promotion for this item in the same price group counts; with
            // none, promo_price falls back to -1.
            var promotion = business.Operations.PromotionDescription.Cache.GetAllActiveByItemId(item.Id).FirstOrDefault(p => p.PriceGroup == price_group);
            promo_price = promotion?.PromoPrice ?? -1;
            // With a promotion, the regular price is struck through and the promotion price is
            // shown beside it.
            if (promo_price >= 0)
            {
                fontSize.Strikethrough = true;
                this.lblPrice.Markup = fontSize.GetMarkup(priceText);

                var promoText = business.Entities.Currency.ToString(promo_price) + "/" + operation_item.MUnit;
                this.lblPromoPrice.SetText(promoText);
                this.lblPromoPrice.Visible = true;
            }
            else
            {
                this.lblPrice.Markup = fontSize.GetMarkup(priceText);
                this.lblPromoPrice.Visible = false;
            }
                            
            this.imgItem.Visible = false;
            var image = business.Entities.ItemImage.Cache.Get(item.Id);
            if (image?.Data != null)
            {
                var pixbuf = image.Data.LoadGtkImage()?.Pixbuf;
                if (pixbuf != null)
                {
                    var maxWidth = 400;
                    var maxHeight = 300;

                    // Shrinks images to fit 400 by 300, keeping the aspect ratio and never
                    // enlarging; 800x600 gives ratio 0.5 and 400x300, while 1000x300 gives ratio
                    // 0.4 and 400x120.
                    if (pixbuf.Width > maxWidth || pixbuf.Height > maxHeight)
                    {
                        var ratio = Math.Min((double)maxWidth / pixbuf.Width, (double)maxHeight / pixbuf.Height);

                        var width = (int)(pixbuf.Width * ratio);
                        var height = (int)(pixbuf.Height * ratio);

                        pixbuf = pixbuf.ScaleSimple(width, height, Gdk.InterpType.Bilinear);
                    }

                    this.imgItem.Pixbuf = pixbuf;
                    this.imgItem.Visible = true;
                }
            }

            // A successful lookup keeps the item on screen for 15 seconds.
            ResetCloseTimer(15);
        }

        // scale reading

        private void StartScaleReading()
        {
            this.show_weight = true;
            // The loop runs off the UI thread so its half-second scale polls do not block the
            // dialog.
            data.DataHelper.FireAndForget(this.ScaleReadingThreadEntryPoint);
        }

        // prg close

        private void ResetCloseTimer(int initialValue)
        {
            this.prgClose.Visible = true;

            this.initial_close_counter = initialValue;
            this.close_counter = initialValue;
            // Rescanning while a countdown runs only resets the counters; the existing timer keeps
            // ticking, and the progress bar restarts from empty at its next tick.
            if (this.timer == null)
            {
                // Ticks once a second on a pool thread. On the last tick the timer disposes itself
                // and clears the field, so the next call creates a new one.
                this.timer = new Timer(1000);
                this.timer.Elapsed += delegate
                {
                    this.close_counter--;
                    if (this.close_counter <= 0)
                    {
                        this.timer.Stop();
                        this.timer.Dispose();
                        this.timer = null;
                        component.ComponentHelper.Invoke(ResetView, false);
                    }
                    else
                    {
                        component.ComponentHelper.Invoke(UpdateClosePrg, false);
                    }
                };
                this.timer.Start();
            }
        }

        protected override void OnClosing()
        {
            // The scale loop sees this flag and stops after at most one more pass, including its
            // half-second pause.
            this.show_weight = false;
            if (this.timer != null)
            {
                this.timer.Stop();
                this.timer.Dispose();
                this.timer = null;
            }

            // The null-conditional call and the cleared field keep a second OnClosing call from
            // disposing twice.
            this.scanner_debounce?.Dispose();
            this.scanner_debounce = null;

            presentation.PresentationDomain.DisableBarcodeScanner(ScannerDataReceived);
            base.OnClosing();
        }

        public void MakeForTouchFriendly()
        {
            presentation.FormHelper.MakeButtonBigger(this.btnClose);
        }

        private void ScaleReadingThreadEntryPoint()
        {
            while (this.show_weight)
            {
                try
                {
                    // Prices by weight with the promotion price if there is one, else the regular
                    // price while an item is shown. With no item, density is null, the scale is
                    // given 0 and only the weight is displayed.
                    var density = promo_price >= 0 ? promo_price : (item == null ? (double?)null : priceValue);
                    var weight = business.BusinessDomain.DeviceManager.GetWeightFromElectronicScale(density.GetValueOrDefault());
                    component.ComponentHelper.Invoke(delegate
                    {
                        // Readings below 0.01 count as an empty scale and hide both labels.
                        if (weight < 0.01)
                        {
                            this.lblWeight.Visible = false;
                            this.lblTotal.Visible = false;
                        }
                        else
                        {
                            if (density != null)
                            {
                                // For example, 1.5 on the scale at 2.00 per unit shows a total of
                                // 3.00.
                                var total = weight * density.Value;

                                this.lblWeight.SetText(business.Translator.GetString("Weight") + ": " + business.Quantity.ToString(weight));
                                this.lblTotal.SetText(business.Translator.GetString("Total") + ": " + business.Entities.Currency.ToString(total));

                                this.lblWeight.Visible = true;
                                this.lblTotal.Visible = true;
                            }
                            else
                            {
                                this.lblWeight.SetText(business.Translator.GetString("Weight") + ": " + business.Quantity.ToString(weight));
                                this.lblWeight.Visible = true;
                                this.lblTotal.Visible = false;
                            }
                        }

                    }, false);
                }
                catch (business.Devices.HardwareErrorException)
                {
                    // A scale hardware error hides the weight and total instead of ending the
                    // loop; polling resumes after the pause.
                    component.ComponentHelper.Invoke(delegate
                    {
                        this.lblWeight.Visible = false;
                        this.lblTotal.Visible = false;
                    }, false);
                }
                Thread.Sleep(500);
            }
        }

        private void UpdateClosePrg()
        {
            // Fraction of the countdown already elapsed: with 15 to start and 10 left it is
            // (15-10)/15, about 0.33.
            this.prgClose.Fraction = (double)(this.initial_close_counter - this.close_counter) / this.initial_close_counter;
        }
    }
}
