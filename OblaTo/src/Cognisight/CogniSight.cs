/*
 * Wraps a recognition engine, and on the V1KU_board platform a camera board, behind register-style
 * properties for a region of interest (ROI), a region of search (ROS) and search hits. It adds
 * helpers to learn, recognize, search, cluster and save results. Most getters return a mirror
 * field on Simulation and CBX_board and read a board register on V1KU_board, while most setters
 * update the mirror and also write the register on V1KU_board. Writing CSR starts an operation: on
 * V1KU_board the board performs it, otherwise the Simu_ methods extract a vector from _imageBuffer
 * and broadcast it to DalneZo. Search hits fill VObjects, which clustering replaces with merged
 * centroids and the XML methods save and load. Until _imageBuffer has been filled, writing CSR off
 * V1KU_board returns without doing anything.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using OblaTo.Dalnezo;
using OblaTo.Hardware;
using OblaTo.Registers;
using OblaTo.Utilities;
using System.Reflection;


namespace OblaTo.Cognisight
{
    public partial class CogniSight
    {
        /// <summary>
        /// Engine that receives the broadcast vectors and holds the learned neurons. On both board
        /// platforms its Comm becomes the link this class uses.
        /// </summary>
        public DalneZo DalneZo;
        /// <summary>
        /// Camera driver, created only for V1KU_board, so it stays null on the other platforms.
        /// </summary>
        public V1kuBoard Camera;
        /// <summary>
        /// Register and memory link. It starts as a fresh Communication and is replaced by
        /// DalneZo.Comm on V1KU_board and CBX_board.
        /// </summary>
        public Communication Comm;

        /// <summary>
        /// Platform reported by DalneZo after construction. Almost every property branches on it to
        /// choose between a mirror field and a register access.
        /// </summary>
        private Platforms _platform;
        private bool _devicefound;
        private Bitmap _bitmap;
        /// <summary>
        /// Largest number of vector components, set to 256 in Initialize. It caps the block count
        /// in SizeROI_and_Blocks and SizeROI and the spiral length, and it is the number of
        /// components copied per neuron in LoadProject and SaveProject.
        /// </summary>
        private int MAXCOMP;

        /// <summary>
        /// Mirrors of the command and search-response registers used off V1KU_board. _rsr decides
        /// which scanned positions count as hits in the simulated searches.
        /// </summary>
        private int _csr;
        private int _rsr;

        /// <summary>
        /// ROI mirror: origin, size, block size, last result and learn category. The Simu_
        /// extractors read these fields directly, and SearchROS uses _rwidth and _rheight to size
        /// hit boxes, so they must stay in step with the properties that wrap them.
        /// </summary>
        private int _rleft = 200;
        private int _rtop = 120;
        private int _rwidth = 340;
        private int _rheight = 220;
        private int _bwidth = 20;
        private int _bheight = 20;
        /// <summary>
        /// These start at 65535, but Initialize sets _rcat and _rdist to 0 through ROIINIT.
        /// </summary>
        private int _rcat = 65535;
        private int _rdist = 65535;
        private int _catl = 1;

        /// <summary>
        /// ROS mirror: area origin, area size and scan steps. The defaults equal the values ROSINIT
        /// restores.
        /// </summary>
        private int _aleft;
        private int _atop;
        private int _awidth = 752;
        private int _aheight = 480;
        private int _stepx = 16;
        private int _stepy = 16;

        /// <summary>
        /// Simulated hit read-out. Simu_RecoROS_befOptimization fills Simu_HitPoint and sets
        /// _hitcount. Each HIT_X read copies the entry at _hitindex into _hitx, _hity, _hitdist and
        /// _hitcat and then advances the index.
        /// </summary>
        private int _hitcount;
        private int _hitx;
        private int _hity;
        private int _hitdist;
        private int _hitcat;
        private int _hitindex;

        /// <summary>
        /// Blocks across and down the ROI; their product is the feature vector length. The defaults
        /// 17 and 11 equal 340/20 and 220/20.
        /// </summary>
        private int _hb = 17;
        private int _vb = 11;

        /// <summary>
        /// Frame size of the image buffer. _fwidth is the row stride in every index into
        /// _imageBuffer.
        /// </summary>
        private int _fwidth;
        private int _fheight;
        /// <summary>
        /// Current feature extraction method. The ROIFEAT setter keeps _colorSeries consistent with
        /// it.
        /// </summary>
        private FET _rfeat;

        /// <summary>
        /// Pixel layout of _imageBuffer and of bitmaps rebuilt from it. ColorBayer makes the
        /// position setters round to even values.
        /// </summary>
        private ColorSeries _colorSeries;
        /// <summary>
        /// Raw frame bytes, one per pixel, stored row after row with stride _fwidth.
        /// </summary>
        private byte[] _imageBuffer;
        private DisplayHelper display = new DisplayHelper();

        /// <summary>
        /// Search results. SearchROS refills the list and ClusterizeVObjects replaces it with
        /// centroids.
        /// </summary>
        public List<VOBJECT> VObjects = new List<VOBJECT>();

        /// <summary>
        /// _radius is the radius from the last cluster assignment; BuildClusterObjects reuses it as
        /// the centroid merge distance. _tilesAcross counts the 256-pixel tiles across the bitmap
        /// and is used to build per-object contexts.
        /// </summary>
        private int _radius;
        private int _tilesAcross;

        /// <summary>
        /// Helper engine for clustering. Each Assign method replaces it with one sized to the
        /// object count.
        /// </summary>
        private SeldaTec.CMNK CMcl = new SeldaTec.CMNK(1);
        /// <summary>
        /// Per-cluster totals indexed by cluster number, rebuilt by BuildClusterObjects.
        /// </summary>
        private List<VCLUSTER> VOClusters = new List<VCLUSTER>();
        //Only used in Simu
        private List<VOBJECT> Simu_HitPoint = new List<VOBJECT>();

        /// <summary>
        /// One search hit or cluster centroid: centre X and Y, bounding box, category and distance.
        /// Distance defaults to 65535, the value the class uses when no neuron answered. Cluster
        /// stays 0 until a clustering pass assigns a number starting from 1.
        /// </summary>
        public class VOBJECT
        {
            public VOBJECT()
            {
                X = 0;
                Y = 0;
                Category = 0;
                Distance = 65535;
                Cluster = 0;
                RecoStatus = 0;
                Nid = 0;
                Left = 0;
                Top = 0;
                Width = 0;
                Height = 0;
            }
            /// <summary>
            /// Reads the eight child elements that ToXml writes. Cluster, RecoStatus and Nid are
            /// not stored and stay 0. A missing element or a non-integer text raises an exception
            /// whose message adds the node's full XML.
            /// </summary>
            public VOBJECT(XmlNode xmlVObject)
            {
                try
                {
                    X = int.Parse(xmlVObject.SelectSingleNode("X").InnerText);
                    Y = int.Parse(xmlVObject.SelectSingleNode("Y").InnerText);
                    Left = int.Parse(xmlVObject.SelectSingleNode("Left").InnerText);
                    Top = int.Parse(xmlVObject.SelectSingleNode("Top").InnerText);
                    Width = int.Parse(xmlVObject.SelectSingleNode("Width").InnerText);
                    Height = int.Parse(xmlVObject.SelectSingleNode("Height").InnerText);
                    Category = int.Parse(xmlVObject.SelectSingleNode("Category").InnerText);
                    Distance = int.Parse(xmlVObject.SelectSingleNode("Distance").InnerText);
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message + " Error occured while trying to deserialize the XML \r\n" + xmlVObject.OuterXml);
                }
            }
            public int X;
            public int Y;
            public int Distance;
            public int Category;
            public int Cluster;
            public int RecoStatus;
            public int Nid;
            public int Left;
            public int Top;
            public int Width;
            public int Height;
            /// <summary>
            /// Element name of one object. The save and load methods append an s for the enclosing
            /// element, so files have the shape VObjects/VObject.
            /// </summary>
            public static string RootNodeName = @"VObject";
        }

        /// <summary>
        /// Running totals for one cluster. The minimums start at 65535 and the maximums at 0, so
        /// the first member sets the box. SumHit counts the members and is the divisor for the
        /// centroid.
        /// </summary>
        private class VCLUSTER
        {
            public VCLUSTER()
            {
                SumX = 0;
                SumY = 0;
                SumDist = 0;
                SumHit = 0;
                MinX = 65535;
                MinY = 65535;
                MaxX = 0;
                MaxY = 0;
                Category = 0;
            }
            public int SumHit;
            public int SumX;
            public int SumY;
            public long SumDist;
            public int MinX;
            public int MinY;
            public int MaxX;
            public int MaxY;
            public int Category;
        }

        /// <summary>
        /// Opens device 0 of the requested platform.
        /// </summary>
        public CogniSight(Platforms platform)
        {
            Initialize(platform, 0);
        }

        /// <summary>
        /// Opens the given device. DalneZo then reports the platform actually used and whether a
        /// device was found.
        /// </summary>
        public CogniSight(Platforms platform, int deviceId)
        {
            Initialize(platform, deviceId);
        }

        public Platforms Platform
        {
            get
            {
                return _platform;
            }
        }

        /// <summary>
        /// Copied from DalneZo once at construction and not refreshed.
        /// </summary>
        public bool DeviceFound
        {
            get
            {
                return _devicefound;
            }
        }

        /// <summary>
        /// DalneZo is built first because the platform, the device flag and the link all come from
        /// it. Comm must be replaced before ROIINIT and ROSINIT run, because their setters write
        /// registers on V1KU_board. ROIINIT then resets the ROI mirrors to 200,120 and 340x220 with
        /// 20x20 blocks. ROSINIT resets the search area on Simulation and CBX_board, or sends its
        /// init and RSR writes on V1KU_board.
        /// </summary>
        private void Initialize(Platforms platform, int deviceId)
        {
            MAXCOMP = 256; //SimuNeurons = 256
            Comm = new Communication();
            
            DalneZo = new DalneZo(platform, deviceId);
            _devicefound = DalneZo.DeviceFound;
            _platform = DalneZo.Platform;
            if (_platform == Platforms.V1KU_board)
            {
                Comm = DalneZo.Comm;
                // The camera shares the same link, so grabs and register writes go through one
                // Communication.
                Camera = new V1kuBoard();
                Camera.Comm = this.Comm;                
            }
            if (_platform == Platforms.CBX_board)
            {
                Comm = DalneZo.Comm;                
            }

            DalneZo.FORGET = 0;
            ROIINIT = 0; //Initialize the Region of Interest
            ROSINIT = 0; //Initialize the Region of Search
        }

        #region Common Interface
        /// <summary>
        /// Version of the assembly that contains this class, as a dotted string.
        /// </summary>
        public string Version
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        /// <summary>
        /// The Bitmap is the image loaded by CogniSight. In other words, it is the source.
        /// </summary>
        public Bitmap Bitmap
        {
            get
            {
                return _bitmap;  
            }
            // Setting the image converts it into _imageBuffer for the current _colorSeries and
            // copies the buffer to board memory. V1KU_board also receives the frame width and
            // height; CBX_board receives only the bytes, at its own address; Simulation keeps the
            // buffer locally. Assigning the same bitmap again repeats the upload, which the
            // rotation loop of LearnROI uses after each RotateFlip.
            set
            {
                _bitmap = value;
                BitmapToBuffer(_bitmap, _colorSeries);
                if (_platform == Platforms.V1KU_board)
                {
                    Comm.Write_Memory(0x05000000, _imageBuffer.Length, _imageBuffer);   
                    Comm.Write(Constants.MOD_CS, Constants.CS_FWIDTH, _fwidth);
                    Comm.Write(Constants.MOD_CS, Constants.CS_FHEIGHT, _fheight);
                }
                else if (_platform == Platforms.CBX_board)
                {
                    Comm.Write_Memory(0x10000000, _imageBuffer.Length, _imageBuffer);
                }
            }
        }
        /// <summary>
        /// The ROILEFT indicates the current X coordinate of the local origin of the region. \n
        /// By default it is 200. \n
        /// The actual range of this value depends on the Feature Extraction method. \n
        /// A half pixel shift occurs when Bayer is selected. Which means that it must be \n
        /// an even number.
        /// </summary>
        public int ROILEFT
        {
            // On V1KU_board the register depends on RSR. While RSR reads 0x100, the value
            // DirectVideoToCM1K writes to enable transfer, the origin is read from the CM module;
            // otherwise it is read from the CS module. Every read here is a register read, so a
            // loop that reads ROILEFT repeatedly talks to the board each time.
            get
            {
                if (_platform == Platforms.Simulation | _platform == Platforms.CBX_board)
                {
                    return _rleft;
                }
                else
                {
                    if (RSR == 0x100)
                    {
                        return Comm.Read(Constants.MOD_CM, Constants.CM_LEFT);
                    }
                    else
                    {
                        return Comm.Read(Constants.MOD_CS, Constants.CS_RLEFT);
                    }                    
                }   
            }
            // Stores the value and rounds it to even under ColorBayer. On V1KU_board the rounded
            // value is then written to the module that RSR selects, as in the getter.
            set
            {
                _rleft = value;
                if (_colorSeries == ColorSeries.ColorBayer)
                {
                    int rem;
                    Math.DivRem(value, 2, out rem);
                    // DivRem keeps the sign of its argument, so 201 becomes 200 and -3 becomes -2;
                    // both round toward zero.
                    _rleft = _rleft - rem;  //Force the value of rleft to be an even numnber
                }
                if (_platform == Platforms.V1KU_board)
                {
                    if (RSR == 0x100)
                    {
                        Comm.Write(Constants.MOD_CM, Constants.CM_LEFT, _rleft);
                    }
                    else
                    {
                        Comm.Write(Constants.MOD_CS, Constants.CS_RLEFT, _rleft);
                    }
                }                
            }
        }
        /// <summary>
        /// The ROITOP indicates the current Y coordinate of the local origin of the region. \n
        /// By default it is 120. \n
        /// The actual range of this value depends on the Feature Extraction method. \n
        /// A half pixel shift occurs when Bayer is selected. Which means that it must be \n
        /// an even number.
        /// </summary>
        public int ROITOP
        {
            // Uses the same register selection by RSR as ROILEFT.
            get
            {
                if (_platform == Platforms.Simulation | _platform == Platforms.CBX_board)
                {
                    return _rtop;
                }
                else
                {
                    if (RSR == 0x100)
                    {
                        return Comm.Read(Constants.MOD_CM, Constants.CM_TOP);
                    }
                    else
                    {
                        return Comm.Read(Constants.MOD_CS, Constants.CS_RTOP);
                    }   
                }
            }
            // Same even rounding as ROILEFT (121 becomes 120), then a write to the module that RSR
            // selects on V1KU_board.
            set
            {
                _rtop = value;
                if (_colorSeries == ColorSeries.ColorBayer)
                {
                    int rem;
                    Math.DivRem(value, 2, out rem);
                    _rtop = _rtop - rem;   //Force the value of rtop to be an even numnber
                }
                if (_platform == Platforms.V1KU_board)
                {
                    if (RSR == 0x100)
                    {
                        Comm.Write(Constants.MOD_CM, Constants.CM_TOP, _rtop);
                    }
                    else
                    {
                         Comm.Write(Constants.MOD_CS, Constants.CS_RTOP, _rtop);
                    }
                }
                
            }
        }
        /// <summary>
        /// The ROIWIDTH is the current width of the region.
        /// By default it is 340.
        /// </summary>
        public int ROIWIDTH
        {
            // Off V1KU_board this is _rwidth. On V1KU_board it is read from the CM module whatever
            // RSR holds.
            get
            {
                if (_platform == Platforms.Simulation | _platform == Platforms.CBX_board)
                {
                    return _rwidth;
                }
                else
                {
                    return Comm.Read(Constants.MOD_CM, Constants.CM_NWIDTH);
                }                
            }
            // Under a spiral method an even width is lowered by one, so 340 becomes 339. The
            // blocks across, _hb, are then recomputed as width over block width (339/20 gives 16).
            // This happens only while the width covers at least one block; a narrower width leaves
            // _hb unchanged.
            set
            {
                _rwidth = value;
                if (_rfeat == FET.SpiralBW | _rfeat == FET.SpiralBayer)
                {
                    int rem;
                    Math.DivRem(_rwidth, 2, out rem);
                    if (rem == 0)
                    {
                        _rwidth--;   //Force the value of rwidth to be an odd number
                    }
                }
                if (_platform == Platforms.V1KU_board)
                {
                    Comm.Write(Constants.MOD_CM, Constants.CM_NWIDTH, _rwidth);
                }
                if (_rwidth >= _bwidth)
                {
                    _hb = _rwidth / _bwidth;
                }
            }
        }
        /// <summary>
        /// The ROIHEIGHT is the current height of the region. \n
        /// By default it is 220.
        /// </summary>
        public int ROIHEIGHT
        {
            get
            {
                if (_platform == Platforms.Simulation | _platform == Platforms.CBX_board)
                {
                    return _rheight;
                }
                else
                {
                    return Comm.Read(Constants.MOD_CM, Constants.CM_NHEIGHT);
                }                
            }
            // Under a spiral method an even height is lowered by one, so 220 becomes 219. _vb is
            // recomputed as height over block height (219/20 gives 10), again only when the height
            // covers a block.
            set
            {
                _rheight = value;
                if (_rfeat == FET.SpiralBW | _rfeat == FET.SpiralBayer)
                {
                    int rem;
                    Math.DivRem(_rheight, 2, out rem);
                    if (rem == 0)
                    {
                        _rheight--;   //Force the value of rheight to be an odd number
                    }
                }
                if (_platform == Platforms.V1KU_board)
                {
                    Comm.Write(Constants.MOD_CM, Constants.CM_NHEIGHT, _rheight);
                }
                if (_rheight >= _bheight)
                {
                    _vb = _rheight / _bheight;
                }
            }
        }
        /// <summary>
        /// The ROIFEAT represents the Feature Extraction method that is used
        /// to generate the Feature Vector and calculate its components.
        /// </summary>
        public int ROIFEAT
        {
            get
            {
                return (int)_rfeat;
            }
            // The colour series follows the method: SubSampleBayer and SpiralBayer give
            // ColorBayer, and every other value gives Monochrome. Switching to a spiral makes the
            // stored width and height odd by changing the fields directly, so no register is
            // written for them and _hb and _vb are not recomputed. The current image is then
            // reconverted, and reuploaded on V1KU_board, because the buffer layout depends on the
            // colour series.
            set
            {
                // The colour series and image buffer are rebuilt only when the method changes.
                if ((int)_rfeat != value)
                {
                    switch ((FET)value)
                    {
                        default:
                            _colorSeries = ColorSeries.Monochrome;
                            break;                            
                        case FET.SubSampleBayer:
                            _colorSeries = ColorSeries.ColorBayer;
                            break;
                        case FET.SpiralBW:
                            _colorSeries = ColorSeries.Monochrome;
                            break;
                        case FET.SpiralBayer:
                            _colorSeries = ColorSeries.ColorBayer;
                            break;
                    }

                    if ((FET)value == FET.SpiralBW | (FET)value == FET.SpiralBayer)
                    {
                        int rem;
                        Math.DivRem(_rwidth, 2, out rem);
                        if (rem == 0)
                        {
                            _rwidth--;   //Force the value of rwidth to be an odd number
                        }
                        Math.DivRem(_rheight, 2, out rem);
                        if (rem == 0)
                        {
                            _rheight--;   //Force the value of rheight to be an odd number
                        }
                    }
                    
                    BitmapToBuffer(_bitmap, _colorSeries);
                    if (_platform == Platforms.V1KU_board)
                    {
                        Comm.Write_Memory(0x05000000, _imageBuffer.Length, _imageBuffer);
                        Comm.Write(Constants.MOD_CS, Constants.CS_FWIDTH, _fwidth);
                        Comm.Write(Constants.MOD_CS, Constants.CS_FHEIGHT, _fheight);
                    }                  
                }
                _rfeat = (FET)value;       
            }
        }
        /// <summary>
        /// The width of a block
        /// </summary>
        public int BWIDTH
        {
            get
            {
                if (_platform == Platforms.Simulation | _platform == Platforms.CBX_board)
                {
                    return _bwidth;
                }
                else
                {
                    return Comm.Read(Constants.MOD_CM, Constants.CM_BWIDTH);
                }
            }
            // The block width feeds the blocks-across count: a 340 wide ROI with 20 pixel blocks
            // gives _hb = 17. The recount is skipped when the ROI is narrower than one block. The
            // block width itself is not rounded for Bayer.
            set
            {
                _bwidth = value;
                if (_platform == Platforms.V1KU_board)
                {
                    Comm.Write(Constants.MOD_CM, Constants.CM_BWIDTH, _bwidth);
                }                
                if (_rwidth >= _bwidth)
                {
                    _hb = _rwidth / _bwidth;
                }
            }
        }
        /// <summary>
        /// The height of a block
        /// </summary>
        public int BHEIGHT
        {
            get
            {
                if (_platform == Platforms.Simulation | _platform == Platforms.CBX_board)
                {
                    return _bheight;
                }
                else
                {
                    return Comm.Read(Constants.MOD_CM, Constants.CM_BHEIGHT);
                }
            }
            // Same rule for rows: a 220 high ROI with 20 pixel blocks gives _vb = 11.
            set
            {
                _bheight = value;
                if (_platform == Platforms.V1KU_board)
                {
                    Comm.Write(Constants.MOD_CM, Constants.CM_BHEIGHT, _bheight);
                }
                if (_rheight >= _bheight)
                {
                    _vb = _rheight / _bheight;
                }
            }
        }
        /// <summary>
        /// The ROIDIST contains the distance between the components of the \n
        /// Feature Vector and the closest Neuron in the DalneZo. \n
        /// Range is from 0x0000 to 0xffff.
        /// </summary>
        public int ROIDIST
        {
            // On V1KU_board the distance register follows RSR in the same way as ROILEFT. Off it,
            // this is the value stored by the last simulated recognize, learn or search. 0xffff
            // means no neuron matched, and RecognizeROI tests for that value.
            get
            {
                if (_platform == Platforms.Simulation | _platform == Platforms.CBX_board)
                {
                    return _rdist;
                }
                else
                {
                    if (RSR == 0x100)
                    {
                        return Comm.Read(Constants.MOD_CM, Constants.CM_RTDIST);
                    }
                    else
                    {
                        return Comm.Read(Constants.MOD_CS, Constants.CS_RECODIST);
                    }   
                }
            }
        }
        /// <summary>
        /// The ROICAT contains the category of the closest Neuron in the DalneZo. \n
        /// Range is 0x000 to 0x7fff.
        /// </summary>
        public int ROICAT
        {
            // The simulated value drops the top bit with & 0x7fff, so 0x8005 reads as 5. Register
            // values on V1KU_board are returned as read.
            get
            {
                if (_platform == Platforms.Simulation | _platform == Platforms.CBX_board)
                {
                    return _rcat & 0x7fff;
                }
                else
                {
                    if (RSR == 0x100)
                    {
                        return Comm.Read(Constants.MOD_CM, Constants.CM_RTCAT);
                    }
                    else
                    {
                        return Comm.Read(Constants.MOD_CS, Constants.CS_RECOCAT);
                    }   
                }
            }
        }
        /// <summary>
        /// Initializes the RESET of some registers
        /// </summary>
        public int ROIINIT
        {
            // Writing any value resets the ROI mirrors to their defaults and recomputes _hb = 17
            // and _vb = 11. Only V1KU_board passes the value on to the board. The feature method
            // and the image are not reset.
            set
            {
                _rleft = 200;
                _rtop = 120;
                _rcat = 0;
                _rdist = 0;
                _rwidth = 340;
                _rheight = 220;
                _bwidth = 20;
                _bheight = 20;
                _hb = _rwidth / _bwidth;
                _vb = _rheight / _bheight;
                if (_platform == Platforms.V1KU_board)
                {
                    Comm.Write(Constants.MOD_CM, Constants.CM_ROIINIT, value);
                }
            }
        }
        /// <summary>
        /// CATL contains the coded information that is learned
        /// </summary>
        public int CATL //learn category access register
        {
            // Off V1KU_board the category is kept in _catl and applied by the simulated learn. On
            // V1KU_board it goes only to the register, so _catl keeps its old value there.
            get
            {
                // RETURN CATL
                if (_platform == Platforms.Simulation | _platform == Platforms.CBX_board)
                {
                    return _catl;
                }
                else
                {
                    return Comm.Read(Constants.MOD_CS, Constants.CS_CATL);
                }
            }
            set
            {
                if (_platform == Platforms.Simulation | _platform == Platforms.CBX_board)
                {
                    _catl = value;
                }
                else
                {
                    Comm.Write(Constants.MOD_CS, Constants.CS_CATL, value);
                }
            }
        }
        /// <summary>
        /// ROSLEFT 
        /// Search the X coordinate of the region of Search.
        /// </summary>
        public int ROSLEFT
        {
            get
            {
                if (_platform == Platforms.Simulation | _platform == Platforms.CBX_board)
                {
                    return _aleft;
                }
                else
                {
                    return Comm.Read(Constants.MOD_CS, Constants.CS_ALEFT);
                }
            }
            // Under ColorBayer the mirror is rounded down to even (17 becomes 16). The V1KU_board
            // register is written with the argument as passed.
            set
            {
                _aleft = value;
                if (_colorSeries == ColorSeries.ColorBayer)
                {
                    int rem;
                    Math.DivRem(value, 2, out rem);
                    _aleft = _aleft - rem;  //Force the value of aleft to be an even numnber
                }
                if (_platform == Platforms.V1KU_board)
                {
                    Comm.Write(Constants.MOD_CS, Constants.CS_ALEFT, value);
                }
            }
        }
        /// <summary>
        /// ROSTOP 
        /// Search the Y coordinate of the region of Search.
        /// </summary>
        public int ROSTOP
        {
            get
            {
                if (_platform == Platforms.Simulation | _platform == Platforms.CBX_board)
                {
                    return _atop;
                }
                else
                {
                    return Comm.Read(Constants.MOD_CS, Constants.CS_ATOP);
                }
            }
            // Same rounding of the mirror as ROSLEFT; the register receives the argument as
            // passed.
            set
            {
                _atop = value;
                if (_colorSeries == ColorSeries.ColorBayer)
                {
                    int rem;
                    Math.DivRem(value, 2, out rem);
                    _atop = _atop - rem;   //Force the value of atop to be an even numnber
                }
                if (_platform == Platforms.V1KU_board)
                {
                    Comm.Write(Constants.MOD_CS, Constants.CS_ATOP, value);
                }
            }
        }
        /// <summary>
        /// _awidth 
        /// total horizontal space in which to search.
        /// </summary>
        public int ROSWIDTH
        {
            // Off V1KU_board this is the search area width in _awidth, which defaults to 752.
            get
            {
                if (_platform == Platforms.Simulation | _platform == Platforms.CBX_board)
                {
                    return _awidth;
                }
                else
                {
                    return Comm.Read(Constants.MOD_CS, Constants.CS_AWIDTH);
                }
            }
            set
            {
                _awidth = value;
                if (_platform == Platforms.V1KU_board)
                {
                    Comm.Write(Constants.MOD_CS, Constants.CS_AWIDTH, value);
                }
            }
        }
        /// <summary>
        /// _aheight
        /// total vertical space in which to search
        /// </summary>
        public int ROSHEIGHT
        {
            get
            {
                if (_platform == Platforms.Simulation | _platform == Platforms.CBX_board)
                {
                    return _aheight;
                }
                else
                {
                    return Comm.Read(Constants.MOD_CS, Constants.CS_AHEIGHT);
                }
            }
            set
            {
                _aheight = value;
                if (_platform == Platforms.V1KU_board)
                {
                    Comm.Write(Constants.MOD_CS, Constants.CS_AHEIGHT, value);
                }
            }
        }
        /// <summary>
        /// Reset the Window Of Search
        /// </summary>
        public int ROSINIT
        {
            // Off V1KU_board this restores the search area to 0,0 and 752x480 with steps of 16,
            // and sets the learn category to 1. On V1KU_board it writes CS_INIT and clears RSR
            // instead, and the mirrors are left as they were. The value written is ignored on both
            // paths.
            set
            {
                if (_platform == Platforms.Simulation | _platform == Platforms.CBX_board)
                {
                    _aleft = 0;
                    _atop = 0;
                    _awidth = 752;
                    _aheight = 480;
                    _stepx = 16;
                    _stepy = 16;
                    _catl = 1;
                }
                else
                {
                    Comm.Write(Constants.MOD_CS, Constants.CS_INIT, 0x00);
                    Comm.Write(Constants.MOD_CS, Constants.CS_RSR, 0x00);                  
                }
            }
        }
        /// <summary>
        /// Horizontal Seach Increment
        /// </summary>
        public int ROSSTEPX
        {
            get
            {
                if (_platform == Platforms.Simulation | _platform == Platforms.CBX_board)
                {
                    return _stepx;
                }
                else
                {
                    return Comm.Read(Constants.MOD_CS, Constants.CS_STEPX);
                }
            }
            // Under ColorBayer an odd step is raised by one (15 becomes 16), whereas the positions
            // are lowered. The register receives the argument as passed.
            set
            {
                _stepx = value;
                if (_colorSeries == ColorSeries.ColorBayer)
                {
                    int rem;
                    Math.DivRem(value, 2, out rem);
                    _stepx = _stepx + rem;  //Force the value of stepx to be an even numnber
                }
                if (_platform == Platforms.V1KU_board)
                {
                    Comm.Write(Constants.MOD_CS, Constants.CS_STEPX, value);
                }
            }
        }
        /// <summary>
        /// Vertical Seach Increment
        /// </summary>
        public int ROSSTEPY
        {
            get
            {
                if (_platform == Platforms.Simulation | _platform == Platforms.CBX_board)
                {
                    return _stepy;
                }
                else
                {
                    return Comm.Read(Constants.MOD_CS, Constants.CS_STEPY);
                }
            }
            // Same upward even rounding for the vertical step: 9 becomes 10.
            set
            {
                _stepy = value;
                if (_colorSeries == ColorSeries.ColorBayer)
                {
                    int rem;
                    Math.DivRem(value, 2, out rem);
                    _stepy = _stepy + rem;  //Force the value of stepy to be an even numnber
                }
                if (_platform == Platforms.V1KU_board)
                {
                    Comm.Write(Constants.MOD_CS, Constants.CS_STEPY, value);
                }
            }
        }
        /// <summary>
        /// ROS_RESPONSE register "RSR"
        /// </summary>
        public int RSR
        {
            // Search response mode. The simulated searches compare _rsr with the REG_RSR_ values
            // to decide which positions become hits. On V1KU_board several getters switch module
            // when it reads 0x100.
            get
            {
                if (_platform == Platforms.Simulation | _platform == Platforms.CBX_board)
                {
                    return _rsr;
                }
                else
                {
                    return Comm.Read(Constants.MOD_CS, Constants.CS_RSR);
                }
            }
            set
            {
                _rsr = value;
                if (_platform == Platforms.V1KU_board)
                {
                    Comm.Write(Constants.MOD_CS, Constants.CS_RSR, value);
                }
            }
        }

        //Resident Intelligence Register
        /// <summary>
        /// Command/Status register
        /// </summary>
        public int CSR
        {
            // Off V1KU_board this always returns 0, because _csr is only ever assigned 0.
            get
            {
                if (_platform == Platforms.Simulation | _platform == Platforms.CBX_board)
                {
                    return _csr;
                }
                else
                {
                    return Comm.Read(Constants.MOD_CS, Constants.CS_CSR);
                }
            }
            // Off V1KU_board the value selects an operation that runs synchronously in software:
            // recognize, learn or a search-area scan. Any other value does nothing. Every command
            // is ignored until an image buffer exists.
            set
            {
                if (_platform == Platforms.Simulation | _platform == Platforms.CBX_board)
                {
                    if (_imageBuffer == null)
                    {
                        return;
                    }
                    byte[] vector;
                    if (value == DalneZo.REG_CSR_RECOGNIZE) //RECOGNIZE ROI
                    {
                        // The vector is extracted at the ROI mirrors with the current method;
                        // DalneZo then gives the closest neuron's distance and category.
                        Simu_GetFeat(out vector);
                        DalneZo.BroadcastVector(vector);
                        _rdist = DalneZo.DIST;
                        _rcat = DalneZo.CAT;
                        // A category of 0xffff after the broadcast is stored as 0.
                        if (_rcat == 0xffff)
                        {
                            _rcat = 0;
                        }
                        _csr = 0;   //Reset the Command register
                    }
                    else if (value == ControlRegisters.LEARN) //LEARN ROI
                    {                       
                        // Learning first recognizes, so ROIDIST and ROICAT afterwards report the
                        // state before this learn. Only then is _catl written to DalneZo.CAT.
                        Simu_GetFeat(out vector);
                        DalneZo.BroadcastVector(vector);
                        _rdist = DalneZo.DIST;
                        _rcat = DalneZo.CAT;
                        if (_rcat == 0xffff)
                        {
                            _rcat = 0;
                        }
                        DalneZo.CAT = _catl;
                        _csr = 0;   //Reset the Command register
                    }
                    else if (value == DalneZo.REG_CSR_ROS)  //SEARCH ROS
                    {                       
                        // Scans the whole search area into Simu_HitPoint. The hits are then read
                        // out through HIT_X and the other HIT_ properties.
                        Simu_RecoROS_befOptimization();
                        _csr = 0;   //Reset the Command register
                    }
                 }
                else
                {
                    // On V1KU_board this only writes the command register and does not wait for
                    // completion; SearchROS polls separately after its ROS command.
                    Comm.Write(Constants.MOD_CS, Constants.CS_CSR, value);
                }
            }
        }

        /// <summary>
        /// HIT_COUNT register (result of search).
        /// Used to determine the number of results (hits) after a search.
        /// </summary>
        public int HIT_COUNT
        {
            // Hits found by the last simulated ROS command. Read it first to know how many HIT_X
            // reads to make.
            get
            {
                if (_platform == Platforms.Simulation | _platform == Platforms.CBX_board)
                {
                    return _hitcount;
                }
                else
                {
                    return Comm.Read(Constants.MOD_CS, Constants.CS_HITCOUNT);
                }
            }
        }

        /// <summary>
        /// HIT_X register (result of search).
        /// </summary>
        public int HIT_X
        {
            // Off V1KU_board, reading HIT_X is what moves to the next hit: it copies entry
            // _hitindex into the X, Y, distance and category fields and advances. HIT_Y, HIT_DIST
            // and HIT_CAT only return those copies, so for each hit they must be read after HIT_X.
            // Once every hit has been read, the last values repeat.
            get
            {
                if (_platform == Platforms.Simulation | _platform == Platforms.CBX_board)
                {
                    if (_hitindex < _hitcount)
                    {
                        _hitx = Simu_HitPoint[_hitindex].X;
                        _hity = Simu_HitPoint[_hitindex].Y;
                        _hitdist = Simu_HitPoint[_hitindex].Distance;
                        _hitcat = Simu_HitPoint[_hitindex].Category;
                        _hitindex++;
                    }                    
                    return _hitx;
                }
                else
                {
                    return Comm.Read(Constants.MOD_CS, Constants.CS_HITX);
                }
            }
        }
        /// <summary>
        /// HIT_Y register (result of search).
        /// </summary>
        public int HIT_Y
        {
            // Off V1KU_board this returns the Y copied by the latest HIT_X read.
            get
            {
                if (_platform == Platforms.Simulation | _platform == Platforms.CBX_board)
                {
                    return _hity;
                }
                else
                {
                    return Comm.Read(Constants.MOD_CS, Constants.CS_HITY);
                }
            }
        }
        public int HIT_DIST
        {
            get
            {
                if (_platform == Platforms.Simulation | _platform == Platforms.CBX_board)
                {
                    return _hitdist;
                }
                else
                {
                    return Comm.Read(Constants.MOD_CS, Constants.CS_HITDIST);
                }
            }
        }
        public int HIT_CAT
        {
            get
            {
                if (_platform == Platforms.Simulation | _platform == Platforms.CBX_board)
                {
                    return _hitcat;
                }
                else
                {
                    return Comm.Read(Constants.MOD_CS, Constants.CS_HITCAT);
                }
            }
        }

        /// <summary>
        /// Sets the board RSR to 0x100 or 0. While it is 0x100, the ROI getters and setters use the
        /// CM module registers. The register is written directly and _rsr is left unchanged.
        /// </summary>
        private void DirectVideoToCM1K(bool Enable)
        {
            if (Enable)
            {
                Comm.Write(Constants.MOD_CS, Constants.CS_RSR, 0x100); //Forces a copy of the image in the CM1K       
            }
            else 
            {
                Comm.Write(Constants.MOD_CS, Constants.CS_RSR, 0x000); //Disable the transfer mode        
            }
        }
        #endregion

        #region Image Manipulation
        /// <summary>
        /// Captures an image with the camera. If the software is in "Simu" mode it generate a dummy image.
        /// </summary>
        public void GrabImage()
        {
            // Off V1KU_board only a blank 10x10 bitmap is created and _imageBuffer is not touched,
            // so simulated commands keep using the previous buffer. On V1KU_board the frame is
            // grabbed, read into _imageBuffer together with its size, and converted to a bitmap.
            if (_platform != Platforms.V1KU_board)
            {
                _bitmap = new Bitmap(10, 10);
            }
            else
            {
                Camera.Grab();
                Camera.ReadPixels(out _imageBuffer, out _fwidth, out _fheight);
                // The display bitmap is built from the raw buffer with the current colour series
                // at zoom 1.
                _bitmap = display.BufferToBitmap(_imageBuffer, _colorSeries, _fwidth, _fheight, 1);
            }
        }
        /// <summary>
        ///  Returns a portion of the camera's Image as a RAW formatted byte array
        /// </summary>
        public void ReadPixels(int Left, int Top, int Width, int Height, out byte[] Pixels)
        {
            // An empty region yields a one-byte array rather than an empty one.
            if (Width * Height == 0)
            {
                Pixels = new byte[1];
            }
            else
            {
                if (Platform == Platforms.V1KU_board)
                {
                    Camera.ReadPixels(Left, Top, Width, Height, out Pixels);
                }
                else
                {
                    // Off V1KU_board the bytes are copied row by row from _imageBuffer with stride
                    // _fwidth. For example, Left 2 and Top 1 in a 752 wide frame start at index
                    // 754. The region must lie inside the frame.
                    Pixels = new byte[Width * Height];
                    int pNdx = 0;
                    for (int y = 0; y < Height; y++)
                    {
                        for (int x = 0; x < Width; x++)
                        {
                            Pixels[pNdx] = _imageBuffer[(Top + y) * _fwidth + (Left + x)];
                            pNdx++;
                        }
                    }
                }
            }     

        }
        /// <summary>
        /// Returns a bitmap of the part of the image specified.
        /// </summary>
        public void ReadPixels(int Left, int Top, int Width, int Height, out Bitmap Bitmap)
        {
            // Under ColorBayer all four values are lowered to even. On V1KU_board the left edge
            // and width are also lowered to even, which changes nothing if they already are. So
            // 201,121 with size 35x25 becomes 200,120 with 34x24 under Bayer. The adjusted width
            // and height size the output bitmap.
            int rem;

            if (_colorSeries == ColorSeries.ColorBayer)
            {
                Math.DivRem(Left, 2, out rem);
                Left = Left - rem;  //Force the value of _rleft to be an even numnber
                Math.DivRem(Top, 2, out rem);
                Top = Top - rem;   //Force the value of _rtop to be an even numnber
                Math.DivRem(Width, 2, out rem);
                Width = Width - rem;  //Force the value of Width to be an even numnber
                Math.DivRem(Height, 2, out rem);
                Height = Height - rem;   //Force the value of Height to be an even numnber
            }

            if (Platform == Platforms.V1KU_board)
            {
                Math.DivRem(Left, 2, out rem);
                Left = Left - rem;  //Force the value of _rleft to be an even numnber
                Math.DivRem(Width, 2, out rem);
                Width = Width - rem;  //Force the value of Width to be an even numnber
            }

            byte[] pixels;
            ReadPixels(Left, Top, Width, Height, out pixels);

            Bitmap = display.BufferToBitmap(pixels, _colorSeries, Width, Height, 1);
        }

        /// <summary>
        /// Returns the whole frame as a bitmap. On V1KU_board the frame size is first refreshed
        /// from the board registers; otherwise the size from the last conversion is used.
        /// </summary>
        public Bitmap ReadImageBuffer()
        {
            Bitmap Bitmap;
            if (_platform == Platforms.V1KU_board)
            {
                _fwidth = Comm.Read(Constants.MOD_CS, Constants.CS_FWIDTH);
                _fheight = Comm.Read(Constants.MOD_CS, Constants.CS_FHEIGHT);
            } 
            ReadPixels(0, 0, _fwidth, _fheight, out Bitmap);
            return Bitmap;
        }

        /// <summary>
        /// The expected length is _hb x _vb, which is 187 with the defaults. On both board
        /// platforms the vector is read back from board memory after the recognize command, two
        /// bytes per component. In simulation it is recomputed by Simu_GetFeat and its length
        /// follows the method, for example 560 for a 340x220 CompositeBW region.
        /// </summary>
        public void ReadFeatVector(out byte[] Vector)
        {
            int vectorsize = _hb * _vb;

            Vector = new byte[vectorsize];
                    
            CSR = DalneZo.REG_CSR_RECOGNIZE;// Triggers the extraction and recognition of the Feature Vector

            if (_platform == Platforms.V1KU_board | _platform == Platforms.CBX_board)
            {
                byte[] Tmp;

                DalneZo.NSR = DalneZo.NSR_RST_INF_CNT;
                Comm.Read_Memory(0x01000001, vectorsize * 2, out Tmp);
                DalneZo.NSR = 0;

                for (int i = 0; i < vectorsize; i++)
                {
                    // Component i is the byte at 2i+1, so memory bytes 00 5A 00 3C give the vector
                    // 5A 3C.
                    Vector[i] = Tmp[(i * 2) + 1];
                }
            }
            else
            {
                Simu_GetFeat(out Vector);
            }
        }

        /// <summary>
        /// Plots the vector just read as a 256x92 histogram.
        /// </summary>
        public void ReadFeatVector(out Bitmap Plot1D)
        {
            byte[] Vector;
            ReadFeatVector(out Vector);
            Plot1D = PlotVector(Vector, PlotStyle.Histogram);
        }

        /// <summary>
        /// Only vectors that map one-to-one onto the block grid are shown as a _hb x _vb image
        /// scaled by Zoom2D; this covers grey subsampling and Bayer subsampling with 1x1 blocks.
        /// Spiral, composite, and Bayer with larger blocks are drawn as a histogram instead.
        /// </summary>
        public void ReadFeatVector(out Bitmap Image2D, int Zoom2D)
        {
            byte[] Vector;
            ReadFeatVector(out Vector);

            if (_rfeat == FET.SpiralBW | _rfeat == FET.SpiralBayer | _rfeat == FET.CompositeBW)
            {
                Image2D = PlotVector(Vector, PlotStyle.Histogram);
            }
            else if (_rfeat == FET.SubSampleBayer & _bwidth * _bheight != 1)
            {
                Image2D = PlotVector(Vector, PlotStyle.Histogram);
            }
            else
            {
                Image2D = display.BufferToBitmap(Vector, _colorSeries, _hb, _vb, Zoom2D);
            }
        }

        /// <summary>
        /// The histogram is always produced. The 2D image stays a 1x1 placeholder unless the method
        /// is SubSampleBW, or SubSampleBayer with 1x1 blocks.
        /// </summary>
        public void ReadFeatVector(out Bitmap Plot1D, out Bitmap Image2D, int Zoom2D)
        {
            byte[] Vector;

            ReadFeatVector(out Vector);

            Plot1D = PlotVector(Vector, PlotStyle.Histogram);
            Image2D = new Bitmap(1, 1);
            if (_rfeat == FET.SubSampleBayer & _bwidth * _bheight == 1)
            {
                Image2D = display.BufferToBitmap(Vector, _colorSeries, _hb, _vb, Zoom2D);
            }
            if (_rfeat == FET.SubSampleBW)
            {
                Image2D = display.BufferToBitmap(Vector, _colorSeries, _hb, _vb, Zoom2D);
            }
        }

        /// <summary>
        /// A neuron index at or beyond NCOUNT returns an empty vector without reading the engine.
        /// </summary>
        public void ReadModel(int NeuronID, out byte[] Vector)
        {
            Vector = new byte[0];
            if (NeuronID >= DalneZo.NCOUNT)
            {
                return;
            }
            DalneZo.ReadNeuron(NeuronID, out Vector);
        }

        /// <summary>
        /// For an index beyond NCOUNT every output keeps its default: context 0, influence fields
        /// and category 0xffff, and an empty vector.
        /// </summary>
        public void ReadModel(int NeuronID, out byte Context, out int InfluenceField, out int Minif, out int Category, out byte[] Vector)
        {
            Vector = new byte[0];
            Context = 0;
            InfluenceField = 0xffff;
            Minif = 0xffff;
            Category = 0xffff;
            
            if (NeuronID >= DalneZo.NCOUNT)
            {
                return;
            }
            DalneZo.ReadNeuron(NeuronID, out Context, out InfluenceField, out Minif, out Category, out Vector);
        }

        /// <summary>
        /// Plots the stored model as a histogram. An index beyond NCOUNT gives an empty plot.
        /// </summary>
        public void ReadModel(int NeuronID, out Bitmap Plot1D)
        {
            byte[] Vector;
            ReadModel(NeuronID, out Vector);
            Plot1D = PlotVector(Vector, PlotStyle.Histogram);
        }

        /// <summary>
        /// Same choice as ReadFeatVector with a 2D image, except that CompositeBW models are drawn
        /// as an image here.
        /// </summary>
        public void ReadModel(int NeuronID, out Bitmap Image2D, int Zoom2D)
        {
            byte[] Vector;
            ReadModel(NeuronID, out Vector);
            if (_rfeat == FET.SpiralBW | _rfeat == FET.SpiralBayer)
            {
                 Image2D = PlotVector(Vector, PlotStyle.Histogram);
            }
            else if (_rfeat == FET.SubSampleBayer & _bwidth * _bheight != 1)
            {
                Image2D = PlotVector(Vector, PlotStyle.Histogram);
            }
            else
            {
                Image2D = display.BufferToBitmap(Vector, _colorSeries, _hb, _vb, Zoom2D);
            }
        }

        /// <summary>
        /// Same as the matching ReadFeatVector overload: the histogram is always drawn, and the 2D
        /// image only for SubSampleBW or 1x1 Bayer blocks.
        /// </summary>
        public void ReadModel(int NeuronID, out Bitmap Plot1D, out Bitmap Image2D, int Zoom2D)
        {
            byte[] Vector;
            ReadModel(NeuronID, out Vector);
            Plot1D = PlotVector(Vector, PlotStyle.Histogram);
            Image2D = new Bitmap(1, 1);
            if (_rfeat == FET.SubSampleBayer & _bwidth * _bheight == 1)
            {
                Image2D = display.BufferToBitmap(Vector, _colorSeries, _hb, _vb, Zoom2D);
            }
            if (_rfeat == FET.SubSampleBW)
            {
                Image2D = display.BufferToBitmap(Vector, _colorSeries, _hb, _vb, Zoom2D);
            }
        }

        /// <summary>
        /// Create a bitmap that represents the feature vector (or model)
        /// </summary>
        public Bitmap PlotVector(int[] Vector, PlotStyle Style)
        {          
            // Draws on a 256x92 canvas, one column per component. Each value is divided by 3, so
            // 255 rises 85 pixels from the bottom edge and 90 rises 30. Components with an index
            // above 255 fall outside the canvas. An empty vector returns the blank canvas.
            int imagewidth = 256;
            int imageheight = 92;
            Bitmap Image = new Bitmap(imagewidth, imageheight, System.Drawing.Imaging.PixelFormat.Format24bppRgb);

            if (Vector.Length == 0)
            {
                return Image;
            }

            Graphics gr = Graphics.FromImage(Image);

            SolidBrush sb = new SolidBrush(Color.Yellow);
            Pen p = new Pen(Color.Yellow);

            if (Style == PlotStyle.Histogram)
            {
                for (int i = 0; i < Vector.Length; i++)
                {
                    gr.DrawLine(p, i, imageheight - Vector[i] / 3, i, imageheight);
                }
            }
            else //curve
            {
                // Curve mode starts at component 0, so its first segment has zero length; after
                // that each point is joined to the next.
                int lx = 0;
                int ly = imageheight - Vector[0] / 3;
                int cx = 0;
                int cy = 0;

                for (int i = 0; i < Vector.Length; i++)
                {
                    cx = i;
                    cy = imageheight - Vector[i] / 3;
                    gr.DrawLine(p, lx, ly, cx, cy);
                    lx = cx;
                    ly = cy;
                }
            }
            gr.Dispose();
            sb.Dispose();
            p.Dispose();

            return Image;
        }

        /// <summary>
        /// Widens the bytes to int and delegates, so both overloads draw the same way.
        /// </summary>
        public Bitmap PlotVector(byte[] Vector, PlotStyle Style)
        {
            int[] buffer = new int[Vector.Length];
            for (int i = 0; i < Vector.Length; i++)
            {
                buffer[i] = Vector[i];
            }
            return PlotVector(buffer, Style);
        }
        
        /// <summary>
        /// Fixes the grid at InternalColumns x InternalRows and derives whole-pixel block sizes
        /// from the requested ROI size. For example, 340x220 with 17x11 gives 20x20 blocks and
        /// keeps 340x220. A grid larger than the ROI falls back to 1 pixel blocks. For
        /// SubSampleBayer an odd block size above 1 is lowered: 357 wide over 17 columns gives 21,
        /// then 20, and the ROI becomes 340.
        /// </summary>
        public void SizeROI_and_Blocks(int Width, int Height, int InternalColumns, int InternalRows)
        {
            int Wblock = 0;
            int Hblock = 0;
            try
            {
                // A 17 x 11 grid (187 blocks) passes; 20 x 20 (400) exceeds 256 and throws.
                if (InternalColumns * InternalRows > MAXCOMP)
                {
                    throw new NotSupportedException("Total number of blocks must be less than or equal to " + MAXCOMP.ToString());
                }
                _hb = InternalColumns;
                _vb = InternalRows;
                if (_hb >= Width)
                {
                    Wblock = 1;
                }
                else
                {
                    Wblock = Width / _hb;
                }
                if (_vb >= Height)
                {
                    Hblock = 1;
                }
                else
                {
                    Hblock = Height / _vb;
                }
                if (_rfeat == FET.SubSampleBayer & Wblock > 1) //a raw bayer size has to be even
                {
                    int rem = Wblock & 0x0001;
                    if (rem == 1)
                    {
                        Wblock--;
                    }
                }
                if (_rfeat == FET.SubSampleBayer & Hblock > 1) //a raw bayer size has to be even
                {
                    int rem = Hblock & 0x0001;
                    if (rem == 1)
                    {
                        Hblock--;
                    }
                }
                // The ROI size is written before the block size, so the BWIDTH and BHEIGHT setters
                // run last and recompute _hb and _vb from the new ROI. With 340 and 20 this brings
                // _hb back to 17. Under a spiral method the ROIWIDTH setter first makes an even
                // width odd, and the recomputed count follows it: 339/20 gives 16.
                ROIWIDTH = _hb * Wblock;
                ROIHEIGHT = _vb * Hblock;
                BWIDTH = Wblock;
                BHEIGHT = Hblock;
            }
            catch (Exception ex)
            {
                // Every failure, including the grid check, is rethrown as a plain Exception
                // carrying only the message.
                throw new Exception(ex.Message);
            }
        }
        

        /// <summary>
        /// With KeepRatio false it picks square blocks: 1 pixel if the region has at most MAXCOMP
        /// pixels, otherwise the side that gives about MAXCOMP blocks. For 340x220 the side is
        /// floor(sqrt(74800)/16) = 17, which gives 20 x 12 = 240 blocks. With KeepRatio true it
        /// keeps the current _hb x _vb grid and only derives block sizes. Either way the ROI is cut
        /// down to whole blocks, and that size is returned.
        /// </summary>
        private void SizeROI(int Width, int Height, bool KeepRatio, out int newWidth, out int newHeight)
        {
            int Wc;
            int Hc;
            int Wblock;
            int Hblock;
            if (!KeepRatio)
            {
                if (Width * Height <= MAXCOMP) //size doesn't exceed 256
                {
                    Wblock = 1;
                }
                else
                {
                    Wblock = (int)(Math.Sqrt(Width * Height) / Math.Sqrt(MAXCOMP));
                }
                Hblock = Wblock;
                int vectorsize = (Width / Wblock) * (Height / Hblock);
                // The side is raised by one if the count still exceeds MAXCOMP. For 100x100 the
                // side is 6, which gives 16 x 16 = 256, so no raise is needed.
                if (vectorsize > MAXCOMP)
                {
                    Wblock++;
                }
                // Here Bayer rounds the side up, whereas the KeepRatio branch rounds down. So 17
                // becomes 18, and 340x220 turns into 18 x 12 blocks and a 324x216 ROI.
                if (_rfeat == FET.SubSampleBayer & Wblock > 1) //a raw bayer size has to be even
                {
                    int rem = Wblock & 0x0001;
                    if (rem == 1)
                    {
                        Wblock++;
                    }
                }
                Hblock = Wblock;
                Wc = Width / Wblock;
                Hc = Height / Hblock;
            }
            else
            {
                // With the current 17 x 11 grid, a 400x300 request gives 23 x 27 blocks and a
                // 391x297 ROI. Under SubSampleBayer the blocks become 22 x 26 and the ROI 374x286.
                Wc = _hb;
                Hc = _vb;
                if (Wc >= Width) //too small to subtsample
                {
                    Wblock = 1;
                }
                else
                {
                    Wblock = Width / Wc;
                }
                if (Hc >= Height) //too small to subsample
                {
                    Hblock = 1;
                }
                else
                {
                    Hblock = Height / Hc;
                }
                if (_rfeat == FET.SubSampleBayer)
                {
                    if (Wblock > 1) //a raw bayer size has to be even
                    {
                        int rem = Wblock & 0x0001;
                        if (rem == 1)
                        {
                            Wblock--;
                        }
                    }
                    if (Hblock > 1) //a raw bayer size has to be even
                    {
                        int rem = Hblock & 0x0001;
                        if (rem == 1)
                        {
                            Hblock--;
                        }
                    }
                }
            }
            // Unlike SizeROI_and_Blocks, the block sizes are written before the ROI size here, so
            // each ROI setter recomputes _hb and _vb with the new blocks.
            BWIDTH = Wblock;
            BHEIGHT = Hblock;
            ROIWIDTH = Wc * Wblock;
            ROIHEIGHT = Hc * Hblock;
            newWidth = Wc * Wblock;
            newHeight = Hc * Hblock;
        }

        /// <summary>
        /// Keeps the grid whenever the engine already holds neurons, so new vectors have the same
        /// number of components as the stored models. With no neurons the grid is recomputed
        /// freely.
        /// </summary>
        public void SizeROI(int Width, int Height, out int newWidth, out int newHeight)
        {
            bool keepratio = false;
            if (DalneZo.NCOUNT != 0) keepratio = true;
            SizeROI(Width, Height, keepratio, out newWidth, out newHeight);
        }

        /// <summary>
        /// Makes the same choice as the public overload and also returns the resulting grid columns
        /// and rows.
        /// </summary>
        private void SizeROI(int Width, int Height, out int newWidth, out int newHeight, out int InternalColumns, out int InternalRows)
        {
            bool keepratio = false;
            if (DalneZo.NCOUNT != 0) keepratio = true;
            SizeROI(Width, Height, keepratio, out newWidth, out newHeight);
            InternalColumns = _hb;
            InternalRows = _vb;
        }
        #endregion

        /// <summary>
        /// Only the right and bottom edges are checked against the loaded bitmap, using the ROI
        /// mirror sizes. With a 340 wide ROI on a 752 wide image, X 412 passes and 413 is rejected.
        /// The position is then applied through the setters, so Bayer rounding still applies. Every
        /// error is rethrown with only its message.
        /// </summary>
        public void MoveROI(int X, int Y)
        {
            try
            {
                // The move is rejected if the region would pass the right or bottom edge.
                if (X + _rwidth > _bitmap.Width)
                {
                    throw new NotSupportedException("Region out of image");
                }
                if (Y + _rheight > _bitmap.Height)
                {
                    throw new NotSupportedException("Region out of image");
                }
                ROILEFT = X;
                ROITOP = Y;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        #region Learn Recognize
        /// <summary>
        /// The category must be set before the learn command, because the command uses the current
        /// CATL.
        /// </summary>
        public void LearnROI(int Category)
        {
            CATL = Category;
            CSR = ControlRegisters.LEARN;
        }

        /// <summary>
        /// Rotation learning runs only for a square ROI; otherwise nothing is learned at all. The
        /// ROI is cut out and loaded as the whole image, so it sits at 0,0. It is learned in four
        /// orientations 90 degrees apart, and then the original image and position are restored.
        /// </summary>
        public void LearnROI(int Category, bool WithRotation)
        {
            if (!WithRotation)
            {
                CATL = Category;
                CSR = ControlRegisters.LEARN;
            }
            else
            {
                if (ROIWIDTH == ROIHEIGHT)
                {
                    //Save the ROI location
                    int SavROITOP = ROITOP;
                    int SavROILEFT = ROILEFT;

                    // The rectangle is built from the getters, which read board registers on
                    // V1KU_board.
                    Rectangle ROI = new Rectangle(ROILEFT, ROITOP, ROIWIDTH, ROIHEIGHT);
                    Bitmap SavBitmap = _bitmap;
                    Bitmap ROIBitmap = _bitmap.Clone(ROI, _bitmap.PixelFormat);
                    ROILEFT = 0;
                    ROITOP = 0;

                    for (int rot = 0; rot < 4; rot++)
                    {
                        // Assigning the property rather than the field reconverts and reuploads
                        // the rotated pixels on each turn.
                        Bitmap = ROIBitmap;    //To store the ROI as the recognition bitmap
                        CATL = 0;
                        CSR = ControlRegisters.LEARN;          // Store as a new Neuron so that neighbor learning can detect its presence.
                        CATL = Category;
                        CSR = ControlRegisters.LEARN;          //learn the intended Category
                        ROIBitmap.RotateFlip(RotateFlipType.Rotate90FlipNone);
                    }
                    ROIBitmap.Dispose();

                    ROILEFT = SavROILEFT;
                    ROITOP = SavROITOP;
                    // Restoring through the property reconverts and reuploads the original image.
                    Bitmap = SavBitmap;
                }
            }
        }
        #region Uncertain Learning
        /// <summary>
        /// Learns the ROI with Category. Unless Category or DistanceToBackground is 0, it then
        /// learns category 0 at four positions shifted left, up, right and down. With the ROI at
        /// 200,120 and a distance of 4, background is learned at left 196, top 116, left 204 and
        /// top 124, each only when it lies inside the image.
        /// </summary>
        public void LearnROI(int Category, int DistanceToBackground)
        {
            int X = ROILEFT;
            int Y = ROITOP;
            //Now learn
            CATL = Category;
            CSR = ControlRegisters.LEARN;
            if (!((DistanceToBackground == 0) || (Category == 0)))
            {
                // Under SubSampleBayer a distance below 2 is raised to 2.
                if (_rfeat == FET.SubSampleBayer & (DistanceToBackground < 2))
                {
                    DistanceToBackground = 2;
                }
                //Learn as Uncertain around the ROI
                CATL = 0;
                ROILEFT = X - DistanceToBackground;
                if (ROILEFT >= 0)
                {
                    CSR = ControlRegisters.LEARN;
                }
                ROILEFT = X;

                ROITOP = Y - DistanceToBackground;
                if (ROITOP >= 0)
                {
                    CSR = ControlRegisters.LEARN;
                }

                ROILEFT = X + DistanceToBackground;
                ROITOP = Y;
                // The right and bottom checks use a strict less-than, so a shift that would put
                // the ROI exactly against the image edge is skipped.
                if (ROILEFT < _bitmap.Width - ROIWIDTH)
                {
                    CSR = ControlRegisters.LEARN;
                }

                ROILEFT = X;
                ROITOP = Y + DistanceToBackground;
                if (ROITOP < _bitmap.Height - ROIHEIGHT)
                {
                    CSR = ControlRegisters.LEARN;
                }
            }
            // ROILEFT was already set back to X inside the shifted branch; ROITOP and CATL are
            // restored here.
            ROITOP = Y;
            CATL = Category;
        }

        /// <summary>
        /// Same as the previous overload, except that Cardinal false shifts diagonally. With
        /// 200,120 and 4, the corners 196,116; 196,124; 204,116 and 204,124 are learned as category
        /// 0 when they fit.
        /// </summary>
        public void LearnROI(int Category, int DistanceToBackground, bool Cardinal)
        {
            int X = ROILEFT;
            int Y = ROITOP;

            //Now learn
            CATL = Category;
            CSR = ControlRegisters.LEARN;
            if (Category != 0)
            {
                if (DistanceToBackground != 0)
                {
                    if (_rfeat == FET.SubSampleBayer & (DistanceToBackground < 2))
                    {
                        DistanceToBackground = 2;
                    }
                    CATL = 0;
                    if (!Cardinal)
                    {
                        ROILEFT = X - DistanceToBackground;
                        ROITOP = Y - DistanceToBackground;
                        if (ROILEFT >= 0 && ROITOP >= 0)
                        {
                            CSR = ControlRegisters.LEARN;
                        }
                        ROILEFT = X - DistanceToBackground;
                        ROITOP = Y + DistanceToBackground;
                        // The lower-left corner uses <= on the top, so a region ending exactly at
                        // the bottom edge is accepted here, unlike at the other corners.
                        if (ROILEFT >= 0 && ROITOP <= _bitmap.Height - ROIHEIGHT)
                        {
                            CSR = ControlRegisters.LEARN;
                        }
                        ROILEFT = X + DistanceToBackground;
                        ROITOP = Y - DistanceToBackground;
                        if (ROILEFT < _bitmap.Width - ROIWIDTH && ROITOP >= 0)
                        {
                            CSR = ControlRegisters.LEARN;
                        }
                        ROILEFT = X + DistanceToBackground;
                        ROITOP = Y + DistanceToBackground;
                        if (ROILEFT < _bitmap.Width - ROIWIDTH && ROITOP < _bitmap.Height - ROIHEIGHT)
                        {
                            CSR = ControlRegisters.LEARN;
                        }
                    }
                    else
                    {
                        ROILEFT = X - DistanceToBackground;
                        if (ROILEFT >= 0)
                        {
                            CSR = ControlRegisters.LEARN;
                        }
                        ROILEFT = X;

                        ROITOP = Y - DistanceToBackground;
                        if (ROITOP >= 0)
                        {
                            CSR = ControlRegisters.LEARN;
                        }

                        ROILEFT = X + DistanceToBackground;
                        ROITOP = Y;
                        if (ROILEFT < _bitmap.Width - ROIWIDTH)
                        {
                            CSR = ControlRegisters.LEARN;
                        }

                        ROILEFT = X;
                        ROITOP = Y + DistanceToBackground;
                        if (ROITOP < _bitmap.Height - ROIHEIGHT)
                        {
                            CSR = ControlRegisters.LEARN;
                        }
                    }
                }
            }
            // Position and learn category are restored on every path.
            ROILEFT = X;
            ROITOP = Y;
            CATL = Category;
        }
        #endregion

        #region Adjacent Learning
        /// <summary>
        /// Learns the ROI as Category. When AdjacentExamples is set and both Category and the
        /// distance are nonzero, each in-bounds diagonal neighbour is learned twice, first as 0 and
        /// then as Category. The corners are visited upper-left, lower-left, lower-right,
        /// upper-right by changing one coordinate at a time.
        /// </summary>
        public void LearnROI(int Category, bool AdjacentExamples, int DistanceToExamples)
        {
            int X = ROILEFT;
            int Y = ROITOP;

            //Now learn
            CATL = Category;
            CSR = ControlRegisters.LEARN;

            if ((Category != 0) && (DistanceToExamples != 0))
            {
                if (AdjacentExamples)
                {
                    if (_rfeat == FET.SubSampleBayer & (DistanceToExamples < 2))
                    {
                        DistanceToExamples = 2;
                    }

                    ROILEFT = X - DistanceToExamples;
                    ROITOP = Y - DistanceToExamples;
                    if (ROILEFT >= 0 && ROITOP >= 0)
                    {
                        CATL = 0; CSR = ControlRegisters.LEARN;
                        CATL = Category; CSR = ControlRegisters.LEARN;
                    }

                    ROITOP = Y + DistanceToExamples;
                    if (ROILEFT >= 0 && ROITOP < _bitmap.Height - ROIHEIGHT)
                    {
                        CATL = 0; CSR = ControlRegisters.LEARN;
                        CATL = Category; CSR = ControlRegisters.LEARN;
                    }
                    ROILEFT = X + DistanceToExamples;
                    // The lower-right test uses <= on the left edge, so a region ending exactly at
                    // the right edge is accepted here.
                    if (ROILEFT <= _bitmap.Width - ROIWIDTH && ROITOP < _bitmap.Height - ROIHEIGHT)
                    {
                        CATL = 0; CSR = ControlRegisters.LEARN;
                        CATL = Category; CSR = ControlRegisters.LEARN;
                    }
                    ROITOP = Y - DistanceToExamples;
                    if (ROILEFT < _bitmap.Width - ROIWIDTH && ROITOP >= 0)
                    {
                        CATL = 0; CSR = ControlRegisters.LEARN;
                        CATL = Category; CSR = ControlRegisters.LEARN;
                    }
                }
            }
            // CATL is already back at Category after every pair, so only the position needs
            // restoring.
            ROILEFT = X;
            ROITOP = Y;
        }

        /// <summary>
        /// Same paired learning, with Cardinal choosing the four side neighbours (up, left, right,
        /// down) instead of the diagonals.
        /// </summary>
        public void LearnROI(int Category, bool AdjacentExamples, int DistanceToExamples, bool Cardinal)
        {
            int X = ROILEFT;
            int Y = ROITOP;

            //Now learn
            CATL = Category;
            CSR = ControlRegisters.LEARN;

            if ((Category != 0) && (DistanceToExamples != 0))
            {
                if (AdjacentExamples)
                {
                    if (_rfeat == FET.SubSampleBayer & (DistanceToExamples < 2))
                    {
                        DistanceToExamples = 2;
                    }
                    //Learn as Uncertain in the neigborhood
                    if (!Cardinal)
                    {
                        ROILEFT = X - DistanceToExamples;
                        ROITOP = Y - DistanceToExamples;
                        if (ROILEFT >= 0 && ROITOP >= 0)
                        {
                            CATL = 0; CSR = ControlRegisters.LEARN;
                            CATL = Category; CSR = ControlRegisters.LEARN;
                        }
                        ROITOP = Y + DistanceToExamples;
                        if (ROILEFT >= 0 && ROITOP < _bitmap.Height - ROIHEIGHT)
                        {
                            CATL = 0; CSR = ControlRegisters.LEARN;
                            CATL = Category; CSR = ControlRegisters.LEARN;
                        }
                        ROILEFT = X + DistanceToExamples;
                        if (ROILEFT < _bitmap.Width - ROIWIDTH && ROITOP < _bitmap.Height - ROIHEIGHT)
                        {
                            CATL = 0; CSR = ControlRegisters.LEARN;
                            CATL = Category; CSR = ControlRegisters.LEARN;
                        }
                        ROITOP = Y - DistanceToExamples;
                        if (ROILEFT < _bitmap.Width - ROIWIDTH && ROITOP >= 0)
                        {
                            CATL = 0; CSR = ControlRegisters.LEARN;
                            CATL = Category; CSR = ControlRegisters.LEARN;
                        }
                    }
                    else
                    {
                        ROILEFT = X;
                        ROITOP = Y - DistanceToExamples;
                        if (ROITOP >= 0)
                        {
                            CATL = 0; CSR = ControlRegisters.LEARN;
                            CATL = Category; CSR = ControlRegisters.LEARN;
                        }

                        ROILEFT = X - DistanceToExamples;
                        ROITOP = Y;
                        if (ROILEFT >= 0)
                        {
                            CATL = 0; CSR = ControlRegisters.LEARN;
                            CATL = Category; CSR = ControlRegisters.LEARN;
                        }

                        ROILEFT = X + DistanceToExamples;
                        ROITOP = Y;
                        if (ROILEFT < _bitmap.Width - ROIWIDTH)
                        {
                            CATL = 0; CSR = ControlRegisters.LEARN;
                            CATL = Category; CSR = ControlRegisters.LEARN;
                        }

                        ROILEFT = X;
                        ROITOP = Y + DistanceToExamples;
                        if (ROITOP < _bitmap.Height - ROIHEIGHT)
                        {
                            CATL = 0; CSR = ControlRegisters.LEARN;
                            CATL = Category; CSR = ControlRegisters.LEARN;
                        }
                    }
                }
            }
            ROILEFT = X;
            ROITOP = Y;
        }
        #endregion
        /// <summary>
        /// ROIDIST is read first. 0xffff means no neuron responded, and the category is then
        /// reported as 0 without reading ROICAT.
        /// </summary>
        public void RecognizeROI(out int Category)
        {
            //================================================
            //== Recognize Wholesome ROI with all categories
            //================================================
            CSR = DalneZo.REG_CSR_RECOGNIZE;// Value 0x02: Recognition.
            int dist;
            dist = ROIDIST;
            if (dist == 0xffff)
            {
                Category = 0;
            }
            else
            {
                Category = ROICAT;
            }
        }

        /// <summary>
        /// Also returns the raw distance, so for an unrecognized ROI the caller sees 0xffff
        /// together with category 0.
        /// </summary>
        public void RecognizeROI(out int Distance, out int Category)
        {
            //================================================
            //== Recognize Wholesome ROI with all categories
            //================================================
            CSR = DalneZo.REG_CSR_RECOGNIZE;// Value 0x02: Recognition.
            Distance = ROIDIST;
            if (Distance == 0xffff)
            {
                Category = 0;
            }
            else
            {
                Category = ROICAT;
            }
        }

        /// <summary>
        /// The neuron id comes from DalneZo.NID and is 0 when nothing responded.
        /// </summary>
        public void RecognizeROI(out int Distance, out int Category, out int NeuronID)
        {
            //================================================
            //== Recognize Wholesome ROI with all categories
            //================================================
            CSR = DalneZo.REG_CSR_RECOGNIZE;// Value 0x02: Recognition.
            Distance = ROIDIST;
            if (Distance == 0xffff)
            {
                Category = 0;
                NeuronID = 0;
            }
            else
            {
                Category = ROICAT;
                NeuronID = DalneZo.NID;
            }
        }

        /// <summary>
        /// Status is DalneZo.NSR read after the recognition, even when nothing responded. The class
        /// compares it elsewhere with NSR_IDENTIFIED, NSR_UNCERTAIN and NSR_UNKNOWN.
        /// </summary>
        public void RecognizeROI(out int Distance, out int Category, out int NeuronID, out int Status)
        {
            //================================================
            //== Recognize Wholesome ROI with all categories
            //================================================
            CSR = DalneZo.REG_CSR_RECOGNIZE;// Value 0x02: Recognition.
            Distance = ROIDIST;
            if (Distance == 0xffff)
            {
                Category = 0;
                NeuronID = 0;
            }
            else
            {
                Category = ROICAT;
                NeuronID = DalneZo.NID;
            }
            Status = DalneZo.NSR;
        }

        /// <summary>
        /// The lists are cleared first, so they stay empty when nothing responds. The first entry
        /// comes from ROIDIST, ROICAT and DalneZo.NID. After that DalneZo.DIST is read again and
        /// again, each value stored with the CAT and NID read right after it, until DIST returns
        /// 0xffff. Categories from the loop are masked with 0x7fff.
        /// </summary>
        public void RecognizeROI(ref List<int> Distance, ref List<int> Category, ref List<int> NeuronID)
        {
            //surtout pour display neuron
            Distance.Clear();
            Category.Clear();
            NeuronID.Clear();
            int dist = 0;
            CSR = DalneZo.REG_CSR_RECOGNIZE;// Value 0x02: Recognition.
            int inputdist = ROIDIST;
            if (inputdist == 0xffff)
            {
                //No neuron returned
                return;
            }
            else
            {
                Distance.Add(inputdist);
                Category.Add(ROICAT);
                NeuronID.Add(DalneZo.NID);
                do
                {
                    dist = DalneZo.DIST;
                    if (dist == 0xffff)
                    {
                        return;
                    }
                    Distance.Add(dist);
                    Category.Add(DalneZo.CAT & 0x7fff);
                    NeuronID.Add(DalneZo.NID);
                }
                while (dist != 0xffff);
            }
        }
        #endregion

        #region Search Objects
        /// <summary>
        /// The search area is set only if it is at least as large as the ROI; a smaller one is
        /// ignored and the previous area stays. A negative origin is clamped to 0. The size is cut
        /// to the bitmap, so left 600 and width 300 on a 752 wide image give width 152. With no
        /// bitmap only the origin changes.
        /// </summary>
        public void SetROS(int rLeft, int rTop, int rWidth, int rHeight)
        {
            if (rWidth < ROIWIDTH)
            {
                return;
            }
            if (rHeight < ROIHEIGHT)
            {
                return;
            }
            if (rLeft < 0)
            {
                ROSLEFT = 0;
            }
            else
            {
                ROSLEFT = rLeft;
            }
            if (rTop < 0)
            {
                ROSTOP = 0;
            }
            else
            {
                ROSTOP = rTop;
            }
            if (_bitmap == null)
            {
                return;
            }
            // The clip uses the value read back through ROSLEFT, which can differ from rLeft after
            // clamping or rounding.
            if (ROSLEFT + rWidth > _bitmap.Width)
            {
                ROSWIDTH = _bitmap.Width - ROSLEFT;
            }
            else
            {
                ROSWIDTH = rWidth;
            }
            if (ROSTOP + rHeight > _bitmap.Height)
            {
                ROSHEIGHT = _bitmap.Height - ROSTOP;
            }
            else
            {
                ROSHEIGHT = rHeight;
            }
        }

        /// <summary>
        /// Same rules as the four-integer overload, with the values taken from the rectangle.
        /// </summary>
        public void SetROS(Rectangle r)
        {
            if (r.Width < ROIWIDTH)
            {
                return;
            }

            if (r.Height < ROIHEIGHT)
            {
                return;
            }

            if (r.X < 0)
            {
                ROSLEFT = 0;
            }
            else
            {
                ROSLEFT = r.X;
            }

            if (r.Y < 0)
            {
                ROSTOP = 0;
            }
            else
            {
                ROSTOP = r.Y;
            }

            if (_bitmap == null)
            {
                return;
            }

            if (ROSLEFT + r.Width > _bitmap.Width)
            {
                ROSWIDTH = _bitmap.Width - ROSLEFT;
            }
            else
            {
                ROSWIDTH = r.Width;
            }

            if (ROSTOP + r.Height > _bitmap.Height)
            {
                ROSHEIGHT = _bitmap.Height - ROSTOP;
            }
            else
            {
                ROSHEIGHT = r.Height;
            }
        }

        /// <summary>
        /// Built from the four ROS getters, which read board registers on V1KU_board.
        /// </summary>
        public void GetROS(out Rectangle r)
        {
            r = new Rectangle(ROSLEFT, ROSTOP, ROSWIDTH, ROSHEIGHT);
        }

        /// <summary>
        /// Visits every ROI position of the search area row by row. Category 0 learns every
        /// position as background. Otherwise each position is recognized first: an unknown one is
        /// learned with Category, an uncertain one as 0 and then as Category, and an identified one
        /// is left alone. The ROI origin is restored at the end, and CATL stays at Category.
        /// </summary>
        public void LearnROS(int Category)
        {
            int rl = ROILEFT;
            int rt = ROITOP;
            int status = 0;

            CATL = Category;
            // Positions run up to the last one where the region fits inside the search area.
            for (int j = ROSTOP; j <= ROSTOP + ROSHEIGHT - ROIHEIGHT; j += ROSSTEPY)
            {
                // With a 752x480 area at 0,0, a 340x220 ROI and steps of 16, the tops run from 0
                // to 256 and the lefts from 0 to 400: 17 rows of 26 positions. The bounds and
                // steps are read through the getters on every pass, which means register reads on
                // V1KU_board.
                ROITOP = j;
                for (int i = ROSLEFT; i <= ROSLEFT + ROSWIDTH - ROIWIDTH; i += ROSSTEPX)
                {
                    ROILEFT = i;
                    if (Category == 0)
                    {
                        CSR = ControlRegisters.LEARN;
                    }
                    else
                    {
                        CSR = DalneZo.REG_CSR_RECOGNIZE;// Value 0x02: Recognition.
                        status = DalneZo.NSR;
                        if (status == DalneZo.NSR_UNKNOWN)
                        {
                            CSR = ControlRegisters.LEARN;
                        }
                        if (status == DalneZo.NSR_UNCERTAIN)
                        {
                            CATL = 0;
                            CSR = ControlRegisters.LEARN;
                            CATL = Category;
                            CSR = ControlRegisters.LEARN; //this will improve the recognition rate allow to learn multiple patterns
                        }
                    }
                }
            }
            ROILEFT = rl;
            ROITOP = rt;
        }

        /// <summary>
        /// Clears the previous results and returns with VObjects empty when there are no neurons.
        /// Off V1KU_board the scan is done by Simu_RecoROS, which fills VObjects with boxes itself.
        /// On V1KU_board the board runs the search in pages of up to 1024 hits, read out through
        /// the HIT_ registers.
        /// </summary>
        public void SearchROS()
        {
            VObjects.Clear();
            VOClusters.Clear();
            if (DalneZo.NCOUNT == 0)
            {
                return;
            }

            if (Platform != Platforms.V1KU_board)
            {
                // In dupliqua & chameleon mode
                Simu_RecoROS();
                return;
            }

            // When RSR is REG_RSR_USEREC1, hit category and distance are not read and keep their
            // defaults of 0 and 65535.
            bool sr_NoResult = false;

            if (RSR == DalneZo.REG_RSR_USEREC1)
            {
                sr_NoResult = true;
            }

            // The search top and height are saved because paging moves them; both are restored at
            // the end.
            int savTOP = ROSTOP;
            int savHeight = ROSHEIGHT;

            int count;
            int nhits = 0;
            int status = 0;
            do
            {
                CSR = DalneZo.REG_CSR_ROS;// Trigger ROS search

                if (Platform == Platforms.V1KU_board)
                {
                    //polling is required at 10MHz, the interruption is too slow
                    do
                    {
                        // Polls the board until the status no longer reads 2 before reading any
                        // hits.
                        status = Comm.Read(0x0A, 0xa3);
                    }
                    while (status == 2);
                }

                count = HIT_COUNT;
                if (count != 0)
                {
                    for (int i = 0; i < count; i++)
                    {
                        // HIT_X is read first for each hit. The box is the ROI size centred on the
                        // hit, so a hit at 370,230 with a 340x220 ROI gives Left 200 and Top 120.
                        VOBJECT O = new VOBJECT();
                        O.X = HIT_X;
                        O.Y = HIT_Y;
                        O.Left = O.X - _rwidth / 2;
                        O.Top = O.Y - _rheight / 2;
                        O.Width = _rwidth;
                        O.Height = _rheight;
                        if (!sr_NoResult)
                        {
                            O.Category = HIT_CAT;
                            O.Distance = HIT_DIST;
                        }
                        VObjects.Add(O);
                    }
                    // nhits counts the hits over all pages, so nhits-1 is the index in VObjects of
                    // the last hit of this page.
                    nhits += count;
                    // A full page of 1024 hits may mean more hits lie below. The search restarts
                    // with its top just above the last hit's region and its height reduced by the
                    // same amount. With top 0, height 480, last hit Y 300 and ROI height 220, the
                    // new top is 189 and the height 291.
                    if (count == 1024)
                    {
                        int newtop = VObjects[nhits - 1].Y - ROIHEIGHT / 2 - 1;
                        ROSTOP = newtop;
                        ROSHEIGHT = savHeight - (newtop - savTOP);
                    }
                }
            }
            while (count >= 1024);

            ROSTOP = savTOP;
           
            ROSHEIGHT = savHeight;
        }

        /// <summary>
        /// Runs the search with NSR in KNN mode when asked, and leaves NSR at 0 afterwards in both
        /// cases.
        /// </summary>
        public void SearchROS(bool KNN)
        {
            if (KNN)
            {
                DalneZo.NSR = DalneZo.NSR_KNN;
            }
            else
            {
                DalneZo.NSR = 0;
            }

            SearchROS();
            DalneZo.NSR = 0;

        }

        /// <summary>
        /// Clusters with the KNN method, starting from a radius one pixel larger than the shorter
        /// ROI side (221 for 340x220) and stopping at MaxRadius.
        /// </summary>
        public void SearchROS(bool Clusterize, int MaxRadius)
        {
            SearchROS();
            if (Clusterize)
            {
                int minradius = Math.Min(_rwidth, _rheight) + 1;
                ClusterizeVObjects(minradius, MaxRadius, ClusteringMethod.using_KNN);
            }
        }

        /// <summary>
        /// Writes the search mode into RSR first, so both the board search and the simulated scan
        /// select hits by that mode. The mode stays set after the call.
        /// </summary>
        public void SearchROS(SearchFor SearchMode)
        {
            RSR = (int)SearchMode;
            SearchROS();
        }

        public void SearchROS(SearchFor SearchMode, bool Clusterize, int Radius)
        {
            RSR = (int)SearchMode;
            SearchROS(Clusterize, Radius);
        }

        /// <summary>
        /// Builds an 8-bit map with one cell per search step: the default 752x480 area with steps
        /// of 16 gives 48 x 31 cells. Each object goes to the cell given by its offset from the
        /// area origin divided by the step, with negative results clamped to 0. A later object
        /// overwrites an earlier one in the same cell. With no objects the map is returned blank.
        /// </summary>
        public Bitmap ReadObjectMap(Transforms DataType)
        {
            int W = _awidth / _stepx + 1;
            int H = _aheight / _stepy + 1;
            int hstepcount = 0, vstepcount = 0;
            Bitmap ObjectMap = new Bitmap(W, H, System.Drawing.Imaging.PixelFormat.Format8bppIndexed);
            if (VObjects.Count == 0)
            {
                return ObjectMap;
            }
            try
            {
                System.Drawing.Imaging.BitmapData resData = ObjectMap.LockBits(new Rectangle(0, 0, W, H),
                    System.Drawing.Imaging.ImageLockMode.ReadWrite, ObjectMap.PixelFormat);
                unsafe
                {
                    byte* ptrRes = (byte*)resData.Scan0.ToPointer();
                    for (int i = 0; i < VObjects.Count; i++)
                    {
                        // X 370 with origin 0 and step 16 lands in column 23.
                        hstepcount = (VObjects[i].X-_aleft) / _stepx;
                        if (hstepcount <= 0)
                        {
                            hstepcount = 0;
                        }
                        vstepcount = (VObjects[i].Y-_atop) / _stepy;
                        if (vstepcount <= 0)
                        {
                            vstepcount = 0;
                        }
                        byte* ptrobj = ptrRes + vstepcount * resData.Stride + hstepcount;
                        switch (DataType)
                        {
                            case Transforms.CategoryMap:
                                *ptrobj = (byte)VObjects[i].Category;
                                break;
                            // Values are cast to byte as they are, except the distance, which is
                            // first divided by 100: 1250 becomes 12.
                            case Transforms.DistanceMap:
                                *ptrobj = (byte)(VObjects[i].Distance / 100);
                                break;
                            case Transforms.ClusterMap:
                                *ptrobj = (byte)VObjects[i].Cluster;
                                break;
                        }
                    }
                    ObjectMap.UnlockBits(resData);
                }
            }
            catch (Exception ex)
            {
                // Every error is rethrown with only its message.
                throw new Exception(ex.Message);
            }
            return ObjectMap;
        }

        #region Clusterize Objects
        /// <summary>
        /// Assigns clusters one object at a time on a fresh CMNK, with MINIF and MAXIF both set to
        /// Radius. Each object is broadcast with its 256x256 tile as context and the low bytes of X
        /// and Y as its two components. When NSR reads 0, the object starts a new cluster and its
        /// number is written to CAT. Otherwise it joins the returned cluster, unless that cluster's
        /// category differs, in which case it starts a new one too.
        /// </summary>
        public void AssignClusterToVObjects_RBF(int Radius)
        {
            if (VObjects.Count == 0)
            {
                return;
            }
            CMcl = new SeldaTec.CMNK(VObjects.Count);
            _radius = Radius;
            int rem;
            // The number of 256-pixel tiles across the bitmap, rounded up. For example, a
            // width of 752 gives 3.
            _tilesAcross = Math.DivRem(Bitmap.Width, 256, out rem);
            if (rem != 0)
            {
                _tilesAcross++;
            }
            CMcl.FORGET = 0;
            CMcl.MINIF = Radius;
            CMcl.MAXIF = Radius;
            //boucle pour trouver le cluster de chaque objet
            int cluster = 0;
            int next_cluster = 0;
            // Category of each cluster, indexed by cluster number. Numbers start at 1 and there
            // are at most as many clusters as objects, so Count+1 entries are enough.
            int[] ClusterCat = new int[VObjects.Count + 1];
            // Context example: X 600 and Y 300 with three tiles across give tile row 1, column 2,
            // so context 1*3+2+1 = 6, with components 88 and 44.
            foreach (VOBJECT O in VObjects)
            {
                //GCR address mode
                CMcl.GCR = (byte)(((O.Y & 0xff00) >> 8) * _tilesAcross + ((O.X & 0xff00) >> 8) + 1);
                //EH1 value = X modulo 256
                CMcl.COMP = (byte)(O.X & 0xff);
                //EH2 value = Y modulo 256
                CMcl.LCOMP = (byte)(O.Y & 0xff);
                //read this comp
                if (CMcl.NSR == 0) 
                {
                    cluster = next_cluster;
                    cluster++;
                    next_cluster++;
                    CMcl.CAT = cluster;
                    O.Cluster = cluster;
                    // The new cluster's category is recorded so later objects can be checked
                    // against it.
                    ClusterCat[cluster] = O.Category;
                }
                else
                {
                    // The distance is read before CAT; only the category is used.
                    int Distance = CMcl.DIST;
                    cluster = CMcl.CAT & 0x7fff;
                    if (ClusterCat[cluster] != O.Category)
                    {
                        cluster = next_cluster;
                        cluster++;
                        next_cluster++;
                        CMcl.CAT = cluster;
                        O.Cluster = cluster;
                        ClusterCat[cluster] = O.Category;
                    }
                    else
                    {
                        O.Cluster = cluster;
                    }
                }
            }
        }

        /// <summary>
        /// First stores every object as its own neuron, with its tile as context, the low bytes of
        /// X and Y as components and category index+1. Then, in KNN mode, each object is broadcast
        /// again. DIST and CAT are read twice and the second reading is kept; the object's own
        /// stored copy lies at distance 0 from it. A same-category neighbour within Radius gives
        /// its cluster, or a new one if it has none yet; anything else starts a new cluster.
        /// </summary>
        public void AssignClusterToVObjects_KNN(int Radius)
        {
            if (VObjects.Count == 0)
            {
                return;
            }
            CMcl = new SeldaTec.CMNK(VObjects.Count);
            _radius = Radius;
            int rem;
            _tilesAcross = Math.DivRem(Bitmap.Width, 256, out rem);
            if (rem != 0)
            {
                _tilesAcross++;
            }
            CMcl.FORGET = 0;
            CMcl.NSR = 0x10;
            CMcl.RESETCHAIN = 0;
            //learn all Objects as different categories
            int i;
            for (i = 0; i < VObjects.Count; i++)
            {
                // An object at 130,20 in a 752 wide image is stored with context 1 and components
                // 130 and 20; at index 0 it gets category 1.
                CMcl.NCR = (byte)(((VObjects[i].Y & 0xff00) >> 8) * _tilesAcross + ((VObjects[i].X & 0xff00) >> 8) + 1);
                //EH1 value = X modulo 256
                CMcl.COMP = (byte)(VObjects[i].X & 0xff);
                //EH2 value = Y modulo 256
                CMcl.COMP = (byte)(VObjects[i].Y & 0xff);
                CMcl.CAT = i + 1;
            }
            //searchchain (K=Nall)
            CMcl.NSR = SeldaTec.CMNK.REG_NSR_KNN;
            int Distance = 0;
            int Category = 0;
            int WinID;
            int nextcluster = 0;


            //first, reset the clusters
            for (int v = 0; v < VObjects.Count; v++)
            {
                // Every cluster is reset so that the test for a neighbour without a cluster starts
                // from a clean state.
                VObjects[v].Cluster = 0;
            }

            for (i = 0; i < VObjects.Count; i++)
            {
                CMcl.GCR = (byte)(((VObjects[i].Y & 0xff00) >> 8) * _tilesAcross + ((VObjects[i].X & 0xff00) >> 8) + 1);
                CMcl.COMP = (byte)(VObjects[i].X & 0xff);
                CMcl.LCOMP = (byte)(VObjects[i].Y & 0xff);

                Distance = CMcl.DIST;
                Category = CMcl.CAT;
                Distance = CMcl.DIST;
                Category = CMcl.CAT;
                // Categories were stored as index+1, so the winner's list index is Category-1.
                WinID = Category - 1;

                // With radius 221, a same-category neighbour at distance 40 shares its cluster;
                // one at distance 300 does not.
                if (Distance <= Radius)
                {
                    if (VObjects[WinID].Category == VObjects[i].Category)
                    {
                        //same category same cluster                            
                        if (VObjects[WinID].Cluster == 0)
                        {
                            //attribute a new cluster
                            nextcluster++;
                            VObjects[i].Cluster = nextcluster;
                        }
                        else
                        {
                            VObjects[i].Cluster = VObjects[WinID].Cluster;
                        }
                    }
                    else
                    {
                        //attribute a new cluster
                        nextcluster++;
                        VObjects[i].Cluster = nextcluster;
                    }
                }
                else
                {
                    //attribute a new cluster
                    nextcluster++;
                    VObjects[i].Cluster = nextcluster;
                }
            }
            CMcl.NSR = 0x00;
        }
        /// <summary>
        /// Adds each object into the slot of its cluster number, then turns every non-empty slot
        /// into a centroid: the mean centre, the union of the member boxes, and the category of the
        /// last member added. Centroids of the same category that lie in different tiles and closer
        /// than _radius are then merged. VObjects itself is not changed.
        /// </summary>
        public void BuildClusterObjects(out List<VOBJECT> Centroids)
        {
            VOClusters.Clear();
            foreach (VOBJECT O in VObjects)
            {
                int cluster = O.Cluster;
                // Slots are created up to the cluster number. Slot 0 collects objects without a
                // cluster, and slots for unused numbers stay empty.
                if (cluster >= VOClusters.Count)
                {
                    for (int i = VOClusters.Count; i <= cluster; i++)
                    {
                        VOClusters.Add(new VCLUSTER());
                    }
                }
                // Members at 100,100 and 120,110 give a centre of 110,105; integer division
                // truncates.
                VOClusters[cluster].SumHit++;
                VOClusters[cluster].SumX += O.X;
                VOClusters[cluster].SumY += O.Y;
                VOClusters[cluster].Category = O.Category;
                if (O.Left < VOClusters[cluster].MinX)
                {
                    VOClusters[cluster].MinX = O.Left;
                }
                if (O.Top< VOClusters[cluster].MinY)
                {
                    VOClusters[cluster].MinY = O.Top;
                }
                if (O.Left + O.Width > VOClusters[cluster].MaxX)
                {
                    VOClusters[cluster].MaxX = O.Left + O.Width;
                }
                if (O.Top + O.Height > VOClusters[cluster].MaxY)
                {
                    VOClusters[cluster].MaxY = O.Top + O.Height;
                }
            }

            Centroids = new List<VOBJECT>();

            //centers of all clusters
            int next = 0;
            // _radius holds the radius of the last Assign call, so one of those must run first.
            int maxradius = _radius;

            for (int i = 0; i<VOClusters.Count; i++)
            {
                if (VOClusters[i].SumHit != 0)
                {
                    Centroids.Add(new VOBJECT());
                    Centroids[next].X = VOClusters[i].SumX / VOClusters[i].SumHit;
                    Centroids[next].Y = VOClusters[i].SumY / VOClusters[i].SumHit;
                    Centroids[next].Category = VOClusters[i].Category;
                    Centroids[next].Left = VOClusters[i].MinX;
                    Centroids[next].Top = VOClusters[i].MinY;
                    Centroids[next].Width = VOClusters[i].MaxX - VOClusters[i].MinX;
                    Centroids[next].Height = VOClusters[i].MaxY - VOClusters[i].MinY;
   
                    next++;
                }
            }
            //Merge centroids of same category
            for (int i = 0; i < Centroids.Count; i++)
            {
                for (int j = 0; j < Centroids.Count; j++)
                {
                    // Only centroids of the same category, not yet merged away, that lie in
                    // different 256-pixel tiles are merged here, since objects in the same tile
                    // were already clustered by distance.
                    if (i != j && Centroids[i].Category == Centroids[j].Category && Centroids[i].Category != -1 && (((Centroids[i].Y & 0xff00) >> 8) * _tilesAcross + ((Centroids[i].X & 0xff00) >> 8) != ((Centroids[j].Y & 0xff00) >> 8) * _tilesAcross + ((Centroids[j].X & 0xff00) >> 8)))
                    {
                        // Centroids at 250,100 and 260,100 lie in tiles 0 and 1 and are 10 apart,
                        // so with radius 221 they merge at 255,100.
                        double pow1 = Math.Pow(Centroids[j].X - Centroids[i].X, 2);
                        double pow2 = Math.Pow(Centroids[j].Y - Centroids[i].Y, 2);
                        int distance = (int)Math.Sqrt(pow1 + pow2);
                        if (distance < maxradius)
                        {
                            int right = Centroids[i].Left + Centroids[i].Width;
                            int bottom = Centroids[i].Top + Centroids[i].Height;
                            // Merging keeps centroid i at the midpoint of the two and the union of
                            // their boxes. Centroid j is marked with category -1, which no
                            // category takes, for removal.
                            Centroids[i].X = (Centroids[i].X + Centroids[j].X) / 2;
                            Centroids[i].Y = (Centroids[i].Y + Centroids[j].Y) / 2;
                            Centroids[i].Left = Math.Min(Centroids[i].Left, Centroids[j].Left);
                            Centroids[i].Top = Math.Min(Centroids[i].Top, Centroids[j].Top);
                            Centroids[i].Width = Math.Max(right, Centroids[j].Left + Centroids[j].Width) - Centroids[i].Left;
                            Centroids[i].Height = Math.Max(bottom, Centroids[j].Top + Centroids[j].Height) - Centroids[i].Top;

                            Centroids[j].Category = -1;
                        }
                    }
                }
                // Marked centroids are removed after each outer pass, which shifts the later
                // entries down.
                Centroids.RemoveAll(v => v.Category == -1);
            }
        }
        
        /// <summary>
        /// Clusters with MinRadius, then keeps feeding the centroids back in as objects, growing
        /// the radius by MinRadius each pass. It stops when a pass merges nothing or the radius
        /// reaches MaxRadius. With MinRadius 221 and MaxRadius 600 the radii tried are 221, 442 and
        /// at most 663. VObjects ends up holding the final centroids, so the original hits are
        /// replaced.
        /// </summary>
        public void ClusterizeVObjects(int MinRadius, int MaxRadius, ClusteringMethod Method)
        {
            int radius = MinRadius;
            if (Method == ClusteringMethod.using_KNN)
            {           
                AssignClusterToVObjects_KNN(radius);
            }
            else
            {
                AssignClusterToVObjects_RBF(radius);
            }
            List<VOBJECT> Centroids;
            BuildClusterObjects(out Centroids);
            do
            {
                // Each pass works on a copy of the previous centroids, so comparing the two counts
                // shows whether anything merged.
                VObjects = new List<VOBJECT>(Centroids);
                radius += MinRadius;
                if (Method == ClusteringMethod.using_KNN)
                {
                    AssignClusterToVObjects_KNN(radius);
                }
                else
                {
                    AssignClusterToVObjects_RBF(radius);
                }
                BuildClusterObjects(out Centroids);
            }
            while (VObjects.Count != Centroids.Count && radius < MaxRadius);
            // The final centroids replace VObjects even when the loop stopped because of
            // MaxRadius.
            VObjects = new List<VOBJECT>(Centroids);
        }
        #endregion


        /// <summary>
        /// Returns the index of the closest Search Object relative to a coordinates pair.
        /// </summary>
        /// <param name="Index">65535 if no Search Object found.</param>
        public void GetClosestVObject(int X, int Y, out int Index)
        {
            // Stores every object in a fresh engine, as the KNN clustering does, and broadcasts
            // the query point in KNN mode. The winning category, stored as index+1, gives the list
            // index. The engine is cleared before returning.
            Index = 0xffff;
            if (VObjects.Count == 0)
            {
                return;
            }
            SeldaTec.CMNK cm = new SeldaTec.CMNK(VObjects.Count + 1);
            int rem;
            _tilesAcross = Math.DivRem(Bitmap.Width, 256, out rem);
            if (rem != 0)
            {
                _tilesAcross++;
            }
            cm.NSR = 0x10;
            int i;
            for (i = 0; i < VObjects.Count; i++)
            {
                // This context divides by 256 instead of masking; for non-negative coordinates
                // both give the same tile, so X 600 is in tile 2 either way.
                cm.NCR = (byte)(VObjects[i].Y / 256 * _tilesAcross + VObjects[i].X / 256 + 1);
                cm.COMP = (byte)(VObjects[i].X & 0xff);
                cm.COMP = (byte)(VObjects[i].Y & 0xff);
                cm.CAT = i + 1;
            }
            cm.NSR = SeldaTec.CMNK.REG_NSR_KNN;
            // A query at 100,50 uses context 1 and components 100 and 50.
            cm.GCR = (byte)(Y / 256 * _tilesAcross + X / 256 + 1);
            cm.COMP = (byte)(X & 0xff);
            cm.LCOMP = (byte)(Y & 0xff);
            int distance = cm.DIST;
            // Objects are stored with category index+1, so the winner maps back to its list index.
            // With no object in the query's tile the index stays 0xffff.
            int category = cm.CAT;
            if (category != 0xffff) Index = (category & 0x7fff) - 1;
            cm.NSR = 0;
            cm.Clear();
        }
        #endregion

        #region Storage

        /// <summary>
        /// Builds the eight elements that the XmlNode constructor of VOBJECT reads, in the order X,
        /// Y, Left, Top, Width, Height, Category, Distance. It returns them as an XML fragment
        /// without the temporary root, starting like &lt;X&gt;370&lt;/X&gt;&lt;Y&gt;230&lt;/Y&gt;.
        /// Cluster, RecoStatus and Nid are not written.
        /// </summary>
        public string ToXml(VOBJECT vo)
        {
            XmlDocument xmlDoc = new XmlDocument();
            XmlElement root = xmlDoc.CreateElement("root");
            xmlDoc.AppendChild(root);
            
            XmlElement x = xmlDoc.CreateElement("X");//add a new element
            x.InnerText = vo.X.ToString();//set element value
            root.AppendChild(x);

            XmlElement y = xmlDoc.CreateElement("Y");//add a new element
            y.InnerText = vo.Y.ToString();//set element value
            root.AppendChild(y);

            //If Writing A RECTANGLE, EXPORT EACH COORDINATE INDIVIDUALLY
            XmlElement left = xmlDoc.CreateElement("Left");//add a new element
            left.InnerText = vo.Left.ToString();//set element value
            root.AppendChild(left);

            XmlElement top = xmlDoc.CreateElement("Top");//add a new element
            top.InnerText = vo.Top.ToString();//set element value
            root.AppendChild(top);

            XmlElement width = xmlDoc.CreateElement("Width");//add a new element
            width.InnerText = vo.Width.ToString();//set element value
            root.AppendChild(width);

            XmlElement height = xmlDoc.CreateElement("Height");//add a new element
            height.InnerText = vo.Height.ToString();//set element value
            root.AppendChild(height);

            XmlElement category = xmlDoc.CreateElement("Category");//add a new element
            category.InnerText = vo.Category.ToString();//set element value
            root.AppendChild(category);

            XmlElement distance = xmlDoc.CreateElement("Distance");//add a new element
            distance.InnerText = vo.Distance.ToString();//set element value
            root.AppendChild(distance);

            // ChildNodes[0] is the temporary root, so only its inner elements are returned.
            return xmlDoc.ChildNodes[0].InnerXml;
        }

        /// <summary>
        /// Only files ending in .xml, in any letter case, are accepted; a missing file or any other
        /// extension throws. Every error is rethrown with the file name appended, so a parse error
        /// carries a note from LoadXmlVObjects as well as this one.
        /// </summary>
        public void LoadVObjects(string fileName)
        {            
            try
            {
                if (!File.Exists(fileName))
                {
                    throw new FileNotFoundException("The file " + fileName + " could not be found.");
                }

                string extension = Path.GetExtension(fileName).ToLower();
                if (extension == ".xml")
                {
                    LoadXmlVObjects(fileName);
                }
                else
                {
                    string msg = string.Format("'{0}' is an unsupported file format.", extension);
                    throw new NotSupportedException(msg);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " Error occured while reading from " + fileName);
            }
        }

        /// <summary>
        /// Always writes XML, whatever the extension of fileName.
        /// </summary>
        public void SaveVObjects(string fileName)
        {            
            SaveXmlVObjects(fileName);
        }

        #region XML serialization

        /// <summary>
        /// Creates the folder if needed and deletes any existing file, then writes a VObjects
        /// element with one VObject per entry, each filled from ToXml. The old file is gone even if
        /// the write then fails.
        /// </summary>
        private void SaveXmlVObjects(string fileName)
        {    
            try
            {
                string directory = Path.GetDirectoryName(fileName);
                if (!string.IsNullOrEmpty(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                File.Delete(fileName);

                XmlDocument xmlDoc = new XmlDocument();
                XmlElement rootNode = xmlDoc.CreateElement(VOBJECT.RootNodeName + "s");
                foreach (VOBJECT vobj in VObjects)
                {
                    XmlElement node2 = xmlDoc.CreateElement(VOBJECT.RootNodeName);
                    node2.InnerXml = ToXml(vobj);
                    rootNode.AppendChild(node2);
                }

                xmlDoc.AppendChild(rootNode);

                xmlDoc.Save(fileName);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " Error occured while writing to " + fileName);
            }
        }

        /// <summary>
        /// VObjects is cleared before the file is read, so a failure leaves it empty or partly
        /// filled. With XmlResolver set to null, external resources such as DTDs are not resolved.
        /// Only VObject elements directly under a root VObjects element are read.
        /// </summary>
        private void LoadXmlVObjects(string fileName)
        {
            VObjects.Clear();
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(fileName);
                XmlNodeList nodes = doc.SelectNodes(string.Format("/{0}s/{0}", VOBJECT.RootNodeName));
                foreach (XmlNode vo in nodes)
                {        
                    VObjects.Add(new VOBJECT(vo));
                }
            }
            catch (Exception ex)
            {
               throw new Exception(string.Format("{0} Error occurred while loading '{1}'.", ex.Message, fileName));
            }
        }


        #endregion
        #endregion

        #region Memory Transfert
        /// <summary>
        /// Reads a project in the layout SaveProject writes. First come 4-byte setting records
        /// (module, register, data high byte, data low byte) up to an end marker, then 264-byte
        /// neuron records. Settings are applied through WriteSettings in file order. In each neuron
        /// record, byte 1 is the context, bytes 2 to 257 are the 256 components, and AIF, MINIF and
        /// category follow as big-endian 16-bit values, so bytes 01 2C give 300.
        /// </summary>
        public void LoadProject(string Filename)
        {
            //Empty CM1K can be considered not initialized. A virgin CM1K will returns "0" to every settings during the download.
            FileStream FS = new FileStream(Filename, FileMode.Open, FileAccess.Read);
            BinaryReader R = new BinaryReader(FS);
            try
            {
                Byte[] Settings = new Byte[4];
                int i;
                do
                {
                    // The data value is rebuilt big-endian: bytes 01 54 give 340.
                    i = R.Read(Settings, 0, 4);
                    // The end marker record is itself passed through. WriteSettings ignores
                    // module 0xff. A 0x00 module only reaches the V1KU write at the end of
                    // WriteSettings. A file that ends before the marker ends the settings too.
                    WriteSettings(Settings[0], Settings[1], Settings[2] * 0x100 + Settings[3]);
                }
                while ((i == 4) && (Settings[0] != 0xff) && (Settings[0] != 0x00));
                // Everything after the marker is read as neuron records.
                if (R.PeekChar() != -1)
                {
                    byte[] neuron = new byte[264];
                    byte[] Tmp = new byte[512]; //for V1ku special format
                    DalneZo.FORGET = 0;
                    DalneZo.NSR = DalneZo.NSR_RST_INF_CNT;
                    DalneZo.RESETCHAIN = 0;
                    do
                    {
                        i = R.Read(neuron, 0, 264);
                        DalneZo.NCR = neuron[1];
                        // In simulation the components go one by one into COMP. On any other
                        // platform they are widened to 16-bit words with a zero high byte and
                        // written as one 512-byte block, the same layout ReadFeatVector reads
                        // back.
                        if (_platform == Platforms.Simulation )
                        {
                            for (int j = 0; j < MAXCOMP; j++)
                            {
                                DalneZo.COMP = neuron[2 + j];
                            }
                        }
                        else //V1ku
                        {
                            for (int j = 0; j < MAXCOMP; j++)
                            {
                                Tmp[j * 2] = 0x00;
                                Tmp[j * 2 + 1] = neuron[2 + j];
                            }
                            Comm.Write_Memory(0x01000001, 512, Tmp);
                        }
                        DalneZo.AIF = neuron[258] * 0x100 + neuron[259];
                        DalneZo.MINIF = neuron[260] * 0x100 + neuron[261];
                        DalneZo.CAT = neuron[262] * 0x100 + neuron[263];
                    }
                    while (R.PeekChar() != -1);
                    DalneZo.NSR = 0;
                }
            }
            finally
            {
                R.Close();
            }
        }

        /// <summary>
        /// Writes the settings block from ReadSettings, then one 264-byte record per neuron in the
        /// layout LoadProject reads. NCOUNT is read once, so the number of records is fixed before
        /// the loop starts. Byte 0 of every record is 0, and values wider than 16 bits keep only
        /// their low 16 bits.
        /// </summary>
        public void SaveProject(string Filename)
        {
            int Data;
            FileStream FS = new FileStream(Filename, FileMode.Create, FileAccess.Write);
            BinaryWriter R = new BinaryWriter(FS);
            Byte[] Settings = new Byte[4];
            ReadSettings(ref Settings);
            R.Write(Settings);
            int NeuronCount = DalneZo.NCOUNT;
            byte[] neuron = new byte[264];
            byte[] Tmp;
            DalneZo.NSR = DalneZo.NSR_RST_INF_CNT;
            DalneZo.RESETCHAIN = 0;

            for (int i = 0; i < NeuronCount; i++)
            {
                // The reads (NCR, components, AIF, MINIF, CAT) come in the same order as the
                // writes in LoadProject.
                Data = DalneZo.NCR;
                neuron[0] = 0x00;
                neuron[1] = (byte)(Data & 0xff);
                if (_platform == Platforms.Simulation)
                {
                    for (int j = 0; j < MAXCOMP; j++)
                    {
                        neuron[2 + j] = (byte)DalneZo.COMP;
                    }
                }
                else
                {
                    Comm.Read_Memory(0x01000001, 512, out Tmp);
                    for (int j = 0; j < MAXCOMP; j++)
                    {
                        neuron[2 + j] = Tmp[j * 2 + 1];
                    }
                }
                Data = DalneZo.AIF;
                // An AIF of 300 is stored as 01 2C.
                neuron[258] = (byte)((Data & 0xff00) >> 8);
                neuron[259] = (byte)(Data & 0xff);
                Data = DalneZo.MINIF;
                neuron[260] = (byte)((Data & 0xff00) >> 8);
                neuron[261] = (byte)(Data & 0xff);
                Data = DalneZo.CAT;
                neuron[262] = (byte)((Data & 0xff00) >> 8);
                neuron[263] = (byte)(Data & 0xff);
                R.Write(neuron);
            }
            DalneZo.NSR = 0;            
            R.Close();
        }
        /// <summary>
        /// Read the CM1K FPGA parameters and register values
        /// </summary>
        /// <param name="Settings">33 bytes array +2 bytes for marker.</param>
        private void ReadSettings(ref Byte[] Settings)
        {
            // Collects 14 records on Simulation and CBX_board, taken from the wrapper properties,
            // and 33 on V1KU_board, which add further CS, CMOS and HW module registers read
            // through Comm. Each record is module, register, high byte, low byte, so ROIWIDTH 340
            // is stored as 01 54. After them come a record with the DalneZo RSR value saved on
            // entry and a marker record starting with 0xff. The array is therefore (Count+2)*4
            // bytes: 64 or 140.
            byte Module = 0;
            byte Register = 0;
            byte Count = 0x0E;
            int i;
            int Data = 0;
            //Saving RSR
            int SavRSR = DalneZo.RSR;
            // DalneZo.RSR is set to REG_RSR_USEREC0 while the values are read and put back at the
            // end.
            DalneZo.RSR = DalneZo.REG_RSR_USEREC0;
            if (_platform == Platforms.Simulation | _platform == Platforms.CBX_board)
            {
                Count = 0x0E;
            }
            else
            {
                Count = 0x21;
            }

            Settings = new Byte[(Count+2) * 4];
            for (i = 0; i < Count; i++)
            {
                int j = i;
                switch (j)
                {
                    case 0:
                        Module = Constants.MOD_CS;
                        Register = Constants.CS_RSR;
                        // Case 0 records RSR through the property, which reads the CS register on
                        // V1KU_board; this is separate from the DalneZo RSR saved above.
                        Data = RSR;
                        break;
                    case 1:
                        Module = Constants.MOD_CS;
                        Register = Constants.CS_RLEFT;
                        Data = ROILEFT;
                        break;
                    case 2:
                        Module = Constants.MOD_CS;
                        Register = Constants.CS_RTOP;
                        Data = ROITOP;
                        break;
                    case 3:
                        Module = Constants.MOD_CS;
                        Register = 0x80;
                        Data = ROIFEAT;
                        break;
                    case 4:
                        Module = Constants.MOD_CM;
                        Register = Constants.CM_NWIDTH;
                        Data = ROIWIDTH;
                        break;
                    case 5:
                        Module = Constants.MOD_CM;
                        Register = Constants.CM_NHEIGHT;
                        Data = ROIHEIGHT;
                        break;
                    case 6:
                        Module = Constants.MOD_CM;
                        Register = Constants.CM_BWIDTH;
                        Data = BWIDTH;
                        break;
                    case 7:
                        Module = Constants.MOD_CM;
                        Register = Constants.CM_BHEIGHT;
                        Data = BHEIGHT;
                        break;
                    case 8:
                        Module = Constants.MOD_CS;
                        Register = Constants.CS_ALEFT;
                        Data = ROSLEFT;
                        break;
                    case 9:
                        Module = Constants.MOD_CS;
                        Register = Constants.CS_ATOP;
                        Data = ROSTOP;
                        break;
                    case 10:
                        Module = Constants.MOD_CS;
                        Register = Constants.CS_AWIDTH;
                        Data = ROSWIDTH;
                        break;
                    case 11:
                        Module = Constants.MOD_CS;
                        Register = Constants.CS_AHEIGHT;
                        Data = ROSHEIGHT;
                        break;
                    case 12:
                        Module = Constants.MOD_CS;
                        Register = Constants.CS_STEPX;
                        Data = ROSSTEPX;
                        break;
                    case 13:
                        Module = Constants.MOD_CS;
                        Register = Constants.CS_STEPY;
                        Data = ROSSTEPY;
                        break;
                    case 14:
                        Module = Constants.MOD_CS;
                        Register = Constants.CS_FWIDTH;
                        // From here on the values come straight from Comm. These cases run only
                        // when Count is 33, that is on V1KU_board.
                        Data = Comm.Read(Module, Register);
                        break;
                    case 15:
                        Module = Constants.MOD_CS;
                        Register = Constants.CS_FHEIGHT;
                        Data = Comm.Read(Module, Register);
                        break;
                    case 16:
                        Module = Constants.MOD_CS;
                        Register = Constants.CS_FCOUNT;
                        Data = Comm.Read(Module, Register);
                        break;
                    case 17:
                        Module = Constants.MOD_CS;
                        Register = Constants.CS_TRIGDIV;
                        Data = Comm.Read(Module, Register);
                        break;
                    case 18:
                        Module = Constants.MOD_CS;
                        Register = Constants.CS_TRIGLAPSE;
                        Data = Comm.Read(Module, Register);
                        break;
                    case 19:
                        Module = 0x0A;
                        Register = 0xA1;
                        Data = Comm.Read(Module, Register);
                        break;
                    case 20:
                        Module = Constants.MOD_CMOS;
                        Register = 0x0D;
                        Data = Comm.Read(Module, Register);
                        break;
                    case 21:
                        Module = Constants.MOD_CMOS;
                        Register = Constants.MI_LEFT;
                        Data = Comm.Read(Module, Register);
                        break;
                    case 22:
                        Module = Constants.MOD_CMOS;
                        Register = Constants.MI_TOP;
                        Data = Comm.Read(Module, Register);
                        break;
                    case 23:
                        Module = Constants.MOD_CMOS;
                        Register = Constants.MI_WIDTH;
                        Data = Comm.Read(Module, Register);
                        break;
                    case 24:
                        Module = Constants.MOD_CMOS;
                        Register = Constants.MI_HEIGHT;
                        Data = Comm.Read(Module, Register);
                        break;
                    case 25:
                        Module = Constants.MOD_CMOS;
                        Register = 0x05;
                        Data = Comm.Read(Module, Register);
                        break;
                    case 26:
                        Module = Constants.MOD_CMOS;
                        Register = Constants.MI_GAIN;
                        Data = Comm.Read(Module, Register);
                        break;
                    case 27:
                        Module = Constants.MOD_CMOS;
                        Register = Constants.MI_SHUTTER;
                        Data = Comm.Read(Module, Register);
                        break;
                    case 28:
                        Module = Constants.MOD_CMOS;
                        Register = Constants.MI_TRIGGER;
                        Data = Comm.Read(Module, Register);
                        break;
                    case 29:
                        Module = Constants.MOD_CMOS;
                        Register = Constants.MI_AGC;
                        Data = Comm.Read(Module, Register);
                        break;
                    case 30:
                        Module = Constants.MOD_HW;
                        Register = 0x21;
                        Data = Comm.Read(Module, Register);
                        break;
                    case 31:
                        Module = Constants.MOD_HW;
                        Register = V1kuBoard.EB_CSR;
                        Data = Comm.Read(Module, Register);
                        break;
                    case 32:
                        Module = Constants.MOD_HW;
                        Register = V1kuBoard.EB_SLPW;
                        Data = Comm.Read(Module, Register);
                        break;
                }
                Settings[i * 4] = Module;
                Settings[i * 4 + 1] = Register;
                Settings[i * 4 + 2] = (byte)((Data & 0xff00) >> 8);
                Settings[i * 4 + 3] = (byte)(Data & 0xff);
            }
            //NSR excluded too specific
            Settings[i * 4] = Constants.MOD_CM;
            // At this point i equals Count, so this is the record right after the last setting,
            // and the marker follows it.
            Settings[i * 4 + 1] = Constants.CM_RSR;
            Settings[i * 4 + 2] = (byte)((SavRSR & 0xff00) >> 8);
            Settings[i * 4 + 3] = (byte)(SavRSR & 0xff);
            Settings[i * 4 + 4] = 0xff; //end of file marker
            //restore RSR
            DalneZo.RSR = SavRSR;
        }

        /// <summary>
        /// Applies one record; module 0xff and data 0xffff are skipped. For the CM module only the
        /// ROI and block sizes are applied, through their setters. For the CS module, the ROI and
        /// ROS geometry, feature method, steps and RSR go through the setters with their rounding,
        /// the frame and trigger registers are written straight to Comm, and the rest are ignored.
        /// Records for any other module are written to the board only on V1KU_board.
        /// </summary>
        private void WriteSettings(byte Module, byte Register, int Data)
        {
            if ((Module == 0xff) || (Data == 0xffff))
            {
                return; //not a direct Value required by the algo
            }
            if (Module == Constants.MOD_CM)
            {
                switch (Register)
                {
                    default:
                        return;//not a direct Value required by the algo
                    case Constants.CM_NWIDTH:
                        // In files from ReadSettings the ROI sizes come before the block sizes, so
                        // the block setters run last and leave _hb and _vb at ROI size over block
                        // size.
                        ROIWIDTH = Data;
                        break;
                    case Constants.CM_NHEIGHT:
                        ROIHEIGHT = Data;
                        break;
                    case Constants.CM_BWIDTH:
                        BWIDTH = Data;
                        break;
                    case Constants.CM_BHEIGHT:
                        BHEIGHT = Data;
                        break;
                }
                return;
            }
            if (Module == Constants.MOD_CS)  //Directs CSR register settings
            {
                switch (Register)
                {
                    default:
                        return; //not a direct Value required by the algo
                    case Constants.CS_FCOUNT:
                        Comm.Write(Constants.MOD_CS, Constants.CS_FCOUNT, Data);
                        break;
                    case Constants.CS_FCOUNTED:
                        return; //not a direct Value required by the algo
                    case Constants.CS_TRIGDIV:
                        Comm.Write(Constants.MOD_CS, Constants.CS_TRIGDIV, Data);
                        break;
                    case Constants.CS_TRIGLAPSE:
                        Comm.Write(Constants.MOD_CS, Constants.CS_TRIGLAPSE, Data);
                        break;
                    case Constants.CS_RECODIST:
                        break;
                    case Constants.CS_RECOCAT:
                        break;
                    case Constants.CS_CATL:
                        break;
                    case Constants.CS_HITCOUNT:
                        break;
                    case Constants.CS_HITX:
                        break;
                    case Constants.CS_HITY:
                        break;
                    case Constants.CS_HITDIST:
                        break;
                    case Constants.CS_HITCAT:
                        break;
                    case Constants.CS_INIT:
                        break;
                    case Constants.CS_PAGENUM:
                        return; //not a direct Value required by the algo
                    case Constants.CS_RLEFT:
                        ROILEFT = Data;
                        break;
                    case Constants.CS_RTOP:
                        ROITOP = Data;
                        break;
                    case 0x80:
                        // This register holds the feature method. It is applied through ROIFEAT,
                        // so the colour series and the image buffer follow it.
                        ROIFEAT = Data;
                        break;
                    case Constants.CS_ALEFT:
                        ROSLEFT = Data;
                        break;
                    case Constants.CS_ATOP:
                        ROSTOP = Data;
                        break;
                    case Constants.CS_AWIDTH:
                        ROSWIDTH = Data;
                        break;
                    case Constants.CS_AHEIGHT:
                        ROSHEIGHT = Data;
                        break;
                    case Constants.CS_FWIDTH:
                        Comm.Write(Constants.MOD_CS, Constants.CS_FWIDTH, Data);
                        break;
                    case Constants.CS_FHEIGHT:
                        Comm.Write(Constants.MOD_CS, Constants.CS_FHEIGHT, Data);
                        break;
                    case Constants.CS_STEPX:
                        ROSSTEPX = Data;
                        break;
                    case Constants.CS_STEPY:
                        ROSSTEPY = Data;
                        break;
                    case Constants.CS_RSR:
                        RSR = Data;
                        break;
                }
                return;
            }
            if ( _platform == Platforms.V1KU_board)
            {
                Comm.Write(Module, Register, Data);
            }
        }        
        #endregion

        #region DUPLIQUA/CHAMELEON - SIMULATION MODE ONLY

        /// <summary>
        /// Picks the software extractor for _rfeat: subsampling for SubSampleBayer and any method
        /// not listed, the spiral for both spiral methods, and profiles for CompositeBW. All of
        /// them read _imageBuffer at the ROI mirrors, so the ROI must lie inside the frame.
        /// </summary>
        private void Simu_GetFeat(out Byte[] FeatureVector)
        {
            switch (_rfeat)
            {
                default:
                    Simu_ROISubSample(out FeatureVector);
                    break;
                case FET.SubSampleBayer:
                    Simu_ROISubSample(out FeatureVector);
                    break;
                case FET.SpiralBW:
                    Simu_ROISpiral(out FeatureVector);
                    break;
                case FET.SpiralBayer:
                    Simu_ROISpiral(out FeatureVector);
                    break;
                case FET.CompositeBW:
                    Simu_CProfile(out FeatureVector);
                    break;
            }
        }
        /// <summary>
        /// Returns the Feature Vector à la SubSampling, one byte per block. \n
        /// Could be BW or Bayer Subsampling depending of the colorSeries value of the camera.
        /// </summary>
        /// <param name="FeatureVector"></param>
        private void Simu_ROISubSample(out Byte[] FeatureVector)
        {
            // Averages each block of _bwidth x _bheight pixels in row-major block order,
            // truncating the result. The default 17 x 11 grid of 20x20 blocks gives 187 bytes,
            // each the sum of 400 pixels divided by 400. Only the _hb x _vb whole blocks are used,
            // so columns or rows beyond the last whole block are left out.
            int ndx = 0;
            long sum = 0;
            int count = _bwidth * _bheight;
            FeatureVector = new Byte[_hb * _vb];

            int gridWidth = _hb * _bwidth;
            int gridHeight = _vb * _bheight;

            for (int j = 0; j < gridHeight; j += _bheight)
            {
                for (int i = 0; i < gridWidth; i += _bwidth)
                {
                    // Calculate the average value of a block. each block is made of "count" merged pixels
                    sum = 0;
                    for (int k = 0; k < _bheight; k++)
                    {
                        for (int h = 0; h < _bwidth; h++)
                        {
                            // Pixel (x, y) is at y*_fwidth+x; for example top 120 and left 200 in
                            // a 752 wide frame give index 90440.
                            sum = sum + _imageBuffer[(_rtop + j + k) * _fwidth + (_rleft + i + h)];
                        }
                    }
                    FeatureVector[ndx] = (byte)(sum / count);
                    ndx++;
                }
            }
        }
        /// <summary>
        /// Resturns a Feature Vector representing a Spiralized Extraction from the captured image. \n
        /// The vector is at most 256 byte long. \n
        /// dl is the delta from the center
        /// i,j is an offset of the center
        /// </summary>
        /// <param name="FeatureVector"></param>
        private void Simu_ROISpiral(out Byte[] FeatureVector)
        {
            // Starts at the ROI centre and walks outward in a square spiral, one pixel per step: 1
            // right, 1 down, 2 left, 2 up, 3 right, 3 down and so on. The length is the smaller of
            // 256 and the square of the shorter ROI side. After k pairs of runs 1 + k(k+1) pixels
            // have been taken, so 256 samples stay within about 8 pixels of the centre.
            int dw = 1;
            int min = Math.Min(_rwidth, _rheight);
            int MaxSize = Math.Min(MAXCOMP, min * min);
            FeatureVector = new byte[MaxSize];
            int dl = 2;
            int n = 0;
            // With the ROI at 200,120 and size 339x219, the centre is 369,229.
            int i = _rleft + _rwidth / 2;
            int j = _rtop + _rheight / 2;
            // The centre pixel is sample 0.
            FeatureVector[n] = _imageBuffer[j * _fwidth + i];
            n++;
            do
            {
                for (int w = 1; w < dl; w++)
                {
                    i = i + dw;
                    FeatureVector[n] = _imageBuffer[j * _fwidth + i];
                    n++;
                    // This break ends only the current run; the checks after it stop the other run
                    // and the outer loop.
                    if (n >= MaxSize)
                    {
                        break;
                    }
                }
                if (n < MaxSize)
                {
                    for (int h = 1; h < dl; h++)
                    {
                        j = j + dw;
                        FeatureVector[n] = _imageBuffer[j * _fwidth + i];
                        n++;
                        if (n >= MaxSize)
                        {
                            break;
                        }
                    }
                }
                dw = dw * -1;
                dl++;
            }
            while (n < MaxSize);
        }
        /// <summary>
        /// Produces an array made of the vertical profile followed by the horizontal profile of the region.
        /// </summary>
        /// <param name="FeatureVector"></param>
        private void Simu_CProfile(out Byte[] FeatureVector)
        {   
            // The vector holds _rheight row averages followed by _rwidth column averages, each
            // truncated. A 340x220 ROI gives 560 bytes.
            FeatureVector = new byte[_rwidth + _rheight];

            //Produce the Vertical Profile
            //----------------------------
            int ndx = 0;

            for (int y = 0; y < _rheight; y++)
            {
                long sum = 0;
                for (int x = 0; x < _rwidth; x++)
                {
                    // Each row average divides by _rwidth: a row that sums to 34000 over 340
                    // pixels gives 100.
                    sum = sum + _imageBuffer[(_rtop + y) * _fwidth + (_rleft + x)];
                }
                FeatureVector[ndx] = (byte)(sum / _rwidth);
                ndx++;
            }
            //Produce the Horizontal Profile
            //------------------------------
            for (int x = 0; x < _rwidth; x++)
            {
                long sum = 0;
                for (int y = 0; y < _rheight; y++)
                {
                    sum = sum + _imageBuffer[(_rtop + y) * _fwidth + (_rleft + x)];
                }
                FeatureVector[ndx] = (byte)(sum / _rheight);
                ndx++;
            }
        }

        #region Search Objects
        /// <summary>
        /// Backs the simulated ROS command. It scans the search area on the mirror fields directly,
        /// so no rounding or register access takes place. Each position is recognized and kept
        /// according to _rsr: REG_RSR_USEREC0 keeps any match, REG_RSR_USEREC1 keeps positions with
        /// none, REG_RSR_RECOGNIZE keeps NSR_IDENTIFIED and REG_RSR_ADDINTEREST keeps
        /// NSR_UNCERTAIN; any other mode keeps nothing. Hits go to Simu_HitPoint, at most 1024, and
        /// _hitindex is reset so HIT_X starts from the first one.
        /// </summary>
        private void Simu_RecoROS_befOptimization()
        {
            bool addHit = false;
            _hitcount = 0;
            Simu_HitPoint.Clear();
            if (DalneZo.NCOUNT == 0)
            {
                return;
            }
            int saveleft = _rleft;
            int savetop = _rtop;
            Byte[] Vector;
            // With the defaults the last positions are 480-220 = 260 and 752-340 = 412, so the
            // tops run from 0 to 256 and the lefts from 0 to 400 in steps of 16.
            int ymax = _atop + _aheight - _rheight;
            int xmax = _aleft + _awidth - _rwidth;
            for (int j = _atop; j <= ymax; j+= _stepy)
            {
                _rtop = j;
                for (int i = _aleft; i <= xmax; i+= _stepx)
                {
                    _rleft = i;
                    Simu_GetFeat(out Vector);
                    DalneZo.BroadcastVector(Vector);
                    // These stay in _rdist and _rcat after the scan, so ROIDIST and ROICAT then
                    // report the last position scanned.
                    _rdist = DalneZo.DIST;
                    _rcat = DalneZo.CAT;
                    if (_rcat == 0xffff)
                    {
                        _rcat = 0; //cat number 0 has a special meaning in case colored pattern are used.
                    }
                    addHit = false;
                    switch (_rsr)
                    {
                        case DalneZo.REG_RSR_USEREC0:
                            if (_rdist != 0xffff)
                            {
                                addHit = true;
                            }
                            break;
                        case DalneZo.REG_RSR_USEREC1:
                            if (_rdist == 0xffff)
                            {
                                addHit = true;
                            }
                            break;
                        case DalneZo.REG_RSR_RECOGNIZE:
                                if (DalneZo.NSR == DalneZo.NSR_IDENTIFIED)
                            {
                                addHit = true;
                            }
                            break;
                        case DalneZo.REG_RSR_ADDINTEREST:
                            if (DalneZo.NSR == DalneZo.NSR_UNCERTAIN)
                            {
                                addHit = true;
                            }
                            break;
                    }
                    if (addHit)
                    {
                        VOBJECT O = new VOBJECT();
                        // The hit is the centre of the region: left 192 with width 340 gives X
                        // 362.
                        O.X = i + (_rwidth >> 1);
                        O.Y = j + (_rheight >> 1);
                        O.Distance = _rdist;
                        O.Category = _rcat & 0x7fff; //remove any bit (uncertainty)
                        Simu_HitPoint.Add(O);
                        _hitcount++;
                    }
                    // Both loops stop at 1024 hits, the same page size SearchROS expects from the
                    // board.
                    if (_hitcount == 1024)
                    {
                        break;
                    }
                }
                if (_hitcount == 1024)
                {
                    break; //cannot put more than 1024 hits
                }
            }
            // The ROI origin is restored, so the scan leaves the ROI where it was.
            _hitindex = 0;
            _rleft = saveleft;
            _rtop = savetop;
        }

        /// <summary>
        /// Uses the same scan and hit rules as Simu_RecoROS_befOptimization, but hits go straight
        /// into VObjects with their boxes and there is no 1024 limit. Under REG_RSR_USEREC1
        /// category and distance keep their defaults, as in the board path of SearchROS.
        /// </summary>
        private void Simu_RecoROS()
        {
            bool addHit = false;
            int saveleft = _rleft;
            int savetop = _rtop;
            Byte[] vector;
            int count = 0;
        
            int xmax = _aleft + _awidth - _rwidth;
            int ymax = _atop + _aheight - _rheight;
            for (int j = _atop; j <= ymax; j += _stepy)
            {
                _rtop = j;
                for (int i = _aleft; i <= xmax; i += _stepx)
                {
                    _rleft = i;
                    Simu_GetFeat(out vector);
                    DalneZo.BroadcastVector(vector);
                    _rdist = DalneZo.DIST;
                    _rcat = DalneZo.CAT;
                    if (_rcat == 0xffff)
                    {
                        _rcat = 0; //cat number 0 has a special meaning in case colored pattern are used.
                    }
                    addHit = false;
                    switch (_rsr)
                    {
                        case DalneZo.REG_RSR_USEREC0:
                            if (_rdist != 0xffff)
                            {
                                addHit = true;
                            }
                            break;
                        case DalneZo.REG_RSR_USEREC1:
                            if (_rdist == 0xffff)
                            {
                                addHit = true;
                            }
                            break;

                        case DalneZo.REG_RSR_RECOGNIZE:
                            if (DalneZo.NSR == DalneZo.NSR_IDENTIFIED)
                            {
                                addHit = true;
                            }
                            break;
                        case DalneZo.REG_RSR_ADDINTEREST:
                            if (DalneZo.NSR == DalneZo.NSR_UNCERTAIN)
                            {
                                addHit = true;
                            }
                            break;
                    }
                    if (addHit)
                    {
                        VOBJECT O = new VOBJECT();
                        O.X = i + (_rwidth >> 1);
                        O.Y = j + (_rheight >> 1);
                        O.Left = i;
                        O.Top = j;
                        O.Width = _rwidth;
                        O.Height = _rheight;
                        if (_rsr != DalneZo.REG_RSR_USEREC1) //disregard distance when not using CM1K for Recognition or search
                        {
                            O.Category = _rcat & 0x7fff; //remove any bit (uncertainty)
                            O.Distance = _rdist;
                        }
                        VObjects.Add(O);
                        count++;
                    }
                }
            }
            _rleft = saveleft;
            _rtop = savetop;
        }
        #endregion

        #region CodeBook and CodeImage
        /// <summary>
        /// Repeats full scans of the search area until a scan adds no neuron or the count reaches
        /// 1024. Each position is read with ReadFeatVector, which also runs a recognition, and an
        /// unknown one is learned with a category chosen by CatAllocMode. CatAlloc persists across
        /// positions and scans, so Increment numbers new patterns 1, 2, 3 and so on through the
        /// whole build.
        /// </summary>
        public void BuildCodeBook(CatAllocationMode CatAllocMode, bool WithoutUncertainty)
        {
            int CatAlloc = 0;
            int NSR = 0;
            int cursize = 0;
            int oldsize = 0;
            cursize = DalneZo.NCOUNT;
            Byte[] Vector;
            // The bounds use the mirror fields, while the loop moves the ROI through the
            // properties.
            int ymax = _atop + _aheight - _rheight;
            int xmax = _aleft + _awidth - _rwidth;
            do
            {
                oldsize = cursize;
                for (int j = _atop; j <= ymax; j += _stepy)
                {
                    ROITOP = j;
                    for (int i = _aleft; i <= xmax; i += _stepx)
                    {
                        ROILEFT = i;
                        ReadFeatVector(out Vector);
                        NSR = DalneZo.NSR;
                        if (NSR == DalneZo.NSR_UNKNOWN) //unknown
                        {
                            switch (CatAllocMode)
                            {
                                case CatAllocationMode.Increment: //fixed incremental
                                    CatAlloc++;
                                    break;
                                case CatAllocationMode.MaxDelta: //based on contrast 
                                    // MaxDelta uses the vector's contrast: components ranging from
                                    // 30 to 200 give category 170.
                                    int minc = 0xffff;
                                    int maxc = 0;
                                    for (int ndx = 0; ndx < Vector.Length; ndx++)
                                    {
                                        if (maxc < Vector[ndx])
                                        {
                                            maxc = Vector[ndx];
                                        }
                                        if (minc > Vector[ndx])
                                        {
                                            minc = Vector[ndx];
                                        }
                                    }
                                    CatAlloc = maxc - minc;
                                    break;
                                case CatAllocationMode.Average: //based on image brightness
                                    // Average uses the mean brightness, truncated: 10, 20 and 31
                                    // give 20.
                                    int avg = 0;
                                    for (int ndx = 0; ndx < Vector.Length; ndx++)
                                    {
                                        avg += Vector[ndx];
                                    }
                                    CatAlloc = avg / Vector.Length;
                                    break;
                            }
                            CATL = CatAlloc;
                            // The chosen category is set in CATL before the learn command.
                            CSR = ControlRegisters.LEARN;

                        }
                        else
                            //The following has only the advantage for the eye to distinct objects that would otherwise be merged 
                            if (WithoutUncertainty)
                        {
                            // With WithoutUncertainty set, an uncertain position is learned again
                            // with its recognized category. An identified one is learned as 0 and
                            // then as that category, but only while the engine holds a single
                            // neuron.
                            int RecoCat = ROICAT;
                            if (NSR == DalneZo.NSR_UNCERTAIN)
                            {
                                CATL = RecoCat;
                                CSR = ControlRegisters.LEARN; //increase micro-category
                            }
                            if (NSR == DalneZo.NSR_IDENTIFIED && DalneZo.NCOUNT == 1)  //WIN NEIGHB NSR_IDENTIFIED
                            {
                                CATL = 0;
                                CSR = ControlRegisters.LEARN;
                                CATL = RecoCat;
                                CSR = ControlRegisters.LEARN; //this will improve the recognition rate allow to learn multiple patterns
                            }
                        }
                    }
                }
                // The count is compared with the one from before the scan to see whether anything
                // new was learned.
                cursize = DalneZo.NCOUNT;
            } while (cursize != oldsize && cursize < 1024); //when a complete loop didn't find new patterns then assume that search space supports the requested cycling period
        }

        /// <summary>
        /// Sets the search area, steps and maximum influence field, then builds with the
        /// uncertainty learning turned on. SetROS ignores an R smaller than the ROI and leaves the
        /// previous area.
        /// </summary>
        public void BuildCodeBook(Rectangle R, int StepX, int StepY, int Maxif, CatAllocationMode CatAllocMode)
        {
            SetROS(R);
            ROSSTEPX = StepX;
            ROSSTEPY = StepY;
            DalneZo.MAXIF = Maxif;
            BuildCodeBook(CatAllocMode, true);
        }

        /// <summary>
        /// Keeps the current steps and influence field.
        /// </summary>
        public void BuildCodeBook(Rectangle R, CatAllocationMode CatAllocMode)
        {
            SetROS(R); //no need to center the region
            BuildCodeBook(CatAllocMode, true);           
        }

        /// <summary>
        /// The accumulated error is discarded.
        /// </summary>
        public Bitmap BuildCodeImage (Rectangle R, bool KNNmode)
        {
            long I;
            SetROS(R);

            return BuildCodeImage(KNNmode, out I);
        }

        /// <summary>
        /// Rebuilds the search area from the stored models. The area is cut into ROI-sized tiles,
        /// each tile is recognized, and every pixel of it is painted grey with the winning neuron's
        /// component for the block it lies in. Error sums the tile distances, adding 65535 for each
        /// tile nothing recognized. The default 752x480 area with a 340x220 ROI gives 2 x 2 tiles,
        /// and the strips beyond them stay as allocated.
        /// </summary>
        public Bitmap BuildCodeImage(bool KNNmode, out long Error)
        {
            Byte[,] Neurons;
            DalneZo.ReadNeurons(out Neurons);
            Bitmap CodeImage = new Bitmap(_awidth, _aheight, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            System.Drawing.Imaging.BitmapData CodeImageData = CodeImage.LockBits(new Rectangle(0, 0, CodeImage.Width, CodeImage.Height),
                System.Drawing.Imaging.ImageLockMode.ReadWrite, CodeImage.PixelFormat);
            Error = 0;
            unsafe
            {
                byte* Source = (byte*)CodeImageData.Scan0.ToPointer();
                int Neuron = 0;
                int Modif = 0;
                if (KNNmode)
                {
                    // KNN mode is set for these recognitions and cleared at the end.
                    DalneZo.NSR = DalneZo.NSR_KNN;
                }
                else
                {
                    DalneZo.NSR = 0;
                }
                // The area is tiled in region-sized steps with no overlap. Each pixel of a tile is
                // painted with its winning neuron's component for the block it lies in.
                for (int j = _atop, v = 0; j <= _atop + _aheight - _rheight; j += _rheight, v++)
                {
                    ROITOP = j;
                    for (int i = _aleft, h = 0; i <= _aleft + _awidth - _rwidth; i += _rwidth, h++)
                    {
                        ROILEFT = i;
                        CSR = DalneZo.REG_CSR_RECOGNIZE;
                        Error += ROIDIST;
                        Neuron = DalneZo.NID;
                        for (int L = 0; L < _rheight; L++)
                        {
                            for (int C = 0; C < _rwidth; C++)
                            {
                                // Block index of the pixel: row 25, column 45 with 20x20 blocks
                                // and 17 blocks across gives 1*17+2 = 19. The grey value is read
                                // from column 20 of the neuron row, because column 0 is skipped.
                                Modif = L / _bheight * _hb + C / _bwidth;
                                Byte* Pixel = Source + (v * _rheight + L) * CodeImageData.Stride + (h * _rwidth + C) * 3;
                                // An NID of 0xffff paints black; otherwise the neuron's data is in
                                // row Neuron-1.
                                if (Neuron == 0xffff)
                                {
                                    *(Pixel) = 0x00; //B
                                    *(Pixel + 1) = 0x00; //G
                                    *(Pixel + 2) = 0x00; //R
                                }
                                else
                                {
                                    *(Pixel) = Neurons[Neuron - 1, Modif + 1]; //B
                                    *(Pixel + 1) = Neurons[Neuron - 1, Modif + 1]; //G
                                    *(Pixel + 2) = Neurons[Neuron - 1, Modif + 1]; //R
                                }
                            }
                        }
                    }
                }
                CodeImage.UnlockBits(CodeImageData);
                DalneZo.NSR = 0;
                return CodeImage;
            }
        }
        #endregion

        #endregion

    }
}
