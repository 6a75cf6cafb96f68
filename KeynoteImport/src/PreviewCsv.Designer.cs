namespace TagObjectsDialog
{
    partial class PreviewCsv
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
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            this.gvCsvPreview = new System.Windows.Forms.DataGridView();
            this.btnContinue = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
            this.lblStatus = new System.Windows.Forms.Label();
            this.buttonRealCancel = new System.Windows.Forms.Button();
            this.textBox1_filter = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2_columnName = new System.Windows.Forms.Label();
            this.buttonShowObject = new System.Windows.Forms.Button();
            this.timer1 = new System.Windows.Forms.Timer();
            this.comboBox_projectList = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label_welcome = new System.Windows.Forms.Label();
            this.button_loadFamily = new System.Windows.Forms.Button();
            this.button_checkVersion = new System.Windows.Forms.Button();
            this.button_update = new System.Windows.Forms.Button();
            this.label_loadedData = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.comboBox_commands = new System.Windows.Forms.ComboBox();
            this.comboBox_journalViewList = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.button_insertObject = new System.Windows.Forms.Button();
            this.label_viewName = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.gvCsvPreview)).BeginInit();
            this.SuspendLayout();
            // 
            // gvCsvPreview
            // 
            this.gvCsvPreview.AllowUserToAddRows = false;
            this.gvCsvPreview.AllowUserToDeleteRows = false;
            this.gvCsvPreview.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gvCsvPreview.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.DisplayedCells;
            this.gvCsvPreview.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this.gvCsvPreview.BackgroundColor = System.Drawing.Color.White;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.GrayText;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.gvCsvPreview.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.gvCsvPreview.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.gvCsvPreview.DefaultCellStyle = dataGridViewCellStyle2;
            this.gvCsvPreview.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnF2;
            this.gvCsvPreview.Location = new System.Drawing.Point(17, 54);
            this.gvCsvPreview.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.gvCsvPreview.MultiSelect = false;
            this.gvCsvPreview.Name = "gvCsvPreview";
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle3.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            dataGridViewCellStyle3.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle3.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle3.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.gvCsvPreview.RowHeadersDefaultCellStyle = dataGridViewCellStyle3;
            this.gvCsvPreview.RowHeadersVisible = false;
            this.gvCsvPreview.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.gvCsvPreview.Size = new System.Drawing.Size(1079, 620);
            this.gvCsvPreview.TabIndex = 0;
            this.gvCsvPreview.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.gvCsvPreview_CellClick);
            this.gvCsvPreview.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.gvCsvPreview_CellContentClick);
            this.gvCsvPreview.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.gvCsvPreview_CellFormatting);
            this.gvCsvPreview.ColumnHeaderMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.gvCsvPreview_ColumnHeaderMouseClick);
            this.gvCsvPreview.Paint += new System.Windows.Forms.PaintEventHandler(this.gvCsvPreview_Paint);
            this.gvCsvPreview.MouseHover += new System.EventHandler(this.gvCsvPreview_MouseHover);
            // 
            // btnContinue
            // 
            this.btnContinue.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnContinue.AutoEllipsis = true;
            this.btnContinue.BackColor = System.Drawing.Color.DarkSeaGreen;
            this.btnContinue.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnContinue.Location = new System.Drawing.Point(956, 720);
            this.btnContinue.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.btnContinue.Name = "btnContinue";
            this.btnContinue.Size = new System.Drawing.Size(140, 50);
            this.btnContinue.TabIndex = 1;
            this.btnContinue.Text = "Keynote Import";
            this.btnContinue.UseVisualStyleBackColor = false;
            this.btnContinue.Click += new System.EventHandler(this.button_importKeynotes_Click);
            // 
            // btnSave
            // 
            this.btnSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSave.Location = new System.Drawing.Point(8, 716);
            this.btnSave.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(112, 50);
            this.btnSave.TabIndex = 2;
            this.btnSave.Text = "Save CSV";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Visible = false;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // lblStatus
            // 
            this.lblStatus.Location = new System.Drawing.Point(39, 556);
            this.lblStatus.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblStatus.MaximumSize = new System.Drawing.Size(675, 0);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(0, 0);
            this.lblStatus.TabIndex = 3;
            this.lblStatus.Visible = false;
            // 
            // buttonRealCancel
            // 
            this.buttonRealCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonRealCancel.Location = new System.Drawing.Point(746, 720);
            this.buttonRealCancel.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.buttonRealCancel.Name = "buttonRealCancel";
            this.buttonRealCancel.Size = new System.Drawing.Size(140, 50);
            this.buttonRealCancel.TabIndex = 4;
            this.buttonRealCancel.Text = "Cancel";
            this.buttonRealCancel.UseVisualStyleBackColor = true;
            this.buttonRealCancel.Click += new System.EventHandler(this.buttonRealCancel_Click);
            // 
            // textBox1_filter
            // 
            this.textBox1_filter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.textBox1_filter.Location = new System.Drawing.Point(822, 10);
            this.textBox1_filter.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.textBox1_filter.Name = "textBox1_filter";
            this.textBox1_filter.Size = new System.Drawing.Size(274, 26);
            this.textBox1_filter.TabIndex = 5;
            this.textBox1_filter.TextChanged += new System.EventHandler(this.textBox1_filter_TextChanged);
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(742, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(44, 20);
            this.label1.TabIndex = 6;
            this.label1.Text = "Filter";
            // 
            // label2_columnName
            // 
            this.label2_columnName.AutoEllipsis = true;
            this.label2_columnName.Location = new System.Drawing.Point(472, 16);
            this.label2_columnName.Name = "label2_columnName";
            this.label2_columnName.Size = new System.Drawing.Size(263, 21);
            this.label2_columnName.TabIndex = 7;
            this.label2_columnName.Text = "Column";
            // 
            // buttonShowObject
            // 
            this.buttonShowObject.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonShowObject.Location = new System.Drawing.Point(64, 708);
            this.buttonShowObject.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.buttonShowObject.Name = "buttonShowObject";
            this.buttonShowObject.Size = new System.Drawing.Size(134, 50);
            this.buttonShowObject.TabIndex = 8;
            this.buttonShowObject.Text = "Show Objects";
            this.buttonShowObject.UseVisualStyleBackColor = true;
            this.buttonShowObject.Visible = false;
            this.buttonShowObject.Click += new System.EventHandler(this.buttonShowObject_Click);
            // 
            // timer1
            // 
            this.timer1.Interval = 350;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // comboBox_projectList
            // 
            this.comboBox_projectList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_projectList.FormattingEnabled = true;
            this.comboBox_projectList.Location = new System.Drawing.Point(100, 66);
            this.comboBox_projectList.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.comboBox_projectList.Name = "comboBox_projectList";
            this.comboBox_projectList.Size = new System.Drawing.Size(97, 28);
            this.comboBox_projectList.TabIndex = 10;
            this.comboBox_projectList.Visible = false;
            this.comboBox_projectList.SelectedIndexChanged += new System.EventHandler(this.comboBox_projectList_SelectedIndexChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(28, 69);
            this.label2.Name = "label2";
            this.label2.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.label2.Size = new System.Drawing.Size(58, 20);
            this.label2.TabIndex = 11;
            this.label2.Text = "Project";
            this.label2.Visible = false;
            this.label2.Click += new System.EventHandler(this.label2_Click);
            // 
            // label_welcome
            // 
            this.label_welcome.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label_welcome.AutoSize = true;
            this.label_welcome.Font = new System.Drawing.Font("Microsoft Sans Serif", 16.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label_welcome.Location = new System.Drawing.Point(270, 306);
            this.label_welcome.Name = "label_welcome";
            this.label_welcome.Size = new System.Drawing.Size(609, 38);
            this.label_welcome.TabIndex = 13;
            this.label_welcome.Text = "Welcome, Please choose a projet to load";
            // 
            // button_loadFamily
            // 
            this.button_loadFamily.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.button_loadFamily.AutoEllipsis = true;
            this.button_loadFamily.BackColor = System.Drawing.Color.DarkSeaGreen;
            this.button_loadFamily.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button_loadFamily.Location = new System.Drawing.Point(141, 716);
            this.button_loadFamily.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.button_loadFamily.Name = "button_loadFamily";
            this.button_loadFamily.Size = new System.Drawing.Size(140, 50);
            this.button_loadFamily.TabIndex = 15;
            this.button_loadFamily.Text = "Insert Object";
            this.button_loadFamily.UseVisualStyleBackColor = false;
            this.button_loadFamily.Visible = false;
            this.button_loadFamily.Click += new System.EventHandler(this.button_loadFamily_Click);
            // 
            // button_checkVersion
            // 
            this.button_checkVersion.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_checkVersion.Location = new System.Drawing.Point(206, 686);
            this.button_checkVersion.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.button_checkVersion.Name = "button_checkVersion";
            this.button_checkVersion.Size = new System.Drawing.Size(134, 50);
            this.button_checkVersion.TabIndex = 18;
            this.button_checkVersion.Text = "Check Version";
            this.button_checkVersion.UseVisualStyleBackColor = true;
            this.button_checkVersion.Visible = false;
            this.button_checkVersion.Click += new System.EventHandler(this.button_checkVersion_Click);
            // 
            // button_update
            // 
            this.button_update.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_update.AutoEllipsis = true;
            this.button_update.BackColor = System.Drawing.Color.DarkSeaGreen;
            this.button_update.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button_update.Location = new System.Drawing.Point(250, 658);
            this.button_update.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.button_update.Name = "button_update";
            this.button_update.Size = new System.Drawing.Size(140, 50);
            this.button_update.TabIndex = 19;
            this.button_update.Text = "Update All";
            this.button_update.UseVisualStyleBackColor = false;
            this.button_update.Visible = false;
            this.button_update.Click += new System.EventHandler(this.button_update_Click);
            // 
            // label_loadedData
            // 
            this.label_loadedData.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label_loadedData.AutoSize = true;
            this.label_loadedData.Location = new System.Drawing.Point(17, 686);
            this.label_loadedData.Name = "label_loadedData";
            this.label_loadedData.Size = new System.Drawing.Size(116, 20);
            this.label_loadedData.TabIndex = 14;
            this.label_loadedData.Text = "Loaded Project";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(446, 75);
            this.label4.Name = "label4";
            this.label4.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.label4.Size = new System.Drawing.Size(116, 20);
            this.label4.TabIndex = 20;
            this.label4.Text = ":Column to Tag";
            this.label4.Visible = false;
            // 
            // comboBox_commands
            // 
            this.comboBox_commands.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.comboBox_commands.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_commands.FormattingEnabled = true;
            this.comboBox_commands.Items.AddRange(new object[] {
            "Insert Object",
            "Check Version",
            "Update All"});
            this.comboBox_commands.Location = new System.Drawing.Point(339, 744);
            this.comboBox_commands.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.comboBox_commands.Name = "comboBox_commands";
            this.comboBox_commands.Size = new System.Drawing.Size(134, 28);
            this.comboBox_commands.TabIndex = 21;
            this.comboBox_commands.Visible = false;
            this.comboBox_commands.DropDownClosed += new System.EventHandler(this.comboBox_commands_DropDownClosed);
            // 
            // comboBox_journalViewList
            // 
            this.comboBox_journalViewList.FormattingEnabled = true;
            this.comboBox_journalViewList.Location = new System.Drawing.Point(158, 12);
            this.comboBox_journalViewList.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.comboBox_journalViewList.Name = "comboBox_journalViewList";
            this.comboBox_journalViewList.Size = new System.Drawing.Size(191, 28);
            this.comboBox_journalViewList.TabIndex = 22;
            this.comboBox_journalViewList.Visible = false;
            this.comboBox_journalViewList.SelectedValueChanged += new System.EventHandler(this.comboBox_journalViewList_SelectedValueChanged);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(25, 16);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(99, 20);
            this.label5.TabIndex = 23;
            this.label5.Text = "Journal View";
            this.label5.Visible = false;
            // 
            // button_insertObject
            // 
            this.button_insertObject.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_insertObject.Location = new System.Drawing.Point(420, 686);
            this.button_insertObject.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.button_insertObject.Name = "button_insertObject";
            this.button_insertObject.Size = new System.Drawing.Size(140, 50);
            this.button_insertObject.TabIndex = 24;
            this.button_insertObject.Text = "...";
            this.button_insertObject.UseVisualStyleBackColor = true;
            this.button_insertObject.Visible = false;
            this.button_insertObject.Click += new System.EventHandler(this.button_insertObject_Click);
            // 
            // label_viewName
            // 
            this.label_viewName.AutoSize = true;
            this.label_viewName.Location = new System.Drawing.Point(17, 16);
            this.label_viewName.Name = "label_viewName";
            this.label_viewName.Size = new System.Drawing.Size(0, 20);
            this.label_viewName.TabIndex = 25;
            // 
            // PreviewCsv
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1119, 795);
            this.Controls.Add(this.label_viewName);
            this.Controls.Add(this.button_insertObject);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.comboBox_journalViewList);
            this.Controls.Add(this.comboBox_commands);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.button_update);
            this.Controls.Add(this.button_checkVersion);
            this.Controls.Add(this.button_loadFamily);
            this.Controls.Add(this.label_loadedData);
            this.Controls.Add(this.label_welcome);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.comboBox_projectList);
            this.Controls.Add(this.buttonShowObject);
            this.Controls.Add(this.label2_columnName);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.textBox1_filter);
            this.Controls.Add(this.buttonRealCancel);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.btnContinue);
            this.Controls.Add(this.gvCsvPreview);
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.Name = "PreviewCsv";
            this.ShowIcon = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Glasshouse - Keynote";
            this.Activated += new System.EventHandler(this.PreviewCsv_Activated);
            this.Deactivate += new System.EventHandler(this.PreviewCsv_Deactivate);
            this.Load += new System.EventHandler(this.PreviewCsv_Load);
            this.ResizeBegin += new System.EventHandler(this.PreviewCsv_ResizeBegin);
            this.ResizeEnd += new System.EventHandler(this.PreviewCsv_ResizeEnd);
            this.Resize += new System.EventHandler(this.PreviewCsv_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.gvCsvPreview)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.DataGridView gvCsvPreview;
        private System.Windows.Forms.Button btnContinue;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.Button buttonRealCancel;
        private System.Windows.Forms.TextBox textBox1_filter;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2_columnName;
        private System.Windows.Forms.Button buttonShowObject;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.ComboBox comboBox_projectList;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label_welcome;
        private System.Windows.Forms.Button button_loadFamily;
        private System.Windows.Forms.Button button_checkVersion;
        private System.Windows.Forms.Button button_update;
        private System.Windows.Forms.Label label_loadedData;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ComboBox comboBox_commands;
        private System.Windows.Forms.ComboBox comboBox_journalViewList;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Button button_insertObject;
        private System.Windows.Forms.Label label_viewName;
    }
}
