using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Presentation.Widgets;

namespace Warehouse.Presentation.Dialogs
{
	/// <summary>
	/// Makes or edits a record (a location, a user): its code and name on the first tab, and one
	/// more tab for each page registered at the editor's page path, in the order of their priority,
	/// with their check boxes under the fields; each widget registered at the editor's main widget
	/// path takes a column beside the fields. OK refuses an empty name or a page that does not
	/// validate, else stores the record, then the pages.
	/// </summary>
	public abstract class EditNewWithPages<T, TPage> : EditNew where T : class, IPersistableEntity<T>, new () where TPage : class, IEditNewPage<T>
	{
		protected readonly Notebook nbkMain = new Notebook { Name = "nbkMain" };
		protected readonly Table tblFields = new Table (2, 2, false) { RowSpacing = 4, ColumnSpacing = 6, BorderWidth = 6 };
		readonly VBox vbxPagesVisibility = new VBox ();
		protected readonly Entry txtCode = new Entry { Name = "txtCode" };
		protected readonly Entry txtName = new Entry { Name = "txtName" };
		protected List<TPage> pages;

		public T Entity { get; }

		protected EditNewWithPages (T entity, string code, string name, string title)
		{
			Entity = entity ?? new T ();
			dlgEditNew.Title = title;
			AttachField (0, Translator.GetString ("Code:"), txtCode, code);
			AttachField (1, Translator.GetString ("Name:"), txtName, name);
			VBox general = new VBox ();
			general.PackStart (tblFields, false, false, 0);
			general.PackStart (vbxPagesVisibility, false, false, 0);
			nbkMain.AppendPage (general, new Label (Translator.GetString ("General")));
			nbkMain.ShowAll ();
			algContents.Add (nbkMain);
			dlgEditNew.Shown += (sender, e) => txtName.GrabFocus ();
		}

		void AttachField (uint row, string label, Entry entry, string value)
		{
			tblFields.Attach (new Label (label) { Xalign = 0 }, 0, 1, row, row + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
			tblFields.Attach (entry, 1, 2, row, row + 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 0);
			entry.Text = value ?? string.Empty;
		}

		/// <summary>
		/// The add-ins' pages at pagePath become tabs; a page that fails to load is logged and left
		/// out. The widgets at widgetPath are loaded by loadWidget and each takes a column beside
		/// the fields; one that fails is logged and left out.
		/// </summary>
		protected void InitializePages<TWidget> (string pagePath, string widgetPath, Action<TWidget> loadWidget) where TWidget : Widget
		{
			pages = new List<TPage> ();
			foreach (TPage page in PresentationDomain.GetAddins<TPage> (pagePath).OrderBy (page => page.Priority)) {
				Widget label = page.PageLabel;
				label.Show ();
				page.Index = nbkMain.AppendPage ((Widget) (object) page, label);
				bool loaded = false;
				PresentationDomain.RunAddin (() => { page.Load (Entity); loaded = true; });
				if (!loaded) {
					nbkMain.RemovePage (page.Index);
					continue;
				}
				pages.Add (page);
				if (page.VisibilityWidget != null)
					vbxPagesVisibility.PackStart (page.VisibilityWidget, false, false, 0);
			}
			foreach (TWidget widget in PresentationDomain.GetAddins<TWidget> (widgetPath))
				PresentationDomain.RunAddin (() => {
					loadWidget (widget);
					tblFields.Attach (widget, tblFields.NColumns, tblFields.NColumns + 1, 0, tblFields.NRows, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
				});
		}

		/// <summary>Writes the entries' values, trimmed, into the record.</summary>
		protected abstract void CollectEntity (string code, string name);

		protected override void btnOK_Clicked (object o, EventArgs args)
		{
			if (txtName.Text.Trim ().Length == 0) {
				MessageError.ShowDialog (Translator.GetString ("The name cannot be empty!"), ErrorSeverity.Warning);
				nbkMain.CurrentPage = 0;
				txtName.GrabFocus ();
				return;
			}
			// A page whose check fails is logged and refuses.
			TPage refused = pages.FirstOrDefault (page => {
				bool valid = false;
				PresentationDomain.RunAddin (() => valid = page.Validate ());
				return !valid;
			});
			if (refused != null) {
				nbkMain.CurrentPage = refused.Index;
				return;
			}

			CollectEntity (txtCode.Text.Trim (), txtName.Text.Trim ());
			Entity.CommitChanges ();
			foreach (TPage page in pages)
				page.CommitChanges (Entity);
			base.btnOK_Clicked (o, args);
		}
	}
}
