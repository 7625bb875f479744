/*
 * A WinForms panel that lists the neurons held by CM in a grid, one row per neuron, showing its
 * category, influence field, context, minimum field, degenerate flag and a bar-chart image of its
 * vector. UpdatePanel pulls every neuron array through ReadNeurons, disposes the images of the old
 * rows and rebuilds the table. The toolbar buttons load, save or clear knowledge through CM, and
 * loading or clearing then raises NewKnowledge with the neuron count. CM must be assigned before
 * UpdatePanel runs or any button is clicked, because every path dereferences it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace OblaTo.Dalnezo {
	/// <summary>
	/// Panel for reading/displaying content of neurons
	/// </summary>
	public class KnowledgeDisplay : UserControl {
		/*  ------------------------------------- Designer fields  ------------------------------------  */
		private System.ComponentModel.IContainer components;
		private ToolStrip tsGrid;
		private ToolStripLabel toolStripLabel1;
		private ToolStripButton tsLoad;
		private ToolStripButton tsSave;
		private ToolStripButton tsNew;
		private ToolStripSeparator toolStripSeparator1;
		private ToolStripLabel label1;
		private ToolStripTextBox txCount;
		private ToolStripSeparator toolStripSeparator2;
		private ToolStripLabel label3;
		private ToolStripTextBox txMinif;
		private ToolStripLabel label2;
		private ToolStripTextBox txMaxif;
		private ToolStripLabel toolStripLabel2;
		private ToolStripTextBox txGCR;
		private ToolStripButton btSet;
		private SaveFileDialog saveFD;
		private OpenFileDialog openFD;
		/// <summary>
		/// The column order Nid, Model, Cat, Aif, Deg, Ctxt, Minif fixes the cell indexes 0 to 6
		/// that UpdatePanel writes to.
		/// </summary>
		private DataGridView KnView;
		private DataGridViewTextBoxColumn Nid;
		private DataGridViewImageColumn Model;
		private DataGridViewTextBoxColumn Cat;
		private DataGridViewTextBoxColumn Aif;
		private DataGridViewCheckBoxColumn Deg;
		private DataGridViewTextBoxColumn Ctxt;
		private DataGridViewTextBoxColumn Minif;
		/*  ------------------------------------- Parameters  ------------------------------------  */
		/// <summary>
		/// Reference to the dalnezo object
		/// </summary>
		public DalneZo CM;
		/// <summary>
		/// Neuron count copied from CM.NCOUNT after a load or clear, and passed to NewKnowledge
		/// subscribers.
		/// </summary>
		private int ncount;
		/*  ------------------------------------- Constructor -----------------------------------  */
		/// <summary>Constructor</summary>
		public KnowledgeDisplay(){
			InitializeComponent();
			// Places the grid directly under the toolbar, overriding the location set in the
			// designer layout.
			KnView.Left = tsGrid.Left;
			KnView.Top = tsGrid.Height;
			KnView.AutoSize = true;
			// Each click handler resets these start folders to the startup path before showing its
			// dialog.
			openFD.InitialDirectory = Application.UserAppDataPath;
			saveFD.InitialDirectory = Application.UserAppDataPath;
		}
		/// <summary>Clean up any resources being used</summary>
		protected override void Dispose(bool disposing){
			if(disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}
		/// <summary>Designer generated layout</summary>
		private void InitializeComponent(){
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(KnowledgeDisplay));
			DataGridViewCellStyle headerStyle = new DataGridViewCellStyle();
			DataGridViewCellStyle cellStyle = new DataGridViewCellStyle();
			this.tsGrid = new ToolStrip();
			this.toolStripLabel1 = new ToolStripLabel();
			this.tsLoad = new ToolStripButton();
			this.tsSave = new ToolStripButton();
			this.tsNew = new ToolStripButton();
			this.toolStripSeparator1 = new ToolStripSeparator();
			this.label1 = new ToolStripLabel();
			this.txCount = new ToolStripTextBox();
			this.toolStripSeparator2 = new ToolStripSeparator();
			this.label3 = new ToolStripLabel();
			this.txMinif = new ToolStripTextBox();
			this.label2 = new ToolStripLabel();
			this.txMaxif = new ToolStripTextBox();
			this.toolStripLabel2 = new ToolStripLabel();
			this.txGCR = new ToolStripTextBox();
			this.btSet = new ToolStripButton();
			this.saveFD = new SaveFileDialog();
			this.openFD = new OpenFileDialog();
			this.KnView = new DataGridView();
			this.Nid = new DataGridViewTextBoxColumn();
			this.Model = new DataGridViewImageColumn();
			this.Cat = new DataGridViewTextBoxColumn();
			this.Aif = new DataGridViewTextBoxColumn();
			this.Deg = new DataGridViewCheckBoxColumn();
			this.Ctxt = new DataGridViewTextBoxColumn();
			this.Minif = new DataGridViewTextBoxColumn();
			this.tsGrid.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.KnView)).BeginInit();
			this.SuspendLayout();
			// tsGrid
			this.tsGrid.BackColor = SystemColors.MenuBar;
			this.tsGrid.Items.AddRange(new ToolStripItem[] {
				this.toolStripLabel1, this.tsLoad, this.tsSave, this.tsNew, this.toolStripSeparator1,
				this.label1, this.txCount, this.toolStripSeparator2, this.label3, this.txMinif,
				this.label2, this.txMaxif, this.toolStripLabel2, this.txGCR, this.btSet});
			this.tsGrid.Location = new Point(0, 0);
			this.tsGrid.Name = "tsGrid";
			this.tsGrid.Size = new Size(625, 25);
			this.tsGrid.TabIndex = 17;
			this.tsGrid.Text = "toolStrip1";
			// toolStripLabel1
			this.toolStripLabel1.Name = "toolStripLabel1";
			this.toolStripLabel1.Size = new Size(66, 22);
			this.toolStripLabel1.Text = "Knowledge";
			// tsLoad
			this.tsLoad.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.tsLoad.Image = ((Image)(resources.GetObject("tsLoad.Image")));
			this.tsLoad.ImageTransparentColor = Color.Magenta;
			this.tsLoad.Name = "tsLoad";
			this.tsLoad.Size = new Size(23, 22);
			this.tsLoad.Text = "toolStripButton1";
			this.tsLoad.ToolTipText = "Load a knowledge file";
			this.tsLoad.Click += new EventHandler(this.tsLoad_Click);
			// tsSave
			this.tsSave.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.tsSave.Image = ((Image)(resources.GetObject("tsSave.Image")));
			this.tsSave.ImageTransparentColor = Color.Magenta;
			this.tsSave.Name = "tsSave";
			this.tsSave.Size = new Size(23, 22);
			this.tsSave.Text = "toolStripButton1";
			this.tsSave.ToolTipText = "Save the knowledge to file";
			this.tsSave.Click += new EventHandler(this.tsSave_Click);
			// tsNew
			this.tsNew.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.tsNew.Image = ((Image)(resources.GetObject("tsNew.Image")));
			this.tsNew.ImageTransparentColor = Color.Magenta;
			this.tsNew.Name = "tsNew";
			this.tsNew.Size = new Size(23, 22);
			this.tsNew.Text = "toolStripButton3";
			this.tsNew.ToolTipText = "Clear the knowledge";
			this.tsNew.Click += new EventHandler(this.tsNew_Click);
			// toolStripSeparator1
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new Size(6, 25);
			// label1
			this.label1.Name = "label1";
			this.label1.Size = new Size(52, 22);
			this.label1.Text = "Neurons";
			// txCount
			this.txCount.AutoSize = false;
			this.txCount.Name = "txCount";
			this.txCount.Size = new Size(30, 25);
			this.txCount.ToolTipText = "Number of committed neurons";
			// toolStripSeparator2
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new Size(6, 25);
			// label3
			this.label3.Name = "label3";
			this.label3.Size = new Size(37, 22);
			this.label3.Text = "MinIF";
			this.label3.ToolTipText = "Minimum influence field of the neurons";
			this.label3.Visible = false;
			// txMinif
			this.txMinif.Name = "txMinif";
			this.txMinif.Size = new Size(30, 25);
			this.txMinif.ToolTipText = "Maximum influence Field for upcoming committed neurons";
			this.txMinif.Visible = false;
			// label2
			this.label2.Name = "label2";
			this.label2.Size = new Size(38, 22);
			this.label2.Text = "MaxIF";
			this.label2.ToolTipText = "Maximum influence field of the neurons";
			this.label2.Visible = false;
			// txMaxif
			this.txMaxif.Name = "txMaxif";
			this.txMaxif.Size = new Size(40, 25);
			this.txMaxif.ToolTipText = "Minimum Influence field  for upcoming committed neurons";
			this.txMaxif.Visible = false;
			// toolStripLabel2
			this.toolStripLabel2.Name = "toolStripLabel2";
			this.toolStripLabel2.Size = new Size(30, 22);
			this.toolStripLabel2.Text = "GCR";
			this.toolStripLabel2.ToolTipText = "Global Context value";
			this.toolStripLabel2.Visible = false;
			// txGCR
			this.txGCR.Name = "txGCR";
			this.txGCR.Size = new Size(30, 25);
			this.txGCR.ToolTipText = "Context for the upcoming committed neurons";
			this.txGCR.Visible = false;
			// btSet
			this.btSet.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.btSet.Image = ((Image)(resources.GetObject("btSet.Image")));
			this.btSet.ImageTransparentColor = Color.Magenta;
			this.btSet.Name = "btSet";
			this.btSet.Size = new Size(23, 22);
			this.btSet.Text = "Set";
			this.btSet.ToolTipText = "Apply new values";
			this.btSet.Visible = false;
			this.btSet.Click += new EventHandler(this.btSet_Click);
			// KnView
			this.KnView.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.ColumnHeader;
			headerStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
			headerStyle.BackColor = SystemColors.Control;
			headerStyle.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			headerStyle.ForeColor = SystemColors.WindowText;
			headerStyle.SelectionBackColor = SystemColors.Highlight;
			headerStyle.SelectionForeColor = SystemColors.HighlightText;
			headerStyle.WrapMode = DataGridViewTriState.True;
			this.KnView.ColumnHeadersDefaultCellStyle = headerStyle;
			this.KnView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.KnView.Columns.AddRange(new DataGridViewColumn[] {
				this.Nid, this.Model, this.Cat, this.Aif, this.Deg, this.Ctxt, this.Minif});
			cellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
			cellStyle.BackColor = SystemColors.Window;
			cellStyle.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			cellStyle.ForeColor = SystemColors.ControlText;
			cellStyle.SelectionBackColor = SystemColors.Highlight;
			cellStyle.SelectionForeColor = SystemColors.HighlightText;
			cellStyle.WrapMode = DataGridViewTriState.False;
			this.KnView.DefaultCellStyle = cellStyle;
			this.KnView.Location = new Point(3, 28);
			this.KnView.Name = "KnView";
			this.KnView.Size = new Size(614, 205);
			this.KnView.TabIndex = 18;
			// Nid
			this.Nid.HeaderText = "NeuronID";
			this.Nid.Name = "Nid";
			this.Nid.ToolTipText = "Neuron identification number";
			this.Nid.Width = 78;
			// Model
			this.Model.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
			this.Model.HeaderText = "Model";
			this.Model.ImageLayout = DataGridViewImageCellLayout.Zoom;
			this.Model.Name = "Model";
			// Cat
			this.Cat.HeaderText = "Category";
			this.Cat.Name = "Cat";
			this.Cat.Resizable = DataGridViewTriState.True;
			this.Cat.Width = 74;
			// Aif
			this.Aif.HeaderText = "InfluenceField";
			this.Aif.Name = "Aif";
			this.Aif.Resizable = DataGridViewTriState.True;
			this.Aif.Width = 98;
			// Deg
			this.Deg.HeaderText = "Degenerated";
			this.Deg.Name = "Deg";
			this.Deg.SortMode = DataGridViewColumnSortMode.Automatic;
			this.Deg.Width = 94;
			// Ctxt
			this.Ctxt.HeaderText = "Context";
			this.Ctxt.Name = "Ctxt";
			this.Ctxt.Width = 68;
			// Minif
			this.Minif.HeaderText = "Minif";
			this.Minif.Name = "Minif";
			this.Minif.Width = 54;
			// KnowledgeDisplay
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.BackColor = SystemColors.Control;
			this.Controls.Add(this.tsGrid);
			this.Controls.Add(this.KnView);
			this.Name = "KnowledgeDisplay";
			this.Size = new Size(625, 241);
			this.tsGrid.ResumeLayout(false);
			this.tsGrid.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.KnView)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		/// <summary>
		/// Delegate for the NewKnowledge event
		/// </summary>
		public event gvKnEventHandler NewKnowledge;
		/*  ------------------------------------- Local methods  ------------------------------------  */
		/// <summary>
		/// Update the table in the panel
		/// </summary>
		public void UpdatePanel(){
			// Update the text box info
			txCount.Text = Convert.ToString(CM.NCOUNT);
			// These boxes are hidden by the designer layout but are still refreshed from CM.
			txMinif.Text = Convert.ToString(CM.MINIF);
			txMaxif.Text = Convert.ToString(CM.MAXIF);
			txGCR.Text = Convert.ToString(CM.GCR);
			// Get data to display from neuron
			byte[] Context; byte[,] Vec; int[] InfField; int[] Category; int[] MINIF;
			// This one buffer is refilled for every row. Each bitmap is built from it before the
			// next row overwrites it. Vec must have at least 256 columns per neuron.
			byte[] vec = new byte[Constants.MAXCOMP];
			// Read neurons
			CM.ReadNeurons(out Context, out InfField, out MINIF, out Category, out Vec);
			// Fill the table, and release the vector images of the rows it held
			Bitmap[] shown = new Bitmap[KnView.Rows.Count];
			// The images are collected before Clear, because clearing removes the rows that
			// reference them. The new-row placeholder is skipped because it holds no vector image.
			for(int i=0; i<shown.Length; i++) if(!KnView.Rows[i].IsNewRow) shown[i] = KnView.Rows[i].Cells[1].Value as Bitmap;
			KnView.Rows.Clear();
			// Disposal happens after Clear, so no row that is still displayed shows a disposed
			// bitmap.
			foreach(Bitmap bmp in shown) if(bmp != null) bmp.Dispose();
			// The row count comes from Context alone, so the other arrays must hold at least as many
			// entries.
			for(int i=0; i<Context.GetLength(0); i++){
				// Add inserts ahead of the editing placeholder, so the row just added is at index
				// i.
				KnView.Rows.Add();
				// Resize the current row
				KnView.Rows[i].Height = 30;
				//Column 0 = NSI
				KnView.Rows[i].Cells[0].Value = Convert.ToString(i+1);
				// Column 5 = Context value
				KnView.Rows[i].Cells[5].Value = Convert.ToString(Context[i]);
				// Column 3 = AIF
				KnView.Rows[i].Cells[3].Value = Convert.ToString(InfField[i]);
				// Column 2 = Category 
				KnView.Rows[i].Cells[2].Value = Convert.ToString(Category[i]& 0x7fff); //Strip bit 15
				// Column 4 = Degenerate bit. Degenerate bit is bit 15 in the category
				if((Category[i]& 0x8000) != 0)
					KnView.Rows[i].Cells[4].Value = CheckState.Checked;
				// Column 6 = MINIF
				KnView.Rows[i].Cells[6].Value = Convert.ToString(MINIF[i]);
				// Column 1 = Vector
				for(int j=0; j<Constants.MAXCOMP;j++)
					vec[j] = Vec[i,j];
				// DisplayVector returns a new bitmap on each call, so every row owns its image
				// until the next UpdatePanel disposes it.
				KnView.Rows[i].Cells[1].Value = DisplayVector(vec);
			}
			// Column widths are fitted once, after all rows are filled.
			KnView.AutoResizeColumns();
		}
		/// <summary>Create an image for the neuron vector</summary>
		private Bitmap DisplayVector(byte[] Vector){
			Pen P = new Pen(Color.Yellow,2);
			// Create a new bitmap
			Bitmap Newbmp = new Bitmap(256,86,System.Drawing.Imaging.PixelFormat.Format24bppRgb);
			// Draw the neuron vector values
			for(int i=0;i<256;i++){
				// Integer division maps a byte of 0 to 255 onto a bar of 0 to 85 pixels, so it
				// always fits the 86-pixel height. For example, 255 fills rows 1 to 85 and 0 draws
				// nothing.
				for(int j=86-(Vector[i]/3);j<86;j++){
					// Pixels that are not set keep the bitmap's initial colour, so each column
					// shows a yellow bar rising from the bottom edge. For example, 90 gives 90/3 =
					// 30, which colours rows 56 to 85.
					Newbmp.SetPixel(i,j,Color.Yellow);
				}
			}
			P.Dispose();
			return Newbmp;
		}
	
		/*  -------------------------------- Clic events ---------------------------------- */
		private void btSet_Click(object sender, System.EventArgs e)	{
			// Each parse throws on non-numeric or empty text, or outside -32768 to 32767. A
			// failure on a later field leaves the earlier ones already applied.
			CM.MINIF = Convert.ToInt16(txMinif.Text);
			// MAXIF and GCR keep their old values if the MINIF parse above throws.
			CM.MAXIF = Convert.ToInt16(txMaxif.Text);
			CM.GCR   = Convert.ToInt16(txGCR.Text); 
		}
		private void tsSave_Click(object sender, System.EventArgs e){
			// The dialog always starts at the application's startup path, replacing any start
			// folder set earlier.
			saveFD.InitialDirectory = Application.StartupPath;
			saveFD.Filter = "Knowledge files (*.knf)|*.knf";
			if(saveFD.ShowDialog() == DialogResult.Cancel)
				return;
			// Saving leaves the grid unchanged and raises no NewKnowledge.
			CM.SaveNeurons(saveFD.FileName);
			openFD.InitialDirectory = saveFD.FileName;
			saveFD.InitialDirectory = saveFD.FileName;
		}
		private void tsLoad_Click(object sender, System.EventArgs e){
			openFD.InitialDirectory = Application.StartupPath;
			openFD.Filter = "Knowledge files (*.knf)|*.knf";
			if(openFD.ShowDialog() == DialogResult.Cancel)
				return;			
			// A missing file returns without loading or raising NewKnowledge.
			if(!File.Exists(openFD.FileName))return;
			// Whatever neurons CM held before are not shown again until UpdatePanel reads them
			// back below.
			CM.LoadNeurons(openFD.FileName);
			openFD.InitialDirectory = openFD.FileName;
			saveFD.InitialDirectory = openFD.FileName;
			// The panel is refreshed before subscribers are told, and the count is read only after
			// loading.
			UpdatePanel();
			ncount = CM.NCOUNT;
			OnNewKnowledge(new KnowledgeReady(ncount));
		}
		private void tsNew_Click(object sender, System.EventArgs e) {
			// The table is emptied directly without reading the neurons back. Subscribers receive
			// the count left after clearing.
			CM.ClearNeurons();
			ncount = CM.NCOUNT;
			txCount.Text = ncount.ToString();
			KnView.Rows.Clear();
			OnNewKnowledge(new KnowledgeReady(ncount));
		}
		//Generate new EVENT: New Knowledge available
		protected virtual void OnNewKnowledge(KnowledgeReady e){
			// Handlers run on the calling thread before this method returns. With no subscriber,
			// nothing happens.
			if (NewKnowledge != null)
				NewKnowledge(this, e);
		}	
	}
}
