/*
 * Keeps a list of PATTERN samples and drives the DalneZo device with them. LoadToNeurons and Learn
 * broadcast each sample whose CatLearn is not 65535 and write that category. Recognize broadcasts
 * every sample and copies the distance, category and neuron ID responses back into it, while
 * Clusterize and Quantize give every sample a category without using CatLearn. The survey methods
 * count the CatLearn, RecoStatus, Accuracy and first Category values already stored in Items, so
 * they report on the last recognition run; only SurveyCatBestMatch touches the device, to size its
 * arrays. Learn fills LearningCurve, which PlotLearningCurve draws, and 65535 stands throughout
 * for no category or no distance.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;
using OblaTo.Dalnezo;
namespace OblaTo.Cognipat
{
    /// <summary>
    /// Wraps the DalneZo device with a list of labelled samples, their recognition results and the
    /// logs of the last learning run.
    /// </summary>
    public class CogniPat
    {
        /// <summary>
        /// Created by Initialize from the constructor's platform and device ID; every method here
        /// works through this instance.
        /// </summary>
        public DalneZo DalneZo;

        /// <summary>
        /// Taken from DalneZo.Platform after the device is opened, not from the constructor
        /// argument.
        /// </summary>
        private Platforms _platform;
        private bool _devicefound = false;
        
        /// <summary>
        /// Samples in broadcast order; a CatLearn of 65535 marks a sample that the learning methods
        /// skip and that the surveys leave out of counts by learned category.
        /// </summary>
        public List<PATTERN> Items = new List<PATTERN>();
        /// <summary>
        /// Replaced by a new list at the start of each Learn call, with one entry per labelled
        /// broadcast that changed NCOUNT.
        /// </summary>
        public List<LOG_LEARNINGCURVE> LearningCurve = new List<LOG_LEARNINGCURVE>();
        /// <summary>
        /// Learn never clears this list, so records from successive logged runs accumulate.
        /// </summary>
        public List<LOG_LEARNINGDETAILS> LearningDetails = new List<LOG_LEARNINGDETAILS>();
        /// <summary>
        /// Opens device ID 0.
        /// </summary>
        public CogniPat(Platforms platform)
        {
            Initialize(platform, 0);
        }

        public CogniPat(Platforms platform, int deviceID)
        {
            Initialize(platform, deviceID);
        }

        public Platforms Platform { get { return _platform; } }

        public bool DeviceFound { get { return _devicefound; } }


        /// <summary>
        /// Ends by writing FORGET = 0, the same write Learn makes when ResetBeforeLearning is true,
        /// so a new instance starts with the device's learning removed.
        /// </summary>
        private void Initialize(Platforms platform, int deviceID)
        {
            DalneZo = new DalneZo(platform, deviceID);
            _devicefound = DalneZo.DeviceFound;
            _platform = DalneZo.Platform;
            DalneZo.FORGET = 0;
        }

        /// <summary>
        /// Reports the version of the assembly that holds this class, not of the device.
        /// </summary>
        public string Version
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        /// <summary>
        /// Stored as an int in PATTERN.Accuracy; SurveyOutputs uses that value directly as a column
        /// index into a four-column array.
        /// </summary>
        public enum ACCURACY
        {
            NonApplicable = 0, 
            Correct = 1,
            Incorrect = 2
        }

        /// <summary>
        /// Values double as column indices in SurveyOutputs' three-column RecoStatusPerContext
        /// array, so a new status would need a wider array there.
        /// </summary>
        public enum STATUS
        {
            UNK = 0, //Unknown
            ID =1,  //Identified
            UNC = 2 //Uncertain

        }

		/// <summary>
		/// One sample: Vector is broadcast under Context, CatLearn is its taught category or 65535
		/// for none, and the three lists get one entry per response read, the first being the one
		/// Accuracy and the surveys treat as the best match.
		/// </summary>
		public class PATTERN
		{
			public byte Context;
			public int VecLength;
			public byte[] Vector;
			public int CatLearn;
			public int RecoStatus;
			public List<int> Distance;
			public List<int> Category;
			public List<int> NeuronID;
			public int Accuracy;
			/// <summary>
			/// Defaults leave the sample unlabelled, in Context 1, with a one-byte Vector and
			/// VecLength 0.
			/// </summary>
			public PATTERN()
			{
				Context = 1;
				VecLength = 0;
				Vector = new byte[1];
				CatLearn = 65535;
				RecoStatus = (int)STATUS.UNK;
				Accuracy = 0;
				Distance = new List<int>();
				Category = new List<int>();
				NeuronID = new List<int>();
			}
		}

		/// <summary>
		/// One point per neuron commit in Learn: NeuronID is NCOUNT after the commit, PatternID the
		/// Items index, IterationID the pass number from 0, and LearnedVectors the count of
		/// labelled broadcasts so far across all passes.
		/// </summary>
		public class LOG_LEARNINGCURVE
		{
			public int NeuronID;
			public int PatternID;
			public int IterationID;
			public int LearnedVectors;

			public LOG_LEARNINGCURVE()
			{
				NeuronID = 0;
				PatternID = 0;
				IterationID = 0;
				LearnedVectors = 0;
			}
		}

		/// <summary>
		/// One record per labelled broadcast when Learn runs with LogProcess; 65535 here means not
		/// read, and newNeuronID and newAIF keep their defaults unless that broadcast committed a
		/// neuron.
		/// </summary>
		public class LOG_LEARNINGDETAILS
		{
			public int PatternID;
			public int NeuronID1;
			public int Category1;
			public int Distance1;
			public int NeuronID2;
			public int Category2;
			public int Distance2;
			public int CategoryL;
			public int newNeuronID;
			public int newAIF;

			public LOG_LEARNINGDETAILS()
			{
				PatternID = 0;
				CategoryL =	65535;
				NeuronID1 =	0;
				Category1 =	65535;
				Distance1 =	65535;
				NeuronID1 = 0;
				Category1 = 65535;
				Distance1 = 65535;
				newNeuronID = 0;
				newAIF = 65535;
			}
		}

		//-- SDK METHODS ---
		//------------------
		public void LoadToNeurons()
		{
			// Clears the device, then with NSR set to NSR_RST_INF_CNT and the chain reset, writes
			// NCR, the vector and CAT for each labelled sample, instead of the GCR writes Learn
			// makes in normal mode.
			int i;

			// Earlier knowledge is always cleared, so only the labelled samples in Items remain
			// afterwards.
			DalneZo.FORGET = 0;
			DalneZo.NSR = DalneZo.NSR_RST_INF_CNT;
			DalneZo.RESETCHAIN = 0;
			for (i = 0; i <= Items.Count - 1; i++)
			{
				// Samples with CatLearn 65535 are skipped, so nothing is written for them.
				if (Items[i].CatLearn != 65535)
				{
					DalneZo.NCR = Items[i].Context;
					DalneZo.BroadcastVector(Items[i].Vector);
					DalneZo.CAT = Items[i].CatLearn;
				}
			}
			// NSR returns to 0 so later broadcasts are not made in the mode set above.
			DalneZo.NSR = 0;
		}

		/// <summary>
		/// Broadcasts each labelled sample under GCR and writes its CatLearn to CAT, logging a
		/// curve point whenever NCOUNT changes after that write. With Iteratif the whole list runs
		/// again, up to 10 passes, until a pass ends with NCOUNT unchanged; without it there is one
		/// pass. Example: three labelled samples where the first two commit in pass 0 and the third
		/// only in pass 1 give points with IterationID 0, 0, 1 and LearnedVectors 1, 2, 6, and a
		/// third pass with no commits then ends the loop.
		/// </summary>
		public void Learn(bool ResetBeforeLearning, bool Iteratif, bool LogProcess)

		{
			int NCOUNT_BEGIN;
			int NCOUNT_END;
			int NCOUNT_NEW;
			int NCOUNT_OLD;
			int Learned=0;
			int LearnCount=0;

			// Only the curve is reset here; LearningDetails keeps earlier records.
			LearningCurve = new List<LOG_LEARNINGCURVE>();

			//-- If ResetBeforeLearning is true, then the current learning is removed before loading the patterns
			if (ResetBeforeLearning)
			{
				// Without this reset NCOUNT starts from the neurons already held, and the curve's
				// NeuronID values continue from that count.
				DalneZo.FORGET = 0;
			}
				
			//-- Sequentially load the pre-normalized pattern vectors to the data inputs of the CM
			NCOUNT_END = DalneZo.NCOUNT;

			int j=0;
			// NCOUNT_OLD follows NCOUNT after every labelled broadcast, across passes, so each
			// sample's commit is judged against the count just before its own CAT write.
			NCOUNT_OLD = NCOUNT_END;
			do
			{
				// NCOUNT_BEGIN and NCOUNT_END bracket one pass; equal values mean the pass
				// committed nothing, which ends the loop.
				NCOUNT_BEGIN = NCOUNT_END;
				for (int i = 0; i <= Items.Count - 1; i++)
				{
					if (Items[i].CatLearn != 65535)
					{
						//-- Learn a new pattern (vector + category) 
						LearnCount++;
						DalneZo.GCR = Items[i].Context;
						DalneZo.BroadcastVector(Items[i].Vector);

						//-- if the learning process id logged, read learning details from CM Core
						
						if (LogProcess)
						{
							//-- instantiate a container for all details
							LearningDetails.Add(new LOG_LEARNINGDETAILS());
							// These reads come after the broadcast and before the CAT write below,
							// so they record the response to this sample before it is taught.
							LearningDetails[LearningDetails.Count - 1].PatternID = i;
							LearningDetails[LearningDetails.Count - 1].CategoryL = Items[i].CatLearn;

							//-- Find the 2 closest neurons: [DIST, NID] 
							LearningDetails[LearningDetails.Count - 1].Distance1 = DalneZo.DIST;
							LearningDetails[LearningDetails.Count - 1].Category1 = DalneZo.CAT;
							LearningDetails[LearningDetails.Count - 1].NeuronID1 = DalneZo.NID;

							LearningDetails[LearningDetails.Count - 1].Distance2 = DalneZo.DIST;
							LearningDetails[LearningDetails.Count - 1].Category2 = DalneZo.CAT;
							LearningDetails[LearningDetails.Count - 1].NeuronID2 = DalneZo.NID;
						}

						//-- exit the aggregation status if any and start a learning cycle
						DalneZo.CAT = Items[i].CatLearn;

						// Read after the CAT write, so a difference from NCOUNT_OLD means this
						// write committed a neuron.
						NCOUNT_NEW = DalneZo.NCOUNT;
						if (NCOUNT_NEW != NCOUNT_OLD)
						{
							//-- log current NCOUNT and add 1 to learned counter
							LearningCurve.Add(new LOG_LEARNINGCURVE());
							LearningCurve[LearningCurve.Count - 1].NeuronID = NCOUNT_NEW;
							LearningCurve[LearningCurve.Count - 1].PatternID = i;
							LearningCurve[LearningCurve.Count - 1].IterationID = j;
							LearningCurve[LearningCurve.Count - 1].LearnedVectors = LearnCount;
							Learned++;
						}

						//-- if a new neuron has been committed
						if (LogProcess & (NCOUNT_NEW != NCOUNT_OLD))
						{
							//-- log the neuron ID
							LearningDetails[LearningDetails.Count - 1].newNeuronID = NCOUNT_NEW;


							//-- read the AIF of this neuron and log it 

							DalneZo.NSR = DalneZo.NSR_RST_INF_CNT;
							DalneZo.RESETCHAIN = 0;
							for (int ii = 0; ii < NCOUNT_NEW - 1; ii++)
							{
                                int cat = DalneZo.CAT;
							}
							LearningDetails[LearningDetails.Count - 1].newAIF = DalneZo.AIF;
							// NSR goes back to 0 before the next sample's broadcast.
							DalneZo.NSR = 0;
						}

						NCOUNT_OLD = NCOUNT_NEW;
					}
				}
				NCOUNT_END = DalneZo.NCOUNT;
				// j counts passes, and the loop condition also stops after 10 passes even if
				// NCOUNT is still growing.
				j++;
			} while (NCOUNT_BEGIN != NCOUNT_END & Iteratif & (j < 10));
		}

		/// <summary>
		/// Same as the full overload without LearningDetails records.
		/// </summary>
		public void Learn(bool ResetBeforeLearning, bool Iteratif)
		{
			Learn(ResetBeforeLearning, Iteratif, false);
		}

		/// <summary>
		/// Resets first and repeats passes until no commit, without detail logging.
		/// </summary>
		public void Learn()
		{
			Learn(true, true, false);
		}



		//-----------------------------
		//Display the learninc curve
		public void PlotLearningCurve(PictureBox Pict, Color Color)
		{
			// Draws LearningCurve onto Pict's current image, or onto a new bitmap of the box's
			// size, and assigns it back. X maps LearnedVectors of the last point to the full width
			// and Y maps the device's current NCOUNT to the height less 2, so the line runs from
			// the bottom-left corner through each commit point.
			int picX;
			int picY;
			Bitmap picBitmap;
			int curX = 0;
			int curY = 0;
			int prevX = 0;
			int prevY = 0;
            int NeuronID;
			int learnedpatternnumber;
			int neurons;
			int iterationnumber;
			int previterationnumber = 0;
			Graphics picGraphics;
			float scaleX;
			float scaleY;
			SolidBrush pendingBrush;
			Pen commitedPen;
			Pen beginIterationpen;

			// Returning on an empty curve also keeps learnedpatternnumber above 0, because every
			// point is logged after LearnCount has been incremented.
			if (LearningCurve.Count == 0)
				return;

			//-- Create the grahic container
			picX = Pict.Width;
			picY = Pict.Height;
			picBitmap = (Bitmap)Pict.Image;
			if (picBitmap == null)
			{
				picBitmap = new Bitmap(picX, picY);
			}
			picGraphics = Graphics.FromImage(picBitmap);

			//-- Get the plotting scale
			learnedpatternnumber = LearningCurve[LearningCurve.Count - 1].LearnedVectors;
			// The Y scale uses NCOUNT as read now, not the last logged NeuronID; right after Learn
			// they match. Example: a box 200 pixels high with 50 neurons gives scaleY 198 / 50 =
			// 3.96.
			neurons = DalneZo.NCOUNT;
			scaleX = (float)picX / learnedpatternnumber;
			scaleY = (float)(picY - 2) / neurons;

			//-- Create drawing tools
			pendingBrush = new SolidBrush(Color);
			commitedPen = new Pen(Color, 2f);
			commitedPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;

			beginIterationpen = new Pen(Color.Gray, 1f);
			beginIterationpen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;

			//-- Plot the data: Learned=Output=X & NeuronID=Input=Y 
			foreach (LOG_LEARNINGCURVE i in LearningCurve)
			{
				NeuronID = i.NeuronID;
				iterationnumber = i.IterationID;
				curX = (int)(i.LearnedVectors * scaleX);
				curY = (int)(NeuronID * scaleY);

				//Line
				picGraphics.DrawLine(commitedPen, prevX, picY -  prevY, curX, picY - curY);
				prevX = curX;
				prevY = curY;
				
				//Iterative Learning?
				if (iterationnumber != previterationnumber)
				{
					picGraphics.DrawLine(beginIterationpen, curX, 0, curX, picY);
					using (Font font = new Font("Arial", 8f))
					using (SolidBrush gray = new SolidBrush(Color.Gray))
						picGraphics.DrawString("iter" + iterationnumber.ToString(), font, gray, curX + 1, 1f);
					 
				}
				previterationnumber = iterationnumber;
			}
			// The title is drawn in white near the bottom centre, whatever Color is.
			using (Font font = new Font("Arial", 8f))
			using (SolidBrush white = new SolidBrush(Color.White))
				picGraphics.DrawString("Learning Curve", font, white, picX / 2, picY - 15);
			picGraphics.Dispose();
			pendingBrush.Dispose();
			commitedPen.Dispose();
			beginIterationpen.Dispose();
			Pict.Image = picBitmap;
            
		}

		/// <summary>
		/// Broadcasts every sample, sets RecoStatus from the low 5 bits of NSR, and reads responses
		/// into Distance, Category and NeuronID until DIST reads 65535 or ResponseLevel responses
		/// are read, 0 meaning no limit. Accuracy is judged on the first response only and only for
		/// labelled samples. With UseKNN, NSR_KNN is set once before the loop.
		/// </summary>
		public void Recognize(int ResponseLevel, bool UseKNN)
		{
			int DIST;
            int CAT;

			if (UseKNN)
			{
			    DalneZo.NSR = DalneZo.NSR_KNN;
			}

			// Results are cleared per sample, so Items holds only the latest run of Recognize,
			// Clusterize or Quantize.
			foreach (PATTERN i in Items)
			{
				//-- Clear any results from previous test
				i.RecoStatus = (int)STATUS.UNK;
				i.Accuracy = (int)ACCURACY.NonApplicable;
				i.Distance.Clear();
				i.Category.Clear();
				i.NeuronID.Clear();

				DalneZo.GCR = i.Context;
				DalneZo.BroadcastVector(i.Vector);
				int NSR = DalneZo.NSR;
				// Only the low 5 bits are compared; an NSR value matching none of the three cases
				// leaves RecoStatus at UNK.
				switch ((NSR & 31))
				{
					case DalneZo.NSR_UNCERTAIN:
						i.RecoStatus = (int)STATUS.UNC;
						break;
					case DalneZo.NSR_IDENTIFIED:
						i.RecoStatus = (int)STATUS.ID;
						break;
					case DalneZo.NSR_UNKNOWN:
						i.RecoStatus = (int)STATUS.UNK;
						break;
				}

				//-- Read out ResponseLevel neurons (if 0 then read all of them)
                int level = 0;
				do
                {
                    DIST = DalneZo.DIST;
                    // A DIST of 65535 ends the list, and no entry is added for it.
                    if (DIST != 65535)
					{
                        i.Distance.Add(DIST);
                        CAT = DalneZo.CAT;
						// Stored categories are masked to 15 bits, and so is the one accuracy compares.
						i.Category.Add(CAT & 32767);
                        i.NeuronID.Add(DalneZo.NID);
                        // A sample whose first DIST is already 65535 never reaches this test and
                        // keeps Accuracy NonApplicable.
                        if ((i.CatLearn != 65535) & (level == 0))
						{
							if (i.CatLearn != 0)
							{
								if ((CAT & 32767) == i.CatLearn)
								{
									i.Accuracy = (int)ACCURACY.Correct;
								}
								else
								{
									i.Accuracy = (int)ACCURACY.Incorrect;
								}
							}
							else
							{
								// For CatLearn 0 the unmasked CAT is compared: only 65535 counts
								// as correct.
								if (CAT == 65535)
								{
									i.Accuracy = (int)ACCURACY.Correct;
								}
								else
								{
									i.Accuracy = (int)ACCURACY.Incorrect;
								}
							}
						}
					}
					level++;
				} while (DIST != 65535 & ((level < ResponseLevel) | (ResponseLevel == 0)));
			}
			// NSR is cleared whether or not UseKNN changed it.
			DalneZo.NSR = 0;
		}

		/// <summary>
		/// Counts labelled samples by CatLearn in one Context, or in all when Context is 0.
		/// Example: CatLearn 1, 3, 3 give Histogram [0, 1, 0, 2] and Total 3; with no labelled
		/// samples the result is [0] and Total 0.
		/// </summary>
		public void SurveyCatToLearn(byte Context, out int[] Histogram, out int Total)

		{
			int Maxcategory = 0;

			foreach (PATTERN i in Items)
			{
				if (((i.Context == Context) | (Context == 0)) & (i.CatLearn != 65535))
				{
					if (i.CatLearn > Maxcategory)
					{
						Maxcategory = i.CatLearn;
					}
				}
			}

			Histogram = new int[Maxcategory + 1];
			Total = 0;

			foreach (PATTERN ii in Items)
			{
				if (((ii.Context == Context) | (Context == 0)) && (ii.CatLearn != 65535))
				{
					Histogram[ii.CatLearn]++;
					Total = Total + 1;
				}
			}
		}

		/// <summary>
		/// Counts first categories from the last recognition for one Context, or all when 0, and
		/// splits labelled samples by status: columns 0 and 1 are identified correct and incorrect,
		/// 2 and 3 uncertain correct and incorrect, 4 unknown. Samples with no Category entries are
		/// skipped, and unlabelled ones get Accuracy 0 and stay out of the table.
		/// </summary>
		public void SurveyCatBestMatch(byte Context, out int[] Histogram, out int[,] AccuracyPerStatus)

		{
			int Maxcategory = 0;

			foreach (PATTERN i in Items)
			{
				if (((i.Context == Context) | (Context == 0)) & (i.CatLearn != 65535))
				{
					if (i.CatLearn > Maxcategory)
					{
						Maxcategory = i.CatLearn;
					}
				}
			}
			// The range must also cover categories held by neurons, since Category[0] can be any
			// of them: NSR is saved, CAT is read in NSR_RST_INF_CNT mode after a chain reset until
			// the masked value is 0, and NSR is then restored.
			int s = DalneZo.NSR;

			DalneZo.NSR = DalneZo.NSR_RST_INF_CNT;
			DalneZo.RESETCHAIN = 0;

			int cat;
			do
			{
                cat = DalneZo.CAT & 32767;
                if (Maxcategory < cat)
				{
                    Maxcategory = cat;
				}
			} while (cat != 0);
			DalneZo.NSR = s;

			Histogram = new int[Maxcategory + 1];
			AccuracyPerStatus = new int[Maxcategory + 1, 5];

			foreach (PATTERN ii in Items)
			{
				if (((ii.Context == Context) | (Context == 0)) && (ii.Category.Count != 0))
				{
                    // The 65535 value is skipped here so it is not used as an index.
                    if (ii.Category[0] != 65535)
					{
						Histogram[ii.Category[0]]++;
					}
                    if (ii.CatLearn == 65535)
					{
						ii.Accuracy = 0;
					}
					else
					{
						if (ii.RecoStatus == (int)STATUS.ID)
						{
							if (ii.Accuracy == (int)ACCURACY.Correct)
							{
								AccuracyPerStatus[ii.Category[0], 0]++;
							}
							if (ii.Accuracy == (int)ACCURACY.Incorrect)
							{
								AccuracyPerStatus[ii.Category[0], 1]++;
							}
						}
						if (ii.RecoStatus == (int)STATUS.UNC)
						{
							if (ii.Accuracy == (int)ACCURACY.Correct)
							{
								AccuracyPerStatus[ii.Category[0], 2]++;
							}
							if (ii.Accuracy == (int)ACCURACY.Incorrect)
							{
								AccuracyPerStatus[ii.Category[0], 3]++;
							}
						}
						if (ii.RecoStatus == (int)STATUS.UNK)
						{
							AccuracyPerStatus[ii.Category[0], 4]++;
						}
					}
				}
			}
		}

		/// <summary>
		/// Sums each column of the per-category table; TotalRecognized counts only samples whose
		/// status and accuracy fell into one of the five columns.
		/// </summary>
		public void SurveyCatBestMatch(byte Context, out int[] Histogram, out int TotalRecognized, out int Identified_Correct, out int Identified_Incorrect, out int Uncertain_Correct, out int Uncertain_Incorrect, out int Unknown_Incorrect)
		{
			int[,] AccuracyPerStatus;

			SurveyCatBestMatch(Context, out Histogram, out AccuracyPerStatus);

			TotalRecognized = 0;
			Identified_Correct = 0;
			Identified_Incorrect = 0;
			Uncertain_Correct = 0;
			Uncertain_Incorrect = 0;
			Unknown_Incorrect = 0;
			for (int i = 0; i <= AccuracyPerStatus.GetLength(0) - 1; i++)
			{
				Identified_Correct = Identified_Correct + AccuracyPerStatus[i, 0];
				Identified_Incorrect = Identified_Incorrect + AccuracyPerStatus[i, 1];
				Uncertain_Correct = Uncertain_Correct + AccuracyPerStatus[i, 2];
				Uncertain_Incorrect = Uncertain_Incorrect + AccuracyPerStatus[i, 3];
				Unknown_Incorrect = Unknown_Incorrect + AccuracyPerStatus[i, 4];
			}
			TotalRecognized = Identified_Correct + Identified_Incorrect + Uncertain_Correct + Uncertain_Incorrect + Unknown_Incorrect;
		}

		/// <summary>
		/// Tallies labelled samples in a Context by CatLearn grid sized by the largest Context and
		/// CatLearn found.
		/// </summary>
		private void SurveyInputs(out int[,] CategoryPerContext)
		{
			int MaxContext = 0;
			int MaxCategory = 0;

			foreach (PATTERN i in Items)
			{
				if (i.Context > MaxContext)
				{
					MaxContext = i.Context;
				}
				if (i.CatLearn != 65535 & i.CatLearn > MaxCategory)
				{
					MaxCategory = i.CatLearn;
				}
			}

			CategoryPerContext = new int[MaxContext + 1, MaxCategory + 1];
			foreach (PATTERN i in Items)
			{
				if (i.CatLearn != 65535)
				{
					CategoryPerContext[i.Context, i.CatLearn]++;
				}
			}
		}

		/// <summary>
		/// Same as the three-output overload, dropping the top-category table.
		/// </summary>
		private void SurveyOutputs(out int[,] RecoStatusPerContext, out int[,] AccuracyPerContext)
		{
			int[,] TopCategoryPerContext;
			SurveyOutputs(out RecoStatusPerContext, out AccuracyPerContext, out TopCategoryPerContext);
		}

		/// <summary>
		/// Counts every sample, labelled or not, by Context against RecoStatus and Accuracy, which
		/// index the columns directly, and by Context against first category. The top-category
		/// width comes from CatLearn values only, so it needs recognized categories no larger than
		/// the largest CatLearn.
		/// </summary>
		private void SurveyOutputs(out int[,] RecoStatusPerContext, out int[,] AccuracyPerContext, out int[,] TopCategoryPerContext)
		{
			int MaxContext = 0;
			int MaxCategory = 0;

			foreach (PATTERN i in Items)
			{
				if (i.Context > MaxContext)
				{
					MaxContext = i.Context;
				}
				if (i.CatLearn != 65535 & i.CatLearn > MaxCategory)
				{
					MaxCategory = i.CatLearn;
				}
			}

			RecoStatusPerContext = new int[MaxContext + 1, 3];
			AccuracyPerContext = new int[MaxContext + 1, 4];
			TopCategoryPerContext = new int[MaxContext + 1, MaxCategory + 1];

			foreach (PATTERN i in Items)
			{
				RecoStatusPerContext[i.Context, i.RecoStatus]++;
				AccuracyPerContext[i.Context, i.Accuracy]++;
                if (i.Category.Count != 0 && i.Category[0] != 65535)
				{
					TopCategoryPerContext[i.Context, i.Category[0]]++;
				}
			}
		}

		/// <summary>
		/// Like SurveyCatBestMatch's table but sized from CatLearn alone, and unlabelled samples
		/// are counted too, in column 0, 2 or 4 by status alone since they have no Accuracy.
		/// </summary>
		private void SurveyCategories(int Context, out int[,] AccuracyPerStatus)
		{
			int Maxcategory = 0;

			foreach (PATTERN i in Items)
			{
				if (((i.Context == Context) | (Context == 0)) & (i.CatLearn != 65535))
				{
					if (i.CatLearn > Maxcategory)
					{
						Maxcategory = i.CatLearn;
					}
				}
			}
			AccuracyPerStatus = new int[Maxcategory + 1, 6];

			foreach (PATTERN i in Items)
			{
				if (((i.Context == Context) | (Context == 0)) && (i.Category.Count != 0))
				{
					if (i.CatLearn != 65535)
					{
						if (i.RecoStatus == (int)STATUS.ID)
						{
							if (i.Accuracy == (int)ACCURACY.Correct)
							{
								AccuracyPerStatus[i.Category[0], 0]++;
							}
							if (i.Accuracy == (int)ACCURACY.Incorrect)
							{
								AccuracyPerStatus[i.Category[0], 1]++;
							}
						}

						if (i.RecoStatus == (int)STATUS.UNC)
						{
							if (i.Accuracy == (int)ACCURACY.Correct)
							{
								AccuracyPerStatus[i.Category[0], 2]++;
							}
							if (i.Accuracy == (int)ACCURACY.Incorrect)
							{
								AccuracyPerStatus[i.Category[0], 3]++;
							}
						}

						if (i.RecoStatus == (int)STATUS.UNK)
						{
							AccuracyPerStatus[i.Category[0], 4]++;
						}
					}

					else
					{

						if (i.RecoStatus == (int)STATUS.ID)
						{
							AccuracyPerStatus[i.Category[0], 0]++;
						}

						if (i.RecoStatus == (int)STATUS.UNC)
						{
							AccuracyPerStatus[i.Category[0], 2]++;
						}

						if (i.RecoStatus == (int)STATUS.UNK)
						{
							AccuracyPerStatus[i.Category[0], 4]++;
						}
					}
				}
			}
		}

		/// <summary>
		/// Assigns categories without CatLearn: with MAXIF 64000 and MINIF set to Minif (capped at
		/// 64000), each sample is broadcast, and if NSR reads 0 it is written with the next
		/// category number from 1. A recognized sample takes the responding category, and if DIST
		/// exceeds Minif its vector is broadcast again between a CAT write of 0 and one of that
		/// category. Existing knowledge is not cleared first.
		/// </summary>
		public void Clusterize(int Minif)
		{
            int maxIf;
            int category;
			int lastCategory = 0;
            int status;
            
            //Disable the use of knowledge, make sure to stay in learn mode
			DalneZo.NSR = 0;
			DalneZo.MAXIF = 64000;

			if (Minif > 64000)
				Minif = 64000;

			DalneZo.MINIF = Minif;

			foreach (PATTERN i in Items)
			{
				//Clear any results from previous test
				i.RecoStatus = (int)STATUS.UNK;
				i.Accuracy = (int)ACCURACY.NonApplicable;
				i.Distance.Clear();
				i.Category.Clear();
				i.NeuronID.Clear();

				DalneZo.GCR = i.Context;
				DalneZo.BroadcastVector(i.Vector);

                //Read if not know
				status = DalneZo.NSR; 
                // A nonzero NSR after the broadcast is taken as a response from existing neurons.
                if (status != 0)
                {

                    maxIf = DalneZo.DIST;
                    category = DalneZo.CAT & 32767;

                    //if max response Read again with higher minif limit for better confidence
                    if (maxIf > Minif)
                    {
                        DalneZo.CAT = 0;
                        DalneZo.BroadcastVector(i.Vector);
                        DalneZo.CAT = category;
                    }

                    i.Category.Add(category);
                    // Distance is stored as 0, not as the DIST read.
                    i.Distance.Add(0);
                    i.NeuronID.Add(DalneZo.NID);
                }
                else
                {
                    lastCategory++;
                    DalneZo.CAT = lastCategory;
                    i.Category.Add(lastCategory);
                    i.Distance.Add(0);
                    // NeuronID records NCOUNT read after the CAT write.
                    i.NeuronID.Add(DalneZo.NCOUNT);
                }


			}

		}

		/// <summary>
		/// Bisects the MINIF value between 0 and Maxif, clearing and relearning on each try, to
		/// approach QuantaNbr categories; on return QuantaNbr holds the last try's count. Too few
		/// categories moves the limit down halfway toward minif, otherwise minif rises to it and
		/// the limit goes halfway toward currentIF. Example: Maxif 1000 tries 1000, then 500 if too
		/// few. The loop ends once currentIF is at most minif + 1.
		/// </summary>
		private void QuantizeByBisection(int Maxif, ref int QuantaNbr)
		{
			int dist;
			int cat;
			int lastCategory;
			int nbrIteration = 0;
			int quantanbr = QuantaNbr;
			int maxif = Maxif;
			int minif = 0;
			int currentIF = maxif;

			DalneZo.NSR = 0;

			do
			{
				//forget all and learn
				DalneZo.FORGET = 0;
				DalneZo.MAXIF = Maxif;
				DalneZo.MINIF = maxif;

				lastCategory = 0;
				foreach (PATTERN i in Items)
				{
					//-- Clear any results from previous test
					i.RecoStatus = (int)STATUS.UNK;
					i.Accuracy = (int)ACCURACY.NonApplicable;
					i.Distance.Clear();
					i.Category.Clear();
					i.NeuronID.Clear();

					DalneZo.GCR = i.Context;
					DalneZo.BroadcastVector(i.Vector);


					//Read if known
					int readstatus = DalneZo.NSR;
					if (readstatus != 0)
					{
						dist = DalneZo.DIST;
						cat = DalneZo.CAT & 32767;

						//Read again with higher minif limit for better confidence
						if (dist > maxif)
						{
							DalneZo.CAT = 0;
							DalneZo.BroadcastVector(i.Vector);
							DalneZo.CAT = cat;
						}

						i.Category.Add(cat);
						i.Distance.Add(0);
						i.NeuronID.Add(DalneZo.NID);
					}
					else
					{
						// Once quantanbr categories exist, another unrecognized sample ends the
						// try, and lastCategory equal to quantanbr then counts as enough or too
						// many.
						if (lastCategory == quantanbr)
						{
							break;
						}
						lastCategory++;
						DalneZo.CAT = lastCategory;

						i.Category.Add(lastCategory);
						i.Distance.Add(0);
						i.NeuronID.Add(DalneZo.NCOUNT);
					}


				}

				//quantization
				if (lastCategory < quantanbr)
				{
					currentIF = maxif;
					// The shift applies after the subtraction, because >> binds more loosely than
					// -.
					maxif = currentIF - ((currentIF - minif >> 1));
				}
				else
				{
					minif = maxif;
					maxif = minif + ((currentIF - minif >> 1));
				}

				nbrIteration++;

			} while (currentIF > minif + 1);

			QuantaNbr = lastCategory;

		}

		/// <summary>
		/// Quantize Pattern (call Clusterize then set result to be evenly distanced (bisect))
		/// </summary>
		/// <param name="QuantaNbr">Target number of quanta (cluster)</param>
		public void Quantize(int QuantaNbr)
		{
            // Works in three stages: every sample is written with category 1 in NSR_RST_INF_CNT
            // mode; each is then broadcast in NSR_KNN mode to find the smallest and largest
            // distance read; then the device is cleared and the samples relearned with MAXIF and
            // MINIF from those bounds, one new category per unrecognized sample, moving MaxIf by 1
            // per retry until the count equals QuantaNbr or neither adjustment applies.
            int dist;
            int cat;
			bool Quantizing = false;
			// Set on the first increase of MaxIf and never cleared, so after that the loop only
			// raises MaxIf.
			bool Raised = false;


			//First, Load all patterns
			DalneZo.FORGET = 0;
			DalneZo.NSR = DalneZo.NSR_RST_INF_CNT;
            foreach (PATTERN i in Items)
            {
                DalneZo.NCR = i.Context;
                DalneZo.BroadcastVector(i.Vector);
                DalneZo.CAT = 1;
            }

			//Search upper and lower limit for distances
            int MaxIf = 0;
            // Starting at 65535 lets the first valid distance become the minimum; if every read is
            // 65535 the bounds stay 0 and 65535 and become -1 and 65536 below.
            int MinIf = 65535;
            DalneZo.NSR = DalneZo.NSR_KNN;
            foreach (PATTERN i in Items)
            {
                DalneZo.GCR = i.Context;
                DalneZo.BroadcastVector(i.Vector);
                
                // Only the value from the second DIST read is kept.
                dist = DalneZo.DIST;
                dist = DalneZo.DIST;
                
                if (dist != 65535)
                {
                    if (dist > MaxIf)
                    {
                        MaxIf = dist;
                    }
                    if (dist < MinIf)
                    {
                        MinIf = dist;
                    }
                }
            }

			// Both bounds move one step inward. Example: distances from 10 to 400 give MaxIf 399
			// and MinIf 11.
			MaxIf = MaxIf - 1;
			MinIf = MinIf + 1;

			DalneZo.NSR = 0;

			do
			{
				//Initialize few properties
				foreach (PATTERN i in Items)
				{
					//Clear any results from previous test
					i.RecoStatus = (int)STATUS.UNK;
					i.Accuracy = (int)ACCURACY.NonApplicable;
					i.Distance.Clear();
					i.Category.Clear();
					i.NeuronID.Clear();
				}
				// Each try clears the device and relearns from the first sample, since the
				// categories depend on the limits.
				DalneZo.FORGET = 0;
				DalneZo.MAXIF = MaxIf;
				DalneZo.MINIF = MinIf;

				int status;
				int lastCategory = 0;
				Quantizing = false;
				foreach (PATTERN i in Items)
				{
					DalneZo.GCR = i.Context;
					DalneZo.BroadcastVector(i.Vector);

					//Read if not know
					status = DalneZo.NSR; 
                    if (status != 0)
					{
						dist = DalneZo.DIST;
						cat = DalneZo.CAT & 32767;

						//Read again with higher minif limit for better confidence
						if (dist > MinIf)
						{
							DalneZo.CAT = 0;
							DalneZo.BroadcastVector(i.Vector);
							DalneZo.CAT = cat;
							dist = 0;
						}

						i.Category.Add(cat);
						i.Distance.Add(dist);
						i.NeuronID.Add(DalneZo.NID);
					}
					else
					{
						if (lastCategory == QuantaNbr)
						{
							// 65535 marks a try that needed more than QuantaNbr categories, the
							// only way lastCategory can exceed it; the break leaves later samples
							// without results for this try.
							lastCategory = 65535;
							break;
						}
						lastCategory++;
						DalneZo.CAT = lastCategory;

						i.Category.Add(lastCategory);
						i.Distance.Add(0);
						i.NeuronID.Add(DalneZo.NCOUNT);
					}


				}

				//Process
				// A lower MaxIf is not tried once MaxIf was raised, since the value below it gave too
				// many categories, nor below 1, where only equal vectors share one. A field of 65535
				// covers every distance, so MaxIf is not raised past it.
                if (lastCategory < QuantaNbr && !Raised && MaxIf > 1)
                {
                    MaxIf--;
                    // When the bounds meet, MinIf is lowered so it stays below MaxIf.
                    if (MinIf == MaxIf)
                    {
                        MinIf--;
                    }
                    Quantizing = true;
                }
                else if (lastCategory > QuantaNbr && MaxIf < 65535)
                {
                    MaxIf++;
                    Raised = true;
                    Quantizing = true;
                }
			}
			while (Quantizing);
		}
	}
}
