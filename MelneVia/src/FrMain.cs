/*
 * Runs the main window of a colour spot counter. An image is loaded, scanned or picked back from
 * the report, then shown as a thumbnail in picSource and at full size in picViewPort, and CS
 * searches it for objects that are drawn and counted. Supervisors train by moving the ROI over
 * picViewPort and right-clicking: the neurons are saved for undo, CATL is written and CSR is set
 * to LEARN. RecoROS then searches either the small ROSltd region or, when counting, the ROSgr
 * region or the whole image. ApplyExpertSettings copies the VisualExpert into CS, the category
 * list, the report headers and the dpi box, and runs after InitProject, LoadProject and the expert
 * dialog. A project is a .csp written through CS plus an .xml written by the expert, and counted
 * images stay as Temp_ files in the data folder until Exit deletes them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using OblaTo.Project;
using OblaTo.Cognisight;
using WIA;
using System.Drawing.Imaging;
using System.IO;


namespace MelneVia
{
    public partial class FrMain : Form
    {        
        #region Globals

        CogniSight CS;
        VisualExpert Expert;        
        OblaTo.Utilities.DisplayHelper myColors;
        frExpert frmExpert;
        frScanner frmScanner;
        frLogin frmLogin;
        /// <summary>
        /// Pairs a scanning resolution with the text shown for it. scanInfo[i] matches comboDPI
        /// item i because every add in this form goes to both lists, in the same order.
        /// </summary>
        public class SCANNERINFO 
        {
            public int dpi;
            public string description;
            public SCANNERINFO(int dotperinch, string desc)
            {
                dpi = dotperinch;
                description = desc;
            }
        }

        /// <summary>
        /// Position and size of the ROI in picViewPort pixels, which are image pixels. Its size
        /// follows Expert.Width and Expert.Height, and its corner is written to ROILEFT and ROITOP
        /// as the mouse moves.
        /// </summary>
        Rectangle ROIgr = new Rectangle(0, 0, 0, 0);      // ROI normal part
        /// <summary>
        /// Shrink factor of the thumbnail, set by LoadImage. RecoROS multiplies ROSgr by it to get
        /// image coordinates.
        /// </summary>
        private int ZoomOut = 8;
        /// <summary>
        /// Kept in picSource (thumbnail) coordinates. A left drag moves it and a right drag resizes
        /// it.
        /// </summary>
        private Rectangle ROSgr = new Rectangle(10, 10, 128, 128); // Normal part when source is first shown
        /// <summary>
        /// Kept in image coordinates at 128 by 128. A click in picViewPort centres it on the ROI,
        /// and releasing the mouse over picSource moves it.
        /// </summary>
        private Rectangle ROSltd; // Limited part of the image to be processed
        private int ROS_ID = 0;   // type of roc in use: 0 = ROSltd, 1 = ROSgr
        /// <summary>
        /// Last category read from ROICAT. 0 draws no label.
        /// </summary>
        private int CatReco = 0;
        /// <summary>
        /// 65535 means no learning category has been chosen yet, and a plain right click refuses to
        /// learn while it stays.
        /// </summary>
        private int CatLearn = 65535;
        /// <summary>
        /// Folder two levels above UserAppDataPath. It holds Projects, Images and the Temp_ files.
        /// </summary>
        string _directory;
        private string _projectFileName = "";  // the project last saved or loaded
        private string _imageFileName = "";
        /// <summary>
        /// The full-size image. LoadImage must run after each change so CS.Bitmap and both picture
        /// boxes follow it.
        /// </summary>
        private Image _image;
        private Font myFont = new System.Drawing.Font("Arial", 8);
        private Pen myPen = new Pen(Color.Black);
        private SolidBrush myBrush = new SolidBrush(Color.Black);
        /// <summary>
        /// Taken from each Paint call's Graphics and used only inside that call.
        /// </summary>
        private Graphics myG;
        /// <summary>
        /// True until the login dialog reports otherwise. False hides the menu, the tool strip and
        /// the ROI preview, and makes counting search the whole image.
        /// </summary>
        public bool _supervisor = true;

        // scan control
        WIA.Device scanner = null;
        WIA.ImageFile wiaImage;
        public List<SCANNERINFO> scanInfo = new List<SCANNERINFO>();
        /// <summary>
        /// Scan area in inches. SetScannerProperties multiplies each by the dpi.
        /// </summary>
        public int scanW = 8;
        public int scanH = 8;        
        #endregion

        #region Initializations and project menu

        /// <summary>
        /// CS is created before any handler runs, because InitProject in Load and every later
        /// handler use it.
        /// </summary>
        public FrMain()
        {
            InitializeComponent();

            CS = new CogniSight(OblaTo.Platforms.Simulation);
            myColors = new OblaTo.Utilities.DisplayHelper();
        }

        /// <summary>
        /// Shows the login modally first, so _supervisor and control visibility are settled before
        /// the layout, folders, dpi list, scanner search and InitProject run.
        /// </summary>
        private void FrMain_Load(object sender, EventArgs e)
        {            
            frmLogin = new frLogin();
            frmLogin.LoginChanged += new frLogin.LoginChangedEvent(LoginChanged);
            frmLogin.ShowDialog();

            this.AutoSize = false;
            this.Left = 10;
            this.Top = 10;
            // The form is sized to the screen working area, and the view port and report are
            // stretched to fill it.
            this.Width = Screen.PrimaryScreen.WorkingArea.Size.Width - 50;
            this.Height = Screen.PrimaryScreen.WorkingArea.Size.Height - 20;
            panelViewPort.Width = this.Width - panelViewPort.Left - 20;
            panelViewPort.Height = this.Height - panelViewPort.Top - 40;
            
            picViewPort.Size = panelViewPort.Size;
            gvImageReport.Height = panelViewPort.Bottom - gvImageReport.Top;

            this.Text = this.Text + " version " + Application.ProductVersion;

            // Initialize projects
            ROSltd = new Rectangle(0, 0, 128, 128);
            // Drops the last two segments of UserAppDataPath. For A\B\C\D, lastSubdir and
            // appSubdir are 2 each, so Remove(7 - 4) leaves A\B.
            string str = Application.UserAppDataPath;
            string[] strArr = str.Split(new char[] { '\\', '/' });
            int len = Application.UserAppDataPath.Length;
            int lastSubdir = strArr[strArr.Length - 2].Length + 1; // 1 from the separator
            int appSubdir = strArr[strArr.Length - 1].Length + 1;  // 1 from the separator
            _directory = Application.UserAppDataPath.Remove(len - lastSubdir - appSubdir);
            if (!Directory.Exists(_directory + @"\Projects"))
            {
                Directory.CreateDirectory(_directory + @"\Projects");
            }
            UpdateComboPrjList();
            openFD.InitialDirectory = _directory + @"\Projects";
            saveFD.InitialDirectory = _directory + @"\Projects";

            if (!Directory.Exists(_directory + @"\Images"))
            {
                Directory.CreateDirectory(_directory + @"\Images");
            }

            // These four entries fill comboDPI in this order. InitProject takes its default dpi
            // from index 2, so it must run after them.
            scanInfo.Add(new SCANNERINFO(170, "Large (170 dpi)"));
            scanInfo.Add(new SCANNERINFO(200, "Medium (200 dpi)"));
            scanInfo.Add(new SCANNERINFO(225, "Small (225 dpi)"));
            scanInfo.Add(new SCANNERINFO(300, "Super fine (300 dpi)"));

            comboDPI.Items.Clear();
            for (int i = 0; i < scanInfo.Count; i++)
            {
                comboDPI.Items.Add(scanInfo[i].description);
            }
                       

            // Search for scanner
            DetectScanner();

            this.KeyPreview = true;
            // Initialize VObjects, Expert and DalneZo
            InitProject();
        }

        /// <summary>
        /// Raised by the login dialog while it is shown modally. e.user decides supervisor mode,
        /// and a non-supervisor sees no menu, tool strip, category label or ROI preview.
        /// </summary>
        private void LoginChanged(object sender, LoginReady e)
        {
            _supervisor = e.user;
            if (!_supervisor)
            {
                menuMain.Visible = false;
                tsControls.Visible = false;
                lblCatReco.Visible = false;
                pictROI.Visible = false;                                
            }
            else
            {
                menuMain.Visible = true;
                tsControls.Visible = true;
                lblCatReco.Visible = true;
                pictROI.Visible = true;                
            }            
        }

        private void FrMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Mono's Application.Exit raises FormClosing again, so the handler runs only once.
            FormClosing -= FrMain_FormClosing;
            Application.Exit();
        }
        
        /// <summary>
        /// Hands the image to CS, sizes the thumbnail and clears old objects. When neurons exist,
        /// it also moves the ROI back inside the image and reads its category.
        /// </summary>
        private void LoadImage()
        {
            CS.Bitmap = (Bitmap)_image;
            
            // Compute zoom parameter
            ZoomOut = Math.Max(_image.Width / 220, _image.Height / 300) + 1;
                        
            // With a 2200 by 3000 image, ZoomOut is max(10, 10) + 1 = 11, so the thumbnail is 200
            // by 272. The + 1 keeps the factor at least 1 for images smaller than the box.
            picSource.Width = _image.Width/ZoomOut;
            picSource.Height = _image.Height/ZoomOut;
            picSource.SizeMode = PictureBoxSizeMode.Zoom;
            picSource.Image = _image;

            // Objects from the previous image are dropped here, so callers that restore saved
            // objects must do so after this call.
            CS.VObjects.Clear();
            if (CS.DalneZo.NCOUNT != 0)
            {
                // The region may still stand where it was in a larger image.
                CS.MoveROI(Math.Min(CS.ROILEFT, _image.Width - CS.ROIWIDTH), Math.Min(CS.ROITOP, _image.Height - CS.ROIHEIGHT));
                // Setting CSR to RECO and then reading ROICAT is how this form gets the category
                // at the ROI throughout.
                CS.CSR = OblaTo.Registers.ControlRegisters.RECO;
                CatReco = CS.ROICAT;
            }

            // Mono draws a 24-bit image only when zoomed, so the view port gets a 32-bit copy.
            picViewPort.Image = new Bitmap(_image);
            // Lets pending paints run so the new image shows before any search that follows.
            Application.DoEvents();
            // The next search uses ROSltd unless a caller sets ROS_ID to 1 afterwards.
            ROS_ID = 0;            
        }

        /// <summary>
        /// Setting txRadius.Text in ApplyExpertSettings also runs this handler, so
        /// FeatureParameters must already have a fourth entry by then.
        /// </summary>
        private void txRadius_TextChanged(object sender, EventArgs e)
        {            
            // While the box is cleared or holds no number, the last radius stays.
            short radius;
            if (Int16.TryParse(txRadius.Text, out radius)) Expert.FeatureParameters[3] = radius;
        }
        #endregion        

        #region Processes

        /// <summary>
        /// Runs a search and repaints. ROS_ID picks the region, and comboShowVO picks between a
        /// point search and a spot search that uses the radius in FeatureParameters[3].
        /// </summary>
        private void RecoROS()
        {
            if (picViewPort.Image == null)
            {
                return;
            }

            CS.VObjects.Clear();

            // With no neurons nothing is searched, but the emptied object list is still repainted.
            if (CS.DalneZo.NCOUNT == 0)
            {
                picViewPort.Refresh();
                return;
            }

            this.Cursor = Cursors.WaitCursor;

            // ROS_ID 1 is the counting path. Supervisors count inside ROSgr scaled to the image
            // and others count the whole image; the result is added to the report and saved as
            // Temp_ files.
            if (ROS_ID == 1)
            {
                if (_supervisor)
                {
                    // Example: ROSgr (10, 10, 128, 128) with ZoomOut 11 becomes (110, 110, 1408,
                    // 1408) in image pixels.
                    CS.SetROS(ROSgr.X * ZoomOut, ROSgr.Y * ZoomOut, ROSgr.Width * ZoomOut, ROSgr.Height * ZoomOut);
                }
                else
                {
                    CS.SetROS(0, 0, CS.Bitmap.Width, CS.Bitmap.Height);
                }

                if (comboShowVO.SelectedIndex == 1)
                {
                    CS.SearchROS(true, Expert.FeatureParameters[3]);
                }
                else
                {
                    CS.SearchROS();
                }
                UpdateImageReport();

                //// save image and VO data in case user want to display again ////
                SaveImageAndData(_directory + @"\Temp_" + _imageFileName);
            }
            else
            {
                // ROS_ID 0 searches only the small ROSltd region around the ROI and adds nothing
                // to the report.
                CS.SetROS(ROSltd.X, ROSltd.Y, ROSltd.Width, ROSltd.Height);
                if (comboShowVO.SelectedIndex == 1)
                {
                    CS.SearchROS(true, Expert.FeatureParameters[3]);
                }
                else
                {
                    CS.SearchROS();
                }
            }
            picViewPort.Refresh();

            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Writes the image as PNG only when no file of that name exists yet. The objects go to a
        /// sibling .xml only when there are any; gvImageReport_SelectedRowChanged reads both back.
        /// </summary>
        private void SaveImageAndData(string ImageFullName)
        {            
            if (!File.Exists(ImageFullName))
            {
                using (FileStream file = File.Create(ImageFullName))
                {
                    _image.Save(file, ImageFormat.Png);
                }
            }

            if (CS.VObjects.Count != 0)
            {
                // Save VObjects
                string filename = Path.ChangeExtension(ImageFullName, "xml");
                CS.SaveVObjects(filename);
            }
            
        }
 
        /// <summary>
        /// Counting needs neurons. ROS_ID 1 makes RecoROS count and report instead of searching
        /// ROSltd.
        /// </summary>
        private void tsRefreshReco_Click(object sender, EventArgs e)
        {
            if (CS.DalneZo.NCOUNT == 0)
            {
                MessageBox.Show("You must load a knowledge first!");
                return;
            }
            ROS_ID = 1;
            RecoROS();
        }

        private void comboShowVO_Click(object sender, EventArgs e)
        {
            RecoROS();
        }

        /// <summary>
        /// Tallies objects by category and adds one row: the image name, the counts for categories
        /// 1 onward, then the total. With categories Cursor and Color1 the row is [name, Color1
        /// count, total], matching the headers from ApplyExpertSettings. Category 0 objects add to
        /// the total only.
        /// </summary>
        private void UpdateImageReport()
        {
            int[] categoryCounting = new int[Expert.CategoryNames.Count];

            for (int i = 0; i < CS.VObjects.Count; i++)
            {
                categoryCounting[CS.VObjects[i].Category] += 1;
            }
            string[] vals = new string[Expert.CategoryNames.Count + 1];                   
            vals[0] = _imageFileName;
            for (int i = 1; i < categoryCounting.Length; i++)
            {
                vals[i] = categoryCounting[i].ToString();
            }
            vals[Expert.CategoryNames.Count] = CS.VObjects.Count.ToString();
            gvImageReport.AddRow(vals, true);
        }

        /// <summary>
        /// The radius box shows only in spot mode, the only mode that passes the radius to
        /// SearchROS, and the search then reruns in the new mode.
        /// </summary>
        private void comboShowVO_DropDownClosed(object sender, EventArgs e)
        {
            if (comboShowVO.SelectedIndex == 1)
            {
                labelRadius.Visible = true;
                txRadius.Visible = true;
            }
            else
            {
                labelRadius.Visible = false;
                txRadius.Visible = false;
            }
            RecoROS();                
        }

        /// <summary>
        /// Reloads the image behind the selected report row from its Temp_ copy, when RecoROS made
        /// one, together with its saved objects.
        /// </summary>
        private void gvImageReport_SelectedRowChanged(object sender, GridReport.GVGridView.RowReady e)
        {
            string[] vals = new string[0];
            int selRow = 0;

            gvImageReport.ReadSelectedRow(ref selRow, ref vals);
            _imageFileName = vals[0];
            if (File.Exists(_directory + @"\Temp_" + _imageFileName))
            {
                // Reading all bytes into a MemoryStream leaves the file free, unlike
                // Image.FromFile, which holds it open.
                _image = Image.FromStream(new MemoryStream(File.ReadAllBytes(_directory + @"\Temp_" + _imageFileName)));
                // LoadImage clears the objects, so the saved ones are loaded after it.
                LoadImage();
                // Load VOs if exists
                string filename = Path.ChangeExtension(_directory + @"\Temp_" + _imageFileName, "xml");
                FileInfo fileinfo = new FileInfo(filename);
                if (fileinfo.Exists)
                {
                    CS.LoadVObjects(filename);
                }
                picViewPort.Refresh();
            }
        }

        private void btExportVO_Click(object sender, EventArgs e)
        {            
            saveFD.Filter = "Object files (*.xml)|*.xml";
            saveFD.CheckFileExists = false;
            if (saveFD.ShowDialog() == DialogResult.Cancel)
            {
                return;
            }
            // The coordinates are saved relative to ROSltd, and the objects are shifted back.
            for (int i = 0; i < CS.VObjects.Count; i++)
            {
                CS.VObjects[i].X -= ROSltd.Left;
                CS.VObjects[i].Y -= ROSltd.Top;
            }
            CS.SaveVObjects(saveFD.FileName);
            for (int i = 0; i < CS.VObjects.Count; i++)
            {
                CS.VObjects[i].X += ROSltd.Left;
                CS.VObjects[i].Y += ROSltd.Top;
            }
        }

        /// <summary>
        /// Index 0 of the category list is the background. Choosing it arms the eraser cursor and
        /// learning as 0; any other index arms the pipette.
        /// </summary>
        private void tsCatList_SelectedIndexChanged(object sender, EventArgs e)
        {            
            if (tsCatList.SelectedIndex < 0)
            {
                return;
            }
            
            CatLearn = tsCatList.SelectedIndex;

            if (CatLearn == 0)
            {
                picViewPort.Cursor = new System.Windows.Forms.Cursor(this.GetType(), "Eraser.cur");                
            }
            else
            {                
                picViewPort.Cursor = new System.Windows.Forms.Cursor(this.GetType(), "Pipette.cur");                
            }                         
        }

        /// <summary>
        /// Selects the current list entry for learning. Index 0 is refused here because btForget
        /// handles the background.
        /// </summary>
        private void btLearn_Click(object sender, EventArgs e)
        {
            
            if (tsCatList.SelectedIndex <= 0)
            {
                MessageBox.Show("Select a color first!");
                return;
            }     
            
            CatLearn = tsCatList.SelectedIndex;
            picViewPort.Cursor = new System.Windows.Forms.Cursor(this.GetType(), "Pipette.cur");            
        }

        /// <summary>
        /// With category 0, a right drag over picViewPort learns background continuously and a
        /// right click learns it once.
        /// </summary>
        private void btForget_Click(object sender, EventArgs e)
        {
            CatLearn = 0;
            picViewPort.Cursor = new System.Windows.Forms.Cursor(this.GetType(), "Eraser.cur");            
        }

        /// <summary>
        /// Erases all neurons, then writes MAXIF again from FeatureParameters[2] as
        /// ApplyExpertSettings does, and reruns the search.
        /// </summary>
        private void tbForgetAll_Click(object sender, EventArgs e)
        {
            CS.DalneZo.FORGET = 0;
            txNcount.Text = "0";
            CS.DalneZo.MAXIF = Expert.FeatureParameters[2];
            RecoROS();
        }

        /// <summary>
        /// Restores the neurons that picViewPort_MouseClick saved just before its last learn.
        /// </summary>
        private void tbUndo_Click(object sender, EventArgs e)
        {
            // An empty file (no neurons before the last learn) loads nothing, so the neurons are
            // erased first.
            CS.DalneZo.FORGET = 0;
            CS.DalneZo.LoadNeurons(_directory + @"\Projects\LastNeurons.knf");
            CS.DalneZo.MAXIF = Expert.FeatureParameters[2];
            txNcount.Text = Convert.ToString(CS.DalneZo.NCOUNT);
            RecoROS();
        }

        /// <summary>
        /// Enlarges a Width by Height block of BM by repeating whole pixels: each source pixel
        /// becomes a Zoom by Zoom square, so a 5 by 5 ROI at zoom 3 gives 15 by 15.
        /// </summary>
        private unsafe Bitmap ZoomROI(Bitmap BM, int X, int Y, int Width, int Height, int Zoom)
        {           
            Bitmap Result = new Bitmap(Width * Zoom, Height * Zoom, PixelFormat.Format24bppRgb); 
            BitmapData BMData = Result.LockBits(new Rectangle(0, 0, Result.Width, Result.Height), ImageLockMode.ReadWrite, Result.PixelFormat);

            // Rows are addressed through Stride, which can exceed Width * Zoom * 3 because of row
            // padding. Each pixel is 3 bytes in B, G, R order for Format24bppRgb.
            Byte* RPix = (Byte*)BMData.Scan0.ToPointer();
            for (int y = Y, k = 0; y < Y + Height; y++, k+= 1)
            {
                for (int x = X, l = 0; x < X + Width; x++, l+= 1)
                {                    
                    Color Col = BM.GetPixel(x, y);
                    for (int zy = 0; zy < Zoom; zy++)
                    {
                        for (int zx = 0; zx < Zoom; zx++)
                        {
                            // k and l count source rows and columns from 0, so the target row is k
                            // * Zoom + zy and the target column is l * Zoom + zx.
                            Byte* TPix = RPix + (k * Zoom + zy) * BMData.Stride + (l * Zoom + zx) * 3;
                            TPix[0] = Col.B;
                            TPix[1] = Col.G;
                            TPix[2] = Col.R; 
                        }                    
                    }                    
                }
            }

            // The bits must be unlocked before the bitmap can be shown.
            Result.UnlockBits(BMData);
            return (Result);
        }

        /// <summary>
        /// Opens the knowledge viewer on this form's CS; the menu item that leads here starts
        /// hidden.
        /// </summary>
        private void menuViewKn_Click(object sender, EventArgs e)
        {
            frImageKn frmIKn = new frImageKn();
            frmIKn._cognisight = CS;
            frmIKn.Show();
        }

        /// <summary>
        /// Each opening makes a new scanner dialog. It receives this form through main and reports
        /// added resolutions through ScannerChanged.
        /// </summary>
        private void menuScannerSettings_Click(object sender, EventArgs e)
        {
            frmScanner = new frScanner();
            frmScanner.ScannerChanged += new frScanner.ScannerChangedEvent(ScannerChanged);                
            frmScanner.main = this;
            frmScanner.Show();
        }

        /// <summary>
        /// Adds to scanInfo and comboDPI together so their indices stay matched.
        /// </summary>
        private void ScannerChanged(object sender, ScannerReady e)
        {
            scanInfo.Add(new SCANNERINFO(e.DPI, e.Descr));
            comboDPI.Items.Add(e.Descr);
        }

        /// <summary>
        /// The expert dialog is shown with Expert and raises ExpertChanged, which applies it again.
        /// </summary>
        private void menuColorSettings_Click(object sender, EventArgs e)
        {            
            frmExpert = new frExpert();
            frmExpert.ExpertChanged += new frExpert.ExpertChangedEvent(ExpertChanged);
            frmExpert.Show(Expert);            
        }

        private void ExpertChanged(object sender, ExpertReady e)
        {                        
            ApplyExpertSettings(Expert);            
        }

        /// <summary>
        /// Pushes the expert into CS and the UI, appending defaults for any missing
        /// FeatureParameters entry. Order matters: index 3 must exist before txRadius.Text is set,
        /// and index 4 before comboDPI.SelectedIndex is set, because both assignments raise
        /// handlers that write those entries.
        /// </summary>
        private void ApplyExpertSettings(VisualExpert Expert)
        {
            CS.ROIFEAT = Expert.FeatureId;
            CS.ROIWIDTH = Expert.Width;
            CS.ROIHEIGHT = Expert.Height;

            // Update RCE parameters
            CS.BWIDTH = Expert.FeatureParameters[0];
            CS.BHEIGHT = Expert.FeatureParameters[1];            
            // Parameter 2 feeds MAXIF and defaults to 1000. Parameters 0 and 1 are read without a
            // check, so they must already exist.
            if (Expert.FeatureParameters.Count < 3)
            {
                Expert.FeatureParameters.Add(1000);
            }
            CS.DalneZo.MAXIF = Expert.FeatureParameters[2];            
            if (Expert.FeatureParameters.Count < 4)
            {
                Expert.FeatureParameters.Add(5);
            }
            txRadius.Text = Expert.FeatureParameters[3].ToString();

            // Update Scanner Info
            Expert.Width = CS.ROIWIDTH;
            Expert.Height = CS.ROIHEIGHT;            
            ROIgr.Width = Expert.Width;
            ROIgr.Height = Expert.Height;

            if (Expert.FeatureParameters.Count < 5)
            {
                Expert.FeatureParameters.Add(170);
            }
            
            // Clearing the selection first lets the loop detect a dpi that is not in scanInfo. For
            // example, 250 matches none of the four defaults, so a custom entry is appended and
            // selected.
            comboDPI.SelectedIndex = -1;
            for(int i = 0; i < scanInfo.Count; i++)
            {
                if (Expert.FeatureParameters[4] == scanInfo[i].dpi)
                {
                    comboDPI.SelectedIndex = i;
                    break;
                }
            }
            // A project dpi that is not in the list gets a new entry, which is selected.
            if (comboDPI.SelectedIndex == -1)
            {
                scanInfo.Add(new SCANNERINFO(Expert.FeatureParameters[4], "Project custom dpi"));
                comboDPI.Items.Add("custom (" + Expert.FeatureParameters[4].ToString() + " dpi)");
                comboDPI.SelectedIndex = comboDPI.Items.Count - 1;
            }
            
            // Update color settings
            myPen.Color = Expert.CategoryColors[0];
            myBrush.Color = Expert.CategoryColors[0];
            
            // Updat Tool strip category list
            int UserSel = tsCatList.SelectedIndex;
            tsCatList.Items.Clear();
            for (int i = 0; i < Expert.CategoryNames.Count; i++)
            {
                tsCatList.Items.Add(Expert.CategoryNames[i]);
                // A category without a colour takes the palette entry of the same index, so paint
                // code can index CategoryColors by category.
                if (i >= Expert.CategoryColors.Count)
                {
                    Expert.CategoryColors.Add(myColors.Palette.Entries[i]);
                }
            }

            if ((UserSel < Expert.CategoryNames.Count) & (UserSel >= 0))
            {
                tsCatList.SelectedIndex = UserSel;
                tsCatList.Text = Expert.CategoryNames[tsCatList.SelectedIndex];                
            }
            else
            {
                tsCatList.Text = "Color";
            }

            // Set image report labels
            string[] headers = new string[Expert.CategoryNames.Count + 1];            
            headers[0] = "Image";
            for (int i = 1; i < Expert.CategoryNames.Count; i++)
            {
                headers[i] = Expert.CategoryNames[i];
            }
            headers[Expert.CategoryNames.Count] = "Total";
            gvImageReport.WriteHeaders(headers);

            // Update new region to expert
            if (picSource.Image != null)
            {
                // With an image loaded, a row holding only its name is added under the new
                // headers.
                string[] vals = new string[1];
                vals[0] = _imageFileName;
                gvImageReport.AddRow(vals, true);
            }

            // Update counting region
            ROS_ID = 0;
            // The search reruns on ROSltd with the new settings.
            RecoROS();
        }
        #endregion
        
        #region Paint actions
        /// <summary>
        /// Draws the counting region ROSgr on the thumbnail, for supervisors only, in the colour of
        /// category 0.
        /// </summary>
        private void picSource_Paint(object sender, PaintEventArgs e)
        {
            if (picSource.Image == null)
            {
                return;
            }
            myG = e.Graphics;
            myPen.Color = Expert.CategoryColors[0];
            if (_supervisor)
            {
                myG.DrawRectangle(myPen, ROSgr);
            }
        }

        /// <summary>
        /// Draws, in order, the ROI with its category name, then the ROSltd frame and its object
        /// count when ROS_ID is 0, then every object: a one-pixel rectangle in point mode, or in
        /// spot mode an ellipse on the object's bounds.
        /// </summary>
        private void picViewPort_Paint(object sender, PaintEventArgs e)
        {   
            myG = e.Graphics;            
            myPen.DashStyle = System.Drawing.Drawing2D.DashStyle.DashDotDot;
            myPen.Color = Expert.CategoryColors[0];
            myBrush.Color = Expert.CategoryColors[0];
            if (_supervisor)
            {
                myG.DrawRectangle(myPen, ROIgr);
            }

            string str = "";
            if (CatReco == 0)
            {
                str = "";                
            }
            else
                if (CatReco < Expert.CategoryNames.Count)
                {
                    str = Expert.CategoryNames[CatReco];                    
                }
                else
                {
                    str = Convert.ToString(CatReco);                    
                }

            // The label sits 20 pixels above the ROI unless that would leave the picture; then it
            // is drawn at the ROI's top.
            if (ROIgr.Y > 20)
            {
                myG.DrawString(str, myFont, myBrush, ROIgr.X, ROIgr.Y - 20);
            }
            else
            {
                myG.DrawString(str, myFont, myBrush, ROIgr.X, ROIgr.Y);
            }

            if (ROS_ID == 0)
            {
                str = CS.VObjects.Count.ToString();
                if (_supervisor)
                {
                    myG.DrawRectangle(myPen, ROSltd);
                }

                if (comboShowVO.SelectedIndex != 1)
                {
                    str = str + " points";
                }
                else
                {
                    str = str + " spots";
                }

                // The count is drawn 12 pixels above ROSltd.
                myG.DrawString(str, myFont, myBrush, ROSltd.X, ROSltd.Y - 12);                
            }

            int Indx;
            int Cat;
            Rectangle r1;
            for (Indx = 0; Indx < CS.VObjects.Count; Indx++)
            {
                Cat = CS.VObjects[Indx].Category;
                if (Cat < Expert.CategoryColors.Count)
                {                        
                    myPen.Color = Expert.CategoryColors[Cat];
                }
                else
                {
                    // Objects whose category has no colour use palette entry 0.
                    myPen.Color = myColors.Palette.Entries[0];
                }

                if (comboShowVO.SelectedIndex != 1)
                {
                    myG.DrawRectangle(myPen, CS.VObjects[Indx].X, CS.VObjects[Indx].Y, 1, 1);
                }
                else
                {
                    r1 = new Rectangle();
                    r1.X = CS.VObjects[Indx].Left;
                    r1.Y = CS.VObjects[Indx].Top;
                    r1.Width = CS.VObjects[Indx].Width;
                    r1.Height = CS.VObjects[Indx].Height;
                    myG.DrawEllipse(myPen, r1);                    
                }
            }
        }
        #endregion

        #region Picture Mouse actions

        /// <summary>
        /// A left drag puts the top-left corner of ROSgr at the cursor; a right drag sets its size
        /// to reach the cursor. Either way, a frame past the thumbnail's edge is moved back inside,
        /// not shrunk.
        /// </summary>
        private void picSource_MouseMove(object sender, MouseEventArgs e)
        {
            if ((picSource.Image == null) | !_supervisor)
            {
                return;
            }

            if (e.Button == MouseButtons.Left)
            {
                ROSgr.X = Math.Max(e.X, 0);
                ROSgr.Y = Math.Max(e.Y, 0);

                if (ROSgr.Right > picSource.Width)
                {
                    ROSgr.X = picSource.Width - ROSgr.Width;
                }

                if (ROSgr.Bottom > picSource.Height)
                {
                    ROSgr.Y = picSource.Height - ROSgr.Height;
                }
            }
            
            if (e.Button == MouseButtons.Right)
            {
                ROSgr.Width = e.X - ROSgr.X;
                ROSgr.Height = e.Y - ROSgr.Y;

                if (ROSgr.Right > picSource.Width)
                {
                    ROSgr.X = picSource.Width - ROSgr.Width;
                }

                if (ROSgr.Bottom > picSource.Height)
                {
                    ROSgr.Y = picSource.Height - ROSgr.Height;
                }
            }

            picSource.Refresh();
        }

        /// <summary>
        /// Moves ROSltd and the view port scroll to the image point under ROSgr's corner. With a
        /// 2200 wide image in a 200 wide thumbnail the integer ratio is 11, so ROSgr.X 10 becomes
        /// 110.
        /// </summary>
        private void picSource_MouseUp(object sender, MouseEventArgs e)
        {
            if ((picSource.Image == null) | !_supervisor)
            {
                return;
            }

            // Compute limited rectangle, upper left corner from the ROSgr
            int newX = ROSgr.X * (_image.Width / picSource.Width);
            int newY = ROSgr.Y * (_image.Height / picSource.Height);
            panelViewPort.AutoScrollPosition = new Point(newX, newY);
            ROSltd.X = newX;
            ROSltd.Y = newY;
           
            picViewPort.Refresh();            
        }

        /// <summary>
        /// Centres the ROI on the cursor and keeps it inside the image, shows it enlarged three
        /// times in pictROI, and reads its category.
        /// </summary>
        private void picViewPort_MouseMove(object sender, MouseEventArgs e)
        {
            if ((picSource.Image == null) | !_supervisor)
            {
                return;
            }

            // Width >> 1 is half the width. With a 5 pixel ROI and the cursor at x 10, X becomes
            // 8; when the cursor is closer to the left edge, X stays 0.
            if (e.X >= (ROIgr.Width >> 1))
            {
                ROIgr.X = e.X - (ROIgr.Width >> 1);
            }
            else
            {
                ROIgr.X = 0;
            }

            if (e.Y >= (ROIgr.Height >> 1))
            {
                ROIgr.Y = e.Y - (ROIgr.Height >> 1);
            }
            else
            {
                ROIgr.Y = 0;
            }

            // Moved back so the ROI ends at the last column or row.
            if (ROIgr.Right >= _image.Width)
            {
                ROIgr.X = _image.Width - ROIgr.Width;
            }

            if (ROIgr.Bottom >= _image.Height)
            {
                ROIgr.Y = _image.Height - ROIgr.Height;
            }

            // The old preview is disposed only after the new one is assigned, so pictROI never
            // shows a disposed image.
            Image shownROI = pictROI.Image;
            pictROI.Image = ZoomROI((Bitmap)_image, ROIgr.X, ROIgr.Y, Expert.Width, Expert.Height, 3);
            if (shownROI != null) shownROI.Dispose();
            CS.ROILEFT = ROIgr.X;
            CS.ROITOP = ROIgr.Y;

            // If right acts like learn with cat = 0
            if ((e.Button == MouseButtons.Right) & (CatLearn == 0))
            {
                CS.CATL = 0;
                CS.CSR = OblaTo.Registers.ControlRegisters.LEARN;                                
            }

            // Recognition runs on every move, whether or not a learn just happened, so the label
            // reflects any background just learned.
            CS.CSR = OblaTo.Registers.ControlRegisters.RECO;
            CatReco = CS.ROICAT;
            if (CatReco == 0)
            {
                lblCatReco.Text = "";
            }
            else
                if (CatReco < Expert.CategoryNames.Count)
                {
                    lblCatReco.Text = Expert.CategoryNames[CatReco];
                }
                else
                {
                    lblCatReco.Text = CatReco.ToString();
                }
            
            picViewPort.Refresh();
        }

        /// <summary>
        /// A Shift-click jumps to the nearest object. Any click recentres ROSltd on the ROI and
        /// scrolls it into view; a right click also learns, and the search then reruns on ROSltd.
        /// </summary>
        private void picViewPort_MouseClick(object sender, MouseEventArgs e)
        {
            if ((picSource.Image == null)  | !_supervisor)
            {
                return;
            }

            // 0xffff marks that no object was found. It changes only when Shift is held and
            // objects exist.
            int Indx = 0xffff, vx, vy, vc;
            if ((Control.ModifierKeys == Keys.Shift) & (CS.VObjects.Count != 0))
            {
                CS.GetClosestVObject(e.X, e.Y, out Indx);
            }
            // The cursor jumps to the nearest object in the clicked tile, if any, and the ROI is
            // recentred on it for inspection.
            if (Indx != 0xffff)
            {
                vx = CS.VObjects[Indx].X;
                vy = CS.VObjects[Indx].Y;
                vc = CS.VObjects[Indx].Category;                 
                Cursor.Position = picViewPort.PointToScreen(new Point(vx, vy));
                ROIgr.X = vx - (ROIgr.Width >> 1);
                ROIgr.Y = vy - (ROIgr.Height >> 1);
                CatReco = vc;
                pictROI.Image = ZoomROI((Bitmap)_image, ROIgr.X, ROIgr.Y, Expert.Width, Expert.Height, 3);
            }
            else
            {
                ROIgr.X = e.X;
                ROIgr.Y = e.Y;                
            }
            // ROSltd is centred on the ROI and kept inside the image.
            ROSltd.X = ROIgr.X - (ROSltd.Width >> 1);
            // Example: with the ROI at x 30 and ROSltd 128 wide, X is 30 - 64 = -34, which is
            // clamped to 0.
            if (ROSltd.X < 0)
            {
                ROSltd.X = 0;
            }

            if (ROSltd.X + ROSltd.Width > _image.Width)
            {
                ROSltd.X = _image.Width - ROSltd.Width;
            }

            ROSltd.Y = ROIgr.Y - (ROSltd.Height >> 1);
            if (ROSltd.Y < 0)
            {
                ROSltd.Y = 0;
            }

            if (ROSltd.Y + ROSltd.Height > _image.Height)
            {
                ROSltd.Y = _image.Height - ROSltd.Height;
            }

            // The panel scrolls only when ROSltd sticks out of the visible area.
            // AutoScrollPosition reads back negative, hence the negation and Math.Abs, and is set
            // with positive values.
            bool shift = false;
            int x = -panelViewPort.AutoScrollPosition.X;
            int y = -panelViewPort.AutoScrollPosition.Y;
            if (ROSltd.X < Math.Abs(panelViewPort.AutoScrollPosition.X))
            {
                x = Math.Abs(ROSltd.X);
                shift = true;
            }                        
            if (ROSltd.X + ROSltd.Width > (Math.Abs(panelViewPort.AutoScrollPosition.X) + panelViewPort.Width))
            {
                x = Math.Abs(x) + ROSltd.Width;
                shift = true;
            }
            if (ROSltd.Y < Math.Abs(panelViewPort.AutoScrollPosition.Y))
            {
                y = Math.Abs(ROSltd.Y);
                shift = true;
            }                        
            if (ROSltd.Y + ROSltd.Height > (Math.Abs(panelViewPort.AutoScrollPosition.Y) + panelViewPort.Height))
            {
                y = Math.Abs(y) + ROSltd.Height;
                shift = true;
            }
            if (shift)
            {
                panelViewPort.AutoScrollPosition = new Point(x, y);                
            }

            

            if (e.Button == MouseButtons.Right)
            {                
                // The neurons are saved before every right-click learn so tbUndo_Click can restore
                // them.
                CS.DalneZo.SaveNeurons(_directory + @"\Projects\LastNeurons.knf");
                if (Control.ModifierKeys == Keys.Shift)
                {
                    // A right click with Shift learns the whole ROSltd region as category 0.
                    CS.SetROS(ROSltd.X, ROSltd.Y, ROSltd.Width, ROSltd.Height);
                    CS.LearnROS(0);
                }
                else
                {
                    if (CatLearn == 65535)
                    {
                        MessageBox.Show("Select a category first!");
                    }
                    else
                    {
                        // A plain right click learns the ROI as the chosen category and shows the
                        // new neuron count.
                        CS.CATL = CatLearn;
                        CS.CSR = OblaTo.Registers.ControlRegisters.LEARN;
                        txNcount.Text = Convert.ToString(CS.DalneZo.NCOUNT);                    
                    }
                }
            }
            ROS_ID = 0;
            RecoROS();
        }

        /// <summary>
        /// Only the counting view is repainted on scroll.
        /// </summary>
        private void panelViewPort_Scroll(object sender, ScrollEventArgs e)
        {
            if (ROS_ID == 1)
            {
                picViewPort.Refresh();
            }
        }
        #endregion

        #region Project
        /// <summary>
        /// Resets to a default project and selects the list's last entry, which UpdateComboPrjList
        /// makes "Select new file". It then opens the expert dialog to edit the defaults.
        /// </summary>
        private void MenuNewPrj_Click(object sender, EventArgs e)
        {            
            openFD.InitialDirectory = _directory + @"\Projects";
            saveFD.InitialDirectory = _directory + @"\Projects";
            InitProject();                        
            comboPrj.SelectedItem = comboPrj.Items[comboPrj.Items.Count - 1];
            frmExpert = new frExpert();
            frmExpert.ExpertChanged += new frExpert.ExpertChangedEvent(ExpertChanged);
            frmExpert.Show(Expert);
        }

        /// <summary>
        /// Writes the .csp through CS and the expert to an .xml with the same base name, then
        /// relists the projects.
        /// </summary>
        private void MenuSaveAsPrj_Click(object sender, EventArgs e)
        {
            saveFD.InitialDirectory = _directory + @"\Projects";
            saveFD.Filter = "Project files (*.csp)|*.csp";
            saveFD.DefaultExt = "*.csp";
            saveFD.FileName = "";

            if (saveFD.ShowDialog() == DialogResult.Cancel)
            {
                return;
            }

            _projectFileName = saveFD.FileName;
            CS.SaveProject(saveFD.FileName);
            string filename = Path.ChangeExtension(saveFD.FileName, "xml");
            Expert.Save(filename);
            UpdateComboPrjList();
        }

        public void MenuSavePrj_Click(object sender, EventArgs e)
        {
            // Save writes the project last saved or loaded; with none, it behaves like Save As.
            if (!File.Exists(_projectFileName))
            {
                MenuSaveAsPrj_Click(sender, e);
                return;
            }

            CS.SaveProject(_projectFileName);
            string filename = Path.ChangeExtension(_projectFileName, "xml");
            Expert.Save(filename);
            UpdateComboPrjList();
        }

        /// <summary>
        /// LoadProject ignores a path that does not exist.
        /// </summary>
        public void MenuLoadPrj_Click(object sender, System.EventArgs e)
        {
            openFD.InitialDirectory = _directory + @"\Projects";
            openFD.Filter = "Project files (*.csp)|*.csp";
            openFD.FileName = "";
            if (openFD.ShowDialog() == DialogResult.Cancel)
            {
                return;
            }
            LoadProject(openFD.FileName);            
        }

        /// <summary>
        /// Saves the current state as Last.csp and Last.xml, and deletes the Temp_ images in the
        /// data folder along with their .xml files. It then closes, which ends the application
        /// through FrMain_FormClosing.
        /// </summary>
        private void MenuExit_Click(object sender, EventArgs e)
        {            
            //Save Parameters
            CS.SaveProject(_directory + @"\Projects\Last.csp");
            Expert.Save(_directory + @"\Projects\Last.xml");

            // Delete temporary files
            string[] allfiles = Directory.GetFiles(_directory);
            for (int f = 0; f < allfiles.GetLength(0); f++)
            {
                if (Path.GetFileName(allfiles[f]).StartsWith("Temp_"))
                {
                    // Delete image
                    File.Delete(allfiles[f]);
                    // Delete VO
                    string objfilename =  Path.ChangeExtension(allfiles[f], "xml");
                    if (File.Exists(objfilename))
                    {
                        File.Delete(objfilename);
                    }
                }
            }

            Close();
        }
        #endregion
        
        #region Project support

        /// <summary>
        /// Builds a fresh expert with a 5 by 5 ROI and feature 3. Its parameters are 1, 1, 1000 for
        /// MAXIF, 5 for the radius and scanInfo[2].dpi, which is 225; its categories are Cursor and
        /// Color1. It then applies the expert. Parameters 0 and 1 are set by index, so a new
        /// VisualExpert must already hold at least two entries.
        /// </summary>
        private void InitProject()
        {
            Expert = new VisualExpert();            			
			// Erase DalneZo
            CS.DalneZo.FORGET = 0;
            txNcount.Text = "0";
            _projectFileName = "";
            
			// Set and apply default expert parameters
            Expert.Width = 5;
            Expert.Height = 5;
            Expert.FeatureId = 3;
            Expert.FeatureParameters[0] = 1;
            Expert.FeatureParameters[1] = 1;
            Expert.FeatureParameters.Add(1000);
            Expert.FeatureParameters.Add(5);
            Expert.FeatureParameters.Add(scanInfo[2].dpi);
            Expert.CategoryNames.Clear();
            Expert.CategoryNames.Add("Cursor");
            Expert.CategoryNames.Add("Color1");            
            Expert.CategoryColors.Clear();
            Expert.CategoryColors.Add(Color.Black);
            Expert.CategoryColors.Add(Color.Blue);            
			
			ApplyExpertSettings(Expert);

            // ROSSTEPX and ROSSTEPY are set only here, after ApplyExpertSettings has already run
            // its search.
            CS.ROSSTEPX = 2;
            CS.ROSSTEPY = 2;            
        }

        /// <summary>
        /// Lists each .csp in Projects by its base name and always ends with "Select new file",
        /// which comboPrj_DropDownClosed relies on.
        /// </summary>
        private void UpdateComboPrjList()
        {
            // Read project names skiping the extension
            string[] prjFiles = Directory.GetFiles(_directory + @"\Projects", "*.csp");
            comboPrj.Items.Clear();
            foreach (string s in prjFiles)
            {
                comboPrj.Items.Add(Path.GetFileNameWithoutExtension(s));
            }
            comboPrj.Items.Add("Select new file");
        }

        private void comboPrj_DropDownClosed(object sender, EventArgs e)
        {
            // A real project name loads straight from Projects; the last entry or no selection
            // opens the file dialog instead.
            if ((comboPrj.SelectedItem != (object)"Select new file") & (comboPrj.SelectedIndex != -1))                
            {
                LoadProject(_directory + @"\Projects\" + comboPrj.Items[comboPrj.SelectedIndex] + ".csp");
                return;
            }

            openFD.FileName = "";
            openFD.Filter = "Project files (*.csp)|*.csp";
            if (openFD.ShowDialog() == DialogResult.Cancel)
            {
                return;
            }
            if (!File.Exists(openFD.FileName))
            {
                return;
            }
            LoadProject(openFD.FileName);

        }

        /// <summary>
        /// Does nothing for a missing file. Otherwise it loads CS from the .csp, then the expert
        /// from the matching .xml when one exists (keeping the current expert if not), and applies
        /// the expert.
        /// </summary>
        private void LoadProject(string FileName)
        {
            if (File.Exists(FileName))
            {                
                CS.LoadProject(FileName);
                _projectFileName = FileName;
                // Update knowledge models edit box
                txNcount.Text = CS.DalneZo.NCOUNT.ToString();
                string filename = Path.ChangeExtension(FileName, "xml");
                if (File.Exists(filename))
                {
                    Expert.Load(filename);
                }

                // With neurons present, the view shows spots. Changing SelectedIndex in code does
                // not raise DropDownClosed. It is set before the expert recognises in that mode.
                if (txNcount.Text != "0")
                {
                    // Show RECO
                    comboShowVO.SelectedIndex = 1;                   
                }
                else
                {                    
                    comboShowVO.SelectedIndex = 0;
                }
                ApplyExpertSettings(Expert);

                // Redraw ROS pic
                picViewPort.Refresh();
            }
        }

        #endregion


        #region Scanning

        private void DetectScanner()
        {
            WIA.CommonDialog dialog = new WIA.CommonDialog();
            // ShowSelectDevice returns null when no scanner is chosen and throws when none is
            // installed; either way scanning stays disabled.
            try
            {
                scanner = dialog.ShowSelectDevice(WiaDeviceType.ScannerDeviceType, true, false);
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                scanner = null;
            }
            
            if (scanner == null)
            {
                btScan.Enabled = false;
                btScanCount.Enabled = false;                
            }
            else
            {
                btScan.Enabled = true;
                btScanCount.Enabled = true;                
            }                        
        }

        /// <summary>
        /// Reads the resolution and extents from the items' properties, keeping the last match for
        /// each. Values go through Convert.ToUInt16, so one above 65535 throws an
        /// OverflowException.
        /// </summary>
        private void GetScannerProperties(ref int DPI, ref int Width, ref int Height)
        {                
            foreach (WIA.Item item in scanner.Items)
            {
                foreach (WIA.Property prop in item.Properties)
                {                        
                    if (prop.Name.Equals("Horizontal Resolution"))
                    {
                        DPI = Convert.ToUInt16(prop.get_Value());

                    }
                    if (prop.Name.Equals("Horizontal Extent"))
                    {
                        Width = Convert.ToUInt16(prop.get_Value());
                    }
                    if (prop.Name.Equals("Vertical Extent"))
                    {
                        Height = Convert.ToUInt16(prop.get_Value());
                    }
                    
                }                    

            }
        }

        /// <summary>
        /// The mirror of GetScannerProperties: sets the resolution on the scanner's items, and the
        /// extents from the scan area in inches.
        /// </summary>
        private void SetScannerProperties(int DPI, decimal Width, decimal Height)
        {
            foreach (WIA.Item item in scanner.Items)
            {
                foreach (WIA.Property prop in item.Properties)
                {
                    object value = null;
                    if (prop.Name.Equals("Horizontal Resolution") || prop.Name.Equals("Vertical Resolution"))
                    {
                        value = DPI;
                    }
                    if (prop.Name.Equals("Horizontal Extent"))
                    {
                        // Example: 8 inches at 200 dpi gives an extent of 1600.
                        value = (int)(Width * DPI);
                    }
                    if (prop.Name.Equals("Vertical Extent"))
                    {
                        value = (int)(Height * DPI);
                    }
                    if (value != null)
                    {
                        prop.set_Value(ref value);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps FeatureParameters[4] equal to the chosen dpi, so the project's expert carries it.
        /// </summary>
        private void comboDPI_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (comboDPI.SelectedIndex != -1)
            {
                Expert.FeatureParameters[4] = scanInfo[comboDPI.SelectedIndex].dpi;
            }
        }
        
        /// <summary>
        /// Scans at the chosen dpi over scanW by scanH inches, names the image from the current
        /// time with a .png ending, and loads it without counting.
        /// </summary>
        private void btScan_Click(object sender, EventArgs e)
        {
            if (comboDPI.SelectedIndex == -1)
            {
                MessageBox.Show("Select a scanning resolution first");
                return;
            }

            SetScannerProperties(scanInfo[comboDPI.SelectedIndex].dpi, scanW, scanH);
            // WIA item collections start at 1, so Items[1] is the first item.
            wiaImage = (WIA.ImageFile)scanner.Items[1].Transfer(WIA.FormatID.wiaFormatJPEG);

            if (wiaImage != null)
            {
                if (_supervisor)
                {
                    labelScanInfo.Text = Convert.ToString(wiaImage.Width) + " x " + Convert.ToString(wiaImage.Height);
                    labelScanInfo.Visible = true;
                }
                else
                {
                    labelScanInfo.Visible = false;
                }
                
                DateTime dt = DateTime.Now;
	            _imageFileName = dt.ToString("MM_dd_yy_HHmmsss") + ".png";
                
                Vector v = wiaImage.FileData;                
                // The JPEG bytes from FileData become the image; the .png name matches the format
                // SaveImageAndData writes.
                _image = Image.FromStream(new MemoryStream((byte[])v.get_BinaryData()));                                                
                LoadImage();                
            }
        }
        /// <summary>
        /// Counts the current image. A row with only its name is added first, then RecoROS with
        /// ROS_ID 1 adds the counted row and saves the Temp_ files.
        /// </summary>
        private void btCount_Click(object sender, EventArgs e)
        {
            if (_image == null)
            {
                MessageBox.Show("Load or scan an image first!");
                return;
            }

            if (CS.DalneZo.NCOUNT == 0)
            {
                MessageBox.Show("You must load a knowledge first!");
                return;
            }

            string[] vals = new string[1];
            vals[0] = _imageFileName;                        
            gvImageReport.AddRow(vals, true);            
            
            ROS_ID = 1;
            RecoROS();

        }
        /// <summary>
        /// Does what btScan_Click and then btCount_Click do, but checks for neurons before
        /// scanning.
        /// </summary>
        private void btScanCount_Click(object sender, EventArgs e)
        {           
            if (CS.DalneZo.NCOUNT == 0)
            {
                MessageBox.Show("You must load a knowledge first!");
                return;
            }

            if (comboDPI.SelectedIndex == -1)
            {
                MessageBox.Show("Select a scanning resolution first");
                return;
            }

            SetScannerProperties(scanInfo[comboDPI.SelectedIndex].dpi, scanW, scanH);
            wiaImage = (WIA.ImageFile)scanner.Items[1].Transfer(WIA.FormatID.wiaFormatJPEG);

            if (wiaImage != null)
            {
                if (_supervisor)
                {
                    labelScanInfo.Text = Convert.ToString(wiaImage.Width) + " x " + Convert.ToString(wiaImage.Height);
                    labelScanInfo.Visible = true;
                }
                else
                {
                    labelScanInfo.Visible = false;
                }

                DateTime dt = DateTime.Now;
                _imageFileName = dt.ToString("MM_dd_yy_HHmmsss") + ".png";

                Vector v = wiaImage.FileData;
                _image = Image.FromStream(new MemoryStream((byte[])v.get_BinaryData()));
                LoadImage();

                string[] vals = new string[1];
                vals[0] = _imageFileName;                                
                gvImageReport.AddRow(vals, true);
                
                ROS_ID = 1;
                RecoROS();
            }
        }

        /// <summary>
        /// Offers the Images folder and the current image name, then writes the image and its
        /// objects through SaveImageAndData.
        /// </summary>
        private void btSaveImage_Click(object sender, EventArgs e)
        {
            saveFD.InitialDirectory = _directory + @"\Images";
            saveFD.Filter = "Png image (*.png)|*.png";
            saveFD.DefaultExt = "*.png";
            saveFD.FileName = _imageFileName;

            if (saveFD.ShowDialog() == DialogResult.Cancel)
            {
                return;
            }
            SaveImageAndData(saveFD.FileName);
            saveFD.InitialDirectory = saveFD.FileName;
        }

        /// <summary>
        /// Cancelling leaves FileName empty, which ends the handler. The file name alone becomes
        /// the key for report rows and Temp_ copies.
        /// </summary>
        private void btLoadImage_Click(object sender, EventArgs e)
        {            
            openFD.InitialDirectory = _directory + @"\Images";
            openFD.Filter = "png files (*.png)|*.png|jpeg files (*.jpg)|*.jpg" + "|all files (*.*)|*.*";
            openFD.FileName = "";
            openFD.Title = "Select Image File";
            openFD.ShowDialog();
            if (openFD.FileName.Length == 0)
            {
                return;
            }

            _image = Image.FromFile(openFD.FileName);
            FileInfo fileInfo = new FileInfo(openFD.FileName);
            _imageFileName = fileInfo.Name;

            LoadImage();
        }

        #endregion
    }
}
