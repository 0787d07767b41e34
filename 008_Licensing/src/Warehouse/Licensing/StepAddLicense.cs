/*
 * Adds a license step to the setup assistant that lets the user load a license key file and lists
 * the licenses currently known. CreateBody builds the widgets, then InitView sets up the
 * single-column list, then InitData binds it. InitData must run after InitView because it writes
 * to the list view. After a license file loads, or after a successful activation, consumers are
 * reinitialised and InitData rebuilds the list from fresh license data. A newly loaded license
 * with a corrupted, expired or locking status prompts the user to activate it at once.
 */
using System;
using System.Linq;
using Warehouse.Presentation.SetupAssistant;
using Warehouse.Business;
using Gtk;
using Warehouse.Presentation.Dialogs;
using Mono.Addins;
using Warehouse.Component;
using Warehouse.Business.Licensing;
using Warehouse.Data.Model;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation;


namespace Warehouse.Licensing
{
	/// <summary>
	/// Registered as an add-in extension, so the setup assistant discovers this step without a
	/// direct reference.
	/// </summary>
	[Extension("/Warehouse/Presentation/SetupAssistant/Step")]
	public class StepAddLicense : StepBase
	{
		public StepAddLicense ()
		{
		}

		public override string Title {
			get {
				return Translator.GetString ("License");
			}
		}
		
		/// <summary>
		/// Position of this step among the assistant's steps.
		/// </summary>
		public override int Ordinal {
			get {
				return 30;
			}
		}
		
		public override AssistType Group {
			get {
				return AssistType.GeneralData;
			}
		}

		#region StepBase implementation

		protected override void CreateBody ()
		{
			CreateBody (Translator.GetString ("Add key"));
			
			WrapLabel wlTitle = new WrapLabel ();
			wlTitle.Markup = new PangoStyle () {
				Size = PangoStyle.TextSize.Normal,
				Text = string.Format (Translator.GetString ("Add license key so that the copy of <b>{0}</b> become fully unlocked."), 
				                      DataHelper.ProductName)
			};
			wlTitle.Show ();
			this.vboBody.PackStart (wlTitle, true, true, 10);
			
			Label lblAdd = new Label () {
				Markup = new PangoStyle () {
					Size = PangoStyle.TextSize.Normal,
					Text = Translator.GetString ("Click here to upload License Key file")
				}
			};
			Alignment algAdd = new Alignment (0.5f, 0.5f, 1, 1) { lblAdd };
			algAdd.LeftPadding = 20;
			algAdd.RightPadding = 20;
			Button btnAdd = new Button () { algAdd };
			btnAdd.ShowAll ();
			// Runs the detector dialog; only an Ok result continues to reload data and check the
			// new license.
			btnAdd.Clicked += delegate {
				using (LicenseDetector ld = new LicenseDetector ()) {
					if (ld.Run () != ResponseType.Ok)
						return;
					
					BusinessDomain.ReinitLicenseConsumers ();
					
					InitData ();
					
					int error;
					
					// Finds the license whose file matches the one just loaded; every path through
					// the body breaks, so at most one license is examined.
					foreach (License l in _licences.Items) {
						if (l.FileName != ld.FileName)
							continue;
						
						error = ((int)Licenses.GetStatus (l));
						
						// Any status other than these three errors needs no activation, so the
						// loop ends without prompting.
						if (error != (int)LicenseData.LicenseError.LicenseCorruptedError &&
						    error != (int)LicenseData.LicenseError.LicenseExpiredError &&
						    error != (int)LicenseData.LicenseError.LicenseLockingError)
							break;
						
						// Unless the dialog returns Yes, the loop ends without opening the
						// activator.
						if (Message.ShowDialog (Translator.GetString ("This license can possibly fail when you start the application and you will be locked."),
						                        null,
						                        string.Format (Translator.GetString ("Do you want to try to activate <b>{0}</b> right now?"), DataHelper.ProductName),
						                        "Yes, locate Activator", 
						                        MessageButtons.Ok | MessageButtons.Cancel) != ResponseType.Yes)
							break;
						
						// Apply from the activator means the license data changed, so consumers
						// and the list are refreshed.
						using (ActivatorDialog a = new ActivatorDialog (l)) {
							if (a.Run () == ResponseType.Apply) {
								BusinessDomain.ReinitLicenseConsumers ();
								InitData ();
							}
						}
						break;
					}
				}
			};
			this.vboBody.PackStart (btnAdd, true, true, 0);
			
			vboLicenses = new Alignment (0.5f, 0.5f, 1, 1);
			vboLicenses.Show ();
			this.vboBody.PackStart (vboLicenses, true, true, 10);

			InitView ();
			InitData ();
		}

		
		// Widgets
		Alignment vboLicenses; 
		ListView _lvLicenses;
		private void InitView ()
		{
			_lvLicenses = new ListView {
				Name = "_Additional_LicensesList"
			};
			ScrolledWindow swLicenses = new Gtk.ScrolledWindow ();
			swLicenses.HscrollbarPolicy = Gtk.PolicyType.Automatic;
			swLicenses.VscrollbarPolicy = Gtk.PolicyType.Automatic;
			swLicenses.Add (_lvLicenses);
			
			this.vboLicenses.Add (swLicenses);
			
			swLicenses.Show ();
			_lvLicenses.Show ();
			
			_lvLicenses.HeaderVisible = false;
			_lvLicenses.AllowSelect = true;
			_lvLicenses.AllowMultipleSelect = false;
			_lvLicenses.CellsFucusable = false;
			_lvLicenses.RulesHint = true;
			_lvLicenses.SortColumnsHint = true;
			// Selection needs a realized widget, so the first row is selected once realization
			// happens.
			_lvLicenses.Realized += (object sender, EventArgs e) => {
				FirstItemSelect ();
			};
			_lvLicenses.EnableAutoFilter = false;
			_lvLicenses.RowHeightProvider = GetRowHeight;
			_lvLicenses.CellStyleProvider = OnQueryCellStyle;
			_lvLicenses.RowActivated += OnRowActivated;
			_lvLicenses.GrabFocus ();
			
			LicenseCell cell1 = new LicenseCell (null);
			_lvLicenses.ColumnController = new ColumnController () {
				new Column (string.Empty, cell1, 1) { MinWidth = 100 },
			};
			
			_tStyle = new PangoStyle () {
				Bold = true
			};
			
			// Row height is measured once with the bold style; GetRowHeight returns this value for
			// every row.
			_tColumnSize = cell1.CalcRowHeight (new Pango.Layout (_lvLicenses.PangoContext), _tStyle);
			
		}
		

		
		void FirstItemSelect ()
		{
			if (_lvLicenses.Model == null || _lvLicenses.Model.Count <= 0)
				return;
			
			_lvLicenses.Selection.QuietClear ();
			_lvLicenses.Selection.Select (0);
			_lvLicenses.FocusRow (0);
		}
		
		/// <summary>
		/// The activated row index is used directly as an index into _licences.Items, the same list
		/// the model wraps.
		/// </summary>
		void OnRowActivated (object sender, Warehouse.Data.RowActivatedArgs e)
		{
			using (ActivatorDialog a = new ActivatorDialog (_licences.Items [e.Row])) {
				if (a.Run () == ResponseType.Apply) {
					BusinessDomain.ReinitLicenseConsumers ();
					InitData ();
				}
			}
		}
		
		int GetRowHeight (Widget widget)
		{
			return _tColumnSize;
		}
		
		void OnQueryCellStyle (object sender, CellStyleQueryEventArgs e)
		{
			e.Style = _tStyle;
		}
		
		// Model
		Licenses _licences;
		int _tColumnSize;
		PangoStyle _tStyle;
	
		void InitData ()
		{
			// Rebuilds the license collection from current business data each time, replacing the
			// previous model.
			_licences = new Licenses (BusinessDomain.GetLicenseData ());
			_licences.EnsureOriginal ();
			_lvLicenses.Model = new BindingListModel (_licences.Items);
			
			// The list is hidden when there are no licenses.
			_lvLicenses.Visible = _licences.Items.Count > 0;
			// If the view is already realized, the Realized handler will not fire again, so the
			// first row is selected here.
			if (_lvLicenses.IsRealized)
				FirstItemSelect ();
		}
		#endregion
	}
}
