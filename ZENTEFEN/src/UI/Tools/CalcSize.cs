using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Globalization;

namespace ZENTEFEN.UI.Tools
{
	[Serializable]
	public class CalcSize<T> : CalcSize where T : PDM.EObject, new()
	{
		#region Accesseurs
		public override IEnumerable<CalcSizeRow> Rows
		{
			get
			{
				return this.rowsExtended;
			}
		}

		public IEnumerable<CalcSizeRow<T>> RowsExtended
		{
			get
			{
				return rowsExtended;
			}
		}
		#endregion Accesseurs

		/// <summary>
		/// Fonction d'ajout d'une ligne avec comme paramètre une formule, un commentaire et un élément éventuel
		/// </summary>
		/// <param name="formula">La formule pour laquelle on veut obtenir un résultat</param>
		/// <param name="comment">Le commentaire associé</param>
		/// <param name="eObject">L'objet éventuellement associé</param>
		public void AddRow(string formula, string comment, T eObject)
		{
			AddRow(new CalcSizeRow<T>()
			{
				formula = formula,
				comment = comment,
				eObject = eObject ?? new T()
			});
		}

		public override void AddRow(string formula, string comment)
		{
			AddRow(formula, comment, new T());
		}
	
		public override void AddRow(CalcSizeRow row)
		{
			// A row of any other type is ignored without error, in both AddRow and InsertRow.
			if (row is CalcSizeRow<T>)
			{
				this.rowsExtended.Add(row as CalcSizeRow<T>);
			}
		}

		public override void InsertRow(int position, CalcSizeRow row)
		{
			if (row is CalcSizeRow<T>)
			{
				rowsExtended.Insert(position, row as CalcSizeRow<T>);
			}
		}

		public override void ClearRows()
		{
			rowsExtended.Clear();
			// Clearing also resets the result, so it never reflects removed rows.
			this.result = 0d;
		}

		public override void RemoveAt(int position)
		{
			rowsExtended.RemoveAt(position);
		}

		public override int RowCount
		{
			get
			{
				return rowsExtended.Count;
			}
		}

		/// <summary>
		/// Ajoute le résultat d'un autre CalcSize à un CalcSize existant
		/// Si l'angle d'origine n'est pas le même entre le résultat à ajouter et le résultat où on ajoute, seul le résultat à ajouter est rajouté sous forme d'une ligne
		/// </summary>
		/// <param name="cs2">Le résultat rajouté au CalcSize (il ne sera pas modifié)</param>
		public override void Append(CalcSize cs2)
		{
			// Rows are copied one by one only when both angles are equal; otherwise the other
			// calculation collapses into one row holding its result as text in the current
			// culture, so the formula text depends on that culture.
			if (this.angleInRadians == cs2.angleInRadians)
			{
				foreach (CalcSizeRow row in cs2.Rows)
				{
					// A row from another type of calculation keeps its formula and comment but
					// gets a new T.
					this.AddRow(row.formula, row.comment, (row is CalcSizeRow<T>) ? (row as CalcSizeRow<T>).eObject : new T());
				}
			}
			else
			{
				this.AddRow(GetSanitizedValue(cs2.result).ToString(CultureInfo.CurrentCulture), "", new T());
			}

			this.CalculateSafe();
		}

		private ZENTEFEN.PDM.EList<CalcSizeRow<T>> rowsExtended = new PDM.EList<CalcSizeRow<T>>();
	}
}
