/*
 * Checks DisplayHelper's conversions of byte buffers, palettes, colours and plots into images,
 * CogniSight's image reads, and the KnowledgeDisplay panel bound to a taught DalneZo. Each test
 * builds its inputs in memory or in the temp folder. It then reads pixels or grid cells back and
 * compares them with values worked out from those inputs.
 */
using System.Drawing;
using System.Windows.Forms;
using OblaTo;
using OblaTo.Cognisight;
using OblaTo.Dalnezo;
using OblaTo.Utilities;
using Xunit;

namespace Tests
{
    public class DisplayTests
    {
        [Fact]
        public void BufferImagesCarryTheBuffersValues()
        {
            DisplayHelper display = new DisplayHelper();
            // With the last argument at 2, the 2 x 2 buffer becomes a 4 x 4 image with each value
            // filling a 2 x 2 block. Pixel (3, 1) maps back to column 1, row 0, value 200, and (2,
            // 2) to column 1, row 1, value 40.
            Bitmap mono = display.BufferToBitmap(new byte[] { 10, 200, 30, 40 }, ColorSeries.Monochrome, 2, 2, 2);
            Assert.Equal(new Size(4, 4), mono.Size);
            Assert.Equal(Color.FromArgb(200, 200, 200), mono.GetPixel(3, 1));
            Assert.Equal(Color.FromArgb(40, 40, 40), mono.GetPixel(2, 2));

            // RGB buffers hold three bytes per pixel in blue, green, red order, so bytes 1, 2, 3
            // give the colour (3, 2, 1).
            Bitmap rgb = display.BufferToBitmap(new byte[] { 1, 2, 3, 4, 5, 6 }, ColorSeries.ColorRGB, 2, 1, 1);
            Assert.Equal(Color.FromArgb(3, 2, 1), rgb.GetPixel(0, 0));
            Assert.Equal(Color.FromArgb(6, 5, 4), rgb.GetPixel(1, 0));

            // A 5 x 4 mosaic: red 200 at odd rows and columns, blue 100 at even ones, green 50.
            // Its odd number of inner columns must not shift the next row's colours.
            byte[] bayer = new byte[20];
            for (int y = 0; y < 4; y++)
                for (int x = 0; x < 5; x++)
                    bayer[y * 5 + x] = (byte)(y % 2 == 1 && x % 2 == 1 ? 200 : y % 2 == 0 && x % 2 == 0 ? 100 : 50);
            Bitmap colour = display.BufferToBitmap(bayer, ColorSeries.ColorBayer, 5, 4, 1);
            // Pixel (1, 1) sits on a red site and (2, 2) on a blue one, yet both come out as red
            // 200, green 50, blue 100.
            Assert.Equal(Color.FromArgb(200, 50, 100), colour.GetPixel(1, 1));
            Assert.Equal(Color.FromArgb(200, 50, 100), colour.GetPixel(2, 2));
            Assert.Equal(Color.FromArgb(0, 0, 0), colour.GetPixel(0, 0));   // the border is left black
        }

        [Fact]
        public void PalettesAndColoursLoad()
        {
            DisplayHelper display = new DisplayHelper();
            // A new DisplayHelper starts with a palette whose entry 16 is pure red.
            Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), display.Palette.Entries[16].ToArgb());
            display.SetGradientPalette();
            Assert.Equal(256, display.Palette.Entries.Length);
            Assert.Equal(Color.FromArgb(128, 128, 128).ToArgb(), display.Palette.Entries[128].ToArgb());
            display.SetRainbowPalette();
            Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), display.Palette.Entries[0].ToArgb());
            Assert.NotEqual(display.Palette.Entries[0], display.Palette.Entries[255]);
            Assert.Equal(256, OblaTo.Properties.Resources.LUTGradient.Trim().Split('\n').Length);
            Assert.Equal(256, OblaTo.Properties.Resources.LUTRainbow.Trim().Split('\n').Length);

            // ColorToHex writes alpha, red, green and blue as two hex digits each: 10 is 0A and
            // 128 is 80.
            Assert.Equal("#FF0A80FF", DisplayHelper.ColorToHex(Color.FromArgb(10, 128, 255)));
            Assert.Equal(Color.FromArgb(10, 128, 255).ToArgb(), DisplayHelper.HexToColor("#FF0A80FF").ToArgb());
            // Text without the leading # and the alpha digits comes back as black.
            Assert.Equal(Color.Black, DisplayHelper.HexToColor("0A80FF"));

            string lut = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "palette-test.txt");
            // Every one of the 256 lines holds 1,2,3, so any entry, here 200, must read (1, 2, 3).
            System.IO.File.WriteAllText(lut, string.Concat(System.Linq.Enumerable.Repeat("1,2,3\n", 256)));
            display.LoadPaletteFromFile(lut);
            Assert.Equal(Color.FromArgb(1, 2, 3).ToArgb(), display.Palette.Entries[200].ToArgb());

            PictureBox box = new PictureBox { Width = 40, Height = 20 };
            // In the 40 x 20 box, the bar of the larger value covers x = 25 near the top in red.
            display.Plot(new[] { 1, 2 }, box, Color.Red, PlotStyle.Histogram);
            Color bar = ((Bitmap)box.Image).GetPixel(25, 5);
            Assert.True(bar.R > 200 && bar.G == 0 && bar.B == 0);

            // Rows 62 and 91 of column 0 are yellow and row 61 is not, which places the edge of
            // the bar for 90 between rows 61 and 62.
            Bitmap plot = display.VectorToBitmap(new byte[] { 90, 0 }, PlotStyle.Histogram);
            Assert.Equal(Color.Yellow.ToArgb(), plot.GetPixel(0, 91).ToArgb());
            Assert.Equal(Color.Yellow.ToArgb(), plot.GetPixel(0, 62).ToArgb());
            Assert.NotEqual(Color.Yellow.ToArgb(), plot.GetPixel(0, 61).ToArgb());
        }

        [Fact]
        public void CogniSightImagesCarryPixels()
        {
            // The image from CogniSightTests.Sight is 40 x 20. It is dark (50) at column 19 and
            // bright (200) at columns 20 and 30, as the region read over columns 18 to 21 shows.
            CogniSight cs = CogniSightTests.Sight(true);
            Bitmap image = cs.ReadImageBuffer();
            Assert.Equal(new Size(40, 20), image.Size);
            Assert.Equal(Color.FromArgb(200, 200, 200), image.GetPixel(30, 5));
            Bitmap region;
            cs.ReadPixels(18, 0, 4, 2, out region);
            Assert.Equal(Color.FromArgb(50, 50, 50), region.GetPixel(1, 1));
            Assert.Equal(Color.FromArgb(200, 200, 200), region.GetPixel(2, 1));
            cs.MoveROI(20, 0);
            Bitmap features;
            // With the region moved to column 20, the feature image is 6 x 6 and its corner pixel
            // is bright.
            cs.ReadFeatVector(out features, 3);
            Assert.Equal(new Size(6, 6), features.Size);
            Assert.Equal(Color.FromArgb(200, 200, 200), features.GetPixel(5, 5));
            Bitmap model;
            cs.ReadModel(0, out model, 1);
            Assert.Equal(Color.FromArgb(50, 50, 50), model.GetPixel(1, 1));
        }

        [Fact]
        public void KnowledgePanelShowsEachNeuronsCategoryAndField()
        {
            DalneZo dz = DalneZoTests.Taught();
            dz.MINIF = 150;
            dz.BroadcastVector(new byte[] { 100, 20, 30 }); dz.CAT = 3;   // 90 from neuron 1: both degenerate
            KnowledgeDisplay panel = new KnowledgeDisplay { CM = dz };
            panel.UpdatePanel();
            DataGridView view = (DataGridView)Ui.Field(panel, "KnView");
            // Rows.Count includes the grid's blank new-row line, so three neurons give four rows.
            Assert.Equal(3, view.Rows.Count - 1);
            DataGridViewRow first = view.Rows[0], last = view.Rows[2];
            Assert.Equal(new object[] { "1", "1", "150", CheckState.Checked, "1", "150" },
                new[] { first.Cells[0].Value, first.Cells[2].Value, first.Cells[3].Value, first.Cells[4].Value, first.Cells[5].Value, first.Cells[6].Value });
            Assert.Equal(new object[] { "3", "150", CheckState.Checked }, new[] { last.Cells[2].Value, last.Cells[3].Value, last.Cells[4].Value });
            // The second neuron leaves column 4 empty, while the first and third are checked
            // there.
            Assert.Null(view.Rows[1].Cells[4].Value);

            int reported = -1;
            panel.NewKnowledge += (s, e) => reported = e.neurons;
            string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "panel-test.knf");
            // The old file is removed so that the load below reads only what tsSave writes.
            System.IO.File.Delete(file);
            Ui.Answer(panel, "saveFD", file);
            Ui.Click(panel, "tsSave");
            // tsNew empties the network and reports 0 neurons through NewKnowledge; tsLoad then
            // brings back the three saved ones.
            Ui.Click(panel, "tsNew");
            Assert.Equal(0, reported);
            Assert.Equal(0, dz.NCOUNT);
            Ui.Answer(panel, "openFD", file);
            Ui.Click(panel, "tsLoad");
            Assert.Equal(3, reported);
            Assert.Equal(3, view.Rows.Count - 1);

            ((ToolStripTextBox)Ui.Field(panel, "txMaxif")).Text = "300";
            Ui.Call(panel, "btSet_Click", null, null);
            Assert.Equal(300, dz.MAXIF);
        }
    }
}
