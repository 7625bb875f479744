/*
 * Lists the neurons read from _cognisight.DalneZo in a grid, one row per neuron, each with its
 * model picture from ReadModel, filtered by the context chosen in the up-down control. On load the
 * control is set to DefaultContext, and each change of its value rebuilds the table through
 * UpdatePanel, so _cognisight must be set before the form loads. A user close only hides the form,
 * so the same instance can be shown again.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MelneVia
{
    public partial class frImageKn : Form
    {
        public OblaTo.Cognisight.CogniSight _cognisight;
        private int w, h, hb, vb;
        private int ncount, DefaultContext;

        public frImageKn()
        {
            InitializeComponent();
        }

        private void frImageKn_Load(object sender, EventArgs e)
        {
            KnView.AutoResizeColumns();
            // ValueChanged, and so UpdatePanel, fires only when this differs from the current
            // value, which starts at 1.
            ContextUpDown.Value = DefaultContext;
        }

        private void ContextUpDown_ValueChanged(object sender, EventArgs e)
        {
            UpdatePanel();
        }

        public void UpdatePanel() {
            w = _cognisight.ROIWIDTH; h = _cognisight.ROIHEIGHT;
            hb = w / _cognisight.BWIDTH; vb = h / _cognisight.BHEIGHT;
            // The model images of the rows it held are released once the table is cleared.
            Bitmap[] shown = new Bitmap[KnView.Rows.Count];
            for (int i = 0; i < shown.Length; i++) if (!KnView.Rows[i].IsNewRow) shown[i] = KnView.Rows[i].Cells["Model"].Value as Bitmap;
            KnView.Rows.Clear(); int rowc = 0;
            foreach (Bitmap bmp in shown) if (bmp != null) bmp.Dispose();

            // The loop below reads ncount entries from each array, so the arrays must hold at
            // least NCOUNT neurons.
            ncount = _cognisight.DalneZo.NCOUNT;
            Byte[] cxt;
            int[] aif;
            int[] minf;
            int[] cat;
            Byte[,] compo;
            _cognisight.DalneZo.ReadNeurons(out cxt, out aif, out minf, out cat, out compo);

            for (int i = 0; i < ncount; i++)
            {
                // A context of 0 shows every neuron; for example, 2 shows only the neurons whose
                // context byte is 2.
                if ((cxt[i] == ContextUpDown.Value) || (ContextUpDown.Value == 0))
                {
                    KnView.Rows.Add();
                    // The table was cleared above, so rowc is always the index of the row just
                    // added.
                    KnView.Rows[rowc].Height = 30;
                    KnView.Rows[rowc].Cells["Nid"].Value = Convert.ToString(i);
                    KnView.Rows[rowc].Cells["Ctxt"].Value = Convert.ToString(cxt[i]);
                    // The low 15 bits hold the category and bit 15 flags a degenerated neuron:
                    // 0x8005 shows category 5 with Degenerated checked.
                    KnView.Rows[rowc].Cells["Cat"].Value = Convert.ToString(cat[i] & 0x7FFF);
                    KnView.Rows[rowc].Cells["Aif"].Value = Convert.ToString(aif[i]);
                    if ((cat[i] & 0x8000) != 0) KnView.Rows[rowc].Cells["Deg"].Value = CheckState.Checked;
                    KnView.Rows[rowc].Cells["Minif"].Value = Convert.ToString(minf[i]);
                    Bitmap pct;
                    _cognisight.ReadModel(i, out pct, 1); //get neuron pattern picture
                    KnView.Rows[rowc].Cells["Model"].Value = pct;
                    rowc++;

                }
            }
            // The count covers only the rows that passed the context filter, not all NCOUNT
            // neurons.
            txncount.Text = rowc.ToString();
        }

        private void frImageKn_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only the user's close hides the window; an exit or shutdown closes it.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                this.Hide();
            }
        }
    }
}
