namespace ZENTEFEN.Database
{
    partial class FormLcaImport
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.textBoxFileName = new System.Windows.Forms.TextBox();
            this.btnChooseCsvFile = new System.Windows.Forms.Button();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.textBoxCatalog = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.btnDeleteEntries = new System.Windows.Forms.Button();
            this.btnReadCsv = new System.Windows.Forms.Button();
            this.btnWriteToDB = new System.Windows.Forms.Button();
            this.lblItemInfo = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.btnChooseCatCsvFile = new System.Windows.Forms.Button();
            this.textBoxCatFileName = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.lblCategoriesInfo = new System.Windows.Forms.Label();
            this.btnWriteCatToDB = new System.Windows.Forms.Button();
            this.btnReadCatCsv = new System.Windows.Forms.Button();
            this.btnDeleteCatEntries = new System.Windows.Forms.Button();
            this.button1 = new System.Windows.Forms.Button();
            this.cbImportCatalog = new System.Windows.Forms.CheckBox();
            this.tbImportCatalog = new System.Windows.Forms.TextBox();
            this.lblImportCatalog = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.lblUsagePeriodsInfo = new System.Windows.Forms.Label();
            this.btnWriteUsagePeriodsToDB = new System.Windows.Forms.Button();
            this.btnReadCsvUsagePeriods = new System.Windows.Forms.Button();
            this.btnDeleteUsagePeriods = new System.Windows.Forms.Button();
            this.textBoxCatalogUsagePeriods = new System.Windows.Forms.TextBox();
            this.label9 = new System.Windows.Forms.Label();
            this.btnChooseCsvFileUsagePeriods = new System.Windows.Forms.Button();
            this.textBoxUsagePeriodsFileName = new System.Windows.Forms.TextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.btnRemoveKwh = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(22, 246);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(59, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Importdatei";
            // 
            // textBoxFileName
            // 
            this.textBoxFileName.Location = new System.Drawing.Point(106, 243);
            this.textBoxFileName.Name = "textBoxFileName";
            this.textBoxFileName.Size = new System.Drawing.Size(601, 20);
            this.textBoxFileName.TabIndex = 1;
            this.textBoxFileName.TextChanged += new System.EventHandler(this.textBoxFileName_TextChanged);
            // 
            // btnChooseCsvFile
            // 
            this.btnChooseCsvFile.Location = new System.Drawing.Point(713, 241);
            this.btnChooseCsvFile.Name = "btnChooseCsvFile";
            this.btnChooseCsvFile.Size = new System.Drawing.Size(75, 23);
            this.btnChooseCsvFile.TabIndex = 2;
            this.btnChooseCsvFile.Text = "Auswählen";
            this.btnChooseCsvFile.UseVisualStyleBackColor = true;
            this.btnChooseCsvFile.Click += new System.EventHandler(this.btnChooseCsvFile_Click);
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.DefaultExt = "csv";
            this.openFileDialog1.Filter = "CSV-Dateien|*.csv|Alle Dateien|*.*";
            this.openFileDialog1.SupportMultiDottedExtensions = true;
            // 
            // textBoxCatalog
            // 
            this.textBoxCatalog.Location = new System.Drawing.Point(106, 269);
            this.textBoxCatalog.Name = "textBoxCatalog";
            this.textBoxCatalog.Size = new System.Drawing.Size(601, 20);
            this.textBoxCatalog.TabIndex = 4;
            this.textBoxCatalog.TextChanged += new System.EventHandler(this.textBoxCatalog_TextChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(22, 272);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(69, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Katalogname";
            // 
            // btnDeleteEntries
            // 
            this.btnDeleteEntries.Enabled = false;
            this.btnDeleteEntries.Location = new System.Drawing.Point(106, 295);
            this.btnDeleteEntries.Name = "btnDeleteEntries";
            this.btnDeleteEntries.Size = new System.Drawing.Size(211, 23);
            this.btnDeleteEntries.TabIndex = 5;
            this.btnDeleteEntries.Text = "Vorhandene Einträge aus DB löschen";
            this.btnDeleteEntries.UseVisualStyleBackColor = true;
            this.btnDeleteEntries.Click += new System.EventHandler(this.btnDeleteEntries_Click);
            // 
            // btnReadCsv
            // 
            this.btnReadCsv.Enabled = false;
            this.btnReadCsv.Location = new System.Drawing.Point(106, 324);
            this.btnReadCsv.Name = "btnReadCsv";
            this.btnReadCsv.Size = new System.Drawing.Size(211, 23);
            this.btnReadCsv.TabIndex = 6;
            this.btnReadCsv.Text = "CSV-Datei einlesen";
            this.btnReadCsv.UseVisualStyleBackColor = true;
            this.btnReadCsv.Click += new System.EventHandler(this.btnReadCsv_Click);
            // 
            // btnWriteToDB
            // 
            this.btnWriteToDB.Enabled = false;
            this.btnWriteToDB.Location = new System.Drawing.Point(106, 353);
            this.btnWriteToDB.Name = "btnWriteToDB";
            this.btnWriteToDB.Size = new System.Drawing.Size(211, 23);
            this.btnWriteToDB.TabIndex = 7;
            this.btnWriteToDB.Text = "Katalog in DB schreiben";
            this.btnWriteToDB.UseVisualStyleBackColor = true;
            this.btnWriteToDB.Click += new System.EventHandler(this.btnWriteToDB_Click);
            // 
            // lblItemInfo
            // 
            this.lblItemInfo.AutoSize = true;
            this.lblItemInfo.Location = new System.Drawing.Point(342, 329);
            this.lblItemInfo.Name = "lblItemInfo";
            this.lblItemInfo.Size = new System.Drawing.Size(55, 13);
            this.lblItemInfo.TabIndex = 8;
            this.lblItemInfo.Text = "lblItemInfo";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new System.Drawing.Point(12, 217);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(85, 13);
            this.label3.TabIndex = 9;
            this.label3.Text = "LcaParameter";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label4.Location = new System.Drawing.Point(12, 24);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(88, 13);
            this.label4.TabIndex = 10;
            this.label4.Text = "LcaCategories";
            // 
            // btnChooseCatCsvFile
            // 
            this.btnChooseCatCsvFile.Location = new System.Drawing.Point(713, 53);
            this.btnChooseCatCsvFile.Name = "btnChooseCatCsvFile";
            this.btnChooseCatCsvFile.Size = new System.Drawing.Size(75, 23);
            this.btnChooseCatCsvFile.TabIndex = 13;
            this.btnChooseCatCsvFile.Text = "Auswählen";
            this.btnChooseCatCsvFile.UseVisualStyleBackColor = true;
            this.btnChooseCatCsvFile.Click += new System.EventHandler(this.btnChooseCatCsvFile_Click);
            // 
            // textBoxCatFileName
            // 
            this.textBoxCatFileName.Location = new System.Drawing.Point(106, 55);
            this.textBoxCatFileName.Name = "textBoxCatFileName";
            this.textBoxCatFileName.Size = new System.Drawing.Size(601, 20);
            this.textBoxCatFileName.TabIndex = 12;
            this.textBoxCatFileName.TextChanged += new System.EventHandler(this.textBoxCatFileName_TextChanged);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(22, 58);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(59, 13);
            this.label5.TabIndex = 11;
            this.label5.Text = "Importdatei";
            // 
            // lblCategoriesInfo
            // 
            this.lblCategoriesInfo.AutoSize = true;
            this.lblCategoriesInfo.Location = new System.Drawing.Point(342, 115);
            this.lblCategoriesInfo.Name = "lblCategoriesInfo";
            this.lblCategoriesInfo.Size = new System.Drawing.Size(85, 13);
            this.lblCategoriesInfo.TabIndex = 16;
            this.lblCategoriesInfo.Text = "lblCategoriesInfo";
            // 
            // btnWriteCatToDB
            // 
            this.btnWriteCatToDB.Enabled = false;
            this.btnWriteCatToDB.Location = new System.Drawing.Point(106, 139);
            this.btnWriteCatToDB.Name = "btnWriteCatToDB";
            this.btnWriteCatToDB.Size = new System.Drawing.Size(211, 23);
            this.btnWriteCatToDB.TabIndex = 15;
            this.btnWriteCatToDB.Text = "Kategorien in DB schreiben";
            this.btnWriteCatToDB.UseVisualStyleBackColor = true;
            this.btnWriteCatToDB.Click += new System.EventHandler(this.btnWriteCatToDB_Click);
            // 
            // btnReadCatCsv
            // 
            this.btnReadCatCsv.Enabled = false;
            this.btnReadCatCsv.Location = new System.Drawing.Point(106, 110);
            this.btnReadCatCsv.Name = "btnReadCatCsv";
            this.btnReadCatCsv.Size = new System.Drawing.Size(211, 23);
            this.btnReadCatCsv.TabIndex = 14;
            this.btnReadCatCsv.Text = "CSV-Datei einlesen";
            this.btnReadCatCsv.UseVisualStyleBackColor = true;
            this.btnReadCatCsv.Click += new System.EventHandler(this.btnReadCatCsv_Click);
            // 
            // btnDeleteCatEntries
            // 
            this.btnDeleteCatEntries.Location = new System.Drawing.Point(106, 81);
            this.btnDeleteCatEntries.Name = "btnDeleteCatEntries";
            this.btnDeleteCatEntries.Size = new System.Drawing.Size(211, 23);
            this.btnDeleteCatEntries.TabIndex = 17;
            this.btnDeleteCatEntries.Text = "Vorhandene Einträge aus DB löschen";
            this.btnDeleteCatEntries.UseVisualStyleBackColor = true;
            this.btnDeleteCatEntries.Click += new System.EventHandler(this.btnDeleteCatEntries_Click);
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(106, 168);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(211, 23);
            this.button1.TabIndex = 18;
            this.button1.Text = "Kategorien aus DB lesen";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // cbImportCatalog
            // 
            this.cbImportCatalog.AutoSize = true;
            this.cbImportCatalog.Location = new System.Drawing.Point(345, 357);
            this.cbImportCatalog.Name = "cbImportCatalog";
            this.cbImportCatalog.Size = new System.Drawing.Size(243, 17);
            this.cbImportCatalog.TabIndex = 19;
            this.cbImportCatalog.Text = "Kategorien von anderem Katalog übernehmen";
            this.cbImportCatalog.UseVisualStyleBackColor = true;
            this.cbImportCatalog.CheckedChanged += new System.EventHandler(this.cbImportCatalog_CheckedChanged);
            // 
            // tbImportCatalog
            // 
            this.tbImportCatalog.Location = new System.Drawing.Point(426, 383);
            this.tbImportCatalog.Name = "tbImportCatalog";
            this.tbImportCatalog.Size = new System.Drawing.Size(187, 20);
            this.tbImportCatalog.TabIndex = 21;
            // 
            // lblImportCatalog
            // 
            this.lblImportCatalog.AutoSize = true;
            this.lblImportCatalog.Location = new System.Drawing.Point(342, 386);
            this.lblImportCatalog.Name = "lblImportCatalog";
            this.lblImportCatalog.Size = new System.Drawing.Size(69, 13);
            this.lblImportCatalog.TabIndex = 20;
            this.lblImportCatalog.Text = "Katalogname";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label7.Location = new System.Drawing.Point(12, 446);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(170, 13);
            this.label7.TabIndex = 31;
            this.label7.Text = "LcaParameter_UsagePeriods";
            // 
            // lblUsagePeriodsInfo
            // 
            this.lblUsagePeriodsInfo.AutoSize = true;
            this.lblUsagePeriodsInfo.Location = new System.Drawing.Point(342, 558);
            this.lblUsagePeriodsInfo.Name = "lblUsagePeriodsInfo";
            this.lblUsagePeriodsInfo.Size = new System.Drawing.Size(101, 13);
            this.lblUsagePeriodsInfo.TabIndex = 30;
            this.lblUsagePeriodsInfo.Text = "lblUsagePeriodsInfo";
            // 
            // btnWriteUsagePeriodsToDB
            // 
            this.btnWriteUsagePeriodsToDB.Enabled = false;
            this.btnWriteUsagePeriodsToDB.Location = new System.Drawing.Point(106, 582);
            this.btnWriteUsagePeriodsToDB.Name = "btnWriteUsagePeriodsToDB";
            this.btnWriteUsagePeriodsToDB.Size = new System.Drawing.Size(211, 23);
            this.btnWriteUsagePeriodsToDB.TabIndex = 29;
            this.btnWriteUsagePeriodsToDB.Text = "Katalog in DB schreiben";
            this.btnWriteUsagePeriodsToDB.UseVisualStyleBackColor = true;
            this.btnWriteUsagePeriodsToDB.Click += new System.EventHandler(this.btnWriteUsagePeriodsToDB_Click);
            // 
            // btnReadCsvUsagePeriods
            // 
            this.btnReadCsvUsagePeriods.Enabled = false;
            this.btnReadCsvUsagePeriods.Location = new System.Drawing.Point(106, 553);
            this.btnReadCsvUsagePeriods.Name = "btnReadCsvUsagePeriods";
            this.btnReadCsvUsagePeriods.Size = new System.Drawing.Size(211, 23);
            this.btnReadCsvUsagePeriods.TabIndex = 28;
            this.btnReadCsvUsagePeriods.Text = "CSV-Datei einlesen";
            this.btnReadCsvUsagePeriods.UseVisualStyleBackColor = true;
            this.btnReadCsvUsagePeriods.Click += new System.EventHandler(this.btnReadCsvUsagePeriods_Click);
            // 
            // btnDeleteUsagePeriods
            // 
            this.btnDeleteUsagePeriods.Enabled = false;
            this.btnDeleteUsagePeriods.Location = new System.Drawing.Point(106, 524);
            this.btnDeleteUsagePeriods.Name = "btnDeleteUsagePeriods";
            this.btnDeleteUsagePeriods.Size = new System.Drawing.Size(211, 23);
            this.btnDeleteUsagePeriods.TabIndex = 27;
            this.btnDeleteUsagePeriods.Text = "Vorhandene Einträge aus DB löschen";
            this.btnDeleteUsagePeriods.UseVisualStyleBackColor = true;
            this.btnDeleteUsagePeriods.Click += new System.EventHandler(this.btnDeleteUsagePeriods_Click);
            // 
            // textBoxCatalogUsagePeriods
            // 
            this.textBoxCatalogUsagePeriods.Location = new System.Drawing.Point(106, 498);
            this.textBoxCatalogUsagePeriods.Name = "textBoxCatalogUsagePeriods";
            this.textBoxCatalogUsagePeriods.Size = new System.Drawing.Size(601, 20);
            this.textBoxCatalogUsagePeriods.TabIndex = 26;
            this.textBoxCatalogUsagePeriods.TextChanged += new System.EventHandler(this.textBoxCatalogUsagePeriods_TextChanged);
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(22, 501);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(69, 13);
            this.label9.TabIndex = 25;
            this.label9.Text = "Katalogname";
            // 
            // btnChooseCsvFileUsagePeriods
            // 
            this.btnChooseCsvFileUsagePeriods.Location = new System.Drawing.Point(713, 470);
            this.btnChooseCsvFileUsagePeriods.Name = "btnChooseCsvFileUsagePeriods";
            this.btnChooseCsvFileUsagePeriods.Size = new System.Drawing.Size(75, 23);
            this.btnChooseCsvFileUsagePeriods.TabIndex = 24;
            this.btnChooseCsvFileUsagePeriods.Text = "Auswählen";
            this.btnChooseCsvFileUsagePeriods.UseVisualStyleBackColor = true;
            this.btnChooseCsvFileUsagePeriods.Click += new System.EventHandler(this.btnChooseCsvFileUsagePeriods_Click);
            // 
            // textBoxUsagePeriodsFileName
            // 
            this.textBoxUsagePeriodsFileName.Location = new System.Drawing.Point(106, 472);
            this.textBoxUsagePeriodsFileName.Name = "textBoxUsagePeriodsFileName";
            this.textBoxUsagePeriodsFileName.Size = new System.Drawing.Size(601, 20);
            this.textBoxUsagePeriodsFileName.TabIndex = 23;
            this.textBoxUsagePeriodsFileName.TextChanged += new System.EventHandler(this.textBoxUsagePeriodsFileName_TextChanged);
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(22, 475);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(59, 13);
            this.label10.TabIndex = 22;
            this.label10.Text = "Importdatei";
            // 
            // btnRemoveKwh
            // 
            this.btnRemoveKwh.Location = new System.Drawing.Point(106, 410);
            this.btnRemoveKwh.Name = "btnRemoveKwh";
            this.btnRemoveKwh.Size = new System.Drawing.Size(254, 23);
            this.btnRemoveKwh.TabIndex = 32;
            this.btnRemoveKwh.Text = "Einträge mit Einheit \"kWh\" aus DB löschen";
            this.btnRemoveKwh.UseVisualStyleBackColor = true;
            this.btnRemoveKwh.Click += new System.EventHandler(this.button2_Click);
            // 
            // FormLcaImport
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 637);
            this.Controls.Add(this.btnRemoveKwh);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.lblUsagePeriodsInfo);
            this.Controls.Add(this.btnWriteUsagePeriodsToDB);
            this.Controls.Add(this.btnReadCsvUsagePeriods);
            this.Controls.Add(this.btnDeleteUsagePeriods);
            this.Controls.Add(this.textBoxCatalogUsagePeriods);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.btnChooseCsvFileUsagePeriods);
            this.Controls.Add(this.textBoxUsagePeriodsFileName);
            this.Controls.Add(this.label10);
            this.Controls.Add(this.tbImportCatalog);
            this.Controls.Add(this.lblImportCatalog);
            this.Controls.Add(this.cbImportCatalog);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.btnDeleteCatEntries);
            this.Controls.Add(this.lblCategoriesInfo);
            this.Controls.Add(this.btnWriteCatToDB);
            this.Controls.Add(this.btnReadCatCsv);
            this.Controls.Add(this.btnChooseCatCsvFile);
            this.Controls.Add(this.textBoxCatFileName);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.lblItemInfo);
            this.Controls.Add(this.btnWriteToDB);
            this.Controls.Add(this.btnReadCsv);
            this.Controls.Add(this.btnDeleteEntries);
            this.Controls.Add(this.textBoxCatalog);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.btnChooseCsvFile);
            this.Controls.Add(this.textBoxFileName);
            this.Controls.Add(this.label1);
            this.Name = "FormLcaImport";
            this.Text = "LCA-Import";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox textBoxFileName;
        private System.Windows.Forms.Button btnChooseCsvFile;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.TextBox textBoxCatalog;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button btnDeleteEntries;
        private System.Windows.Forms.Button btnReadCsv;
        private System.Windows.Forms.Button btnWriteToDB;
        private System.Windows.Forms.Label lblItemInfo;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button btnChooseCatCsvFile;
        private System.Windows.Forms.TextBox textBoxCatFileName;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label lblCategoriesInfo;
        private System.Windows.Forms.Button btnWriteCatToDB;
        private System.Windows.Forms.Button btnReadCatCsv;
        private System.Windows.Forms.Button btnDeleteCatEntries;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.CheckBox cbImportCatalog;
        private System.Windows.Forms.TextBox tbImportCatalog;
        private System.Windows.Forms.Label lblImportCatalog;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label lblUsagePeriodsInfo;
        private System.Windows.Forms.Button btnWriteUsagePeriodsToDB;
        private System.Windows.Forms.Button btnReadCsvUsagePeriods;
        private System.Windows.Forms.Button btnDeleteUsagePeriods;
        private System.Windows.Forms.TextBox textBoxCatalogUsagePeriods;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Button btnChooseCsvFileUsagePeriods;
        private System.Windows.Forms.TextBox textBoxUsagePeriodsFileName;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Button btnRemoveKwh;
    }
}
