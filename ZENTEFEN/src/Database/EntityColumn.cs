/*
 * Describes how one database column appears in a DataGridView: header text, its name in the table
 * and in SQL, format, alignment, visibility, width and the fixedWidth and data flags. Both shorter
 * constructors delegate to the full one: the four-argument one sets format to empty, width to 0,
 * fixedWidth to false and data to true, and the parameterless one also leaves the names and header
 * empty, visible on and alignment at MiddleLeft.
 */
using System.Windows.Forms;

namespace ZENTEFEN.Database
{
	/// <summary>
	/// Eine Entitätsspalte in der Datenbank
	/// </summary>
	class EntityColumn
	{
		public EntityColumn(string header, string nameInTable, string format, DataGridViewContentAlignment alignment,
			bool visible, double width, bool fixedWidth, bool data)
		{
			this._headerText = header;
			this._nameInTable = nameInTable;
			this._format = format;
			this._alignment = alignment;
			this._visible = visible;
			this._width = width;
			this._fixedWidth = fixedWidth;
			this._data = data;
		}

		/// <summary>
		/// Takes nameInTable before header, the reverse of the full constructor's order, so swapped
		/// arguments at a call site swap header and column name.
		/// </summary>
		public EntityColumn(string nameInTable, string header, bool visible, DataGridViewContentAlignment alignment = DataGridViewContentAlignment.MiddleLeft)
			: this(header, nameInTable, "", alignment, visible, 0, false, true)
		{
		}

		/// <summary>
		/// Erzeugt eine neue Instanz der EntityColumn-Klasse ohne Parameter.
		/// </summary>
		public EntityColumn()
			: this("", "", "", DataGridViewContentAlignment.MiddleLeft, true, 0, false, true)
		{

		}

		#region Public members

		public string HeaderText
		{
			get
			{
				return _headerText;
			}

			set
			{
				_headerText = value;
			}
		}

		public string nameInTable
		{
			get
			{
				return _nameInTable;
			}

			set
			{
				_nameInTable = value;
			}
		}

		public string nameInSql
		{
			get
			{
				// Falls back to nameInTable while no SQL name is set or it is empty, e.g.
				// nameInTable "col" with no SQL name returns "col".
				return string.IsNullOrEmpty(_nameInSql) ? _nameInTable : _nameInSql;
			}
			set
			{
				_nameInSql = value;
			}
		}

		public string format
		{
			get
			{
				return _format;
			}

			set
			{
				_format = value;
			}
		}

		public DataGridViewContentAlignment alignment
		{
			get
			{
				return _alignment;
			}

			set
			{
				_alignment = value;
			}
		}

		public bool visible
		{
			get
			{
				return _visible;
			}

			set
			{
				_visible = value;
			}
		}

		public double width
		{
			get
			{
				return _width;
			}

			set
			{
				_width = value;
			}
		}

		public bool fixedWidth
		{
			get
			{
				return _fixedWidth;
			}

			set
			{
				_fixedWidth = value;
			}
		}

		public bool data
		{
			get
			{
				return _data;
			}

			set
			{
				_data = value;
			}
		}

		#endregion

		#region Private members

		string _headerText;
		string _nameInTable;
		string _format;
		DataGridViewContentAlignment _alignment;
		bool _visible;
		double _width;
		bool _fixedWidth;
		bool _data;
		string _nameInSql;

		#endregion
	}
}
