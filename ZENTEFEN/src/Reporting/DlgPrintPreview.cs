/*
 * Shows a PrintDocument's pages in a PrintPreviewControl, next to an optional tree outline built
 * from PrintItems, with a tool strip for printing, zooming and paging. Assigning PrintDocument (or
 * Document) also saves the document's print controller, and Print puts it back before sending
 * output to the printer. CreateTree fills the outline from each item's heading and indent.
 * Selecting a node moves the preview to that item's start page, shifted by StartPageOffset. The
 * zoom buttons go through ZoomMode and Zoom, which turn a mode or a factor into the control's
 * Columns, Zoom and AutoZoom settings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace ZENTEFEN.Reporting
{
	/// <summary>
	/// Druckvorschau: Seiten des PrintDocument (PrintPreviewControl), links optional die Gliederung
	/// (Überschriften der PrintItems, Klick springt zur Seite), Werkzeugleiste mit Drucken, Zoom und Blättern.
	/// (RenderEnginePrinter.CallPrintPreview nennt sie EGDIPreviewDialog / EPrintPreviewDialog.)
	/// </summary>
	public class DlgPrintPreview : Form
	{
		/// <summary>Erzeugt die Seiten; Drucken über dessen Druckdialog</summary>
		public RenderEnginePrinter renderEnginePrinter;

		/// <summary>Verschiebung der Seitennummern (Block-Renderengines beginnen bei 1, GDI bei 0)</summary>
		public int StartPageOffset;

		/// <summary>Die Elemente, aus denen die Gliederung erzeugt wird</summary>
		public List<PrintItem> PrintItems;

		private readonly PrintPreviewControl previewControl;
		private readonly TreeView tree;
		private readonly SplitContainer split;
		private readonly ToolStripLabel pageLabel;
		private ZoomMode zoomMode = ZoomMode.FullPage;

		public DlgPrintPreview()
		{
			Text = ELoc.Get("DlgPrintPreview.Title", "Druckvorschau");
			Size = new Size(1000, 800);
			StartPosition = FormStartPosition.CenterScreen;
			ShowInTaskbar = false;

			previewControl = new PrintPreviewControl { Dock = DockStyle.Fill, UseAntiAlias = true, AutoZoom = true };
			previewControl.StartPageChanged += (s, e) => UpdatePageLabel();

			tree = new TreeView { Dock = DockStyle.Fill, HideSelection = false };
			tree.AfterSelect += Tree_AfterSelect;

			split = new SplitContainer { Dock = DockStyle.Fill, SplitterDistance = 220 };
			split.Panel1.Controls.Add(tree);
			split.Panel2.Controls.Add(previewControl);
			split.Panel1Collapsed = true;

			ToolStrip toolStrip = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden };
			toolStrip.Items.Add(new ToolStripButton(ELoc.Get("DlgPrintPreview.Print", "Drucken"), null, (s, e) => Print()));
			toolStrip.Items.Add(new ToolStripSeparator());
			toolStrip.Items.Add(new ToolStripButton(ELoc.Get("DlgPrintPreview.FullPage", "Ganze Seite"), null, (s, e) => ZoomMode = ZoomMode.FullPage));
			toolStrip.Items.Add(new ToolStripButton(ELoc.Get("DlgPrintPreview.TwoPages", "Zwei Seiten"), null, (s, e) => ZoomMode = ZoomMode.TwoPages));
			toolStrip.Items.Add(new ToolStripButton(ELoc.Get("DlgPrintPreview.ActualSize", "100 %"), null, (s, e) => ZoomMode = ZoomMode.ActualSize));
			// Each click scales the current factor by 1.25: 0.8 becomes 1.0, and "-" brings it
			// back to 0.8. The Zoom getter supplies a factor even while AutoZoom is on.
			toolStrip.Items.Add(new ToolStripButton("+", null, (s, e) => Zoom = Zoom * 1.25));
			toolStrip.Items.Add(new ToolStripButton("-", null, (s, e) => Zoom = Zoom / 1.25));
			toolStrip.Items.Add(new ToolStripSeparator());
			// StartPage is zero-based, so going back stops at page 0; ">" adds one with no bound
			// here.
			toolStrip.Items.Add(new ToolStripButton("<", null, (s, e) => previewControl.StartPage = Math.Max(0, previewControl.StartPage - 1)));
			pageLabel = new ToolStripLabel();
			toolStrip.Items.Add(pageLabel);
			toolStrip.Items.Add(new ToolStripButton(">", null, (s, e) => previewControl.StartPage = previewControl.StartPage + 1));
			toolStrip.Items.Add(new ToolStripSeparator());
			toolStrip.Items.Add(new ToolStripButton(ELoc.Get("DlgPrintPreview.Close", "Schließen"), null, (s, e) => Close()));

			// WinForms docks controls in reverse order of addition. Adding the fill-docked split
			// first lets the tool strip take the top edge and the split fill the rest.
			Controls.Add(split);
			Controls.Add(toolStrip);
			UpdatePageLabel();
		}

		/// <summary>Das angezeigte Dokument</summary>
		public PrintDocument PrintDocument
		{
			get { return previewControl.Document; }
			set
			{
				previewControl.Document = value;
				printController = value != null ? value.PrintController : null;
			}
		}

		/// <summary>Der Druck-Controller des Dokuments vor der Vorschau (Mono's Vorschau läßt ihren eigenen im Dokument)</summary>
		private PrintController printController;

		/// <summary>Das angezeigte Dokument (wie PrintPreviewDialog.Document)</summary>
		public PrintDocument Document
		{
			get { return PrintDocument; }
			set { PrintDocument = value; }
		}

		/// <summary>Gliederung links zeigen</summary>
		public bool ShowTree
		{
			get { return !split.Panel1Collapsed; }
			set { split.Panel1Collapsed = !value; }
		}

		public ZoomMode ZoomMode
		{
			get { return zoomMode; }
			set
			{
				zoomMode = value;
				// Setting the control's Zoom also switches its AutoZoom off, so ActualSize shows
				// 100 %. TwoPages, PageWidth and FullPage all re-enable AutoZoom and differ only
				// in column count. Custom changes nothing on the control.
				switch (value)
				{
					case ZoomMode.ActualSize:
						previewControl.Columns = 1;
						previewControl.Zoom = 1.0;
						break;
					case ZoomMode.TwoPages:
						previewControl.Columns = 2;
						previewControl.AutoZoom = true;
						break;
					case ZoomMode.PageWidth:
					case ZoomMode.FullPage:
						previewControl.Columns = 1;
						previewControl.AutoZoom = true;
						break;
				}
			}
		}

		public double Zoom
		{
			get
			{
				// A positive control zoom is returned as it is; otherwise a fit-to-window factor
				// is computed. Example: a page of 827 x 1169 in one column and a 794 x 700 client
				// area give min(794 / 793.9, 700 / 1122.2) ≈ 0.62.
				if (previewControl.Zoom > 0 || PrintDocument == null)
					return previewControl.Zoom;
				// Mono nennt bei AutoZoom keinen Zoom: der, bei dem eine Seite paßt (Seite in 1/100 Zoll, 96 dpi)
				Rectangle page = PrintDocument.DefaultPageSettings.Bounds;
				return Math.Min(previewControl.ClientSize.Width / (page.Width * 0.96 * previewControl.Columns), previewControl.ClientSize.Height / (page.Height * 0.96));
			}
			set
			{
				// Zero and negative factors are ignored. Any other value forces Custom mode and,
				// through the control's Zoom setter, turns AutoZoom off.
				if (value <= 0)
					return;
				zoomMode = ZoomMode.Custom;
				previewControl.Zoom = value;
			}
		}

		public void CreateTree(List<PrintItem> printItems)
		{
			PrintItems = printItems;
			CreateTree();
		}

		/// <summary>
		/// Gliederung aus den Überschriften (TOCItem) der PrintItems, eingerückt nach TOCIndent.
		/// </summary>
		public void CreateTree()
		{
			tree.BeginUpdate();
			tree.Nodes.Clear();
			// Maps each indent level to the latest node at that level, so a heading nests under
			// the last heading with a smaller indent.
			var parents = new Dictionary<int, TreeNode>();
			if (PrintItems != null)
			{
				foreach (PrintItem item in PrintItems)
				{
					if (item.doNotShowInTOC || item.TOCItem == null)
						continue;
					string text = item.TOCText ?? item.TOCItem.ToString();
					if (string.IsNullOrEmpty(text))
						continue;
					TreeNode node = new TreeNode(text) { Tag = item };
					TreeNode parent = null;
					// Searches from indent - 1 upward for the nearest shallower node. If none
					// exists, as for indent 0 or a first heading at indent 2, the node becomes a
					// root.
					for (int indent = item.TOCIndent - 1; indent >= 0 && parent == null; indent--)
						parents.TryGetValue(indent, out parent);
					if (parent != null)
						parent.Nodes.Add(node);
					else
						tree.Nodes.Add(node);
					parents[item.TOCIndent] = node;
					// Drops deeper levels so later items cannot attach to stale nodes. For indents
					// 0, 1, 2, 1, the second indent-1 heading goes under the indent-0 one and
					// removes level 2. Removal stops at the first missing level.
					for (int deeper = item.TOCIndent + 1; parents.Remove(deeper); deeper++) { }
				}
			}
			tree.ExpandAll();
			tree.EndUpdate();
		}

		private void Tree_AfterSelect(object sender, TreeViewEventArgs e)
		{
			PrintItem item = e.Node != null ? e.Node.Tag as PrintItem : null;
			// Items with a negative start page are ignored. Example: startPage 3 with
			// StartPageOffset 1 shows zero-based preview page 2, which is labelled page 3; the
			// result is clamped at 0.
			if (item != null && item.startPage >= 0)
				previewControl.StartPage = Math.Max(0, item.startPage - StartPageOffset);
		}

		private void UpdatePageLabel()
		{
			pageLabel.Text = string.Format(ELoc.Get("DlgPrintPreview.Page", "Seite {0}"), previewControl.StartPage + 1);
		}

		private void Print()
		{
			if (PrintDocument == null)
				return;
			PrintDocument.PrintController = printController; // to the printer, not into the preview again
			// The render engine's dialog is used when one is set; otherwise a standard PrintDialog
			// is bound to the document. Either way, printing starts only on OK.
			if (renderEnginePrinter != null)
			{
				if (renderEnginePrinter.ShowPrintDialog() == DialogResult.OK)
					PrintDocument.Print();
			}
			else
			{
				using (PrintDialog dialog = new PrintDialog { Document = PrintDocument, UseEXDialog = true })
					if (dialog.ShowDialog(this) == DialogResult.OK)
						PrintDocument.Print();
			}
		}

	}
}
