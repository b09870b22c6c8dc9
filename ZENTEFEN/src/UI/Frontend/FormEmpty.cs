/*
 * Shows a form whose single full-height layout cell holds a centered label with the text ELoc.Get
 * returns for FormEmpty.message.
 */
using System.Data.OleDb;
using System.Windows.Forms;

namespace ZENTEFEN.UI.Frontend {
	public class FormEmpty : EForm {
		public FormEmpty()
			: base("FormEmpty", typeof(ZENTEFEN.PDM.EObject)) { }

		public override void InitControls() {
			ETableLayout layout = AddTableLayout(new ETableLayoutHints(1, 0));
			layout.AddRow(new ERowHints(SizeType.Percent, 100f));
			layout.AddLabel(new ERenderHints(0, 0, 1, 1, Alignment.MiddleCenter), ELoc.Get("FormEmpty.message", ""), false);
		}
	}
}
