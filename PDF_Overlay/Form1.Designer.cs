namespace PDF_Overlay
{
    partial class Form1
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

        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.splitContainerTop = new System.Windows.Forms.SplitContainer();
            this.pnlUserInfo = new System.Windows.Forms.Panel();
            this.btnUpdate = new System.Windows.Forms.Button();
            this.btnHomepage = new System.Windows.Forms.Button();
            this.lblUserId = new System.Windows.Forms.Label();
            this.lblPoint = new System.Windows.Forms.Label();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.panelBase = new System.Windows.Forms.Panel();
            this.lblBase = new System.Windows.Forms.Label();
            this.grpOverlays = new System.Windows.Forms.GroupBox();
            this.dgvOverlays = new System.Windows.Forms.DataGridView();
            this.colFileName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colTwoUpPerFile = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.colStartPage = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colOverlayPageCount = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colBasePagesNeeded = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.pnlOffset = new System.Windows.Forms.Panel();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.chkRatio = new System.Windows.Forms.CheckBox();
            this.chkDrawLine = new System.Windows.Forms.CheckBox();
            this.lblNupGap = new System.Windows.Forms.Label();
            this.nudNupGap = new System.Windows.Forms.NumericUpDown();
            this.lblNupRight = new System.Windows.Forms.Label();
            this.nudNupMarginRight = new System.Windows.Forms.NumericUpDown();
            this.lblNupLeft = new System.Windows.Forms.Label();
            this.nudNupMarginLeft = new System.Windows.Forms.NumericUpDown();
            this.lblNupBottom = new System.Windows.Forms.Label();
            this.nudNupMarginBottom = new System.Windows.Forms.NumericUpDown();
            this.lblNupTop = new System.Windows.Forms.Label();
            this.nudNupMarginTop = new System.Windows.Forms.NumericUpDown();
            this.lblOffsetTitle = new System.Windows.Forms.Label();
            this.lblOffsetUnit = new System.Windows.Forms.Label();
            this.nudOffsetHorizontal = new System.Windows.Forms.NumericUpDown();
            this.lblOffsetHorizontal = new System.Windows.Forms.Label();
            this.nudOffsetVertical = new System.Windows.Forms.NumericUpDown();
            this.lblOffsetVertical = new System.Windows.Forms.Label();
            this.lblAnchor = new System.Windows.Forms.Label();
            this.cmbAnchor = new System.Windows.Forms.ComboBox();
            this.lblScale = new System.Windows.Forms.Label();
            this.nudScalePercent = new System.Windows.Forms.NumericUpDown();
            this.pnlBottom = new System.Windows.Forms.Panel();
            this.btn_calcBlankPage = new System.Windows.Forms.Button();
            this.pnlProgressFiles = new System.Windows.Forms.Panel();
            this.prgOverlayFiles = new System.Windows.Forms.ProgressBar();
            this.lblPrgFiles = new System.Windows.Forms.Label();
            this.pnlProgressPages = new System.Windows.Forms.Panel();
            this.prgOverlayPages = new System.Windows.Forms.ProgressBar();
            this.lblPrgPages = new System.Windows.Forms.Label();
            this.btnPreview = new System.Windows.Forms.Button();
            this.btnMerge = new System.Windows.Forms.Button();
            this.btnMoveDown = new System.Windows.Forms.Button();
            this.btnMoveUp = new System.Windows.Forms.Button();
            this.chkFileOpen = new System.Windows.Forms.CheckBox();
            this.btnReset = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerTop)).BeginInit();
            this.splitContainerTop.Panel1.SuspendLayout();
            this.splitContainerTop.Panel2.SuspendLayout();
            this.splitContainerTop.SuspendLayout();
            this.pnlUserInfo.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.panelBase.SuspendLayout();
            this.grpOverlays.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvOverlays)).BeginInit();
            this.pnlOffset.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudNupGap)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudNupMarginRight)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudNupMarginLeft)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudNupMarginBottom)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudNupMarginTop)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudOffsetHorizontal)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudOffsetVertical)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudScalePercent)).BeginInit();
            this.pnlBottom.SuspendLayout();
            this.pnlProgressFiles.SuspendLayout();
            this.pnlProgressPages.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainerTop
            // 
            this.splitContainerTop.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainerTop.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainerTop.IsSplitterFixed = true;
            this.splitContainerTop.Location = new System.Drawing.Point(0, 0);
            this.splitContainerTop.Name = "splitContainerTop";
            this.splitContainerTop.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitContainerTop.Panel1.Controls.Add(this.pnlUserInfo);
            this.splitContainerTop.Panel2.Controls.Add(this.splitContainer1);
            this.splitContainerTop.Size = new System.Drawing.Size(650, 685);
            this.splitContainerTop.SplitterDistance = 60;
            this.splitContainerTop.TabIndex = 0;
            // 
            // pnlUserInfo
            // 
            this.pnlUserInfo.BackColor = System.Drawing.Color.LightSteelBlue;
            this.pnlUserInfo.Controls.Add(this.btnReset);
            this.pnlUserInfo.Controls.Add(this.btnUpdate);
            this.pnlUserInfo.Controls.Add(this.btnHomepage);
            this.pnlUserInfo.Controls.Add(this.lblUserId);
            this.pnlUserInfo.Controls.Add(this.lblPoint);
            this.pnlUserInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlUserInfo.Location = new System.Drawing.Point(0, 0);
            this.pnlUserInfo.Name = "pnlUserInfo";
            this.pnlUserInfo.Size = new System.Drawing.Size(650, 60);
            this.pnlUserInfo.TabIndex = 0;
            // 
            // btnUpdate
            // 
            this.btnUpdate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnUpdate.Location = new System.Drawing.Point(482, 12);
            this.btnUpdate.Name = "btnUpdate";
            this.btnUpdate.Size = new System.Drawing.Size(75, 38);
            this.btnUpdate.TabIndex = 8;
            this.btnUpdate.Text = "업데이트";
            this.btnUpdate.UseVisualStyleBackColor = true;
            this.btnUpdate.Click += new System.EventHandler(this.btnUpdate_Click);
            // 
            // btnHomepage
            // 
            this.btnHomepage.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnHomepage.BackColor = System.Drawing.Color.Aqua;
            this.btnHomepage.Location = new System.Drawing.Point(563, 12);
            this.btnHomepage.Name = "btnHomepage";
            this.btnHomepage.Size = new System.Drawing.Size(75, 38);
            this.btnHomepage.TabIndex = 7;
            this.btnHomepage.Text = "홈페이지";
            this.btnHomepage.UseVisualStyleBackColor = false;
            this.btnHomepage.Click += new System.EventHandler(this.btnHomepage_Click);
            // 
            // lblUserId
            // 
            this.lblUserId.AutoSize = true;
            this.lblUserId.Font = new System.Drawing.Font("맑은 고딕", 9F, System.Drawing.FontStyle.Bold);
            this.lblUserId.Location = new System.Drawing.Point(12, 14);
            this.lblUserId.Name = "lblUserId";
            this.lblUserId.Size = new System.Drawing.Size(32, 15);
            this.lblUserId.TabIndex = 4;
            this.lblUserId.Text = "ID: -";
            // 
            // lblPoint
            // 
            this.lblPoint.AutoSize = true;
            this.lblPoint.Font = new System.Drawing.Font("맑은 고딕", 9F, System.Drawing.FontStyle.Bold);
            this.lblPoint.Location = new System.Drawing.Point(9, 34);
            this.lblPoint.Name = "lblPoint";
            this.lblPoint.Size = new System.Drawing.Size(55, 15);
            this.lblPoint.TabIndex = 5;
            this.lblPoint.Text = "포인트: -";
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitContainer1.Panel1.Controls.Add(this.panelBase);
            this.splitContainer1.Panel1MinSize = 80;
            this.splitContainer1.Panel2.Controls.Add(this.grpOverlays);
            this.splitContainer1.Panel2.Controls.Add(this.pnlOffset);
            this.splitContainer1.Panel2.Controls.Add(this.pnlBottom);
            this.splitContainer1.Panel2MinSize = 150;
            this.splitContainer1.Size = new System.Drawing.Size(650, 621);
            this.splitContainer1.SplitterDistance = 80;
            this.splitContainer1.TabIndex = 0;
            // 
            // panelBase
            // 
            this.panelBase.AllowDrop = true;
            this.panelBase.BackColor = System.Drawing.SystemColors.ControlLight;
            this.panelBase.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelBase.Controls.Add(this.lblBase);
            this.panelBase.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelBase.Location = new System.Drawing.Point(0, 0);
            this.panelBase.Name = "panelBase";
            this.panelBase.Size = new System.Drawing.Size(650, 80);
            this.panelBase.TabIndex = 0;
            this.panelBase.DragDrop += new System.Windows.Forms.DragEventHandler(this.PanelBase_DragDrop);
            this.panelBase.DragEnter += new System.Windows.Forms.DragEventHandler(this.PanelBase_DragEnter);
            // 
            // lblBase
            // 
            this.lblBase.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblBase.Font = new System.Drawing.Font("맑은 고딕", 10F);
            this.lblBase.ForeColor = System.Drawing.SystemColors.GrayText;
            this.lblBase.Location = new System.Drawing.Point(0, 0);
            this.lblBase.Name = "lblBase";
            this.lblBase.Size = new System.Drawing.Size(648, 78);
            this.lblBase.TabIndex = 0;
            this.lblBase.Text = "아래쪽 PDF (베이스)\r\n\r\n여기에 PDF 파일을\r\n드래그하여 놓으세요";
            this.lblBase.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // grpOverlays
            // 
            this.grpOverlays.AllowDrop = true;
            this.grpOverlays.Controls.Add(this.dgvOverlays);
            this.grpOverlays.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grpOverlays.Font = new System.Drawing.Font("맑은 고딕", 9F);
            this.grpOverlays.Location = new System.Drawing.Point(0, 149);
            this.grpOverlays.Name = "grpOverlays";
            this.grpOverlays.Padding = new System.Windows.Forms.Padding(6);
            this.grpOverlays.Size = new System.Drawing.Size(650, 267);
            this.grpOverlays.TabIndex = 0;
            this.grpOverlays.TabStop = false;
            this.grpOverlays.Text = "오버레이할 파일 (여기에 드래그하여 추가)";
            this.grpOverlays.DragDrop += new System.Windows.Forms.DragEventHandler(this.GrpOverlays_DragDrop);
            this.grpOverlays.DragEnter += new System.Windows.Forms.DragEventHandler(this.GrpOverlays_DragEnter);
            // 
            // dgvOverlays
            // 
            this.dgvOverlays.AllowDrop = true;
            this.dgvOverlays.AllowUserToAddRows = false;
            this.dgvOverlays.AllowUserToDeleteRows = false;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("맑은 고딕", 9F);
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dgvOverlays.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.dgvOverlays.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvOverlays.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colFileName,
            this.colTwoUpPerFile,
            this.colStartPage,
            this.colOverlayPageCount,
            this.colBasePagesNeeded});
            this.dgvOverlays.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvOverlays.Location = new System.Drawing.Point(6, 22);
            this.dgvOverlays.Name = "dgvOverlays";
            this.dgvOverlays.RowHeadersWidth = 30;
            this.dgvOverlays.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvOverlays.Size = new System.Drawing.Size(638, 239);
            this.dgvOverlays.TabIndex = 0;
            this.dgvOverlays.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.DgvOverlays_CellEndEdit);
            this.dgvOverlays.ColumnHeaderMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.DgvOverlays_CellMouseClick);
            this.dgvOverlays.CellPainting += new System.Windows.Forms.DataGridViewCellPaintingEventHandler(this.DgvOverlays_CellPainting);
            this.dgvOverlays.CurrentCellDirtyStateChanged += new System.EventHandler(this.DgvOverlays_CurrentCellDirtyStateChanged);
            this.dgvOverlays.SelectionChanged += new System.EventHandler(this.DgvOverlays_SelectionChanged);
            this.dgvOverlays.DragDrop += new System.Windows.Forms.DragEventHandler(this.GrpOverlays_DragDrop);
            this.dgvOverlays.DragEnter += new System.Windows.Forms.DragEventHandler(this.GrpOverlays_DragEnter);
            this.dgvOverlays.KeyDown += new System.Windows.Forms.KeyEventHandler(this.DgvOverlays_KeyDown);
            // 
            // colFileName
            // 
            this.colFileName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.colFileName.FillWeight = 55F;
            this.colFileName.HeaderText = "파일명";
            this.colFileName.MinimumWidth = 120;
            this.colFileName.Name = "colFileName";
            this.colFileName.ReadOnly = true;
            // 
            // colTwoUpPerFile
            // 
            this.colTwoUpPerFile.FalseValue = false;
            this.colTwoUpPerFile.HeaderText = "모아찍기";
            this.colTwoUpPerFile.MinimumWidth = 100;
            this.colTwoUpPerFile.Name = "colTwoUpPerFile";
            this.colTwoUpPerFile.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.colTwoUpPerFile.ToolTipText = "모아찍기(상·하 2단): 행마다 적용. 헤더 체크 또는 제목 글자 영역을 누르면 전체 선택/해제합니다.";
            this.colTwoUpPerFile.TrueValue = true;
            // 
            // colStartPage
            // 
            this.colStartPage.HeaderText = "시작페이지";
            this.colStartPage.MinimumWidth = 100;
            this.colStartPage.Name = "colStartPage";
            this.colStartPage.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            // 
            // colOverlayPageCount
            // 
            this.colOverlayPageCount.HeaderText = "페이지 수";
            this.colOverlayPageCount.MinimumWidth = 88;
            this.colOverlayPageCount.Name = "colOverlayPageCount";
            this.colOverlayPageCount.ReadOnly = true;
            this.colOverlayPageCount.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.colOverlayPageCount.Width = 88;
            // 
            // colBasePagesNeeded
            // 
            this.colBasePagesNeeded.HeaderText = "베이스 필요";
            this.colBasePagesNeeded.MinimumWidth = 100;
            this.colBasePagesNeeded.Name = "colBasePagesNeeded";
            this.colBasePagesNeeded.ReadOnly = true;
            this.colBasePagesNeeded.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.colBasePagesNeeded.ToolTipText = "해당 행에서 두쪽 모아찍기를 켠 경우 페이지 수÷2(올림), 끈 경우 페이지 수와 같습니다.";
            // 
            // pnlOffset
            // 
            this.pnlOffset.BackColor = System.Drawing.Color.OldLace;
            this.pnlOffset.Controls.Add(this.label2);
            this.pnlOffset.Controls.Add(this.label1);
            this.pnlOffset.Controls.Add(this.panel1);
            this.pnlOffset.Controls.Add(this.chkRatio);
            this.pnlOffset.Controls.Add(this.chkDrawLine);
            this.pnlOffset.Controls.Add(this.lblNupGap);
            this.pnlOffset.Controls.Add(this.nudNupGap);
            this.pnlOffset.Controls.Add(this.lblNupRight);
            this.pnlOffset.Controls.Add(this.nudNupMarginRight);
            this.pnlOffset.Controls.Add(this.lblNupLeft);
            this.pnlOffset.Controls.Add(this.nudNupMarginLeft);
            this.pnlOffset.Controls.Add(this.lblNupBottom);
            this.pnlOffset.Controls.Add(this.nudNupMarginBottom);
            this.pnlOffset.Controls.Add(this.lblNupTop);
            this.pnlOffset.Controls.Add(this.nudNupMarginTop);
            this.pnlOffset.Controls.Add(this.lblOffsetTitle);
            this.pnlOffset.Controls.Add(this.lblOffsetUnit);
            this.pnlOffset.Controls.Add(this.nudOffsetHorizontal);
            this.pnlOffset.Controls.Add(this.lblOffsetHorizontal);
            this.pnlOffset.Controls.Add(this.nudOffsetVertical);
            this.pnlOffset.Controls.Add(this.lblOffsetVertical);
            this.pnlOffset.Controls.Add(this.lblAnchor);
            this.pnlOffset.Controls.Add(this.cmbAnchor);
            this.pnlOffset.Controls.Add(this.lblScale);
            this.pnlOffset.Controls.Add(this.nudScalePercent);
            this.pnlOffset.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlOffset.Location = new System.Drawing.Point(0, 0);
            this.pnlOffset.Name = "pnlOffset";
            this.pnlOffset.Size = new System.Drawing.Size(650, 149);
            this.pnlOffset.TabIndex = 2;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.ForeColor = System.Drawing.Color.Blue;
            this.label2.Location = new System.Drawing.Point(112, 9);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(405, 15);
            this.label2.TabIndex = 29;
            this.label2.Text = "선택 파일의 설정값이 표시됩니다. (파일마다 설정을 달리 할 수 있습니다.)";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(457, 93);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(103, 45);
            this.label1.TabIndex = 28;
            this.label1.Text = "이동 값 방향 안내\r\n-값: ↑/←\r\n+값:↓/→";
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.Black;
            this.panel1.Location = new System.Drawing.Point(108, 79);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(530, 1);
            this.panel1.TabIndex = 27;
            // 
            // chkRatio
            // 
            this.chkRatio.AutoSize = true;
            this.chkRatio.Location = new System.Drawing.Point(461, 33);
            this.chkRatio.Name = "chkRatio";
            this.chkRatio.Size = new System.Drawing.Size(62, 19);
            this.chkRatio.TabIndex = 26;
            this.chkRatio.Text = "정비율";
            this.chkRatio.UseVisualStyleBackColor = true;
            // 
            // chkDrawLine
            // 
            this.chkDrawLine.AutoSize = true;
            this.chkDrawLine.Location = new System.Drawing.Point(461, 54);
            this.chkDrawLine.Name = "chkDrawLine";
            this.chkDrawLine.Size = new System.Drawing.Size(163, 19);
            this.chkDrawLine.TabIndex = 25;
            this.chkDrawLine.Text = "테두리 선(0.3 point 고정)";
            this.chkDrawLine.UseVisualStyleBackColor = true;
            // 
            // lblNupGap
            // 
            this.lblNupGap.AutoSize = true;
            this.lblNupGap.Location = new System.Drawing.Point(388, 32);
            this.lblNupGap.Name = "lblNupGap";
            this.lblNupGap.Size = new System.Drawing.Size(31, 15);
            this.lblNupGap.TabIndex = 23;
            this.lblNupGap.Text = "간격";
            // 
            // nudNupGap
            // 
            this.nudNupGap.Location = new System.Drawing.Point(391, 50);
            this.nudNupGap.Maximum = new decimal(new int[] { 500, 0, 0, 0 });
            this.nudNupGap.Name = "nudNupGap";
            this.nudNupGap.Size = new System.Drawing.Size(52, 23);
            this.nudNupGap.TabIndex = 24;
            this.nudNupGap.Value = new decimal(new int[] { 5, 0, 0, 0 });
            // 
            // lblNupRight
            // 
            this.lblNupRight.AutoSize = true;
            this.lblNupRight.Location = new System.Drawing.Point(310, 32);
            this.lblNupRight.Name = "lblNupRight";
            this.lblNupRight.Size = new System.Drawing.Size(71, 15);
            this.lblNupRight.TabIndex = 21;
            this.lblNupRight.Text = "오른쪽 여백";
            // 
            // nudNupMarginRight
            // 
            this.nudNupMarginRight.Location = new System.Drawing.Point(313, 50);
            this.nudNupMarginRight.Maximum = new decimal(new int[] { 500, 0, 0, 0 });
            this.nudNupMarginRight.Name = "nudNupMarginRight";
            this.nudNupMarginRight.Size = new System.Drawing.Size(52, 23);
            this.nudNupMarginRight.TabIndex = 22;
            this.nudNupMarginRight.Value = new decimal(new int[] { 20, 0, 0, 0 });
            // 
            // lblNupLeft
            // 
            this.lblNupLeft.AutoSize = true;
            this.lblNupLeft.Location = new System.Drawing.Point(244, 32);
            this.lblNupLeft.Name = "lblNupLeft";
            this.lblNupLeft.Size = new System.Drawing.Size(59, 15);
            this.lblNupLeft.TabIndex = 19;
            this.lblNupLeft.Text = "왼쪽 여백";
            // 
            // nudNupMarginLeft
            // 
            this.nudNupMarginLeft.Location = new System.Drawing.Point(247, 50);
            this.nudNupMarginLeft.Maximum = new decimal(new int[] { 500, 0, 0, 0 });
            this.nudNupMarginLeft.Name = "nudNupMarginLeft";
            this.nudNupMarginLeft.Size = new System.Drawing.Size(52, 23);
            this.nudNupMarginLeft.TabIndex = 20;
            this.nudNupMarginLeft.Value = new decimal(new int[] { 20, 0, 0, 0 });
            // 
            // lblNupBottom
            // 
            this.lblNupBottom.AutoSize = true;
            this.lblNupBottom.Location = new System.Drawing.Point(178, 32);
            this.lblNupBottom.Name = "lblNupBottom";
            this.lblNupBottom.Size = new System.Drawing.Size(59, 15);
            this.lblNupBottom.TabIndex = 17;
            this.lblNupBottom.Text = "아래 여백";
            // 
            // nudNupMarginBottom
            // 
            this.nudNupMarginBottom.Location = new System.Drawing.Point(181, 50);
            this.nudNupMarginBottom.Maximum = new decimal(new int[] { 500, 0, 0, 0 });
            this.nudNupMarginBottom.Name = "nudNupMarginBottom";
            this.nudNupMarginBottom.Size = new System.Drawing.Size(52, 23);
            this.nudNupMarginBottom.TabIndex = 18;
            this.nudNupMarginBottom.Value = new decimal(new int[] { 20, 0, 0, 0 });
            // 
            // lblNupTop
            // 
            this.lblNupTop.AutoSize = true;
            this.lblNupTop.Location = new System.Drawing.Point(112, 32);
            this.lblNupTop.Name = "lblNupTop";
            this.lblNupTop.Size = new System.Drawing.Size(59, 15);
            this.lblNupTop.TabIndex = 15;
            this.lblNupTop.Text = "윗쪽 여백";
            // 
            // nudNupMarginTop
            // 
            this.nudNupMarginTop.Location = new System.Drawing.Point(115, 50);
            this.nudNupMarginTop.Maximum = new decimal(new int[] { 500, 0, 0, 0 });
            this.nudNupMarginTop.Name = "nudNupMarginTop";
            this.nudNupMarginTop.Size = new System.Drawing.Size(52, 23);
            this.nudNupMarginTop.TabIndex = 16;
            this.nudNupMarginTop.Value = new decimal(new int[] { 20, 0, 0, 0 });
            // 
            // lblOffsetTitle
            // 
            this.lblOffsetTitle.AutoSize = true;
            this.lblOffsetTitle.Font = new System.Drawing.Font("맑은 고딕", 9F, System.Drawing.FontStyle.Bold);
            this.lblOffsetTitle.Location = new System.Drawing.Point(8, 9);
            this.lblOffsetTitle.Name = "lblOffsetTitle";
            this.lblOffsetTitle.Size = new System.Drawing.Size(83, 15);
            this.lblOffsetTitle.TabIndex = 9;
            this.lblOffsetTitle.Text = "오버레이 설정";
            // 
            // lblOffsetUnit
            // 
            this.lblOffsetUnit.AutoSize = true;
            this.lblOffsetUnit.Location = new System.Drawing.Point(18, 47);
            this.lblOffsetUnit.Name = "lblOffsetUnit";
            this.lblOffsetUnit.Size = new System.Drawing.Size(64, 15);
            this.lblOffsetUnit.TabIndex = 8;
            this.lblOffsetUnit.Text = "단위 : mm";
            // 
            // nudOffsetHorizontal
            // 
            this.nudOffsetHorizontal.DecimalPlaces = 1;
            this.nudOffsetHorizontal.Location = new System.Drawing.Point(372, 118);
            this.nudOffsetHorizontal.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
            this.nudOffsetHorizontal.Minimum = new decimal(new int[] { 1000, 0, 0, -2147483648 });
            this.nudOffsetHorizontal.Name = "nudOffsetHorizontal";
            this.nudOffsetHorizontal.Size = new System.Drawing.Size(70, 23);
            this.nudOffsetHorizontal.TabIndex = 7;
            // 
            // lblOffsetHorizontal
            // 
            this.lblOffsetHorizontal.AutoSize = true;
            this.lblOffsetHorizontal.Location = new System.Drawing.Point(283, 122);
            this.lblOffsetHorizontal.Name = "lblOffsetHorizontal";
            this.lblOffsetHorizontal.Size = new System.Drawing.Size(83, 15);
            this.lblOffsetHorizontal.TabIndex = 6;
            this.lblOffsetHorizontal.Text = "좌/우 이동 값:";
            // 
            // nudOffsetVertical
            // 
            this.nudOffsetVertical.DecimalPlaces = 1;
            this.nudOffsetVertical.Location = new System.Drawing.Point(372, 90);
            this.nudOffsetVertical.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
            this.nudOffsetVertical.Minimum = new decimal(new int[] { 1000, 0, 0, -2147483648 });
            this.nudOffsetVertical.Name = "nudOffsetVertical";
            this.nudOffsetVertical.Size = new System.Drawing.Size(70, 23);
            this.nudOffsetVertical.TabIndex = 5;
            // 
            // lblOffsetVertical
            // 
            this.lblOffsetVertical.AutoSize = true;
            this.lblOffsetVertical.Location = new System.Drawing.Point(283, 93);
            this.lblOffsetVertical.Name = "lblOffsetVertical";
            this.lblOffsetVertical.Size = new System.Drawing.Size(83, 15);
            this.lblOffsetVertical.TabIndex = 4;
            this.lblOffsetVertical.Text = "상/하 이동 값:";
            // 
            // lblAnchor
            // 
            this.lblAnchor.AutoSize = true;
            this.lblAnchor.Location = new System.Drawing.Point(107, 93);
            this.lblAnchor.Name = "lblAnchor";
            this.lblAnchor.Size = new System.Drawing.Size(46, 15);
            this.lblAnchor.TabIndex = 10;
            this.lblAnchor.Text = "기준점:";
            // 
            // cmbAnchor
            // 
            this.cmbAnchor.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbAnchor.FormattingEnabled = true;
            this.cmbAnchor.Items.AddRange(new object[] {
            "좌측 상단",
            "가운데"});
            this.cmbAnchor.Location = new System.Drawing.Point(173, 90);
            this.cmbAnchor.Name = "cmbAnchor";
            this.cmbAnchor.Size = new System.Drawing.Size(80, 23);
            this.cmbAnchor.TabIndex = 11;
            // 
            // lblScale
            // 
            this.lblScale.AutoSize = true;
            this.lblScale.Location = new System.Drawing.Point(107, 122);
            this.lblScale.Name = "lblScale";
            this.lblScale.Size = new System.Drawing.Size(63, 15);
            this.lblScale.TabIndex = 12;
            this.lblScale.Text = "확대/축소:";
            // 
            // nudScalePercent
            // 
            this.nudScalePercent.DecimalPlaces = 1;
            this.nudScalePercent.Location = new System.Drawing.Point(175, 119);
            this.nudScalePercent.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
            this.nudScalePercent.Minimum = new decimal(new int[] { 10, 0, 0, 0 });
            this.nudScalePercent.Name = "nudScalePercent";
            this.nudScalePercent.Size = new System.Drawing.Size(70, 23);
            this.nudScalePercent.TabIndex = 13;
            this.nudScalePercent.Value = new decimal(new int[] { 100, 0, 0, 0 });
            // 
            // pnlBottom
            // 
            this.pnlBottom.Controls.Add(this.btn_calcBlankPage);
            this.pnlBottom.Controls.Add(this.pnlProgressFiles);
            this.pnlBottom.Controls.Add(this.pnlProgressPages);
            this.pnlBottom.Controls.Add(this.btnPreview);
            this.pnlBottom.Controls.Add(this.btnMerge);
            this.pnlBottom.Controls.Add(this.btnMoveDown);
            this.pnlBottom.Controls.Add(this.btnMoveUp);
            this.pnlBottom.Controls.Add(this.chkFileOpen);
            this.pnlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlBottom.Location = new System.Drawing.Point(0, 416);
            this.pnlBottom.Name = "pnlBottom";
            this.pnlBottom.Size = new System.Drawing.Size(650, 121);
            this.pnlBottom.TabIndex = 1;
            // 
            // btn_calcBlankPage
            // 
            this.btn_calcBlankPage.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btn_calcBlankPage.BackColor = System.Drawing.Color.Gold;
            this.btn_calcBlankPage.Location = new System.Drawing.Point(286, 2);
            this.btn_calcBlankPage.Name = "btn_calcBlankPage";
            this.btn_calcBlankPage.Size = new System.Drawing.Size(94, 51);
            this.btn_calcBlankPage.TabIndex = 11;
            this.btn_calcBlankPage.Text = "페이지 계산(&C)";
            this.btn_calcBlankPage.UseVisualStyleBackColor = false;
            this.btn_calcBlankPage.Click += new System.EventHandler(this.Btn_calcBlankPage_Click);
            // 
            // pnlProgressFiles
            // 
            this.pnlProgressFiles.Controls.Add(this.prgOverlayFiles);
            this.pnlProgressFiles.Controls.Add(this.lblPrgFiles);
            this.pnlProgressFiles.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlProgressFiles.Location = new System.Drawing.Point(0, 85);
            this.pnlProgressFiles.Name = "pnlProgressFiles";
            this.pnlProgressFiles.Size = new System.Drawing.Size(650, 18);
            this.pnlProgressFiles.TabIndex = 8;
            // 
            // prgOverlayFiles
            // 
            this.prgOverlayFiles.Dock = System.Windows.Forms.DockStyle.Fill;
            this.prgOverlayFiles.Location = new System.Drawing.Point(115, 0);
            this.prgOverlayFiles.Name = "prgOverlayFiles";
            this.prgOverlayFiles.Size = new System.Drawing.Size(535, 18);
            this.prgOverlayFiles.TabIndex = 5;
            // 
            // lblPrgFiles
            // 
            this.lblPrgFiles.Dock = System.Windows.Forms.DockStyle.Left;
            this.lblPrgFiles.Location = new System.Drawing.Point(0, 0);
            this.lblPrgFiles.Name = "lblPrgFiles";
            this.lblPrgFiles.Padding = new System.Windows.Forms.Padding(6, 0, 0, 0);
            this.lblPrgFiles.Size = new System.Drawing.Size(115, 18);
            this.lblPrgFiles.TabIndex = 4;
            this.lblPrgFiles.Text = "   파일: -";
            this.lblPrgFiles.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // pnlProgressPages
            // 
            this.pnlProgressPages.Controls.Add(this.prgOverlayPages);
            this.pnlProgressPages.Controls.Add(this.lblPrgPages);
            this.pnlProgressPages.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlProgressPages.Location = new System.Drawing.Point(0, 103);
            this.pnlProgressPages.Name = "pnlProgressPages";
            this.pnlProgressPages.Size = new System.Drawing.Size(650, 18);
            this.pnlProgressPages.TabIndex = 9;
            // 
            // prgOverlayPages
            // 
            this.prgOverlayPages.Dock = System.Windows.Forms.DockStyle.Fill;
            this.prgOverlayPages.Location = new System.Drawing.Point(115, 0);
            this.prgOverlayPages.Name = "prgOverlayPages";
            this.prgOverlayPages.Size = new System.Drawing.Size(535, 18);
            this.prgOverlayPages.TabIndex = 7;
            // 
            // lblPrgPages
            // 
            this.lblPrgPages.Dock = System.Windows.Forms.DockStyle.Left;
            this.lblPrgPages.Location = new System.Drawing.Point(0, 0);
            this.lblPrgPages.Name = "lblPrgPages";
            this.lblPrgPages.Padding = new System.Windows.Forms.Padding(6, 0, 0, 0);
            this.lblPrgPages.Size = new System.Drawing.Size(115, 18);
            this.lblPrgPages.TabIndex = 6;
            this.lblPrgPages.Text = "페이지: -";
            this.lblPrgPages.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // btnPreview
            // 
            this.btnPreview.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnPreview.BackColor = System.Drawing.Color.LightSkyBlue;
            this.btnPreview.Font = new System.Drawing.Font("맑은 고딕", 10F);
            this.btnPreview.Location = new System.Drawing.Point(398, 2);
            this.btnPreview.Name = "btnPreview";
            this.btnPreview.Size = new System.Drawing.Size(117, 55);
            this.btnPreview.TabIndex = 4;
            this.btnPreview.Text = "미리보기(&P)";
            this.btnPreview.UseVisualStyleBackColor = false;
            this.btnPreview.Click += new System.EventHandler(this.BtnPreview_Click);
            // 
            // btnMerge
            // 
            this.btnMerge.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnMerge.BackColor = System.Drawing.Color.PaleGreen;
            this.btnMerge.Enabled = false;
            this.btnMerge.Font = new System.Drawing.Font("맑은 고딕", 10F);
            this.btnMerge.Location = new System.Drawing.Point(521, 2);
            this.btnMerge.Name = "btnMerge";
            this.btnMerge.Size = new System.Drawing.Size(117, 55);
            this.btnMerge.TabIndex = 2;
            this.btnMerge.Text = "PDF 오버레이 진행(&A)";
            this.btnMerge.UseVisualStyleBackColor = false;
            this.btnMerge.Click += new System.EventHandler(this.BtnMerge_Click);
            // 
            // btnMoveDown
            // 
            this.btnMoveDown.Font = new System.Drawing.Font("맑은 고딕", 9F);
            this.btnMoveDown.Location = new System.Drawing.Point(91, 12);
            this.btnMoveDown.Name = "btnMoveDown";
            this.btnMoveDown.Size = new System.Drawing.Size(70, 32);
            this.btnMoveDown.TabIndex = 1;
            this.btnMoveDown.Text = "▼ 아래로";
            this.btnMoveDown.UseVisualStyleBackColor = true;
            this.btnMoveDown.Click += new System.EventHandler(this.BtnMoveDown_Click);
            // 
            // btnMoveUp
            // 
            this.btnMoveUp.Font = new System.Drawing.Font("맑은 고딕", 9F);
            this.btnMoveUp.Location = new System.Drawing.Point(15, 12);
            this.btnMoveUp.Name = "btnMoveUp";
            this.btnMoveUp.Size = new System.Drawing.Size(70, 32);
            this.btnMoveUp.TabIndex = 0;
            this.btnMoveUp.Text = "▲ 위로";
            this.btnMoveUp.UseVisualStyleBackColor = true;
            this.btnMoveUp.Click += new System.EventHandler(this.BtnMoveUp_Click);
            // 
            // chkFileOpen
            // 
            this.chkFileOpen.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.chkFileOpen.AutoSize = true;
            this.chkFileOpen.Location = new System.Drawing.Point(523, 61);
            this.chkFileOpen.Name = "chkFileOpen";
            this.chkFileOpen.Size = new System.Drawing.Size(120, 19);
            this.chkFileOpen.TabIndex = 10;
            this.chkFileOpen.Text = "완료 후 PDF 열기";
            this.chkFileOpen.UseVisualStyleBackColor = true;
            // 
            // btnReset
            // 
            this.btnReset.Location = new System.Drawing.Point(401, 12);
            this.btnReset.Name = "btnReset";
            this.btnReset.Size = new System.Drawing.Size(75, 36);
            this.btnReset.TabIndex = 9;
            this.btnReset.Text = "초기화";
            this.btnReset.UseVisualStyleBackColor = true;
            this.btnReset.Click += new System.EventHandler(this.btnReset_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(650, 685);
            this.Controls.Add(this.splitContainerTop);
            this.Font = new System.Drawing.Font("맑은 고딕", 9F);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(660, 400);
            this.Name = "Form1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "PDF 오버레이";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.Load += new System.EventHandler(this.Form1_Load);
            this.splitContainerTop.Panel1.ResumeLayout(false);
            this.splitContainerTop.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerTop)).EndInit();
            this.splitContainerTop.ResumeLayout(false);
            this.pnlUserInfo.ResumeLayout(false);
            this.pnlUserInfo.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.panelBase.ResumeLayout(false);
            this.grpOverlays.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvOverlays)).EndInit();
            this.pnlOffset.ResumeLayout(false);
            this.pnlOffset.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudNupGap)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudNupMarginRight)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudNupMarginLeft)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudNupMarginBottom)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudNupMarginTop)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudOffsetHorizontal)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudOffsetVertical)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudScalePercent)).EndInit();
            this.pnlBottom.ResumeLayout(false);
            this.pnlBottom.PerformLayout();
            this.pnlProgressFiles.ResumeLayout(false);
            this.pnlProgressPages.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.SplitContainer splitContainerTop;
        private System.Windows.Forms.Panel pnlUserInfo;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.Panel panelBase;
        private System.Windows.Forms.Label lblBase;
        private System.Windows.Forms.Panel pnlBottom;
        private System.Windows.Forms.Panel pnlProgressFiles;
        private System.Windows.Forms.Panel pnlProgressPages;
        private System.Windows.Forms.ProgressBar prgOverlayPages;
        private System.Windows.Forms.Label lblPrgPages;
        private System.Windows.Forms.Label lblPrgFiles;
        private System.Windows.Forms.Button btnPreview;
        private System.Windows.Forms.Label lblPoint;
        private System.Windows.Forms.Label lblUserId;
        private System.Windows.Forms.Button btnMerge;
        private System.Windows.Forms.CheckBox chkFileOpen;
        private System.Windows.Forms.Button btnMoveDown;
        private System.Windows.Forms.Button btnMoveUp;
        private System.Windows.Forms.GroupBox grpOverlays;
        private System.Windows.Forms.DataGridView dgvOverlays;
        private System.Windows.Forms.DataGridViewTextBoxColumn colFileName;
        private System.Windows.Forms.DataGridViewCheckBoxColumn colTwoUpPerFile;
        private System.Windows.Forms.DataGridViewTextBoxColumn colStartPage;
        private System.Windows.Forms.DataGridViewTextBoxColumn colOverlayPageCount;
        private System.Windows.Forms.DataGridViewTextBoxColumn colBasePagesNeeded;
        private System.Windows.Forms.Panel pnlOffset;
        private System.Windows.Forms.Label lblOffsetTitle;
        private System.Windows.Forms.Label lblOffsetUnit;
        private System.Windows.Forms.NumericUpDown nudOffsetHorizontal;
        private System.Windows.Forms.Label lblOffsetHorizontal;
        private System.Windows.Forms.NumericUpDown nudOffsetVertical;
        private System.Windows.Forms.Label lblOffsetVertical;
        private System.Windows.Forms.Label lblAnchor;
        private System.Windows.Forms.ComboBox cmbAnchor;
        private System.Windows.Forms.Label lblScale;
        private System.Windows.Forms.NumericUpDown nudScalePercent;
        private System.Windows.Forms.Label lblNupTop;
        private System.Windows.Forms.NumericUpDown nudNupMarginTop;
        private System.Windows.Forms.Label lblNupBottom;
        private System.Windows.Forms.NumericUpDown nudNupMarginBottom;
        private System.Windows.Forms.Label lblNupLeft;
        private System.Windows.Forms.NumericUpDown nudNupMarginLeft;
        private System.Windows.Forms.Label lblNupRight;
        private System.Windows.Forms.NumericUpDown nudNupMarginRight;
        private System.Windows.Forms.Label lblNupGap;
        private System.Windows.Forms.NumericUpDown nudNupGap;
        private System.Windows.Forms.Button btnHomepage;
        private System.Windows.Forms.ProgressBar prgOverlayFiles;
        private System.Windows.Forms.Button btnUpdate;
        private System.Windows.Forms.CheckBox chkDrawLine;
        private System.Windows.Forms.CheckBox chkRatio;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btn_calcBlankPage;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button btnReset;
    }
}
