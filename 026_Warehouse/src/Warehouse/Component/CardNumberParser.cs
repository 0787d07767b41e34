/*
 * Pulls the card number out of text framed by a START marker and an END or OTHER_END marker; input
 * with none of these markers returns unchanged.
 */
using System;

namespace Warehouse.Component
{
    public static class CardNumberParser
	{
		private const string START = ";";
		private const string END = "￡";
		private const string OTHER_END = "?";
		
		public static string Parse(string input)
		{
			if (!input.Contains(START) && !input.Contains(END) && !input.Contains(OTHER_END)) {
				return input;
			}
			
			// Without START, IndexOf gives -1, so parsing begins at index 0.
			string parsing = input.Substring(input.IndexOf(START) + 1);
			int endFull = parsing.IndexOf(END);
			int endOther = parsing.IndexOf(OTHER_END);
			// END takes precedence; with neither end marker the result is empty. For example,
			// ";123?" gives "123".
			int lenght = endFull >= 0 ? endFull : endOther >= 0 ? endOther : 0;
			
			return parsing.Substring(0, lenght);
		}
	}
}
