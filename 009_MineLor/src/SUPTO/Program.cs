/*
 * Entry point for the SUPTO edition. It sets product identity, storage locations and the locked
 * workflow manager types. It hooks database events so each database is bound to the "bg"
 * localization, and it builds a custom splash screen with a progress bar before handing control to
 * PresentationDomain.Run. All of this setup comes before the Run call.
 */
using System;
using Gtk;
using Warehouse.Data;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

namespace MineLor.SUPTO
{
	public class Program
	{
		static CustomProgressBar splashProgress;
		
		[STAThread]
		public static void Main(string[] args)
		{
			DataHelper.ProductName = "MineLor";
			DataHelper.ProductFullName = "MineLor SUPTO";
			DataHelper.ProductSupportEmail = "support@vendor.example";
			DataHelper.CompanyName = "Obrarix";
			DataHelper.CompanyWebSite = "https://vendor.example";
			DataHelper.DownloadsPage = "https://vendor.example/en/downloads/";
			// The suffix gives this edition its own data folders, apart from the folders used
			// without it.
			StoragePaths.CommonAppDataFolder += " SUPTO";
			StoragePaths.UserAppDataFolder += " SUPTO";
			StoragePaths.ConfigFile = "MineLor.SUPTO.exe.config";
			ConfigurationProvider.CustomDefaults["EmailSubject"] = "MineLor SUPTO";
			WorkflowManagerBase.LockedWorkflowManagerType = typeof(WorkflowManagerBulgariaSUPTO);
			Warehouse.Presentation.Workflow.UIWorkflowManagerBase.LockedWorkflowManagerType = typeof(Warehouse.Presentation.Workflow.UIWorkflowManagerBulgariaSUPTO);
			BusinessDomain.DatabaseConnected += (sender, a) =>
			{
				var config = BusinessDomain.AppConfiguration;
				// The code is re-read from the database before the check, so a value held from
				// earlier is not trusted.
				config.ReloadDatabaseSetting(() => config.LocalizationCode);
				if(config.LocalizationCode == "bg")
					return;
				// A database that is not yet "bg" is converted only after three gates, each of
				// which cancels the connection on failure: the user must confirm, log in
				// successfully and be an owner. The dialogs run through ComponentHelper.Invoke
				// after the splash is hidden.
				ComponentHelper.Invoke(() =>
				{
					SplashScreen.HideSplash();
					if((int)Message.ShowQuestionDialog(
							Translator.GetString("Database not Compatible"),
							string.Format(Translator.GetString("This database is not compatible with {0}. Do you want to convert it? This action cannot be reversed!"), DataHelper.ProductFullName),
							"",
							"Icons.Question32.png",
							MessageButtons.NoYes,
							null) != (int)ResponseType.Yes)
					{
						a.Cancelled = true;
						return;
					}
					User user;
					using(var dlg = UserLoginBase.Create(UserLoginBase.LoginAction.Login))
					{
						if(dlg.Run() != ResponseType.Ok)
						{
							a.Cancelled = true;
							return;
						}
						user = dlg.SelectedUser;
					}
					if(!user.UserLevel.IsOwner)
					{
						MessageError.ShowDialog(Translator.GetString("Only owners can convert the database!"), ErrorSeverity.Warning, null, MessageButtons.OK);
						a.Cancelled = true;
						return;
					}
					config.LocalizationCode = "bg";
					// Saving marks the database as converted, so the next connection returns early
					// at the "bg" check.
					config.SaveSetting(() => config.LocalizationCode);
				}, true, true);
			};
			// New databases are stamped "bg" at once, so they never trigger the conversion prompt.
			BusinessDomain.DatabaseCreated += (sender, a) =>
			{
				var config = BusinessDomain.AppConfiguration;
				config.LocalizationCode = "bg";
				config.SaveSetting(() => config.LocalizationCode);
			};

			splashProgress = new CustomProgressBar();
			SplashScreen.ConstructScreen = (splash, bitmap, label, progress) =>
			{
				var vbox = new VBox();
				label.Xalign = 0.5f;
				var labelAlign = new Alignment(0, 0, 1, 1) { BottomPadding = 76 };
				labelAlign.Add(label);
				// PackEnd stacks from the bottom up: the label is packed first and sits lowest,
				// and the progress bar sits above it.
				vbox.PackEnd(labelAlign, false, true, 0);
				splashProgress.HeightRequest = 7;
				var progressAlign = new HBox();
				// The padding of 58 is applied on both sides of the bar, which keeps it inset from
				// the splash edges.
				progressAlign.PackStart(splashProgress, true, true, 58);
				vbox.PackEnd(progressAlign, false, true, 10);
				splash.Add(vbox);
			};
			SplashScreen.ChangeProgress = (splash, fraction) => 
			{ 
				// The splash progress is routed to the shared bar, whose setter queues a redraw.
				splashProgress.Fraction = fraction; 
			};

			PresentationDomain.Run(new Resources.ResourceHandler(), pinStyleColor: "#ACACAC", args: args, forExecutables: FileSignatures.AllSignatures);
		}
	}
}
