/*
 * Drives the MelneVia application end to end. FrMain is built after a login choice; the tests then
 * load images, teach colours with simulated mouse events and count objects into the report grid.
 * They also save, load and reset projects and change scanner and colour settings. Private
 * handlers, controls and fields are reached by name through Ui, and file dialogs get their reply
 * through Ui.Answer before the click that opens them. Each test instance points XDG_CONFIG_HOME at
 * its own new temp folder, and Dispose closes every open form and clears the scanner image
 * variable.
 */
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
        /// <summary>
        /// A Guid in the name gives every test instance a folder of its own.
        /// </summary>
        readonly string home = Path.Combine(Path.GetTempPath(), "melnevia-" + Guid.NewGuid().ToString("N"));
        FrMain main;

        public MelneViaTests()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
        }

        public void Dispose()
        {
            // The open forms are copied to an array first, since disposing a form removes it from
            // Application.OpenForms while the collection is being walked.
            foreach (Form f in Application.OpenForms.Cast<Form>().ToArray()) f.Dispose();
            Environment.SetEnvironmentVariable("WIA_SCANNER_IMAGE", null);
        }

        // White 200 x 160 with two red squares and a blue one, 12 x 12.
        static string Picture(string name)
        {
            // The file keeps the same name on every call, so a later call overwrites it.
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
            // Last takes the most recently opened form of that type, so a fresh settings window is
            // picked over any older one.
            return Application.OpenForms.OfType<T>().Last();
        }

        static void Later(Action action)
        {
            // The tick runs once, and only while a message loop is pumping. This lets a click
            // scheduled before new FrMain() reach the login form opened while FrMain is built or
            // shown.
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += delegate { timer.Stop(); action(); };
            timer.Start();
        }

        FrMain Start(bool programmer)
        {
            // When programmer is true the supervisor login is chosen, which shows the programmer's
            // tools; otherwise the user login is chosen.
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
            // Each call passes one click and no wheel movement at the given point.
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
            // Category 1 is Color1. The right-click below learns it at (26, 26), the centre of the
            // square at (20, 20).
            Get<ToolStripComboBox>("tsCatList").SelectedIndex = 1;
            Mouse("picViewPort_MouseMove", MouseButtons.None, 26, 26);
            Mouse("picViewPort_MouseClick", MouseButtons.Right, 26, 26);
            Mouse("picSource_MouseMove", MouseButtons.Left, 0, 0);
            Mouse("picSource_MouseMove", MouseButtons.Right, 200, 160);
            // Index 1 of comboShowVO shows found objects as spots; index 0 shows every point.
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
            // The second red square is recognised as the colour taught on the first.
            Assert.Equal("Color1", Get<Label>("lblCatReco").Text);

            Ui.Click(main, "btCount");
            // The row holds the file name, the count for Color1 and the total.
            Assert.Equal(new[] { "spots.png", "2", "2" }, ReportRow(0));
            Get<ToolStripTextBox>("txRadius").Text = "";                   // cleared to type a new radius
            // An emptied radius box leaves feature parameter 3 at 5.
            Assert.Equal(5, Get<VisualExpert>("Expert").FeatureParameters[3]);
            Assert.Equal(2, CS.VObjects.Count);
            // Counting writes a Temp_ copy of the image in the application folder; Exit removes
            // it, as the save test checks.
            Assert.True(File.Exists(Path.Combine(Dir, "Temp_spots.png")));

            string other = Path.Combine(Path.GetTempPath(), "other.bmp");   // larger, 24-bit
            using (Bitmap bmp = new Bitmap(400, 320, PixelFormat.Format24bppRgb))
            {
                using (Graphics g = Graphics.FromImage(bmp)) g.Clear(Color.FromArgb(30, 160, 30));
                bmp.Save(other, ImageFormat.Bmp);
            }
            LoadPicture(other);
            // Loading another image drops the objects found on the last one.
            Assert.Empty(CS.VObjects);
            PictureBox view = Get<PictureBox>("picViewPort");
            view.Refresh();
            using (Bitmap shown = new Bitmap(1, 1))                           // what the screen shows
            {
                // Copying one screen pixel at (50, 50) of the view checks that the new, larger
                // 24-bit image is what is painted.
                using (Graphics g = Graphics.FromImage(shown)) g.CopyFromScreen(view.PointToScreen(new Point(50, 50)), Point.Empty, shown.Size);
                Assert.Equal(Color.FromArgb(30, 160, 30).ToArgb(), shown.GetPixel(0, 0).ToArgb());
            }
            Mouse("picViewPort_MouseMove", MouseButtons.None, 390, 310);
            Ui.Click(main, "btCount");

            // Clicking the first report row reopens spots.png and its two counted objects.
            Ui.ClickRowHeader((DataGridView)Ui.Field(Get<GridReport.GVGridView>("gvImageReport"), "Report"), 0);
            Assert.Equal("spots.png", Get<string>("_imageFileName"));
            Assert.Equal(2, CS.VObjects.Count);

            Get<ToolStripComboBox>("comboShowVO").SelectedIndex = 0;
            Ui.Click(main, "tsRefresh");
            Assert.True(CS.VObjects.Count > 2);                 // every point, not spots
        }

        [Fact]
        public void LimitedRegionFollowsClicksAndTheThumbnail()
        {
            Start(true);
            Teach();
            string large = Path.Combine(Path.GetTempPath(), "large.png");
            using (Bitmap bmp = new Bitmap(2000, 2000))
            {
                using (Graphics g = Graphics.FromImage(bmp)) g.Clear(Color.White);
                bmp.Save(large, ImageFormat.Png);
            }
            LoadPicture(large);
            Mouse("picViewPort_MouseClick", MouseButtons.Left, 1990, 1990);
            // 1990 - 64 would give 1926, but the region is pulled back to 1872, 128 short of the
            // 2000 edge, so that it stays inside the image.
            Assert.Equal(new Point(1872, 1872), Get<Rectangle>("ROSltd").Location);   // inside the image

            Panel panel = Get<Panel>("panelViewPort");
            // Set with positive values, AutoScrollPosition reads back negative, hence -500.
            panel.AutoScrollPosition = new Point(500, 500);
            // The click is 10 pixels above the bottom of the visible area.
            Mouse("picViewPort_MouseClick", MouseButtons.Left, 600, 500 + panel.ClientSize.Height - 10);
            Assert.Equal(-500, panel.AutoScrollPosition.X);    // only the bottom edge was crossed

            Mouse("picSource_MouseMove", MouseButtons.Left, 15, 15);
            Mouse("picSource_MouseUp", MouseButtons.Left, 15, 15);
            Mouse("picSource_MouseMove", MouseButtons.Left, -35, -33);   // past the left and top
            Mouse("picSource_MouseUp", MouseButtons.Left, -35, -33);
            // The region is held at the image's top-left corner rather than going negative.
            Assert.Equal(Point.Empty, Get<Rectangle>("ROSltd").Location);
        }

        [Fact]
        public void EraseForgetAndUndoTraining()
        {
            Start(true);
            Teach();
            Ui.Click(main, "btUndo");                           // back to before the first learn
            Assert.Equal(0, CS.DalneZo.NCOUNT);
            // Relearning the first square brings back one neuron.
            Mouse("picViewPort_MouseClick", MouseButtons.Right, 26, 26);
            Mouse("picViewPort_MouseMove", MouseButtons.None, 126, 36);
            Mouse("picViewPort_MouseClick", MouseButtons.Right, 126, 36);
            Assert.Equal(1, CS.DalneZo.NCOUNT);                 // the second square is known already
            Mouse("picViewPort_MouseMove", MouseButtons.None, 100, 80);
            Mouse("picViewPort_MouseClick", MouseButtons.Right, 100, 80);
            Assert.Equal(2, CS.DalneZo.NCOUNT);                 // white learned as colour 1

            // A second undo removes only the neuron made by the last learn, and the count box
            // follows.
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
            // A new project empties the network and resets the expert to a 5 x 5 region, feature 3
            // and the two default categories.
            Ui.Click(main, "MenuNewPrj");
            Assert.Equal(0, CS.DalneZo.NCOUNT);
            Assert.Equal("0", Get<ToolStripTextBox>("txNcount").Text);
            VisualExpert expert = Get<VisualExpert>("Expert");
            Assert.Equal(new[] { 5, 5, 3 }, new[] { expert.Width, expert.Height, expert.FeatureId });
            Assert.Equal(new[] { "Cursor", "Color1" }, expert.CategoryNames.ToArray());

            // The new project opens the colour settings window, which the test then edits.
            frExpert settings = Open<frExpert>();
            bool changed = false;
            settings.ExpertChanged += (s, e) => changed = true;
            ((ListBox)Ui.Field(settings, "lbCategories")).SelectedIndex = 1;
            ((TextBox)Ui.Field(settings, "txName")).Text = "Red";
            Ui.Click(settings, "btRename");
            ((TextBox)Ui.Field(settings, "txName")).Text = "Blue";
            Ui.Click(settings, "btAdd");
            ((NumericUpDown)Ui.Field(settings, "nudWidth")).Value = 7;
            // Apply raises ExpertChanged and passes the renamed and added categories and the width
            // of 7 on to the expert, the region size, the category list and the report's headers.
            Ui.Click(settings, "btApply");
            Assert.True(changed);
            Assert.Equal(new[] { "Cursor", "Red", "Blue" }, expert.CategoryNames.ToArray());
            Assert.Equal(7, CS.ROIWIDTH);
            Assert.Equal(new[] { "Cursor", "Red", "Blue" }, Get<ToolStripComboBox>("tsCatList").Items.Cast<string>().ToArray());
            int length = 0; string[] headers = null;
            Get<GridReport.GVGridView>("gvImageReport").ReadHeaders(ref length, ref headers);
            Assert.Equal(new[] { "Image", "Red", "Blue", "Total" }, headers);

            Ui.Click(main, "menuColorSettings");
            // Opening the colour settings again gives a new window, not the one opened by the new
            // project.
            Assert.NotSame(settings, Open<frExpert>());
        }

        [Fact]
        public void SaveLoadAndExitProjects()
        {
            Start(true);
            Teach();
            Get<VisualExpert>("Expert").FeatureParameters[4] = 250;   // a resolution not in the list
            string project = Path.Combine(Dir, "Projects", "red.v2.csp");
            Ui.Answer(main, "saveFD", project);
            // Save As also writes an .xml beside the .csp, and the project list shows red.v2 with
            // only the last extension removed.
            Ui.Click(main, "MenuSaveAsPrj");
            Assert.True(File.Exists(Path.ChangeExtension(project, "xml")));
            ComboBox list = Get<ComboBox>("comboPrj");
            Assert.Equal(new[] { "red.v2", "Select new file" }, list.Items.Cast<string>().ToArray());
            Ui.Answer(main, "saveFD", Path.Combine(Dir, "Projects", "blue.csp"));
            Ui.Click(main, "MenuSaveAsPrj");
            Ui.Click(main, "btCount");

            Ui.Click(main, "btForgetAll");
            Get<ToolStripComboBox>("comboShowVO").SelectedIndex = 0;
            list.SelectedIndex = list.Items.IndexOf("red.v2");
            // Closing the list on red.v2 loads that project: its one neuron, the spots display,
            // the two objects of its region and the 250 dpi resolution entered as a custom item.
            Ui.Call(main, "comboPrj_DropDownClosed", null, EventArgs.Empty);
            Assert.Equal(1, CS.DalneZo.NCOUNT);
            Assert.Equal(1, Get<ToolStripComboBox>("comboShowVO").SelectedIndex);
            Assert.Equal(2, CS.VObjects.Count);                 // the limited region's spots, not points
            Assert.Equal("custom (250 dpi)", Get<ComboBox>("comboDPI").SelectedItem);

            string png = Path.Combine(home, "saved.png");
            Ui.Answer(main, "saveFD", png);
            Ui.Click(main, "btSaveImage");
            // The .xml is deleted so that the next save must recreate it.
            File.Delete(Path.ChangeExtension(project, "xml"));
            Ui.Click(main, "MenuSavePrj");                     // the project loaded, not the image
            Assert.True(File.Exists(Path.ChangeExtension(project, "xml")));
            using (Image saved = Image.FromFile(png)) Assert.Equal(new Size(200, 160), saved.Size);

            Ui.Click(main, "MenuExit");
            Application.DoEvents();     // takes the quit message that no message loop runs here
            // Exit saves the project as Last and removes the Temp_ image and its .xml.
            Assert.True(File.Exists(Path.Combine(Dir, "Projects", "Last.csp")));
            Assert.True(File.Exists(Path.Combine(Dir, "Projects", "Last.xml")));
            Assert.False(File.Exists(Path.Combine(Dir, "Temp_spots.png")));
            Assert.False(File.Exists(Path.Combine(Dir, "Temp_spots.xml")));
        }

        [Fact]
        public void ScanAndCountAtAnAddedResolution()
        {
            // With this variable set before Start, the scan returns this 200 x 160 picture, as the
            // assertions after btScanCount check.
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
            // Adding the resolution reports its 20 dpi through ScannerChanged and sets FrMain's
            // scan width to 10.
            Assert.Equal(20, added.DPI);
            Assert.Equal(10, main.scanW);
            ComboBox dpi = Get<ComboBox>("comboDPI");
            Assert.Equal("Tiny (20 dpi)", dpi.Items[dpi.Items.Count - 1]);

            dpi.SelectedIndex = dpi.Items.Count - 1;
            Ui.Click(main, "btScanCount");
            // The scanned image keeps its 200 x 160 size at the new resolution, and the report
            // counts two Color1 objects and two in all.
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
            // Saving the image also writes the found objects to an .xml of the same name, which
            // loads back as the two objects.
            CS.LoadVObjects(Path.ChangeExtension(png, "xml"));
            Assert.Equal(2, CS.VObjects.Count);

            Ui.Call(main, "menuViewKn_Click", null, EventArgs.Empty);
            frImageKn knowledge = Open<frImageKn>();
            // The knowledge window shows one neuron of category 1.
            knowledge.UpdatePanel();
            DataGridView view = (DataGridView)Ui.Field(knowledge, "KnView");
            Assert.Equal("1", view.Rows[0].Cells["Cat"].Value);
            Assert.Equal("1", ((TextBox)Ui.Field(knowledge, "txncount")).Text);

            string objects = Path.Combine(home, "objects.xml");
            // The region's corner sits 64 left of and above the click: 140 - 64 = 76 and 90 - 64 =
            // 26.
            Mouse("picViewPort_MouseClick", MouseButtons.Left, 140, 90);   // the limited region at 76, 26
            int x = CS.VObjects[0].X;
            Ui.Answer(main, "saveFD", objects);
            Ui.Call(main, "btExportVO_Click", null, EventArgs.Empty);
            Assert.True(File.Exists(objects));
            File.Delete(objects);
            // A null answer acts as a cancelled dialog: no file is written, and the objects stay
            // where they were.
            Ui.Answer(main, "saveFD", null);
            Ui.Call(main, "btExportVO_Click", null, EventArgs.Empty);
            Assert.False(File.Exists(objects));                 // cancelled
            Assert.Equal(x, CS.VObjects[0].X);
        }
    }
}
