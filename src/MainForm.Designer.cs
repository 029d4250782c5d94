using System.ComponentModel;
namespace ExcelRescueChecker2
{
    partial class MainForm
    {
        private IContainer components = null;
        private System.Windows.Forms.Panel panelHeader;
        private System.Windows.Forms.Label lblTitle;
        private System.Windows.Forms.Panel pnlDropArea;
        private System.Windows.Forms.Button btnSelectFile;
        private System.Windows.Forms.Label lblFormat;
        private System.Windows.Forms.Label lblOr;
        private System.Windows.Forms.Label lblDropMessage;
        private System.Windows.Forms.Label lblFileName;
        private System.Windows.Forms.Button btnStartDiagnosis;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.Label lblSummary;
        private System.Windows.Forms.Label lblCount;
        private System.Windows.Forms.Label lblScore;
        private System.Windows.Forms.Label lblExcelVersion;
        private System.Windows.Forms.Label lblBitness;
        private System.Windows.Forms.Label lblOS;
        private System.Windows.Forms.Button btnClear;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.Button btnExit;
        private System.Windows.Forms.Button btnRepairRequest;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.DataGridView dgvResults;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExcelRescueChecker2.MainForm));
            this.panelHeader = new System.Windows.Forms.Panel();
            this.lblTitle = new System.Windows.Forms.Label();
            this.pnlDropArea = new System.Windows.Forms.Panel();
            this.btnClear = new System.Windows.Forms.Button();
            this.btnSelectFile = new System.Windows.Forms.Button();
            this.lblFormat = new System.Windows.Forms.Label();
            this.lblOr = new System.Windows.Forms.Label();
            this.lblDropMessage = new System.Windows.Forms.Label();
            this.lblFileName = new System.Windows.Forms.Label();
            this.btnStartDiagnosis = new System.Windows.Forms.Button();
            this.btnRepairRequest = new System.Windows.Forms.Button();
            this.btnExit = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.lblSummary = new System.Windows.Forms.Label();
            this.lblCount = new System.Windows.Forms.Label();
            this.lblScore = new System.Windows.Forms.Label();
            this.lblExcelVersion = new System.Windows.Forms.Label();
            this.lblBitness = new System.Windows.Forms.Label();
            this.lblOS = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.dgvResults = new System.Windows.Forms.DataGridView();
            this.panelHeader.SuspendLayout();
            this.pnlDropArea.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvResults)).BeginInit();
            this.SuspendLayout();

    this.panelHeader.BackColor = System.Drawing.Color.Navy;
    this.panelHeader.Controls.Add(this.lblTitle);
    this.panelHeader.Dock = System.Windows.Forms.DockStyle.Top;
    this.panelHeader.Location = new System.Drawing.Point(0, 0);
    this.panelHeader.Name = "panelHeader";
    this.panelHeader.Size = new System.Drawing.Size(1386, 73);
    this.panelHeader.TabIndex = 0;

    this.lblTitle.AutoSize = true;
    this.lblTitle.Font = new System.Drawing.Font("Segoe UI", 36F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
    this.lblTitle.ForeColor = System.Drawing.Color.White;
    this.lblTitle.Location = new System.Drawing.Point(419, 0);
    this.lblTitle.Name = "lblTitle";
    this.lblTitle.Size = new System.Drawing.Size(503, 65);
    this.lblTitle.TabIndex = 0;
    this.lblTitle.Text = "Excel Rescue Checker";

    this.pnlDropArea.AllowDrop = true;
    this.pnlDropArea.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
    this.pnlDropArea.Controls.Add(this.btnClear);
    this.pnlDropArea.Controls.Add(this.btnSelectFile);
    this.pnlDropArea.Controls.Add(this.lblFormat);
    this.pnlDropArea.Controls.Add(this.lblOr);
    this.pnlDropArea.Controls.Add(this.lblDropMessage);
    this.pnlDropArea.Controls.Add(this.lblFileName);
    this.pnlDropArea.Controls.Add(this.btnStartDiagnosis);
    this.pnlDropArea.Location = new System.Drawing.Point(97, 89);
    this.pnlDropArea.Name = "pnlDropArea";
    this.pnlDropArea.Size = new System.Drawing.Size(392, 176);
    this.pnlDropArea.TabIndex = 1;

    this.btnClear.BackColor = System.Drawing.SystemColors.Window;
    this.btnClear.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
    this.btnClear.ForeColor = System.Drawing.Color.Black;
    this.btnClear.Location = new System.Drawing.Point(264, 125);
    this.btnClear.Size = new System.Drawing.Size(116, 45);
    this.btnClear.Name = "btnClear";
    this.btnClear.TabIndex = 4;
    this.btnClear.Text = "結果クリア";
    this.btnClear.UseVisualStyleBackColor = false;
    this.btnClear.Click += new System.EventHandler(this.btnClear_Click);

    this.btnSelectFile.BackColor = System.Drawing.SystemColors.Window;
    this.btnSelectFile.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
    this.btnSelectFile.ForeColor = System.Drawing.Color.Black;
    this.btnSelectFile.Location = new System.Drawing.Point(119, 44);
    this.btnSelectFile.Name = "btnSelectFile";
    this.btnSelectFile.Size = new System.Drawing.Size(172, 31);
    this.btnSelectFile.TabIndex = 3;
    this.btnSelectFile.Text = "Excelファイルを選択";
    this.btnSelectFile.UseVisualStyleBackColor = false;
    this.btnSelectFile.Click += new System.EventHandler(this.btnSelectFile_Click);
    this.lblFormat.AutoSize = true;
    this.lblFormat.Font = new System.Drawing.Font("Segoe UI Semibold", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
    this.lblFormat.ForeColor = System.Drawing.Color.Gray;
    this.lblFormat.Location = new System.Drawing.Point(79, 78);
    this.lblFormat.Name = "lblFormat";
    this.lblFormat.Size = new System.Drawing.Size(252, 15);
    this.lblFormat.TabIndex = 2;
    this.lblFormat.Text = "対応形式：*.xls / *.xlsx / *.xlsm / *.xlt / *.xltm";

    this.lblOr.AutoSize = true;
    this.lblOr.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
    this.lblOr.Location = new System.Drawing.Point(180, 24);
    this.lblOr.Name = "lblOr";
    this.lblOr.Size = new System.Drawing.Size(47, 17);
    this.lblOr.TabIndex = 1;
    this.lblOr.Text = "または";

    this.lblDropMessage.AutoSize = true;
    this.lblDropMessage.Font = new System.Drawing.Font("Segoe UI Semibold", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
    this.lblDropMessage.ForeColor = System.Drawing.Color.DimGray;
    this.lblDropMessage.Location = new System.Drawing.Point(78, 0);
    this.lblDropMessage.Name = "lblDropMessage";
    this.lblDropMessage.Size = new System.Drawing.Size(256, 21);
    this.lblDropMessage.TabIndex = 0;
    this.lblDropMessage.Text = "Excelファイルをここへドラッグ＆ドロップ";

    this.lblFileName.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
    this.lblFileName.Location = new System.Drawing.Point(33, 98);
    this.lblFileName.Name = "lblFileName";
    this.lblFileName.Padding = new System.Windows.Forms.Padding(0, 3, 0, 0);
    this.lblFileName.Size = new System.Drawing.Size(335, 20);
    this.lblFileName.TabIndex = 2;
    this.lblFileName.Text = " 対象ファイル：なし";

    this.btnStartDiagnosis.BackColor = System.Drawing.SystemColors.Window;
    this.btnStartDiagnosis.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
    this.btnStartDiagnosis.Font = new System.Drawing.Font("Segoe UI", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
    this.btnStartDiagnosis.ForeColor = System.Drawing.Color.RoyalBlue;
    this.btnStartDiagnosis.Location = new System.Drawing.Point(138, 125);
    this.btnStartDiagnosis.Name = "btnStartDiagnosis";
    this.btnStartDiagnosis.Size = new System.Drawing.Size(116, 45);
    this.btnStartDiagnosis.TabIndex = 3;
    this.btnStartDiagnosis.Text = "診断開始";
    this.btnStartDiagnosis.UseVisualStyleBackColor = false;
    this.btnStartDiagnosis.Click += new System.EventHandler(this.btnStartDiagnosis_Click);

    this.btnRepairRequest.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
    this.btnRepairRequest.Location = new System.Drawing.Point(1224, 845);
    this.btnRepairRequest.Name = "btnRepairRequest";
    this.btnRepairRequest.Size = new System.Drawing.Size(122, 40);
    this.btnRepairRequest.TabIndex = 15;
    this.btnRepairRequest.Text = "修正相談";
    this.btnRepairRequest.UseVisualStyleBackColor = true;
    this.btnRepairRequest.Click += new System.EventHandler(this.btnRepairRequest_Click);

    this.btnExit.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
    this.btnExit.ForeColor = System.Drawing.Color.OrangeRed;
    this.btnExit.Location = new System.Drawing.Point(1068, 845);
    this.btnExit.Name = "btnExit";
    this.btnExit.Size = new System.Drawing.Size(122, 40);
    this.btnExit.TabIndex = 14;
    this.btnExit.Text = "終了";
    this.btnExit.UseVisualStyleBackColor = true;
    this.btnExit.Click += new System.EventHandler(this.btnExit_Click);

    this.btnSave.BackColor = System.Drawing.SystemColors.Window;
    this.btnSave.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
    this.btnSave.ForeColor = System.Drawing.Color.Black;
    this.btnSave.Location = new System.Drawing.Point(901, 845);
    this.btnSave.Name = "btnSave";
    this.btnSave.Size = new System.Drawing.Size(122, 40);
    this.btnSave.TabIndex = 5;
    this.btnSave.Text = "結果保存";
    this.btnSave.UseVisualStyleBackColor = false;
    this.btnSave.Click += new System.EventHandler(this.btnSave_Click);

    this.openFileDialog1.FileName = "openFileDialog1";

    this.lblSummary.AutoSize = true;
    this.lblSummary.Font = new System.Drawing.Font("Segoe UI", 24F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
    this.lblSummary.Location = new System.Drawing.Point(528, 138);
    this.lblSummary.Name = "lblSummary";
    this.lblSummary.Size = new System.Drawing.Size(292, 45);
    this.lblSummary.TabIndex = 6;
    this.lblSummary.Text = "診断結果：未実行";

    this.lblCount.AutoSize = true;
    this.lblCount.Font = new System.Drawing.Font("Segoe UI Semibold", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
    this.lblCount.Location = new System.Drawing.Point(15, 28);
    this.lblCount.Name = "lblCount";
    this.lblCount.Size = new System.Drawing.Size(146, 21);
    this.lblCount.TabIndex = 7;
    this.lblCount.Text = "検出件数：未実行";

    this.lblScore.AutoSize = true;
    this.lblScore.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
    this.lblScore.Location = new System.Drawing.Point(15, 79);
    this.lblScore.Name = "lblScore";
    this.lblScore.Size = new System.Drawing.Size(167, 21);
    this.lblScore.TabIndex = 8;
    this.lblScore.Text = "危険度スコア：未診断";

    this.lblExcelVersion.AutoSize = true;
    this.lblExcelVersion.Font = new System.Drawing.Font("Segoe UI", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
    this.lblExcelVersion.Location = new System.Drawing.Point(317, 23);
    this.lblExcelVersion.Name = "lblExcelVersion";
    this.lblExcelVersion.Size = new System.Drawing.Size(107, 20);
    this.lblExcelVersion.TabIndex = 9;
    this.lblExcelVersion.Text = "Excel：未取得";

    this.lblBitness.AutoSize = true;
    this.lblBitness.Font = new System.Drawing.Font("Segoe UI", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
    this.lblBitness.Location = new System.Drawing.Point(317, 79);
    this.lblBitness.Name = "lblBitness";
    this.lblBitness.Size = new System.Drawing.Size(120, 20);
    this.lblBitness.TabIndex = 10;
    this.lblBitness.Text = "ビット数：未取得";

    this.lblOS.AutoSize = true;
    this.lblOS.Font = new System.Drawing.Font("Segoe UI", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
    this.lblOS.Location = new System.Drawing.Point(15, 126);
    this.lblOS.Name = "lblOS";
    this.lblOS.Size = new System.Drawing.Size(92, 20);
    this.lblOS.TabIndex = 11;
    this.lblOS.Text = "OS：未取得";

    this.panel1.Controls.Add(this.lblCount);
    this.panel1.Controls.Add(this.lblScore);
    this.panel1.Controls.Add(this.lblExcelVersion);
    this.panel1.Controls.Add(this.lblBitness);
    this.panel1.Controls.Add(this.lblOS);
    this.panel1.Location = new System.Drawing.Point(853, 89);
    this.panel1.Name = "panel1";
    this.panel1.Size = new System.Drawing.Size(504, 176);
    this.panel1.TabIndex = 16;

    this.dgvResults.BackgroundColor = System.Drawing.Color.White;
    this.dgvResults.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
    this.dgvResults.Location = new System.Drawing.Point(31, 281);
    this.dgvResults.Name = "dgvResults";
    this.dgvResults.RowTemplate.Height = 21;
    this.dgvResults.Size = new System.Drawing.Size(1326, 266);
    this.dgvResults.TabIndex = 17;
    this.dgvResults.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvResults_CellClick);

    this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
    this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
    this.ClientSize = new System.Drawing.Size(1386, 891);
    this.Controls.Add(this.dgvResults);
    this.Controls.Add(this.panel1);
    this.Controls.Add(this.btnExit);
    this.Controls.Add(this.btnRepairRequest);
    this.Controls.Add(this.btnSave);
    this.Controls.Add(this.lblSummary);
    this.Controls.Add(this.pnlDropArea);
    this.Controls.Add(this.panelHeader);
    this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
    this.MaximizeBox = false;
    this.MinimumSize = new System.Drawing.Size(1402, 930);
    this.Name = "MainForm";
    this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
    this.Text = "Excel Rescue Checker";
    this.Load += new System.EventHandler(this.MainForm_Load);
    this.panelHeader.ResumeLayout(false);
    this.panelHeader.PerformLayout();
    this.pnlDropArea.ResumeLayout(false);
    this.pnlDropArea.PerformLayout();
    this.panel1.ResumeLayout(false);
    this.panel1.PerformLayout();
    ((System.ComponentModel.ISupportInitialize)(this.dgvResults)).EndInit();
    this.ResumeLayout(false);
    this.PerformLayout();
}
}
}
