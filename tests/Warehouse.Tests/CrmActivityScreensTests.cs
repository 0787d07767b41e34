using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Warehouse.AdvancedOperations.Business.CRM;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Xunit;

namespace Warehouse.Tests
{
	/// <summary>025's CRM activity screens over a SQLite database, unlicensed.</summary>
	[Collection ("ModulesDatabase")]
	public class CrmActivityScreensTests
	{
		static CrmActivityScreensTests ()
		{
			Application.Init ();
		}

		static string Text (Dialog dialog) => string.Join (" ", All<Label> (dialog).Select (l => l.Text));

		static IEnumerable<T> All<T> (Widget widget) where T : Widget =>
			(widget is T found ? new [] { found } : new T [0]).Concat ((widget as Container)?.Children.SelectMany (All<T>) ?? new T [0]);

		static CrmActivityTypeDefinition VisitType () => new CrmActivityTypeDefinition {
			Name = "Visit",
			Fields = new List<CrmActivityFieldDefinition> {
				new CrmActivityFieldDefinition { Label = "Subject", FieldType = CrmFieldType.Text, SortOrder = 1 },
				new CrmActivityFieldDefinition { Label = "People", FieldType = CrmFieldType.Integer, SortOrder = 2 },
			}
		};

		// the layout loads and the fields are laid out from the type, then the activity's type is stored under a hidden key
		[Fact]
		public void ThePageStopsAtTheHiddenKeyOfItsTypeAndSavesNothing () => BusinessServicesTests.Run ("SQLite", provider => {
			BusinessDomain.InitAddins (System.IO.Path.Combine (System.IO.Path.GetTempPath (), "advanced-operations-addins"));
			BusinessDomain.LoggedUser = new User { Id = 1, Name = "Owner" };
			try {
				var error = Assert.Throws<System.Reflection.TargetInvocationException> (() => Activator.CreateInstance (typeof (BusinessDomain).Assembly.GetType ("CrmActivityPage"), VisitType ()));
				Assert.Contains ("CrmActivity.set_ActivityTypeId", error.InnerException.StackTrace);
				Assert.Contains ("ResourceStrings", error.InnerException.StackTrace);
				Assert.Equal (0L, provider.ExecuteScalar<long> ("SELECT COUNT(*) FROM operations WHERE OperType = @type", new DbParam ("type", OperationType.CrmActivity)));
			} finally {
				BusinessDomain.LoggedUser = null;
			}
		});

		// the chooser's preview shows the saved activity's partner and the fields of its type that hold a value
		[Fact]
		public void ThePreviewShowsTheFieldsOfItsTypeThatHoldAValue () => BusinessServicesTests.Run ("SQLite", provider => {
			BusinessDomain.InitAddins (System.IO.Path.Combine (System.IO.Path.GetTempPath (), "advanced-operations-addins"));
			Partner partner = new Partner { Name = "Lead" }.CommitChanges ();
			CrmActivityTypeDefinition type = VisitType ();
			var activity = new Warehouse.AdvancedOperations.Business.Operations.CrmActivity { PartnerId = partner.Id, ActivityTypeDefinition = type };
			activity.SetFieldValue (type.Fields [0].Id.ToString (), "Demo");
			activity.Commit ();

			var preview = (Warehouse.Presentation.Preview.PreviewOperation) Activator.CreateInstance (typeof (BusinessDomain).Assembly.GetType ("CrmActivityPreview"));
			preview.LoadOperation (activity);
			string [] texts = All<Label> (preview).Where (l => l.Visible || l.Parent?.Visible == true).Select (l => l.Text).ToArray ();
			Assert.Contains ("Lead", texts);
			Assert.Contains ("Demo", texts);
			Assert.DoesNotContain ("People", string.Join (" ", texts));
			preview.Destroy ();
		});

		// the list of activity types and the activities' chooser (its search sources are the types' fields) read the types from the settings table under a hidden key as they open
		[Theory]
		[InlineData ("CrmActivityTypeChooser")]
		[InlineData ("CrmActivityChooser")]
		public void TheListsStopAtTheHiddenKeyOfTheActivityTypes (string listClass) => BusinessServicesTests.Run ("SQLite", provider => {
			Type type = typeof (BusinessDomain).Assembly.GetType (listClass);
			object [] arguments = type.GetConstructors () [0].GetParameters ().Length == 0 ? new object [0] : new object [] { Warehouse.Presentation.DocumentChoiceType.Choose };
			var error = Assert.Throws<System.Reflection.TargetInvocationException> (() => Activator.CreateInstance (type, arguments));
			Assert.Contains ("CrmActivityTypeManager.GetAll", error.InnerException.StackTrace);
			Assert.Contains ("ResourceStrings", error.InnerException.StackTrace);
		});

		// the printer and the editor registered for CRM activities print and open nothing while the installation was given no CRM feature word
		[Fact]
		public void ThePrinterAndTheEditorOfActivitiesDoNothingWhileActivitiesAreOff () => BusinessServicesTests.Run ("SQLite", provider => {
			BusinessDomain.InitAddins (System.IO.Path.Combine (System.IO.Path.GetTempPath (), "advanced-operations-addins"));
			var activity = new Warehouse.AdvancedOperations.Business.Operations.CrmActivity { PartnerId = new Partner { Name = "Lead" }.CommitChanges ().Id, ActivityTypeDefinition = VisitType () };
			activity.Commit ();
			var printer = Assert.Single (Mono.Addins.AddinManager.GetExtensionObjects<Warehouse.Presentation.IOperationPrinter> ("/Warehouse/Presentation/OperationPrinter"), p => p.SupportedType == OperationType.CrmActivity);
			Assert.Equal ("CrmActivityPrinter", printer.GetType ().Name);
			Assert.False (Warehouse.Presentation.EntityPrinter.PrintOperations (OperationType.CrmActivity, activity.Id));
			var editor = Assert.Single (Mono.Addins.AddinManager.GetExtensionObjects<Warehouse.Presentation.IOperationEditor> ("/Warehouse/Presentation/OperationEditor"), e => e.SupportedType == OperationType.CrmActivity);
			Assert.Equal ("CrmActivityOperationEditor", editor.GetType ().Name);
			Assert.False (Warehouse.Presentation.EntityEditor.EditOperation (OperationType.CrmActivity, activity.Id));
		});
	}
}
