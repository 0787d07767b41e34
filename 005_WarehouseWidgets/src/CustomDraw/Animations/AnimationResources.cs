/*
 * Loads a fixed set of GIF animations from embedded resources once, in the static constructor, and
 * exposes each through a read-only static property. Since a static constructor runs on the first
 * access to any member, reading any one property loads all eight animations.
 */
using System;
using Gdk;
using Warehouse.Business;
using Warehouse.Data;

namespace Warehouse.Widgets.CustomDraw.Animations
{
    public static class AnimationResources
    {
        private static readonly PixbufAnimation cardPayment;
        private static readonly PixbufAnimation cardPaymentBlue;
        private static readonly PixbufAnimation cashPaymentBlue;
        private static readonly PixbufAnimation printing;
        private static readonly PixbufAnimation printingBlue;
        private static readonly PixbufAnimation completed;
        private static readonly PixbufAnimation completedGreen;
        private static readonly PixbufAnimation loading;
        static AnimationResources()
        {
            // One try block covers every load, so if one resource fails, it and every later field
            // stay null while earlier ones keep their values; the error is logged and not
            // rethrown, so callers must cope with null properties.
            try
            {
                cardPayment = PixbufAnimation.LoadFromResource("cardReader.gif");
                cardPaymentBlue = PixbufAnimation.LoadFromResource("cardReader_blue.gif");
                cashPaymentBlue = PixbufAnimation.LoadFromResource("cash_payment_blue.gif");
                printing = PixbufAnimation.LoadFromResource("printing_black.gif");
                printingBlue = PixbufAnimation.LoadFromResource("printing_blue.gif");
                completed = PixbufAnimation.LoadFromResource("completed_black.gif");
                completedGreen = PixbufAnimation.LoadFromResource("completed_green.gif");
                loading = PixbufAnimation.LoadFromResource("loading.gif");
            }
            catch (Exception exc)
            {
                ErrorHandling.LogException(exc, "Error initializing image resources.");
            }
        }
        /// <summary>
        /// Each property returns the cached instance, so every caller shares the same animation
        /// object.
        /// </summary>
        public static PixbufAnimation CardPayment => cardPayment;
        public static PixbufAnimation CardPaymentBlue => cardPaymentBlue;
        public static PixbufAnimation CashPaymentBlue => cashPaymentBlue;
        public static PixbufAnimation Printing => printing;
        public static PixbufAnimation PrintingBlue => printingBlue;
        public static PixbufAnimation Completed => completed;
        public static PixbufAnimation CompletedGreen => completedGreen;
        public static PixbufAnimation Loading => loading;
    }
}
