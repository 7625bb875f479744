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
        private int MAXCOMP = 256;

        public frImageKn()
        {
            InitializeComponent();
        }

        private void frImageKn_Load(object sender, EventArgs e)
        {
            KnView.AutoResizeColumns();
            ContextUpDown.Value = DefaultContext;
        }

        private void ContextUpDown_ValueChanged(object sender, EventArgs e)
        {
            UpdatePanel();
        }

        public void UpdatePanel() {
            w = _cognisight.ROIWIDTH; h = _cognisight.ROIHEIGHT;
            hb = w / _cognisight.BWIDTH; vb = h / _cognisight.BHEIGHT;
            KnView.Rows.Clear(); int rowc = 0;

            ncount = _cognisight.DalneZo.NCOUNT;
            Byte[] cxt = new Byte[ncount];
            int[] aif = new int[ncount];
            int[] minf = new int[ncount];
            int[] cat = new int[ncount];
            Byte[,] compo = new byte[ncount, MAXCOMP];
            _cognisight.DalneZo.ReadNeurons(out cxt, out aif, out minf, out cat, out compo);

            for (int i = 0; i < ncount; i++)
            {
                if ((cxt[i] == ContextUpDown.Value) || (ContextUpDown.Value == 0))
                {
                    KnView.Rows.Add();
                    KnView.Rows[rowc].Height = 30;
                    KnView.Rows[rowc].Cells["Nid"].Value = Convert.ToString(i);
                    KnView.Rows[rowc].Cells["Ctxt"].Value = Convert.ToString(cxt[i]);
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
            txncount.Text = rowc.ToString();
        }

        private void frImageKn_FormClosing(object sender, FormClosingEventArgs e)
        {
            e.Cancel = true;
            this.Hide();
        }
    }
}
