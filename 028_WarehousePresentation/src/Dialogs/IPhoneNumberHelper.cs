namespace Warehouse.Presentation.Dialogs
{
	/// <summary>How ChoosePhoneNumber cleans, checks and writes the number typed, for one country's numbers.</summary>
	public interface IPhoneNumberHelper
	{
		string CleanPhoneNumberInput (string input);

		bool IsValidPhoneNumber (string number);

		string NormalizePhoneNumber (string number);
	}
}
