namespace CueMounter
{
    partial class AuCDTectForm
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ListView listResults;
        private System.Windows.Forms.ColumnHeader columnFile;
        private System.Windows.Forms.ColumnHeader columnResult;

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
            this.listResults = new System.Windows.Forms.ListView();
            this.columnFile = new System.Windows.Forms.ColumnHeader();
            this.columnResult = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            // 
            // listResults
            // 
            this.listResults.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnFile,
            this.columnResult});
            this.listResults.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listResults.FullRowSelect = true;
            this.listResults.Location = new System.Drawing.Point(0, 0);
            this.listResults.Name = "listResults";
            this.listResults.Size = new System.Drawing.Size(424, 201);
            this.listResults.TabIndex = 0;
            this.listResults.UseCompatibleStateImageBehavior = false;
            this.listResults.View = System.Windows.Forms.View.Details;
            // 
            // columnFile
            // 
            this.columnFile.Text = "File";
            this.columnFile.Width = 290;
            // 
            // columnResult
            // 
            this.columnResult.Text = "Result";
            this.columnResult.Width = 110;
            // 
            // AuCDTectForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(424, 201);
            this.Controls.Add(this.listResults);
            this.Name = "AuCDTectForm";
            this.Text = "AuCDTect";
            this.Load += new System.EventHandler(this.AuCDTectForm_Load);
            this.ResumeLayout(false);

        }
    }
}
