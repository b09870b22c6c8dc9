using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ZENTEFEN
{
	/// <summary>
	/// BackgroundWorker, der während DoWork ein kleines Statusfenster (Titel, Fortschritt, Abbrechen) zeigt.
	/// </summary>
	public class EBackgroundWorker : BackgroundWorker
	{
		/// <summary>Statusfenster während der Arbeit zeigen</summary>
		public bool ShowStatusWindow;

		/// <summary>Titel des Statusfensters</summary>
		public string Title = "";

		private Form statusWindow;
		private ProgressBar progressBar;
		private bool completed;

		/// <summary>
		/// Startet die Arbeit und kehrt erst zurück, wenn sie beendet ist (modales Statusfenster oder Nachrichtenschleife).
		/// </summary>
		public void RunWorkerAsyncAndShowDialog()
		{
			RunWorkerAsyncAndShowDialog(null);
		}

		public void RunWorkerAsyncAndShowDialog(object argument)
		{
			if (!ShowStatusWindow)
			{
				RunWorkerAsync(argument);
				// Without a status window the call still blocks. The completion is delivered
				// through this thread's message loop, so DoEvents must keep running or IsBusy
				// never turns false.
				while (IsBusy)
				{
					Application.DoEvents();
					System.Threading.Thread.Sleep(10);
				}
				return;
			}
			completed = false;
			using (statusWindow = CreateStatusWindow())
			{
				// The worker starts only once the window is shown, so its handle exists when
				// OnRunWorkerCompleted posts Close through BeginInvoke.
				statusWindow.Shown += (sender, e) => RunWorkerAsync(argument);
				statusWindow.ShowDialog();
			}
			// Cleared so OnProgressChanged and OnRunWorkerCompleted of a later run without a
			// window find nothing to update or close.
			statusWindow = null;
		}

		private Form CreateStatusWindow()
		{
			Form form = new Form();
			form.Text = Title;
			form.FormBorderStyle = FormBorderStyle.FixedDialog;
			form.ControlBox = false;
			form.ShowInTaskbar = false;
			form.StartPosition = FormStartPosition.CenterScreen;
			// Extra height makes room for the cancel button at y 64.
			form.ClientSize = new Size(360, WorkerSupportsCancellation ? 100 : 64);

			Label label = new Label();
			label.Text = ELoc.Get("EBackgroundWorker.PleaseWait", "Bitte warten...");
			label.SetBounds(12, 8, 336, 20);
			form.Controls.Add(label);

			progressBar = new ProgressBar();
			progressBar.SetBounds(12, 32, 336, 20);
			progressBar.Style = WorkerReportsProgress ? ProgressBarStyle.Continuous : ProgressBarStyle.Marquee;
			form.Controls.Add(progressBar);

			if (WorkerSupportsCancellation)
			{
				Button cancel = new Button();
				cancel.Text = ELoc.Get("EBackgroundWorker.Cancel", "Abbrechen");
				cancel.SetBounds(273, 64, 75, 26);
				cancel.Click += (sender, e) =>
				{
					CancelAsync();
					cancel.Enabled = false;
				};
				form.Controls.Add(cancel);
			}
			// Keeps the user from closing the window while work runs. completed lets the close
			// from OnRunWorkerCompleted through, since IsBusy is still true at that point.
			form.FormClosing += (sender, e) => { if (IsBusy && !completed) e.Cancel = true; };
			return form;
		}

		protected override void OnProgressChanged(ProgressChangedEventArgs e)
		{
			if (progressBar != null && !progressBar.IsDisposed)
				progressBar.Value = Math.Max(progressBar.Minimum, Math.Min(progressBar.Maximum, e.ProgressPercentage));
			base.OnProgressChanged(e);
		}

		protected override void OnRunWorkerCompleted(RunWorkerCompletedEventArgs e)
		{
			// the handlers run first (a message box of theirs stands above the status window), then the window closes:
			// Mono ignores closing a modal window from inside another modal loop, and IsBusy is still true here
			completed = true;
			base.OnRunWorkerCompleted(e);
			// The lambda captures this local, so the posted Close still reaches the window after
			// statusWindow is reset to null.
			Form window = statusWindow;
			if (window != null && !window.IsDisposed)
				window.BeginInvoke((MethodInvoker)(() => window.Close()));
		}
	}
}
