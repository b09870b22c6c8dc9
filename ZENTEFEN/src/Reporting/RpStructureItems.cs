using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using ZENTEFEN.Tools;
using Font = System.Drawing.Font;
using SizeF = System.Drawing.SizeF;

namespace ZENTEFEN.Reporting {

	/// <summary>
	/// Base for every content item, with all parameters that control layout (position, new page, ...)
	/// </summary>
	[Serializable]
	public abstract class RpItemBase {
		public bool NoPageFeedAfter;
		/// <summary>
		/// These fields start at -99 rather than 0, so 0 stays an assignable value distinct from
		/// the starting one.
		/// </summary>
		public double UpperDistance = -99d;
		public double LeftDistance = -99d;
		public double Width = -99d;
		public string Name;
		public bool DoNotShowInTOC;

		public abstract double GetMinimalHeight();

		public RpHeadlineType HeadlineType {
			get { return headlineType; }
			// The hook runs on every set, even when the value is unchanged. The field initializer
			// below bypasses it.
			set {
				headlineType = value;
				OnHeadlineTypeChanged();
			}
		}

		protected virtual void OnHeadlineTypeChanged() {
		}

		public string TOCText { get; set; }

		/// <summary>
		/// Whether the item starts on a new page.
		/// </summary>
		private bool newPage;

		public bool NewPage {
			get { return newPage; }
			set { newPage = value; }
		}

		/// <summary>
		/// Type of headline for the item (0-nth level, section or none).
		/// </summary>
		private RpHeadlineType headlineType = RpHeadlineType.NoHeadline;

		public bool CanBeExcelExported {
			// This is true for RpItemTable and any subclass of it.
			get { return this is RpItemTable; }
		}
	}

	/// <summary>
	/// Base class for the content of all fields in all cells.
	/// </summary>
	[Serializable]
	public class RpContentBase {
		/// <summary>
		/// CellName for a grid
		/// </summary>
		public object Tag;
	}

	[Serializable]
	public class RpContentText : RpContentBase {
		/// <summary>
		/// Normal printed text.
		/// </summary>
		public string Text;

		/// <summary>
		/// Indicates whether this is a PTF code.
		/// </summary>
		public readonly bool IsPTF;

		/// <summary>
		/// (optional) substitution if exporting into docx. Might be different because of PageRef-fields 
		/// </summary>
		private string docXText;

		public string DocXText {
			get {
				// when not set return normal text
				return docXText ?? Text;
			}
			set {
				docXText = value;
			}
		}

		public RpContentText(string text, bool isPTF = false) {
			// Text is empty rather than null after construction.
			Text = text ?? "";
			IsPTF = isPTF;
		}

		public RpContentText(string text, string docXText, bool isPTF = false)
			: this(text, isPTF) {
			this.docXText = docXText;
		}

		/// <summary>
		/// Concat two RpContentTexts (isPTF = true if any is PTF)
		/// </summary>
		/// <param name="t1"></param>
		/// <param name="t2"></param>
		/// <returns></returns>
		public static RpContentText Add(RpContentText t1, RpContentText t2) {
			var retVal = new RpContentText(t1.Text + t2.Text, t1.IsPTF || t2.IsPTF);
			// DocXText stays null unless either side overrides it, so the result otherwise follows
			// its own Text. With an override, each side gives its DocXText or else its Text: ("a",
			// none) + ("b", "B") gives Text "ab" and DocXText "aB".
			if (t1.docXText != null || t2.docXText != null) {
				retVal.DocXText = t1.DocXText + t2.DocXText;
			}
			return retVal;
		}

		public static RpContentText Add(RpContentText t1, string t2) {
			// A null string becomes an empty text. A null RpContentText on either side throws.
			return Add(t1, new RpContentText(t2));
		}

		public static RpContentText Add(string t1, RpContentText t2) {
			return Add(new RpContentText(t1), t2);
		}

		public static RpContentText operator +(RpContentText t1, RpContentText t2) {
			return Add(t1, t2);
		}

		public static RpContentText operator +(RpContentText t1, string t2) {
			return Add(t1, t2);
		}

		/// <summary>
		/// string + RpContentText yields an RpContentText, not a string, so the PTF flag and
		/// DocXText survive.
		/// </summary>
		public static RpContentText operator +(string t1, RpContentText t2) {
			return Add(t1, t2);
		} 
	}

	/// <summary>
	/// An image (from a file)
	/// </summary>
	[Serializable]
	public class RpContentImage : RpContentBase {
		/// <summary>
		/// The file to load, in case no image is set.
		/// </summary>
		public string FileName;

		public System.Drawing.Image Image;

		public double Width;
		/// <summary>
		/// Width starts at 0 and Height at 100. SizeType decides which of them is used as given.
		/// </summary>
		public double Height = 100.0;
		public RpImageSizeType SizeType;

		/// <summary>
		/// Whether image should be resized in case it is too big for the table cell's width.
		/// </summary>
		public bool fitToTableCell;

		/// <summary>
		/// In Height mode, the width keeps the image's aspect ratio: Height 50 with a 200 x 100
		/// image gives 100. A missing or zero-height image gives 0, and an undefined SizeType
		/// throws.
		/// </summary>
		public double GetWidth() {
			switch (SizeType) {
				case RpImageSizeType.Width:
				case RpImageSizeType.WidthAndHeight:
					return Width;
				case RpImageSizeType.Height:
					if (!EnsureImageExists() || Image.Height <= 0) {
						return 0;
					}
					return Height * Image.Width / Image.Height;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// In Width mode, Width 50 with a 200 x 100 image gives a height of 25.
		/// </summary>
		public double GetHeight() {
			switch (SizeType) {
				case RpImageSizeType.Width:
					if (!EnsureImageExists() || Image.Width <= 0) {
						return 0;
					}
					return Width * Image.Height / Image.Width;
				case RpImageSizeType.Height:
				case RpImageSizeType.WidthAndHeight:
					return Height;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// The image is loaded lazily from FileName. A failed load leaves Image null, is retried on
		/// the next call, and is silent unless throwIfNot is set. A Bitmap made from a path keeps
		/// the file locked while it lives.
		/// </summary>
		private bool EnsureImageExists(bool throwIfNot = false) {
			if (Image == null && !string.IsNullOrEmpty(FileName)) {
				try {
					Image = new System.Drawing.Bitmap(FileName);
				} catch (Exception e) {
					if (throwIfNot) {
						throw e;
					}
				}
			}
			if (Image == null) {
				if (throwIfNot) {
					throw new Exception("RpContentImage: Image is missing or could not be loaded");
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// Construct from a filename
		/// </summary>
		/// <param name="fileName">The path to the image file</param>
		/// <param name="width">the new width in points</param>
		/// <param name="height">the new height in points</param>
		/// <param name="sizeType">Is width or height changed?</param>
		public RpContentImage(string fileName, double width, double height, RpImageSizeType sizeType) {
			FileName = fileName;
			Width = width;
			Height = height;
			SizeType = sizeType;
		}

		/// <summary>
		/// Construct from an image object
		/// </summary>
		/// <param name="image">the raw image data (Bitmap, ...)</param>
		/// <param name="width">the new width in points</param>
		/// <param name="height">the new height in points</param>
		/// <param name="sizeType">Is width or height changed?</param>
		public RpContentImage(System.Drawing.Image image, double width, double height, RpImageSizeType sizeType) {
			// The image object is held by reference, so disposing it elsewhere affects this
			// content.
			Image = image;
			Width = width;
			Height = height;
			SizeType = sizeType;
		}
	}

	/// <summary>
	/// Userdrawed content - ouput is generated by calling the content's draw function on the desired device
	/// </summary>
	[Serializable]
	public class RpContentUserdraw : RpContentBase {
		/// <summary>
		/// A function that draws the item on a given device
		/// </summary>
		public UserdrawFunction UserdrawFunction;

		/// <summary>
		/// Width
		/// </summary>
		public double Width;

		/// <summary>
		/// Height
		/// </summary>
		public double Height = 100.0;

		/// <summary>
		/// Construct a usedrawed item
		/// </summary>
		/// <param name="f">A function that draw on a given device</param>
		/// <param name="width">Width</param>
		/// <param name="height">Height</param>
		public RpContentUserdraw(UserdrawFunction f, double width, double height) {
			UserdrawFunction = f;
			Width = width;
			Height = height;
		}
	}

	[Serializable]
	public class RpContentMultiUserdraw : RpContentUserdraw {
		private UserdrawFunction fPrinter;

		/// <summary>
		/// The base field holds the Word function, so reading UserdrawFunction directly gives that
		/// one. GetUserdrawFunction picks by device.
		/// </summary>
		public RpContentMultiUserdraw(UserdrawFunction fPrinter, UserdrawFunction fWord, double width, double height)
			: base(fWord, width, height) {
			this.fPrinter = fPrinter;
			Width = width;
			Height = height;
		}

		public UserdrawFunction GetUserdrawFunction(bool isPrinter) {
			return isPrinter ? fPrinter : UserdrawFunction;
		}
	}
}
