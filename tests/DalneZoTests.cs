/*
 * Exercises the DalneZo neuron network on the simulation platform. Taught builds a two-neuron
 * network. The first test queries it through recognition, neuron reads and a survey. The second
 * test saves it to a knowledge file and loads it into a fresh instance.
 */
using System.IO;
using OblaTo;
using OblaTo.Dalnezo;
using Xunit;

namespace Tests
{
    public class DalneZoTests
    {
        /// <summary>
        /// Each broadcast followed by a CAT write commits that vector as a neuron of the category.
        /// The result holds two neurons, both with the maximum field of 100.
        /// </summary>
        internal static DalneZo Taught()
        {
            DalneZo dz = new DalneZo(Platforms.Simulation);
            dz.MAXIF = 100;
            dz.BroadcastVector(new byte[] { 10, 20, 30 }); dz.CAT = 1;
            dz.BroadcastVector(new byte[] { 200, 200, 200 }); dz.CAT = 2;
            return dz;
        }

        [Fact]
        public void LearnsRecognisesReadsAndSurveysNeurons()
        {
            DalneZo dz = Taught();
            Assert.Equal(2, dz.NCOUNT);

            // This vector differs from the first neuron by 2 in one component and lies far from
            // the second, so it is identified as category 1 at distance 2.
            dz.BroadcastVector(new byte[] { 12, 20, 30 });
            Assert.Equal(DalneZo.NSR_IDENTIFIED, dz.NSR);
            Assert.Equal(2, dz.DIST);
            Assert.Equal(1, dz.CAT);

            byte context; int aif, minif, category; byte[] vector;
            dz.ReadNeuron(1, out context, out aif, out minif, out category, out vector);
            // Neuron indexes start at 0, and components past the three taught ones read as 0.
            Assert.Equal(new byte[] { 200, 200, 200, 0 }, new[] { vector[0], vector[1], vector[2], vector[3] });
            Assert.Equal(2, category);
            Assert.Equal(100, aif);

            byte[] contexts; int[] aifs, minifs, categories; byte[,] vectors;
            dz.ReadNeurons(out contexts, out aifs, out minifs, out categories, out vectors);
            Assert.Equal(new[] { 1, 2 }, categories);
            Assert.Equal(20, vectors[0, 1]);

            int[,] survey;
            dz.SurveyNeurons(out survey);
            Assert.Equal(1, survey[1, 1]);
            Assert.Equal(1, survey[1, 2]);

            dz.ClearNeurons();
            Assert.Equal(0, dz.NCOUNT);
            Assert.Equal(100, dz.MAXIF);
        }

        [Fact]
        public void KnowledgeFileRoundTrip()
        {
            DalneZo dz = Taught();
            string file = Path.Combine(Path.GetTempPath(), "dalnezo-test.knf");
            dz.SaveNeurons(file);
            // Two neurons make a 528-byte file, 264 bytes each.
            Assert.Equal(2 * 264, new FileInfo(file).Length);

            DalneZo other = new DalneZo(Platforms.Simulation);
            other.LoadNeurons(file);
            Assert.Equal(2, other.NCOUNT);
            other.BroadcastVector(new byte[] { 199, 200, 200 });
            Assert.Equal(1, other.DIST);
            Assert.Equal(2, other.CAT);
        }
    }
}
