namespace FamilyExporter.Views
{
    partial class UploadForm
    {
        private System.Windows.Forms.ProgressBar progressBarUpload;
        private System.Windows.Forms.Label UploadLabelTitle;
        private System.Windows.Forms.Button cancel;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label UploadLabelProgress;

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
            this.progressBarUpload = new System.Windows.Forms.ProgressBar();
            this.UploadLabelTitle = new System.Windows.Forms.Label();
            this.cancel = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.UploadLabelProgress = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // progressBarUpload
            // 
            this.progressBarUpload.Location = new System.Drawing.Point(67, 94);
            this.progressBarUpload.Name = "progressBarUpload";
            this.progressBarUpload.Size = new System.Drawing.Size(579, 23);
            this.progressBarUpload.TabIndex = 0;
            // 
            // UploadLabelTitle
            // 
            this.UploadLabelTitle.AutoSize = true;
            this.UploadLabelTitle.Location = new System.Drawing.Point(71, 63);
            this.UploadLabelTitle.Name = "UploadLabelTitle";
            this.UploadLabelTitle.Size = new System.Drawing.Size(128, 17);
            this.UploadLabelTitle.TabIndex = 1;
            this.UploadLabelTitle.Text = "Upload in progress";
            // 
            // cancel
            // 
            this.cancel.Location = new System.Drawing.Point(307, 190);
            this.cancel.Name = "cancel";
            this.cancel.Size = new System.Drawing.Size(75, 23);
            this.cancel.TabIndex = 2;
            this.cancel.Text = "Cancel";
            this.cancel.UseVisualStyleBackColor = true;
            this.cancel.Click += new System.EventHandler(this.cancel_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(0, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(46, 17);
            this.label2.TabIndex = 3;
            this.label2.Text = "label2";
            // 
            // UploadLabelProgress
            // 
            this.UploadLabelProgress.AutoSize = true;
            this.UploadLabelProgress.Location = new System.Drawing.Point(320, 141);
            this.UploadLabelProgress.Name = "UploadLabelProgress";
            this.UploadLabelProgress.Size = new System.Drawing.Size(0, 17);
            this.UploadLabelProgress.TabIndex = 4;
            // 
            // UploadForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(716, 243);
            this.Controls.Add(this.UploadLabelProgress);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.cancel);
            this.Controls.Add(this.UploadLabelTitle);
            this.Controls.Add(this.progressBarUpload);
            this.Name = "UploadForm";
            this.Text = "Upload ";
            this.Load += new System.EventHandler(this.UploadForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
