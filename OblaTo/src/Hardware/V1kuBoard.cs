/*
 * Exposes a camera board's sensor, capture, strobe and flash functions as properties and methods
 * that read and write 16-bit registers through a Communication object connected in the
 * constructor. Most setters clamp or round their value before writing. Several touch more than one
 * register, such as the window setters that update both the sensor module and the capture module.
 * Pixel reads fetch words from memory starting at 0x05000000, using the capture module's frame
 * size. SaveProjectToFlash writes a signature page, one page per stored knowledge record and a
 * page of settings gathered by ReadSettings, each through the same page-select, memory-write and
 * finish register steps.
 */
using System;

namespace OblaTo.Hardware
{
    public class V1kuBoard
    {
        //
        // Constructors
        //

        public V1kuBoard(int deviceID)
        {
            Initialize(deviceID);
        }
        /// <summary>
        /// Connects to device 0.
        /// </summary>
        public V1kuBoard()
        {
            Initialize(0);
        }
        /// <summary>
        /// Called from both constructors; Comm is already set here because field initializers run
        /// before constructor bodies.
        /// </summary>
        private void Initialize(int deviceID)
        {
            Comm.Connect(Platforms.V1KU_board, deviceID);
        }

        // Properties
        public Communication Comm = new Communication();

        //
        // Some V1KU Board related properties and register names to simplify hardware control
        //

        public const int EB_CSR = 32;				// 0x20 CSR
        public const int EB_SLPW = 37;				// 0x25 Strobe Length
        /// <summary>
        /// ReadSettings ends its settings data with this same value, 0xFF.
        /// </summary>
        public const int EB_SWRESET = 255;           // 0xFF SW Reset

        //
        // Methods
        //

        // Collection for holding hardware settings
        private Byte[] Settings = new Byte[128];

        public string Version
        {
            get
            {
                // Returns register 36 of MOD_HW as a decimal string.
                return Comm.Read(Constants.MOD_HW, 36).ToString();
            }
        }

        // Commonly used hardware control parameters are in the Sensor Module (#4). Some definitions could be added.
        // AGC settings ==> may use IsolatedAutomatix parameter for initial settings ==> updated register locations could help clarify and simplify calculations (optional?)
        public bool AGC
        {
            // true writes 3 and false writes 0.
            set { if (value) { Comm.Write(Constants.MOD_CMOS, Constants.MI_AGC, 3); } else Comm.Write(Constants.MOD_CMOS, Constants.MI_AGC, 0); }
            get
            {
                int AGCCSR = Comm.Read(Constants.MOD_CMOS, Constants.MI_AGC);
                // Either of the two low bits counts as on, so a register value of 1 reads true
                // here, while GAIN and SHUTTER treat only 3 as automatic.
                if ((AGCCSR & 3) != 0) { return true; }
                else return false;
            }
        }

        // The AGC must be off to set the GAIN
        public int GAIN
        {
            set 
            { 
                // Switches AGC off even when the value is then rejected; values outside 16 to 64
                // leave the gain register as it was.
                Comm.Write(Constants.MOD_CMOS, Constants.MI_AGC, 0);
                if ((value >= 16) & (value <= 64)) { Comm.Write(Constants.MOD_CMOS, Constants.MI_GAIN, value); }
            }
            get
            {
                int AGCCSR = Comm.Read(Constants.MOD_CMOS, Constants.MI_AGC);
                // With both AGC bits set, the current value comes from register 186 instead of
                // MI_GAIN.
                if ((AGCCSR & 3) == 3) { return Comm.Read(Constants.MOD_CMOS, 186); }
                else return Comm.Read(Constants.MOD_CMOS, Constants.MI_GAIN);
            }
        }

        // The AGC must be off to set the SHUTTER
        public int SHUTTER
        {
            set 
            { 
                Comm.Write(Constants.MOD_CMOS, Constants.MI_AGC, 0);
                // Checks only an upper bound of 480; a value of 500 is dropped, but AGC has still
                // been turned off.
                if (value <= 480) { Comm.Write(Constants.MOD_CMOS, Constants.MI_SHUTTER, value); }
            }
            get
            {
                int AGCCSR = Comm.Read(Constants.MOD_CMOS, Constants.MI_AGC);
                // Reads register 187 instead of MI_SHUTTER while AGC is fully on.
                if ((AGCCSR & 3) == 3) { return Comm.Read(Constants.MOD_CMOS, 187); }
                else return Comm.Read(Constants.MOD_CMOS, Constants.MI_SHUTTER);
            }
        }

        public bool TRIGGER
        {
            set 
            {
                if (value)			//---------------------------------------------------------------------------------- Enable TRIGger
                {
                    // Enabling writes three registers of the sensor module; the second uses EB_CSR
                    // only as the number 32 within that module.
                    Comm.Write(Constants.MOD_CMOS, 71, 0x8081);
                    Comm.Write(Constants.MOD_CMOS, EB_CSR, 516);
                    Comm.Write(Constants.MOD_CMOS, Constants.MI_TRIGGER, 920);
                }
                else					//------------------------------------------------------------------------ Trigger Disable
                {
                    Comm.Write(Constants.MOD_CMOS, Constants.MI_TRIGGER, 904);		//Change back to Free-Run ///0x388
                    Comm.Write(Constants.MOD_CMOS, 12, 3);		//reset to mask 3 /// 0xC
                }
            }
            get
            {
                int TrigCSR = Comm.Read(Constants.MOD_CMOS, Constants.MI_TRIGGER);
                // Only the exact value 920 written on enable reads as true; 904 from disable, or
                // any other value, reads false.
                if (TrigCSR == 920) { return true; }
                else return false;
            }
        }

        // Image Window Bounds Settings
        public int LEFT
        {
            set 
            {
                // Values below 1 become 1; there is no upper clamp.
                if (value < 1)
                {
                    Comm.Write(Constants.MOD_CMOS, Constants.MI_LEFT, 1);
                }
                else { Comm.Write(Constants.MOD_CMOS, Constants.MI_LEFT, value); }
            }
            get { return Comm.Read(Constants.MOD_CMOS, Constants.MI_LEFT); }
        }

        public int TOP
        {
            set
            {
                // Values below 4 become 4, with no upper clamp.
                if (value < 4)
                {
                    Comm.Write(Constants.MOD_CMOS, Constants.MI_TOP, 4);
                }
                else { Comm.Write(Constants.MOD_CMOS, Constants.MI_TOP, value); }
            }
            get { return Comm.Read(Constants.MOD_CMOS, Constants.MI_TOP); }
        }

        public int HEIGHT
        {
            set
            {
                // Heights above 480 are clamped to 480 for every register and the shutter check.
                if (value > 480)
                {
                    value = 480;
                }
                // The same clamped height goes to the sensor and to the capture frame height that
                // ReadPixels later reads back.
                Comm.Write(Constants.MOD_CMOS, Constants.MI_HEIGHT, value);
                Comm.Write(Constants.MOD_CS, Constants.CS_FHEIGHT, value); //sets the number of output rows HOUT

                int shutter_temp = Comm.Read(Constants.MOD_CMOS, Constants.MI_SHUTTER);
                // Cuts a shutter longer than the new height down to it, turning AGC off first:
                // height 240 with shutter 400 leaves shutter at 240 and AGC off.
                if (shutter_temp > value)
                {
                    Comm.Write(Constants.MOD_CMOS, Constants.MI_AGC, 0x00);
                    Comm.Write(Constants.MOD_CMOS, Constants.MI_SHUTTER, value);
                }
            }
            get { return Comm.Read(Constants.MOD_CMOS, Constants.MI_HEIGHT); }
        }

        public int WIDTH
        {
            set
            {
                int width = value;

                // Check that the window exists in the full frame
                // In normal mode
                if (width > 752)
                {
                    // 752 is already a multiple of 16, so this branch needs no rounding.
                    width = 752; // needs to be limitted
                }
                else
                {
                    int remainderFrac;
                    // Rounds down to a multiple of 16: 500 becomes 496, and any width from 1 to 15
                    // becomes 0.
                    Math.DivRem(value, 16, out remainderFrac);
                    if (remainderFrac != 0)
                    {
                        width -= remainderFrac;
                    }
                }
                Comm.Write(Constants.MOD_CMOS, Constants.MI_WIDTH, width);
                Comm.Write(Constants.MOD_CS, Constants.CS_FWIDTH, width); //sets the number of output columns HOUT
                // The following message is put in place to ensure proper framing for OmniVision camera
                // if less than 660 by some remainder,  set the pixel delay, 
                // this will take into account how long to delay before a new frame is being sent. 
                if (width < 660)
                {
                    // Register 5 gets 660 minus the width, e.g. 164 for 496; at 660 and above it
                    // is not written and keeps its earlier value.
                    Comm.Write(Constants.MOD_CMOS, 5, 660 - width);
                }
            }
            get { return Comm.Read(Constants.MOD_CMOS, Constants.MI_WIDTH); }
        }

        // Image Acquisition
        public void Grab()
        {
            // Starts a capture by writing 1 to CS_CSR; the method returns right after the write.
            Comm.Write(Constants.MOD_CS, Constants.CS_CSR, 1);
        }

        public void ReadPixels(out Byte[] Buffer, out int Width, out  int Height)
        {
            // The frame size comes from the capture module as set by WIDTH, HEIGHT or SetBinning,
            // so a 376 by 240 frame reads 90240 bytes.
            Width = Comm.Read(Constants.MOD_CS, Constants.CS_FWIDTH);
            Height = Comm.Read(Constants.MOD_CS, Constants.CS_FHEIGHT);
            Comm.Read_Memory(0x05000000, Width * Height, out Buffer);
        }

        public void ReadPixels(int Left, int Top, int Width, int Height, out Byte[] Buffer)
        {
            // A zero area returns a one-byte buffer without touching the board.
            if (Width * Height == 0) { Buffer = new Byte[1]; }
            else
            {
                Buffer = new Byte[Width * Height];
                Byte[] rowBuffer;
                // The row stride is the capture frame width, not the requested Width.
                int ImageWidth = Comm.Read(Constants.MOD_CS, Constants.CS_FWIDTH);
                long memAddr;
                for (int i = 0; i < Height; i++)
                {
                    // Memory is addressed in 16-bit words, so byte offsets are halved: frame width
                    // 752, Top 10 and Left 100 put row 0 at 0x05000000 + 10*376 + 50 = 0x05000EE2;
                    // an odd Left rounds down to the pixel before it.
                    memAddr = 0x05000000 + ((Top + i) * (ImageWidth / 2) + (Left / 2));
                    // Does one memory read per row and copies each row into place at i * Width.
                    Comm.Read_Memory(memAddr, Width, out rowBuffer);
                    rowBuffer.CopyTo(Buffer, i * Width);
                }
            }
        }

        // Settings
        public void SetBinning(int BinningFactor)
        {
            int width = 0;
            int height = 0;
            int binning_control = 0;
            // A factor of 2 or 4 selects a binned frame size and control value; every other value,
            // 3 included, selects the full 752 by 480 frame with 768.
            switch (BinningFactor)
            {
                case 2:         // binning2x
                    width = 376;
                    height = 240;
                    binning_control = 773;
                    break;
                case 4:         // binning4x
                    width = 188;
                    height = 120;
                    binning_control = 778;
                    break;
                case 3:
                default:      // no binning
                    width = 752;
                    height = 480;
                    binning_control = 768;
                    break;
            }
            // Only 0 writes nothing; every other factor resets the sensor window to left 1, top 4,
            // 752 by 480 and sets the capture frame to the binned size.
            if (BinningFactor != 0)
            {
                Comm.Write(Constants.MOD_CMOS, Constants.MI_LEFT, 1);
                Comm.Write(Constants.MOD_CMOS, Constants.MI_TOP, 4);
                Comm.Write(Constants.MOD_CMOS, Constants.MI_HEIGHT, 480);
                Comm.Write(Constants.MOD_CMOS, Constants.MI_WIDTH, 752);
                // Register 13 takes the binning control value.
                Comm.Write(Constants.MOD_CMOS, 13, binning_control);
                Comm.Write(Constants.MOD_CS, Constants.CS_FWIDTH, width);
                Comm.Write(Constants.MOD_CS, Constants.CS_FHEIGHT, height);
            }
        }
        
        public void SetWindow(int Left, int Top, int Width, int Height)
        {
            // Sets register 13 to 0x300 (768, the no-binning value), then writes the window
            // through the property setters, so their clamps, rounding and shutter adjustment all
            // apply.
            Comm.Write(Constants.MOD_CMOS, 13, 0x300);
            LEFT = Left;
            TOP = Top;
            HEIGHT = Height;
            WIDTH = Width;
        }

        // Strobe Control
        public bool STROBE_EN
        {
            // Does a read-modify-write of bit 0 of the board CSR, so its other bits keep their
            // values; the clear mask also drops any bits above 15.
            set { int CSR = Comm.Read(Constants.MOD_HW, EB_CSR); if (value) { Comm.Write(Constants.MOD_HW, EB_CSR, CSR | 1); } else { Comm.Write(Constants.MOD_HW, EB_CSR, CSR & 0xFFFE); } }
            get
            {
                int TrigCSR = Comm.Read(Constants.MOD_HW, EB_CSR);
                if ((TrigCSR & 1) == 0) { return false; }
                else { return true; }
            }
        }
        public int STROBELENGTH
        {
            // Written and read as is, with no range check.
            set { Comm.Write(Constants.MOD_HW, EB_SLPW, value); }
            get { return Comm.Read(Constants.MOD_HW, EB_SLPW); }
        }
        public bool STROBEPULSED
        {
            // Uses the same read-modify-write as STROBE_EN, on bit 1.
            set { int CSR = Comm.Read(Constants.MOD_HW, EB_CSR); if (value) { Comm.Write(Constants.MOD_HW, EB_CSR, CSR | 2); } else { Comm.Write(Constants.MOD_HW, EB_CSR, CSR & 0xFFFD); } }
            get
            {
                int TrigCSR = Comm.Read(Constants.MOD_HW, EB_CSR);
                if ((TrigCSR & 2) == 0) { return false; }
                else { return true; }
            }
        }

        // Settings Save/Load To/From Flash
        private void ReadSettings()
        {
            // Fills Settings with 30 four-byte records (module, register, data high byte, data low
            // byte), then adds a record that puts back the knowledge auto update state and a 0xFF
            // end byte. These take bytes 0 to 124 of the 128, and the last three stay 0.
            int idx, data, AutoUpdateState;
            Byte module = 0, register = 0;
            int len = 30;

            // Get and disable Knowledge AutoUpdate, is it's on
            AutoUpdateState = Comm.Read(Constants.MOD_CM, Constants.CM_RSR);
            // Holds auto update at 0 while the registers are read, and restores it afterwards.
            Comm.Write(Constants.MOD_CM, Constants.CM_RSR, 0);

            for (idx = 0; idx < len; idx++)
            {
                switch (idx)
                {
                    // Record 0 is a fixed entry whose value is a constant rather than a register
                    // read.
                    case 0: module = 10; register = 161; break;

                    case 1: module = Constants.MOD_CMOS; register = 13; break;
                    case 2: module = Constants.MOD_CMOS; register = Constants.MI_LEFT; break;
                    case 3: module = Constants.MOD_CMOS; register = Constants.MI_TOP; break;
                    case 4: module = Constants.MOD_CMOS; register = Constants.MI_WIDTH; break;
                    case 5: module = Constants.MOD_CMOS; register = Constants.MI_HEIGHT; break;
                    case 6: module = Constants.MOD_CMOS; register = Constants.MI_GAIN; break; 
                    case 7: module = Constants.MOD_CMOS; register = Constants.MI_SHUTTER; break;
                    case 8: module = Constants.MOD_CMOS; register = Constants.MI_TRIGGER; break;
                    case 9: module = Constants.MOD_CMOS; register = Constants.MI_AGC; break;

                    case 10: module = Constants.MOD_HW; register = 33; break;
                    case 11: module = Constants.MOD_HW; register = EB_CSR; break; 
                    case 12: module = Constants.MOD_HW; register = EB_SLPW; break;

                    case 13: module = Constants.MOD_CM; register = Constants.CM_LEFT; break;
                    case 14: module = Constants.MOD_CM; register = Constants.CM_TOP; break;
                    case 15: module = Constants.MOD_CM; register = Constants.CM_NWIDTH; break;
                    case 16: module = Constants.MOD_CM; register = Constants.CM_NHEIGHT; break;
                    case 17: module = Constants.MOD_CM; register = Constants.CM_BWIDTH; break;
                    case 18: module = Constants.MOD_CM; register = Constants.CM_BHEIGHT; break;

                    case 19: module = Constants.MOD_CS; register = Constants.CS_RLEFT; break;
                    case 20: module = Constants.MOD_CS; register = Constants.CS_RTOP; break;
                    case 21: module = Constants.MOD_CS; register = Constants.CS_ALEFT; break;
                    case 22: module = Constants.MOD_CS; register = Constants.CS_ATOP; break;
                    case 23: module = Constants.MOD_CS; register = Constants.CS_AWIDTH; break;
                    case 24: module = Constants.MOD_CS; register = Constants.CS_AHEIGHT; break;
                    case 25: module = Constants.MOD_CS; register = Constants.CS_STEPX; break;
                    case 26: module = Constants.MOD_CS; register = Constants.CS_STEPY; break;
                    case 27: module = Constants.MOD_CS; register = Constants.CS_RSR; break;
                    case 28: module = Constants.MOD_CS; register = 119; break;
                    case 29: module = Constants.MOD_CS; register = 121; break;
                }

                if (idx == 0) { data = 0x90; } // <== Byte Swapped (Little Endian)
                else data = Comm.Read(module, register);
                Settings[idx * 4] = module;
                Settings[idx * 4 + 1] = register;
                // Stores each value high byte first, so 480 becomes 0x01, 0xE0.
                Settings[idx * 4 + 2] = (byte)((data & 0xFF00) >> 8);
                Settings[idx * 4 + 3] = (byte)(data & 0xFF);
            }

            // Put "Knowledge AutoUpdate" on the end for restore to happen last
            Settings[idx * 4] = Constants.MOD_CM;
            Settings[idx * 4 + 1] = Constants.CM_RSR;
            Settings[idx * 4 + 2] = (byte)((AutoUpdateState & 0xFF00) >> 8);
            Settings[idx * 4 + 3] = (byte)(AutoUpdateState & 0xFF);

            // SW reset on the end to end the settings data
            Settings[idx * 4 + 4] = 0xFF;

            // Restore Knowledge AutoUpdate state is was modified
            Comm.Write(Constants.MOD_CM, Constants.CM_RSR, AutoUpdateState);
        }

        public void LoadProjectFromFlash()
        {
            Comm.Write(Constants.MOD_FLASH, 55, 0); // PageID is ignored
        }

        public void SaveProjectToFlash()
        {
            byte[] us = new byte[2];
            int kCnt;

            // The knowledge count decides the signature and the settings page: with 3 records, the
            // signature goes to page 0, knowledge to pages 1 to 3 and settings to page 4; with
            // none, settings go to page 1.
            kCnt = Comm.Read(Constants.MOD_CM, Constants.CM_NCOUNT);

            // Write Signature
            us[0] = 0x52; //'R'
            us[1] = 0x62; //'b'
            if (kCnt == 0) { us[1] = 0x63; } // EMPTY <== Write Rc to signify Empty Knowledge
            // Every page write uses the same steps: the page number to flash register 51, the
            // bytes to memory address 0x3000034, then 0 to flash register 48.
            Comm.Write(Constants.MOD_FLASH, 51, 0);
            Comm.Write_Memory(0x3000034, 2, us);
            Comm.Write(Constants.MOD_FLASH, 48, 0);

            // Write Knowledge
            KnowledgeToFlash(1);

            // Write Camera Settings
            SettingsToFlash(kCnt + 1);
        }

        private void SettingsToFlash(int PageID)
        {
            // Settings are gathered right before the write, and all 128 bytes go out, including
            // the unused tail.
            Comm.Write(Constants.MOD_FLASH, 51, PageID);
            ReadSettings();
            Comm.Write_Memory(0x3000034, Settings.Length, Settings);
            Comm.Write(Constants.MOD_FLASH, 48, 0);
        }

        private void KnowledgeToFlash(int PageID)
        {
            int jCnt, i, saveData;
            // Writes one 264-byte page per record: MAXCOMP component bytes, then NCR, AIF and CAT
            // high byte first, then a two-byte end marker; this needs MAXCOMP + 8 to fit within
            // 264.
            Byte[] WriteBuffer = new Byte[264];

            // Reads the same register that SaveProjectToFlash reads for its count.
            jCnt = Comm.Read(Constants.MOD_CM, Constants.CM_NCOUNT);

            // Set Migrate Mode and Start at KN0
            Comm.Write(Constants.MOD_CM, Constants.CM_NSR, Dalnezo.DalneZo.NSR_RST_INF_CNT);
            // The CM_NSR value set just above stays in force for every read in the loop and is put
            // back to 0 after it.
            Comm.Write(Constants.MOD_CM, Constants.CM_RESETCHAIN, 0);

            for (int j = 0; j < jCnt; j++)
            {
                // Each component read keeps only its low byte; i ends at MAXCOMP, and the fields
                // below continue from there.
                for (i = 0; i < Constants.MAXCOMP; i++) { WriteBuffer[i] = (Byte)Comm.Read(Constants.MOD_CM, Constants.CM_COMP); }

                saveData = Comm.Read(Constants.MOD_CM, Constants.CM_NCR);
                WriteBuffer[i] = (Byte)((saveData & 0xFF00) >> 8);
                WriteBuffer[i + 1] = (Byte)(saveData & 0xFF);
                i += 2;
                saveData = Comm.Read(Constants.MOD_CM, Constants.CM_AIF);
                WriteBuffer[i] = (Byte)((saveData & 0xFF00) >> 8);
                WriteBuffer[i + 1] = (Byte)(saveData & 0xFF);
                i += 2;
                saveData = Comm.Read(Constants.MOD_CM, Constants.CM_CAT);
                WriteBuffer[i] = (Byte)((saveData & 0xFF00) >> 8);
                WriteBuffer[i + 1] = (Byte)(saveData & 0xFF);
                i += 2;

                // Put 0xFFFF at the end of the last Knowledge to signify the end of Knowledge
                if (j == jCnt - 1)
                {
                    WriteBuffer[i] = 0xFF;
                    WriteBuffer[i + 1] = 0xFF;
                }
                else
                {
                    WriteBuffer[i] = 0;
                    WriteBuffer[i + 1] = 0;
                }

                // Record j goes to page PageID + j, so the pages run consecutively from PageID.
                Comm.Write(Constants.MOD_FLASH, 51, PageID + j);
                Comm.Write_Memory(0x3000034, 264, WriteBuffer);
                Comm.Write(Constants.MOD_FLASH, 48, 0);
            }

            // Turn Migrate Mode back off
            Comm.Write(Constants.MOD_CM, Constants.CM_NSR, 0);
        }
    }
}
