/*
 * Sends a report's pages to a printer, a print preview or a series of A4 metafile images, using
 * GDI+ with millimetre page units. InitPrintDocument must run first: it creates the PrintDocument,
 * wires its BeginPrint, PrintPage and EndPrint handlers, and applies the stored millimetre
 * margins. For a preview, BeginPrint switches to a usable printer and remembers the previous
 * printer name, which EndPrint restores. For real printing, it turns the chosen print range into a
 * RenderSetup call. Each PrintPage then renders one page through RenderPage until that reports no
 * more pages. RenderToDINA4EMF calls RenderSetup and RenderPage in the same way, but outside the
 * printing system.
 */
using EGDIPreviewDialog = ZENTEFEN.Reporting.DlgPrintPreview;
using EPrintPreviewDialog = ZENTEFEN.Reporting.DlgPrintPreview;
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Printing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.IO;



namespace ZENTEFEN.Reporting
{
	/// <summary>
	/// Klasse für Drucken (GDI+)
	/// </summary>
	public class RenderEnginePrinter : RenderEngineGDI
	{
		/// <summary>
		/// Leer lassen für "Microsoft Office Document Image Writer", in ZENTEFEN.exe.config kann auch ein anderer Drucker eingetragen werden
		/// </summary>
		public static string DefaultPreviewPrinter;

		#region member variables

		/// <summary>
		/// Linker Abstand in Millimeter
		/// </summary>
		private double marginLeft = 20.0;

		/// <summary>
		/// Rechter Abstand in MM
		/// </summary>
		private double marginRight = 10.0;

		/// <summary>
		/// Oberer Abstand in MM
		/// </summary>
		private double marginTop = 10.0;

		/// <summary>
		/// Unterer Abstand in MM
		/// </summary>
		private double marginBottom = 10.0;

		// Printer für Drucken (GDI+)
		public PrintDocument printDocument;

		// Name des Druckers, mit dem zuletzt gedruckt wurde
		private string printerName;
		#endregion member variables

		/// <summary>
		/// Returns true as soon as one installed printer name yields valid settings. An empty
		/// collection returns false. A single PrinterSettings instance is reused and renamed for
		/// each candidate.
		/// </summary>
		private static bool CheckPrinterAvailable(PrinterSettings.StringCollection installedPrinters)
		{
			PrinterSettings settings = new PrinterSettings();
			foreach (string printer in installedPrinters)
			{
				settings.PrinterName = printer;
				if (settings.IsValid)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Prüft ob ein lokaler Drucker vorhanden ist. Falls nicht, wird eine Meldung angezeigt.
		/// </summary>
		/// <returns>Falls kein lokaler Drucker vorhanden ist, false, sonst true</returns>
		public static bool EnsurePreviewPrinterExists()
		{
			return EnsurePreviewPrinterExists(true);
		}

		/// <summary>
		/// GetInstalledPrinters has already shown its own message when it returns null, so that
		/// case returns false without a second message, whatever showErrorMessage is.
		/// </summary>
		private static bool EnsurePreviewPrinterExists(bool showErrorMessage)
		{
			PrinterSettings.StringCollection installedPrinters = GetInstalledPrinters();
			if (installedPrinters == null)
			{
				return false;
			}
			if (installedPrinters.Count == 0)
			{
				if (showErrorMessage)
				{
					MessageBox.Show("Kein Drucker vorhanden.\nFür die Voransicht ist es erforderlich, in Ihrem System einen Drucker einzurichten.", "Kein Drucker vorhanden", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
				return false;
			}
			// Printers can be listed and still all be unusable, so each name is also checked for
			// validity.
			if (!RenderEnginePrinter.CheckPrinterAvailable(installedPrinters))
			{
				if (showErrorMessage)
				{
					MessageBox.Show("Zur Vorschau muss wenigstens ein gültiger Drucker installiert sein.");
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// Holt die installierten Drucker
		/// </summary>
		/// <returns>installierte Drucker</returns>
		public static PrinterSettings.StringCollection GetInstalledPrinters()
		{
			PrinterSettings.StringCollection installedPrinters;
			// If the printer list cannot be read, this catches only Win32Exception, shows the
			// message and any inner message, and returns null. Callers must treat null as "no
			// list" rather than as an empty list.
			try
			{
				installedPrinters = PrinterSettings.InstalledPrinters;
			}
			catch (Win32Exception exception)
			{
				string text = "Die Liste der verfügbaren Drucker konnte nicht abgefragt werden:";
				text = text + "\n\n" + exception.Message;
				if (exception.InnerException != null)
				{
					text = text + "\n\n" + exception.InnerException.Message;
				}
				MessageBox.Show(text);
				return null;
			}
			return installedPrinters;
		}

		/// <summary>
		/// Created on first use by ShowPreview and then reused across calls.
		/// </summary>
		private PrintPreviewDialog printPreviewDialog;
		/// <summary>
		/// Created lazily by the PrintDialog property. ShowPrintDialog accesses that property
		/// first, so this field is never read before it exists.
		/// </summary>
		private PrintDialog printDialog;

		/// <summary>
		/// öffnet eine Printvorschau mit dem Standarddialog
		/// </summary>
		public DialogResult ShowPreview()
		{
			if (printPreviewDialog == null)
			{
				printPreviewDialog = new PrintPreviewDialog();
				printPreviewDialog.Document = printDocument;
				printPreviewDialog.Width = 1024;
				printPreviewDialog.Height = 768;
			}
			// Assigned on every call, not only at creation, so the reused dialog always shows the
			// document from the latest InitPrintDocument call.
			printPreviewDialog.Document = printDocument;

			return printPreviewDialog.ShowDialog();
		}

		#region printing

		/// <summary>
		/// PrintDialog wird angezeigt
		/// </summary>
		/// <returns>Ergebnis des Druckdialogs</returns>
		public DialogResult ShowPrintDialog()
		{
			// The property getter creates the dialog if needed, so the field used on the following
			// lines is guaranteed to be set.
			PrintDialog.PrinterSettings = printDocument.PrinterSettings;

			DialogResult printingResult = printDialog.ShowDialog();

			// Settings are copied back whatever the dialog result was. The stored margins are then
			// reapplied to the document's default page settings.
			printDocument.PrinterSettings = printDialog.PrinterSettings;
			SetMargins(printDocument.DefaultPageSettings);

			return printingResult;
		}

		/// <summary>
		/// Setzt Ränder
		/// </summary>
		private void SetDefaultMargins(double left, double right, double top, double bottom)
		{
			marginLeft = left;
			marginRight = right;
			marginTop = top;
			marginBottom = bottom;
		}

		/// <summary>
		/// Reuses the margins from the previous setup, or the field defaults (20, 10, 10, 10 mm) if
		/// none were set.
		/// </summary>
		public void InitPrintDocument(string documentName)
		{
			InitPrintDocument(documentName, marginLeft, marginRight, marginTop, marginBottom);
		}

		/// <summary>
		/// Setzt das einmalige PrintDocument vorbereitet für das Drucken
		/// </summary>
		/// <param name="documentName">Name des auszugebenden Druckstapels</param>
		/// <param name="left">Linker Rand in Millimeter</param>
		/// <param name="right">Rechter Rand in Millimeter</param>
		/// <param name="top">Oberer Rand in Millimeter</param>
		/// <param name="bottom">Unterer Rand in Millimeter</param>
		public void InitPrintDocument(string documentName, double left, double right, double top, double bottom)
		{
			// Every call builds a fresh PrintDocument with its own handler wiring. Later calls
			// replace printDocument rather than changing the existing one.
			printDocument = new PrintDocument();
			printDocument.BeginPrint += new PrintEventHandler(this.PrintDocument_BeginPrint);
			printDocument.PrintPage += new PrintPageEventHandler(this.PrintDocument_PrintPage);
			printDocument.EndPrint += new PrintEventHandler(this.PrintDocument_EndPrint);
			printDocument.DocumentName = documentName;
			// The millimetre values are stored first because SetMargins reads the fields, not the
			// parameters.
			SetDefaultMargins(left, right, top, bottom);
			SetMargins(printDocument.DefaultPageSettings);
		}

		/// <summary>
		/// Setzt die im RenderEngine festgehaltenen Ränder in Pagesettings
		/// </summary>
		/// <param name="pageSettings">Seitenparameter, die verändert werden</param>
		private void SetMargins(PageSettings pageSettings)
		{
			// PageSettings.Margins takes integers, so each converted value is truncated by the
			// cast.
			pageSettings.Margins.Left = (int)RenderEngineTools.ConvertMillimeterToUnit(marginLeft);
			pageSettings.Margins.Right = (int)RenderEngineTools.ConvertMillimeterToUnit(marginRight);
			pageSettings.Margins.Top = (int)RenderEngineTools.ConvertMillimeterToUnit(marginTop);
			pageSettings.Margins.Bottom = (int)RenderEngineTools.ConvertMillimeterToUnit(marginBottom);
		}

		/// <summary>
		/// Ruft eine Vorschau auf (PrintPreviewDialog)
		/// </summary>
		/// <param name="fastGDIPreview">Wenn True, wird eine schnellere Vorschau verwendet. Kommt mit großen Lines schlechter klar, Seitenumbrüche in Tabellen sind aber schneller.</param>
		public void CallPrintPreview(bool showTree, bool fastGDIPreview = false, int firstPageNumber = 1)
		{
			// Both branches open the same dialog class through the two aliases. Only the fast
			// branch passes PrintItems straight to CreateTree and gives the dialog a back
			// reference to this engine.
			if (fastGDIPreview)
			{
				EGDIPreviewDialog dialog2;
				dialog2 = new EGDIPreviewDialog();
				dialog2.Document = printDocument;
				// For example, firstPageNumber 1 gives offset 0, and 3 gives offset 2.
				dialog2.StartPageOffset = firstPageNumber-1; // Block-Renderengines (Word, PDF, ...) starten bei 1, GDI bei 0
				dialog2.CreateTree(PrintItems);
				dialog2.ShowTree = showTree;
				dialog2.renderEnginePrinter = this;

				ZENTEFEN.Persistency.Persistency.RestoreForm(dialog2, "PrintPreviewDialog");
				// The zoom mode is read first. A stored zoom factor is applied only when the mode
				// is Custom.
				dialog2.ZoomMode = (ZoomMode)ZENTEFEN.Persistency.Persistency.GetInt("PrintPreviewDialog.ZoomMode", 0);
				if (dialog2.ZoomMode == ZoomMode.Custom)
					dialog2.Zoom = ZENTEFEN.Persistency.Persistency.GetDouble("PrintPreviewDialog.Zoom", 1.0);
				dialog2.ShowDialog();
				// Window placement, zoom mode and zoom are saved after the dialog closes. Both
				// branches use the same keys, so they share one remembered state.
				ZENTEFEN.Persistency.Persistency.SaveForm(dialog2, "PrintPreviewDialog");
				ZENTEFEN.Persistency.Persistency.SetValue("PrintPreviewDialog.ZoomMode", (int)dialog2.ZoomMode);
				ZENTEFEN.Persistency.Persistency.SetValue("PrintPreviewDialog.Zoom", dialog2.Zoom);

				dialog2.Dispose();
				return;
			}

			EPrintPreviewDialog dialog = new EPrintPreviewDialog();
			dialog.Document = printDocument;
			dialog.StartPageOffset = firstPageNumber-1; // Block-Renderengines (Word, PDF, ...) starten bei 1, GDI bei 0
			dialog.PrintItems = PrintItems;
			dialog.CreateTree();
			dialog.ShowTree = showTree;

			ZENTEFEN.Persistency.Persistency.RestoreForm(dialog, "PrintPreviewDialog");
			dialog.ZoomMode = (ZoomMode)ZENTEFEN.Persistency.Persistency.GetInt("PrintPreviewDialog.ZoomMode", 0);
			if (dialog.ZoomMode == ZoomMode.Custom)
			{
				dialog.Zoom = ZENTEFEN.Persistency.Persistency.GetDouble("PrintPreviewDialog.Zoom", 1.0);
			}
			dialog.ShowDialog();
			ZENTEFEN.Persistency.Persistency.SaveForm(dialog, "PrintPreviewDialog");
			ZENTEFEN.Persistency.Persistency.SetValue("PrintPreviewDialog.ZoomMode", (int)dialog.ZoomMode);
			ZENTEFEN.Persistency.Persistency.SetValue("PrintPreviewDialog.Zoom", dialog.Zoom);

			dialog.Dispose();
		}

		/// <summary>
		/// When first created, the dialog is bound to the current printDocument and allows a page
		/// range to be chosen.
		/// </summary>
		private PrintDialog PrintDialog
		{
			get
			{
				if (this.printDialog == null)
				{
					this.printDialog = new PrintDialog();
					this.printDialog.Document = this.printDocument;
					this.printDialog.UseEXDialog = false;
					this.printDialog.AllowSomePages = true;
				}
				return this.printDialog;
			}
			set
			{
				this.printDialog = value;
			}
		}

		/// <summary>
		/// Beginn des Druckvorgangs
		/// </summary>
		private void PrintDocument_BeginPrint(object sender, PrintEventArgs e)
		{
			PrintDocument document = sender as PrintDocument;
			if (document != null)
			{
				// For a preview, the current printer may be replaced by one better suited to
				// previewing. Real printing only takes the page range from the settings.
				if (e.PrintAction == PrintAction.PrintToPreview)
				{
					bool previewPrinterInvalid = true;
					if (!string.IsNullOrEmpty(RenderEnginePrinter.DefaultPreviewPrinter))
					{
						// The user's printer is remembered before it is switched, so EndPrint or
						// the failure path can put it back.
						printerName = document.PrinterSettings.PrinterName;
						document.PrinterSettings.PrinterName = RenderEnginePrinter.DefaultPreviewPrinter;
						previewPrinterInvalid = !document.PrinterSettings.IsValid;
					}
					if (previewPrinterInvalid)
					{
						// If a preview printer was configured but proved invalid, printerName
						// already holds the original name. Saving here would overwrite it with the
						// invalid preview printer's name.
						if (string.IsNullOrEmpty(RenderEnginePrinter.DefaultPreviewPrinter))
							printerName = document.PrinterSettings.PrinterName;
						PrinterSettings.StringCollection installedPrinters = GetInstalledPrinters();
						if (installedPrinters == null)
						{
							return;
						}
						// Looks for one fixed printer name. If it is absent, the current name
						// stays unchanged.
						foreach (string printer in installedPrinters)
						{
							if (printer == "Microsoft Office Document Image Writer")
							{
								document.PrinterSettings.PrinterName = printer;
								break;
							}
						}
					}
					bool printerInvalid = !document.PrinterSettings.IsValid;
					if (printerInvalid)
					{
						PrinterSettings.StringCollection installedPrinters2 = GetInstalledPrinters();
						if (installedPrinters2 == null)
						{
							return;
						}
						// Last resort: switch to each installed printer in turn and stop at the
						// first valid one.
						foreach (string printer in installedPrinters2)
						{
							document.PrinterSettings.PrinterName = printer;
							printerInvalid = !document.PrinterSettings.IsValid;
							if (!printerInvalid)
							{
								break;
							}
						}
					}
					// No valid printer was found, so the preview is cancelled and the original
					// name restored.
					if (printerInvalid)
					{
						e.Cancel = true;
						document.PrinterSettings.PrinterName = this.printerName;
						MessageBox.Show(ELoc.Get("renderEnginePrinter.one_printer_required", "Zur Vorschau muss wenigstens ein gültiger Drucker installiert sein."));
					}
					// A preview always prepares all pages, from page 1 with no upper limit.
					RenderSetup(1, int.MaxValue);
				}
				else
				{
					switch (document.PrinterSettings.PrintRange)
					{
						case PrintRange.AllPages:
							{
								RenderSetup(1, int.MaxValue);
								break;
							}
						case PrintRange.SomePages:
							{
								RenderSetup(document.PrinterSettings.FromPage, document.PrinterSettings.ToPage);
								break;
							}
						case PrintRange.CurrentPage:
							{
								// CurrentPage renders one page, using FromPage as both bounds. A
								// range value not handled here leaves RenderSetup uncalled.
								RenderSetup(document.PrinterSettings.FromPage, document.PrinterSettings.FromPage);
								break;
							}
					}
				}
			}
		}

		/// <summary>
		/// Dokument wird gedruckt
		/// </summary>
		private void PrintDocument_PrintPage(object sender, PrintPageEventArgs e)
		{
			// MarginBounds and PrintableArea come in hundredths of an inch. Subtracting the
			// printable-area offset moves the margin box into the page Graphics' coordinates,
			// whose origin is the printable area's corner. The box is then converted to
			// millimetres to match the PageUnit set next.
			Rectangle bounds = Rectangle.Round(RenderEngineTools.ConvertUnitToMillimeter(new RectangleF((e.MarginBounds.X - e.PageSettings.PrintableArea.X), (float)(e.MarginBounds.Y - e.PageSettings.PrintableArea.Y), (float)e.MarginBounds.Width, (float)e.MarginBounds.Height)));
			e.Graphics.PageUnit = GraphicsUnit.Millimeter;
			bool morePages;
			double renderedHeight;			
			RenderPage(e.Graphics, bounds, out morePages, out renderedHeight, true);
			// RenderPage decides pagination. PrintPage is raised again only while it reports more
			// pages.
			e.HasMorePages = morePages;
		}

		/// <summary>
		/// Beendet den Druckvorgang
		/// </summary>
		private void PrintDocument_EndPrint(object sender, PrintEventArgs e)
		{
			// The printer is restored only after a preview, and only if BeginPrint saved a name.
			if ((e.PrintAction == PrintAction.PrintToPreview) && !string.IsNullOrEmpty(this.printerName))
			{
				(sender as PrintDocument).PrinterSettings.PrinterName = this.printerName;
			}
		}
		#endregion printing

		/// <summary>
		/// Delegate für RenderToDINA4EMF
		/// </summary>
		public delegate void NaechsteSeite(int pageNumber, Image img, ref bool cancel);

		/// <summary>
		/// Rendert eine EMF-Metafile-Seite in DIN A4-Größe
		/// </summary>
		public void RenderToDINA4EMF(NaechsteSeite callback)
		{
			// All pages are prepared, just as for a preview.
			RenderSetup(1, int.MaxValue);

			Rectangle a4PageBounds = new Rectangle(0, 0, 210, 297);
			// The margin fields are in millimetres and are used directly. With the defaults (20,
			// 10, 10, 10) this gives the rectangle (20, 10, 180, 277) on the 210 x 297 page.
			Rectangle margin = new Rectangle((int)(0 + marginLeft), (int)(0 + marginTop), (int)(210 - marginLeft - marginRight), (int)(297 - marginTop - marginBottom));

			bool morePages = true;
			bool cancel = false;
			int pageNumber = 0;

			// Stops when RenderPage reports no more pages, or when the callback sets cancel. Page
			// numbers start at 1.
			while (morePages && !cancel)
			{
				pageNumber++;

				MemoryStream stream = new MemoryStream();
				// The metafile needs a reference device context, so the screen's context is
				// borrowed for each page.
				Graphics referenceGraphics = Graphics.FromHwnd(IntPtr.Zero);
				IntPtr hdc = referenceGraphics.GetHdc();
				Metafile metafile = new Metafile(stream, hdc, EmfType.EmfOnly);
				Graphics graphics = Graphics.FromImage(metafile);
				graphics.PageUnit = GraphicsUnit.Millimeter;
				// The white fill covers the whole A4 sheet so margins are not transparent in the
				// image.
				graphics.FillRectangle(Brushes.White, a4PageBounds);

				double renderedHeight;
				RenderPage(graphics, margin, out morePages, out renderedHeight, true);

				// The drawing Graphics is disposed before the metafile is handed on, which
				// completes the recording. The borrowed device context is released afterwards.
				graphics.Dispose();
				referenceGraphics.ReleaseHdc(hdc);
				referenceGraphics.Dispose();

				if (callback != null)
				{
					// The callback receives the metafile, whose data lives in this iteration's
					// stream. It can stop further pages by setting cancel.
					callback(pageNumber, metafile, ref cancel);
				}
				else
				{ // Wenn callback null ist, ist keine Ausgabe nötig
					// Without a callback, every page is still rendered, but each image and its
					// stream are discarded at once.
					metafile.Dispose();
					stream.Dispose();
				}
			}
		}

		/// <summary>
		/// Constructor der Renderengine
		/// </summary>
		public RenderEnginePrinter()
		{
		}
	}
}
