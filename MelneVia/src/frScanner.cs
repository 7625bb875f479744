/*
 * Adds a scanning resolution and sets the scan area of the main window. main must be assigned
 * before the form first loads: OnLoad copies main.scanW and main.scanH into the inputs. Add writes
 * both values back and then raises ScannerChanged with the resolution and description.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MelneVia
{
    /// <summary>
    /// Carries a scanning resolution in dots per inch and its description.
    /// </summary>
    public class ScannerReady : EventArgs
    {
        public readonly int DPI;
        public readonly string Descr;

        public ScannerReady(int dpi, string descr)
        {
            DPI = dpi;
            Descr = descr;
        }
    }

    /// <summary>
    /// Adds a scanning resolution to the main window's list, and sets the scan area in inches
    /// (main.scanW and main.scanH) that the main window passes to every scan.
    /// </summary>
    public class frScanner : Form
    {
        public delegate void ScannerChangedEvent(object sender, ScannerReady e);
        public event ScannerChangedEvent ScannerChanged;
        /// <summary>
        /// Used by OnLoad and btAdd_Click; a null value makes either of them throw.
        /// </summary>
        public FrMain main;

        /// <summary>
        /// Resolution from 10 to 2400 dpi, starting at 150.
        /// </summary>
        private NumericUpDown nudDpi = new NumericUpDown { Minimum = 10, Maximum = 2400, Value = 150 };
        private TextBox txDescr = new TextBox();
        private NumericUpDown nudWidth = new NumericUpDown { Minimum = 1, Maximum = 100 };
        private NumericUpDown nudHeight = new NumericUpDown { Minimum = 1, Maximum = 100 };

        public frScanner()
        {
            Text = "Scanner Settings";
            ClientSize = new Size(290, 160);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Button btAdd = new Button { Name = "btAdd", Text = "Add", Bounds = new Rectangle(200, 125, 80, 25) };
            btAdd.Click += btAdd_Click;
            string[] labels = { "Resolution (dpi)", "Description", "Scan width (in)", "Scan height (in)" };
            Control[] fields = { nudDpi, txDescr, nudWidth, nudHeight };
            // Lays out one row every 28 pixels. Row 2, for example, puts its label at y 68 and its
            // field at y 66.
            for (int i = 0; i < fields.Length; i++)
            {
                Controls.Add(new Label { Text = labels[i], Bounds = new Rectangle(10, 12 + i * 28, 110, 20) });
                fields[i].SetBounds(130, 10 + i * 28, 150, 20);
                Controls.Add(fields[i]);
            }
            Controls.Add(btAdd);
        }

        protected override void OnLoad(EventArgs e)
        {
            // NumericUpDown throws when main.scanW or main.scanH lies outside 1 to 100.
            nudWidth.Value = main.scanW;
            nudHeight.Value = main.scanH;
            base.OnLoad(e);
        }

        private void btAdd_Click(object sender, EventArgs e)
        {
            // The scan area is saved even when no one subscribes to ScannerChanged.
            main.scanW = (int)nudWidth.Value;
            main.scanH = (int)nudHeight.Value;
            if (ScannerChanged != null)
            {
                ScannerChanged(this, new ScannerReady((int)nudDpi.Value, txDescr.Text));
            }
        }
    }
}
