using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace GridReport
{
    partial class GVGridView
    {
        private System.Windows.Forms.ToolStrip tsGrid;
        private System.Windows.Forms.ToolStripButton tsSave;
        private System.Windows.Forms.ToolStripButton tsLoad;
        private System.Windows.Forms.ToolStripButton tsDel;
        private System.Windows.Forms.OpenFileDialog openFD;
        private System.Windows.Forms.SaveFileDialog saveFD;
        private System.Windows.Forms.ToolStripLabel label1;
        private System.Windows.Forms.ToolStripTextBox tsCount;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.DataGridView Report;
        private System.Windows.Forms.ToolStripLabel tsTitle;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column1;
        private System.Windows.Forms.ToolStripButton tsDeleteItem;

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GVGridView));
            this.tsGrid = new System.Windows.Forms.ToolStrip();
            this.tsTitle = new System.Windows.Forms.ToolStripLabel();
            this.tsLoad = new System.Windows.Forms.ToolStripButton();
            this.tsSave = new System.Windows.Forms.ToolStripButton();
            this.tsDel = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.label1 = new System.Windows.Forms.ToolStripLabel();
            this.tsCount = new System.Windows.Forms.ToolStripTextBox();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.openFD = new System.Windows.Forms.OpenFileDialog();
            this.saveFD = new System.Windows.Forms.SaveFileDialog();
            this.Report = new System.Windows.Forms.DataGridView();
            this.Column1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.tsDeleteItem = new System.Windows.Forms.ToolStripButton();
            this.tsGrid.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Report)).BeginInit();
            this.SuspendLayout();
            //
            // tsGrid
            //
            this.tsGrid.BackColor = System.Drawing.SystemColors.MenuBar;
            this.tsGrid.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsTitle,
            this.tsLoad,
            this.tsSave,
            this.tsDel,
            this.toolStripSeparator1,
            this.label1,
            this.tsCount,
            this.toolStripSeparator2,
            this.tsDeleteItem});
            this.tsGrid.Location = new System.Drawing.Point(0, 0);
            this.tsGrid.Name = "tsGrid";
            this.tsGrid.Size = new System.Drawing.Size(496, 25);
            this.tsGrid.TabIndex = 2;
            this.tsGrid.Text = "toolStrip1";
            // 
            // tsTitle
            // 
            this.tsTitle.Name = "tsTitle";
            this.tsTitle.RightToLeftAutoMirrorImage = true;
            this.tsTitle.Size = new System.Drawing.Size(40, 22);
            this.tsTitle.Text = "Report";
            // 
            // tsLoad
            // 
            this.tsLoad.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsLoad.Image = ((System.Drawing.Image)(resources.GetObject("tsLoad.Image")));
            this.tsLoad.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsLoad.Name = "tsLoad";
            this.tsLoad.Size = new System.Drawing.Size(23, 22);
            this.tsLoad.Text = "toolStripButton1";
            this.tsLoad.ToolTipText = "Load a report";
            this.tsLoad.Click += new System.EventHandler(this.tsLoad_Click);
            // 
            // tsSave
            // 
            this.tsSave.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsSave.Image = ((System.Drawing.Image)(resources.GetObject("tsSave.Image")));
            this.tsSave.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsSave.Name = "tsSave";
            this.tsSave.Size = new System.Drawing.Size(23, 22);
            this.tsSave.Text = "toolStripButton1";
            this.tsSave.ToolTipText = "Save the report";
            this.tsSave.Click += new System.EventHandler(this.tsSave_Click);
            // 
            // tsDel
            // 
            this.tsDel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsDel.Image = ((System.Drawing.Image)(resources.GetObject("tsDel.Image")));
            this.tsDel.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsDel.Name = "tsDel";
            this.tsDel.Size = new System.Drawing.Size(23, 22);
            this.tsDel.Text = "toolStripButton3";
            this.tsDel.ToolTipText = "Clear report";
            this.tsDel.Click += new System.EventHandler(this.tsClear_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // label1
            // 
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(34, 22);
            this.label1.Text = "Items";
            // 
            // tsCount
            // 
            this.tsCount.AutoSize = false;
            this.tsCount.Name = "tsCount";
            this.tsCount.Size = new System.Drawing.Size(30, 25);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);

            //
            // Report
            //
            this.Report.AllowUserToOrderColumns = true;
            this.Report.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.ColumnHeader;
            this.Report.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.DisplayedCells;
            this.Report.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.Report.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] { this.Column1});
            this.Report.Location = new System.Drawing.Point(3, 28);
            this.Report.Name = "Report";
            this.Report.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.AutoSizeToDisplayedHeaders;
            this.Report.Size = new System.Drawing.Size(490, 235);
            this.Report.TabIndex = 3;
            this.Report.MouseClick += new System.Windows.Forms.MouseEventHandler(this.Report_MouseClick);
            //column1    
            this.Column1.HeaderText = "Column1";
            this.Column1.Name = "Column1";
            this.Column1.Width = 71;
            // 
            // tsDeleteItem
            // 
            this.tsDeleteItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsDeleteItem.Image = ((System.Drawing.Image)(resources.GetObject("tsDeleteItem.Image")));
            this.tsDeleteItem.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsDeleteItem.Name = "tsDeleteItem";
            this.tsDeleteItem.Size = new System.Drawing.Size(23, 22);
            this.tsDeleteItem.Text = "Delete item";
            this.tsDeleteItem.Click += new System.EventHandler(this.tsDeleteItem_Click);

            // 
            // GVGridView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.Report);
            this.Controls.Add(this.tsGrid);
            this.Name = "GVGridView";
            this.Size = new System.Drawing.Size(496, 270);
            this.Load += new System.EventHandler(this.GVGridView_Load);
            this.tsGrid.ResumeLayout(false);
            this.tsGrid.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Report)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
