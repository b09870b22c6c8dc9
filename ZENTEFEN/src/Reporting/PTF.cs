/*
 * Turns marked-up text into PTFItems, each a piece of text with font, colour and flags such as
 * superscript or subscript, then wraps and draws them with GDI+. FromString splits "|text|X"
 * markers into items, and FromRtf builds items from RTF using only each character's font style.
 * Layout breaks the items into lines of positioned runs. MeasurePTF sums these lines into a size,
 * and DrawPTF paints them with alignment, script offsets, overlines and dots.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text;

namespace ZENTEFEN.Reporting
{
	/// <summary>
	/// Formatierter Text (PTF): Klartext mit Markierungen der Form "|text|X".
	/// X: B fett, I kursiv, H hochgestellt, D tiefgestellt, N normal,
	/// U Unicode-Zeichen als Hex-Code (mehrere mit '+' verbunden, z.B. "|3c1|U").
	/// Beispiele: "m|2|H" (m²), "R|si|D" (R mit Index si), "|Hinweis:|B".
	/// Das Zeichen 11 (\v) steht im markierten Text für '|'.
	/// Ein '|' ohne schließendes '|' und unbekannte Kennbuchstaben bleiben Klartext.
	/// </summary>
	public class PTF
	{
		public List<PTFItem> items = new List<PTFItem>();

		/// <summary>Verkleinerung für hoch- und tiefgestellten Text</summary>
		const float ScriptFactor = 1.5f;

		public static PTF FromString(string text, RpBaseStyle style)
		{
			return FromString(text, new RpFont(style.FontName, style.FontSizePt, style.FontStyle), style.ForegroundColor);
		}

		public static PTF FromString(string text, RpFont font, Color textColor)
		{
			PTF ptf = new PTF();
			text = text ?? "";
			int position = 0;
			while (position < text.Length)
			{
				int start = text.IndexOf('|', position);
				int end = start < 0 ? -1 : text.IndexOf('|', start + 1);
				// A marker needs an opening '|', a closing '|', a following character, and that
				// character must be a known specifier.
				if (start < 0 || end < 0 || end + 1 >= text.Length || !IsSpecifier(text[end + 1]))
				{
					// Without a complete pair, the rest of the string is plain. With a pair but no
					// specifier, text up to the closing '|' is plain, and scanning resumes at that
					// '|' so it can open the next marker. Example: "a|b|c|2|H" gives "a|b", "|c"
					// and a superscript "2".
					int plainEnd = (start < 0 || end < 0 || end + 1 >= text.Length) ? text.Length : end;
					ptf.AddItem(text.Substring(position, plainEnd - position), font, textColor);
					position = plainEnd;
					continue;
				}
				if (start > position)
					ptf.AddItem(text.Substring(position, start - position), font, textColor);

				string marked = text.Substring(start + 1, end - start - 1);
				// Specifiers are case-insensitive, so "|x|b" is bold too.
				char specifier = char.ToUpper(text[end + 1]);
				PTFItem item;
				switch (specifier)
				{
					case 'B':
						// Bold and italic are added to the base style, so a bold base font stays
						// bold under 'I'.
						item = ptf.AddItem(marked, new RpFont(font.FontName, font.SizePt, font.Style | FontStyle.Bold), textColor);
						break;
					case 'I':
						item = ptf.AddItem(marked, new RpFont(font.FontName, font.SizePt, font.Style | FontStyle.Italic), textColor);
						break;
					case 'H':
						item = ptf.AddItem(marked, font, textColor);
						item.IsSuperscript = true;
						break;
					case 'D':
						item = ptf.AddItem(marked, font, textColor);
						item.IsSubscript = true;
						break;
					case 'U':
						ptf.AddItem(UnicodeFromHex(marked), font, textColor);
						break;
					default: // 'N'
						ptf.AddItem(marked, font, textColor);
						break;
				}
				position = end + 2;
			}
			return ptf;
		}

		private static bool IsSpecifier(char c)
		{
			return "BIHDUN".IndexOf(char.ToUpper(c)) >= 0;
		}

		private static string UnicodeFromHex(string codes)
		{
			StringBuilder sb = new StringBuilder();
			// Each '+'-separated hex code becomes one character, so "3c1+3b1" gives two
			// characters. A part that does not parse is appended literally.
			foreach (string code in codes.Split('+'))
			{
				int value;
				if (int.TryParse(code.Trim(), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value))
					sb.Append((char)value);
				else
					sb.Append(code);
			}
			return sb.ToString();
		}

		private PTFItem AddItem(string text, RpFont font, Color textColor)
		{
			PTFItem item = new PTFItem(text, new RpFont(font), textColor);
			items.Add(item);
			return item;
		}

		/// <summary>
		/// Text aus RTF (z.B. Kopfzeile); mit useFontStyles werden fett/kursiv/unterstrichen übernommen.
		/// </summary>
		public static PTF FromRtf(string rtf, bool useFontStyles)
		{
			PTF ptf = new PTF();
			RpContentStyle style = Reporting.DefaultStyleCollection.textStyle;
			using (System.Windows.Forms.RichTextBox rtb = new System.Windows.Forms.RichTextBox())
			{
				// Text that is not valid RTF makes the Rtf setter throw; it is then taken as plain
				// text.
				try { rtb.Rtf = rtf; }
				catch (ArgumentException) { rtb.Text = rtf; }
				if (!useFontStyles)
				{
					ptf.AddItem(rtb.Text, new RpFont(style.FontName, style.FontSizePt, style.FontStyle), style.ForegroundColor);
					return ptf;
				}
				StringBuilder run = new StringBuilder();
				FontStyle runStyle = FontStyle.Regular;
				for (int i = 0; i < rtb.TextLength; i++)
				{
					// Each character is selected in turn to read its font style, and neighbours
					// with equal style form one item: bold "ab" followed by regular "c" gives two
					// items. Name, size and colour always come from the default text style.
					rtb.Select(i, 1);
					FontStyle charStyle = rtb.SelectionFont != null ? rtb.SelectionFont.Style : FontStyle.Regular;
					if (run.Length > 0 && charStyle != runStyle)
					{
						ptf.AddItem(run.ToString(), new RpFont(style.FontName, style.FontSizePt, runStyle), style.ForegroundColor);
						run.Length = 0;
					}
					runStyle = charStyle;
					run.Append(rtb.Text[i]);
				}
				if (run.Length > 0)
					ptf.AddItem(run.ToString(), new RpFont(style.FontName, style.FontSizePt, runStyle), style.ForegroundColor);
			}
			return ptf;
		}

		/// <summary>
		/// Der Text ohne Formatierung.
		/// </summary>
		public string GetStandardString()
		{
			StringBuilder sb = new StringBuilder();
			foreach (PTFItem item in items)
				sb.Append(item.Text);
			return sb.ToString();
		}

		public override string ToString()
		{
			return GetStandardString();
		}

		#region Layout
		private class Run
		{
			public string text;
			public Font font;
			public PTFItem item;
			public float x, width, height;
		}

		private class Line
		{
			public readonly List<Run> runs = new List<Run>();
			public float width, height;
		}

		private static Font GetFont(PTFItem item)
		{
			// Items that are not regular are drawn at SizePt / ScriptFactor, so 12 pt becomes 8
			// pt.
			double size = item.IsRegular ? item.Font.SizePt : item.Font.SizePt / ScriptFactor;
			return RpFont.GetSystemFont(item.Font.FontName, size, item.Font.Style);
		}

		/// <summary>
		/// Zerlegt den Text in Zeilen der Breite width (Umbruch an Leerzeichen und Zeilenumbrüchen).
		/// </summary>
		private List<Line> Layout(Graphics g, float width, StringFormat format)
		{
			// Typographic measuring with trailing spaces counted makes each word's width include
			// its spaces, so the next run starts after them.
			StringFormat measureFormat = (StringFormat)StringFormat.GenericTypographic.Clone();
			measureFormat.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
			List<Line> lines = new List<Line>();
			Line line = new Line();
			lines.Add(line);
			foreach (PTFItem item in items)
			{
				Font font = GetFont(item);
				// Line height comes from the unscaled font, so scripted runs do not make a line
				// shorter than regular text.
				Font lineFont = RpFont.GetSystemFont(item.Font.FontName, item.Font.SizePt, item.Font.Style);
				float lineHeight = lineFont.GetHeight(g);
				string text = item.Text.Replace("\r\n", "\n").Replace('\r', '\n');
				string[] paragraphs = text.Split('\n');
				for (int p = 0; p < paragraphs.Length; p++)
				{
					if (p > 0)
					{
						if (line.height == 0) line.height = lineHeight;
						line = new Line();
						lines.Add(line);
					}
					foreach (string word in SplitWords(paragraphs[p]))
					{
						float w = g.MeasureString(word, font, PointF.Empty, measureFormat).Width;
						// A new line starts only when the line already holds something, the word
						// would overflow, and the word is not blank. An overlong word therefore
						// stays alone on its line, and spaces never wrap.
						if (line.width > 0 && line.width + w > width && word.Trim().Length > 0)
						{
							line = new Line();
							lines.Add(line);
						}
						line.runs.Add(new Run { text = word, font = font, item = item, x = line.width, width = w, height = font.GetHeight(g) });
						line.width += w;
						line.height = Math.Max(line.height, lineHeight);
					}
					line.height = Math.Max(line.height, lineHeight);
				}
			}
			foreach (Line l in lines)
			{
				// Leerzeichen am Zeilenende zählen nicht zur Breite
				if (l.runs.Count > 0)
				{
					// Dropping the last run's trailing spaces from the width makes alignment place
					// the visible text.
					Run last = l.runs[l.runs.Count - 1];
					l.width = last.x + g.MeasureString(last.text.TrimEnd(), last.font, PointF.Empty, StringFormat.GenericTypographic).Width;
				}
			}
			return lines;
		}

		private static IEnumerable<string> SplitWords(string text)
		{
			int start = 0;
			for (int i = 0; i < text.Length; i++)
			{
				// A word ends after the last space of a run of spaces, so "a  b c" gives "a  ", "b
				// " and "c". Leading spaces form a word of their own.
				if (text[i] == ' ' && (i + 1 == text.Length || text[i + 1] != ' '))
				{
					yield return text.Substring(start, i + 1 - start);
					start = i + 1;
				}
			}
			if (start < text.Length)
				yield return text.Substring(start);
		}

		/// <summary>
		/// Größe des umgebrochenen Textes bei der Breite width (in Einheiten der Graphics).
		/// </summary>
		public SizeF MeasurePTF(PaintEventArgsF e, float width, StringFormat format)
		{
			// Width is the widest line and height the sum of all line heights.
			float w = 0, h = 0;
			foreach (Line line in Layout(e.Graphics, width, format))
			{
				w = Math.Max(w, line.width);
				h += line.height;
			}
			return new SizeF(w, h);
		}

		/// <summary>
		/// Zeichnet den umgebrochenen Text in e.ClipRectangle (waagerecht nach format.Alignment).
		/// </summary>
		public void DrawPTF(PaintEventArgsF e, float width, StringFormat format)
		{
			Graphics g = e.Graphics;
			RectangleF rect = e.ClipRectangle;
			float y = rect.Top;
			foreach (Line line in Layout(g, width, format))
			{
				float x = rect.Left;
				if (format != null && format.Alignment == StringAlignment.Center)
					x += (width - line.width) / 2f;
				else if (format != null && format.Alignment == StringAlignment.Far)
					x += width - line.width;
				foreach (Run run in line.runs)
				{
					float runY;
					// Superscript runs hang from the line top; all other runs end at the line
					// bottom, with their font height subtracted.
					if (run.item.IsSuperscript)
						runY = y;
					else if (run.item.IsSubscript)
						runY = y + line.height - run.height;
					else
						runY = y + line.height - run.height;
					Color color = run.item.textColor == Color.Empty ? Color.Black : run.item.textColor;
					using (Brush brush = new SolidBrush(color))
						g.DrawString(run.text, run.font, brush, x + run.x, runY, StringFormat.GenericTypographic);
					if (run.item.Overline || run.item.NumberOfDots > 0)
					{
						// The pen is a twentieth of the run's font height thick, and each dot's
						// diameter is a tenth of it.
						using (Pen pen = new Pen(color, run.height / 20f))
						{
							if (run.item.Overline)
								g.DrawLine(pen, x + run.x, runY, x + run.x + run.width, runY);
							float dot = run.height / 10f;
							// Dots are centred over the run and their centres are two diameters
							// apart. With two dots of diameter 1, their left edges sit 1.5 left of
							// and 0.5 right of the run's centre.
							for (int i = 0; i < run.item.NumberOfDots; i++)
								g.FillEllipse(Brushes.Black, x + run.x + run.width / 2f + (i - (run.item.NumberOfDots - 1) / 2f) * 2 * dot - dot / 2, runY, dot, dot);
						}
					}
				}
				y += line.height;
			}
		}
		#endregion
	}
}
