/*
 * Checks CogniPat on the simulation platform: learning from labelled items, recognition in
 * best-match and KNN modes, the learning logs and curve, the category surveys, clustering, loading
 * items straight into neurons, and quantization. Each test builds its own CogniPat, usually
 * through Taught or Pattern. The asserted distances agree with a sum of absolute differences over
 * the vector components.
 */
using OblaTo;
using OblaTo.Cognipat;
using Xunit;

namespace Tests
{
    public class CogniPatTests
    {
        /// <summary>
        /// Builds an item holding the given vector and category to learn. Items built with 65535
        /// are the ones LoadToNeuronsCommitsTheLabelledItemsOnly shows are not committed.
        /// </summary>
        static CogniPat.PATTERN Pattern(int category, params byte[] vector)
        {
            CogniPat.PATTERN p = new CogniPat.PATTERN();
            p.Vector = vector;
            p.VecLength = vector.Length;
            p.CatLearn = category;
            return p;
        }

        /// <summary>
        /// Three two-component items of categories 1 to 3, far enough apart that each gets its own
        /// neuron, as the NCOUNT of 3 asserts.
        /// </summary>
        static CogniPat Taught()
        {
            CogniPat cp = new CogniPat(Platforms.Simulation);
            cp.Items.Add(Pattern(1, 10, 10));
            cp.Items.Add(Pattern(2, 100, 100));
            cp.Items.Add(Pattern(3, 200, 200));
            cp.Learn(true, true, true);
            return cp;
        }

        [Fact]
        public void LearnsRecognisesAndSurveys()
        {
            CogniPat cp = Taught();
            Assert.Equal(3, cp.DalneZo.NCOUNT);
            Assert.Equal(3, cp.LearningCurve.Count);
            // Six entries are three items per pass over two passes.
            Assert.Equal(6, cp.LearningDetails.Count);   // a second pass commits nothing and ends
            Assert.Equal(2, cp.LearningDetails[1].newNeuronID);
            // 180 equals the difference from (100,100) to the first item (10,10): 90 + 90.
            Assert.Equal(180, cp.LearningDetails[1].newAIF);
            System.Windows.Forms.PictureBox box = new System.Windows.Forms.PictureBox { Width = 30, Height = 32 };
            cp.PlotLearningCurve(box, System.Drawing.Color.Red);
            Assert.Equal(System.Drawing.Color.Red.ToArgb(), ((System.Drawing.Bitmap)box.Image).GetPixel(10, 21).ToArgb());
            // The curve is emptied, and LearningDetails grows by one pass of three items, to 9.
            cp.Learn(false, false, true);                // the knowledge is there: nothing new to log
            Assert.Empty(cp.LearningCurve);
            Assert.Equal(9, cp.LearningDetails.Count);

            cp.Items.Add(Pattern(1, 5, 5));
            // Item 3, (5,5), lies 10 from (10,10), that is 5 + 5, and farther from the other
            // neurons. It is therefore identified as category 1, which matches its CatLearn of 1,
            // so the result is Correct.
            cp.Recognize(1, false);
            CogniPat.PATTERN test = cp.Items[3];
            Assert.Equal((int)CogniPat.STATUS.ID, test.RecoStatus);
            Assert.Equal(new[] { 1 }, test.Category.ToArray());
            Assert.Equal(new[] { 10 }, test.Distance.ToArray());
            Assert.Equal((int)CogniPat.ACCURACY.Correct, test.Accuracy);

            int[] histogram; int total;
            cp.SurveyCatToLearn(0, out histogram, out total);
            // Indexed by category 0 to 3: category 1 appears twice (items 0 and 3), and categories
            // 2 and 3 once each, for a total of 4.
            Assert.Equal(new[] { 0, 2, 1, 1 }, histogram);
            Assert.Equal(4, total);

            int recognized, idCorrect, idIncorrect, uncCorrect, uncIncorrect, unknown;
            cp.SurveyCatBestMatch(0, out histogram, out recognized, out idCorrect, out idIncorrect, out uncCorrect, out uncIncorrect, out unknown);
            Assert.Equal(new[] { 0, 2, 1, 1 }, histogram);
            Assert.Equal(4, idCorrect);
            Assert.Equal(4, recognized);
        }

        [Fact]
        public void KnnRecognitionReadsEveryNeuronInDistanceOrder()
        {
            CogniPat cp = Taught();
            cp.Items.Clear();
            cp.Items.Add(Pattern(1, 110, 110));
            cp.Recognize(0, true);
            // (110,110) lies 20 from (100,100), 180 from (200,200) and 200 from (10,10). The
            // closest neuron, category 2, differs from CatLearn 1, so the result is Incorrect.
            Assert.Equal(new[] { 2, 3, 1 }, cp.Items[0].Category.ToArray());
            Assert.Equal(new[] { 20, 180, 200 }, cp.Items[0].Distance.ToArray());
            Assert.Equal((int)CogniPat.ACCURACY.Incorrect, cp.Items[0].Accuracy);
        }

        [Fact]
        public void LoadToNeuronsCommitsTheLabelledItemsOnly()
        {
            CogniPat cp = new CogniPat(Platforms.Simulation);
            cp.Items.Add(Pattern(4, 1, 2, 3));
            cp.Items.Add(Pattern(65535, 9, 9, 9));
            cp.Items[0].Context = 2;
            // Only item 0, of category 4, becomes a neuron, and its three components read back
            // unchanged.
            cp.LoadToNeurons();
            Assert.Equal(1, cp.DalneZo.NCOUNT);
            byte[] vector;
            cp.DalneZo.ReadNeuron(0, 3, out vector);
            Assert.Equal(new byte[] { 1, 2, 3 }, vector);
            cp.Recognize(1, false);
            Assert.Equal(new[] { 4 }, cp.Items[0].Category.ToArray());
        }

        [Fact]
        public void ClusterizeGivesNewCategoriesToWhatIsNotRecognised()
        {
            CogniPat cp = new CogniPat(Platforms.Simulation);
            cp.Items.Add(Pattern(65535, 10));
            cp.Items.Add(Pattern(65535, 12));
            // 10 and 12 lie 2 apart, within 5, so both take category 1 and share one neuron.
            cp.Clusterize(5);
            Assert.Equal(1, cp.Items[0].Category[0]);
            Assert.Equal(1, cp.Items[1].Category[0]);
            Assert.Equal(1, cp.DalneZo.NCOUNT);
        }

        [Fact]
        public void DegeneratedNeuronsCountForTheirCategory()
        {
            CogniPat cp = new CogniPat(Platforms.Simulation);
            cp.Items.Add(Pattern(1, 10, 10));
            cp.Items.Add(Pattern(2, 11, 10));
            // The two vectors lie only 1 apart although their categories differ.
            cp.Learn(true, false);                       // both neurons degenerate: 0x8001, 0x8002
            cp.Items.Clear();
            cp.Items.Add(Pattern(1, 9, 10));
            // (9,10) lies 1 from the first neuron and 2 from the second, so category 1 wins even
            // though both neurons are degenerated.
            cp.Recognize(1, false);
            Assert.Equal(new[] { 1 }, cp.Items[0].Category.ToArray());
            Assert.Equal((int)CogniPat.ACCURACY.Correct, cp.Items[0].Accuracy);

            int[] histogram; int[,] table;
            cp.SurveyCatBestMatch(0, out histogram, out table);
            // Index 1 counts the single item given category 1; the histogram covers categories 0
            // to 2.
            Assert.Equal(new[] { 0, 1, 0 }, histogram);
        }

        [Fact]
        public void QuantizeSpreadsTheItemsOverTheQuanta()
        {
            CogniPat cp = new CogniPat(Platforms.Simulation);
            foreach (byte value in new byte[] { 10, 12, 50, 53, 100, 104 })
            {
                cp.Items.Add(Pattern(65535, value));
                cp.Items[cp.Items.Count - 1].Context = 2;
            }
            cp.Quantize(3);
            Assert.All(cp.Items, item => Assert.Single(item.Category));
            // The six values form three close pairs, and each pair shares one quantum in rising
            // order.
            Assert.Equal(new[] { 1, 1, 2, 2, 3, 3 }, cp.Items.ConvertAll(item => item.Category[0]).ToArray());

            Assert.Equal(new[] { 1, 1, 1, 2, 2 }, Quantized(3, 119, 105, 95, 26, 12));   // one limit gives 2, the next 4
            Assert.Equal(new[] { 1, 2, 3 }, Quantized(4, 96, 103, 7));                    // fewer items than quanta
        }

        static int[] Quantized(int quanta, params byte[] values)
        {
            CogniPat cp = new CogniPat(Platforms.Simulation);
            foreach (byte value in values) cp.Items.Add(Pattern(65535, value));
            // Wait(20000) turns a Quantize that runs past 20 seconds into a failed assertion
            // instead of a hung test. If Quantize throws, Wait rethrows the exception.
            Assert.True(System.Threading.Tasks.Task.Run(() => cp.Quantize(quanta)).Wait(20000));
            return cp.Items.ConvertAll(item => item.Category[0]).ToArray();
        }
    }
}
