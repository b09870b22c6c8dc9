using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

namespace ZENTEFEN.UI
{
    public class AutoscrollHelper
    {
        // Request the dimensions of a scrollbar from the system
        private static Size _scrollbarSize;

        public static Size ScrollbarSize
        {
            get
            {
                if (_scrollbarSize == Size.Empty)
                {
#if MTESTS
                    _scrollbarSize = new Size(25, 25);  // avoid error with Microsoft.VisualStudio.TestTools.UnitTesting (stackoverflow etc.)
#else
                    _scrollbarSize = GetScrollbarSize();
#endif
                }
                return _scrollbarSize;
            }
        }

        private static Size GetScrollbarSize()
        {
            Form f = new Form();
            Size sizeScrollbars = new Size();
            f.Shown += new EventHandler((sender, e) =>
            {
                Size sizeFormTotal = new Size(200, 200);
                Panel p = new Panel
                {
                    AutoScroll = true,
                    BackColor = System.Drawing.Color.Green,
                    Size = sizeFormTotal
                };
                f.Controls.Add(p);
                Panel p2 = new Panel()
                {
                    Size = p.ClientRectangle.Size,
                    BackColor = System.Drawing.Color.Red,
                    Location = new Point(1, 1)
                };
                p.Controls.Add(p2);
                p.PerformLayout();
                Size sizeInnerWindow = p.ClientSize;
                sizeScrollbars = Size.Subtract(sizeFormTotal, sizeInnerWindow);
                f.Close();
            });
            f.ShowDialog();
            return sizeScrollbars;
        }

        public class ScrollbarCalculator
        {
            private bool verticalScroll;
            private bool horizontalScroll;

            public Size DisplaySizeWithoutScrollbars { get; set; }
            public Size ContentSize { get; set; }

            public Size DisplaySizeWithScrollbars
            {
                get
                {
                    return new Size(DisplaySizeWithoutScrollbars.Width - (VerticalScroll ? ScrollbarSize.Width : 0),
                        DisplaySizeWithoutScrollbars.Height - (HorizontalScroll ? ScrollbarSize.Height : 0));
                }
            }


            public bool VerticalScroll
            {
                get
                {
                    return verticalScroll;
                }
                set
                {
                    if (verticalScroll != value)
                        ScrollChanged = true;
                    verticalScroll = value;
                }
            }
            public bool HorizontalScroll
            {
                get
                {
                    return horizontalScroll;
                }
                set
                {
                    if (horizontalScroll != value)
                        ScrollChanged = true;
                    horizontalScroll = value;
                }
            }

            public bool ScrollChanged { get; set; }

            public void Calc()
            {
                HorizontalScroll = false;
                VerticalScroll = false;
                ScrollChanged = true;
                while (ScrollChanged)
                {
                    ScrollChanged = false;
                    if (ContentSize.Width > DisplaySizeWithScrollbars.Width)
                    {
                        HorizontalScroll = true;
                    }
                    else
                    {
                        HorizontalScroll = false;
                    }

                    if (ContentSize.Height > DisplaySizeWithScrollbars.Height)
                    {
                        VerticalScroll = true;

                    }
                    else
                    {
                        VerticalScroll = false;
                    }

                }
            }
        }

        public bool ScrollbarsNeeded = false;

        public Size DisplaySize { get; set; }
        public Size MinimumSize { get; set; }
        public Size OptimalSize
        {
            get
            {
                ScrollbarCalculator p = new ScrollbarCalculator()
                {
                    DisplaySizeWithoutScrollbars = DisplaySize,
                    ContentSize = MinimumSize
                };
                p.Calc();
                ScrollbarsNeeded = p.HorizontalScroll || p.VerticalScroll;
                return new Size(Math.Max(p.DisplaySizeWithScrollbars.Width, MinimumSize.Width),
                    Math.Max(p.DisplaySizeWithScrollbars.Height, MinimumSize.Height));
            }
        }
    }
}
