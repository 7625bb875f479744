using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MelneVia;
using OblaTo.Cognisight;
using OblaTo.Project;
using Xunit;

namespace Tests
{
    public class MelneViaTests : IDisposable
    {
        readonly string home = Path.Combine(Path.GetTempPath(), "melnevia-" + Guid.NewGuid().ToString("N"));
        FrMain main;

        public MelneViaTests()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
        }

        public void Dispose()
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().ToArray()) f.Dispose();
            Environment.SetEnvironmentVariable("WIA_SCANNER_IMAGE", null);
        }

        // White 200 x 160 with two red squares and a blue one, 12 x 12.
        static string Picture(string name)
        {
            string file = Path.Combine(Path.GetTempPath(), name);
            using (Bitmap bmp = new Bitmap(200, 160))
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.White);
                g.FillRectangle(new SolidBrush(Color.FromArgb(200, 30, 30)), 20, 20, 12, 12);
                g.FillRectangle(new SolidBrush(Color.FromArgb(200, 30, 30)), 120, 30, 12, 12);
                g.FillRectangle(new SolidBrush(Color.FromArgb(30, 30, 200)), 60, 100, 12, 12);
                bmp.Save(file, ImageFormat.Png);
            }
            return file;
        }

        static T Open<T>() where T : Form
        {
            return Application.OpenForms.OfType<T>().Last();
        }

        static void Later(Action action)
        {
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += delegate { timer.Stop(); action(); };
            timer.Start();
        }

        FrMain Start(bool programmer)
        {
            Later(() => Ui.Click(Open<frLogin>(), programmer ? "btSupervisor" : "btUser"));
            main = new FrMain();
            main.Show();
            return main;
        }

        T Get<T>(string name) { return (T)Ui.Field(main, name); }
        CogniSight CS { get { return Get<CogniSight>("CS"); } }
        string Dir { get { return Get<string>("_directory"); } }

        void Mouse(string handler, MouseButtons button, int x, int y)
        {
            Ui.Call(main, handler, null, new MouseEventArgs(button, 1, x, y, 0));
        }

        void LoadPicture(string file)
        {
            Ui.Answer(main, "openFD", file);
            Ui.Click(main, "btLoadImage");
        }

        // Learns colour 1 on the first red square, and searches the whole image.
        void Teach()
        {
            LoadPicture(Picture("spots.png"));
            Get<ToolStripComboBox>("tsCatList").SelectedIndex = 1;
            Mouse("picViewPort_MouseMove", MouseButtons.None, 26, 26);
            Mouse("picViewPort_MouseClick", MouseButtons.Right, 26, 26);
            Mouse("picSource_MouseMove", MouseButtons.Left, 0, 0);
            Mouse("picSource_MouseMove", MouseButtons.Right, 200, 160);
            Get<ToolStripComboBox>("comboShowVO").SelectedIndex = 1;
        }

        string[] ReportRow(int index)
        {
            int length = 0; string[] data = null;
            Get<GridReport.GVGridView>("gvImageReport").ReadRow(index, ref length, ref data);
            return data;
        }

        [Fact]
        public void LoginAsUserHidesTheProgrammersTools()
        {
            LoginReady seen = null;
            frLogin login = new frLogin();
            login.LoginChanged += (s, e) => seen = e;
            login.Show();
            Ui.Click(login, "btUser");
            Assert.False(seen.user);

            Start(false);
            Assert.False(Get<MenuStrip>("menuMain").Visible);
            Assert.False(Get<ToolStrip>("tsControls").Visible);
            Assert.False(Get<PictureBox>("pictROI").Visible);
            Assert.True(Get<Button>("btCount").Visible);
            Assert.False(Get<Button>("btScan").Enabled);      // no scanner attached
        }

        [Fact]
        public void TeachCountAndReopenFromTheReport()
        {
            Start(true);
            Assert.True(Get<MenuStrip>("menuMain").Visible);
            Teach();
            Assert.Equal("1", Get<ToolStripTextBox>("txNcount").Text);
            Mouse("picViewPort_MouseMove", MouseButtons.None, 126, 36);     // hover the other square
            Assert.Equal("Color1", Get<Label>("lblCatReco").Text);

            Ui.Click(main, "btCount");
            Assert.Equal(new[] { "spots.png", "2", "2" }, ReportRow(0));
            Assert.Equal(2, CS.VObjects.Count);
            Assert.True(File.Exists(Path.Combine(Dir, "Temp_spots.png")));

            LoadPicture(Picture("other.png"));
            Assert.Empty(CS.VObjects);
            GridReport.GVGridView report = Get<GridReport.GVGridView>("gvImageReport");
            report.SelectRow(0);
            Ui.Call(report, "Report_RowHeaderMouseClick", null, new DataGridViewCellMouseEventArgs(-1, 0, 0, 0, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0)));
            Assert.Equal("spots.png", Get<string>("_imageFileName"));
            Assert.Equal(2, CS.VObjects.Count);

            Get<ToolStripComboBox>("comboShowVO").SelectedIndex = 0;
            Ui.Click(main, "tsRefresh");
            Assert.True(CS.VObjects.Count > 2);                 // every point, not spots
        }

        [Fact]
        public void EraseForgetAndUndoTraining()
        {
            Start(true);
            Teach();
            Ui.Click(main, "btUndo");                           // back to before the first learn
            Assert.Equal(0, CS.DalneZo.NCOUNT);
            Mouse("picViewPort_MouseClick", MouseButtons.Right, 26, 26);
            Mouse("picViewPort_MouseMove", MouseButtons.None, 126, 36);
            Mouse("picViewPort_MouseClick", MouseButtons.Right, 126, 36);
            Assert.Equal(1, CS.DalneZo.NCOUNT);                 // the second square is known already
            Mouse("picViewPort_MouseMove", MouseButtons.None, 100, 80);
            Mouse("picViewPort_MouseClick", MouseButtons.Right, 100, 80);
            Assert.Equal(2, CS.DalneZo.NCOUNT);                 // white learned as colour 1

            Ui.Click(main, "btUndo");
            Assert.Equal(1, CS.DalneZo.NCOUNT);
            Assert.Equal("1", Get<ToolStripTextBox>("txNcount").Text);

            Ui.Click(main, "btForget");
            Mouse("picViewPort_MouseMove", MouseButtons.Right, 26, 26);   // the eraser learns background
            byte context; int aif, minif, category; byte[] vector;
            CS.DalneZo.ReadNeuron(0, out context, out aif, out minif, out category, out vector);
            Assert.Equal(0x8001, category);                     // its field shrank to nothing

            Ui.Click(main, "btForgetAll");
            Assert.Equal(0, CS.DalneZo.NCOUNT);
        }

        [Fact]
        public void NewProjectAndColourSettings()
        {
            Start(true);
            Teach();
            Ui.Click(main, "MenuNewPrj");
            Assert.Equal(0, CS.DalneZo.NCOUNT);
            VisualExpert expert = Get<VisualExpert>("Expert");
            Assert.Equal(new[] { 5, 5, 3 }, new[] { expert.Width, expert.Height, expert.FeatureId });
            Assert.Equal(new[] { "Cursor", "Color1" }, expert.CategoryNames.ToArray());

            frExpert settings = Open<frExpert>();
            bool changed = false;
            settings.ExpertChanged += (s, e) => changed = true;
            ((ListBox)Ui.Field(settings, "lbCategories")).SelectedIndex = 1;
            ((TextBox)Ui.Field(settings, "txName")).Text = "Red";
            Ui.Click(settings, "btRename");
            ((TextBox)Ui.Field(settings, "txName")).Text = "Blue";
            Ui.Click(settings, "btAdd");
            ((NumericUpDown)Ui.Field(settings, "nudWidth")).Value = 7;
            Ui.Click(settings, "btApply");
            Assert.True(changed);
            Assert.Equal(new[] { "Cursor", "Red", "Blue" }, expert.CategoryNames.ToArray());
            Assert.Equal(7, CS.ROIWIDTH);
            Assert.Equal(new[] { "Cursor", "Red", "Blue" }, Get<ToolStripComboBox>("tsCatList").Items.Cast<string>().ToArray());
            int length = 0; string[] headers = null;
            Get<GridReport.GVGridView>("gvImageReport").ReadHeaders(ref length, ref headers);
            Assert.Equal(new[] { "Image", "Red", "Blue", "Total" }, headers);

            Ui.Click(main, "menuColorSettings");
            Assert.NotSame(settings, Open<frExpert>());
        }

        [Fact]
        public void SaveLoadAndExitProjects()
        {
            Start(true);
            Teach();
            string project = Path.Combine(Dir, "Projects", "red.csp");
            Ui.Answer(main, "saveFD", project);
            Ui.Click(main, "MenuSaveAsPrj");
            Assert.True(File.Exists(Path.ChangeExtension(project, "xml")));
            Assert.Equal(new[] { "red", "Select new file" }, Get<ComboBox>("comboPrj").Items.Cast<string>().ToArray());
            Ui.Click(main, "btCount");

            Ui.Click(main, "btForgetAll");
            Ui.Answer(main, "openFD", project);
            Ui.Click(main, "MenuLoadPrj");
            Assert.Equal(1, CS.DalneZo.NCOUNT);
            Assert.Equal(1, Get<ToolStripComboBox>("comboShowVO").SelectedIndex);

            main.FormClosing -= (FormClosingEventHandler)Delegate.CreateDelegate(typeof(FormClosingEventHandler), main, "FrMain_FormClosing");
            Ui.Click(main, "MenuExit");
            Assert.True(File.Exists(Path.Combine(Dir, "Projects", "Last.csp")));
            Assert.True(File.Exists(Path.Combine(Dir, "Projects", "Last.xml")));
            Assert.False(File.Exists(Path.Combine(Dir, "Temp_spots.png")));
            Assert.False(File.Exists(Path.Combine(Dir, "Temp_spots.xml")));
        }

        [Fact]
        public void ScanAndCountAtAnAddedResolution()
        {
            Environment.SetEnvironmentVariable("WIA_SCANNER_IMAGE", Picture("glass.png"));
            Start(true);
            Teach();
            Ui.Click(main, "menuScannerSettings");
            frScanner settings = Open<frScanner>();
            ScannerReady added = null;
            settings.ScannerChanged += (s, e) => added = e;
            ((NumericUpDown)Ui.Field(settings, "nudDpi")).Value = 20;
            ((TextBox)Ui.Field(settings, "txDescr")).Text = "Tiny (20 dpi)";
            ((NumericUpDown)Ui.Field(settings, "nudWidth")).Value = 10;
            Ui.Click(settings, "btAdd");
            Assert.Equal(20, added.DPI);
            Assert.Equal(10, main.scanW);
            ComboBox dpi = Get<ComboBox>("comboDPI");
            Assert.Equal("Tiny (20 dpi)", dpi.Items[dpi.Items.Count - 1]);

            dpi.SelectedIndex = dpi.Items.Count - 1;
            Ui.Click(main, "btScanCount");
            Assert.Equal(new Size(200, 160), Get<PictureBox>("picSource").Image.Size);
            Assert.Equal("200 x 160", Get<Label>("labelScanInfo").Text);
            Assert.Equal(new[] { "2", "2" }, ReportRow(0).Skip(1).ToArray());
        }

        [Fact]
        public void SaveImageKnowledgeViewAndExport()
        {
            Start(true);
            Teach();
            Ui.Click(main, "btCount");
            string png = Path.Combine(home, "saved.png");
            Ui.Answer(main, "saveFD", png);
            Ui.Click(main, "btSaveImage");
            using (Image saved = Image.FromFile(png)) Assert.Equal(new Size(200, 160), saved.Size);
            CS.LoadVObjects(Path.ChangeExtension(png, "xml"));
            Assert.Equal(2, CS.VObjects.Count);

            Ui.Call(main, "menuViewKn_Click", null, EventArgs.Empty);
            frImageKn knowledge = Open<frImageKn>();
            knowledge.UpdatePanel();
            DataGridView view = (DataGridView)Ui.Field(knowledge, "KnView");
            Assert.Equal("1", view.Rows[0].Cells["Cat"].Value);
            Assert.Equal("1", ((TextBox)Ui.Field(knowledge, "txncount")).Text);

            string objects = Path.Combine(home, "objects.xml");
            Ui.Answer(main, "saveFD", objects);
            Ui.Call(main, "btExportVO_Click", null, EventArgs.Empty);
            Assert.True(File.Exists(objects));
        }
    }
}
