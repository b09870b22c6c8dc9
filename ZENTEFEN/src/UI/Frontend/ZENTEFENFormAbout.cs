/*
 * Builds an about dialog from static fields that callers fill in before construction. Init reads
 * an RTF template and swaps its placeholder words for the product name and version, the customer
 * number, database versions read from the given files, print-application versions and the
 * MappingList pairs. The result is shown in a read-only rich text box. Up to three logos load into
 * picture boxes whose Tag holds a link that opens on click. TextLicenseButton and
 * TextOtherLicensesButton decide which buttons appear; buttonOk either closes the dialog or opens
 * the second license file in ZENTEFENDisplayRTF.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace ZENTEFEN.UI.Frontend {
	public class ZENTEFENFormAbout : Form {
		public static string HomepageLink;
		public static string LinkLeft;
		public static string LinkRight;
		public static string LogoAboutFileMiddle;
		public static string LogoAboutFileLeft;
		public static string LogoAboutFileRight;
		public static string TextLicenseButton;
		public static string TextOtherLicensesButton;
		public static string AboutRTFFile;
		public static string LicenseFile; // Relativ im StartupDir
		public static string OtherLicenseFile; // Relativ im StartupDir

		/// <summary>
		/// Set only when the other-licenses button text is given and its file exists under
		/// StartupDir; buttonOk then opens that file instead of closing, while buttonOk2 still
		/// closes.
		/// </summary>
		private bool useOkButtonForOtherLicense;

		private Button buttonOk;
		private PictureBox pictureBoxMiddle;
		private RichTextBox richTextBox1;
		private Button buttonLicense;
		private Button buttonOk2;
		private PictureBox pictureBoxLeft;
		private PictureBox pictureBoxRight;

		private IContainer components = null;

		public ZENTEFENFormAbout(string dbMainPath, string dbAppPath)
			: this(dbMainPath, dbAppPath, null, null) {
		}

		public ZENTEFENFormAbout(string dbMainPath, string dbAppPath, string dbKlimaPath)
			: this(dbMainPath, dbAppPath, dbKlimaPath, null) {
		}
		/// <summary>
		/// Extra placeholder/replacement pairs, applied in list order after all built-in
		/// replacements, so they can also rewrite text those replacements inserted.
		/// </summary>
		public static List<Tuple<string, string>> MappingList = new List<Tuple<string, string>>();
		// Versionsmeldungen. Sollen möglichst schon nach Eintritt ins Programm gefunden worden sein... 
		public static string KernelVersion=string.Empty;              // Kernel und sein Assembly
		public static string DruckapplikationsVersion2=string.Empty;   // EnEV-Druckapplikation Flussplan und Assembly
		public static string DruckapplikationsVersion3=string.Empty;   // GEG-Druckapplikation Bedarf und Assembly
		public static string DruckapplikationsVersion4=string.Empty;   // GEG-Druckapplikation MinAnfo und Assembly
		public static string ISFPVersion = string.Empty;              // ISFP-Druckapplikation Flussplan und Assembly


		public ZENTEFENFormAbout(string dbMainPath, string dbAppPath, string dbKlimaPath, string dbGeoPath) {
			Init(dbMainPath, dbAppPath, dbKlimaPath, dbGeoPath);
		}

		private void Init(string dbMainPath, string dbAppPath, string dbKlimaPath, string dbGeoPath) {
			// Must run first, because every control used below is created there.
			InitializeComponent();

			useOkButtonForOtherLicense = false;

			BackColorChanged += new EventHandler(ZENTEFENFormAbout_BackColorChanged);

			// With no template only a plain message is shown: the logos stay empty and no link
			// handler is attached.
			if (!File.Exists(AboutRTFFile)) {
				richTextBox1.Text = 
					string.Format(ELoc.Get("EFWformAbout.rtf_file_unavailable", "Die RTF-Datei:\n {0}\n fehlt. Anzeige nicht möglich"), AboutRTFFile); 
			} else {
				string rtf = File.ReadAllText(AboutRTFFile);

				SetLogo(LogoAboutFileMiddle, pictureBoxMiddle,  true,  HomepageLink);
				SetLogo(LogoAboutFileLeft,   pictureBoxLeft,    false, LinkLeft);
				SetLogo(LogoAboutFileRight,  pictureBoxRight,   false, LinkRight);

				string versionString = ZENTEFENApplicationBase.ApplicationDisplayName;
				if(!String.IsNullOrEmpty(ZENTEFENApplicationBase.ApplicationNameSuffix)) {
					versionString += " " +  ZENTEFENApplicationBase.ApplicationNameSuffix; // Demo
				}
				versionString += " " + ZENTEFENApplicationBase.InstanceBase.ApplicationVersionString;
				// Replace swaps every occurrence of the placeholder, even one inside a longer
				// word.
				rtf = rtf.Replace("ProductNameVersion", versionString);

				string customerID = ZENTEFENApplicationBase.InstanceBase.CustomerID;
				// RTF control words surround the number; an empty or null customer ID removes the
				// placeholder entirely.
				rtf = rtf.Replace("Kundennummerstring", string.IsNullOrEmpty(customerID) ? "" : @"\par Kundennummer:\tab " + customerID + @"\par"); 

				// A missing path or file gives "nicht vorhanden", while a file whose version
				// cannot be read gives an empty string via GetDBVersion.
				if(!string.IsNullOrEmpty(dbMainPath) && File.Exists(dbMainPath)) {
					string dbVersionStr = GetDBVersion(dbMainPath);
					rtf = rtf.Replace("DBMainVersion", dbVersionStr);
				} else {
					rtf = rtf.Replace("DBMainVersion", "nicht vorhanden");
				}
				if(!string.IsNullOrEmpty(dbAppPath) && File.Exists(dbAppPath)) {
					string dbVersionStr = GetDBVersion(dbAppPath);
					rtf = rtf.Replace("DBAppVersion", dbVersionStr);
				} else {
					rtf = rtf.Replace("DBAppVersion", "nicht vorhanden");
				}
				if(!string.IsNullOrEmpty(dbKlimaPath) && File.Exists(dbKlimaPath)) {
					string dbVersionStr = GetDBVersion(dbKlimaPath);
					rtf = rtf.Replace("DBClimateVersion", dbVersionStr);
				} else {
					rtf = rtf.Replace("DBClimateVersion", "nicht vorhanden");
				}
				if(!string.IsNullOrEmpty(dbGeoPath) && File.Exists(dbGeoPath)) {
					string dbVersionStr = GetDBVersion(dbGeoPath);
					rtf = rtf.Replace("DBGeoVersion", dbVersionStr);
				} else {
					rtf = rtf.Replace("DBGeoVersion", "nicht vorhanden");
				}
				rtf = rtf.Replace("KernelVersion", KernelVersion);
				string druckS = "";
				if(! string.IsNullOrEmpty(DruckapplikationsVersion2)) {
					druckS += @"EnEV-Druckapplikation:\tab " + DruckapplikationsVersion2  + @"\par ";
				}				
				// Example: "1.2" and "3.4" give "1.2, 3.4"; only version 4 "3.4" gives "3.4". The
				// null guard matters because these public fields can be reassigned to null.
				if((!string.IsNullOrEmpty(DruckapplikationsVersion3)) ||
					(!string.IsNullOrEmpty(DruckapplikationsVersion4))) {
					string vers = DruckapplikationsVersion3 ?? "";
					if(!string.IsNullOrEmpty(vers)) {
						vers += ", ";
					}
					vers += DruckapplikationsVersion4;
					druckS += @"GEG-Druckapplikation:\tab " + vers + @"\par ";
				}
				rtf = rtf.Replace("Druckapplikationsstring",druckS );
				rtf = rtf.Replace("iSFPVersionstring", string.IsNullOrEmpty(ISFPVersion) ? "" : @"iSFP-Druckapplikation:\tab " + ISFPVersion + @"\par"); 

				foreach (var tuple in MappingList) {
						rtf = rtf.Replace(tuple.Item1,tuple.Item2);
				}
				
				richTextBox1.Rtf = rtf;
				// Attached only here, so links are clickable only when the template was loaded.
				richTextBox1.LinkClicked += new LinkClickedEventHandler(richTextBox1_LinkClicked);
			}

			Text = string.Format(ELoc.Get( "about", "Über {0}"), ZENTEFENApplicationBase.ApplicationDisplayName);

			// With a license text, the layout is buttonLicense on the left, buttonOk2 on the right
			// to close, and buttonOk in the middle only for other licenses. Without one, only
			// buttonOk is shown, and it closes.
			if(!String.IsNullOrEmpty(TextLicenseButton)) {
				buttonLicense.Text = TextLicenseButton;
				buttonLicense.Visible = true;
				buttonOk2.Visible = true;

				if(!String.IsNullOrEmpty(TextOtherLicensesButton) && File.Exists(Path.Combine(FilesAndDirectories.StartupDir, OtherLicenseFile))) {
					buttonOk.Visible = true;
					buttonOk.Text = TextOtherLicensesButton;
					useOkButtonForOtherLicense = true;
				} else {
					buttonOk.Visible = false;
				}

				// Gives focus to the closing button, since buttonOk may be hidden or repurposed.
				buttonOk2.Select();
			} else {
				buttonOk.Visible = true;
				buttonLicense.Visible = buttonOk2.Visible = false;
			}
		}

		/// <summary>
		/// Keeps the borderless text area blending into the form when its background changes.
		/// </summary>
		private void ZENTEFENFormAbout_BackColorChanged(object sender, EventArgs e) {
			richTextBox1.BackColor = BackColor;
		}

		/// <summary>
		/// Because of AutoSize mode the box takes the image's size, so centering uses the image
		/// width: form width 725 and image 200 give Left 262. With no file, the Tag is cleared so
		/// clicks do nothing.
		/// </summary>
		private void SetLogo(string LogoFile, PictureBox pictureBox, bool isMiddle, string link) {
			Image image = File.Exists(LogoFile) ? Image.FromFile(LogoFile) : null;
			if(image != null) {
				pictureBox.Image = image;
				if(isMiddle) {
					pictureBox.Left = (Width - pictureBox.Width) / 2;
				}
				pictureBox.Tag = link;
				pictureBox.Cursor = Cursors.Hand;
			} else {
				pictureBox.Image = null;
				pictureBox.Tag = null;
				pictureBox.Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// Any failure while reading the version yields an empty string instead of an exception.
		/// </summary>
		private static string GetDBVersion(string dbMainPath) {
			try {
				string dbVersionStr = ZENTEFEN.Database.Tools.DatabaseToolsWrapper.GetDBVersion(dbMainPath).version.ToString();
				return dbVersionStr;
			} catch(Exception) {
				return "";
			}
		}

		static void richTextBox1_LinkClicked(object sender, LinkClickedEventArgs e) {
			string url = e.LinkText;
			if(url.ToLower().StartsWith("www.")) {
				url = "http://" + url;
			}
			try {
				Process.Start(url);
			} catch(Exception err) {
				MessageBox.Show("Beim Öffnen von " + url + " ist ein Fehler aufgetreten:\n\n" + err.Message);
			}
		}

		/// <summary>
		/// Shared by buttonOk and buttonOk2; the sender check makes buttonOk2 always close.
		/// </summary>
		private void buttonOk_Click(object sender, EventArgs e) {
			if(useOkButtonForOtherLicense && (sender == buttonOk)) {
				ShowLicense(OtherLicenseFile);
			} else {
				Close();
			}
		}

		/// <summary>
		/// Shared by all three picture boxes; the link comes from the Tag that SetLogo set.
		/// </summary>
		private void pictureBox1_Click(object sender, EventArgs e) {
			PictureBox pictureBox = sender as PictureBox;
			if(pictureBox != null && pictureBox.Tag != null) {
				string link = pictureBox.Tag as string;
				if(!String.IsNullOrEmpty(link)) {
					try {
						Process.Start(link);
					} catch(Exception err) {
						MessageBox.Show("Beim Öffnen von \"" + link + "\" ist ein Fehler aufgetreten:\n\n" + err.Message);
					}
				}
			}
		}

		private void buttonLicense_Click(object sender, EventArgs e) {
			ShowLicense(LicenseFile);
		}

		/// <summary>
		/// The dialog receives its input through static fields set before it is created; the title
		/// is always the license button text, even for the other-licenses file.
		/// </summary>
		private void ShowLicense(string licenseFilename) {
			string licenseFile = Path.Combine(FilesAndDirectories.StartupDir, licenseFilename);

			ZENTEFENDisplayRTF.title = buttonLicense.Text;
			ZENTEFENDisplayRTF.rtfFile = licenseFile;
			ZENTEFENDisplayRTF dialog = new ZENTEFENDisplayRTF();
			dialog.StartPosition = FormStartPosition.CenterParent;
			dialog.ShowDialog();
		}

		protected override void Dispose(bool disposing) {
			if(disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout: it places the buttons along the bottom and wires the click handlers
		/// used above.
		/// </summary>
		private void InitializeComponent() {
			buttonOk = new Button();
			richTextBox1 = new RichTextBox();
			pictureBoxMiddle = new PictureBox();
			buttonLicense = new Button();
			buttonOk2 = new Button();
			pictureBoxLeft = new PictureBox();
			pictureBoxRight = new PictureBox();
			((ISupportInitialize)(pictureBoxMiddle)).BeginInit();
			((ISupportInitialize)(pictureBoxLeft)).BeginInit();
			((ISupportInitialize)(pictureBoxRight)).BeginInit();
			SuspendLayout();
			// 
			// buttonOk
			// 
			buttonOk.AutoSize = true;
			buttonOk.Location = new Point(287, 632);
			buttonOk.Name = "buttonOk";
			buttonOk.Size = new Size(135, 26);
			buttonOk.TabIndex = 0;
			buttonOk.Text = "Ok";
			buttonOk.UseVisualStyleBackColor = true;
			buttonOk.Click += new EventHandler(buttonOk_Click);
			// 
			// richTextBox1
			// 
			richTextBox1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			richTextBox1.BackColor = SystemColors.Control;
			richTextBox1.BorderStyle = BorderStyle.None;
			richTextBox1.Cursor = Cursors.Default;
			richTextBox1.Location = new Point(12, 105);
			richTextBox1.Name = "richTextBox1";
			richTextBox1.ReadOnly = true;
			richTextBox1.ScrollBars = RichTextBoxScrollBars.Vertical;
			richTextBox1.Size = new Size(685, 521);
			richTextBox1.TabIndex = 15;
			richTextBox1.TabStop = false;
			richTextBox1.Text = "";
			// 
			// pictureBoxMiddle
			// 
			pictureBoxMiddle.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			pictureBoxMiddle.Cursor = Cursors.Hand;
			pictureBoxMiddle.InitialImage = null;
			pictureBoxMiddle.Location = new Point(274, 12);
			pictureBoxMiddle.Name = "pictureBoxMiddle";
			pictureBoxMiddle.Size = new Size(160, 59);
			pictureBoxMiddle.SizeMode = PictureBoxSizeMode.AutoSize;
			pictureBoxMiddle.TabIndex = 2;
			pictureBoxMiddle.TabStop = false;
			pictureBoxMiddle.Click += new EventHandler(pictureBox1_Click);
			// 
			// buttonLicense
			// 
			buttonLicense.AutoSize = true;
			buttonLicense.Location = new Point(12, 632);
			buttonLicense.Name = "buttonLicense";
			buttonLicense.Size = new Size(135, 26);
			buttonLicense.TabIndex = 16;
			buttonLicense.Text = "Ok";
			buttonLicense.UseVisualStyleBackColor = true;
			buttonLicense.Click += new EventHandler(buttonLicense_Click);
			// 
			// buttonOk2
			// 
			buttonOk2.AutoSize = true;
			buttonOk2.Location = new Point(562, 632);
			buttonOk2.Name = "buttonOk2";
			buttonOk2.Size = new Size(135, 26);
			buttonOk2.TabIndex = 17;
			buttonOk2.Text = "OK";
			buttonOk2.UseVisualStyleBackColor = true;
			buttonOk2.Click += new EventHandler(buttonOk_Click);
			// 
			// pictureBoxLeft
			// 
			pictureBoxLeft.Cursor = Cursors.Hand;
			pictureBoxLeft.InitialImage = null;
			pictureBoxLeft.Location = new Point(12, 12);
			pictureBoxLeft.Name = "pictureBoxLeft";
			pictureBoxLeft.Size = new Size(160, 59);
			pictureBoxLeft.SizeMode = PictureBoxSizeMode.AutoSize;
			pictureBoxLeft.TabIndex = 18;
			pictureBoxLeft.TabStop = false;
			pictureBoxLeft.Click += new EventHandler(pictureBox1_Click);
			// 
			// pictureBoxRight
			// 
			pictureBoxRight.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			pictureBoxRight.Cursor = Cursors.Hand;
			pictureBoxRight.InitialImage = null;
			pictureBoxRight.Location = new Point(537, 12);
			pictureBoxRight.Name = "pictureBoxRight";
			pictureBoxRight.Size = new Size(160, 59);
			pictureBoxRight.SizeMode = PictureBoxSizeMode.AutoSize;
			pictureBoxRight.TabIndex = 19;
			pictureBoxRight.TabStop = false;
			pictureBoxRight.Click += new EventHandler(pictureBox1_Click);
			// 
			// ZENTEFENFormAbout
			// 
			AutoScaleDimensions = new SizeF(96F, 96F);
			AutoScaleMode = AutoScaleMode.Dpi;
			BackColor = SystemColors.Control;
			ClientSize = new Size(709, 667);
			Controls.Add(pictureBoxRight);
			Controls.Add(pictureBoxLeft);
			Controls.Add(buttonOk2);
			Controls.Add(buttonLicense);
			Controls.Add(richTextBox1);
			Controls.Add(buttonOk);
			Controls.Add(pictureBoxMiddle);
			Font = new Font("Arial", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			FormBorderStyle = FormBorderStyle.FixedSingle;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "ZENTEFENFormAbout";
			ShowIcon = false;
			ShowInTaskbar = false;
			SizeGripStyle = SizeGripStyle.Hide;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Über";
			((ISupportInitialize)(pictureBoxMiddle)).EndInit();
			((ISupportInitialize)(pictureBoxLeft)).EndInit();
			((ISupportInitialize)(pictureBoxRight)).EndInit();
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
