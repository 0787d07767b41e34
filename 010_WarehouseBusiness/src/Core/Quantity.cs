using System.Data;
using System.Globalization;

namespace Warehouse.Business
{
	public static partial class Quantity
	{
		/// <summary>The quantity as it is shown, to the precision the settings give, without trailing zeros.</summary>
		public static string ToString (double value)
		{
			return Round (value).ToString ("#,0." + new string ('#', Math.Max (BusinessDomain.AppConfiguration.QuantityPrecision, 0)));
		}

		// Quantities as the user types and reads them, to the precision the settings give.
		public static double Round (double value)
		{
			return Math.Round (value, BusinessDomain.AppConfiguration.QuantityPrecision, MidpointRounding.AwayFromZero);
		}

		/// <summary>The quantity as it is typed in, without group separators.</summary>
		public static string ToEditString (double value)
		{
			return Round (value).ToString ("0." + new string ('#', Math.Max (BusinessDomain.AppConfiguration.QuantityPrecision, 0)));
		}

		/// <summary>
		/// The quantity that <paramref name="expression"/> works out to, such as "2*6" or "1,5"
		/// (either decimal separator); 0 for an empty or invalid one.
		/// </summary>
		/// <summary>Works out the quantity of <paramref name="expression"/>, rounded; false when it is not a quantity.</summary>
		public static bool TryParseExpression (string expression, out double value)
		{
			if (!TryEvaluate (expression, out value))
				return false;
			value = Round (value);
			return true;
		}

		public static double ParseExpression (string expression)
		{
			double value;
			return TryEvaluate (expression, out value) ? Round (value) : 0;
		}

		/// <summary>
		/// Works out an arithmetic expression of numbers, + - * / and brackets; an empty one is 0.
		/// </summary>
		internal static bool TryEvaluate (string expression, out double value)
		{
			value = 0;
			if (string.IsNullOrWhiteSpace (expression))
				return true;

			string text = expression.Trim ();
			string groupSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator;
			if (groupSeparator != "," && groupSeparator != "." && groupSeparator.Trim ().Length > 0)
				text = text.Replace (groupSeparator, string.Empty);
			text = text.Replace (',', '.');
			foreach (char c in text)
				if (!char.IsDigit (c) && "+-*/(). ".IndexOf (c) < 0)
					return false;

			try {
				using (var table = new DataTable { Locale = CultureInfo.InvariantCulture }) {
					object result = table.Compute (text, null);
					if (result == null || result == DBNull.Value)
						return false;
					value = Convert.ToDouble (result, CultureInfo.InvariantCulture);
					return !double.IsNaN (value) && !double.IsInfinity (value);
				}
			} catch (Exception ex) when (ex is EvaluateException || ex is SyntaxErrorException || ex is FormatException || ex is OverflowException || ex is DivideByZeroException) {
				return false;
			}
		}
	}

	/// <summary>Percentages as the user reads them.</summary>
	public static partial class Percent
	{
		/// <summary>The percentage with its sign, such as "20%".</summary>
		public static string ToString (double value)
		{
			return Math.Round (value, 2, MidpointRounding.AwayFromZero).ToString ("0.##") + "%";
		}

		/// <summary>The percentage with <paramref name="decimals"/> decimals at most, such as "12.5%".</summary>
		public static string ToString (double value, int decimals)
		{
			return Math.Round (value, decimals, MidpointRounding.AwayFromZero).ToString ("0." + new string ('#', decimals)) + "%";
		}

		/// <summary>The percentage as it is typed in, such as "12.5".</summary>
		public static string ToEditString (double value)
		{
			return Math.Round (value, 2, MidpointRounding.AwayFromZero).ToString ("0.##");
		}

		/// <summary>Whether <paramref name="expression"/> is empty or works out to a number.</summary>
		public static bool IsValidExpression (string expression)
		{
			double value;
			return Quantity.TryEvaluate ((expression ?? string.Empty).Replace ("%", string.Empty), out value);
		}

		/// <summary>The percentage <paramref name="expression"/> works out to; Double.MinValue when it is no number.</summary>
		public static double ParseExpression (string expression)
		{
			double value;
			return Quantity.TryEvaluate ((expression ?? string.Empty).Replace ("%", string.Empty), out value) ? value : double.MinValue;
		}
	}
}
