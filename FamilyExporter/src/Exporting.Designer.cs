namespace FamilyExporter
{
    partial class Exporting
    {
        private System.Windows.Forms.ProgressBar xmlExpProgressBar;
        private System.Windows.Forms.TextBox progBarHeadTxt;
        private System.Windows.Forms.TextBox progBarTailTxt;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.TextBox categoryInfo;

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
            this.xmlExpProgressBar = new System.Windows.Forms.ProgressBar();
            this.progBarHeadTxt = new System.Windows.Forms.TextBox();
            this.progBarTailTxt = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.btnCancel = new System.Windows.Forms.Button();
            this.categoryInfo = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // xmlExpProgressBar
            // 
            this.xmlExpProgressBar.Location = new System.Drawing.Point(42, 33);
            this.xmlExpProgressBar.Margin = new System.Windows.Forms.Padding(2);
            this.xmlExpProgressBar.Name = "xmlExpProgressBar";
            this.xmlExpProgressBar.Size = new System.Drawing.Size(948, 24);
            this.xmlExpProgressBar.TabIndex = 0;
            // 
            // progBarHeadTxt
            // 
            this.progBarHeadTxt.BackColor = System.Drawing.SystemColors.Control;
            this.progBarHeadTxt.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.progBarHeadTxt.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.progBarHeadTxt.Location = new System.Drawing.Point(658, 72);
            this.progBarHeadTxt.Margin = new System.Windows.Forms.Padding(2);
            this.progBarHeadTxt.Name = "progBarHeadTxt";
            this.progBarHeadTxt.Size = new System.Drawing.Size(153, 17);
            this.progBarHeadTxt.TabIndex = 1;
            this.progBarHeadTxt.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // progBarTailTxt
            // 
            this.progBarTailTxt.BackColor = System.Drawing.SystemColors.Control;
            this.progBarTailTxt.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.progBarTailTxt.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.progBarTailTxt.Location = new System.Drawing.Point(815, 72);
            this.progBarTailTxt.Margin = new System.Windows.Forms.Padding(2);
            this.progBarTailTxt.Name = "progBarTailTxt";
            this.progBarTailTxt.Size = new System.Drawing.Size(175, 17);
            this.progBarTailTxt.TabIndex = 2;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(45, 71);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(67, 17);
            this.label1.TabIndex = 3;
            this.label1.Text = "Exporting";
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(815, 123);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.button1_Click);
            // 
            // categoryInfo
            // 
            this.categoryInfo.BackColor = System.Drawing.SystemColors.Control;
            this.categoryInfo.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.categoryInfo.Location = new System.Drawing.Point(120, 72);
            this.categoryInfo.Name = "categoryInfo";
            this.categoryInfo.Size = new System.Drawing.Size(203, 15);
            this.categoryInfo.TabIndex = 5;
            // 
            // Exporting
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1030, 168);
            this.ControlBox = false;
            this.Controls.Add(this.categoryInfo);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.progBarTailTxt);
            this.Controls.Add(this.progBarHeadTxt);
            this.Controls.Add(this.xmlExpProgressBar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Margin = new System.Windows.Forms.Padding(2);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Exporting";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Export XML";
            this.Closed += new System.EventHandler(this.closed_handler);
            this.Load += new System.EventHandler(this.exportXMLForm_Load);
            this.Shown += new System.EventHandler(this.exportXMLForm_shown);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
