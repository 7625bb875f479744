namespace MelneVia
{
    partial class frImageKn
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frImageKn));
            this.KnView = new System.Windows.Forms.DataGridView();
            this.Nid = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Ctxt = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Model = new System.Windows.Forms.DataGridViewImageColumn();
            this.Cat = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Aif = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Deg = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.Minif = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ContextUpDown = new System.Windows.Forms.NumericUpDown();
            this.label1 = new System.Windows.Forms.Label();
            this.txncount = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.KnView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ContextUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // KnView
            // 
            this.KnView.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.ColumnHeader;
            this.KnView.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.DisplayedCellsExceptHeaders;
            this.KnView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.KnView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Nid,
            this.Ctxt,
            this.Model,
            this.Cat,
            this.Aif,
            this.Deg,
            this.Minif});
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.KnView.DefaultCellStyle = dataGridViewCellStyle1;
            this.KnView.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.KnView.Location = new System.Drawing.Point(12, 32);
            this.KnView.Name = "KnView";
            this.KnView.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.KnView.Size = new System.Drawing.Size(553, 227);
            this.KnView.TabIndex = 15;
            // 
            // Nid
            // 
            this.Nid.HeaderText = "NeuronID";
            this.Nid.Name = "Nid";
            this.Nid.Width = 78;
            // 
            // Ctxt
            // 
            this.Ctxt.HeaderText = "Context";
            this.Ctxt.Name = "Ctxt";
            this.Ctxt.Width = 68;
            // 
            // Model
            // 
            this.Model.HeaderText = "Model";
            this.Model.ImageLayout = System.Windows.Forms.DataGridViewImageCellLayout.Zoom;
            this.Model.Name = "Model";
            this.Model.Width = 42;
            // 
            // Cat
            // 
            this.Cat.HeaderText = "Category";
            this.Cat.Name = "Cat";
            this.Cat.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.Cat.Width = 74;
            // 
            // Aif
            // 
            this.Aif.HeaderText = "InfluenceField";
            this.Aif.Name = "Aif";
            this.Aif.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.Aif.Width = 98;
            // 
            // Deg
            // 
            this.Deg.HeaderText = "Degenerated";
            this.Deg.Name = "Deg";
            this.Deg.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            this.Deg.Width = 94;
            // 
            // Minif
            // 
            this.Minif.HeaderText = "Minf";
            this.Minif.Name = "Minif";
            this.Minif.Width = 52;
            // 
            // ContextUpDown
            // 
            this.ContextUpDown.Location = new System.Drawing.Point(12, 6);
            this.ContextUpDown.Name = "ContextUpDown";
            this.ContextUpDown.Size = new System.Drawing.Size(62, 20);
            this.ContextUpDown.TabIndex = 16;
            this.ContextUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.ContextUpDown.ValueChanged += new System.EventHandler(this.ContextUpDown_ValueChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(81, 10);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(126, 13);
            this.label1.TabIndex = 17;
            this.label1.Text = "Context (0= all combined)";
            // 
            // txncount
            // 
            this.txncount.Location = new System.Drawing.Point(432, 5);
            this.txncount.Name = "txncount";
            this.txncount.Size = new System.Drawing.Size(66, 20);
            this.txncount.TabIndex = 18;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(391, 8);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(35, 13);
            this.label2.TabIndex = 19;
            this.label2.Text = "Count";
            // 
            // frImageKn
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(578, 262);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.txncount);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.ContextUpDown);
            this.Controls.Add(this.KnView);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "frImageKn";
            this.Text = "Image Knowledge";
            this.Load += new System.EventHandler(this.frImageKn_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frImageKn_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.KnView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ContextUpDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.DataGridView KnView;
        private System.Windows.Forms.NumericUpDown ContextUpDown;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txncount;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.DataGridViewTextBoxColumn Nid;
        private System.Windows.Forms.DataGridViewTextBoxColumn Ctxt;
        private System.Windows.Forms.DataGridViewImageColumn Model;
        private System.Windows.Forms.DataGridViewTextBoxColumn Cat;
        private System.Windows.Forms.DataGridViewTextBoxColumn Aif;
        private System.Windows.Forms.DataGridViewCheckBoxColumn Deg;
        private System.Windows.Forms.DataGridViewTextBoxColumn Minif;
    }
}
