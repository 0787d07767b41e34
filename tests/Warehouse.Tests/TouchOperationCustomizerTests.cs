using System;
using System.IO;
using System.Linq;
using Gtk;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Business.TouchOperations;
using Warehouse.Presentation;
using Xunit;

namespace Warehouse.Tests
{
	/// <summary>
	/// 025's touch-screen operation customizer (TouchOperationCustomizer), found where 020's order
	/// page reads its customizers.
	/// </summary>
	public class TouchOperationCustomizerTests
	{
		static TouchOperationCustomizerTests ()
		{
			Application.Init ();
		}

		class TouchPage : WbpBase
		{
			readonly string title;

			public TouchPage (string title)
			{
				this.title = title;
			}

			public override string PageTitle => title;
		}

		// the customizer leaves a page that is not a touch page alone; on a touch page it reads the selections kept for the operation's type and stops at the hidden key of the note editor it would place
		[Fact]
		public void TheCustomizerTakesOnlyTouchPagesAndStopsAtTheNoteEditorsHiddenKey () => BusinessServicesTests.Run ("SQLite", provider => {
			BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "touch-customizer-addins"));
			ITouchOperationScreenCustomizer customizer = AddinManager.GetExtensionObjects<ITouchOperationScreenCustomizer> ("/TouchScreen/OperationScreenCustomizers").Single (c => c.GetType ().Name == "TouchOperationCustomizer");
			var area = new Alignment (0, 0, 1, 1);
			customizer.InitializePage (new TouchPage ("Order"), new Sale (), area);
			Assert.Null (area.Child);

			Exception error = Record.Exception (() => customizer.InitializePage (new TouchPage ("Touch order"), new Sale (), area));
			Assert.Contains ("OperationNoteEditor.get_Key", error.StackTrace);
			Assert.Contains ("StringResolver", error.StackTrace);
		});
	}
}
