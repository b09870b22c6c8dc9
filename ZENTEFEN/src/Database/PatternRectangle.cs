/*
 * Fills a rectangle with a hatch pattern using GDI+ and outlines it with a pen. The rectangle sets
 * orthogonal (taller than wide), and the pattern setter then derives a grid of cells, patternWidth
 * across and patternHeight down, from a per-hatch factor and the rectangle's shape, and picks the
 * background colour. Draw sets smoothing, calls Fill and draws the outline; for orthogonal
 * rectangles Fill rotates the Graphics and swaps the rectangle and grid fields so the tiling
 * always works horizontally, restoring both afterwards.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ZENTEFEN.Database
{
    class PatternRectangle
    {
        #region Private members

        Rectangle _rectangle;

        Hatches _pattern;

        float _patternWidth;

        float _patternHeight;

        Color _foreColor;

        Color _backColor;

        Pen _pen;

        bool _orthogonal;

        /// <summary>
        /// True while patternHeight was the last grid size set (and at start), false after
        /// patternWidth; the two setters use it to decide whether to rescale the other size.
        /// </summary>
        bool _fixedHeight; 

        Dictionary<Hatches, float> _aspectRatio = new Dictionary<Hatches, float>();

        #endregion

        /// <summary>
        /// Line spacing of the wood, concrete and brick hatches derives from fontHeight / 4, so it
        /// must be set before drawing them; it starts at 0.
        /// </summary>
        public int fontHeight;

        #region Public members

        public bool orthogonal
        {
            get
            {
                return _orthogonal;
            }

            set
            {
                _orthogonal = value;
            }
        }

        public bool print = false;
        /// <summary>
        /// Static, so shared by every instance; while isPrinting is true, plaster dots take their
        /// density and size from pointDensity and pointSize.
        /// </summary>
        public static bool isPrinting;
        public static float pointDensity;
        public static float pointSize;

        public Pen pen
        {
            get
            {
                return _pen;
            }

            set
            {
                _pen = value;
            }
        }

        public Color backColor
        {
            get
            {
                return _backColor;
            }

            set
            {
                _backColor = value;
            }
        }

        public Color foreColor
        {
            get
            {
                return _foreColor;
            }

            set
            {
                _foreColor = value;
            }
        }

        public float patternHeight
        {
            get
            {
                return _patternHeight;
            }

            set
            {
                // Setting the same size twice in a row keeps the aspect ratio; otherwise only this
                // size changes. E.g. from the initial 1 by 1, patternHeight = 4 scales
                // patternWidth to 4 too.
                if (_fixedHeight)
                {
                    _patternWidth *= value / _patternHeight;
                }
                else _fixedHeight = true;
                
                _patternHeight = value;
            }
        }

        public float patternWidth
        {
            get
            {
                return _patternWidth;
            }

            set
            {
                // Mirror of patternHeight: the first set after a height change alters only the
                // width, a repeated set rescales the height by the same factor.
                if (_fixedHeight)
                {
                    _fixedHeight = false;
                }
                else _patternHeight *= value / _patternWidth; 
                
                _patternWidth = value;
            }
        }

        public Hatches pattern
        {
            get
            {
                return _pattern;
            }

            set
            {
                // The grid depends on _rectangle and _orthogonal, so set rectangle before pattern
                // and reassign pattern after changing the rectangle.
                _pattern = value;
                float patternAspectRatio;
                if (_pattern == Hatches.Wood ||   _pattern == Hatches.WoodTransverse || _pattern == Hatches.WoodLongitudinal ||
                      _pattern == Hatches.ConcreteArmoured || _pattern == Hatches.ConcreteUnarmoured || _pattern == Hatches.Brick)
                {
                    // These hatches use one cell spanning the whole rectangle and draw their lines
                    // across it.
                    _patternWidth = _patternHeight = 1;
                }
                else if (!_orthogonal)
                {
                    if(_pattern == Hatches.Crosses)
                        patternHeight = 4;
                    // Example: Insulation, factor 2, on a 200 by 20 rectangle with patternHeight 1
                    // gives 2 * 200 / 20 = 20 cells across, each 10 wide and 20 high. The lookup
                    // throws KeyNotFoundException for a hatch not added in the constructor.
                    patternAspectRatio = _aspectRatio[_pattern] * _rectangle.Width / _rectangle.Height;
                    _patternWidth = patternAspectRatio * _patternHeight;
                }
                else
                {
                    if (_pattern == Hatches.Crosses)
                        patternWidth = 4;
                    // Uses height over width and fixes the width instead, so once Fill swaps the
                    // sizes, a tall 20 by 200 rectangle gets the same 20 by 1 grid as a wide 200
                    // by 20 one.
                    patternAspectRatio = _aspectRatio[_pattern] * _rectangle.Height / _rectangle.Width;
                    _patternHeight = patternAspectRatio * _patternWidth;      
                }
                // Every assignment of pattern overwrites _backColor, so a custom backColor must be
                // set afterwards.
                switch (pattern)
                {
                    case Hatches.Crosses:
                    case Hatches.Metal:
                    case Hatches.ConcreteArmoured:
                    case Hatches.ConcreteUnarmoured:
                    case Hatches.Brick:
                    case Hatches.Plaster:
                        _backColor = Color.White;
                        break;
                    case Hatches.Insulation:
                        _backColor = Color.FromArgb(255, 240, 150);
                        break;
                    case Hatches.Sealant:
                        _backColor = Color.FromArgb(150, 220, 255);
                        break;
                    case Hatches.Wood:
                        _backColor = Color.FromArgb(230, 230, 230);
                        break;
                    case Hatches.WoodTransverse:
                        _backColor = Color.FromArgb(230, 230, 230);
                        break;
                    case Hatches.WoodLongitudinal:
                        _backColor = Color.FromArgb(230, 230, 230);
                        break;                       
                    default:
                        _backColor = Color.White;
                        break;
                }

            }
        }

        public Rectangle rectangle
        {
            get
            {
                return _rectangle;
            }

            set
            {
                _rectangle = value;
                // A square counts as not orthogonal; the grid is not recomputed here.
                _orthogonal = _rectangle.Width < _rectangle.Height;
            }
        }

        #endregion

        public void Draw(Graphics gr)
        {
            if (_rectangle.Width > 0 && _rectangle.Height > 0)
            {
				SmoothingMode smB4 = gr.SmoothingMode;
				gr.SmoothingMode = print ? SmoothingMode.None : SmoothingMode.AntiAlias;
				Fill(gr);
				gr.SmoothingMode = smB4;

                // Drawn after the fill so it lies on top; the size grows by pen width minus 1,
                // e.g. width 100 with a 3-wide pen draws 102. _pen must be set, by the
                // two-argument constructor or the pen property.
                gr.DrawRectangle(_pen, (float)_rectangle.Left, (float)_rectangle.Top,
                    _rectangle.Width + pen.Width - 1, _rectangle.Height + pen.Width - 1);
            }
        }


        #region Constructors

        public PatternRectangle()
        {
            _fixedHeight = true;
            _patternHeight = 1;
            _patternWidth = 1;
            _backColor = Color.Empty;
            _foreColor = Color.Black;
            _aspectRatio.Clear();
            // The factor sets the cell shape: with 1 cells come out square, Insulation's 2 makes
            // them half as wide as high, Sealant's 0.1 ten times as wide as high.
            _aspectRatio.Add(Hatches.Plain, 1);
            _aspectRatio.Add(Hatches.Crosses, 1);
            _aspectRatio.Add(Hatches.Insulation, 2);
            _aspectRatio.Add(Hatches.Sealant, .1f);
            _aspectRatio.Add(Hatches.Wood, 1);
            _aspectRatio.Add(Hatches.WoodTransverse, 1);
            _aspectRatio.Add(Hatches.WoodLongitudinal, 1);
            _aspectRatio.Add(Hatches.Metal, 1);
            _aspectRatio.Add(Hatches.ConcreteArmoured, 1);
            _aspectRatio.Add(Hatches.ConcreteUnarmoured, 1);
            _aspectRatio.Add(Hatches.Brick, 1);
            _aspectRatio.Add(Hatches.Plaster, 1);
            _aspectRatio.Add(Hatches.None, 1);
        }

        public PatternRectangle(Pen pen, Rectangle rectangle):this()
        {
            _pen = pen;
            _rectangle = rectangle;
            _orthogonal = _rectangle.Width < _rectangle.Height;
            // Computes the initial grid and background through the setter; None falls to the
            // default colour case, so the background is white.
            pattern = Hatches.None;
        }

        #endregion

		private void Fill(Graphics gr)
		{
			using (SolidBrush darkBrush = new SolidBrush(foreColor))
			{
				// Plain fills with the fore colour and Metal with solid black, without background,
				// clip or cells.
				if (pattern == Hatches.Plain)
				{
					gr.FillRectangle(darkBrush, _rectangle);
				}
				else if (pattern == Hatches.Metal)
				{
					gr.FillRectangle(Brushes.Black, _rectangle);
				}
				else
				{
					Rectangle aR = _rectangle;
					Region B4 = gr.Clip;
					if (orthogonal)
					{
						// Koordinatensystem transformieren:
						gr.RotateTransform(-90f);									// 1 Drehung
						// Together with the rotation by -90 degrees, this maps the rectangle with
						// swapped sizes at the same Left and Top onto the original area; e.g. for
						// Left 10, Top 20, Width 30, Height 100 the point (10, 20) lands at (10,
						// 120), the bottom-left corner.
						gr.TranslateTransform(-aR.Top - aR.Left - aR.Height, aR.Left - aR.Top);
						_rectangle = new Rectangle(aR.Left, aR.Top, aR.Height, aR.Width);
						// Die Breite ist ungenügend:
						gr.Clip = new Region(new Rectangle(new Point(_rectangle.Left - 1, _rectangle.Top),
							new Size(_rectangle.Width + 1, _rectangle.Height + 1)));
						float s4 = _patternWidth;
						_patternWidth = _patternHeight;
						_patternHeight = s4;
					}
					else
					{
						// The clip, one pixel larger than the rectangle, stops hatch lines that
						// run past the cells from leaving it; the saved clip is restored at the
						// end.
						gr.Clip = new Region(new Rectangle(_rectangle.Location,
							new Size(_rectangle.Width + 1, _rectangle.Height + 1)));
					}

					// Hintergrund:
					using (SolidBrush lightBrush = new SolidBrush(_backColor))
					{
						gr.FillRectangle(lightBrush, _rectangle);
					}

					using (Pen darkPen = new Pen(_foreColor, 1))
					{
						// Fractional counts round up: a patternWidth of 2.5 yields cells 0 to 2,
						// the last reaching past the rectangle and cut off by the clip.
						for (int w = 0; w < _patternWidth; w++)
						{
							for (int h = 0; h < patternHeight; h++)
							{
								float x, y, width, height;
								x = _rectangle.Left + _rectangle.Width * w / _patternWidth;
								y = _rectangle.Top + _rectangle.Height * h / patternHeight;
								width = _rectangle.Width / _patternWidth;
								height = _rectangle.Height / patternHeight;
								switch (pattern)
								{
									case Hatches.Crosses:
										gr.DrawLine(darkPen, x, y, x + width, y + height);
										gr.DrawLine(darkPen, x + width, y, x, y + height);
										break;

									case Hatches.Insulation:
										gr.DrawArc(darkPen, x - width / 2, y, width, width, 270, 90);
										gr.DrawArc(darkPen, x + width / 2, y, width, width, 180, 90);
										gr.DrawLine(darkPen, x + width / 2, y + width / 2, x, y + height - width / 2);
										gr.DrawLine(darkPen, x + width / 2, y + width / 2, x + width, y + height - width / 2);
										gr.DrawArc(darkPen, x, y + height - width, width, width, 0, 180);
										break;

									case Hatches.Sealant:
										gr.DrawRectangle(darkPen, x, y, width, height);
										gr.FillRectangle(darkBrush, x, y, width / 2, height);
										break;

									case Hatches.Wood:
									case Hatches.WoodLongitudinal:
										// h1 uses integer division, so fontHeight must be at least
										// 4 for the step h3 to be positive. Every third step adds
										// a closer pair: with fontHeight 12, h1 is 3 and lines
										// fall at 0, 9, 12, 15, 24, 33, 36, 39 and so on.
										int h1 = this.fontHeight / 4;
										int h3 = 3 * h1;
										int cnt1 = 1;
										for (int j = 0; j < height + h3; j += h3)
										{
											if (cnt1 % 3 == 0)
											{
												j -= 2 * h1;
												gr.DrawLine(darkPen, x, y + j, x + width, y + j);
												j += h1;
											}
											gr.DrawLine(darkPen, x, y + j, x + width, y + j);
											cnt1++;
										}
										break;

									case Hatches.WoodTransverse:
										h1 = this.fontHeight / 4;
										h3 = 5 * h1;
										cnt1 = 1;
										// Lines rise at 45 degrees from bottom to top; the range
										// starts left of the rectangle and ends past its right,
										// and the clip trims the ends.
										int start = -(int)Math.Min(width, height), end = (int)Math.Max(width, height) + h3;
										for (int j = start; j < end; j += h3)
										{
											if (cnt1 % 3 == 0)
											{
												j -= 2 * h3 / 3;
												gr.DrawLine(darkPen, x + j, y + height, x + height + j, y);
												j += h3 / 3;
											}
											gr.DrawLine(darkPen, x + j, y + height, x + height + j, y);
											cnt1++;
										}
										break;

									case Hatches.Metal:
										break;
									case Hatches.ConcreteArmoured:
										h1 = this.fontHeight / 4;
										h3 = 4 * h1;
										start = -(int)Math.Min(width, height);
										end = (int)Math.Max(width, height) + h3;
										Pen p = (Pen)darkPen.Clone();
										p.DashStyle = DashStyle.Custom;
										// DashPattern values are multiples of the pen width, so
										// dividing by it gives dashes of h3 and gaps of h3 / 2 in
										// pixels.
										p.DashPattern = new float[] { h3 / darkPen.Width, h3 / 2f / darkPen.Width };
										for (int j = start; j < end; j += h3)
										{
											// Lines alternate starting solid: the first, third and
											// so on are solid, the others dashed.
											gr.DrawLine((j - start) / h3 % 2 == 0 ? darkPen : p,
												x + j, y + height, x + height + j, y);
										}
										break;

									case Hatches.ConcreteUnarmoured:
										h1 = this.fontHeight / 4;
										h3 = 4 * h1;
										start = -(int)Math.Min(width, height);
										end = (int)Math.Max(width, height) + h3;
										p = (Pen)darkPen.Clone();
										p.DashStyle = DashStyle.Custom;
										p.DashPattern = new float[] { h3 / darkPen.Width, h3 / 2f / darkPen.Width };
										for (int j = start; j < end; j += h3)
										{
											gr.DrawLine(p, x + j, y + height, x + height + j, y);
										}
										break;

									case Hatches.Brick:
										h1 = this.fontHeight / 4;
										h3 = 4 * h1;
										start = -(int)Math.Min(width, height);
										end = (int)Math.Max(width, height) + h3;
										for (int j = start; j < end; j += h3)
										{
											gr.DrawLine(darkPen, x + j, y + height, x + height + j, y);
										}
										break;

									case Hatches.Plaster:
										// The fixed seed gives the same dots on every redraw, and
										// since it is reset per cell, every cell repeats one
										// arrangement scaled to its size.
										Random rnd = new Random(0);
										double density = isPrinting ? pointDensity : 0.05;          // nicht 0.1, da sonst die PDF zu groß werden
										// E.g. a 200 by 20 cell at the screen density 0.05 gets
										// 200 dots; dot sizes are cut to whole pixels.
										int d = (int)(width * height * density);
										float size = isPrinting ? pointSize : darkPen.Width;
										SolidBrush brush = new SolidBrush(darkPen.Color);
										SmoothingMode smB4RND = gr.SmoothingMode;
										gr.SmoothingMode = SmoothingMode.Default;
										for (int i = 0; i < d; i++)
										{
											float a = x + width * (float)rnd.NextDouble();
											float b = y + height * (float)rnd.NextDouble();
											gr.FillEllipse(brush, a, b, (int)size, (int)size);
										}
										gr.SmoothingMode = smB4RND;
										break;

									case Hatches.Plain:
										break;

									case Hatches.None:
										break;

									default:
										break;
								}
							}
						}
					}
					// Undoes the translation and rotation in reverse order so the transform ends
					// as it was, and puts the rectangle and grid sizes back.
					if (orthogonal)
					{
						// Koordinaten zurücktransformieren
						gr.TranslateTransform(aR.Top + aR.Left + aR.Height, -aR.Left + aR.Top);
						gr.RotateTransform(90f);
						_rectangle = aR;
						float s4 = _patternWidth;
						_patternWidth = _patternHeight;
						_patternHeight = s4;
					}
					gr.Clip = B4;
				}
			}
		}
	}
}
