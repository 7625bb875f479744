using System;
using System.Reflection;
using System.IO;
using SeldaTec;
using OblaTo.Hardware;

namespace OblaTo.Dalnezo
{
    /// <summary>
    /// Wraps either a connected board or a CMNK simulation behind the same register properties;
    /// every register accessor checks _platform first, so the simulation object is only touched
    /// when _platform is Simulation.
    /// </summary>
    public class DalneZo
    {
        #region Members Variables and Properties
        /// <summary>
        /// Set only in Initialize; when a requested board is not found this still ends up as
        /// Simulation, so callers must check DeviceFound rather than compare Platform with what
        /// they asked for.
        /// </summary>
        private Platforms _platform;
        public Platforms Platform
        {
            get { return _platform; }
        }

        private bool _devicefound;
        public bool DeviceFound
        {
            get
            {
                return _devicefound;
            }
        }
        /// <summary>
        /// Handle simulated DalneZo if Platforms.Simulation is selected
        /// </summary>
        CMNK _CMsimu;


        /// <summary>
        /// To interact with real DalneZo device
        /// Only used if Platforms is different than Platforms.Simulation
        /// </summary>
        public Communication Comm;

        /// <summary>
        /// Number of components per neuron vector; fixed at 256, and every loop, clamp and file
        /// offset in this class depends on it.
        /// </summary>
        private int MAXCOMP;
        #endregion

        #region Register Values
        // Commands of the CogniSight command register (CSR): 2 recognises the region, 8 searches
        // the region of search.
        public const int REG_CSR_RECOGNIZE = 0x02;
        public const int REG_CSR_ROS = 0x08;
        // The SearchFor values that SearchROS writes into RSR.
        public const int REG_RSR_USEREC0 = 0;
        public const int REG_RSR_USEREC1 = 1;
        public const int REG_RSR_RECOGNIZE = 2;
        public const int REG_RSR_ADDINTEREST = 4;
        // NSR status after a recognition, and its mode bits.
        public const int NSR_UNKNOWN = 0;
        public const int NSR_UNCERTAIN = 4;
        public const int NSR_IDENTIFIED = 8;
        public const int NSR_RST_INF_CNT = 0x10;
        public const int NSR_KNN = 0x20;
        #endregion

        #region Constructor 
        /// <summary>
        /// Build the Cognitive Engine if the platform is neither Simulation or Other
        /// If Simulation is selected, 1024 is defined as Maximum number of neurons available in simulation
        /// </summary>
        /// <param name="platform"></param>
        /// <param name="deviceID"></param>
        public DalneZo(Platforms platform, int deviceID)
        {
            // deviceID is passed on to Comm.Connect for a board, and is used as the simulated
            // neuron count when platform is Simulation.
            Initialize(platform, deviceID);
        }
        /// <summary>
        /// Build the Cognitive Engine if the platform is Simulation
        /// 1024 is defined as Maximum number of neurons available
        /// </summary>
        /// <param name="platform"></param>
        public DalneZo(Platforms platform)
        {
            int deviceID = 0;
            // For hardware platforms deviceID stays 0 and goes to Comm.Connect unchanged.
            if (platform == Platforms.Simulation) { deviceID = 1024; } // default value 1024 neurons
            Initialize(platform, deviceID);
        }

        /// <summary>
        /// Method call by the overloaded constructors to build the Cognitive Engine
        /// </summary>
        /// <param name="platform"></param>
        /// <param name="deviceID"></param>
        void Initialize(Platforms platform, int deviceID)
        {
            // Set before anything else because the broadcast and read methods clamp their lengths
            // to it.
            MAXCOMP = 256;
            // Created even for Simulation, so the public Comm field is never null after
            // construction.
            Comm = new Communication();

            _devicefound = false;
            if (platform != Platforms.Simulation)
            {
                // Connect to the hardware...
                Comm.Connect(platform, deviceID);
                if (Comm.DeviceFound)
                {
                    _platform = Comm.Platform;
                    _devicefound = true;
                }
                else // Connection unsuccessful
                {
                    // NOTE: To prevent any possible crash in end-user software,
                    // switch to a simulated version that will allow the user app
                    // to operate, albeit without learned results.
                    _platform = Platforms.Simulation;
                    // The fallback always has 1024 neurons, whatever deviceID was passed, and
                    // _devicefound stays false.
                    _CMsimu = new CMNK(1024);
                }
            }
            else // build a simulated Cognitive Engine
            {
                _platform = Platforms.Simulation;
                // Minimum: 1024 neurons
                if (deviceID < 1024) { deviceID = 1024; }
                // A deviceID below 1024 is raised to 1024, so the simulation never has fewer
                // neurons than that.
                _CMsimu = new CMNK(deviceID);
            }
        }
        #endregion

        #region Hardware Information
        public string Version
        {
            get
            {
                // This is the version of the executing assembly, not a revision read from the
                // chip; RSR reads the chip revision.
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }
        #endregion

        #region NnAccess Registers
        public int NCR
        {
            get
            {
                if (_platform == Platforms.Simulation) { return _CMsimu.NCR; }
                // Every hardware register is read and written through Comm on bus 1; the second
                // argument is the register address.
                return this.Comm.Read(Constants.MOD_CM, Constants.CM_NCR);
            }
            set
            {
                if (_platform == Platforms.Simulation) { _CMsimu.NCR = value; }
                else { Comm.Write(Constants.MOD_CM, Constants.CM_NCR, value); }
            }
        }

        /// <summary>
        /// Perform a single distance evaluation. In the case of write instruction,
        /// it will initiate a neuron fire and the ensuing propagation if the neuron 
        /// int the SELECT state. In the READ instruction, it will return the 
        /// distance evaluation value. The microcontroller will be held off until 
        /// the instruction finish to execute
        /// </summary>
        public int COMP
        {
            get
            {
                if (_platform == Platforms.Simulation) { return _CMsimu.COMP; }
                return this.Comm.Read(Constants.MOD_CM, Constants.CM_COMP);
            }
            set
            {
                if (_platform == Platforms.Simulation) { _CMsimu.COMP = value; }
                else { this.Comm.Write(Constants.MOD_CM, Constants.CM_COMP, value); }
            }
        }

        /// <summary>
        /// Perform a single distance evaluation. In the 
        /// case of write instruction, it write the compare vector (LCOMP) to the 
        /// bus interface. In the case of a READ instruction, it wait for the 
        /// completion of the instructions, and then return the output of the 
        /// chip. The microcontroller will be held off until the instruction complete.
        /// </summary>
        public int LCOMP
        {
            get
            {
                // In simulation, reading LCOMP does not reach _CMsimu and always returns 0xffff.
                if (_platform == Platforms.Simulation) { return 0xffff; }
                return this.Comm.Read(Constants.MOD_CM, Constants.CM_LCOMP);
            }
            set
            {
                if (_platform == Platforms.Simulation) { _CMsimu.LCOMP = value; }
                else { this.Comm.Write(Constants.MOD_CM, Constants.CM_LCOMP, value); }
            }
        }

        /// <summary>
        /// On the write instruction, it will store a value on the distance register 
        /// if forced by the microcontroller. If the value is delivered from the 
        /// bus interface, then the instruction will NOT be executed. On the read 
        /// instruction, it will read the value that is store in the distance register.
        /// </summary>
        public int DIST
        {
            get
            {
                if (_platform == Platforms.Simulation) { return _CMsimu.DIST; }
                // Reads the same address (0x03) that INDEXCOMP uses.
                return this.Comm.Read(Constants.MOD_CM, Constants.CM_DIST);
            }
        }

        /// <summary>
        /// Return the distance of the firing neuron
        /// </summary>
        public int INDEXCOMP
        {
            get
            {
                // In simulation, reading INDEXCOMP always returns 0xffff; on hardware it reads
                // address 0x03, the same as DIST.
                if (_platform == Platforms.Simulation) { return 0xffff; }
                return this.Comm.Read(Constants.MOD_CM, Constants.CM_INDEXCOMP);
            }
            set
            {
                if (_platform == Platforms.Simulation) { _CMsimu.INDEXCOMP = value; }
                else { this.Comm.Write(Constants.MOD_CM, Constants.CM_INDEXCOMP, value); }
            }
        }

        /// <summary>
        /// On the Write command it reload the temporary distance/category 
        /// register with the value provided by the cpu. The read instruction 
        /// return the content of that temporary distance/category register.
        /// </summary>
        public int CAT
        {
            get
            {
                if (_platform == Platforms.Simulation) { return _CMsimu.CAT; }
                return this.Comm.Read(Constants.MOD_CM, Constants.CM_CAT);
            }
            set
            {
                if (_platform == Platforms.Simulation) { _CMsimu.CAT = value; }
                else { this.Comm.Write(Constants.MOD_CM, Constants.CM_CAT, value); }
            }
        }

        /// <summary>
        /// On the Write command it write the contain of the AIF register 
        /// in the selected neuron. In the read, is return the content of 
        /// the AIF register of the current neuron.
        /// </summary>
        public int AIF
        {
            get
            {
                if (_platform == Platforms.Simulation) { return _CMsimu.AIF; };
                return Comm.Read(Constants.MOD_CM, Constants.CM_AIF);
            }
            set
            {
                if (_platform == Platforms.Simulation) { _CMsimu.AIF = value; }
                else { this.Comm.Write(Constants.MOD_CM, Constants.CM_AIF, value); }
            }
        }

        /// <summary>
        /// On the Write command it write the contain of the MINIF register 
        /// to that neuron. In the read, is return the content of
        /// the Minimum IF register.
        /// </summary>
        public int MINIF
        {
            get
            {
                if (_platform == Platforms.Simulation) { return _CMsimu.MINIF; };
                return this.Comm.Read(Constants.MOD_CM, Constants.CM_MINIF);
            }
            set
            {
                if (_platform == Platforms.Simulation) { _CMsimu.MINIF = value; }
                else { this.Comm.Write(Constants.MOD_CM, Constants.CM_MINIF, value); }
            }
        }

        /// <summary>
        /// On the Write command it write the contain of the MAXIF register 
        /// in the selected neuron. In the read, is return the content of 
        /// the MAXIF register of the current neuron.
        /// </summary>
        public int MAXIF
        {
            get
            {
                if (_platform == Platforms.Simulation) { return _CMsimu.MAXIF; };
                return this.Comm.Read(Constants.MOD_CM, Constants.CM_MAXIF);
            }
            set
            {
                if (_platform == Platforms.Simulation) { _CMsimu.MAXIF = value; }
                else { Comm.Write(Constants.MOD_CM, Constants.CM_MAXIF, value); }
            }
        }

        /// <summary>
        /// Write the test component to the bus interface. It will be delivered 
        /// to the internal bus when the recognition system is told to do so.
        /// </summary>
        public int TESTCOMP
        {
            set
            {
                if (_platform == Platforms.Simulation) { _CMsimu.TESTCOMP = value; }
                else { this.Comm.Write(Constants.MOD_CM, Constants.CM_TESTCOMP, value); }
            }
        }

        /// <summary>
        /// Write the test category to the bus interface
        /// </summary>
        public int TESTCAT
        {
            set
            {
                if (_platform == Platforms.Simulation) { _CMsimu.TESTCAT = value; }
                else { this.Comm.Write(Constants.MOD_CM, Constants.CM_TESTCAT, value); }
            }
        }

        /// <summary>
        /// On the write command, it will write the neuron index to the bus interface. 
        /// This is use to issue a sequential access. In the read case, it will read 
        /// the neuron pointed by the sequential access chaining mechanism.
        /// </summary>
        public int NID
        {
            get
            {
                if (_platform == Platforms.Simulation) { return _CMsimu.NID; }
                return this.Comm.Read(Constants.MOD_CM, Constants.CM_NID);
            }
        }

        /// <summary>
        /// On the write, command it write the content of the GCR to the current neuron. 
        /// In the read case it read the content if its GCR
        /// </summary>
        public int GCR
        {
            get
            {
                if (_platform == Platforms.Simulation) { return _CMsimu.GCR; }
                return this.Comm.Read(Constants.MOD_CM, Constants.CM_GCR);
            }
            set
            {
                if (_platform == Platforms.Simulation) { _CMsimu.GCR = value; }
                else { Comm.Write(Constants.MOD_CM, Constants.CM_GCR, value); }
            }
        }

        /// <summary>
        /// Issue a neuron chain reset instruction. If in selected neuron status mode, it override the read 
        /// or write instruction from the NSR and NID access, and reset the chain to its default value.
        /// </summary>
        public int RESETCHAIN
        {
            set
            {
                if (_platform == Platforms.Simulation) { _CMsimu.RESETCHAIN = value; }
                else { this.Comm.Write(Constants.MOD_CM, Constants.CM_RESETCHAIN, value); }
            }
        }

        /// <summary>
        /// This access mode dedicated a bit index for each of the DalneZo neuron. Writing 
        /// zero to the bits at position N will independently deselect the associated neuron N.
        /// Similarly a bit N written with a 1 will independently select neuron N
        /// </summary>
        public int NSR
        {
            get
            {
                if (_platform == Platforms.Simulation) { return _CMsimu.NSR; }
                return this.Comm.Read(Constants.MOD_CM, Constants.CM_NSR);
            }
            set
            {
                if (_platform == Platforms.Simulation) { _CMsimu.NSR = value; }
                else { this.Comm.Write(Constants.MOD_CM, Constants.CM_NSR, value); }
            }
        }

        /// <summary>
        /// This read instruction is used to recover the actual amount of neuron units 
        /// that were detected to be presents on the daisy chain. The number of neurons 
        /// is coded in a 16 bit word. There are no writes.
        /// </summary>
        public int NCOUNT
        {
            get
            {
                if (_platform == Platforms.Simulation) { return _CMsimu.NCOUNT; }
                // Reads address 0x0F; the FORGET setter writes to that same address.
                return this.Comm.Read(Constants.MOD_CM, Constants.CM_NCOUNT);
            }
        }

        /// <summary>
        /// Whatever value written to this instruction will reset the neurons 
        /// according to the COMMIT condition
        /// </summary>
        public int FORGET
        {
            set
            {
                if (_platform == Platforms.Simulation) { _CMsimu.FORGET = value; }
                else { this.Comm.Write(Constants.MOD_CM, Constants.CM_FORGET, value); }
            }
        }

        /// <summary>
        /// its only purpose is to return the revision of the chip. Only the first 16 
        /// bit words return the revision number. The second word fetch give access 
        /// to the first two characters of the device model.
        /// </summary>
        public int RSR
        {
            get
            {
                // In simulation RSR always reads 0 and writes are ignored.
                if (_platform == Platforms.Simulation) { return 0x00; }
                return this.Comm.Read(Constants.MOD_CM, Constants.CM_RSR);
            }
            set
            {
                if (_platform != Platforms.Simulation)
                { this.Comm.Write(Constants.MOD_CM, Constants.CM_RSR, value); }
            }
        }
        #endregion

        #region Learning
        /// <summary>
        /// Reset the state of all neurons (FIRE and COMMITED are reset)
        /// </summary>
        public void ClearNeurons()
        {
            // preserved the original registers
            int nsr_save = NSR;
            // These registers are saved before FORGET and the full component sweep, and restored
            // at the end, so the caller's mode and influence-field settings survive the clear.
            int gcr_save = GCR;
            int mxif_save = MAXIF;
            int mnif_save = MINIF;
            // proceed to the clear on all neurons
            // FORGET signal instructs all selected neurons to be completely
            // uncommited and have their maximum influence field reset to default.
            FORGET = 0;
            // dedicated all further instruction to only the selected neurons
            NSR = NSR_RST_INF_CNT;
            // reset the chain pointer to the first neuron
            RESETCHAIN = 0;
            // write the test component to provoke their reset
            for (int i = 0; i < MAXCOMP; i++)
            {
                // Exactly MAXCOMP (256) writes, one for each component of the neuron the chain
                // points to.
                this.TESTCOMP = 0x00;
            }
            // restore original register
            NSR = nsr_save;
            // NSR is restored first and GCR, MAXIF and MINIF after it, so those writes are made in
            // the caller's original mode.
            GCR = gcr_save;
            MAXIF = mxif_save;
            MINIF = mnif_save;
        }

        /// <summary>
        /// Broadcast the same values to the neurons of a network
        /// </summary>
        /// <param name="Vector">Values to broadcast</param>
        public void BroadcastVector(byte[] Vector)
        {
            // A null Vector throws here; an empty one returns before any register is touched.
            int len = Vector.GetLength(0);
            if (len == 0) { return; }

            bool global = false;
            // NSR must be read before any component is sent, because it decides whether the last
            // component goes to COMP or LCOMP.
            if (NSR == NSR_RST_INF_CNT) { global = true; }    // Global Broadcast
            if (len > MAXCOMP) { len = MAXCOMP; }   // DalneZo Maximum 256 components (consider the last one outside the loop)
            // Only the boards get the burst path; every other platform value, including
            // Simulation, writes one component at a time through COMP.
            if (_platform == Platforms.V1KU_board || _platform == Platforms.CBX_board)
            {
                // Permit to broadcast the pattern up to 256 components with one write instruction
                byte[] NwBytes = new byte[510];
                // Sends len-1 components, each as a 16-bit word with a zero high byte; a 3-byte
                // vector sends bytes 0..3.
                for (int i = 0; i < len - 1; i++)
                {
                    NwBytes[i * 2] = 0x00;
                    NwBytes[i * 2 + 1] = Vector[i];
                }
                Comm.Write_Memory(0x01000001, (uint)((len - 1) * 2), NwBytes);
            }
            else  // no burst with DalneZo
            {
                for (int i = 0; i < len - 1; i++)
                {
                    this.COMP = Vector[i];
                }
            }

            // Broadcast last component
            if (global) // Global Broadcast --> Only first selected neuron fire
            {
                // Sending the last component separately is what triggers the evaluation, so it
                // must come after all the others.
                this.COMP = Vector[len - 1];
            }
            else // Local Broadcast --> All neurons receive all component, So fire as LCOMP
            {
                this.LCOMP = Vector[len - 1];
            }
        }
        /// <summary>
        /// Broadcast the same values and context to the neurons of a network
        /// </summary>
        /// <param name="Context">Context to associated a given neuron</param>
        /// <param name="Vector">Vector to broadcast</param>
        public void BroadcastVector(byte Context, byte[] Vector)
        {
            int len = Vector.GetLength(0);
            if (len == 0) { return; }

            bool global = false;
            // NSR is read before NCR or GCR is written, so the context goes to the register that
            // matches the current mode.
            if (NSR == NSR_RST_INF_CNT) { global = true; }    // Global Broadcast
            if (len > MAXCOMP) { len = MAXCOMP; } // 256

            // Set the context into NCR or GCR
            if (global) { this.NCR = Context; }
            else { this.GCR = Context; }

            if (_platform == Platforms.V1KU_board || _platform == Platforms.CBX_board)
            {
                // Permit to broadcast the pattern up to 256 components with one write instruction
                byte[] NwBytes = new byte[510];
                for (int i = 0; i < len - 1; i++)
                {
                    NwBytes[i * 2] = 0x00;
                    NwBytes[i * 2 + 1] = Vector[i];
                }
                Comm.Write_Memory(0x01000001, (uint)((len - 1) * 2), NwBytes);
            }
            else  // no burst with DalneZo
            {
                for (int i = 0; i < len - 1; i++)
                {
                    this.COMP = Vector[i];
                }
            }

            // Broadcast last component
            if (global) // Global Broadcast --> Only first selected neuron fire
            {
                this.COMP = Vector[len - 1];
            }
            else // Local Broadcast --> All neurons receive all component
            {
                this.LCOMP = Vector[len - 1];
            }
        }
        #endregion

        #region Neurons Management
        /// <summary>
        /// Read one or all the neurons from the network
        /// </summary>
        /// <param name="Index">Fetch the neuron at this index. To read all, set to -1</param>
        /// <param name="Vector">Array to return all vectors found</param>
        public void ReadNeuron(int Index, out byte[] Vector)
        {
            byte Context;
            int ActiveIF, MinIF, Category;
            // Reads 256 components and discards context, influence fields and category.
            ReadNeuron(Index, MAXCOMP, out Context, out ActiveIF, out MinIF, out Category, out Vector);
        }

        /// <summary>
        /// Read one or all the neurons from the network
        /// </summary>
        /// <param name="Index">Fetch the neuron at this index. To read all, set to -1</param>
        /// <param name="Length"> Length of the vectors</param>        
        /// <param name="Vector">Array to return all vectors found</param>
        public void ReadNeuron(int Index, int Length, out byte[] Vector)
        {
            byte Context;
            int ActiveIF, MinIF, Category;
            ReadNeuron(Index, Length, out Context, out ActiveIF, out MinIF, out Category, out Vector);
        }

        /// <summary>
        /// Read one or all the neurons from the network
        /// </summary>
        /// <param name="Index">Fetch the neuron at this index. To read all, set to -1</param>
        /// <param name="Context">Return Context</param>
        /// <param name="Vector">Array to return all vectors found</param>
        /// <param name="ActiveIF">Return Active Influence Field</param>
        /// <param name="MinIF">Return MinIf</param>
        /// <param name="Category">Return Category</param>
        public void ReadNeuron(int Index, out byte Context, out int ActiveIF, out int MinIF, out int Category, out byte[] Vector)
        { ReadNeuron(Index, MAXCOMP, out Context, out ActiveIF, out MinIF, out Category, out Vector); }

        /// <summary>
        /// Read one or all the neurons from the network
        /// </summary>
        /// <param name="Index">Fetch the neuron at this index. To read all, set to -1</param>
        /// <param name="Length"> Length of the vectors</param> 
        /// <param name="Context">Return Context</param>
        /// <param name="Vector">Array to return all vectors found</param>
        /// <param name="ActiveIF">Return Active Influence Field</param>
        /// <param name="MinIF">Return MinIf</param>
        /// <param name="Category">Return Category</param>
        public void ReadNeuron(int Index, int Length, out byte Context, out int ActiveIF, out int MinIF, out int Category, out byte[] Vector)
        {
            // The Vector array keeps the requested Length even when the read is later clamped to
            // MAXCOMP; the extra bytes stay zero.
            Vector = new byte[Length];
            Context = 0x0000;
            ActiveIF = 0xffff;
            MinIF = 0xffff;
            Category = 0xffff;

            // If Index is out of range, the method returns the defaults (context 0, IF and
            // category 0xffff) and leaves the registers untouched.
            if (Index >= NCOUNT) { return; }

            int nsr_Save = NSR;
            NSR = NSR_RST_INF_CNT;
            RESETCHAIN = 0x00;
            // Each CAT read moves the chain pointer to the next neuron, so Index reads land on
            // neuron Index (counting from zero).
            for (int i = 0; i < Index; i++)
            {
                int value = CAT;
            }

            // Read the Neuron
            if (Length > MAXCOMP) { Length = MAXCOMP; }
            if (_platform == Platforms.V1KU_board || _platform == Platforms.CBX_board)
            {
                byte[] RdBytes;
                // Each component comes back as a 16-bit word and the low byte sits at the odd
                // offset; Length 4 reads 8 bytes and keeps bytes 1, 3, 5 and 7.
                Comm.Read_Memory(0x01000001, (uint)Length * 2, out RdBytes);
                for (int i = 0; i < Length; i++)
                {
                    Vector[i] = RdBytes[i * 2 + 1];
                }
            }
            else // burst not available on DalneZo
            {
                for (int i = 0; i < Length; i++)
                {
                    Vector[i] = (byte)this.COMP;
                }
            }
            Context = (byte)NCR;
            ActiveIF = AIF;
            MinIF = MINIF;
            // CAT is read last because that read also moves the chain pointer on.
            Category = CAT;

            NSR = nsr_Save; // restore
        }

        /// <summary>
        /// Read all the neurons that are committed in the neuron array
        /// </summary>
        /// <param name="Neurons"> Multi-dimensional array of byte (Neurons x 261)</param>
        /// <remarks>
        /// In Case of using the Console Application in command line, 
        /// Output Neurons content of all commited neurons (/PRNU)
        /// FORMAT: [NCR 0 .. 255] [AIF_H] [AIF_L] [CAT_H] [CAT_L]
        /// </remarks>
        public void ReadNeurons(out Byte[,] Neurons)
        {
            // Each row is 261 bytes: context at 0, components at 1..256, AIF at 257..258 and CAT
            // at 259..260, both high byte first. MINIF is not stored.
            int neurons = NCOUNT;
            Neurons = new byte[neurons, MAXCOMP + 5];
            byte[] vector;
            int value;

            int NSRSave = NSR;
            NSR = NSR_RST_INF_CNT;
            RESETCHAIN = 0x00;

            for (int j = 0; j < neurons; j++)
            {
                Neurons[j, 0] = (byte)NCR;
                if (_platform == Platforms.V1KU_board || _platform == Platforms.CBX_board)
                {
                    // The full 256 words are read for every neuron, whatever the length that was
                    // learned.
                    Comm.Read_Memory(0x01000001, 512, out vector);
                    for (int i = 0; i < MAXCOMP; i++)
                    {
                        Neurons[j, i + 1] = vector[i * 2 + 1];
                    }
                }
                else
                {
                    // No MemRead method for DalneZo DC908G
                    for (int i = 0; i < MAXCOMP; i++)
                    {
                        Neurons[j, i + 1] = (byte)this.COMP;
                    }
                }
                value = AIF;
                Neurons[j, 257] = (byte)((value & 0xff00) >> 8);
                Neurons[j, 258] = (byte)(value & 0x00ff);
                // Reading CAT at the end of each row moves the chain on to the next neuron.
                value = CAT;
                Neurons[j, 259] = (byte)((value & 0xff00) >> 8);
                Neurons[j, 260] = (byte)(value & 0x00ff);
            }
            NSR = NSRSave; // restore
        }

        /// <summary>
        /// Read all neurons that are committed in the neuron array
        /// </summary>
        /// <param name="Context"> Return Context</param>
        /// <param name="ActiveIF">Return Active IF</param>
        /// <param name="MinIF">Return MinIF</param>
        /// <param name="Category">Return Category</param>
        /// <param name="Vector">Array to return all vectors found</param>
        public void ReadNeurons(out byte[] Context, out int[] ActiveIF, out int[] MinIF, out int[] Category, out byte[,] Vector)
        {
            // NCOUNT is read once, so all the arrays have the same length.
            int neurons = NCOUNT;
            Context = new byte[neurons];
            ActiveIF = new int[neurons];
            MinIF = new int[neurons];
            Category = new int[neurons];
            Vector = new byte[neurons, MAXCOMP];

            byte[] vector;

            int NSRSave = NSR;
            NSR = NSR_RST_INF_CNT;
            RESETCHAIN = 0x00;

            for (int j = 0; j < neurons; j++)
            {
                Context[j] = (byte)NCR;
                if (_platform == Platforms.V1KU_board || _platform == Platforms.CBX_board)
                {
                    Comm.Read_Memory(0x01000001, 512, out vector);
                    for (int i = 0; i < MAXCOMP; i++)
                    {
                        Vector[j, i] = vector[i * 2 + 1];
                    }
                }
                else
                {
                    // No MemRead method for DalneZo DC908G
                    for (int i = 0; i < MAXCOMP; i++)
                    {
                        Vector[j, i] = (byte)this.COMP;
                    }
                }
                ActiveIF[j] = AIF;
                MinIF[j] = MINIF;
                // CAT must remain the last read in each pass, because it moves the chain pointer
                // to the next neuron.
                Category[j] = CAT;
            }
            NSR = NSRSave; // restore
        }

        /// <summary>
        /// Load a file that contains Neurons characteristics
        /// Load a saved networks of neurons into Neuron Array from the selected file
        /// </summary>
        /// <param name="Filename">Binary File that contains all neurons</param>
        /// <remarks>
        /// Binary File with Format like in DalneZo NeuronArray (264 bytes per neuron)
        /// +---------------------------+
        /// |  0 to 1                   | 
        /// |  NCR (byte)               | 
        /// +---------------------------+
        /// |  2 to 257                 | 
        /// |  COMPO to COMP255 (byte)  | 
        /// |  Neurons Vectors          | 
        /// +---------------------------+
        /// |  258                      | 
        /// |  AIF (byte) High          | 
        /// |  259                      | 
        /// |  AIF (byte) Low           | 
        /// +---------------------------+
        /// |  260                      | 
        /// |  MINIF (byte) High        | 
        /// |  261                      | 
        /// |  MINIF (byte) Low         | 
        /// +---------------------------+
        /// |  262                      | 
        /// |  CAT (byte) High          | 
        /// |  263                      |
        /// |  CAT (byte) Low           | 
        /// +---------------------------+
        /// </remarks>
        public void LoadNeurons(string Filename)
        {
            // The stream is opened before the reset, so an empty file leaves the neurons
            // untouched; it is closed even if a later step throws.
            FileStream f = new FileStream(Filename, FileMode.Open, FileAccess.Read);
            if (f.Length == 0) { f.Close(); return; }
            BinaryReader b = new BinaryReader(f);

            try
            {
                // Written before FORGET; in simulation the write is ignored.
                RSR = 0x00; // Acknowledge Reset

                byte[] NwByte = new byte[264]; // 1 Network...

                byte[] NSRByte = new byte[512]; // Datas conversion for CMX

                //Clear Current Neurons
                FORGET = 0x00;

                // Select All Neurons
                NSR = NSR_RST_INF_CNT;

                // Reset the chain pointer to first selected neuron
                RESETCHAIN = 0x00;

                // Write Neurons to DalneZo
                do
                {
                    // Each record is 264 bytes; only byte 1 is used as the context, and byte 0 is
                    // skipped.
                    b.Read(NwByte, 0, 264);
                    this.NCR = NwByte[1];

                    // Transfert Pattern to DalneZo
                    if (_platform == Platforms.V1KU_board || _platform == Platforms.CBX_board)
                    {
                        for (int i = 0; i < MAXCOMP; i++)
                        {
                            NSRByte[i * 2] = 0x00;
                            NSRByte[i * 2 + 1] = NwByte[2 + i];
                        }
                        // Sends all 256 components as words with a zero high byte, 512 bytes per
                        // neuron.
                        this.Comm.Write_Memory(0x01000001, 512, NSRByte);
                    }
                    else
                    {
                        for (int i = 0; i < MAXCOMP; i++)
                        {
                            this.COMP = NwByte[2 + i];
                        }
                    }
                    // Values are big-endian; for example, bytes 0x01 and 0x2C give 300.
                    AIF = NwByte[258] * 256 + NwByte[259];
                    MINIF = NwByte[260] * 256 + NwByte[261];
                    // The CAT write comes after the vector and both influence fields for each record.
                    CAT = NwByte[262] * 256 + NwByte[263];

                } while (b.PeekChar() != -1);

                //Back to Global Mode
                NSR = 0x0000;
                // NSR is left at 0 here, not restored to the value it had before.
            }
            finally
            {
                b.Close();
            }
        }
        /// <summary>
        /// Determine how many categories exist in each context managed by
        /// the cognitive engine
        /// </summary>
        /// <param name="CategoryPerContext">Multi-dimensional array context rounds with 65536 categories</param>
        public void SurveyNeurons(out int[,] CategoryPerContext)
        {
            // determine number of contexts in database
            int totalContext = 0;
            // The category is masked to 15 bits, so the top bit of CAT does not create a separate
            // column.
            int totalCategory = 0;
            byte[] Cntx;
            int[] AIf;
            int[] MinIf;
            int[] Cat;
            byte[,] Vect;
            ReadNeurons(out Cntx, out AIf, out MinIf, out Cat, out Vect);
            for (int i = 0; i < Cntx.GetLength(0); i++)
            {
                if (Cntx[i] > totalContext) { totalContext = Cntx[i]; }
                if ((Cat[i] & 0x07fff) > totalCategory) { totalCategory = Cat[i] & 0x07fff; }
            }
            // The array is sized by the highest context and category seen, plus one, not by how
            // many distinct values there are; with no neurons it is 1 x 1 and holds zero.
            CategoryPerContext = new int[totalContext + 1, totalCategory + 1];

            for (int i = 0; i < Cntx.GetLength(0); i++)
            {
                CategoryPerContext[Cntx[i], Cat[i] & 0x07fff]++;
            }
        }


        /// <summary>
        /// Determine how many categories exist in each context managed by the engine
        /// Distinguish the neurons that are degerated
        /// </summary>
        /// <param name="DegeneratedPerCategoryPerContext">Multi-dimensional array of context 65536 categories x 2 for degenerated</param>       
        void SurveyNeurons(out int[,,] DegeneratedPerCategoryPerContext)
        {
            // determine number of contexts in database
            int totalContext = 0;
            int totalCategory = 0;
            byte[] Cntx;
            int[] AIf;
            int[] MinIf;
            int[] Cat;
            byte[,] Vect;
            ReadNeurons(out Cntx, out AIf, out MinIf, out Cat, out Vect);
            for (int i = 0; i < Cntx.GetLength(0); i++)
            {
                if (Cntx[i] > totalContext) { totalContext = Cntx[i]; }
                if ((Cat[i] & 0x07fff) > totalCategory) { totalCategory = Cat[i] & 0x07fff; }
            }
            DegeneratedPerCategoryPerContext = new int[totalContext + 1, totalCategory + 1, 2];

            for (int i = 0; i < Cntx.GetLength(0); i++)
            {
                // Bit 15 of CAT selects the last index: 0 when clear, 1 when set, and the same
                // category number is counted in both.
                if ((Cat[i] & 0x8000) == 0x0000)
                {
                    DegeneratedPerCategoryPerContext[Cntx[i], Cat[i] & 0x07fff, 0]++;
                }
                else
                {
                    DegeneratedPerCategoryPerContext[Cntx[i], Cat[i] & 0x07fff, 1]++;
                }
            }
        }

        /// <summary>
        /// Save a networks of neurons from Neuron Array into the selected file
        /// </summary>
        /// <param name="Filename">File that contain all the networks of neurons</param>
        /// <remarks>
        /// Binary File with Format like in DalneZo NeuronArray (264 bytes per neuron)
        /// +---------------------------+
        /// |  0 to 1                   | 
        /// |  NCR (byte)               | 
        /// +---------------------------+
        /// |  2 to 257                 | 
        /// |  COMPO to COMP255 (byte)  | 
        /// |  Neurons Vectors          | 
        /// +---------------------------+
        /// |  258                      | 
        /// |  AIF (byte) High          | 
        /// |  259                      | 
        /// |  AIF (byte) Low           | 
        /// +---------------------------+
        /// |  260                      | 
        /// |  MINIF (byte) High        | 
        /// |  261                      | 
        /// |  MINIF (byte) Low         | 
        /// +---------------------------+
        /// |  262                      | 
        /// |  CAT (byte) High          | 
        /// |  263                      |
        /// |  CAT (byte) Low           | 
        /// +---------------------------+
        /// </remarks>
        public void SaveNeurons(string Filename)
        {
            // FileMode.Create truncates any existing file; records match the layout LoadNeurons
            // reads.
            FileStream f = new FileStream(Filename, FileMode.Create, FileAccess.ReadWrite);
            BinaryWriter b = new BinaryWriter(f);

            try
            {
                int NClmn = NCOUNT;
                byte[] NwByte = new byte[264]; // 1 x Network
                byte[] NSRByte = new byte[512]; // Datas conversion for CMX

                //Access the selected Neurons
                NSR = NSR_RST_INF_CNT;
                // The chain pointer is reset after the mode is set, so the reading starts at the first
                // neuron.
                RESETCHAIN = 0x00;

                // Extract Pattern from DalneZo
                for (int i = 0; i < NClmn; i++)
                {
                    int Value = NCR;
                    // Byte 0 is always written as zero, and only the low byte of NCR is kept.
                    NwByte[0] = 0x00;
                    NwByte[1] = (byte)(Value & 0xff);

                    if (_platform == Platforms.V1KU_board || _platform == Platforms.CBX_board)
                    {
                        Comm.Read_Memory(0x01000001, 512, out NSRByte);
                        for (int j = 0; j < MAXCOMP; j++)
                        {
                            NwByte[2 + j] = NSRByte[j * 2 + 1];
                        }
                    }
                    else
                    {
                        for (int j = 0; j < MAXCOMP; j++)
                        {
                            NwByte[2 + j] = (byte)this.COMP;
                        }
                    }
                    //AIF (ACTIVE INFLUENCE FIELD) 
                    Value = AIF;
                    NwByte[258] = (byte)((Value & 0xff00) >> 8);
                    NwByte[259] = (byte)(Value & 0x00ff);
                    //MINIF
                    Value = MINIF;
                    NwByte[260] = (byte)((Value & 0xff00) >> 8);
                    NwByte[261] = (byte)(Value & 0x00ff);
                    //CAT (CATEGORY)
                    Value = CAT;
                    // CAT is read last so the chain moves on to the next neuron for the following
                    // record.
                    NwByte[262] = (byte)((Value & 0xff00) >> 8);
                    NwByte[263] = (byte)(Value & 0x00ff);
                    //Add Network to Binary File
                    b.Write(NwByte);
                }
                // NSR is set to 0 here, not restored to the value it had before saving.
                NSR = 0x0000;
            }
            finally
            {
                b.Close();
            }
        }
        #endregion
        
    }
}
