namespace FamilyExporter
{
    partial class ExportingAndUploading
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.xmlExpProgressBar = new System.Windows.Forms.ProgressBar();
            this.progBarHeadTxt = new System.Windows.Forms.TextBox();
            this.progBarTailTxt = new System.Windows.Forms.TextBox();
            this.labelExporting = new System.Windows.Forms.Label();
            this.btnCancel = new System.Windows.Forms.Button();
            this.categoryInfo = new System.Windows.Forms.TextBox();
            this.progressBarUpload = new System.Windows.Forms.ProgressBar();
            this.UploadLabelProgress = new System.Windows.Forms.RichTextBox();
            this.SuspendLayout();
            // 
            // xmlExpProgressBar
            // 
            this.xmlExpProgressBar.Location = new System.Drawing.Point(32, 23);
            this.xmlExpProgressBar.Margin = new System.Windows.Forms.Padding(2);
            this.xmlExpProgressBar.Name = "xmlExpProgressBar";
            this.xmlExpProgressBar.Size = new System.Drawing.Size(787, 36);
            this.xmlExpProgressBar.TabIndex = 0;
            // 
            // progBarHeadTxt
            // 
            this.progBarHeadTxt.BackColor = System.Drawing.SystemColors.Control;
            this.progBarHeadTxt.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.progBarHeadTxt.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.progBarHeadTxt.Location = new System.Drawing.Point(495, 70);
            this.progBarHeadTxt.Margin = new System.Windows.Forms.Padding(2);
            this.progBarHeadTxt.Name = "progBarHeadTxt";
            this.progBarHeadTxt.Size = new System.Drawing.Size(155, 14);
            this.progBarHeadTxt.TabIndex = 1;
            this.progBarHeadTxt.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // progBarTailTxt
            // 
            this.progBarTailTxt.BackColor = System.Drawing.SystemColors.Control;
            this.progBarTailTxt.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.progBarTailTxt.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.progBarTailTxt.Location = new System.Drawing.Point(654, 70);
            this.progBarTailTxt.Margin = new System.Windows.Forms.Padding(2);
            this.progBarTailTxt.Name = "progBarTailTxt";
            this.progBarTailTxt.Size = new System.Drawing.Size(165, 14);
            this.progBarTailTxt.TabIndex = 2;
            // 
            // labelExporting
            // 
            this.labelExporting.AutoSize = true;
            this.labelExporting.Location = new System.Drawing.Point(35, 71);
            this.labelExporting.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelExporting.Name = "labelExporting";
            this.labelExporting.Size = new System.Drawing.Size(51, 13);
            this.labelExporting.TabIndex = 3;
            this.labelExporting.Text = "Exporting";
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(385, 197);
            this.btnCancel.Margin = new System.Windows.Forms.Padding(2);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(58, 29);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.button1_Click);
            // 
            // categoryInfo
            // 
            this.categoryInfo.BackColor = System.Drawing.SystemColors.Control;
            this.categoryInfo.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.categoryInfo.Location = new System.Drawing.Point(90, 71);
            this.categoryInfo.Margin = new System.Windows.Forms.Padding(2);
            this.categoryInfo.Name = "categoryInfo";
            this.categoryInfo.Size = new System.Drawing.Size(182, 13);
            this.categoryInfo.TabIndex = 5;
            // 
            // progressBarUpload
            // 
            this.progressBarUpload.Location = new System.Drawing.Point(32, 103);
            this.progressBarUpload.Margin = new System.Windows.Forms.Padding(2);
            this.progressBarUpload.Name = "progressBarUpload";
            this.progressBarUpload.Size = new System.Drawing.Size(787, 36);
            this.progressBarUpload.TabIndex = 6;
            // 
            // UploadLabelProgress
            // 
            this.UploadLabelProgress.BackColor = System.Drawing.SystemColors.Control;
            this.UploadLabelProgress.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.UploadLabelProgress.Location = new System.Drawing.Point(31, 157);
            this.UploadLabelProgress.Margin = new System.Windows.Forms.Padding(2);
            this.UploadLabelProgress.Name = "UploadLabelProgress";
            this.UploadLabelProgress.ReadOnly = true;
            this.UploadLabelProgress.Size = new System.Drawing.Size(787, 20);
            this.UploadLabelProgress.TabIndex = 7;
            this.UploadLabelProgress.Text = "";
            // 
            // ExportingAndUploading
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(845, 237);
            this.ControlBox = false;
            this.Controls.Add(this.UploadLabelProgress);
            this.Controls.Add(this.progressBarUpload);
            this.Controls.Add(this.categoryInfo);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.labelExporting);
            this.Controls.Add(this.progBarTailTxt);
            this.Controls.Add(this.progBarHeadTxt);
            this.Controls.Add(this.xmlExpProgressBar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Margin = new System.Windows.Forms.Padding(2);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ExportingAndUploading";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Export & Upload XML";
            this.Closed += new System.EventHandler(this.closed_handler);
            this.Load += new System.EventHandler(this.exportXMLForm_Load);
            this.Shown += new System.EventHandler(this.exportXMLForm_shown);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ProgressBar xmlExpProgressBar;
        private System.Windows.Forms.TextBox progBarHeadTxt;
        private System.Windows.Forms.TextBox progBarTailTxt;
        private System.Windows.Forms.Label labelExporting;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.TextBox categoryInfo;
        private System.Windows.Forms.ProgressBar progressBarUpload;
        private System.Windows.Forms.RichTextBox UploadLabelProgress;
    }
}
