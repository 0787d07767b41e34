/*
 * Adds a startup page to the workbook through a Mono.Addins extension, with a translated title and
 * an icon; opening it shows a SalePage.
 */
using System;

using Mono.Addins;

using Warehouse.Business;
using Warehouse.Presentation;

    [Extension("/Warehouse/Presentation/WorkBook")]
    class BarcodeWorkBookPage : StartupPage
    {
		#region Constructors (1)

        public BarcodeWorkBookPage()
            : base(Translator.GetString("Barcode printer"), "BarcodePrinter.BarcodePrinter.png")
        {
        }

		#endregion Constructors

		#region Properties (1)

        /// <summary>
        /// The type of page this startup entry opens.
        /// </summary>
        protected override Type InstanceType
        {
            get
            {
                return typeof(SalePage);
            }
        }

		#endregion Properties
    }
