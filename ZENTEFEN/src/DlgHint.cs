using System.Drawing;
using System.Windows.Forms;

namespace ZENTEFEN
{
	/// <summary>
	/// Hinweisfenster mit OK/Abbrechen und "Diesen Hinweis nicht mehr anzeigen" (gemerkt unter der Id).
	/// </summary>
	public static class DlgHint
	{
		/// <summary>
		/// Zeigt den Hinweis; wurde er unter dieser Id abgeschaltet, gibt es ohne Fenster OK zurück.
		/// </summary>
		/// <param name="alwaysShow">true: ohne "nicht mehr anzeigen"</param>
		public static DialogResult ShowHintOKCancel(string id, string text, string okText, string cancelText, bool alwaysShow)
		{
			// The "don't show again" choice is stored under this key, so each hint id is
			// remembered separately.
			string key = "DlgHint.DontShow." + id;
			// A suppressed hint returns OK without showing anything. With alwaysShow set, the
			// stored choice is ignored.
			if (!alwaysShow && Persistency.Persistency.GetBool(key, false))
				return DialogResult.OK;

			using (Form form = new Form())
			{
				form.Text = ELoc.Get("DlgHint.Title", "Hinweis");
				form.FormBorderStyle = FormBorderStyle.FixedDialog;
				form.MinimizeBox = form.MaximizeBox = false;
				form.ShowInTaskbar = false;
				form.StartPosition = FormStartPosition.CenterScreen;
				form.ClientSize = new Size(440, 200);

				Label label = new Label { Text = text };
				label.SetBounds(12, 12, 416, 120);
				form.Controls.Add(label);

				CheckBox dontShow = new CheckBox { Text = ELoc.Get("DlgHint.DontShowAgain", "Diesen Hinweis nicht mehr anzeigen"), Visible = !alwaysShow };
				dontShow.SetBounds(12, 136, 300, 22);
				form.Controls.Add(dontShow);

				Button ok = new Button { Text = okText, DialogResult = DialogResult.OK };
				ok.SetBounds(200, 164, 110, 26);
				Button cancel = new Button { Text = cancelText, DialogResult = DialogResult.Cancel };
				cancel.SetBounds(318, 164, 110, 26);
				form.Controls.Add(ok);
				form.Controls.Add(cancel);
				form.AcceptButton = ok;
				form.CancelButton = cancel;

				DialogResult result = form.ShowDialog();
				// The choice is saved only when the user confirms with OK. Cancel with the box
				// checked stores nothing.
				if (result == DialogResult.OK && dontShow.Checked)
					Persistency.Persistency.SetValue(key, true);
				return result;
			}
		}
	}
}
