using System;
using System.Text;
using System.Text.RegularExpressions;
using Warehouse.Presentation.Dialogs;

sealed class PhoneNumberHelper : IPhoneNumberHelper
{
	public string NormalizePhoneNumber(string number)
	{
		if (string.IsNullOrWhiteSpace(number))
		{
			return null;
		}
		
		// Clean the input first
		string cleanedNumber = CleanPhoneNumberInput(number);
		
		// Lithuanian number handling
		if (cleanedNumber.StartsWith("+370"))
		{
			// Already E.164 format
			return cleanedNumber;
		}
		
		// The "370" country code is rewritten with a leading plus.
		if (cleanedNumber.StartsWith("370"))
		{
			return "+370" + cleanedNumber.Substring(3);
		}
		
		return cleanedNumber;
	}

	public bool IsValidPhoneNumber(string number)
	{
		if (string.IsNullOrWhiteSpace(number))
		{
			return false;
		}
		
		string normalized = NormalizePhoneNumber(number);
		
		// Numbers with +370 must be 10 to 15 characters long, others 9 to 14, with the plus
		// included.
		if (normalized.StartsWith("+370"))
		{
			return normalized.Length >= 10 && normalized.Length <= 15;
		}
		
		// International
		return normalized.Length >= 9 && normalized.Length <= 14;
	}

	/// <summary>
	/// Keeps digits and at most one plus sign, and that only as the first character; "++3 70"
	/// becomes "+370". Blank input gives an empty string.
	/// </summary>
	public string CleanPhoneNumberInput(string input)
	{
		if (string.IsNullOrWhiteSpace(input))
		{
			return string.Empty;
		}
		
		// Remove all non-digit and non-plus characters
		string cleaned = Regex.Replace(input, @"[^\d\+]", string.Empty);
		
		// Build string char by char for better control
		StringBuilder result = new StringBuilder();
		int plusCount = 0;
		
		foreach (char c in cleaned)
		{
			if (c == '+')
			{
				if (plusCount == 0 && result.Length == 0)
				{
					result.Append(c);
				}
				plusCount++; // Track but don't emit additional plusses
			}
			else
			{
				result.Append(c);
			}
		}
		
		return result.ToString();
	}
}
