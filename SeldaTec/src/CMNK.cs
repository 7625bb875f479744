/*
 * Emulates a register-driven classifier over a fixed pool of neurons, each holding a 256-component
 * vector, a context, a category and an influence field (AIF). In normal mode, components written
 * through COMP build up each in-context neuron's distance to the input, LCOMP closes the vector
 * and marks neurons that fire, and DIST and CAT then read the firing neurons nearest first.
 * Writing CAT afterwards shrinks the AIF of firing neurons with the wrong category and, if none
 * fire, commits the input as a new neuron. With the SR bit set in NSR, the same properties walk
 * the neuron chain directly to save or restore it. CompIndex is a single component cursor shared
 * by both modes.
 */
using System.IO;


namespace SeldaTec {
    public class CMNK {
        /// <summary>
        /// Public copy of the KNN bit, so callers can set it in NSR and make every in-context
        /// neuron fire whatever its AIF.
        /// </summary>
        public const int REG_NSR_KNN = KNN;
        /// <summary>
        /// Every vector has this many components; the component cursor wraps from 255 back to 0.
        /// </summary>
        private const int MAXVECLENGTH = 256;
        /// <summary>
        /// Bit masks within nsr: SR selects save/restore mode, and WriteLastComp sets ID and UNC to
        /// report the outcome.
        /// </summary>
        private const int SR = 16;
        private const int KNN = 32;
        private const int ID = 8;
        private const int UNC = 4;
        /// <summary>
        /// Bit within gcr that switches the distance from a sum of absolute differences to their
        /// maximum.
        /// </summary>
        private const int NORM = 128;
        private const int DEFMINIF = 2;
        private const int DEFMAXIF = 16384;
        private const int DEFGCR = 1;
        
        /// <summary>
        /// Slots are used from index 0 up to _neuronsCommitted - 1, and a neuron's Identifier is
        /// its index plus one.
        /// </summary>
        private int _neuronsAvailable;
        private int _neuronsCommitted;
        private NEURON[] Neurons;

        /// <summary>
        /// Receives each input component in normal mode; WriteCat stores this object as the new
        /// neuron and then replaces it.
        /// </summary>
        NEURON NeuronRTL = new NEURON();
        /// <summary>
        /// Current neuron of the save/restore chain, normally the object held at
        /// Neurons[NeuronSRIndex].
        /// </summary>
        NEURON NeuronSR = new NEURON();

        int NeuronSRIndex;
        /// <summary>
        /// Array index of the neuron most recently picked by DIST or CAT; NID reports it plus one.
        /// </summary>
        int FiringNIndex;

        /// <summary>
        /// FiringN holds the unread firing neurons, and SameDistN holds those tied at the smallest
        /// distance, which CAT consumes.
        /// </summary>
        System.Collections.Generic.List<NEURON> FiringN = new System.Collections.Generic.List<NEURON>();
        System.Collections.Generic.List<NEURON> SameDistN = new System.Collections.Generic.List<NEURON>();

        /// <summary>
        /// Next component position for COMP, LCOMP, TESTCOMP and WriteComp, in 0..255.
        /// </summary>
        int CompIndex;

        int maxif;
        int minif;
        int gcr;
        int nsr;

        private class NEURON
        {
            public int Context;
            public int[] Vector;
            public int AIF;
            public int Identifier;
            public int Category;
            public int Distance;
            public bool Fire;
            public bool Readout;

            public NEURON() {
                Category = 0;
                Vector = new int[MAXVECLENGTH];
                Context = 1;
                AIF = DEFMAXIF;
                Identifier = 0;
                Distance = 0;
                Fire = false;
                Readout = false;
            }
        }

        /// <summary>
        /// Empties every slot and restores the default MINIF, MAXIF and GCR, but it leaves nsr
        /// unchanged.
        /// </summary>
        private void Initialize()
        {
            CompIndex = 0;
            maxif = DEFMAXIF;
            minif = DEFMINIF;
            gcr = DEFGCR;
            Neurons = new NEURON[_neuronsAvailable];
            for (int i = 0; i < _neuronsAvailable; i++)
            {
                 Neurons[i] = new NEURON();
            }
            _neuronsCommitted = 0;
            
            NeuronRTL = new NEURON();
            NeuronSR = new NEURON();

            FiringN.Clear();
            SameDistN.Clear();
        }
        public CMNK(int MaxNeuronNbr) {
            _neuronsAvailable = MaxNeuronNbr;
            Initialize();
        }

        public string Version
        {
            get {
                // Reports the version of the assembly that contains this class.
                return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }           
        }

        public int MINIF
        {
            set { minif = value; }
            get { return minif; }
        }

        public int MAXIF
        {
            set { maxif = value; }
            get { return maxif; }
        }

        public int GCR
        {
            set { gcr = value; }
            get { return gcr; }
        }

        /// <summary>
        /// The written value is ignored, and any write wipes the network and its settings.
        /// </summary>
        public int FORGET 
        { 
            set { Initialize(); } 
        }

        public int NSR
        {
            // Any write rewinds the component cursor, so a vector always starts again at component
            // 0.
            set { 
                nsr = value;
                CompIndex = 0;
                // Entering save-restore mode points the chain at the first free slot, with a new
                // neuron. Leaving it resets distances so a stale distance does not carry into the
                // next recognition.
                if ((value & SR) == SR)
                {
                    NeuronSRIndex = _neuronsCommitted;
                    NeuronSR = new NEURON();
                }
                else
                {
                    for(int i = 0; i < _neuronsCommitted; i++)
                    {
                        Neurons[i].Distance = 0;
                    }
                }

            }
            get {
                return nsr;
            }
        }

        /// <summary>
        /// Rewinds the chain to slot 0. NeuronSR then refers to the stored neuron itself, so writes
        /// to NCR, AIF or COMP change it in place.
        /// </summary>
        public int RESETCHAIN
        {
            set
            {
                CompIndex = 0;
                NeuronSRIndex = 0;
                NeuronSR = Neurons[NeuronSRIndex];
            }
        }

        /// <summary>
        /// Reports 65535 once every slot is used; for example, capacity 10 with 10 committed gives
        /// 65535.
        /// </summary>
        public int NCOUNT 
        {
            get
            {
                if (_neuronsCommitted < _neuronsAvailable)
                    return _neuronsCommitted;
                else
                    return 65535;
            }
        }

        /// <summary>
        /// In SR mode this is the chain neuron's identifier, or 65535 past the committed ones.
        /// Otherwise it is the neuron last picked by DIST or CAT.
        /// </summary>
        public int NID { 
            get {
                if ((nsr & SR) == SR)
                {
                    if (NeuronSRIndex < _neuronsCommitted)
                        return NeuronSR.Identifier;
                    else
                        return 65535;
                }
                else
                    return ReadIdentifier();
            } 
        }

        public int NCR
        {
            set
            {
                if ((nsr & SR) == SR)
                    NeuronSR.Context = value;
            }
            get
            {
                if ((nsr & SR) == SR)
                    return NeuronSR.Context;
                else
                    return 65535;
            }
        }

        /// <summary>
        /// In SR mode this writes the chain neuron's component and advances the cursor. Otherwise
        /// the value is a recognition input.
        /// </summary>
        public int COMP
        {
            set
            {
                if ((nsr & SR) == SR)
                {
                    NeuronSR.Vector[CompIndex] = value;
                    if (CompIndex < 255)
                        CompIndex++;
                    else
                        CompIndex = 0;
                }
                else
                    WriteComp(value);
            }
            // Reads only in SR mode, one component per call, so 256 reads return a whole vector in
            // order.
            get
            {
                if ((nsr & SR) == SR)
                {
                    int res = NeuronSR.Vector[CompIndex];
                    if (CompIndex < 255)
                        CompIndex++;
                    else
                        CompIndex = 0;
                    return res;
                }
                else
                    return 65535;
            }
        }

        /// <summary>
        /// In SR mode this matches COMP. In normal mode it also closes the vector and decides which
        /// neurons fire.
        /// </summary>
        public int LCOMP
        {
            set
            {
                if ((nsr & SR) == SR)
                {
                    NeuronSR.Vector[CompIndex] = value;
                    if (CompIndex < 255)
                        CompIndex++;
                    else
                        CompIndex = 0;
                }
                else
                    WriteLastComp(value);

            }
        }

        public int AIF
        {
            set
            {
                if ((nsr & SR) == SR)
                    NeuronSR.AIF = value;
            }
            get
            {
                if ((nsr & SR) == SR)
                    return NeuronSR.AIF;
                else
                    return 65535;
            }
        }

        /// <summary>
        /// Available only in normal mode; each read returns the next-nearest unread firing neuron,
        /// or 65535 when none is left.
        /// </summary>
        public int DIST
        {
            get
            {
                if ((nsr & SR) == 0)
                    return ReadDist();
                else
                    return 65535;
            }
        }

        /// <summary>
        /// Moves the cursor in normal mode; values above 255 are clamped to 255.
        /// </summary>
        public int INDEXCOMP
        {
            set
            {
                if ((nsr & SR) == 0)
                    WriteIndexComp(value);
            }
        }

        /// <summary>
        /// A nonzero write in SR mode stores NeuronSR at the chain position and steps the chain
        /// forward. Otherwise the value goes to WriteCat as a learning category.
        /// </summary>
        public int CAT
        {
            set
            {
                if ((nsr & SR) == SR && value != 0)
                {
                    if (NeuronSRIndex < _neuronsAvailable)
                    {
                        NeuronSR.Category = value;
                        NeuronSR.Identifier = NeuronSRIndex + 1;
                        Neurons[NeuronSRIndex] = NeuronSR;
                        // Writing a slot beyond the committed range grows it; for example, storing
                        // at index 4 with 3 committed makes 5.
                        if (_neuronsCommitted < NeuronSR.Identifier) _neuronsCommitted = NeuronSR.Identifier;
                        CompIndex = 0;
                        // At the last slot the chain does not advance, so a further write replaces
                        // that same slot.
                        if (NeuronSRIndex < _neuronsAvailable - 1)
                        {
                            NeuronSRIndex++;
                            NeuronSR = Neurons[NeuronSRIndex];
                        }
                    }
                }
                else
                    WriteCat(value);
            }

            // In SR mode each read returns the chain neuron's category and steps on. After the
            // last slot the index becomes _neuronsAvailable, so later reads give 65535.
            get
            {
                int res;
                if ((nsr & SR) == SR)
                {
                    if (NeuronSRIndex < _neuronsAvailable)
                    {
                        res = NeuronSR.Category;
                        CompIndex = 0;
                        if (NeuronSRIndex < _neuronsAvailable - 1)
                        {
                            NeuronSRIndex++;
                            NeuronSR = Neurons[NeuronSRIndex];
                        }
                        else
                        {
                            NeuronSRIndex = _neuronsAvailable;
                        }
                    }
                    else
                    {
                        res = 65535;
                    }
                }
                else
                    res = ReadCat();

                return res;
            }

        }

        /// <summary>
        /// SR mode only: 0 empties the network without touching MINIF, MAXIF or GCR, and any other
        /// value is written as the category of every slot.
        /// </summary>
        public int TESTCAT
        {
            set
            {
                if ((nsr & SR) == SR)
                {
                    if(value == 0)
                    {
                        Neurons = new NEURON[_neuronsAvailable];
                        for (int i = 0; i < _neuronsAvailable; i++)
                        {
                            Neurons[i] = new NEURON();
                        }
                        _neuronsCommitted = 0;
                        NeuronRTL = new NEURON();
                        NeuronSR = new NEURON();
                    }
                    else
                    {
                        for (int i = 0; i < _neuronsAvailable; i++)
                        {
                            Neurons[i].Category = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// SR mode only: writes the value at the current component of every committed neuron, then
        /// advances the cursor.
        /// </summary>
        public int TESTCOMP
        {
            set
            {
                if ((nsr & SR) == SR)
                {
                    for (int i = 0; i < _neuronsCommitted; i++)
                    {
                        Neurons[i].Vector[CompIndex] = value;
                    }
                    if (CompIndex < 255)
                        CompIndex++;
                    else
                        CompIndex = 0;
                }
            }
        }

        /// <summary>
        /// Component 0 starts a new input, so the distances and flags left from the last one are
        /// cleared first.
        /// </summary>
        private void WriteComp(int Value)
        {
            if (CompIndex == 0)
            {
                for (int i = 0; i < _neuronsCommitted; i++)
                {
                    Neurons[i].Distance = 0;
                    Neurons[i].Fire = false;
                    Neurons[i].Readout = false;
                }
            }
            for (int n = 0; n < _neuronsCommitted; n++)
            {
                // Only neurons whose context equals gcr take part, or all neurons when gcr is 0.
                if (Neurons[n].Context == gcr || gcr == 0)
                {
                    int diff;
                    if (Value > Neurons[n].Vector[CompIndex])
                        diff = Value - Neurons[n].Vector[CompIndex];
                    else
                        diff = Neurons[n].Vector[CompIndex] - Value;
                    // Example with stored 10 and input 7: diff is 3, which is added to the running
                    // sum or kept if it is the largest so far under NORM.
                    if ((gcr & NORM) != 0)
                    {
                        if (diff > Neurons[n].Distance)
                            Neurons[n].Distance = diff;
                    }
                    else
                    {
                        Neurons[n].Distance = Neurons[n].Distance + diff;
                    }
                }
            }
            // The input is kept so that WriteCat can commit it as a new neuron.
            NeuronRTL.Vector[CompIndex] = Value;
            if (CompIndex < MAXVECLENGTH - 1) CompIndex++;
            else CompIndex = 0;
        }

        /// <summary>
        /// Resetting the cursor makes the next COMP begin a new vector, and ID and UNC are
        /// recomputed from scratch.
        /// </summary>
        private void WriteLastComp(int Value)
        {
            int cat = 65535;
            WriteComp(Value);
            CompIndex = 0;
            nsr = nsr & ~UNC;
            nsr = nsr & ~ID;
            for (int n = 0; n < _neuronsCommitted; n++)
            {
                if (Neurons[n].Context == gcr || gcr == 0)
                {
                    // A distance equal to the AIF does not fire. With the KNN bit set, every
                    // in-context neuron fires.
                    if (Neurons[n].Distance < Neurons[n].AIF || (nsr & KNN) == KNN)
                    {
                        Neurons[n].Fire = true;
                        // The first firing neuron sets ID. A later one with another category,
                        // ignoring bit 0x8000, clears ID and sets UNC; for example, 3 and 0x8003
                        // agree, but 3 and 5 do not.
                        if (cat == 65535)
                        {
                            cat = Neurons[n].Category & 0x7fff;
                            nsr = nsr | ID;
                        }
                        else if ((Neurons[n].Category & 0x7fff) != cat)
                        {
                            nsr = nsr | UNC;
                            nsr = nsr & ~ID;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Picks the smallest distance among unread firing neurons and, among those tied at it, the
        /// one with the lowest raw category. It marks that neuron read and leaves the ties in
        /// SameDistN for CAT.
        /// </summary>
        private int ReadDist()
        {
            int index;
            FiringN.Clear();
            for (index = 0; index < _neuronsCommitted; index++)
            {
                if (Neurons[index].Fire && !Neurons[index].Readout)
                {
                    FiringN.Add(Neurons[index]);
                }
            }
            if (FiringN.Count == 0) return 65535;

            FiringN.Sort(delegate(NEURON n1, NEURON n2) { return n1.Distance.CompareTo(n2.Distance); });
            int currDist = FiringN[0].Distance;

            SameDistN.Clear();
            for (int i = 0; i < FiringN.Count; i++)
            {
                if (FiringN[i].Distance != currDist) break;
                SameDistN.Add(FiringN[i]);
            }
            SameDistN.Sort(delegate(NEURON n3, NEURON n4) { return n3.Category.CompareTo(n4.Category); });
            // Identifier - 1 gives back the array index.
            FiringNIndex = SameDistN[0].Identifier - 1;
            Neurons[FiringNIndex].Readout = true;
            return currDist;
        }

        /// <summary>
        /// Takes the head of SameDistN and removes it. DIST rebuilds the list on each call, so
        /// DIST/CAT pairs return one neuron each, nearest first.
        /// </summary>
        private int ReadCat()
        {
            if (SameDistN.Count == 0)
                return 65535;

            FiringNIndex = SameDistN[0].Identifier - 1;
            Neurons[FiringNIndex].Readout = true;
            SameDistN.RemoveAt(0);
            if (FiringNIndex == _neuronsAvailable )
                return 65535;
            else
               return Neurons[FiringNIndex].Category;

        }

        /// <summary>
        /// 65535 when the last DIST found no firing neuron.
        /// </summary>
        private int ReadIdentifier()
        {
            if (FiringN.Count == 0)
                return 65535;
            else 
                return FiringNIndex + 1;
        }

        /// <summary>
        /// Learning step that must follow LCOMP, because it relies on the Fire flags and distances
        /// that LCOMP left.
        /// </summary>
        private void WriteCat(int Category)
        {
            int index;
            for (index = 0; index < _neuronsCommitted; index++)
            {
                // A wrong-category neuron that fired has its AIF shrunk to its distance, so the
                // same input no longer fires it; for example, distance 40 with AIF 100 gives AIF
                // 40.
                if (Neurons[index].Fire && (Neurons[index].Category & 0x7fff) != Category)
                {
                    Neurons[index].Fire = false;
                    Neurons[index].AIF = Neurons[index].Distance;
                    // If the shrunk field reaches MINIF or below, the neuron is flagged with bit
                    // 0x8000 and held at MINIF.
                    if (Neurons[index].AIF <= minif)
                    {
                        Neurons[index].Category |= 0x08000;
                        Neurons[index].AIF = minif;
                    }
                }
            }

            // Category 0 only shrinks fields and never commits a neuron.
            if (Category == 0) return;
            for (index = 0; index < _neuronsCommitted; index++)
            {
                // A neuron still firing has the right category, so the input is already covered.
                if (Neurons[index].Fire) return;
            }
            if (_neuronsCommitted < _neuronsAvailable)
            {
                // The new neuron's AIF is the distance to its nearest in-context neighbour, capped
                // at MAXIF; with no neurons committed it is MAXIF.
                int minDist = maxif;
                for (int n = 0; n < _neuronsCommitted; n++)
                {
                    if ((Neurons[n].Context == gcr | gcr == 0) && Neurons[n].Distance < minDist)
                        minDist = Neurons[n].Distance;
                }
                NeuronRTL.Context = gcr;
                NeuronRTL.Identifier = _neuronsCommitted + 1;
                // A neighbour closer than MINIF makes the new neuron flagged with 0x8000 and gives
                // it AIF MINIF.
                if (minDist < minif)
                {
                    NeuronRTL.Category = Category | 0x08000;
                    NeuronRTL.AIF = minif;
                }
                else
                {
                    NeuronRTL.Category = Category;
                    NeuronRTL.AIF = minDist;                    
                }

                Neurons[_neuronsCommitted] = NeuronRTL;                
                
                _neuronsCommitted++;                
                // A fresh object keeps the next input from overwriting the neuron just stored.
                NeuronRTL = new NEURON();
            }
        }

        private void WriteIndexComp(int Value)
        {
            // Values above 255 are clamped to 255.
            if (Value > MAXVECLENGTH - 1) Value = MAXVECLENGTH - 1;
            CompIndex = Value;
        }

        /// <summary>
        /// In SR mode, 256 TESTCOMP writes zero every component of the committed neurons as the
        /// cursor wraps back to 0. TESTCAT 0 then empties the network, and leaving SR resets the
        /// mode.
        /// </summary>
        public void Clear()
        {
            NSR = SR;
            RESETCHAIN = 0;
            for (int c = 0; c < MAXVECLENGTH; c++)
            {
                TESTCOMP = 0;
            }
            TESTCAT = 0;
            NSR = 0;
        }

        /// <summary>
        /// Each record is a context, an AIF, a category and 256 Int32 components; identifiers come
        /// from record order. A missing file leaves the network unchanged and returns its current
        /// count.
        /// </summary>
        private int ReadNeurons(string fName)
        {
            if (File.Exists(fName))
            {
                int pos;
                FileStream fs = new FileStream(fName, FileMode.Open, FileAccess.Read);
                BinaryReader r = new BinaryReader(fs);

                // An existing file replaces the whole network, even when it is empty.
                Neurons = new NEURON[_neuronsAvailable];
                for (int i = 0; i < _neuronsAvailable; i++)
                {
                    Neurons[i] = new NEURON();
                }
                _neuronsCommitted = 0;

                try
                {
                    pos = r.PeekChar();
                    if (pos != -1)
                    {
                        do
                        {
                            Neurons[_neuronsCommitted].Context = r.ReadInt32();
                            Neurons[_neuronsCommitted].AIF = r.ReadInt32();
                            Neurons[_neuronsCommitted].Category = r.ReadInt32();
                            Neurons[_neuronsCommitted].Identifier = _neuronsCommitted + 1;
                            for (int j = 0; j < MAXVECLENGTH; j++)
                            {
                                Neurons[_neuronsCommitted].Vector[j] = r.ReadInt32();
                            }
                            pos = r.PeekChar();
                            _neuronsCommitted++;
                        }
                        while (pos != -1);
                    }
                }
                finally
                {
                    // Closing the reader also closes the underlying FileStream.
                    r.Close();
                }
            }
            return _neuronsCommitted;
        }

        /// <summary>
        /// Writes the layout that ReadNeurons expects; identifiers, distances and flags are not
        /// stored, and an existing file is overwritten.
        /// </summary>
        private void WriteNeurons(string fName)
        {
            FileStream fs = new FileStream(fName, FileMode.Create, FileAccess.Write);
            BinaryWriter w = new BinaryWriter(fs);
            for (int i = 0; i < _neuronsCommitted; i++)
            {
                w.Write(Neurons[i].Context);
                w.Write(Neurons[i].AIF);
                w.Write(Neurons[i].Category);
                for (int j = 0; j < MAXVECLENGTH; j++)
                {
                    w.Write(Neurons[i].Vector[j]);
                }
            }
            w.Close();
        }

        /// <summary>
        /// Works only through the register properties. Index reads of CAT step the chain to the
        /// slot, for example 2 reads for Index 2; then the vector, context, AIF, identifier and
        /// category are read, and leaving SR mode clears distances.
        /// </summary>
        private void ReadNeuron(int Index, ref int Context, ref int Aif, ref int Category, ref int Identifier, ref int[] Vector)
        {
            if (Index >= NCOUNT) return;
            NSR = SR;
            RESETCHAIN = 0;
            if(Index > 0)
                for (int i = 0; i <= Index-1; i++)
                {
                    int cc = CAT;
                }
            for (int i = 0; i < MAXVECLENGTH; i++)
            {
                // Vector needs at least 256 elements.
                Vector[i] = COMP;
            }
            Context = NCR;
            Aif = AIF;
            Identifier = NID;
            Category = CAT;
            NSR = 0;
        }

        /// <summary>
        /// All components but the last go through COMP, and LCOMP runs recognition. CAT then
        /// shrinks conflicting neurons or adds a new one, so VecLength must be at least 1.
        /// </summary>
        private int LearnVector(int[] Vector, int VecLength, int Category)
        {
            for(int i = 0; i < (VecLength-1); i++)
            {
                COMP = Vector[i];
            }
            LCOMP = Vector[VecLength-1];
            CAT = Category;
            return NCOUNT;
        }

        /// <summary>
        /// Returns at most RespLevel + 1 results, nearest first. For example, RespLevel 2 with
        /// firing distances 5, 5 and 9 gives [5, 5, 9]; the NSR value returned carries the ID and
        /// UNC bits.
        /// </summary>
        private int RecoVector(int[] Vector, int VecLength, int RespLevel, ref System.Collections.Generic.List<int> Category, ref System.Collections.Generic.List<int> Distance)
        {
            Distance.Clear();
            Category.Clear();
    
            for(int i = 0; i < (VecLength-1); i++)
            {
                COMP = Vector[i];
            }
            LCOMP = Vector[VecLength-1];

            int dist = DIST;
            if(dist == 65535)
            {
                // A first DIST of 65535 means no neuron fired, so both lists stay empty.
                return NSR; // no response
            }
            Distance.Add(dist);
            Category.Add(CAT);

            for(int i = 0; i < RespLevel; i++)
            {
                int tmpDist = DIST;
                if(tmpDist == 65535) 
                    break;
                Distance.Add(tmpDist);
                Category.Add(CAT);
            }
            return NSR;
        }


    }
}
