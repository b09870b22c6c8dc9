/*
 * A label that switches between two states on each click, showing Image1 in State1 and Image2 in
 * State2 and raising StateChanged on every switch. Its Text hides Label.Text: the unpadded value
 * is stored separately, and the base text gets NumberOfSpaces leading spaces.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ZENTEFEN.Controls
{
    [DefaultEvent("StateChanged")]
    public class ImageLabel : Label
    {
        string text;
        Image image1;
        Image image2;
        LabelState state;
        int numberOfSpaces = 8;

        public enum LabelState
        {
            State1,
            State2
        }

        public ImageLabel()
        {
            SetStyle(ControlStyles.StandardDoubleClick, false);
        }

        public event EventHandler StateChanged;

        protected virtual void OnStateChanged(EventArgs e)
        {
            StateChanged?.Invoke(this, e);
            SetImage();
        }

        /// <summary>
        /// Code that reaches this control as a Label or Control sees the padded base text, not this
        /// value.
        /// </summary>
        public string Text
        {
            get => text;
            set
            {
                text = value;
                SetText();
            }
        }

        private void SetText()
        {
            // Example: NumberOfSpaces 3 and text "Go" give "   Go"; a null text gives just the
            // spaces, and a negative count makes PadLeft throw.
            base.Text = string.Empty.PadLeft(NumberOfSpaces) + text;
        }

        [Localizable(true)]
        [Category("Appearance")]
        public Image Image1
        {
            get => image1;
            set
            {
                image1 = value;
                SetImage();
            }
        }

        [Localizable(true)]
        [Category("Appearance")]
        public Image Image2
        {
            get => image2;
            set
            {
                image2 = value;
                SetImage();
            }
        }

        private void SetImage()
        {
            Image = State == LabelState.State1 ? Image1 : Image2;
        }

        [Localizable(true)]
        [Category("Appearance")]
        [DefaultValue(LabelState.State1)]
        public LabelState State
        {
            get => state;
            // Raises StateChanged and updates the image even when the same state is assigned
            // again.
            set
            {
                state = value;
                OnStateChanged(EventArgs.Empty);
            }
        }

        [Localizable(true)]
        [Category("Appearance")]
        [DefaultValue(8)]
        public int NumberOfSpaces
        {
            get => numberOfSpaces;
            set
            {
                numberOfSpaces = value;
                SetText();
            }
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            ToggleState();
        }

        private void ToggleState()
        {
            State = State == LabelState.State1 ? LabelState.State2 : LabelState.State1;
        }

        /// <summary>
        /// The height is at least the current image's height plus vertical padding. Example: text
        /// 15 high, image 24 and padding 2 above and below give 28.
        /// </summary>
        public override Size GetPreferredSize(Size proposedSize)
        {
            Size textSize = base.GetPreferredSize(proposedSize);
            return new Size(textSize.Width, Math.Max(textSize.Height, (Image?.Height ?? 0) + this.Padding.Vertical));
        }
    }
}
