/*
 * Lists in a tree the report tokens that a word report supplier provides, with one root for text
 * tokens and one for section tokens, each grouped by header. Selecting a node shows its
 * description and parameter type in the box below the tree. Double-clicking a token node copies
 * its complete token text to the clipboard.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ZENTEFEN.Reporting
{
    /// <summary>
    /// Zeigt die Platzhalter des Beratungsberichts, die das Programm kennt (Text- und Abschnitts-Platzhalter nach
    /// Überschriften), mit Beschreibung und Parametertyp. Doppelklick kopiert den Platzhalter in die Zwischenablage.
    /// </summary>
    public class DlgWordTokens : Form
    {
        private readonly TreeView tree;
        private readonly TextBox description;

        public DlgWordTokens(IWordReportSupplier wordReportSupplier)
        {
            Text = ELoc.Get("DlgWordTokens.title", "Beratungsberichts-Platzhalter");
            ClientSize = new Size(700, 600);
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;

            tree = new TreeView { Dock = DockStyle.Fill, HideSelection = false };
            description = new TextBox { Dock = DockStyle.Bottom, Height = 90, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
            Label hint = new Label { Dock = DockStyle.Top, Height = 22, TextAlign = ContentAlignment.MiddleLeft,
                Text = ELoc.Get("DlgWordTokens.hint", "Doppelklick kopiert den Platzhalter in die Zwischenablage.") };
            // The fill-docked tree is added first, so the bottom description box and the top hint,
            // added later, claim their edges before the tree fills the rest.
            Controls.Add(tree);
            Controls.Add(description);
            Controls.Add(hint);

            // Without a supplier the tree stays empty.
            if (wordReportSupplier != null)
            {
                AddTokens(wordReportSupplier, true, ELoc.Get("DlgWordTokens.text_tokens", "Text-Platzhalter"));
                AddTokens(wordReportSupplier, false, ELoc.Get("DlgWordTokens.section_tokens", "Abschnitts-Platzhalter"));
            }

            // Root and header nodes carry no tool tip text, so selecting them clears the box.
            tree.AfterSelect += (s, e) => description.Text = e.Node.ToolTipText;
            tree.NodeMouseDoubleClick += (s, e) =>
            {
                // Only token nodes have a ReportGeneratorToken as Tag; double-clicks on root and
                // header nodes do nothing.
                if (e.Node.Tag is ReportGeneratorToken token)
                {
                    Clipboard.SetText(token.CompleteToken);
                }
            };
        }

        private void AddTokens(IWordReportSupplier supplier, bool textTokens, string title)
        {
            TreeNode root = tree.Nodes.Add(title);
            foreach (KeyValuePair<string, List<string>> header in supplier.GetReportGeneratorTokensByHeader(textTokens))
            {
                // Tokens whose header key is empty go directly under the root instead of under a
                // header node.
                TreeNode parent = string.IsNullOrEmpty(header.Key) ? root : root.Nodes.Add(header.Key);
                foreach (string name in header.Value)
                {
                    ReportGeneratorToken token = supplier.GetReportGeneratorToken(textTokens, name);
                    TreeNode node = parent.Nodes.Add(token.CompleteToken);
                    node.Tag = token;
                    // The line break puts the parameter type on its own line in the multiline box.
                    node.ToolTipText = token.Description + "\r\n" + supplier.GetParameterTypeString(token);
                }
            }
            root.ExpandAll();
        }
    }
}
