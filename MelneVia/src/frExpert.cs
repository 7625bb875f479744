/*
 * Edits a VisualExpert owned by the caller, in place, through a fixed-size dialog.
 * Show(VisualExpert) must run before any button is used, because every handler reads the stored
 * expert. The list box is owner-drawn: each row shows a colour swatch from CategoryColors beside
 * the matching entry of CategoryNames. Rename, Add and Color change the caller's lists at once.
 * Apply only copies width and height and then notifies subscribers through ExpertChanged.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using OblaTo.Project;

namespace MelneVia
{
    /// <summary>
    /// Raised when the expert has been edited; the expert itself was changed in place.
    /// </summary>
    public class ExpertReady : EventArgs
    {
    }

    /// <summary>
    /// Edits, in place, the expert it is shown with: the category names and colours (entry 0 is
    /// the cursor or background) and the region's width and height. Apply raises ExpertChanged.
    /// </summary>
    public class frExpert : Form
    {
        public delegate void ExpertChangedEvent(object sender, ExpertReady e);
        public event ExpertChangedEvent ExpertChanged;

        /// <summary>
        /// Set by Show(VisualExpert) and shared with the caller, so every edit lands in the
        /// caller's object.
        /// </summary>
        private VisualExpert _expert;
        private ListBox lbCategories = new ListBox();
        private TextBox txName = new TextBox();
        private NumericUpDown nudWidth = new NumericUpDown();
        private NumericUpDown nudHeight = new NumericUpDown();
        private ColorDialog colorDialog = new ColorDialog();

        public frExpert()
        {
            Text = "Color Settings";
            ClientSize = new Size(330, 230);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            lbCategories.SetBounds(10, 10, 180, 210);
            // Owner drawing lets lbCategories_DrawItem paint a swatch next to each name.
            lbCategories.DrawMode = DrawMode.OwnerDrawFixed;
            lbCategories.DrawItem += lbCategories_DrawItem;
            lbCategories.SelectedIndexChanged += lbCategories_SelectedIndexChanged;
            txName.SetBounds(200, 10, 120, 20);
            nudWidth.SetBounds(260, 130, 60, 20);
            nudHeight.SetBounds(260, 160, 60, 20);
            // With the range 1 to 1000, Show throws ArgumentOutOfRangeException when the expert's
            // width or height lies outside it, because NumericUpDown rejects such a value.
            nudWidth.Minimum = nudHeight.Minimum = 1;
            nudWidth.Maximum = nudHeight.Maximum = 1000;
            Controls.AddRange(new Control[] { lbCategories, txName, nudWidth, nudHeight,
                NewButton("btRename", "Rename", 40, btRename_Click), NewButton("btAdd", "Add", 70, btAdd_Click),
                NewButton("btColor", "Color...", 100, btColor_Click), NewButton("btApply", "Apply", 195, btApply_Click),
                new Label { Text = "Width", Bounds = new Rectangle(200, 132, 55, 20) },
                new Label { Text = "Height", Bounds = new Rectangle(200, 162, 55, 20) } });
        }

        private Button NewButton(string name, string text, int top, EventHandler click)
        {
            Button button = new Button { Name = name, Text = text, Bounds = new Rectangle(200, top, 120, 25) };
            button.Click += click;
            return button;
        }

        /// <summary>
        /// Hides the parameterless Form.Show so that the expert is stored and loaded into the
        /// controls before the form appears.
        /// </summary>
        public void Show(VisualExpert Expert)
        {
            _expert = Expert;
            // Setting SelectedIndex to 0 raises SelectedIndexChanged, which copies the first name
            // into txName. CategoryNames must therefore hold at least one entry.
            FillList(0);
            nudWidth.Value = Expert.Width;
            nudHeight.Value = Expert.Height;
            Show();
        }

        private void FillList(int selected)
        {
            lbCategories.Items.Clear();
            // The list box receives a snapshot of the names, so FillList must run again after each
            // change to CategoryNames.
            lbCategories.Items.AddRange(_expert.CategoryNames.ToArray());
            lbCategories.SelectedIndex = selected;
        }

        private void lbCategories_DrawItem(object sender, DrawItemEventArgs e)
        {
            if (e.Index < 0)
            {
                return;
            }
            e.DrawBackground();
            // A name that has no colour yet is drawn with a black swatch.
            Color color = e.Index < _expert.CategoryColors.Count ? _expert.CategoryColors[e.Index] : Color.Black;
            // The swatch is 20 pixels wide and inset by 2 on each side. For a row at y 16 with
            // height 16, it fills x 2 to 22 and y 18 to 30, and the text starts at x 26.
            e.Graphics.FillRectangle(new SolidBrush(color), e.Bounds.X + 2, e.Bounds.Y + 2, 20, e.Bounds.Height - 4);
            e.Graphics.DrawString(_expert.CategoryNames[e.Index], e.Font, new SolidBrush(e.ForeColor), e.Bounds.X + 26, e.Bounds.Y);
        }

        private void lbCategories_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (lbCategories.SelectedIndex >= 0)
            {
                txName.Text = _expert.CategoryNames[lbCategories.SelectedIndex];
            }
        }

        private void btRename_Click(object sender, EventArgs e)
        {
            // Writes the new name into the shared list, then refills the list box while keeping
            // the same row selected.
            _expert.CategoryNames[lbCategories.SelectedIndex] = txName.Text;
            FillList(lbCategories.SelectedIndex);
        }

        private void btAdd_Click(object sender, EventArgs e)
        {
            _expert.CategoryNames.Add(txName.Text);
            // Pads CategoryColors with white until it is as long as CategoryNames. This gives the
            // new entry a colour that btColor_Click can index. For example, 3 names and 3 colours
            // become 4 and 4.
            while (_expert.CategoryColors.Count < _expert.CategoryNames.Count)
            {
                _expert.CategoryColors.Add(Color.White);
            }
            // Selects the entry that was just added, which is the last one.
            FillList(_expert.CategoryNames.Count - 1);
        }

        private void btColor_Click(object sender, EventArgs e)
        {
            int index = lbCategories.SelectedIndex;
            // The dialog opens on the current colour. Only OK writes a colour back, and Invalidate
            // then repaints the swatches.
            colorDialog.Color = _expert.CategoryColors[index];
            if (colorDialog.ShowDialog() == DialogResult.OK)
            {
                _expert.CategoryColors[index] = colorDialog.Color;
                lbCategories.Invalidate();
            }
        }

        private void btApply_Click(object sender, EventArgs e)
        {
            // Names and colours have already been applied, so Apply only adds the size.
            _expert.Width = (int)nudWidth.Value;
            _expert.Height = (int)nudHeight.Value;
            // With no subscribers the event is null, so it is only raised when someone listens.
            if (ExpertChanged != null)
            {
                ExpertChanged(this, new ExpertReady());
            }
        }
    }
}
