using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;

namespace ZENTEFEN.Reporting {
	/// <summary>
	/// Ein Element, das gerendert wird.
	/// </summary>
	public abstract class PrintItem {
		private bool newPage = false;
		/// <summary>
		/// The margins are in mm, the unit that GetDelta works in.
		/// </summary>
		internal RpPadding margin = new RpPadding(0, 2.54f, 0, 2.54f);
		private bool allowBreakAfter = true;
		/// <summary>
		/// Gibt an, ob das Element auf einer neuen Seite beginnen soll. Dies hat nur einen Effekt, wenn es
		/// auf der Seite, auf dem das eigentlich Element beginnt, bereits ein anderes Element gibt. Bei 
		/// vorherigen Seitenumbrüchen ist dieser Wert wirkungslos.
		/// </summary>
		public bool NewPage {
			get { return newPage; }
			set { newPage = value; }
		}

		public RpPadding Margin {
			get { return margin; }
			set { margin = value; }
		}

		/// <summary>
		/// Gibt an, ob nach dem Element ein Seitenumbruch stattfinden darf. Ist der Wert false, wird der Zeilenumbruch
		/// auf die nächste Seite vorgezogen.
		/// </summary>
		public bool AllowBreakAfter {
			get { return allowBreakAfter; }
			set { allowBreakAfter = value; }
		}

		/// <summary>
		/// Text, welcher im Inhaltsverzeichnis verwendet werden soll.
		/// </summary>
		protected string tocText;

		public virtual string TOCText {
			get {
				return tocText;
			}
			set {
				tocText = value;
			}
		}

		/// <summary>
		/// Gibt an, bis zu welchem Teil des Items bereits gerendert wurde (wenn  ein Item mehrseitig ist).
		/// Der Wert -1 gibt an, dass noch nicht gerendert wurde.
		/// </summary>
		public int startPage = -1;

		/// <summary>
		/// Gibt an, auf welcher Seite das Item endet.
		/// </summary>
		public int endPage = -1;

		/// <summary>
		/// Gibt an, ab welcher Position auf der ersten Seite des Renderns das Item rendert. Zum Beispiel: Wenn man
		/// eine Tabelle verschiebt, da andere Endtitems (horizontal) da sind.
		/// </summary>
		public float startYPosition = -1;

		/// <summary>
		/// Bereich auf der aktuellen Seite, der gerendert werden soll.
		/// </summary>
		public Range<int> printRange = new Range<int>(0, int.MaxValue);

		/// <summary>
		/// Sammlung von Variablen, die innerhalb des Seitenlayouts verwendet werden.
		/// </summary>
		public Dictionary<string, string> variables;
		private object tocItem;

		/// <summary>
		/// Gibt autark an, ob Element im Inhaltsverzeichnis angezeigt werden sollen. Somit
		/// wird gewährleistet dass spezielle Titel nicht angezeigt werden.
		/// </summary>
		public bool doNotShowInTOC;
		public int TOCIndent;

		protected bool isBreakable;
		public bool isPrintedCompletely;
		public bool isPrintedPartially;

		public object TOCItem {
			get {
				return tocItem;
			}
			set {
				tocItem = value;
			}
		}

		public bool IsBreakable {
			get { return this.isBreakable; }
		}

		/// <summary>
		/// Ermittelt den Abstand zwischen zwei PrintItems (von <code>item1</code> nach <code>item2</code>) in mm.
		/// </summary>
		/// <param name="item1">Das erste PrintItem.</param>
		/// <param name="item2">Das zweite PrintItem.</param>
		/// <returns>Der Abstand zwischen den beiden PrintItems (vordefinierte Werte usw.).</returns>
		public static float GetDelta(PrintItem item1, PrintItem item2) {
			float deltaY = 0;
			if (item1 == null) return 0;

			// Between two headlines the margins are not added. The gap is either the fixed
			// deltaHeadline or the larger of the two margins. A headline followed by anything else
			// falls through to the plain sum.
			if (item1 is PIHeadline) {
				if (item2 is PIHeadline) {
					if (PIHeadline.useDeltaHeadLine) {
						return PIHeadline.deltaHeadline;
					} else {
						return (float)Math.Max(item1.Margin.Bottom, item2.Margin.Top);
					}
				}
			} else if (item1.GetType().Name == "PITable" && item2.GetType().Name == "PITable"
				&& (item1 as PITable).isTable && (item2 as PITable).isTable) {
				deltaY += 5f;
			}
			return item1.Margin.Bottom + item2.Margin.Top + deltaY;
		}

		public abstract float GetHeight();
	}

	/// <summary>
	/// Repräsentiert eine Tabelle.
	/// </summary>
	public class PITable : PrintItem {
		private readonly List<TableField> fields = new List<TableField>();
		public TableField defaultField;
		public List<RpRowStyle> rowStyles = new List<RpRowStyle>();
		public List<RpColumnStyle> columnStyles = new List<RpColumnStyle>();
		private RpHeadlineType type;

		/// <summary>
		/// Gibt an, ob die Tabelle eine Tabelle ist. Sie muss aber keine Tabelle sein, da auch Balkendiagramme
		/// diese Klasse nutzen.
		/// </summary>
		public bool isTable = true;

		/// <summary>
		/// Gibt an, ob die Tabellenbreite auf die Inhalte angepasst werden soll und beim Rendern beachtet werden muss.
		/// </summary>
		public bool alignCells;

		/// <summary>
		/// Gibt an, ob die Textmengen innerhalb der Tabellenzellen umgebrochen werden dürfen.
		/// (Hat keine Auswirkung auf ForceWrap)
		/// </summary>
		private bool allowWrap = true;

		/// <summary>
		/// Gibt an, ob ein Seitenumbruch von der Genrierungs-Engine gefordert wurde. Dadurch, dass die GDI-Engine zwei Mal
		/// rendert, entsteht die Notwendigkeit zu speichern, ob diese Zeile signalisiert wurde.
		/// </summary>
		public bool pageBreak;

		/// <summary>
		/// Anzahl der Kopfzeilen, die auf jeder Seite geschrieben werden.
		/// </summary>
		public int headerLines = 1;

		public int minLines = 1;

		/// <summary>
		/// Die Tabelle wird bis zu dieser Zeile auf die Seite gerendert.
		/// </summary>
		public int lastRowToPrint = -2;

		internal bool rowHeightsCalculated;

		public PITable(RpHeadlineType type) {
			this.defaultField = new TableField(this);
			this.isBreakable = true;
			this.Type = type;
		}

		public RpHeadlineType Type {
			get { return type; }
			private set {
				this.type = value;
				switch (this.type) {
					case RpHeadlineType.None:
						break;
					case RpHeadlineType.HeadlineSection:
						TOCIndent = 0;
						break;
					case RpHeadlineType.Headline1:
						TOCIndent = 1;
						break;
					case RpHeadlineType.Headline2:
						TOCIndent = 2;
						break;
					case RpHeadlineType.Headline3:
						TOCIndent = 3;
						break;
				}
			}
		}

		public List<TableField> Fields {
			get { return this.fields; }
		}

		public bool AllowWrap {
			get { return allowWrap; }
			set { allowWrap = value; }
		}

		/// <summary>
		/// The row style for field.row must already exist, or the indexer throws.
		/// </summary>
		public int AddField(TableField field) {
			field.table = this;
			this.fields.Add(field);
			this.rowStyles[field.row].CalculatedHeight = -1;
			return this.fields.IndexOf(field);
		}

		/// <summary>
		/// Fügt eine Reihe aus Textfeldern hinzu. Hierbei wird die Höhe der Zeile wird automatisch bestimmt, also
		/// je nachdem wie viel Platz der Text benötigt.
		/// 
		/// </summary>
		/// <param name="font">Schriftart</param>
		/// <param name="texts">Texte</param>
		/// <returns>Texte</returns>
		public TableField[] AddTextRow(Font font, params string[] texts) {
			// The row style is added before the fields because they use rowStyles.Count - 1 as
			// their row.
			RpRowStyle rs = AddRowStyle(RpRowSizeType.AutoSize, 0);
			return this.AddTextRow(font, texts, rs);
		}

		/// <summary>
		/// Fügt eine Reihe aus Textfeldern hinzu. Hierbei wird die angegebene Höhe verwendet.
		/// 
		/// </summary>
		/// <param name="height">Höhe einer Zeile</param>
		/// <param name="font">Schriftart</param>
		/// <param name="texts">Texte</param>
		/// <returns>Texte</returns>
		public TableField[] AddTextRow(float height, Font font, params string[] texts) {
			RpRowStyle rs = AddRowStyle(RpRowSizeType.Absolute, height);
			return this.AddTextRow(font, texts, rs);
		}

		private TableField[] AddTextRow(Font font, string[] texts, RpRowStyle rs) {
			// Wenn die Anzahl der Texte von der der Spalten abweicht kann man diese angeben
			if (texts.Length != columnStyles.Count) {
				rs.columnStyles = new List<RpColumnStyle>();
				for (int i = 0; i < texts.Length; i++) {
					rs.columnStyles.Add(new RpColumnStyle(RpSizeType.Percent, 100));
				}
			}

			TableField[] fields = new TableField[texts.Length];
			for (int i = 0; i < texts.Length; i++) {
				fields[i] = new TableField(texts[i], i, this.rowStyles.Count - 1, font);
				this.AddField(fields[i]);
			}
			return fields;
		}

		public RpRowStyle AddRowStyle(RpRowSizeType sizeType, float height) {
			RpRowStyle rowStyle = new RpRowStyle(sizeType, height);
			this.rowStyles.Add(rowStyle);
			return rowStyle;
		}

		public RpColumnStyle AddColumnStyle(RpSizeType sizeType, float width) {
			RpColumnStyle columnStyle = new RpColumnStyle(sizeType, width);
			this.columnStyles.Add(columnStyle);
			return columnStyle;
		}

		public void SetBorder(bool border) {
			foreach (TableField field in this.fields) {
				field.SetBorder(border);
			}
			defaultField.SetBorder(border);
		}

		public RpColumnStyle GetColumnStyle(int row, int column) {
			if (rowStyles.Count > row) {
				RpRowStyle rs = rowStyles[row];

				var cs = rs.columnStyles != null ? rs.columnStyles : columnStyles;
				if (cs.Count > column) {
					return cs[column];
				} else {
					throw new ArgumentOutOfRangeException("column", column, "");
				}
			} else {
				throw new ArgumentOutOfRangeException("row", row, "");
			}
		}

		private List<RpColumnStyle> GetColumnStyles(int row) {
			return (rowStyles[row].columnStyles != null
				? rowStyles[row].columnStyles : columnStyles);
		}


		/// <summary>
		/// Zeichnet die Tabelle.
		/// </summary>
		/// <param name="e"><see cref="PaintEventArgs"/>, das zum Rendern verwendet werden soll.</param>
		public virtual void Paint(PaintEventArgs e) {
			this.Paint(new PaintEventArgsF(e));
		}

		public virtual void Paint(PaintEventArgsF e) {
			this.isPrintedCompletely = false;
			// Empty cells show defaultField. A field outside its row's column count throws
			// IndexOutOfRangeException, and a later field at the same cell replaces an earlier
			// one.
			TableField[][] fieldMatrix = new TableField[rowStyles.Count][];
			for (int i = 0; i < rowStyles.Count; i++) {
				fieldMatrix[i] = new TableField[GetColumnStyles(i).Count];
				for (int j = 0; j < fieldMatrix[i].Length; j++) {
					fieldMatrix[i][j] = defaultField;
				}
			}

			foreach (TableField f in fields) {
				fieldMatrix[f.row][f.column] = f;
			}

			// Sizes are calculated before CalculateLastRow because it reads CalculatedHeight.
			this.CalculateCellSizes(e);

			// Berechnung der vollständig gezeichneten Zeilen
			lastRowToPrint = CalculateLastRow(e.ClipRectangle.Height);

			// Keeps at least headerLines + minLines rows together. With headerLines 1, minLines 1,
			// printRange.minimum 0 and only row 0 fitting, 1 < 2 holds, so the table asks for a
			// page break and draws nothing, unless the page has just started.
			if (lastRowToPrint >= 0) {
				if (lastRowToPrint + 1 - printRange.minimum < (minLines + headerLines)
					&& lastRowToPrint < (rowStyles.Count - 1)
					&& !RenderEngineGDI.NewPage) {
					this.pageBreak = true; // Umbruch vorziehen (bei Textumbrüchen möchte man keine einzelnen Zeilen am Seitenende/anfang haben)
					return;
				}
			}

			// From here on GetCellRectangle and GetHeight count only header rows and rows in
			// printRange, so they describe the current page slice rather than the whole table.
			this.printRange.maximum = this.lastRowToPrint; // Letzte zu zeichnende Zeile setzen

			// Erster Durchlauf: Alle Hintergründe und der Text
			for (int row = 0; row < rowStyles.Count; row++) {
				// Header rows are drawn on every page. Because GetCellRectangle skips rows outside
				// printRange, the body rows follow directly below them.
				if (row < this.headerLines || this.printRange.Contains(row)) { // Kopfzeilen immer zeichnen
					if (e.DoPaint) {
						var cs = GetColumnStyles(row);
						for (int col = 0; col < cs.Count; col++) {
							RectangleF cellRect = GetCellRectangle(row, col);
							cellRect.Offset(e.ClipRectangle.Location);
							PaintEventArgsF graph = new PaintEventArgsF(e.Graphics, cellRect);

							fieldMatrix[row][col].PaintBackground(graph);

							fieldMatrix[row][col].Paint(graph);
						}
					}
					// This is set even when DoPaint is false, so a measuring pass also reports
					// completion.
					if (row == rowStyles.Count - 1) {
						this.isPrintedCompletely = true;
					}
				}
			}

			// Zweiter Durchlauf: Die Rahmen
			for (int row = 0; row < rowStyles.Count; row++) {
				if (row < this.headerLines || this.printRange.Contains(row)) { // Kopfzeilen immer zeichnen
					if (e.DoPaint) {
						var cs = GetColumnStyles(row);
						for (int col = 0; col < cs.Count; col++) {
							RectangleF cellRect = GetCellRectangle(row, col);
							cellRect.Offset(e.ClipRectangle.Location);
							PaintEventArgsF graph = new PaintEventArgsF(e.Graphics, cellRect);

							fieldMatrix[row][col].PaintBorder(graph);
						}
					}
				}
			}
		}

		/// <summary>
		/// Berechnet die Zellenhöhen und -breiten, zeichnet aber nichts.
		/// Nützlich, um Kopfzeilen zu bestimmen usw.
		/// </summary>
		public void CalculateCellSizes(PaintEventArgsF e) {
			this.CalculateCellWidths(e.ClipRectangle.Width);
			this.CalculateRowHeights(e);
		}

		/// <summary>
		/// Berechnet aus der Tabelle in ein Bitmap mit der angegebenen Breite (dem in mm) und der angegbenen Höhe. Die
		/// Höhenangabe muss übereinstimmen, sonst erfolgt keine korrekte Darstellung.
		/// </summary>
		/// <param name="widthMM"></param>
		/// <param name="heightMM">Mit negativen Werten wird die nötige Höhe berechnet.</param>
		/// <returns>Das gerenderte Bitmap</returns>
		public Bitmap PaintToBitmap(double widthMM, double heightMM, float xDpi, float yDpi) {
			try {
				var paddingF = 0.508f;
				var paddingF2 = 0.508f;
				// Pixels = (mm + 2 * 0.508) * dpi / 25.4 + 1. For 100 mm at 300 dpi, 101.016 * 300
				// / 25.4 = 1193.1, which gives 1194 px.
				int imageWidth = (int)((widthMM + 2 * paddingF) * xDpi / 25.4) + 1;
				int imageHeight = (int)((heightMM + 2 * paddingF2) * yDpi / 25.4) + 1;
				// With heightMM <= 0, a 100 px high bitmap is used only for measuring, and the
				// call repeats with the measured height.
				Bitmap image = new Bitmap(imageWidth, heightMM <= 0 ? 100 : imageHeight);
				image.SetResolution(xDpi, yDpi);
				Graphics graph = Graphics.FromImage(image);
				graph.PageUnit = GraphicsUnit.Millimeter;
				PaintEventArgsF paintEventArgs = new PaintEventArgsF(graph, new RectangleF(paddingF, paddingF2, (float)widthMM, (float)heightMM));
				this.CalculateCellSizes(paintEventArgs);

				// .05 -> Rechengenauigkeit erhöhien bzw. Auf- und Abrundung aufheben
				foreach (RpRowStyle style in rowStyles) {
					// Row heights are still cached at this point, so Paint uses these raised
					// values instead of recomputing them.
					style.CalculatedHeight += 0.05f;
				}
				if (heightMM > 0) {
					this.Paint(paintEventArgs);
					// The flag is cleared so the next calculation does not reuse the heights
					// raised by 0.05 mm.
					this.rowHeightsCalculated = false; // Durch das Ändern der Style-Klassen müssen die Zeilenwerte ggf. neu berechnet werden.
					return image;
				} else {
					// GetHeight already includes the 0.05 mm added per row. In the repeated call
					// the heights stay cached, so each row gets another 0.05 mm there.
					float totalHeight = this.GetHeight() + .05f * rowStyles.Count;
					return this.PaintToBitmap(widthMM, totalHeight, xDpi, yDpi);
				}
			} catch (Exception) {
				throw;
			}
		}

		/// <summary>
		/// Returns the last header row or row in range that fits within maxHeight. With heights 5,
		/// 5, 5, maxHeight 12, headerLines 1 and minLines 1, it returns 1.
		/// </summary>
		private int CalculateLastRow(float maxHeight) {
			float currentHeight = 0;
			int last = -1;
			int rowCount = 0;
			for (int row = 0; row < rowStyles.Count; row++) {
				// Als letzte Zeile wird nur die Zeile vergessen, sofern sie in den printRange(0, int.max) fällt (also im Allgemein der Fall ist)
				// oder es sich bei der Zeile immer um eine Kopfzeile handelt.
				// Kopfzeilen werden in jedem Falle angezeigt.
				if (row < headerLines || printRange.Contains(row)) {
					currentHeight += rowStyles[row].CalculatedHeight;
					if (currentHeight > maxHeight) {
						// -1 means too few rows fit, and the table waits for the next page.
						if (rowCount < headerLines + minLines && !RenderEngineGDI.NewPage) {
							return -1; // Wenn nur die Kopfzeile drauf ist, dann lieber auf die nächste Seite warten
						}

						// On a fresh page the overflowing row is included anyway. A row taller
						// than a page therefore still makes progress instead of causing endless
						// page breaks.
						if (RenderEngineGDI.NewPage) {
							last = row;
						}

						return last;
					}
					rowCount++;
					last = row;
				}
			}
			return last;
		}

		private void CalculateCellWidths(float totalWidth) {
			bool columnsFinished = false;
			for (int y = 0; y < rowStyles.Count; y++) {
				List<RpColumnStyle> refColumnStyles;
				RpRowStyle rs = rowStyles[y];
				// Rows that use the table-level column styles share them, so those are computed
				// only once. Rows with their own styles are computed every time.
				if (rs.columnStyles == null) {
					if (columnsFinished)
						continue;
					columnsFinished = true;
					refColumnStyles = columnStyles;
				} else {
					refColumnStyles = rs.columnStyles;
				}

				float absoluteSize = 0;
				float absolutePosition = 0;
				float totalMinPercent = 0;
				float totalPercent = 0;

				foreach (RpColumnStyle colstyle in refColumnStyles) {
					if (colstyle.SizeType == RpSizeType.Absolute) {
						absoluteSize += colstyle.Width;
						if (this.alignCells) {
							// Rounds the running total to a 0.254 mm grid (1/100 inch) and
							// subtracts the previous position, so rounding errors do not add up.
							// Two 10.1 mm columns get 10.16 mm each.
							colstyle.CalculatedWidth = (float)Math.Round((absoluteSize - absolutePosition) / 0.254, MidpointRounding.AwayFromZero) * 0.254f;
						} else {
							colstyle.CalculatedWidth = absoluteSize - absolutePosition;
						}
						absolutePosition += colstyle.CalculatedWidth;
					} else if (colstyle.SizeType == RpSizeType.Percent) {
						totalMinPercent += colstyle.minWidth;
						totalPercent += colstyle.Width;
						if (this.alignCells) {
							colstyle.CalculatedWidth = (float)Math.Round(colstyle.minWidth / 0.254, MidpointRounding.AwayFromZero) * 0.254f;
						} else {
							colstyle.CalculatedWidth = colstyle.minWidth;
						}
					}
				}

				// If the absolute widths plus the minimum widths already fill the row, the percent
				// columns keep their minimum widths.
				if (absoluteSize + totalMinPercent >= totalWidth) {
					continue;
				}
				float usablePercent = totalWidth - absoluteSize - totalMinPercent;

				RpColumnStyle lastPercentColumn = null;

				if (totalPercent > 0) {
					foreach (RpColumnStyle colstyle in refColumnStyles) {
						if (colstyle.SizeType == RpSizeType.Percent) {
							if (this.alignCells) {
								colstyle.CalculatedWidth = (float)Math.Round(usablePercent * colstyle.Width / totalPercent / 0.254, MidpointRounding.AwayFromZero) * 0.254f;
							} else {
								// The share is proportional to Width / totalPercent. Three columns
								// of 100 each get a third of usablePercent.
								colstyle.CalculatedWidth = usablePercent * colstyle.Width / totalPercent;
							}
							lastPercentColumn = colstyle;
						}
					}
					if (lastPercentColumn == null) {
						lastPercentColumn = refColumnStyles[refColumnStyles.Count - 1];
					}

					if (lastPercentColumn != null) {
						float ourTotalWidth = 0;
						foreach (RpColumnStyle colstyle in refColumnStyles) {
							ourTotalWidth += colstyle.CalculatedWidth;
						}
						// The last percent column takes up any difference, so the row's widths add
						// up exactly to totalWidth.
						lastPercentColumn.CalculatedWidth -= (ourTotalWidth - totalWidth);
					}
				}
			}
		}

		public SizeF GetSize() {
			RectangleF rect = GetCellRectangle(this.rowStyles.Count - 1, this.columnStyles.Count - 1);
			return new SizeF(rect.Right, rect.Bottom);
		}

		public override float GetHeight() {
			if (rowStyles.Count == 0) {
				return 0;
			}
			return this.GetCellRectangle(this.rowStyles.Count - 1, 0).Bottom;
		}

		public float GetMinHeight() {
			if (this.allowWrap) {
				// The minimum height is the bottom of row headerLines + minLines - 1. Without
				// wrapping, it is the full height instead.
				int rowToCheck = Math.Max(headerLines + minLines - 1, 0);
				rowToCheck = Math.Min(rowToCheck, this.rowStyles.Count - 1);
				RectangleF rect = this.GetCellRectangle(rowToCheck, 0);
				return rect.Bottom;
			} else {
				return this.GetHeight();
			}
		}

		public virtual float GetHeight(PaintEventArgsF e) {
			this.CalculateRowHeights(e);
			return this.GetHeight();
		}

		protected virtual void CalculateRowHeights(PaintEventArgsF e) {
			// Heights are cached until rowHeightsCalculated is cleared. Widths must already be
			// calculated because the measurement uses CalculatedWidth.
			if (this.rowHeightsCalculated) {
				return;
			}
			for (int row = 0; row < rowStyles.Count; row++) {
				RpRowStyle rowStyle = rowStyles[row];
				if (rowStyle.SizeType == RpRowSizeType.Absolute) {
					rowStyle.CalculatedHeight = rowStyle.Height;
				} else if (rowStyle.SizeType == RpRowSizeType.AutoSize) {
					rowStyle.CalculatedHeight = 0;
					foreach (TableField f in this.fields) {
						if (f.row == row) {
							if (f.noAutoSize) {
								continue;
							}

							SizeF size;
							float thisHeight = f.padding.Vertical;

							if (f.content == TableFieldContent.Text) {
								string txt = (f.value != null) ? f.value.ToString() : "";
								size = e.Graphics.MeasureString(txt, f.font,
									(int)(GetColumnStyle(row, f.column).CalculatedWidth - f.padding.Horizontal), StringFormat.GenericTypographic);
								thisHeight += size.Height;
							} else if (f.content == TableFieldContent.PTF) {
								PTF txtptf = f.value as PTF;
								if (txtptf != null) {
									size = txtptf.MeasurePTF(e,
										this.GetColumnStyle(row, f.column).CalculatedWidth - f.padding.Horizontal, StringFormat.GenericTypographic);
									thisHeight += size.Height;
								}
							} else if (f.content == TableFieldContent.ColorBar) {
								ColorBar cBar = f.value as ColorBar;
								if (cBar != null) {
									string txt = cBar.LabelText;
									if (string.IsNullOrEmpty(txt)) {
										// An empty label is measured as a space so the row keeps
										// one line of height.
										txt = " ";
									}
									size = e.Graphics.MeasureString(txt, f.font, (int)(GetColumnStyle(row, f.column).CalculatedWidth - f.padding.Horizontal), StringFormat.GenericTypographic);
									thisHeight += size.Height;

									cBar.CalculateBarWidth(e.Graphics);
								}
							} else if (f.content == TableFieldContent.Image) {
								Image img = f.value as Image;
								if (f.hasHeight) {
									thisHeight += f.height;
								} else if (f.hasWidth && f.keepAspectRatio && img != null && img.Width > 0) {
									// Keeps the image's aspect ratio. A 40 mm wide field with an
									// 800x600 image adds 30 mm.
									thisHeight += f.width * img.Height / img.Width;
								}

							} else if (f.content == TableFieldContent.UserDraw) {
								if (f.hasHeight) {
									thisHeight += f.height;
								}
							}
							if (thisHeight > rowStyle.CalculatedHeight) {
								rowStyle.CalculatedHeight = thisHeight;
							}
						}
					}
					// HACK: Aktuell müssen wir leider immer die nöchstgrößere Höhe nehmen.
					rowStyle.CalculatedHeight = (float)(Math.Ceiling(rowStyle.CalculatedHeight * 100 / 25.4) * 25.4 / 100);
				}
			}
			this.rowHeightsCalculated = true;
		}

		public RectangleF GetCellRectangle(int row, int column) {
			// Wir müssen alle Zeilen davor einrechnen.
			float pos = 0;
			float height = 0;
			// Only header rows and rows in printRange add to the y offset.
			for (int i = 0; i < row; i++) {
				if (i < this.headerLines || this.printRange.Contains(i)) {
					height += rowStyles[i].CalculatedHeight;
				}
			}

			List<RpColumnStyle> list = rowStyles[row].columnStyles;
			if (list == null) {
				list = columnStyles;
			}

			for (int i = 0; i < column; i++) {
				pos += list[i].CalculatedWidth;
			}

			return new RectangleF(pos, height, list[column].CalculatedWidth, rowStyles[row].CalculatedHeight);
		}

		/// <summary>
		/// Durchläuft die Felder der Kopfzeilen und liefert derzeit immer einen leeren Text.
		/// </summary>
		public string GetHeadline() {
			for (int rowid = 0; rowid < headerLines; rowid++) {
				for (int colid = 0; colid < this.GetColumnStyles(rowid).Count; colid++) {
					GetField(rowid, colid);
				}
			}
			return "";
		}

		/// <summary>
		/// Liefert das Textfeld in der angegebenen Zeile und Reihe.
		/// </summary>
		/// <param name="row">Zeile</param>
		/// <param name="column">Reihe</param>
		/// <returns>Textfeld oder null, wenn das Feld nicht mit Daten gefüllt ist</returns>
		public TableField GetField(int row, int column) {
			foreach (TableField field in fields) {
				if (field.row == row && field.column == column) {
					return field;
				}
			}
			return null;
		}

		public override string ToString() {
			return "Table";
		}
	}
}
