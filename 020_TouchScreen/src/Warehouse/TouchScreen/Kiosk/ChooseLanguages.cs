using System.Collections.Generic;
using System.Linq;
using System.Text;
using Warehouse.Business;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Widgets;

namespace Warehouse.TouchScreen.Kiosk
{
	/// <summary>
	/// Dialog for selecting multiple available languages.
	/// </summary>
	public class ChooseLanguages : ChooseCheckBoxesBase<string>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ChooseLanguages"/> class.
		/// </summary>
		/// <param name="preSelected">List of values of the preselected checkboxes.</param>
		public ChooseLanguages(IEnumerable<string> preSelected) : base(preSelected, null)
		{
		}

		/// <summary>
		/// Gets the title of the Dialog.
		/// </summary>
		/// <value>The title.</value>
		protected override string Title
		{
			get
			{
				return Translator.GetString("Available languages");
			}
		}

		/// <summary>
		/// Gets the message that is shown when no checkbox is selected.
		/// </summary>
		/// <value>The message.</value>
		protected override string NoCheckBoxesSelectedMessage
		{
			get
			{
				// Null means no message is shown when nothing is checked, so an empty selection is
				// allowed.
				return null;
			}
		}

		/// <summary>
		/// Gets all possible values and their names.
		/// </summary>
		/// <returns>The all values.</returns>
		protected override IEnumerable<KeyValuePair<string, string>> GetAllValues()
		{
			// Keys are locale names and labels are display names with an initial capital; the
			// entry equal to excluded is left out.
			return BusinessDomain.GetAvailableLocales().Select(c => new KeyValuePair<string, string>(c.Name, c.DisplayName.ToFirstUpper())).Where(entry => entry.Key != excluded);
		}
	}
}
