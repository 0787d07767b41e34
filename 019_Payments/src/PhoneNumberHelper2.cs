using Warehouse.Data;
using Warehouse.Presentation.Dialogs;

/// <summary>
/// Phone number helper implementation
/// </summary>
internal sealed class PhoneNumberHelper2 : IPhoneNumberHelper
{
    /// <summary>
    /// Normalizes the phone number to international format
    /// </summary>
    /// <param name="phoneNumber">The phone number to normalize</param>
    /// <returns>Normalized phone number</returns>
    public string NormalizePhoneNumber(string phoneNumber)
    {
        if (string.IsNullOrWhiteSpace(phoneNumber))
            return phoneNumber;

        // Remove all non-digit characters
        string digits = Str.Filter(phoneNumber, char.IsDigit);

        // Exactly nine digits are taken as a local number and get the 357 prefix, e.g. 99123456
        // with a leading digit gives 357 plus nine digits.
        if (digits.Length == 9)
        {
            // 9 digits: add 357
            digits = "357" + digits;
        }
        else if (digits.StartsWith("99"))
        {
            // A number starting with 99 loses its first digit, e.g. "9912345678" becomes
            // "912345678", with no prefix added.
            digits = digits.Substring(1);
        }
        else if (digits.StartsWith("0"))
        {
            // Starts with 0: remove 0 and add 357
            digits = "357" + digits.Substring(1);
        }

        // Null or blank input is returned unchanged; other input comes back as digits only.
        return digits;
    }

    /// <summary>
    /// Validates if the phone number is a valid mobile number
    /// </summary>
    /// <param name="phoneNumber">The phone number to validate</param>
    /// <returns>True if valid, false otherwise</returns>
    public bool IsValidPhoneNumber(string phoneNumber)
    {
        if (string.IsNullOrWhiteSpace(phoneNumber))
            return false;

        string normalized = NormalizePhoneNumber(phoneNumber);

        // Normalized numbers should be 12 digits starting with 357
        return normalized?.Length == 12 && normalized.StartsWith("357");
    }

    /// <summary>
    /// Cleans and formats phone number input by allowing only numbers and + character
    /// </summary>
    /// <param name="input">The input string to clean</param>
    /// <returns>Cleaned phone number string</returns>
    public string CleanPhoneNumberInput(string input)
    {
        // Null and empty input give an empty string, never null.
        if (string.IsNullOrEmpty(input))
            return string.Empty;

        string result = string.Empty;

        // Allow only digits and + character
        foreach (char c in input)
        {
            if (char.IsDigit(c) || c == '+')
            {
                // A plus sign is kept wherever it appears, not only at the start.
                result += c.ToString();
            }
        }

        return result;
    }
}
