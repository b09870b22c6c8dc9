/*
 * Shows a dialog that loads an image file, previews it, and turns it into a byte array and a
 * proposed file name based on the user's choice of size, rotation and output format. Assigning
 * FileName loads the image through the Image setter. That setter picks default format and size
 * options and rescales the preview, and SetVisibility then shows only the option groups that
 * apply. The width and height spinners keep the image's aspect ratio by updating each other, with
 * two flags that stop the pair from feeding back. The OK handler either copies the file bytes
 * unchanged or resizes and re-encodes the in-memory image into imageBytes and proposedFileName.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace ZENTEFEN
{
	public class DlgImportImage : Form
	{
		/// <summary>
		/// Draws a one-pixel rectangle in SelectionColor over the image. While changes are allowed,
		/// it sets the cursor to match whichever edge, corner or interior of that rectangle is
		/// under the mouse.
		/// </summary>
		public class PictureBoxEnhanced : PictureBox
		{
			private enum MouseEditModes
			{
				None,
				HorizontalSizingLeft,
				HorizontalSizingRight,
				VerticalSizingTop,
				VerticalSizingBottom,
				SizingTopLeft,
				SizingTopRight,
				SizingBottomLeft,
				SizingBottomRight,
				Move
			}

			bool showSelectionRectangle = true;
			bool selectionRectangleCanBeChanged = true;

			[System.ComponentModel.Browsable(false)]
			public System.Drawing.Color SelectionColor { get; set; } = System.Drawing.Color.Red;

			[System.ComponentModel.DefaultValue(true)]
			[System.ComponentModel.Browsable(false)]
			public bool ShowSelectionRectangle
			{
				get
				{
					// Reports false whenever no Image is set, whatever the stored flag says, so an
					// empty box neither paints the rectangle nor shows resize cursors.
					return this.showSelectionRectangle && this.Image != null;
				}
				set
				{
					this.showSelectionRectangle = value;
					Invalidate();
				}
			}

			[System.ComponentModel.DefaultValue(true)]
			[System.ComponentModel.Browsable(false)]
			public bool SelectionRectangleCanBeChanged
			{
				get
				{
					// Depends on ShowSelectionRectangle, so hiding the rectangle or clearing the
					// image also turns off the cursor feedback.
					return this.ShowSelectionRectangle && this.selectionRectangleCanBeChanged;
				}
				set
				{
					this.selectionRectangleCanBeChanged = value;
					Invalidate();
				}
			}

			[System.ComponentModel.Browsable(false)]
			public int SelectionTop { get; set; }

			[System.ComponentModel.Browsable(false)]
			public int SelectionLeft { get; set; }

			private int? selectionWidth;
			[System.ComponentModel.Browsable(false)]
			public int SelectionWidth
			{
				get
				{
					// With no width stored, the selection runs from SelectionLeft to the control's
					// right edge; a stored width is raised to at least minWidth. Example: Width
					// 300 and SelectionLeft 20 with nothing stored gives 280; a stored 2 gives 5.
					return this.selectionWidth == null ? Width - this.SelectionLeft : Math.Max(this.selectionWidth.Value, PictureBoxEnhanced.minWidth);
				}
				set
				{
					// Compares against the effective value, so assigning the width the getter
					// already reports stores nothing, and the width keeps following the control
					// size.
					if (this.SelectionWidth != value)
					{
						this.selectionWidth = value;
						Invalidate();
					}
				}
			}

			private int? selectionHeight;
			[System.ComponentModel.Browsable(false)]
			public int SelectionHeight
			{
				get
				{
					// Same rule as SelectionWidth: unset means down to the bottom edge, and a
					// stored height is at least minHeight.
					return this.selectionHeight == null ? Height - this.SelectionTop : Math.Max(this.selectionHeight.Value, PictureBoxEnhanced.minHeight);
				}
				set
				{
					if (this.SelectionHeight != value)
					{
						this.selectionHeight = value;
						Invalidate();
					}
				}
			}

			//-----------------------------------------

			private const int minWidth = 5;
			private const int minHeight = 5;

			//---------------------------------------------------------------

			protected override void OnPaint(PaintEventArgs pe)
			{
				base.OnPaint(pe);

				// The drawn size is clamped so the right and bottom lines stay 3 pixels inside the
				// control. Example: Width 300, SelectionLeft 0 and SelectionWidth 400 draw 297
				// pixels wide.
				if (this.ShowSelectionRectangle)
					using (System.Drawing.Pen pen = new System.Drawing.Pen(this.SelectionColor, 1F))
						pe.Graphics.DrawRectangle(pen, new System.Drawing.Rectangle(this.SelectionLeft, this.SelectionTop,
							Math.Min(this.SelectionWidth, this.Width - this.SelectionLeft - 3),
							Math.Min(this.SelectionHeight, this.Height - this.SelectionTop - 3)));
			}

			protected override void OnMouseHover(EventArgs e)
			{
				base.OnMouseHover(e);
			}

			protected override void OnMouseMove(MouseEventArgs e)
			{
				base.OnMouseMove(e);

				// Each edit zone is a band 3 pixels either side of an edge. Corners are tested
				// first, so a point on two edges gets a diagonal cursor. A single edge also needs
				// the pointer within the rectangle's span on the other axis, and any other point
				// inside gets the move cursor. Example: selection 0,0,100,50 with the mouse at
				// 102,48 lies in the right and bottom zones, giving SizeNWSE.
				if (this.SelectionRectangleCanBeChanged)
				{
					int selectionRight = this.SelectionLeft + this.SelectionWidth;
					int selectionBottom = this.SelectionTop + this.SelectionHeight;

					bool isLeftMouseEditZone = e.X >= this.SelectionLeft - 3 && e.X <= this.SelectionLeft + 3;
					bool isRightMouseEditZone = e.X >= selectionRight - 3 && e.X <= selectionRight + 3;
					bool isTopMouseEditZone = e.Y >= this.SelectionTop - 3 && e.Y <= this.SelectionTop + 3;
					bool isBottomMouseEditZone = e.Y >= selectionBottom - 3 && e.Y <= selectionBottom + 3;
					bool isHorizontalMouseEditZone = e.X >= this.SelectionLeft - 3 && e.X <= selectionRight + 3;
					bool isVerticalMouseEditZone = e.Y >= this.SelectionTop - 3 && e.Y <= selectionBottom + 3;

					if ((isLeftMouseEditZone && isTopMouseEditZone) || (isRightMouseEditZone && isBottomMouseEditZone))
						this.Cursor = System.Windows.Forms.Cursors.SizeNWSE;
					else if ((isLeftMouseEditZone && isBottomMouseEditZone) || (isRightMouseEditZone && isTopMouseEditZone))
						this.Cursor = System.Windows.Forms.Cursors.SizeNESW;
					else if ((isLeftMouseEditZone || isRightMouseEditZone) && isVerticalMouseEditZone)
						this.Cursor = System.Windows.Forms.Cursors.SizeWE;
					else if ((isTopMouseEditZone || isBottomMouseEditZone) && isHorizontalMouseEditZone)
						this.Cursor = System.Windows.Forms.Cursors.SizeNS;
					else if (isVerticalMouseEditZone && isHorizontalMouseEditZone)
						this.Cursor = System.Windows.Forms.Cursors.SizeAll;
					else
						this.Cursor = System.Windows.Forms.Cursors.Default;

				}
				else
					this.Cursor = System.Windows.Forms.Cursors.Default;
			}
		}

		//---------------------------------------------------------------

		private const int maxRecommendedFileSize = 2 * 1024 * 1024;
		/// <summary>
		/// The loaded image. It is the same object the preview box holds, so RotateFlip in
		/// btnRotate_Click changes it in place.
		/// </summary>
		private Image image;
		private string fileName;
		/// <summary>
		/// Length of the loaded file on disk; zero after a failed load.
		/// </summary>
		private long fileSizeInByte;
		private int imageSizeInPixel;
		/// <summary>
		/// Designer size of the preview box, captured before any image is loaded; every preview
		/// rescale starts from these values.
		/// </summary>
		private int pbWidth; //picturebox width
		private int pbHeight; //picturebox height
		/// <summary>
		/// Sum of applied rotations kept modulo 360, so it is 0, 90, 180 or 270. Any nonzero value
		/// forces re-encoding on OK.
		/// </summary>
		private int rotationAngle = 0;
		/// <summary>
		/// Outputs for the caller, filled only by btnOk_Click on success.
		/// </summary>
		public byte[] imageBytes;
		public string proposedFileName;

		/// <summary>
		/// Set while one spinner writes the other, so the second ValueChanged handler does not
		/// write back into the first.
		/// </summary>
		private bool fromDbHeight;
		private bool fromDbWidth;
		/// <summary>
		/// When true, failing to load a non-empty file name shows a message and closes the dialog.
		/// The constructor loads before a caller can change this, so that first load always uses
		/// the initializer value.
		/// </summary>
		public bool closeDialogOnImageLoadFailure = true;

		private System.ComponentModel.IContainer components = null;

		//------------------------------------------------------------

		public DlgImportImage(string fileName)
		{
			// The preview size is captured before FileName is assigned, because loading resizes
			// the box. The default options are set first so the Image setter can override them for
			// the loaded image.
			InitializeComponent();
			this.pbWidth = this.pictureBox1.Width;
			this.pbHeight = this.pictureBox1.Height;
			this.rbJpeg.Checked = true;
			this.rbWidthUserDefined.Checked = true;
			this.FileName = fileName;
			this.pictureBox1.ShowSelectionRectangle = false;
			// Still needed when the Image setter skipped its work, for example when loading fails
			// while the image is already null.
			this.SetPictureBoxSize();
		}

		//---------------------------------

		public Image Image
		{
			get { return this.image; }
			private set
			{
				// Work runs only when a different image is assigned, and the preview box is given
				// the same instance.
				if (this.Image != value)
				{
					this.image = value;
					this.pictureBox1.Image = this.image;
					this.imageSizeInPixel = this.image == null ? 0 : this.image.Width * this.image.Height;

					if (this.image != null)
					{
						// A PNG source preselects PNG output; JPEG, GIF and BMP sources preselect
						// JPEG; any other format keeps the current choice.
						if (object.Equals(this.image.RawFormat, System.Drawing.Imaging.ImageFormat.Png))
							this.rbPng.Checked = true;
						else if (object.Equals(this.image.RawFormat, System.Drawing.Imaging.ImageFormat.Jpeg) ||
							object.Equals(this.image.RawFormat, System.Drawing.Imaging.ImageFormat.Gif) ||
							object.Equals(this.image.RawFormat, System.Drawing.Imaging.ImageFormat.Bmp))
							this.rbJpeg.Checked = true;

						// Only the width decides the preset, even for portrait images. Example:
						// 2500 wide selects the 2000 option, 1500 selects 1000, and 800 puts 800
						// into dbWidth. Setting dbWidth fires dbWidth_ValueChanged, which fills
						// dbHeight from the aspect ratio because the field is already assigned.
						if (this.image.Width > 2000)
						{
							this.rbWidth2.Checked = true;
							this.dbWidth.Value = 2000;
						}
						else if (this.image.Width > 1000)
						{
							this.rbWidth1.Checked = true;
							this.dbWidth.Value = 1000;
						}
						else
							this.dbWidth.Value = this.image.Width;
					}

					this.SetPictureBoxSize();
				}
			}
		}

		public string FileName
		{
			get { return this.fileName; }
			set
			{
				if (this.fileName != value)
				{
					this.fileName = value;

					// The title shows the loaded name, or the plain caption when the name is null
					// or empty.
					this.Text = string.IsNullOrEmpty(this.fileName) ? "Bildimport" : string.Format("Bildimport: {0}", this.fileName);

					try
					{
						this.Image = System.Drawing.Image.FromFile(fileName);
						this.fileSizeInByte = new FileInfo(this.fileName).Length;

						// Files larger than 2 MiB (2,097,152 bytes) default to shrinking; smaller
						// ones default to original size.
						if (this.fileSizeInByte > maxRecommendedFileSize)
							this.rbShrinkImage.Checked = true;
						else
							this.rbOriginalSize.Checked = true;
					}
					catch (Exception ex)
					{
						// Any load failure clears the image and the size. With an empty name no
						// message is shown and the dialog stays open.
						this.Image = null;
						this.fileSizeInByte = 0;

						if (!string.IsNullOrEmpty(this.fileName) && this.closeDialogOnImageLoadFailure)
						{
							System.Windows.Forms.MessageBox.Show("Die Bilddatei \"" + this.fileName + "\" konnte nicht geladen werden:\n\n" +
								ex.Message + "\n\nBitte stellen Sie sicher, dass Ihr Bild in einem für Windows lesbaren Format vorliegt (z. B. *.jpg, *.png oder *.bmp).");
							this.Close();
						}
					}

					// Runs after both success and failure, so the option groups match whichever
					// size radio button ended up checked.
					this.SetVisibility();
				}
			}
		}

		//------------------------------------------------

		private void SetPictureBoxSize()
		{
			// The preview keeps the designer height and derives its width from the image's aspect
			// ratio, then caps the width at 300 and shrinks the height by the same factor.
			// Example: a 4000x3000 image with height 254 gives width 338.7, capped to 300 with
			// height 225.
			double pictureBoxWidth = this.pictureBox1.Image == null ? this.pbWidth :
				(double)this.pictureBox1.Image.Width / (double)this.pictureBox1.Image.Height * this.pbHeight;
			double pictureBoxHeight = this.pbHeight;
			// Taken before the cap. With an image this equals the image's width being at least its
			// height; it sets whether the preset labels say wide or high.
			bool pictureIsLandscape = pictureBoxWidth >= pictureBoxHeight;

			if (pictureBoxWidth > 300)
			{
				pictureBoxHeight /= (pictureBoxWidth / 300);
				pictureBoxWidth = 300;
			}

			this.pictureBox1.Width = (int)pictureBoxWidth;
			this.pictureBox1.Height = (int)pictureBoxHeight;

			string fileSizeString = "";

			if (this.fileSizeInByte > 0)
			{
				// Binary units: below 1024 bytes, below 1 MiB as kB with no decimals, otherwise MB
				// with one decimal. Example: 3,145,728 bytes shows 3.0 MB, with the separator of
				// the current culture.
				if (this.fileSizeInByte < 1024)
					fileSizeString = string.Format("{0:N0} B", this.fileSizeInByte);
				else if (this.fileSizeInByte < 1024 * 1024)
					fileSizeString = string.Format("{0:N0} kB", this.fileSizeInByte / 1024.0);
				else
					fileSizeString = string.Format("{0:N1} MB", this.fileSizeInByte / 1048576.0);
			}
			else if (this.imageSizeInPixel > 0)
			{
				if (fileSizeInByte < 1000)
					fileSizeString = string.Format("{0:N0} Px", this.fileSizeInByte);
				else if (fileSizeInByte < 1000000)
					fileSizeString = string.Format("{0:N0} kPx", this.fileSizeInByte / 1000.0);
				else
					fileSizeString = string.Format("{0:N1} MPx", this.fileSizeInByte / 1000000.0);
			}

			if (this.image != null)
				fileSizeString += ", " + this.image.Width.ToString() + " * " + this.image.Height.ToString() + " Pixel";

			this.rbOriginalSize.Text = "Originalgröße" + (string.IsNullOrEmpty(fileSizeString) ? "" : " (" + fileSizeString + ")");
			this.rbWidth1.Text = "1000 Pixel " + (pictureIsLandscape ? "breit" : "hoch");
			this.rbWidth2.Text = "2000 Pixel " + (pictureIsLandscape ? "breit" : "hoch");
		}

		private void SetVisibility()
		{
			this.gbShrink.Visible = this.rbShrinkImage.Checked;

			// Compression options are shown under the same condition in which btnOk_Click
			// re-encodes: shrinking is chosen or the image has been rotated.
			bool bCompression = this.rbShrinkImage.Checked || this.rotationAngle != 0;
			this.gbCompression.Visible = bCompression;

			// The custom size spinners appear only for the user-defined size, and quality only for
			// JPEG output.
			this.lblWidth.Visible = this.dbWidth.Visible = this.lblWidthHint.Visible =
				this.lblHeight.Visible = this.dbHeight.Visible = this.lblHeightHint.Visible = this.rbWidthUserDefined.Checked;

			this.lblQuality.Visible = this.dbQuality.Visible = this.lblQualityHint.Visible = this.rbJpeg.Checked;
		}

		//----------------------------------------------------

		public System.Drawing.Image ResizeImage(System.Drawing.Image image, int width, int height)
		{
			// Draws the whole source into a new bitmap of exactly the given size, so a different
			// ratio stretches the image. The source's DPI is copied onto the result, and the
			// caller owns the returned bitmap.
			System.Drawing.Rectangle destRect = new System.Drawing.Rectangle(0, 0, width, height);
			System.Drawing.Bitmap destImage = new System.Drawing.Bitmap(width, height);

			destImage.SetResolution(image.HorizontalResolution, image.VerticalResolution);

			using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(destImage))
			{
				graphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
				graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
				graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
				graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
				graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

				using (System.Drawing.Imaging.ImageAttributes wrapMode = new System.Drawing.Imaging.ImageAttributes())
				{
					// Mirrored tiling gives the bicubic filter real pixels beyond the source
					// edges, instead of blending a faint border into the result.
					wrapMode.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);
					graphics.DrawImage(image, destRect, 0, 0, image.Width, image.Height, System.Drawing.GraphicsUnit.Pixel, wrapMode);
				}
			}
			return destImage;
		}

		public System.Drawing.Image CropImage(System.Drawing.Image image, System.Drawing.Rectangle cropArea)
		{
			// The area must lie inside the image, or Clone throws; the result keeps the source
			// pixel format and resolution.
			System.Drawing.Bitmap bmpImage = new System.Drawing.Bitmap(image);

			bmpImage.SetResolution(image.HorizontalResolution, image.VerticalResolution);

			System.Drawing.Bitmap bmpCrop = bmpImage.Clone(cropArea, bmpImage.PixelFormat);

			return bmpCrop;
		}

		public static void SaveImageToJpeg(Image image, string path, int quality = 95)
		{
			using (EncoderParameters encoderParams = new EncoderParameters(1))
			{
				using (EncoderParameter encoderParam = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality))
				{
					// First throws if no codec has the JPEG format GUID. The quality value,
					// normally 0 to 100, is passed as the only encoder parameter.
					ImageCodecInfo jpegCodec = ImageCodecInfo.GetImageDecoders().First(codec => codec.FormatID == ImageFormat.Jpeg.Guid);
					encoderParams.Param[0] = encoderParam;
					image.Save(path, jpegCodec, encoderParams);
				}
			}
		}

		public static void SaveImageToJpeg(Image image, Stream stream, int quality = 95)
		{
			using (EncoderParameters encoderParams = new EncoderParameters(1))
			{
				using (EncoderParameter encoderParam = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality))
				{
					// Same as the path overload, but writes to a stream.
					ImageCodecInfo jpegCodec = ImageCodecInfo.GetImageDecoders().First(codec => codec.FormatID == ImageFormat.Jpeg.Guid);
					encoderParams.Param[0] = encoderParam;
					image.Save(stream, jpegCodec, encoderParams);
				}
			}
		}

		//-----------------------------------------------------

		private void btnRotate_Click(object sender, EventArgs e)
		{
			Image img = this.pictureBox1.Image;

			// Both rotate buttons share this handler. button1 turns the image 270 degrees
			// clockwise (left) and any other sender 90. The shared image rotates in place, so its
			// Width and Height swap for all later ratio calculations.
			img.RotateFlip(sender == this.button1 ? RotateFlipType.Rotate270FlipNone : RotateFlipType.Rotate90FlipNone);
			this.pictureBox1.Image = img;
			// Both flags are set so swapping the spinner values does not trigger a ratio
			// recalculation partway through the swap.
			this.fromDbHeight = this.fromDbWidth = true;
			decimal h = this.dbHeight.Value;
			decimal w = this.dbWidth.Value;
			this.dbHeight.Value = w;
			this.dbWidth.Value = h;
			this.fromDbWidth = this.fromDbHeight = false;
			// Example: left then right gives (270 + 90) % 360 = 0, so an image turned back is
			// treated as unrotated.
			this.rotationAngle = (this.rotationAngle + (sender == this.button1 ? 270 : 90)) % 360;

			this.SetPictureBoxSize();
			this.SetVisibility();
		}

		private void rb_CheckedChanged(object sender, EventArgs e)
		{
			this.SetVisibility();
		}

		private void dbWidth_ValueChanged(object sender, EventArgs e)
		{
			if (this.image != null && !this.fromDbHeight)
			{
				this.fromDbWidth = true;
				// Height is width times the image's height over width, truncated and capped at
				// dbHeight.Maximum. Example: 4000x3000 with width 1000 gives 750. The nested
				// dbHeight_ValueChanged returns early because fromDbWidth is set.
				this.dbHeight.Value = Math.Min((decimal)(int)(Convert.ToDouble(this.dbWidth.Value) * this.image.Height / this.image.Width), this.dbHeight.Maximum);
				this.fromDbWidth = false;
			}
		}

		private void dbHeight_ValueChanged(object sender, EventArgs e)
		{
			if (this.image != null && !this.fromDbWidth)
			{
				this.fromDbHeight = true;
				// Mirror of dbWidth_ValueChanged: width from height, truncated and capped at
				// dbWidth.Maximum.
				this.dbWidth.Value = Math.Min((decimal)(int)(Convert.ToDouble(this.dbHeight.Value) * this.image.Width / this.image.Height), this.dbWidth.Maximum);
				this.fromDbHeight = false;
			}
		}

		private void btnOk_Click(object sender, EventArgs e)
		{
			// Original size with no rotation returns the file's bytes untouched, and the proposed
			// name is the path exactly as it was passed in.
			if (this.rbOriginalSize.Checked && this.rotationAngle == 0)
			{
				this.imageBytes = File.ReadAllBytes(this.fileName);
				this.proposedFileName = this.fileName;
			}
			else
			{
				Image img = this.image;
				string ext = "";

				if (this.rbShrinkImage.Checked)
				{
					int newWidth, newHeight;

					if (this.rbWidth1.Checked)
					{
						// Presets fix the longer side and scale the other; a square image fixes
						// the width. Example: 3000x4000 with the 1000 option gives height 1000 and
						// width 750.
						if (this.image.Height > this.image.Width)
						{
							newHeight = 1000;
							newWidth = (int)((double)this.image.Width * newHeight / this.image.Height);
						}
						else
						{
							newWidth = 1000;
							newHeight = (int)((double)this.image.Height * newWidth / this.image.Width);
						}
					}
					else if (this.rbWidth2.Checked)
					{
						if (this.image.Height > this.image.Width)
						{
							newHeight = 2000;
							newWidth = (int)((double)this.image.Width * newHeight / this.image.Height);
						}
						else
						{
							newWidth = 2000;
							newHeight = (int)((double)this.image.Height * newWidth / this.image.Width);
						}
					}
					else if (this.rbWidthUserDefined.Checked)
					{
						newWidth = (int)this.dbWidth.Value;
						newHeight = (int)this.dbHeight.Value;
					}
					else
						return;

					// When only rotation applies, img stays the rotated original and is re-encoded
					// at its full size.
					img = this.ResizeImage(this.image, newWidth, newHeight);
				}

				try
				{
					MemoryStream stream = new MemoryStream();

					// BMP is written only when neither JPEG nor PNG is checked.
					if (this.rbJpeg.Checked)
					{
						DlgImportImage.SaveImageToJpeg(img, stream, (int)this.dbQuality.Value);
						ext = "jpg";
					}
					else if (this.rbPng.Checked)
					{
						img.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
						ext = "png";
					}
					else
					{
						img.Save(stream, System.Drawing.Imaging.ImageFormat.Bmp);
						ext = "bmp";
					}

					this.imageBytes = stream.ToArray();
					stream.Close();
					// Width and height are formatted with group separators and joined with no
					// separator between them. Example: photo at 1000 by 750 under en-US gives
					// photo_1,000750.jpg.
					this.proposedFileName = Path.GetFileNameWithoutExtension(this.fileName) + "_" +
						this.dbWidth.Value.ToString("N0") + this.dbHeight.Value.ToString("N0") + "." + ext;
				}
				catch
				{
					System.Windows.Forms.MessageBox.Show("Beim Speichern der Bilddatei ist ein Fehler aufgetreten. Bitte versuchen Sie es erneut mit geänderten Einstellungen.");
					// Returning here leaves DialogResult unset, so the dialog stays open and the
					// user can change the settings.
					return;
				}

				// Assigns the field directly, skipping the setter, so the Image property now
				// returns the exported image while the preview and options stay unchanged.
				this.image = img;
			}

			// Setting DialogResult on a modal form closes it.
			this.DialogResult = System.Windows.Forms.DialogResult.OK;
		}

		//------------------------------------------------

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.pictureBox1 = new DlgImportImage.PictureBoxEnhanced();
			this.label1 = new System.Windows.Forms.Label();
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.rbOriginalSize = new System.Windows.Forms.RadioButton();
			this.rbShrinkImage = new System.Windows.Forms.RadioButton();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.gbCompression = new System.Windows.Forms.GroupBox();
			this.lblQualityHint = new System.Windows.Forms.Label();
			this.dbQuality = new System.Windows.Forms.NumericUpDown();
			this.lblQuality = new System.Windows.Forms.Label();
			this.rbPng = new System.Windows.Forms.RadioButton();
			this.rbJpeg = new System.Windows.Forms.RadioButton();
			this.gbShrink = new System.Windows.Forms.GroupBox();
			this.lblHeightHint = new System.Windows.Forms.Label();
			this.dbHeight = new System.Windows.Forms.NumericUpDown();
			this.lblHeight = new System.Windows.Forms.Label();
			this.lblWidthHint = new System.Windows.Forms.Label();
			this.dbWidth = new System.Windows.Forms.NumericUpDown();
			this.lblWidth = new System.Windows.Forms.Label();
			this.rbWidthUserDefined = new System.Windows.Forms.RadioButton();
			this.rbWidth2 = new System.Windows.Forms.RadioButton();
			this.rbWidth1 = new System.Windows.Forms.RadioButton();
			this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOk = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.tableLayoutPanel1.SuspendLayout();
			this.gbCompression.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.dbQuality)).BeginInit();
			this.gbShrink.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.dbHeight)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dbWidth)).BeginInit();
			this.flowLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// pictureBox1
			// 
			this.pictureBox1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pictureBox1.Location = new System.Drawing.Point(15, 34);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.SelectionColor = System.Drawing.Color.Red;
			this.pictureBox1.SelectionHeight = 254;
			this.pictureBox1.SelectionLeft = 0;
			this.pictureBox1.SelectionRectangleCanBeChanged = false;
			this.pictureBox1.SelectionTop = 0;
			this.pictureBox1.SelectionWidth = 278;
			this.pictureBox1.ShowSelectionRectangle = false;
			this.pictureBox1.Size = new System.Drawing.Size(300, 254);
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pictureBox1.TabIndex = 0;
			this.pictureBox1.TabStop = false;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 9);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(55, 13);
			this.label1.TabIndex = 1;
			this.label1.Text = "Vorschau:";
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(15, 310);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(120, 23);
			this.button1.TabIndex = 2;
			this.button1.Text = "nach links drehen";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += new System.EventHandler(this.btnRotate_Click);
			// 
			// button2
			// 
			this.button2.Location = new System.Drawing.Point(141, 310);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(120, 23);
			this.button2.TabIndex = 3;
			this.button2.Text = "nach rechts drehen";
			this.button2.UseVisualStyleBackColor = true;
			this.button2.Click += new System.EventHandler(this.btnRotate_Click);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(365, 9);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(101, 13);
			this.label2.TabIndex = 4;
			this.label2.Text = "Importeinstellungen:";
			// 
			// rbOriginalSize
			// 
			this.rbOriginalSize.AutoSize = true;
			this.tableLayoutPanel1.SetColumnSpan(this.rbOriginalSize, 2);
			this.rbOriginalSize.Dock = System.Windows.Forms.DockStyle.Fill;
			this.rbOriginalSize.Location = new System.Drawing.Point(3, 3);
			this.rbOriginalSize.Name = "rbOriginalSize";
			this.rbOriginalSize.Size = new System.Drawing.Size(427, 17);
			this.rbOriginalSize.TabIndex = 5;
			this.rbOriginalSize.TabStop = true;
			this.rbOriginalSize.Text = "Originalgröße";
			this.rbOriginalSize.UseVisualStyleBackColor = true;
			// 
			// rbShrinkImage
			// 
			this.rbShrinkImage.AutoSize = true;
			this.tableLayoutPanel1.SetColumnSpan(this.rbShrinkImage, 2);
			this.rbShrinkImage.Dock = System.Windows.Forms.DockStyle.Fill;
			this.rbShrinkImage.Location = new System.Drawing.Point(3, 26);
			this.rbShrinkImage.Name = "rbShrinkImage";
			this.rbShrinkImage.Size = new System.Drawing.Size(427, 17);
			this.rbShrinkImage.TabIndex = 6;
			this.rbShrinkImage.TabStop = true;
			this.rbShrinkImage.Text = "Bild verkleinern";
			this.rbShrinkImage.UseVisualStyleBackColor = true;
			this.rbShrinkImage.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
			this.tableLayoutPanel1.ColumnCount = 2;
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.tableLayoutPanel1.Controls.Add(this.gbCompression, 0, 3);
			this.tableLayoutPanel1.Controls.Add(this.rbOriginalSize, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.rbShrinkImage, 0, 1);
			this.tableLayoutPanel1.Controls.Add(this.gbShrink, 0, 2);
			this.tableLayoutPanel1.Controls.Add(this.flowLayoutPanel1, 0, 5);
			this.tableLayoutPanel1.Location = new System.Drawing.Point(368, 34);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 6;
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.Size = new System.Drawing.Size(433, 424);
			this.tableLayoutPanel1.TabIndex = 8;
			// 
			// gbCompression
			// 
			this.tableLayoutPanel1.SetColumnSpan(this.gbCompression, 2);
			this.gbCompression.Controls.Add(this.lblQualityHint);
			this.gbCompression.Controls.Add(this.dbQuality);
			this.gbCompression.Controls.Add(this.lblQuality);
			this.gbCompression.Controls.Add(this.rbPng);
			this.gbCompression.Controls.Add(this.rbJpeg);
			this.gbCompression.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gbCompression.Location = new System.Drawing.Point(3, 202);
			this.gbCompression.Name = "gbCompression";
			this.gbCompression.Size = new System.Drawing.Size(427, 105);
			this.gbCompression.TabIndex = 9;
			this.gbCompression.TabStop = false;
			this.gbCompression.Text = "Komprimierung";
			// 
			// lblQualityHint
			// 
			this.lblQualityHint.AutoSize = true;
			this.lblQualityHint.Location = new System.Drawing.Point(156, 74);
			this.lblQualityHint.Name = "lblQualityHint";
			this.lblQualityHint.Size = new System.Drawing.Size(129, 13);
			this.lblQualityHint.TabIndex = 11;
			this.lblQualityHint.Text = "(0 bis 100, empfohlen: 90)";
			// 
			// dbQuality
			// 
			this.dbQuality.Location = new System.Drawing.Point(84, 72);
			this.dbQuality.Name = "dbQuality";
			this.dbQuality.Size = new System.Drawing.Size(66, 20);
			this.dbQuality.TabIndex = 10;
			this.dbQuality.Value = new decimal(new int[] {
            90,
            0,
            0,
            0});
			// 
			// lblQuality
			// 
			this.lblQuality.AutoSize = true;
			this.lblQuality.Location = new System.Drawing.Point(35, 74);
			this.lblQuality.Name = "lblQuality";
			this.lblQuality.Size = new System.Drawing.Size(43, 13);
			this.lblQuality.TabIndex = 9;
			this.lblQuality.Text = "Qualität";
			// 
			// rbPng
			// 
			this.rbPng.AutoSize = true;
			this.rbPng.Location = new System.Drawing.Point(10, 42);
			this.rbPng.Name = "rbPng";
			this.rbPng.Size = new System.Drawing.Size(183, 17);
			this.rbPng.TabIndex = 1;
			this.rbPng.TabStop = true;
			this.rbPng.Text = "Png (empfohlen für Zeichnungen)";
			this.rbPng.UseVisualStyleBackColor = true;
			// 
			// rbJpeg
			// 
			this.rbJpeg.AutoSize = true;
			this.rbJpeg.Location = new System.Drawing.Point(10, 19);
			this.rbJpeg.Name = "rbJpeg";
			this.rbJpeg.Size = new System.Drawing.Size(150, 17);
			this.rbJpeg.TabIndex = 0;
			this.rbJpeg.TabStop = true;
			this.rbJpeg.Text = "Jpeg (empfohlen für Fotos)";
			this.rbJpeg.UseVisualStyleBackColor = true;
			this.rbJpeg.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
			// 
			// gbShrink
			// 
			this.tableLayoutPanel1.SetColumnSpan(this.gbShrink, 2);
			this.gbShrink.Controls.Add(this.lblHeightHint);
			this.gbShrink.Controls.Add(this.dbHeight);
			this.gbShrink.Controls.Add(this.lblHeight);
			this.gbShrink.Controls.Add(this.lblWidthHint);
			this.gbShrink.Controls.Add(this.dbWidth);
			this.gbShrink.Controls.Add(this.lblWidth);
			this.gbShrink.Controls.Add(this.rbWidthUserDefined);
			this.gbShrink.Controls.Add(this.rbWidth2);
			this.gbShrink.Controls.Add(this.rbWidth1);
			this.gbShrink.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gbShrink.Location = new System.Drawing.Point(20, 49);
			this.gbShrink.Margin = new System.Windows.Forms.Padding(20, 3, 3, 3);
			this.gbShrink.Name = "gbShrink";
			this.gbShrink.Size = new System.Drawing.Size(410, 147);
			this.gbShrink.TabIndex = 7;
			this.gbShrink.TabStop = false;
			this.gbShrink.Text = "Neue Größe";
			// 
			// lblHeightHint
			// 
			this.lblHeightHint.AutoSize = true;
			this.lblHeightHint.Location = new System.Drawing.Point(147, 116);
			this.lblHeightHint.Name = "lblHeightHint";
			this.lblHeightHint.Size = new System.Drawing.Size(29, 13);
			this.lblHeightHint.TabIndex = 8;
			this.lblHeightHint.Text = "Pixel";
			// 
			// dbHeight
			// 
			this.dbHeight.Location = new System.Drawing.Point(75, 114);
			this.dbHeight.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
			this.dbHeight.Name = "dbHeight";
			this.dbHeight.Size = new System.Drawing.Size(66, 20);
			this.dbHeight.TabIndex = 7;
			this.dbHeight.ValueChanged += new System.EventHandler(this.dbHeight_ValueChanged);
			// 
			// lblHeight
			// 
			this.lblHeight.AutoSize = true;
			this.lblHeight.Location = new System.Drawing.Point(35, 116);
			this.lblHeight.Name = "lblHeight";
			this.lblHeight.Size = new System.Drawing.Size(33, 13);
			this.lblHeight.TabIndex = 6;
			this.lblHeight.Text = "Höhe";
			// 
			// lblWidthHint
			// 
			this.lblWidthHint.AutoSize = true;
			this.lblWidthHint.Location = new System.Drawing.Point(147, 90);
			this.lblWidthHint.Name = "lblWidthHint";
			this.lblWidthHint.Size = new System.Drawing.Size(29, 13);
			this.lblWidthHint.TabIndex = 5;
			this.lblWidthHint.Text = "Pixel";
			// 
			// dbWidth
			// 
			this.dbWidth.Location = new System.Drawing.Point(75, 88);
			this.dbWidth.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
			this.dbWidth.Name = "dbWidth";
			this.dbWidth.Size = new System.Drawing.Size(66, 20);
			this.dbWidth.TabIndex = 4;
			this.dbWidth.ValueChanged += new System.EventHandler(this.dbWidth_ValueChanged);
			// 
			// lblWidth
			// 
			this.lblWidth.AutoSize = true;
			this.lblWidth.Location = new System.Drawing.Point(35, 90);
			this.lblWidth.Name = "lblWidth";
			this.lblWidth.Size = new System.Drawing.Size(34, 13);
			this.lblWidth.TabIndex = 3;
			this.lblWidth.Text = "Breite";
			// 
			// rbWidthUserDefined
			// 
			this.rbWidthUserDefined.AutoSize = true;
			this.rbWidthUserDefined.Location = new System.Drawing.Point(10, 65);
			this.rbWidthUserDefined.Name = "rbWidthUserDefined";
			this.rbWidthUserDefined.Size = new System.Drawing.Size(104, 17);
			this.rbWidthUserDefined.TabIndex = 2;
			this.rbWidthUserDefined.TabStop = true;
			this.rbWidthUserDefined.Text = "Benutzerdefiniert";
			this.rbWidthUserDefined.UseVisualStyleBackColor = true;
			this.rbWidthUserDefined.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
			// 
			// rbWidth2
			// 
			this.rbWidth2.AutoSize = true;
			this.rbWidth2.Location = new System.Drawing.Point(10, 42);
			this.rbWidth2.Name = "rbWidth2";
			this.rbWidth2.Size = new System.Drawing.Size(97, 17);
			this.rbWidth2.TabIndex = 1;
			this.rbWidth2.TabStop = true;
			this.rbWidth2.Text = "2000 Pixel breit";
			this.rbWidth2.UseVisualStyleBackColor = true;
			// 
			// rbWidth1
			// 
			this.rbWidth1.AutoSize = true;
			this.rbWidth1.Location = new System.Drawing.Point(10, 19);
			this.rbWidth1.Name = "rbWidth1";
			this.rbWidth1.Size = new System.Drawing.Size(97, 17);
			this.rbWidth1.TabIndex = 0;
			this.rbWidth1.TabStop = true;
			this.rbWidth1.Text = "1000 Pixel breit";
			this.rbWidth1.UseVisualStyleBackColor = true;
			// 
			// flowLayoutPanel1
			// 
			this.flowLayoutPanel1.AutoSize = true;
			this.flowLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.tableLayoutPanel1.SetColumnSpan(this.flowLayoutPanel1, 2);
			this.flowLayoutPanel1.Controls.Add(this.btnCancel);
			this.flowLayoutPanel1.Controls.Add(this.btnOk);
			this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
			this.flowLayoutPanel1.Location = new System.Drawing.Point(3, 392);
			this.flowLayoutPanel1.Name = "flowLayoutPanel1";
			this.flowLayoutPanel1.Size = new System.Drawing.Size(427, 29);
			this.flowLayoutPanel1.TabIndex = 10;
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(324, 3);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(100, 23);
			this.btnCancel.TabIndex = 0;
			this.btnCancel.Text = "Abbrechen";
			this.btnCancel.UseVisualStyleBackColor = true;
			// 
			// btnOk
			// 
			this.btnOk.Location = new System.Drawing.Point(218, 3);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(100, 23);
			this.btnOk.TabIndex = 1;
			this.btnOk.Text = "Übernehmen";
			this.btnOk.UseVisualStyleBackColor = true;
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			// 
			// DlgImportImage
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(804, 461);
			this.Controls.Add(this.tableLayoutPanel1);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.pictureBox1);
			this.MinimumSize = new System.Drawing.Size(750, 450);
			this.Name = "DlgImportImage";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Bildimport";
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.gbCompression.ResumeLayout(false);
			this.gbCompression.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.dbQuality)).EndInit();
			this.gbShrink.ResumeLayout(false);
			this.gbShrink.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.dbHeight)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dbWidth)).EndInit();
			this.flowLayoutPanel1.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

        }

        #endregion

        /// <summary>
        /// Fields created by InitializeComponent.
        /// </summary>
        private PictureBoxEnhanced pictureBox1;
        private System.Windows.Forms.Label label1;
        /// <summary>
        /// button1 and button2 are told apart only by reference inside btnRotate_Click.
        /// </summary>
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.Label label2;
        /// <summary>
        /// Both sit directly in tableLayoutPanel1, so they exclude each other. Only rbShrinkImage
        /// raises rb_CheckedChanged, but checking either one changes it.
        /// </summary>
        private System.Windows.Forms.RadioButton rbOriginalSize;
        private System.Windows.Forms.RadioButton rbShrinkImage;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.GroupBox gbShrink;
        private System.Windows.Forms.RadioButton rbWidthUserDefined;
        private System.Windows.Forms.RadioButton rbWidth2;
        private System.Windows.Forms.RadioButton rbWidth1;
        private System.Windows.Forms.GroupBox gbCompression;
        private System.Windows.Forms.Label lblQualityHint;
        /// <summary>
        /// Its value is passed directly as the JPEG quality; the designer default is 90.
        /// </summary>
        private System.Windows.Forms.NumericUpDown dbQuality;
        private System.Windows.Forms.Label lblQuality;
        private System.Windows.Forms.RadioButton rbPng;
        private System.Windows.Forms.RadioButton rbJpeg;
        private System.Windows.Forms.Label lblHeightHint;
        /// <summary>
        /// Maximum of 10000 bounds the values that the two ValueChanged handlers derive for each
        /// other.
        /// </summary>
        private System.Windows.Forms.NumericUpDown dbHeight;
        private System.Windows.Forms.Label lblHeight;
        private System.Windows.Forms.Label lblWidthHint;
        private System.Windows.Forms.NumericUpDown dbWidth;
        private System.Windows.Forms.Label lblWidth;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOk;
    }
}
