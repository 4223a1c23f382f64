namespace ALCSTKIT
{
	partial class Form_Main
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

		#region Windows フォーム デザイナーで生成されたコード
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Windows.Forms.DataVisualization.Charting.ChartArea chartArea1 = new System.Windows.Forms.DataVisualization.Charting.ChartArea();
			System.Windows.Forms.DataVisualization.Charting.Legend legend1 = new System.Windows.Forms.DataVisualization.Charting.Legend();
			System.Windows.Forms.DataVisualization.Charting.Series series1 = new System.Windows.Forms.DataVisualization.Charting.Series();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tabPage1 = new System.Windows.Forms.TabPage();
			this.tabPage2 = new System.Windows.Forms.TabPage();
			this.tabPage3 = new System.Windows.Forms.TabPage();
			this.tabPage4 = new System.Windows.Forms.TabPage();
			this.tabPage5 = new System.Windows.Forms.TabPage();
			this.lblMsg = new System.Windows.Forms.Label();
			this.lblUsrNm = new System.Windows.Forms.Label();
			this.picUsr = new System.Windows.Forms.PictureBox();
			this.lblRslt = new System.Windows.Forms.Label();
			this.chartResult = new System.Windows.Forms.DataVisualization.Charting.Chart();
			this.progBarNoudo = new System.Windows.Forms.ProgressBar();
			this.lblSnsStat = new System.Windows.Forms.Label();
			this.cmbProcMode = new System.Windows.Forms.ComboBox();
			this.chkDispExtDat = new System.Windows.Forms.CheckBox();
			this.dgvResult = new System.Windows.Forms.DataGridView();
			this.lblCsvStDt = new System.Windows.Forms.Label();
			this.csvOutStDt = new System.Windows.Forms.DateTimePicker();
			this.lblCsvEdDt = new System.Windows.Forms.Label();
			this.csvOutEdDt = new System.Windows.Forms.DateTimePicker();
			this.chkExtFormat = new System.Windows.Forms.CheckBox();
			this.chkExtDat = new System.Windows.Forms.CheckBox();
			this.btnSaveCSV = new System.Windows.Forms.Button();
			this.dgvUser = new System.Windows.Forms.DataGridView();
			this.lblAuthMsg = new System.Windows.Forms.Label();
			this.btnEdit = new System.Windows.Forms.Button();
			this.btnIDRead = new System.Windows.Forms.Button();
			this.btnImgRead = new System.Windows.Forms.Button();
			this.cmbOfficeCd = new System.Windows.Forms.ComboBox();
			this.btnOfficeCd = new System.Windows.Forms.Button();
			this.cbDispDel = new System.Windows.Forms.CheckBox();
			this.chkPrn = new System.Windows.Forms.CheckBox();
			this.btnPrnIdCard = new System.Windows.Forms.Button();
			this.lblSelPort = new System.Windows.Forms.Label();
			this.cmbSelPort = new System.Windows.Forms.ComboBox();
			this.lblIdSetMsg = new System.Windows.Forms.Label();
			this.cmbUsers = new System.Windows.Forms.ComboBox();
			this.lblRdChkMsg = new System.Windows.Forms.Label();
			this.btnRdChkDat = new System.Windows.Forms.Button();
			this.btnErrDataInport = new System.Windows.Forms.Button();
			this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
			this.printPreviewDialog = new System.Windows.Forms.PrintPreviewDialog();
			this.printIdCard = new System.Drawing.Printing.PrintDocument();
			this.printResultOne = new System.Drawing.Printing.PrintDocument();
			this.timer_msr = new System.Windows.Forms.Timer(this.components);
			this.timer_tout1s = new System.Windows.Forms.Timer(this.components);
			this.timer_tout10s = new System.Windows.Forms.Timer(this.components);
			this.timer_30s = new System.Windows.Forms.Timer(this.components);
			this.timer_1m = new System.Windows.Forms.Timer(this.components);
			this.timer_cal = new System.Windows.Forms.Timer(this.components);
			this.tabControl1.SuspendLayout();
			this.tabPage1.SuspendLayout();
			this.tabPage2.SuspendLayout();
			this.tabPage3.SuspendLayout();
			this.tabPage4.SuspendLayout();
			this.tabPage5.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.picUsr)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dgvResult)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dgvUser)).BeginInit();
			this.SuspendLayout();
			//
			// tabControl1
			//
			this.tabControl1.Controls.Add(this.tabPage1);
			this.tabControl1.Controls.Add(this.tabPage2);
			this.tabControl1.Controls.Add(this.tabPage3);
			this.tabControl1.Controls.Add(this.tabPage4);
			this.tabControl1.Controls.Add(this.tabPage5);
			this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.tabControl1_SelectedIndexChanged);
			//
			// tabPage1（アルコール濃度計測）
			//
			this.tabPage1.Controls.Add(this.lblMsg);
			this.tabPage1.Controls.Add(this.lblUsrNm);
			this.tabPage1.Controls.Add(this.picUsr);
			this.tabPage1.Controls.Add(this.lblRslt);
			this.tabPage1.Controls.Add(this.chartResult);
			this.tabPage1.Controls.Add(this.progBarNoudo);
			this.tabPage1.Controls.Add(this.lblSnsStat);
			this.tabPage1.Controls.Add(this.cmbProcMode);
			this.tabPage1.Controls.Add(this.chkDispExtDat);
			this.tabPage1.Controls.Add(this.dgvResult);
			this.tabPage1.Name = "tabPage1";
			this.tabPage1.Text = "アルコール濃度計測";
			this.tabPage1.DoubleClick += new System.EventHandler(this.Form_Main_DoubleClick);
			this.lblMsg.Font = new System.Drawing.Font(this.Font.FontFamily, 20F, System.Drawing.FontStyle.Bold);
			this.lblMsg.Location = new System.Drawing.Point(10, 10);
			this.lblMsg.Name = "lblMsg";
			this.lblMsg.Size = new System.Drawing.Size(560, 40);
			this.lblMsg.Text = "ＩＤカードをかざして下さい。";
			this.picUsr.Location = new System.Drawing.Point(10, 60);
			this.picUsr.Name = "picUsr";
			this.picUsr.Size = new System.Drawing.Size(120, 150);
			this.picUsr.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.picUsr.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lblUsrNm.Font = new System.Drawing.Font(this.Font.FontFamily, 16F);
			this.lblUsrNm.Location = new System.Drawing.Point(140, 60);
			this.lblUsrNm.Name = "lblUsrNm";
			this.lblUsrNm.Size = new System.Drawing.Size(430, 35);
			this.lblRslt.Font = new System.Drawing.Font(this.Font.FontFamily, 24F, System.Drawing.FontStyle.Bold);
			this.lblRslt.Location = new System.Drawing.Point(140, 100);
			this.lblRslt.Name = "lblRslt";
			this.lblRslt.Size = new System.Drawing.Size(430, 50);
			this.cmbProcMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbProcMode.Items.AddRange(new object[] { "測定", "勤怠", "テスト測定" });
			this.cmbProcMode.Location = new System.Drawing.Point(140, 160);
			this.cmbProcMode.Name = "cmbProcMode";
			this.cmbProcMode.Size = new System.Drawing.Size(150, 24);
			this.progBarNoudo.Location = new System.Drawing.Point(10, 220);
			this.progBarNoudo.Name = "progBarNoudo";
			this.progBarNoudo.Size = new System.Drawing.Size(460, 20);
			this.lblSnsStat.Location = new System.Drawing.Point(480, 220);
			this.lblSnsStat.Name = "lblSnsStat";
			this.lblSnsStat.Size = new System.Drawing.Size(200, 20);
			chartArea1.Name = "ChartArea1";
			this.chartResult.ChartAreas.Add(chartArea1);
			legend1.Name = "Legend1";
			this.chartResult.Legends.Add(legend1);
			series1.ChartArea = "ChartArea1";
			series1.Legend = "Legend1";
			series1.Name = "Series1";
			this.chartResult.Series.Add(series1);
			this.chartResult.Location = new System.Drawing.Point(580, 10);
			this.chartResult.Name = "chartResult";
			this.chartResult.Size = new System.Drawing.Size(390, 230);
			this.chkDispExtDat.Location = new System.Drawing.Point(10, 245);
			this.chkDispExtDat.Name = "chkDispExtDat";
			this.chkDispExtDat.Size = new System.Drawing.Size(200, 24);
			this.chkDispExtDat.Text = "テスト測定を表示";
			this.chkDispExtDat.CheckedChanged += new System.EventHandler(this.chkDispExtDat_CheckedChanged);
			this.dgvResult.AllowUserToAddRows = false;
			this.dgvResult.ReadOnly = true;
			this.dgvResult.Location = new System.Drawing.Point(10, 272);
			this.dgvResult.Name = "dgvResult";
			this.dgvResult.Size = new System.Drawing.Size(960, 340);
			//
			// tabPage2（CSV外部出力）
			//
			this.tabPage2.Controls.Add(this.lblCsvStDt);
			this.tabPage2.Controls.Add(this.csvOutStDt);
			this.tabPage2.Controls.Add(this.lblCsvEdDt);
			this.tabPage2.Controls.Add(this.csvOutEdDt);
			this.tabPage2.Controls.Add(this.chkExtFormat);
			this.tabPage2.Controls.Add(this.chkExtDat);
			this.tabPage2.Controls.Add(this.btnSaveCSV);
			this.tabPage2.Name = "tabPage2";
			this.tabPage2.Text = "CSV外部出力";
			this.lblCsvStDt.Location = new System.Drawing.Point(20, 23);
			this.lblCsvStDt.Size = new System.Drawing.Size(80, 20);
			this.lblCsvStDt.Text = "開始日";
			this.csvOutStDt.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.csvOutStDt.CustomFormat = "yyyy/MM/dd";
			this.csvOutStDt.Location = new System.Drawing.Point(100, 20);
			this.csvOutStDt.Name = "csvOutStDt";
			this.csvOutStDt.Size = new System.Drawing.Size(150, 24);
			this.lblCsvEdDt.Location = new System.Drawing.Point(270, 23);
			this.lblCsvEdDt.Size = new System.Drawing.Size(80, 20);
			this.lblCsvEdDt.Text = "終了日";
			this.csvOutEdDt.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.csvOutEdDt.CustomFormat = "yyyy/MM/dd";
			this.csvOutEdDt.Location = new System.Drawing.Point(350, 20);
			this.csvOutEdDt.Name = "csvOutEdDt";
			this.csvOutEdDt.Size = new System.Drawing.Size(150, 24);
			this.chkExtFormat.Location = new System.Drawing.Point(20, 60);
			this.chkExtFormat.Name = "chkExtFormat";
			this.chkExtFormat.Size = new System.Drawing.Size(250, 24);
			this.chkExtFormat.Text = "拡張フォーマットで出力";
			this.chkExtDat.Location = new System.Drawing.Point(20, 90);
			this.chkExtDat.Name = "chkExtDat";
			this.chkExtDat.Size = new System.Drawing.Size(250, 24);
			this.chkExtDat.Text = "テスト測定を含む";
			this.btnSaveCSV.Location = new System.Drawing.Point(20, 130);
			this.btnSaveCSV.Name = "btnSaveCSV";
			this.btnSaveCSV.Size = new System.Drawing.Size(150, 36);
			this.btnSaveCSV.Text = "CSV出力";
			this.btnSaveCSV.Click += new System.EventHandler(this.btnSaveCSV_Click);
			this.saveFileDialog.Filter = "CSVﾌｧｲﾙ(*.csv)|*.csv";
			//
			// tabPage3（ユーザーマスタ登録）
			//
			this.tabPage3.Controls.Add(this.lblAuthMsg);
			this.tabPage3.Controls.Add(this.btnEdit);
			this.tabPage3.Controls.Add(this.btnIDRead);
			this.tabPage3.Controls.Add(this.btnImgRead);
			this.tabPage3.Controls.Add(this.cmbOfficeCd);
			this.tabPage3.Controls.Add(this.btnOfficeCd);
			this.tabPage3.Controls.Add(this.cbDispDel);
			this.tabPage3.Controls.Add(this.chkPrn);
			this.tabPage3.Controls.Add(this.btnPrnIdCard);
			this.tabPage3.Controls.Add(this.lblSelPort);
			this.tabPage3.Controls.Add(this.cmbSelPort);
			this.tabPage3.Controls.Add(this.dgvUser);
			this.tabPage3.Name = "tabPage3";
			this.tabPage3.Text = "ユーザーマスタ登録";
			this.lblAuthMsg.Location = new System.Drawing.Point(10, 10);
			this.lblAuthMsg.Name = "lblAuthMsg";
			this.lblAuthMsg.Size = new System.Drawing.Size(500, 24);
			this.btnEdit.Location = new System.Drawing.Point(10, 40);
			this.btnEdit.Name = "btnEdit";
			this.btnEdit.Size = new System.Drawing.Size(100, 30);
			this.btnEdit.Text = "編集";
			this.btnEdit.Click += new System.EventHandler(this.dgvUser_NewRowOnMono);
			this.btnEdit.Click += new System.EventHandler(this.btnEdit_Click);
			this.btnIDRead.Location = new System.Drawing.Point(120, 40);
			this.btnIDRead.Name = "btnIDRead";
			this.btnIDRead.Size = new System.Drawing.Size(100, 30);
			this.btnIDRead.Text = "ID読込";
			this.btnIDRead.Visible = false;
			this.btnIDRead.Click += new System.EventHandler(this.btnIDRead_Click);
			this.btnImgRead.Location = new System.Drawing.Point(230, 40);
			this.btnImgRead.Name = "btnImgRead";
			this.btnImgRead.Size = new System.Drawing.Size(100, 30);
			this.btnImgRead.Text = "画像登録";
			this.btnImgRead.Visible = false;
			this.btnImgRead.Click += new System.EventHandler(this.btnImgRead_Click);
			this.cmbOfficeCd.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbOfficeCd.Items.AddRange(new object[] { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9", "A", "B", "C", "D", "E", "F" });
			this.cmbOfficeCd.Location = new System.Drawing.Point(340, 43);
			this.cmbOfficeCd.Name = "cmbOfficeCd";
			this.cmbOfficeCd.Size = new System.Drawing.Size(50, 24);
			this.cmbOfficeCd.Visible = false;
			this.btnOfficeCd.Location = new System.Drawing.Point(395, 40);
			this.btnOfficeCd.Name = "btnOfficeCd";
			this.btnOfficeCd.Size = new System.Drawing.Size(100, 30);
			this.btnOfficeCd.Text = "事業所登録";
			this.btnOfficeCd.Visible = false;
			this.btnOfficeCd.Click += new System.EventHandler(this.btnOfficeCd_Click);
			this.cbDispDel.Location = new System.Drawing.Point(510, 40);
			this.cbDispDel.Name = "cbDispDel";
			this.cbDispDel.Size = new System.Drawing.Size(130, 24);
			this.cbDispDel.Text = "削除データ表示";
			this.cbDispDel.CheckedChanged += new System.EventHandler(this.cbDispDel_CheckedChanged);
			this.chkPrn.Location = new System.Drawing.Point(510, 64);
			this.chkPrn.Name = "chkPrn";
			this.chkPrn.Size = new System.Drawing.Size(130, 24);
			this.chkPrn.Text = "入力チェックなし";
			this.btnPrnIdCard.Location = new System.Drawing.Point(650, 40);
			this.btnPrnIdCard.Name = "btnPrnIdCard";
			this.btnPrnIdCard.Size = new System.Drawing.Size(110, 30);
			this.btnPrnIdCard.Text = "IDカード印刷";
			this.btnPrnIdCard.Click += new System.EventHandler(this.btnPrnIdCard_Click);
			this.lblSelPort.Location = new System.Drawing.Point(770, 46);
			this.lblSelPort.Size = new System.Drawing.Size(70, 20);
			this.lblSelPort.Text = "COMポート";
			this.cmbSelPort.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbSelPort.Location = new System.Drawing.Point(840, 43);
			this.cmbSelPort.Name = "cmbSelPort";
			this.cmbSelPort.Size = new System.Drawing.Size(130, 24);
			this.cmbSelPort.SelectedIndexChanged += new System.EventHandler(this.cmbSelPort_SelectedIndexChanged);
			this.dgvUser.Location = new System.Drawing.Point(10, 95);
			this.dgvUser.Name = "dgvUser";
			this.dgvUser.ReadOnly = true;
			this.dgvUser.Size = new System.Drawing.Size(960, 520);
			this.dgvUser.DataBindingComplete += new System.Windows.Forms.DataGridViewBindingCompleteEventHandler(this.dgvUser_NewRowOnMono);
			this.dgvUser.ReadOnlyChanged += new System.EventHandler(this.dgvUser_NewRowOnMono);
			this.dgvUser.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvUser_NewRowOnMono);
			this.printIdCard.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(this.printIdCard_PrintPage);
			this.printResultOne.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(this.printResultOne_PrintPage);
			//
			// tabPage4（IDカード設定）
			//
			this.tabPage4.Controls.Add(this.lblIdSetMsg);
			this.tabPage4.Controls.Add(this.cmbUsers);
			this.tabPage4.Name = "tabPage4";
			this.tabPage4.Text = "IDカード設定";
			this.lblIdSetMsg.Font = new System.Drawing.Font(this.Font.FontFamily, 16F);
			this.lblIdSetMsg.Location = new System.Drawing.Point(20, 20);
			this.lblIdSetMsg.Name = "lblIdSetMsg";
			this.lblIdSetMsg.Size = new System.Drawing.Size(600, 35);
			this.lblIdSetMsg.Text = "管理者のＩＤカードをかざして下さい。";
			this.cmbUsers.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbUsers.Location = new System.Drawing.Point(20, 70);
			this.cmbUsers.Name = "cmbUsers";
			this.cmbUsers.Size = new System.Drawing.Size(300, 24);
			//
			// tabPage5（中間点呼取込）
			//
			this.tabPage5.Controls.Add(this.lblRdChkMsg);
			this.tabPage5.Controls.Add(this.btnRdChkDat);
			this.tabPage5.Controls.Add(this.btnErrDataInport);
			this.tabPage5.Name = "tabPage5";
			this.tabPage5.Text = "中間点呼取込";
			this.lblRdChkMsg.Font = new System.Drawing.Font(this.Font.FontFamily, 16F);
			this.lblRdChkMsg.Location = new System.Drawing.Point(20, 20);
			this.lblRdChkMsg.Name = "lblRdChkMsg";
			this.lblRdChkMsg.Size = new System.Drawing.Size(600, 35);
			this.lblRdChkMsg.Text = "管理者のＩＤカードをかざして下さい。";
			this.btnRdChkDat.Location = new System.Drawing.Point(20, 70);
			this.btnRdChkDat.Name = "btnRdChkDat";
			this.btnRdChkDat.Size = new System.Drawing.Size(200, 40);
			this.btnRdChkDat.Text = "IDカードから取込";
			this.btnRdChkDat.Click += new System.EventHandler(this.btnRdChkDat_Click);
			this.btnErrDataInport.Location = new System.Drawing.Point(240, 70);
			this.btnErrDataInport.Name = "btnErrDataInport";
			this.btnErrDataInport.Size = new System.Drawing.Size(200, 40);
			this.btnErrDataInport.Text = "エラーデータ取込";
			this.btnErrDataInport.Visible = false;
			//
			// timers
			//
			this.timer_msr.Interval = 100;
			this.timer_msr.Tick += new System.EventHandler(this.timer_msr_Tick);
			this.timer_tout1s.Interval = 1000;
			this.timer_tout1s.Tick += new System.EventHandler(this.timer_tout1s_Tick);
			this.timer_tout10s.Interval = 10000;
			this.timer_tout10s.Tick += new System.EventHandler(this.timer_tout10s_Tick);
			this.timer_30s.Interval = 30000;
			this.timer_30s.Tick += new System.EventHandler(this.timer_30s_Tick);
			this.timer_1m.Interval = 60000;
			this.timer_1m.Tick += new System.EventHandler(this.timer_1m_Tick);
			this.timer_cal.Interval = 1000;
			this.timer_cal.Tick += new System.EventHandler(this.timer_cal_Tick);
			//
			// Form_Main
			//
			this.ClientSize = new System.Drawing.Size(1000, 660);
			this.Controls.Add(this.tabControl1);
			this.Name = "Form_Main";
			this.Text = "ALCSTKIT";
			this.Load += new System.EventHandler(this.Form_Main_Load);
			this.Shown += new System.EventHandler(this.Form_Main_Shown);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form_Main_FormClosing);
			this.DoubleClick += new System.EventHandler(this.Form_Main_DoubleClick);
			((System.ComponentModel.ISupportInitialize)(this.picUsr)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dgvResult)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dgvUser)).EndInit();
			this.tabPage1.ResumeLayout(false);
			this.tabPage2.ResumeLayout(false);
			this.tabPage3.ResumeLayout(false);
			this.tabPage4.ResumeLayout(false);
			this.tabPage5.ResumeLayout(false);
			this.tabControl1.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tabPage1;
		private System.Windows.Forms.TabPage tabPage2;
		private System.Windows.Forms.TabPage tabPage3;
		private System.Windows.Forms.TabPage tabPage4;
		private System.Windows.Forms.TabPage tabPage5;
		private System.Windows.Forms.Label lblMsg;
		private System.Windows.Forms.Label lblUsrNm;
		private System.Windows.Forms.PictureBox picUsr;
		private System.Windows.Forms.Label lblRslt;
		private System.Windows.Forms.DataVisualization.Charting.Chart chartResult;
		private System.Windows.Forms.ProgressBar progBarNoudo;
		private System.Windows.Forms.Label lblSnsStat;
		private System.Windows.Forms.ComboBox cmbProcMode;
		private System.Windows.Forms.CheckBox chkDispExtDat;
		private System.Windows.Forms.DataGridView dgvResult;
		private System.Windows.Forms.Label lblCsvStDt;
		private System.Windows.Forms.DateTimePicker csvOutStDt;
		private System.Windows.Forms.Label lblCsvEdDt;
		private System.Windows.Forms.DateTimePicker csvOutEdDt;
		private System.Windows.Forms.CheckBox chkExtFormat;
		private System.Windows.Forms.CheckBox chkExtDat;
		private System.Windows.Forms.Button btnSaveCSV;
		private System.Windows.Forms.DataGridView dgvUser;
		private System.Windows.Forms.Label lblAuthMsg;
		private System.Windows.Forms.Button btnEdit;
		private System.Windows.Forms.Button btnIDRead;
		private System.Windows.Forms.Button btnImgRead;
		private System.Windows.Forms.ComboBox cmbOfficeCd;
		private System.Windows.Forms.Button btnOfficeCd;
		private System.Windows.Forms.CheckBox cbDispDel;
		private System.Windows.Forms.CheckBox chkPrn;
		private System.Windows.Forms.Button btnPrnIdCard;
		private System.Windows.Forms.Label lblSelPort;
		private System.Windows.Forms.ComboBox cmbSelPort;
		private System.Windows.Forms.Label lblIdSetMsg;
		private System.Windows.Forms.ComboBox cmbUsers;
		private System.Windows.Forms.Label lblRdChkMsg;
		private System.Windows.Forms.Button btnRdChkDat;
		private System.Windows.Forms.Button btnErrDataInport;
		private System.Windows.Forms.SaveFileDialog saveFileDialog;
		private System.Windows.Forms.PrintPreviewDialog printPreviewDialog;
		private System.Drawing.Printing.PrintDocument printIdCard;
		private System.Drawing.Printing.PrintDocument printResultOne;
		private System.Windows.Forms.Timer timer_msr;
		private System.Windows.Forms.Timer timer_tout1s;
		private System.Windows.Forms.Timer timer_tout10s;
		private System.Windows.Forms.Timer timer_30s;
		private System.Windows.Forms.Timer timer_1m;
		private System.Windows.Forms.Timer timer_cal;
	}
}
