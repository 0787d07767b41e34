/*
 * Lets the user pick a date and, in 24-hour mode, a time of day, and returns the result in the
 * public Date field. The constructor loads the UI itself, shows the starting value and leaves Date
 * at DateTime.MinValue when none is given. The date entry is read-only, so the date changes only
 * through the picker button, which opens a ChooseDate dialog. The hour, minute and second spinners
 * are combined with the picked date only when OK is pressed, and OK answers Reject while no date
 * has been chosen.
 */
using System;
using Gdk;
using Gtk;
using Key = Gdk.Key;
using Warehouse.Component;
using Warehouse.Business;

namespace Warehouse.Presentation.Dialogs
{
	public class ChooseDateTime : DialogBase
	{
		/// <summary>
		/// DateTime.MinValue stands for no date chosen; btnOK_Clicked tests for it.
		/// </summary>
		public DateTime Date;

        #region Widgets

        #pragma warning disable 649

        [Builder.Object] protected Dialog dlgChooseDateTime;
        [Builder.Object] protected Label lblDate;
        [Builder.Object] protected Entry txtDate;
        [Builder.Object] protected Button btnPickDate;
        [Builder.Object] protected Button btnOK;
        [Builder.Object] protected Button btnCancel;
        [Builder.Object] protected SpinButton spbHours;
        [Builder.Object] protected SpinButton spbMinutes;
        [Builder.Object] protected SpinButton spbSeconds;
		#pragma warning restore 649

		#endregion

        public ChooseDateTime(string title, DateTime datetime) : base()
		{
		    FormHelper.LoadGlade(this, "Dialogs.ChooseDateTime.ui", "dlgChooseDateTime");
			
            btnOK.SetChildImage(FormHelper.LoadImage("Ok.png", 24, 24));
            btnCancel.SetChildImage(FormHelper.LoadImage("Cancel.png", 24, 24));

            this.dlgChooseDateTime.Title = title;
		    // A MinValue start shows an empty entry instead of a formatted minimum date.
		    txtDate.Text = datetime == DateTime.MinValue ? "" : BusinessDomain.GetFormattedDate(datetime);
		    txtDate.IsEditable = false;
			if (datetime != DateTime.MinValue)
			    Date = datetime;
                    
            if (BusinessDomain.AppConfiguration.Mode24Hours)
            {
                this.spbHours.KeyPressEvent += SpbHours_KeyPressEvent;
                this.spbMinutes.KeyPressEvent += SpbMinutes_KeyPressEvent;
                // Without a starting value the spinners default to 23:59:59, so a day picked later
                // comes back as the last second of that day once OK adds the spinner values.
                spbHours.Value = datetime == DateTime.MinValue ? 23 : datetime.Hour;
                spbMinutes.Value = datetime == DateTime.MinValue ? 59 : datetime.Minute;
                spbSeconds.Value = datetime == DateTime.MinValue ? 59 : datetime.Second;
            }
            else
            {
                // Outside 24-hour mode the time is not edited at all, and Date keeps only the
                // picked day.
                this.spbHours.Visible = false;
                this.spbMinutes.Visible = false;
                this.spbSeconds.Visible = false;
            }
            
            Initialize();
            dlgChooseDateTime.SetSizeRequest(300, 120);

        }

        /// <summary>
        /// Connected before the default handler so that setting RetVal to true suppresses the spin
        /// button's own key handling. Tab, Enter, keypad Enter and keypad Right move to the minutes
        /// spinner; Shift+Tab and Up are swallowed, so Up does not change the hour.
        /// </summary>
        [GLib.ConnectBeforeAttribute]
        void SpbHours_KeyPressEvent(object o, KeyPressEventArgs args)
        {
            switch (args.Event.Key)
            {
                case Key.ISO_Left_Tab:
                case Key.Up:
                case Key.KP_Up:
                    args.RetVal = true;
                    break;
                case Key.Tab:
                case Key.Return:
                case Key.KP_Enter:
                case Key.KP_Right:
                    args.RetVal = true;
                    spbMinutes.GrabFocus();
                    break;
            }
        }
        
        [GLib.ConnectBeforeAttribute]
        void SpbMinutes_KeyPressEvent(object o, KeyPressEventArgs args)
        {
            switch (args.Event.Key)
            {
                case Key.ISO_Left_Tab:
                case Key.Up:
                case Key.KP_Up:
                    args.RetVal = true;
                    break;
                case Key.Tab:
                case Key.Return:
                case Key.KP_Enter:
                case Key.KP_Right:
                    args.RetVal = true;
                    spbSeconds.GrabFocus();
                    break;
            }
        }

		public override Dialog DialogControl
		{
			get { return dlgChooseDateTime; }
		}

        protected override void InitializeForm()
		{
            btnPickDate.Clicked += new EventHandler(BtnPickDate_Clicked);

            base.InitializeForm();

            InitializeFormStrings();
		}

		private void SetDatetime(DateTime datetime)
		{
		    if (BusinessDomain.AppConfiguration.Mode24Hours)
		    {
		        spbHours.Value = datetime.Hour;
		        spbMinutes.Value = datetime.Minute;
		        spbSeconds.Value = datetime.Second;
		        Date = datetime;
		    }
		    else
		        Date = datetime.Date;

		    txtDate.Text = BusinessDomain.GetFormattedDate(datetime);
		}

        private void BtnPickDate_Clicked(object sender, EventArgs e)
        {
            // The picker opens on the current Date, or on its own default when none has been
            // chosen yet.
            ChooseDate choosedate = Date == DateTime.MinValue ? new ChooseDate() : new ChooseDate(Date);
            if ((int)choosedate.Run() == ResponseCode_OK)
            {
                txtDate.Text = BusinessDomain.GetFormattedDate(choosedate.Selection.Date);
                // Keeps only the day; the time is added from the spinners when OK is pressed.
                Date = choosedate.Selection.Date;
            }
        }

        protected override void InitializeFormStrings()
        {
            lblDate.Text = Translator.GetString("Date");

            btnOK.SetChildLabelText(Translator.GetString("OK"));
            btnCancel.SetChildLabelText(Translator.GetString("Close"));
        }
        
		protected void btnOK_Clicked(object o, EventArgs args)
		{
            // With no date chosen the dialog answers Reject instead of OK or Cancel.
            if (Date == DateTime.MinValue)
                dlgChooseDateTime.Respond(ResponseType.Reject);
            else
            {
                if (BusinessDomain.AppConfiguration.Mode24Hours)
                    Date = Date.Date.AddHours(spbHours.ValueAsInt).AddMinutes(spbMinutes.ValueAsInt).AddSeconds(spbSeconds.ValueAsInt);
                dlgChooseDateTime.Respond((ResponseType)ResponseCode_OK);
            }
		}
		
		protected void btnCancel_Clicked(object o, EventArgs args)
		{
			dlgChooseDateTime.Respond((ResponseType)ResponseCode_Cancel);
		}
	}
}
