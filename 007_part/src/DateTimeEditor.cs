/*
 * Edits a date-and-time parameter using a read-only date entry, filled through a date-picker
 * dialog, plus hour, minute and second spin buttons. The constructor builds the controls and seeds
 * them with the current date and time. GetValue later joins the parsed date with the spin values,
 * and both Validate and GetValue treat a date that fails to parse as DateTime.MinValue.
 */
using System;
using Warehouse.Business;
using Warehouse.Presentation.Dialogs;
using Gtk;

		sealed class DateTimeEditor : ParameterEditor {

			private Entry mdentDate;
			private Button mButton;
			private SpinButton mHour, mMinute, mSecond;
			public DateTimeEditor(string labelText) : base(typeof(string), labelText) {
				InitControl();
				mdentDate.Text		= BusinessDomain.GetFormattedDate(BusinessDomain.Today);
				var d				= BusinessDomain.Now;
				mHour.Value			= d.Hour;
				mMinute.Value		= d.Minute;
				mSecond.Value		= d.Second;
			}

			private void InitControl() {
				// The date cannot be typed in, so within this class its text changes only in the
				// constructor, through the dialog, or in Reset.
				mdentDate			= new Entry() { IsEditable = false };
				mdentDate.WidthRequest = 60;
				container.PackStart(mdentDate, true, true, 0);
				mButton				= new Button() { Label = "..." };
				mButton.Clicked		+= mButton_Clicked;
				container.PackStart(mButton, false, true, 0);
				
				mHour				= new SpinButton(0, 23, 1) { WidthChars = 2, Numeric = true, Xalign = 1 };
				container.PackStart(mHour, false, true, 2);
				var label			= new Label(":");
				container.PackStart(label, false, true, 2);
				mMinute				= new SpinButton(0, 59, 1) { WidthChars = 2, Numeric = true, Xalign = 1 };
				container.PackStart(mMinute, false, true, 2);
				var label2			= new Label(":");
				container.PackStart(label2, false, true, 2);
				mSecond				= new SpinButton(0, 59, 1) { WidthChars = 2, Numeric = true, Xalign = 1 };
				container.PackStart(mSecond, false, true, 2);
				BuildLabel();
			}

			private void mButton_Clicked(object sender, EventArgs e) {
				using (var form			= new ChooseDate()) {
				
					// The dialog opens on the date already shown when that text parses; otherwise
					// it keeps its own default. The entry is rewritten only when the dialog
					// returns Ok.
					var date			= BusinessDomain.GetDateValue(mdentDate.Text);
					if (date != DateTime.MinValue)
						form.Selection	= date;
				
					if (form.Run() != ResponseType.Ok) return;

					mdentDate.Text		= BusinessDomain.GetFormattedDate(form.Selection);
				}
			}

			public override bool Validate(bool focusOnInvalidField, bool skipEmptyValue) {
				
				// Any text that does not parse counts as invalid, not only empty text, and
				// skipEmptyValue lets all such text pass.
				if (BusinessDomain.GetDateValue(mdentDate.Text) == DateTime.MinValue && !skipEmptyValue) {
					if (focusOnInvalidField) mdentDate.SelectRegion(0, mdentDate.Text.Length);
					return false;
				}
				return true;
			}

			public override void Reset() { mdentDate.Text = string.Empty; }

			public override object GetValue() {
				var date				= BusinessDomain.GetDateValue(mdentDate.Text);
				// The unparsed sentinel is returned unchanged and the time is ignored. Otherwise a
				// parsed day with hour 14, minute 5 and second 0 becomes that day at 14:05:00.
				if (date == DateTime.MinValue) return date;
				return new DateTime(date.Year, date.Month, date.Day, mHour.ValueAsInt, mMinute.ValueAsInt, mSecond.ValueAsInt);
			}

		}
