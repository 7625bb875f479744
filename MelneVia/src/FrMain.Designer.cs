namespace MelneVia
{
    partial class FrMain
    {
        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrMain));
            this.menuMain = new System.Windows.Forms.MenuStrip();
            this.fileMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.MenuNewPrj = new System.Windows.Forms.ToolStripMenuItem();
            this.MenuLoadPrj = new System.Windows.Forms.ToolStripMenuItem();
            this.MenuSavePrj = new System.Windows.Forms.ToolStripMenuItem();
            this.MenuSaveAsPrj = new System.Windows.Forms.ToolStripMenuItem();
            this.MenuExit = new System.Windows.Forms.ToolStripMenuItem();
            this.ViewMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuColorSettings = new System.Windows.Forms.ToolStripMenuItem();
            this.menuScannerSettings = new System.Windows.Forms.ToolStripMenuItem();
            this.menuViewKn = new System.Windows.Forms.ToolStripMenuItem();
            this.openFD = new System.Windows.Forms.OpenFileDialog();
            this.saveFD = new System.Windows.Forms.SaveFileDialog();
            this.picSource = new System.Windows.Forms.PictureBox();
            this.tsControls = new System.Windows.Forms.ToolStrip();
            this.toolStripLabel2 = new System.Windows.Forms.ToolStripLabel();
            this.tsCatList = new System.Windows.Forms.ToolStripComboBox();
            this.btLearn = new System.Windows.Forms.ToolStripButton();
            this.btForget = new System.Windows.Forms.ToolStripButton();
            this.btUndo = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.txNcount = new System.Windows.Forms.ToolStripTextBox();
            this.btForgetAll = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.tsRefresh = new System.Windows.Forms.ToolStripButton();
            this.comboShowVO = new System.Windows.Forms.ToolStripComboBox();
            this.labelRadius = new System.Windows.Forms.ToolStripLabel();
            this.txRadius = new System.Windows.Forms.ToolStripTextBox();
            this.toolStripButton1 = new System.Windows.Forms.ToolStripButton();
            this.panelViewPort = new System.Windows.Forms.Panel();
            this.picViewPort = new System.Windows.Forms.PictureBox();
            this.btExportVO = new System.Windows.Forms.Button();
            this.lblCatReco = new System.Windows.Forms.Label();
            this.pictROI = new System.Windows.Forms.PictureBox();
            this.gvImageReport = new GridReport.GVGridView();
            this.btCount = new System.Windows.Forms.Button();
            this.btScanCount = new System.Windows.Forms.Button();
            this.btScan = new System.Windows.Forms.Button();
            this.comboDPI = new System.Windows.Forms.ComboBox();
            this.labelScanInfo = new System.Windows.Forms.Label();
            this.btSaveImage = new System.Windows.Forms.Button();
            this.comboPrj = new System.Windows.Forms.ComboBox();
            this.btLoadImage = new System.Windows.Forms.Button();
            this.menuMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picSource)).BeginInit();
            this.tsControls.SuspendLayout();
            this.panelViewPort.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picViewPort)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictROI)).BeginInit();
            this.SuspendLayout();
            // 
            // menuMain
            // 
            this.menuMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileMenuItem,
            this.ViewMenuItem});
            this.menuMain.Location = new System.Drawing.Point(0, 0);
            this.menuMain.Name = "menuMain";
            this.menuMain.Size = new System.Drawing.Size(1008, 24);
            this.menuMain.TabIndex = 24;
            this.menuMain.Text = "menuMain";
            // 
            // fileMenuItem
            // 
            this.fileMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.MenuNewPrj,
            this.MenuLoadPrj,
            this.MenuSavePrj,
            this.MenuSaveAsPrj,
            this.MenuExit});
            this.fileMenuItem.Name = "fileMenuItem";
            this.fileMenuItem.Size = new System.Drawing.Size(56, 20);
            this.fileMenuItem.Text = "Project";
            // 
            // MenuNewPrj
            // 
            this.MenuNewPrj.Name = "MenuNewPrj";
            this.MenuNewPrj.Size = new System.Drawing.Size(123, 22);
            this.MenuNewPrj.Text = "New";
            this.MenuNewPrj.Click += new System.EventHandler(this.MenuNewPrj_Click);
            // 
            // MenuLoadPrj
            // 
            this.MenuLoadPrj.Name = "MenuLoadPrj";
            this.MenuLoadPrj.Size = new System.Drawing.Size(123, 22);
            this.MenuLoadPrj.Text = "Load";
            this.MenuLoadPrj.Click += new System.EventHandler(this.MenuLoadPrj_Click);
            // 
            // MenuSavePrj
            // 
            this.MenuSavePrj.Name = "MenuSavePrj";
            this.MenuSavePrj.Size = new System.Drawing.Size(123, 22);
            this.MenuSavePrj.Text = "Save";
            this.MenuSavePrj.Click += new System.EventHandler(this.MenuSavePrj_Click);
            // 
            // MenuSaveAsPrj
            // 
            this.MenuSaveAsPrj.Name = "MenuSaveAsPrj";
            this.MenuSaveAsPrj.Size = new System.Drawing.Size(123, 22);
            this.MenuSaveAsPrj.Text = "Save As...";
            this.MenuSaveAsPrj.Click += new System.EventHandler(this.MenuSaveAsPrj_Click);
            // 
            // MenuExit
            // 
            this.MenuExit.Name = "MenuExit";
            this.MenuExit.Size = new System.Drawing.Size(123, 22);
            this.MenuExit.Text = "Exit";
            this.MenuExit.Click += new System.EventHandler(this.MenuExit_Click);
            // 
            // ViewMenuItem
            // 
            this.ViewMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuColorSettings,
            this.menuScannerSettings,
            this.menuViewKn});
            this.ViewMenuItem.Name = "ViewMenuItem";
            this.ViewMenuItem.Size = new System.Drawing.Size(44, 20);
            this.ViewMenuItem.Text = "View";
            // 
            // menuColorSettings
            // 
            this.menuColorSettings.Name = "menuColorSettings";
            this.menuColorSettings.Size = new System.Drawing.Size(161, 22);
            this.menuColorSettings.Text = "Color Settings";
            this.menuColorSettings.Click += new System.EventHandler(this.menuColorSettings_Click);
            // 
            // menuScannerSettings
            // 
            this.menuScannerSettings.Name = "menuScannerSettings";
            this.menuScannerSettings.Size = new System.Drawing.Size(161, 22);
            this.menuScannerSettings.Text = "Scanner Settings";
            this.menuScannerSettings.Click += new System.EventHandler(this.menuScannerSettings_Click);
            // 
            // menuViewKn
            // 
            this.menuViewKn.Name = "menuViewKn";
            this.menuViewKn.Size = new System.Drawing.Size(161, 22);
            this.menuViewKn.Text = "Knowledge";
            this.menuViewKn.Visible = false;
            this.menuViewKn.Click += new System.EventHandler(this.menuViewKn_Click);
            // 
            // openFD
            // 
            this.openFD.CheckFileExists = false;
            // 
            // picSource
            // 
            this.picSource.BackColor = System.Drawing.Color.Silver;
            this.picSource.Location = new System.Drawing.Point(42, 68);
            this.picSource.Name = "picSource";
            this.picSource.Size = new System.Drawing.Size(220, 213);
            this.picSource.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picSource.TabIndex = 45;
            this.picSource.TabStop = false;
            this.picSource.MouseMove += new System.Windows.Forms.MouseEventHandler(this.picSource_MouseMove);
            this.picSource.Paint += new System.Windows.Forms.PaintEventHandler(this.picSource_Paint);
            this.picSource.MouseUp += new System.Windows.Forms.MouseEventHandler(this.picSource_MouseUp);
            // 
            // tsControls
            // 
            this.tsControls.BackColor = System.Drawing.SystemColors.MenuBar;
            this.tsControls.Dock = System.Windows.Forms.DockStyle.None;
            this.tsControls.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabel2,
            this.tsCatList,
            this.btLearn,
            this.btForget,
            this.btUndo,
            this.toolStripSeparator1,
            this.toolStripLabel1,
            this.txNcount,
            this.btForgetAll,
            this.toolStripSeparator2,
            this.tsRefresh,
            this.comboShowVO,
            this.labelRadius,
            this.txRadius});
            this.tsControls.Location = new System.Drawing.Point(299, 1);
            this.tsControls.Name = "tsControls";
            this.tsControls.Size = new System.Drawing.Size(623, 25);
            this.tsControls.TabIndex = 50;
            this.tsControls.Text = "toolStrip2";
            // 
            // toolStripLabel2
            // 
            this.toolStripLabel2.Name = "toolStripLabel2";
            this.toolStripLabel2.Size = new System.Drawing.Size(56, 22);
            this.toolStripLabel2.Text = "Learning:";
            // 
            // tsCatList
            // 
            this.tsCatList.Name = "tsCatList";
            this.tsCatList.Size = new System.Drawing.Size(100, 25);
            this.tsCatList.Text = "Color";
            this.tsCatList.SelectedIndexChanged += new System.EventHandler(this.tsCatList_SelectedIndexChanged);
            // 
            // btLearn
            // 
            this.btLearn.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btLearn.Image = ((System.Drawing.Image)(resources.GetObject("btLearn.Image")));
            this.btLearn.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btLearn.Name = "btLearn";
            this.btLearn.Size = new System.Drawing.Size(23, 22);
            this.btLearn.Text = "toolStripButton2";
            this.btLearn.ToolTipText = "Learn as current category";
            this.btLearn.Click += new System.EventHandler(this.btLearn_Click);
            // 
            // btForget
            // 
            this.btForget.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btForget.Image = ((System.Drawing.Image)(resources.GetObject("btForget.Image")));
            this.btForget.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btForget.Name = "btForget";
            this.btForget.Size = new System.Drawing.Size(23, 22);
            this.btForget.Text = "toolStripButton3";
            this.btForget.ToolTipText = "Learn as background";
            this.btForget.Click += new System.EventHandler(this.btForget_Click);
            // 
            // btUndo
            // 
            this.btUndo.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btUndo.Image = ((System.Drawing.Image)(resources.GetObject("btUndo.Image")));
            this.btUndo.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btUndo.Name = "btUndo";
            this.btUndo.Size = new System.Drawing.Size(23, 22);
            this.btUndo.Text = "toolStripButton4";
            this.btUndo.ToolTipText = "Undo last training";
            this.btUndo.Click += new System.EventHandler(this.tbUndo_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Size = new System.Drawing.Size(46, 22);
            this.toolStripLabel1.Text = "Models";
            // 
            // txNcount
            // 
            this.txNcount.Name = "txNcount";
            this.txNcount.Size = new System.Drawing.Size(25, 25);
            this.txNcount.Text = "0";
            // 
            // btForgetAll
            // 
            this.btForgetAll.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btForgetAll.Image = ((System.Drawing.Image)(resources.GetObject("btForgetAll.Image")));
            this.btForgetAll.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btForgetAll.Name = "btForgetAll";
            this.btForgetAll.Size = new System.Drawing.Size(23, 22);
            this.btForgetAll.Text = "toolStripButton2";
            this.btForgetAll.ToolTipText = "Forget all";
            this.btForgetAll.Click += new System.EventHandler(this.tbForgetAll_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // tsRefresh
            // 
            this.tsRefresh.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsRefresh.Image = ((System.Drawing.Image)(resources.GetObject("tsRefresh.Image")));
            this.tsRefresh.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsRefresh.Name = "tsRefresh";
            this.tsRefresh.Size = new System.Drawing.Size(23, 22);
            this.tsRefresh.Text = "toolStripButton3";
            this.tsRefresh.ToolTipText = "Refresh recognition";
            this.tsRefresh.Click += new System.EventHandler(this.tsRefreshReco_Click);
            // 
            // comboShowVO
            // 
            this.comboShowVO.Items.AddRange(new object[] {
            "Show points",
            "Show spots"});
            this.comboShowVO.Name = "comboShowVO";
            this.comboShowVO.Size = new System.Drawing.Size(121, 25);
            this.comboShowVO.Text = "Show...";
            this.comboShowVO.DropDownClosed += new System.EventHandler(this.comboShowVO_DropDownClosed);
            // 
            // labelRadius
            // 
            this.labelRadius.Name = "labelRadius";
            this.labelRadius.Size = new System.Drawing.Size(67, 22);
            this.labelRadius.Text = "Max Radius";
            // 
            // txRadius
            // 
            this.txRadius.Name = "txRadius";
            this.txRadius.Size = new System.Drawing.Size(30, 25);
            this.txRadius.Text = "5";
            this.txRadius.TextChanged += new System.EventHandler(this.txRadius_TextChanged);
            // 
            // toolStripButton1
            // 
            this.toolStripButton1.Name = "toolStripButton1";
            this.toolStripButton1.Size = new System.Drawing.Size(23, 23);
            // 
            // panelViewPort
            // 
            this.panelViewPort.AutoScroll = true;
            this.panelViewPort.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.panelViewPort.BackColor = System.Drawing.SystemColors.AppWorkspace;
            this.panelViewPort.Controls.Add(this.picViewPort);
            this.panelViewPort.Location = new System.Drawing.Point(307, 29);
            this.panelViewPort.Name = "panelViewPort";
            this.panelViewPort.Size = new System.Drawing.Size(640, 661);
            this.panelViewPort.TabIndex = 65;
            this.panelViewPort.Scroll += new System.Windows.Forms.ScrollEventHandler(this.panelViewPort_Scroll);
            // 
            // picViewPort
            // 
            this.picViewPort.BackColor = System.Drawing.SystemColors.GradientActiveCaption;
            this.picViewPort.Location = new System.Drawing.Point(0, 0);
            this.picViewPort.Name = "picViewPort";
            this.picViewPort.Size = new System.Drawing.Size(227, 252);
            this.picViewPort.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.picViewPort.TabIndex = 0;
            this.picViewPort.TabStop = false;
            this.picViewPort.MouseMove += new System.Windows.Forms.MouseEventHandler(this.picViewPort_MouseMove);
            this.picViewPort.MouseClick += new System.Windows.Forms.MouseEventHandler(this.picViewPort_MouseClick);
            this.picViewPort.Paint += new System.Windows.Forms.PaintEventHandler(this.picViewPort_Paint);
            // 
            // btExportVO
            // 
            this.btExportVO.Location = new System.Drawing.Point(20, 335);
            this.btExportVO.Name = "btExportVO";
            this.btExportVO.Size = new System.Drawing.Size(75, 23);
            this.btExportVO.TabIndex = 22;
            this.btExportVO.Text = "Export VO";
            this.btExportVO.UseVisualStyleBackColor = true;
            this.btExportVO.Visible = false;
            this.btExportVO.Click += new System.EventHandler(this.btExportVO_Click);
            // 
            // lblCatReco
            // 
            this.lblCatReco.AutoSize = true;
            this.lblCatReco.Location = new System.Drawing.Point(254, 372);
            this.lblCatReco.Name = "lblCatReco";
            this.lblCatReco.Size = new System.Drawing.Size(37, 13);
            this.lblCatReco.TabIndex = 20;
            this.lblCatReco.Text = "reco...";
            // 
            // pictROI
            // 
            this.pictROI.BackColor = System.Drawing.SystemColors.GradientActiveCaption;
            this.pictROI.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pictROI.Location = new System.Drawing.Point(248, 321);
            this.pictROI.Name = "pictROI";
            this.pictROI.Size = new System.Drawing.Size(48, 48);
            this.pictROI.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictROI.TabIndex = 6;
            this.pictROI.TabStop = false;
            // 
            // gvImageReport
            // 
            this.gvImageReport.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.gvImageReport.Location = new System.Drawing.Point(20, 449);
            this.gvImageReport.Name = "gvImageReport";
            this.gvImageReport.Size = new System.Drawing.Size(267, 241);
            this.gvImageReport.TabIndex = 70;
            this.gvImageReport.Title = "Report";
            this.gvImageReport.SelectedRowChanged += new GridReport.GVGridView.gvRowEventHandler(this.gvImageReport_SelectedRowChanged);
            // 
            // btCount
            // 
            this.btCount.Location = new System.Drawing.Point(116, 420);
            this.btCount.Name = "btCount";
            this.btCount.Size = new System.Drawing.Size(75, 23);
            this.btCount.TabIndex = 88;
            this.btCount.Text = "Count only";
            this.btCount.UseVisualStyleBackColor = true;
            this.btCount.Click += new System.EventHandler(this.btCount_Click);
            // 
            // btScanCount
            // 
            this.btScanCount.Location = new System.Drawing.Point(201, 420);
            this.btScanCount.Name = "btScanCount";
            this.btScanCount.Size = new System.Drawing.Size(86, 23);
            this.btScanCount.TabIndex = 87;
            this.btScanCount.Text = "Scan + Count";
            this.btScanCount.UseVisualStyleBackColor = true;
            this.btScanCount.Click += new System.EventHandler(this.btScanCount_Click);
            // 
            // btScan
            // 
            this.btScan.Location = new System.Drawing.Point(20, 420);
            this.btScan.Name = "btScan";
            this.btScan.Size = new System.Drawing.Size(86, 23);
            this.btScan.TabIndex = 86;
            this.btScan.Text = "Scan Only";
            this.btScan.UseVisualStyleBackColor = true;
            this.btScan.Click += new System.EventHandler(this.btScan_Click);
            // 
            // comboDPI
            // 
            this.comboDPI.FormattingEnabled = true;
            this.comboDPI.Location = new System.Drawing.Point(20, 391);
            this.comboDPI.Name = "comboDPI";
            this.comboDPI.Size = new System.Drawing.Size(151, 21);
            this.comboDPI.TabIndex = 80;
            this.comboDPI.Text = "Particle size";
            this.comboDPI.SelectedIndexChanged += new System.EventHandler(this.comboDPI_SelectedIndexChanged);
            // 
            // labelScanInfo
            // 
            this.labelScanInfo.AutoSize = true;
            this.labelScanInfo.Location = new System.Drawing.Point(177, 394);
            this.labelScanInfo.Name = "labelScanInfo";
            this.labelScanInfo.Size = new System.Drawing.Size(76, 13);
            this.labelScanInfo.TabIndex = 73;
            this.labelScanInfo.Text = "pixel resolution";
            this.labelScanInfo.Visible = false;
            // 
            // btSaveImage
            // 
            this.btSaveImage.Location = new System.Drawing.Point(158, 39);
            this.btSaveImage.Name = "btSaveImage";
            this.btSaveImage.Size = new System.Drawing.Size(86, 23);
            this.btSaveImage.TabIndex = 72;
            this.btSaveImage.Text = "Save image";
            this.btSaveImage.UseVisualStyleBackColor = true;
            this.btSaveImage.Click += new System.EventHandler(this.btSaveImage_Click);
            // 
            // comboPrj
            // 
            this.comboPrj.FormattingEnabled = true;
            this.comboPrj.Location = new System.Drawing.Point(20, 364);
            this.comboPrj.Name = "comboPrj";
            this.comboPrj.Size = new System.Drawing.Size(151, 21);
            this.comboPrj.TabIndex = 71;
            this.comboPrj.Text = "Select colors";
            this.comboPrj.DropDownClosed += new System.EventHandler(this.comboPrj_DropDownClosed);
            // 
            // btLoadImage
            // 
            this.btLoadImage.Location = new System.Drawing.Point(55, 39);
            this.btLoadImage.Name = "btLoadImage";
            this.btLoadImage.Size = new System.Drawing.Size(86, 23);
            this.btLoadImage.TabIndex = 73;
            this.btLoadImage.Text = "Load image";
            this.btLoadImage.UseVisualStyleBackColor = true;
            this.btLoadImage.Click += new System.EventHandler(this.btLoadImage_Click);
            // 
            // FrMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1008, 723);
            this.Controls.Add(this.gvImageReport);
            this.Controls.Add(this.btExportVO);
            this.Controls.Add(this.btCount);
            this.Controls.Add(this.btLoadImage);
            this.Controls.Add(this.btScanCount);
            this.Controls.Add(this.lblCatReco);
            this.Controls.Add(this.btScan);
            this.Controls.Add(this.comboPrj);
            this.Controls.Add(this.comboDPI);
            this.Controls.Add(this.labelScanInfo);
            this.Controls.Add(this.pictROI);
            this.Controls.Add(this.panelViewPort);
            this.Controls.Add(this.tsControls);
            this.Controls.Add(this.btSaveImage);
            this.Controls.Add(this.picSource);
            this.Controls.Add(this.menuMain);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuMain;
            this.MaximizeBox = false;
            this.Name = "FrMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Color Spot Counting";
            this.Load += new System.EventHandler(this.FrMain_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FrMain_FormClosing);
            this.menuMain.ResumeLayout(false);
            this.menuMain.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picSource)).EndInit();
            this.tsControls.ResumeLayout(false);
            this.tsControls.PerformLayout();
            this.panelViewPort.ResumeLayout(false);
            this.panelViewPort.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picViewPort)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictROI)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        private System.Windows.Forms.MenuStrip menuMain;
        private System.Windows.Forms.ToolStripMenuItem fileMenuItem;
        private System.Windows.Forms.ToolStripMenuItem MenuNewPrj;
        private System.Windows.Forms.ToolStripMenuItem MenuLoadPrj;
        private System.Windows.Forms.ToolStripMenuItem MenuSavePrj;
        private System.Windows.Forms.OpenFileDialog openFD;
        private System.Windows.Forms.SaveFileDialog saveFD;
        private System.Windows.Forms.ToolStripMenuItem MenuExit;
        private System.Windows.Forms.PictureBox picSource;
        private System.Windows.Forms.ToolStrip tsControls;
        private System.Windows.Forms.ToolStripButton toolStripButton1;
        private System.Windows.Forms.ToolStripButton btLearn;
        private System.Windows.Forms.ToolStripButton btForget;
        private System.Windows.Forms.ToolStripButton btUndo;
        private System.Windows.Forms.ToolStripButton btForgetAll;
        private System.Windows.Forms.ToolStripComboBox tsCatList;
        private System.Windows.Forms.Panel panelViewPort;
        private System.Windows.Forms.PictureBox picViewPort;
        private System.Windows.Forms.ToolStripLabel toolStripLabel2;
        private System.Windows.Forms.ToolStripButton tsRefresh;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem MenuSaveAsPrj;
        private System.Windows.Forms.PictureBox pictROI;
        private GridReport.GVGridView gvImageReport;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripLabel toolStripLabel1;
        private System.Windows.Forms.ToolStripTextBox txNcount;
        private System.Windows.Forms.ToolStripMenuItem ViewMenuItem;
        private System.Windows.Forms.ToolStripMenuItem menuColorSettings;
        private System.Windows.Forms.Label lblCatReco;
        private System.Windows.Forms.ToolStripMenuItem menuViewKn;
        private System.Windows.Forms.Button btSaveImage;
        private System.Windows.Forms.Label labelScanInfo;        
        private System.Windows.Forms.ComboBox comboPrj;
        private System.Windows.Forms.ComboBox comboDPI;
        private System.Windows.Forms.Button btExportVO;
        private System.Windows.Forms.Button btCount;
        private System.Windows.Forms.Button btScanCount;
        private System.Windows.Forms.Button btScan;
        private System.Windows.Forms.ToolStripMenuItem menuScannerSettings;
        private System.Windows.Forms.Button btLoadImage;
        private System.Windows.Forms.ToolStripComboBox comboShowVO;
        private System.Windows.Forms.ToolStripLabel labelRadius;
        private System.Windows.Forms.ToolStripTextBox txRadius;


    }
}
