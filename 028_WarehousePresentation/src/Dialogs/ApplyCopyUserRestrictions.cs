/*
 * Shows a list of every user except the given one and, on OK, replaces restriction records of one
 * or more users with those of another. With multiSelect false (copy mode), the highlighted row is
 * the source and the given user is the only destination. With multiSelect true (apply mode), the
 * given user is the source and every checked row is a destination. The mode and the source user
 * are stored before Initialize is called, because the form setup reads them. The toggle handler
 * keeps selectedUsers in step with the checkbox column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Data;

namespace Warehouse.Presentation.Dialogs
{
	public class ApplyCopyUserRestrictions : DialogBase
	{
		private bool multiSelect;
		private readonly User originalUser;
		private TreeStore usersTreeStore;
		/// <summary>
		/// Changed only by toggleCell_Toggled and read only in apply mode.
		/// </summary>
		private List<User> selectedUsers;

		[Builder.Object] protected Dialog dlgApplyCopyRestrictions;
		[Builder.Object] protected Label lblTitle;
		[Builder.Object] protected TreeView treeView;
		[Builder.Object] protected Button btnOK;
		[Builder.Object] protected Button btnCancel;
		[Builder.Object] private Box algDialogIcon;

		public override Dialog DialogControl { get { return dlgApplyCopyRestrictions; } }

		public ApplyCopyUserRestrictions(User originalUser, bool multiSelect = false)
		{
			this.multiSelect = multiSelect;
			this.originalUser = originalUser;
			selectedUsers = new List<User>();
			Initialize();
		}

		protected override void InitializeForm()
		{
			FormHelper.LoadGlade(this, "Dialogs.ApplyCopyRestrictions.ui", "dlgApplyCopyRestrictions");

			var dialogIcon = FormHelper.LoadImage(string.Format("UserRestrictions{0}.png", (multiSelect ? "ApplyTo" : "CopyFrom")), 32, 32);
			algDialogIcon.Add(dialogIcon);
			dialogIcon.Show();

			lblTitle.SetFontCss(ExtraFonts.FromString("bold"));
			btnOK.SetChildImage(FormHelper.LoadImage("Ok.png", 24, 24));
			btnCancel.SetChildImage(FormHelper.LoadImage("Cancel.png", 24, 24));

			// In apply mode OK stays disabled until a row is checked. In copy mode it is enabled
			// even with no row highlighted.
			btnOK.Sensitive = !multiSelect;

			dlgApplyCopyRestrictions.HeightRequest = 500;
			dlgApplyCopyRestrictions.WidthRequest = 450;

			base.InitializeForm();
			InitializeFormStrings();
			InitializeTreeView();
		}

		protected void InitializeTreeView()
		{
			// Columns: 0 is the shown name, 1 is the checked state and 2 is the User object that
			// the handlers read back.
			usersTreeStore = new TreeStore(typeof(string), typeof(bool), typeof(object));

			// Leaving out the given user keeps it from being its own source or destination.
			foreach (var user in User.GetAll(BusinessDomain.LoggedUser.UserLevel).Where(u => u.Id != originalUser.Id))
				usersTreeStore.AppendValues(user.Name, false, user);

			treeView.Model = usersTreeStore;

			var userCell = new CellRendererText() { Editable = false };
			var userColumn = new TreeViewColumn() { Title = Translator.GetString("User") };
			userColumn.PackStart(userCell, true);
			userColumn.AddAttribute(userCell, "text", 0);

			var toggleCell = new CellRendererToggle() { Activatable = true };
			toggleCell.Toggled += toggleCell_Toggled;

			// The checkbox column is hidden in copy mode, where the highlighted row is used
			// instead.
			var selectColumn = new TreeViewColumn() { Title = Translator.GetString("Selected"), Visible = multiSelect };
			selectColumn.PackStart(toggleCell, true);
			selectColumn.AddAttribute(toggleCell, "active", 1);

			treeView.AppendColumn(userColumn);
			treeView.AppendColumn(selectColumn);
			TreeViewCompat.ToggleOnTouch(treeView, selectColumn, toggleCell);
		}

		protected override void InitializeFormStrings()
		{
			if (multiSelect)
			{
				dlgApplyCopyRestrictions.Title = Translator.GetString("Select Users");
				lblTitle.Text = Translator.GetString("Apply current restrictions to:");
			}
			else
			{
				dlgApplyCopyRestrictions.Title = Translator.GetString("Select User");
				lblTitle.Text = Translator.GetString("Copy restrictions from:");
			}

			btnOK.SetChildLabelText(Translator.GetString("OK"));
			btnCancel.SetChildLabelText(Translator.GetString("Cancel"));
		}

		protected void btnOK_Clicked(object o, EventArgs e)
		{
			if (multiSelect)
				CommitApplyTo();
			else
				CommitCopyFrom();

			// The dialog responds Ok even when the confirmation was declined or nothing was
			// selected.
			dlgApplyCopyRestrictions.Respond(ResponseType.Ok);
		}

		protected void btnCancel_Clicked(object o, EventArgs e)
		{
			dlgApplyCopyRestrictions.Respond(ResponseType.Cancel);
		}

		protected void toggleCell_Toggled(object o, ToggledArgs args)
		{
			TreeIter iter;
			usersTreeStore.GetIterFromString(out iter, args.Path);

			var user = (User)treeView.Model.GetValue(iter, 2);
			// The new state is the inverse of the stored flag. Writing it back before updating the
			// list keeps the checkbox and selectedUsers matching.
			var status = !(bool)treeView.Model.GetValue(iter, 1);

			usersTreeStore.SetValue(iter, 1, status);
			if (status)
				selectedUsers.Add(user);
			else
				selectedUsers.Remove(user);

			// Unchecking the last user disables OK again.
			btnOK.Sensitive = selectedUsers.Count > 0;
		}

		protected void CommitApplyTo()
		{
			var message = string.Format(Translator.GetString("Are you sure you want to apply restrictions from {0} to selected users?"), originalUser.Name);
			if (Message.ShowQuestionDialog(Translator.GetString("Confirmation"), message) == MessageResponse.No)
				return;

			ApplyRestrictionsTo(originalUser.Id, selectedUsers);
		}

		private void ApplyRestrictionsTo(long userFromId, List<User> users)
		{
			// The source records are read once, before the transaction starts.
			var sourceUserRestrictions = UserRestriction.GetByUser(userFromId);

			using (var dbTransaction = new DbTransaction(BusinessDomain.DataAccessProvider))
			{
				// Each destination's existing restrictions are deleted first, so the result equals
				// the source set rather than a merge of the two.
				foreach (var destinationUser in users)
					UserRestriction.DeleteRestrictions(destinationUser.Id);

				var list = new List<UserRestriction>();
				// One record is added per source restriction per destination. For example, 3
				// restrictions and 2 users give 6 records. An empty source leaves every
				// destination with no restrictions.
				foreach (var restriction in sourceUserRestrictions)
				{
					foreach (var destinationUser in users)
					{
						list.Add(new UserRestriction()
						{
							UserId = destinationUser.Id,
							Name = restriction.Name,
							State = restriction.State
						});
					}
				}

				UserRestriction.CommitChanges(list);
				// This is reached only if CommitChanges returns without throwing.
				dbTransaction.Complete();
			}
		}

		protected void CommitCopyFrom()
		{
			TreeIter iter;
			// If no row is highlighted, nothing is copied.
			if (!treeView.Selection.GetSelected(out iter))
				return;

			var user = (User)treeView.Model.GetValue(iter, 2);
			var message =  string.Format(Translator.GetString("Are you sure you want to copy restrictions from {0} to {1}?"), user.Name, originalUser.Name);

			if (Message.ShowQuestionDialog(Translator.GetString("Confirmation"), message) == MessageResponse.No)
				return;

			// The given user is the only destination, so its restrictions are replaced by those of
			// the chosen user.
			ApplyRestrictionsTo(user.Id, new List<User>() { originalUser });
		}
	}
}
