using System;
using System.Collections.Generic;
using System.Globalization;

namespace ZENTEFEN.UI.Tools
{
	/// <summary>
	/// A size (area, length, cost...) given as rows of formulas, e.g. "3,5 * 2,4" and "-1,01 * 2,01".
	/// The result is the sum of the rows' values.
	/// </summary>
	[Serializable]
	public abstract class CalcSize : PDM.EObject
	{
		public double result;
		/// <summary>angle of the surface that the sizes belong to</summary>
		public double angleInRadians;

		public abstract IEnumerable<CalcSizeRow> Rows { get; }
		public abstract int RowCount { get; }
		public abstract void AddRow(string formula, string comment);
		public abstract void AddRow(CalcSizeRow row);
		public abstract void InsertRow(int position, CalcSizeRow row);
		public abstract void ClearRows();
		public abstract void RemoveAt(int position);
		public abstract void Append(CalcSize cs2);

		/// <summary>
		/// Computes the value of every row and the result. A row whose formula cannot be read counts 0.
		/// </summary>
		/// <returns>true if every formula could be read</returns>
		public bool CalculateSafe()
		{
			bool ok = true;
			// Reset first so repeated calls don't add to the previous result.
			result = 0d;
			foreach (CalcSizeRow row in Rows)
			{
				try
				{
					// Division by zero gives Infinity, not an exception, so "1/0" counts 0 but
					// still leaves ok true.
					row.value = GetSanitizedValue(Evaluate(row.formula));
				}
				catch (FormatException)
				{
					// The row keeps its place in the sum with value 0.
					row.value = 0d;
					ok = false;
				}
				result += row.value;
			}
			return ok;
		}

		public static double GetSanitizedValue(double value)
		{
			return double.IsNaN(value) || double.IsInfinity(value) ? 0d : value;
		}

		/// <summary>
		/// The value of a formula with + - * / and brackets; numbers in the current culture.
		/// </summary>
		public static double Evaluate(string formula)
		{
			// An empty or blank formula is valid and worth 0.
			if (string.IsNullOrWhiteSpace(formula))
				return 0d;
			int pos = 0;
			// Only ' ' is removed; tabs or other whitespace stop the parse and make the formula
			// unreadable.
			string text = formula.Replace(" ", "");
			double value = ParseSum(text, ref pos);
			// Text left over after a complete sum, e.g. the ')' in "2)", is an error.
			if (pos != text.Length)
				throw new FormatException("unexpected '" + text[pos] + "' in " + formula);
			return value;
		}

		/// <summary>
		/// Precedence comes from the call chain sum → product → factor, and operators of one level
		/// work left to right: "8-2-1" = 5 and "8/2/2" = 2.
		/// </summary>
		static double ParseSum(string text, ref int pos)
		{
			double value = ParseProduct(text, ref pos);
			while (pos < text.Length && (text[pos] == '+' || text[pos] == '-'))
			{
				char op = text[pos++];
				double operand = ParseProduct(text, ref pos);
				value = op == '+' ? value + operand : value - operand;
			}
			return value;
		}

		static double ParseProduct(string text, ref int pos)
		{
			double value = ParseFactor(text, ref pos);
			while (pos < text.Length && (text[pos] == '*' || text[pos] == '/'))
			{
				char op = text[pos++];
				double operand = ParseFactor(text, ref pos);
				value = op == '*' ? value * operand : value / operand;
			}
			return value;
		}

		static double ParseFactor(string text, ref int pos)
		{
			// Signs belong to the factor, so "2*-3" = -6 and "--3" = 3.
			if (pos < text.Length && (text[pos] == '-' || text[pos] == '+'))
			{
				char sign = text[pos++];
				double operand = ParseFactor(text, ref pos);
				return sign == '-' ? -operand : operand;
			}
			if (pos < text.Length && text[pos] == '(')
			{
				pos++;
				double value = ParseSum(text, ref pos);
				if (pos >= text.Length || text[pos] != ')')
					throw new FormatException("')' missing");
				pos++;
				return value;
			}
			int start = pos;
			// Both ',' and '.' are taken, and CurrentCulture decides their meaning with thousands
			// separators allowed. In a culture with a decimal comma, "3,5" = 3.5 and "1.000" =
			// 1000. In en-US, "3,5" = 35.
			while (pos < text.Length && (char.IsDigit(text[pos]) || text[pos] == ',' || text[pos] == '.'))
				pos++;
			if (start == pos)
				throw new FormatException("number missing at " + start);
			return double.Parse(text.Substring(start, pos - start), NumberStyles.Number, CultureInfo.CurrentCulture);
		}
	}

	/// <summary>
	/// One row of a CalcSize: a formula, its comment and its value.
	/// </summary>
	[Serializable]
	public class CalcSizeRow : PDM.EObject
	{
		public string formula;
		public string comment;
		public double value;
	}

	/// <summary>
	/// A row of a CalcSize with the object that it belongs to.
	/// </summary>
	[Serializable]
	public class CalcSizeRow<T> : CalcSizeRow where T : PDM.EObject
	{
		public T eObject;
	}
}
