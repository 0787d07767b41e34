/*
 * Adds a setup-assistant page that imports locations through one of the registered importers that
 * supports Location and reports itself available. GetPageWidget builds and caches the page, loads
 * the importer combo, and adds its own progress label and bar. The combo selection controls
 * whether the file row is visible. Validate rejects only a typed path that does not exist.
 * CommitChanges skips the step when a file-based importer has no path; otherwise it takes a
 * property map from a mapping dialog and queues a job that validates and saves each location,
 * reporting progress on this page's own widgets instead of the step's.
 */
namespace Warehouse.Exchange.SetupAssistant {
	using Gtk;
	using System;
	using System.IO;
	using System.Collections.Generic;
	using System.Linq;
	using Mono.Addins;
	using Warehouse.Business;
	using Warehouse.Business.Entities;
	using Warehouse.Business.Exchange;
	using Warehouse.Component;
	using Warehouse.Data;
	using Warehouse.Presentation;
	using Warehouse.Presentation.Dialogs;
	using Warehouse.Presentation.OS;
	using Warehouse.Presentation.SetupAssistant;
	using Assistant = Warehouse.Presentation.SetupAssistant.Assistant;


	/// <summary>
	/// Mono.Addins registers this class under the location-setup extension path so the add-in
	/// system can find it as a page.
	/// </summary>
	[Extension("/Warehouse/Presentation/SetupAssistant/LocationsSetup")]
	public class LocationsImport : LocationsSetup {
		VBox vBox;
		ComboBox comboExchanger;
		Label labelFileName;
		Entry entryFileName;
		Button buttonChoose;
		ProgressBar progressBar;
		Label progressLabel;
		
		public LocationsImport () {}
		
		/// <summary>
		/// Returns the combo's current importer; this only works after LoadExchangers has filled
		/// the combo.
		/// </summary>
		IDataImporter Exchanger {
			get {
				return (IDataImporter) comboExchanger.GetSelectedValue();
			}
		}

		public override int Ordinal {
			get { return 20; }
		}

		public override string Label {
			get { return Translator.GetString (G.no (-1358613369)); }
		}

		/// <summary>
		/// Later calls return the cached vBox, so the fields and the progress widgets are created
		/// exactly once.
		/// </summary>
		public override Widget GetPageWidget () {
			if (vBox != null)
				return vBox;

			WrapLabel label = new WrapLabel {
				Markup = string.Format (
					Translator.GetString (G.no (-1358609548)),
					new PangoStyle {
						Bold = true,
						Text = Translator.GetString (G.no (-1358609673))
					}
				),
			};
			label.Show ();

			vBox = new VBox ();
			vBox.PackStart (label, false, true, 10);

			// Attachments up to column 3 make Table.Attach widen the declared 2x2 table to three
			// columns, which leaves room for the browse button.
			Table table = new Table (2, 2, false);
			Label lb1 = new Label (Translator.GetString (G.no (-1358603942))) { Xalign = 0.0f };
			table.Attach (lb1, 0, 1, 0, 1,
			              AttachOptions.Fill,
			              AttachOptions.Fill,
			              4, 1);

			comboExchanger = new ComboBox ();
			comboExchanger.Changed += HandleComboExchangerChanged;
			table.Attach (comboExchanger, 1, 3, 0, 1,
			              AttachOptions.Expand | AttachOptions.Fill,
			              AttachOptions.Fill,
			              4, 1);

			labelFileName = new Label (Translator.GetString (G.no (-1358609668))) { Xalign = 0.0f };
			table.Attach (labelFileName, 0, 1, 1, 2,
			              AttachOptions.Fill,
			              AttachOptions.Fill,
			              4, 1);

			entryFileName = new Entry ();
			table.Attach (entryFileName, 1, 2, 1, 2,
			              AttachOptions.Expand | AttachOptions.Fill,
			              AttachOptions.Fill,
			              4, 1);

			buttonChoose = new Button { Label = Translator.GetString (G.no (-1358609728)) };
			// The filter uses the importer selected at click time. On confirm, the path fills the
			// entry and its directory becomes the next start folder.
			buttonChoose.Clicked += (o, args) => {
				IDataExchanger ex = Exchanger;
				var filter = new FileChooserFilter {
					Name = string.Format (G.no (-1358609818), ex.ExchangeType, string.Join (G.no (-1358609802), ex.FileMasks)),
					FileMasks = ex.FileMasks
				};

				string filename;
				if (PresentationDomain.OSIntegration.ChooseFileForOpen (Translator.GetString (G.no (-1358609795)),
				                                                        BusinessDomain.AppConfiguration.LastImportFolder, out filename, filter)) {
					entryFileName.Text = filename;
					// Remember last import folder
					BusinessDomain.AppConfiguration.LastImportFolder = System.IO.Path.GetDirectoryName (filename);
				}
			};
			table.Attach (buttonChoose, 2, 3, 1, 2,
			              AttachOptions.Fill,
			              AttachOptions.Fill,
			              4, 1);

			// The file row is shown here, and LoadExchangers hides it again for importers that do
			// not use files, so the call order matters.
			table.ShowAll ();

			vBox.PackStart (table, true, true, 10);
			
			// The progress widgets are packed from the end and are not covered by the table's
			// ShowAll, so they stay hidden until the job shows them. Because the bar is packed
			// first, it sits at the very bottom with the label above it.
			progressBar = new ProgressBar { Fraction = 0 };
			vBox.PackEnd (progressBar, false, true, 2);

			progressLabel = new Label ();
			vBox.PackEnd (progressLabel, false, true, 2);
			
			LoadExchangers ();

			return vBox;
		}

		/// <summary>
		/// An empty path is allowed because it means skipping the step; only a non-empty path to a
		/// file that does not exist is refused.
		/// </summary>
		public override bool Validate () {
			IDataExchanger exchanger = Exchanger;

			if (exchanger.UsesFile) {
				// Otherwise the void is important!
				if (!String.IsNullOrEmpty(entryFileName.Text)) {
					if (!File.Exists(entryFileName.Text)) {
						MessageError.ShowDialog(Translator.GetString(G.no (-1358609712)));
						return false;
					}
				}
			}
			
			return true;
		}

		public override bool CommitChanges (StepLocations step, Assistant assistant) {
			IDataExchanger exchanger = Exchanger;
			
			// With a file-based importer and an empty path, the step is marked skipped on the UI
			// thread and the method still returns true.
			if (exchanger.UsesFile && String.IsNullOrEmpty(entryFileName.Text)) {
				PresentationDomain.Invoke (() => step.ChangeStatus(StepStatus.Skipped));
				return true;
			}

			PropertyMap propertyMap;
			// A cancelled mapping dialog, an IOException or any other error returns false with no
			// job queued, each error case with its own message.
			try {
				using (ImportObjectsMapping<Location> p = new ImportObjectsMapping<Location> (Exchanger, entryFileName.Text)) {
					if (p.Run () != (int) DialogResponse.Ok) {
						return false;
					}
					propertyMap = p.PropertyMap;
				}
			} catch (IOException ex) {
				MessageError.ShowDialog (Translator.GetString (G.no (-1358609156)), ex: ex);
				return false;
			} catch (Exception ex) {
				MessageError.ShowDialog (Translator.GetString (G.no (-1358609304)), ex: ex);
				return false;
			}

			var bj = new BackgroundJob (step);
			bj.Action += delegate {
				// Stored in the StateHolder under a fixed key, this dictionary is shared by every
				// location's Validate during this run.
				var importedObjects = new Dictionary<int, bool>();
				PresentationDomain.Invoke (() => {
					progressLabel.Markup = new PangoStyle {
						Size = PangoStyle.TextSize.XX_Small,
						Text = Translator.GetString (G.no (-1358609647))
					};
					progressLabel.Show ();
					progressBar.Show ();
				});

				var state = new StateHolder ();
				state [G.no (-1358603307)] = importedObjects;
				// True while a progress update is waiting to run on the UI thread; callbacks
				// arriving in that window skip the update, so at most one is pending.
				bool cancelOperation = false;
				ExchangeHelper.ImportObjects<Location> (Exchanger, entryFileName.Text, propertyMap, callback: (Location o, long? ordinalNum, int currentNum, int totalNum, out bool cancel) => {
					if (!cancelOperation) {
						cancelOperation = true;

						PresentationDomain.Invoke (delegate {
							// increment 1 cause begins on 0 :/
							progressBar.Fraction = (double) currentNum/(totalNum - 1);
							progressBar.Text = string.Format (
								Translator.GetString(G.no (-1358603457)), 
								currentNum + 1, totalNum
							);
							cancelOperation = false;
						});
					}

					// Always false, so the import continues to the end of the source.
					cancel = false;

					// Locations that fail validation are skipped silently; the rest are saved as
					// they arrive.
					if (!o.Validate (FormHelper.SilentValidationCallback, state))
						return;

					o.CommitChanges ();
				});

				// After the last location, the label switches to green completion text and the bar
				// is hidden.
				PresentationDomain.Invoke (delegate {
					progressLabel.Markup = new PangoStyle {
						Size = PangoStyle.TextSize.XX_Small,
						Color = Colors.Green,
						Text = Translator.GetString (G.no (-1358610156))
					};
					progressBar.Hide ();
				});
			};

			assistant.EnqueueBackgroundJob (bj);

			return true;
		}

		/// <summary>
		/// The change handler is called directly after the combo is loaded, so the file row matches
		/// the initially selected importer.
		/// </summary>
		void LoadExchangers () {
			IEnumerable<IDataImporter> exchangers = 
				from ie in BusinessDomain.DataImporters.Cast<IDataImporter>() 
				where ie.SupportsType (typeof(Location)) && ie.IsAvailable
				select ie;

			var exchangerList = exchangers
				.Select(v => new KeyValuePair<string, IDataImporter>(v.ExchangeType, v))
				.ToList();
			exchangerList.Sort((v1, v2) => string.Compare(v1.Key, v2.Key));

			comboExchanger.Load (exchangerList, G.no (-1358604084), G.no (-1358609904));
			comboExchanger.Changed += HandleComboExchangerChanged;
			HandleComboExchangerChanged (this, EventArgs.Empty);
		}

		/// <summary>
		/// The file label, entry and browse button appear only when the selected importer reads
		/// from a file.
		/// </summary>
		void HandleComboExchangerChanged (object sender, EventArgs e) {
			IDataExchanger ex = Exchanger;

			if (ex.UsesFile) {
				labelFileName.Visible = true;
				entryFileName.Visible = true;
				buttonChoose.Visible = true;
			} else {
				labelFileName.Visible = false;
				entryFileName.Visible = false;
				buttonChoose.Visible = false;
			}
		}
	}
}
