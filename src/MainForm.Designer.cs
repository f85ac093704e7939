namespace CueMounter
{
    partial class MainForm
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label labelStatus;
        private System.Windows.Forms.Button btnUnmount;
        private System.Windows.Forms.ComboBox comboDriveLetter;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnOpenDrive;
        private System.Windows.Forms.Button btnAuCDTect;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.labelStatus = new System.Windows.Forms.Label();
            this.btnUnmount = new System.Windows.Forms.Button();
            this.comboDriveLetter = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.btnOpenDrive = new System.Windows.Forms.Button();
            this.btnAuCDTect = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelStatus
            // 
            this.labelStatus.AllowDrop = true;
            this.labelStatus.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelStatus.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.labelStatus.Location = new System.Drawing.Point(12, 9);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new System.Drawing.Size(345, 96);
            this.labelStatus.TabIndex = 0;
            this.labelStatus.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.labelStatus.DragDrop += new System.Windows.Forms.DragEventHandler(this.labelStatus_DragDrop);
            this.labelStatus.DragEnter += new System.Windows.Forms.DragEventHandler(this.labelStatus_DragEnter);
            // 
            // btnUnmount
            // 
            this.btnUnmount.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnUnmount.Enabled = false;
            this.btnUnmount.Location = new System.Drawing.Point(282, 109);
            this.btnUnmount.Name = "btnUnmount";
            this.btnUnmount.Size = new System.Drawing.Size(75, 23);
            this.btnUnmount.TabIndex = 5;
            this.btnUnmount.Text = "Unmount";
            this.btnUnmount.UseVisualStyleBackColor = true;
            this.btnUnmount.Click += new System.EventHandler(this.btnUnmount_Click);
            // 
            // comboDriveLetter
            // 
            this.comboDriveLetter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.comboDriveLetter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboDriveLetter.FormattingEnabled = true;
            this.comboDriveLetter.Location = new System.Drawing.Point(80, 110);
            this.comboDriveLetter.Name = "comboDriveLetter";
            this.comboDriveLetter.Size = new System.Drawing.Size(40, 21);
            this.comboDriveLetter.TabIndex = 2;
            this.comboDriveLetter.SelectedIndexChanged += new System.EventHandler(this.comboDriveLetter_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(9, 113);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(65, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Drive Letter:";
            // 
            // btnOpenDrive
            // 
            this.btnOpenDrive.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnOpenDrive.Location = new System.Drawing.Point(126, 109);
            this.btnOpenDrive.Name = "btnOpenDrive";
            this.btnOpenDrive.Size = new System.Drawing.Size(58, 23);
            this.btnOpenDrive.TabIndex = 3;
            this.btnOpenDrive.Text = "Open";
            this.btnOpenDrive.UseVisualStyleBackColor = true;
            this.btnOpenDrive.Click += new System.EventHandler(this.btnOpenDrive_Click);
            // 
            // btnAuCDTect
            // 
            this.btnAuCDTect.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnAuCDTect.Enabled = false;
            this.btnAuCDTect.Location = new System.Drawing.Point(201, 109);
            this.btnAuCDTect.Name = "btnAuCDTect";
            this.btnAuCDTect.Size = new System.Drawing.Size(75, 23);
            this.btnAuCDTect.TabIndex = 4;
            this.btnAuCDTect.Text = "AuCDTect";
            this.btnAuCDTect.UseVisualStyleBackColor = true;
            this.btnAuCDTect.Click += new System.EventHandler(this.btnAuCDTect_Click);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(369, 143);
            this.Controls.Add(this.btnAuCDTect);
            this.Controls.Add(this.btnOpenDrive);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.comboDriveLetter);
            this.Controls.Add(this.btnUnmount);
            this.Controls.Add(this.labelStatus);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "MainForm";
            this.Text = "Cue Mounter";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
