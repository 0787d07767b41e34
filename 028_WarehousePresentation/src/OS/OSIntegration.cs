using System;
using Gtk;
using Warehouse.Business;
using Warehouse.Component;

namespace Warehouse.Presentation.OS
{
	/// <summary>
	/// Makes the menu items of the main window for the desktop the program runs on; reached as
	/// PresentationDomain.OSIntegration.
	/// </summary>
	public class OSIntegration
	{
		public MenuItemBase CreateMenuItem (string name, Func<string> text, params MenuItemBase [] subItems)
		{
			return new MenuItemBase (name, text, false, subItems);
		}

		public MenuItemBase CreateCheckMenuItem (string name, Func<string> text)
		{
			return new MenuItemBase (name, text, false, null) { IsCheck = true };
		}

		public MenuItemBase CreateSeparator (string name)
		{
			return new MenuItemBase (name, null, true, null);
		}

		/// <summary>Asks for an existing file; false when the user cancels.</summary>
		public bool ChooseFileForOpen (string title, string folder, out string fileName, params FileChooserFilter [] filters)
		{
			return ChooseFile (title, FileChooserAction.Open, folder, null, out fileName, out _, filters);
		}

		/// <summary>Asks for a file to open or to save, and which of the filters was chosen with it.</summary>
		public bool ChooseFile (string title, bool save, string defaultName, out string fileName, out FileChooserFilter chosenFilter, params FileChooserFilter [] filters)
		{
			return ChooseFile (title, save ? FileChooserAction.Save : FileChooserAction.Open, null, defaultName, out fileName, out chosenFilter, filters);
		}

		/// <summary>Asks where to save a file, proposing <paramref name="defaultName"/>.</summary>
		public bool ChooseFileForSave (string title, string folder, string defaultName, out string fileName, params FileChooserFilter [] filters)
		{
			return ChooseFile (title, FileChooserAction.Save, folder, defaultName, out fileName, out _, filters);
		}

		/// <summary>Asks for a folder; <paramref name="chosen"/> keeps its value when the user cancels.</summary>
		public bool ChooseFolder (string title, string folder, ref string chosen)
		{
			string fileName;
			if (!ChooseFile (title, FileChooserAction.SelectFolder, folder, null, out fileName, out _))
				return false;
			chosen = fileName;
			return true;
		}

		static bool ChooseFile (string title, FileChooserAction action, string folder, string defaultName, out string fileName, out FileChooserFilter chosenFilter, params FileChooserFilter [] filters)
		{
			fileName = null;
			chosenFilter = null;
			var fileFilters = new Dictionary<FileFilter, FileChooserFilter> ();
			using (var dialog = new FileChooserDialog (title, ComponentHelper.TopWindow, action,
				Translator.GetString ("Cancel"), ResponseType.Cancel, Translator.GetString ("OK"), ResponseType.Accept)) {
				dialog.DoOverwriteConfirmation = action == FileChooserAction.Save;
				if (!string.IsNullOrEmpty (folder) && System.IO.Directory.Exists (folder))
					dialog.SetCurrentFolder (folder);
				if (!string.IsNullOrEmpty (defaultName))
					dialog.CurrentName = defaultName;
				foreach (FileChooserFilter filter in filters ?? new FileChooserFilter [0]) {
					var fileFilter = new FileFilter { Name = filter.Name };
					foreach (string mask in filter.FileMasks ?? new string [0])
						fileFilter.AddPattern (mask);
					dialog.AddFilter (fileFilter);
					fileFilters.Add (fileFilter, filter);
				}
				bool chosen = dialog.Run () == (int) ResponseType.Accept;
				if (chosen) {
					fileName = dialog.Filename;
					if (dialog.Filter != null)
						fileFilters.TryGetValue (dialog.Filter, out chosenFilter);
				}
				dialog.Destroy ();
				return chosen;
			}
		}
	}
}
