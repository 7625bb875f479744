/*
 * Checks CogniSight on the simulation platform with small synthetic bitmaps. It covers sizing and
 * moving the region of interest, learning and recognising it, searching the region of search and
 * clustering hits into spots, object maps, saving and loading projects and object lists, code
 * books, and Bayer pixels. Halves splits a 40 × 20 image at x 20. With 2 × 2 blocks of uniform
 * grey, a 4 × 4 region gives four equal components, so each asserted distance is four times a grey
 * difference.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using OblaTo;
using OblaTo.Cognisight;
using OblaTo.Dalnezo;
using Xunit;

namespace Tests
{
    public class CogniSightTests
    {
        // 40 x 20: grey 50 on the left half, grey 200 on the right.
        internal static Bitmap Halves()
        {
            Bitmap bmp = new Bitmap(40, 20);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.FillRectangle(new SolidBrush(Color.FromArgb(50, 50, 50)), 0, 0, 20, 20);
                g.FillRectangle(new SolidBrush(Color.FromArgb(200, 200, 200)), 20, 0, 20, 20);
            }
            return bmp;
        }

        // A 4 x 4 region of 2 x 2 blocks, searched in steps of 4; the left half learned as 1.
        internal static CogniSight Sight(bool learnRight)
        {
            CogniSight cs = new CogniSight(Platforms.Simulation);
            cs.Bitmap = Halves();
            cs.SizeROI_and_Blocks(4, 4, 2, 2);
            cs.DalneZo.MAXIF = 50;
            cs.MoveROI(2, 2);
            // At (2,2) the region lies inside the grey 50 half; at (30,2) it lies inside the grey
            // 200 half.
            cs.LearnROI(1);
            if (learnRight)
            {
                cs.MoveROI(30, 2);
                cs.LearnROI(2);
            }
            // With steps of 4, a 4 × 4 region fits at x 0 to 36 and y 0 to 16, which gives 10 by 5
            // = 50 positions.
            cs.SetROS(0, 0, 40, 20);
            cs.ROSSTEPX = 4;
            cs.ROSSTEPY = 4;
            return cs;
        }

        [Fact]
        public void LearnsAndRecognisesRegionsOfAnImage()
        {
            CogniSight cs = Sight(true);
            Assert.Equal(new[] { 4, 4, 2, 2 }, new[] { cs.ROIWIDTH, cs.ROIHEIGHT, cs.BWIDTH, cs.BHEIGHT });
            Assert.Equal(2, cs.DalneZo.NCOUNT);

            byte[] pixels;
            // x 18 and 19 lie on the 50 half; x 20 and 21 lie on the 200 half.
            cs.ReadPixels(18, 0, 4, 1, out pixels);
            Assert.Equal(new byte[] { 50, 50, 200, 200 }, pixels);

            cs.MoveROI(24, 12);
            int distance, category;
            // The region at (24,12) covers only grey 200, so it matches category 2's neuron
            // exactly.
            cs.RecognizeROI(out distance, out category);
            Assert.Equal(0, distance);
            Assert.Equal(2, category);
            byte[] vector;
            cs.ReadFeatVector(out vector);
            Assert.Equal(new byte[] { 200, 200, 200, 200 }, vector);
            // Neuron 0 is category 1's, and each of its components is 50.
            cs.ReadModel(0, out vector);
            Assert.Equal(50, vector[3]);

            cs.MoveROI(2, 2);
            cs.LearnROI(0);                          // the eraser degenerates both neurons
            cs.MoveROI(30, 2);
            cs.LearnROI(0);
            cs.MoveROI(24, 12);
            List<int> distances = new List<int>(), categories = new List<int>(), ids = new List<int>();
            cs.DalneZo.NSR = DalneZo.NSR_KNN;
            cs.RecognizeROI(ref distances, ref categories, ref ids);
            Assert.Equal(new[] { 2, 1 }, categories.ToArray());
            // Category 1's neuron differs by 150 on each of four components: 4 × 150 = 600.
            Assert.Equal(new[] { 0, 600 }, distances.ToArray());
        }

        [Fact]
        public void RegionSizingKeepsTheGridOnceNeuronsExist()
        {
            CogniSight cs = new CogniSight(Platforms.Simulation);
            cs.Bitmap = Halves();
            int w, h;
            cs.SizeROI(340, 220, out w, out h);
            // The height 220 becomes 204 = 12 × 17. With 340 / 17 = 20 block columns, that gives
            // 20 × 12 = 240 components.
            Assert.Equal(new[] { 340, 204, 17, 17 }, new[] { w, h, cs.BWIDTH, cs.BHEIGHT });
            cs.ROIFEAT = (int)FET.SubSampleBayer;   // even blocks, still at most 256 of them
            cs.SizeROI(340, 220, out w, out h);
            // 324 / 18 = 18 columns by 216 / 18 = 12 rows, or 216 components.
            Assert.Equal(new[] { 324, 216, 18, 18 }, new[] { w, h, cs.BWIDTH, cs.BHEIGHT });
            cs.ROIFEAT = (int)FET.SubSampleBW;

            cs.SizeROI_and_Blocks(4, 4, 2, 2);
            cs.MoveROI(0, 0);
            cs.LearnROI(1);
            cs.SizeROI(9, 9, out w, out h);
            // Once a neuron exists, the 9 × 9 request gives 8 × 8 with 4 × 4 blocks. That is still
            // 2 × 2 = 4 components, matching the learned vector.
            Assert.Equal(new[] { 8, 8, 4, 4 }, new[] { w, h, cs.BWIDTH, cs.BHEIGHT });
            // 35 + 8 exceeds the width of 40, and 18 + 8 exceeds the height of 20. Both moves fail
            // and leave the region at x 0.
            Assert.Throws<System.Exception>(() => cs.MoveROI(35, 0));
            Assert.Throws<System.Exception>(() => cs.MoveROI(10, 18));
            Assert.Equal(0, cs.ROILEFT);
        }

        [Fact]
        public void RegionRegistersKeepTheirRules()
        {
            CogniSight cs = new CogniSight(Platforms.Simulation);
            cs.Bitmap = new Bitmap(340, 220);
            cs.SizeROI_and_Blocks(40, 40, 4, 4);
            cs.ROIINIT = 0;
            cs.MoveROI(0, 0);
            byte[] vector;
            cs.ReadFeatVector(out vector);
            // 187 = 17 × 11, which is 340 / 20 by 220 / 20. The next step confirms that the blocks
            // are 20 × 20.
            Assert.Equal(17 * 11, vector.Length);
            cs.ROIWIDTH = 20;                        // as wide and high as a block: one component
            cs.ROIHEIGHT = 20;
            cs.ReadFeatVector(out vector);
            Assert.Single(vector);

            cs.SizeROI_and_Blocks(340, 220, 17, 11);
            cs.ROIFEAT = (int)FET.SpiralBW;           // a spiral needs a centre pixel
            Assert.Equal(new[] { 339, 219 }, new[] { cs.ROIWIDTH, cs.ROIHEIGHT });
            cs.ROIFEAT = (int)FET.SubSampleBW;
            // Returning to subsampling keeps the odd 339 × 219 size.
            Assert.Equal(new[] { 339, 219 }, new[] { cs.ROIWIDTH, cs.ROIHEIGHT });

            cs.Bitmap = Halves();
            cs.SizeROI_and_Blocks(4, 4, 2, 2);
            cs.ROIFEAT = (int)FET.SpiralBW;
            cs.MoveROI(37, 17);
            cs.ReadFeatVector(out vector);
            cs.ROIFEAT = (int)FET.CompositeBW;        // one mean per row of 3, then per column
            cs.ReadFeatVector(out vector);
            // Six values, three row means and three column means, fit a 3 × 3 region. At (37,17)
            // such a region lies wholly on the 200 half.
            Assert.Equal(new byte[] { 200, 200, 200, 200, 200, 200 }, vector);
            cs.ROIFEAT = (int)FET.SubSampleBW;
            cs.SizeROI_and_Blocks(4, 4, 2, 2);

            // A 4 × 4 region fits in this 4 × 4 search area only at (36,16), so LearnROS commits
            // one neuron.
            cs.SetROS(36, 16, 4, 4);                 // room for the region at one position
            cs.LearnROS(1);
            Assert.Equal(1, cs.DalneZo.NCOUNT);

            cs.MoveROI(26, 8);
            cs.LearnROI(2, 4, false);
            // LearnROI with these arguments leaves the region where MoveROI put it.
            Assert.Equal(new[] { 26, 8 }, new[] { cs.ROILEFT, cs.ROITOP });

            cs.MoveROI(2, 2);
            cs.LearnROI(1);
            cs.LearnROI(0);                          // the eraser degenerates the neuron of 1
            int category;
            cs.RecognizeROI(out category);
            // The degenerated neuron still answers with category 1.
            Assert.Equal(1, category);
        }

        [Fact]
        public void SearchModesPickTheHits()
        {
            CogniSight cs = Sight(false);
            cs.SearchROS(SearchFor.Known);
            // x 0 to 16 and y 0 to 16 in steps of 4 give 5 × 5 = 25 positions on the 50 half.
            Assert.Equal(25, cs.VObjects.Count);   // up to x 16 and y 16, where the region still fits
            Assert.All(cs.VObjects, o => Assert.True(o.X < 20 && o.Category == 1 && o.Distance == 0));

            cs.SearchROS(SearchFor.Unknown);
            Assert.Equal(25, cs.VObjects.Count);
            // These are the other 25 of the 50 positions, at x 20 to 36, on the half no neuron
            // learned.
            Assert.All(cs.VObjects, o => Assert.True(o.X > 20 && o.Category == 0 && o.Distance == 65535));
            cs.SearchROS(SearchFor.Unknown, true, 100);
            // Clustering with 100 merges the 25 unknown hits into one spot.
            Assert.Single(cs.VObjects);            // category 0 hits make a spot too

            cs.SearchROS(SearchFor.Kown_Identified);
            Assert.Equal(25, cs.VObjects.Count);
            cs.SearchROS(SearchFor.Kown_Undertain);
            // All 25 known hits count as identified, and none as uncertain.
            Assert.Empty(cs.VObjects);

            cs.RSR = (int)SearchFor.Known;
            cs.SearchROS(true);
            // 50 is every position of the 10 by 5 grid.
            Assert.Equal(50, cs.VObjects.Count);
        }

        [Fact]
        public void SearchClustersHitsIntoSpotsAndMapsThem()
        {
            CogniSight cs = Sight(true);
            cs.SearchROS(SearchFor.Known, true, 100);
            // One spot per half, the left half first.
            Assert.Equal(2, cs.VObjects.Count);
            Assert.Equal(new[] { 1, 2 }, new[] { cs.VObjects[0].Category, cs.VObjects[1].Category });

            int index;
            cs.GetClosestVObject(30, 10, out index);
            Assert.Equal(2, cs.VObjects[index].Category);
            cs.Bitmap = new Bitmap(600, 20);
            // x 500 on a 600-wide image; 65535 stands for no index.
            cs.GetClosestVObject(500, 10, out index);   // no object in that 256-pixel tile
            Assert.Equal(65535, index);
            // Restores the two-halves image for the searches that follow.
            cs.Bitmap = Halves();

            cs.SearchROS(SearchFor.Known);
            Bitmap map = cs.ReadObjectMap(Transforms.CategoryMap);
            Assert.Equal(new Size(11, 6), map.Size);
            // Map column 0 lies on the left half and gets palette entry 1; column 8 lies on the
            // right half and gets entry 2.
            Assert.Equal(map.Palette.Entries[1].ToArgb(), map.GetPixel(0, 0).ToArgb());
            Assert.Equal(map.Palette.Entries[2].ToArgb(), map.GetPixel(8, 0).ToArgb());

            cs.ClusterizeVObjects(5, 100, ClusteringMethod.using_RBF);
            Assert.Equal(2, cs.VObjects.Count);
        }

        [Fact]
        public void ProjectAndObjectFilesRoundTrip()
        {
            CogniSight cs = Sight(true);
            cs.SearchROS(SearchFor.Known);
            string dir = Path.Combine(Path.GetTempPath(), "cognisight-test");
            // Path.Combine with one argument returns it as is, so the project is written to dir +
            // ".csp", beside the folder named dir.
            cs.SaveProject(Path.Combine(dir + ".csp"));
            cs.SaveVObjects(Path.Combine(dir, "objects.xml"));

            CogniSight other = new CogniSight(Platforms.Simulation);
            other.Bitmap = Halves();
            other.LoadProject(dir + ".csp");
            // The region, block and step settings come back from the file together with both
            // neurons.
            Assert.Equal(new[] { 4, 4, 2, 2, 4 }, new[] { other.ROIWIDTH, other.ROIHEIGHT, other.BWIDTH, other.BHEIGHT, other.ROSSTEPX });
            Assert.Equal(2, other.DalneZo.NCOUNT);
            other.MoveROI(8, 8);
            int category;
            other.RecognizeROI(out category);
            // (8,8) lies on the 50 half, which was learned as category 1.
            Assert.Equal(1, category);

            other.LoadVObjects(Path.Combine(dir, "objects.xml"));
            Assert.Equal(50, other.VObjects.Count);
            Assert.Equal(cs.VObjects[35].X, other.VObjects[35].X);
            Assert.Equal(cs.VObjects[35].Category, other.VObjects[35].Category);

            byte[] cut = new byte[20];                 // a project file cut inside its settings
            System.Array.Copy(File.ReadAllBytes(dir + ".csp"), cut, cut.Length);
            File.WriteAllBytes(dir + "-cut.csp", cut);
            // A 20-byte file must let LoadProject end within 10 seconds without throwing, because
            // Wait rethrows any exception from the task.
            Assert.True(System.Threading.Tasks.Task.Run(() => other.LoadProject(dir + "-cut.csp")).Wait(10000));
        }

        [Fact]
        public void CodeBookLearnsEachNewPatchAndCodeImageRebuildsIt()
        {
            CogniSight cs = new CogniSight(Platforms.Simulation);
            cs.Bitmap = Halves();
            cs.SizeROI_and_Blocks(4, 4, 2, 2);
            cs.SetROS(0, 0, 40, 20);
            cs.ROSSTEPX = 4;
            cs.ROSSTEPY = 4;
            cs.DalneZo.MAXIF = 10;
            // The 50 and 200 patches lie 4 × 150 = 600 apart, far beyond MAXIF 10, so each half
            // becomes its own neuron. Average gives each neuron its patch's mean as its category.
            cs.BuildCodeBook(CatAllocationMode.Average, false);
            Assert.Equal(2, cs.DalneZo.NCOUNT);
            cs.MoveROI(24, 0);
            int category;
            cs.RecognizeROI(out category);
            Assert.Equal(200, category);   // the patch's mean brightness

            long error;
            // Every patch is uniform and equals its code, so rebuilding from the components leaves
            // an error of 0.
            Bitmap code = cs.BuildCodeImage(false, out error);
            Assert.Equal(0, error);
            Assert.Equal(new Size(40, 20), code.Size);
            Assert.Equal(50, code.GetPixel(0, 0).R);
            Assert.Equal(50, code.GetPixel(3, 3).R);   // every pixel of a block takes its component
            Assert.Equal(200, code.GetPixel(20, 0).R);
        }

        [Fact]
        public void CodeBookWithoutUncertaintyCountsOnWithItsOwnNumbers()
        {
            // Strips of grey 0, 100, 50 and 250, one region wide each.
            Bitmap bmp = new Bitmap(16, 4);
            int[] greys = { 0, 100, 50, 250 };
            for (int x = 0; x < 16; x++)
                for (int y = 0; y < 4; y++)
                    bmp.SetPixel(x, y, Color.FromArgb(greys[x / 4], greys[x / 4], greys[x / 4]));
            CogniSight cs = new CogniSight(Platforms.Simulation);
            cs.Bitmap = bmp;
            cs.SizeROI_and_Blocks(4, 4, 2, 2);
            cs.SetROS(0, 0, 16, 4);
            cs.ROSSTEPX = 4;
            cs.ROSSTEPY = 4;
            cs.DalneZo.MAXIF = 300;
            // Over four components, the 50 strip lies 200 from both the 0 strip and the 100 strip,
            // within MAXIF 300. The 250 strip lies 600 from the 100 strip.
            cs.BuildCodeBook(CatAllocationMode.Increment, true);
            cs.MoveROI(12, 0);
            int category;
            cs.RecognizeROI(out category);
            Assert.Equal(3, category);
        }

        [Fact]
        public void BayerBufferKeepsOneColourPerPixel()
        {
            CogniSight cs = new CogniSight(Platforms.Simulation);
            cs.ROIFEAT = (int)FET.SubSampleBayer;
            Bitmap bmp = new Bitmap(4, 4);
            for (int y = 0; y < 4; y++)
                for (int x = 0; x < 4; x++)
                    bmp.SetPixel(x, y, Color.FromArgb(10, 20, 30));
            cs.Bitmap = bmp;
            byte[] pixels;
            cs.ReadPixels(0, 0, 2, 2, out pixels);
            // (0,0) has even row and column, so it keeps blue 30. (1,0) and (0,1) keep green 20.
            // (1,1) has odd row and column, so it keeps red 10.
            Assert.Equal(new byte[] { 30, 20, 20, 10 }, pixels);
        }
    }
}
