/*
 * Sets the product identity and config defaults, then starts the presentation layer. It hooks a
 * check that refuses databases no workflow manager can handle. It also replaces the splash
 * screen's layout and progress display with a CustomProgressBar. Every setting is made before
 * PresentationDomain.Run, which is called last.
 */
using MineLor.Resources;
using System;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Action = System.Action;

namespace MineLor
{
	public class Program
	{
		/// <summary>
		/// A single instance shared by the splash layout callback and the progress callback.
		/// </summary>
		static CustomProgressBar splashProgress;
		
		[STAThread]
		public static void Main (string[] args)
		{
			DataHelper.ProductName = "MineLor";
			DataHelper.ProductFullName = "MineLor Universal";
			DataHelper.ProductSupportEmail = "support@vendor.example";
			DataHelper.CompanyName = "Obrarix";
			DataHelper.CompanyWebSite = "https://vendor.example";
			DataHelper.DownloadsPage = "https://vendor.example/en/downloads/";
			StoragePaths.ConfigFile = "MineLor.exe.config";
			ConfigurationProvider.CustomDefaults["EmailSubject"] = "MineLor";

			// On database connected check to make sure db is compatible
			BusinessDomain.DatabaseConnected += (sender, a) => {
				var config = BusinessDomain.AppConfiguration;
				// The localization code is reloaded from the newly connected database before the
				// comparison.
				config.ReloadDatabaseSetting(() => config.LocalizationCode);

				var localizationCode = config.LocalizationCode;

				if (WorkflowManagerBase.AllWorkflowManagers.Any(m => m.LocalizationCode == localizationCode)) {
					// This is the correct product for the database
					return;
				}

				// The dialog runs through ComponentHelper.Invoke. Setting Cancelled tells the
				// sender to reject the connection.
				ComponentHelper.Invoke(() => {
					SplashScreen.HideSplash();
					MessageError.ShowDialog(string.Format(Translator.GetString("This database is not compatible with {0}. Please make sure you are using the correct product to access it!"), DataHelper.ProductFullName), ErrorSeverity.Stop);
					a.Cancelled = true;
				}, true, true);
			};
			
			splashProgress = new CustomProgressBar();
			SplashScreen.ConstructScreen = (splash, bitmap, label, progress) => {
				var vBox = new VBox();
				label.Xalign = 0.5f;
				var labelAlignment = new Alignment(0, 0, 1, 1) {BottomPadding = 76};
				labelAlignment.Add(label);
				// PackEnd fills from the bottom, so the progress bar packed next sits above the
				// label.
				vBox.PackEnd(labelAlignment, false, true, 0);
				splashProgress.HeightRequest = 7;
				var hBox = new HBox();
				// The padding of 58 keeps the bar inset from both sides of the splash.
				hBox.PackStart(splashProgress, true, true, 58);
				vBox.PackEnd(hBox, false, true, 10);
				splash.Add(vBox);
			};
			SplashScreen.ChangeProgress = (splash, fraction) => {
				splashProgress.Fraction = fraction;
			};
			PresentationDomain.Run(new ResourceHandler(), "#ACACAC", args, FileSignatures.AllSignatures);
		}
	}
}
