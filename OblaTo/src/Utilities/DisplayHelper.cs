/*
 * Turns raw image buffers and integer vectors into System.Drawing bitmaps and converts colors to
 * and from "#AARRGGBB" strings. An instance owns a 256-entry indexed palette that the constructor
 * fills with a repeating set of 15 colors, and that can be overwritten from a text lookup table on
 * disk or from one of two embedded tables. BufferToBitmap locks a new 24-bit bitmap and writes
 * pixels through a pointer in one of three modes (gray, Bayer-mosaic demosaicing, packed RGB),
 * repeating each source pixel as a Zoom by Zoom block. VectorToBitmap draws onto a fixed 256 by 92
 * canvas, while Plot scales a vector to fit a PictureBox and draws onto its current image.
 */
using System;
using System.Drawing.Imaging;
using System.Drawing;
using System.Reflection;
using System.IO;
using System.Windows.Forms;

namespace OblaTo.Utilities
{
    //This is a helper class to convert the buffer read from the NSK to generate an image
    public class DisplayHelper
    {
        #region Static methods
        /// <summary>
        /// Gives eight uppercase hex digits after '#', in A, R, G, B order: Color.FromArgb(255, 10,
        /// 0, 171) becomes "#FF0A00AB".
        /// </summary>
        public static string ColorToHex(Color colorValue)
        {
            string aa, rr, gg, bb, aHex, rHex, gHex, bHex;
            byte byteAux;

            byteAux = colorValue.A;
            aa = byteAux.ToString("X");
            byteAux = colorValue.R;
            rr = byteAux.ToString("X");
            byteAux = colorValue.G;
            gg = byteAux.ToString("X");
            byteAux = colorValue.B;
            bb = byteAux.ToString("X");

            // ToString("X") drops leading zeros, so 10 gives "A"; padding it to "0A" keeps each
            // channel at two digits and the string at nine characters.
            aHex = (aa.Length == 1) ? "0" + aa : aa;
            rHex = (rr.Length == 1) ? "0" + rr : rr;
            gHex = (gg.Length == 1) ? "0" + gg : gg;
            bHex = (bb.Length == 1) ? "0" + bb : bb;

            return "#" + aHex.ToUpper() + rHex.ToUpper() + gHex.ToUpper() + bHex.ToUpper();
        }

        /// <summary>
        /// Reverses ColorToHex, reading two hex digits each for A, R, G and B from a nine-character
        /// string that starts with '#'.
        /// </summary>
        public static Color HexToColor(string hexValue)
        {
            if (hexValue.StartsWith("#") && hexValue.Length == 9)
            {
                string aa, rr, gg, bb;
                int A, R, G, B;
                aa = hexValue.Substring(1, 2);
                rr = hexValue.Substring(3, 2);
                gg = hexValue.Substring(5, 2);
                bb = hexValue.Substring(7, 2);

                // A nine-character string with characters that are not hex digits, such as
                // "#GG000000", makes int.Parse throw a FormatException instead of falling back to
                // black.
                A = int.Parse(aa, System.Globalization.NumberStyles.AllowHexSpecifier);
                R = int.Parse(rr, System.Globalization.NumberStyles.AllowHexSpecifier);
                G = int.Parse(gg, System.Globalization.NumberStyles.AllowHexSpecifier);
                B = int.Parse(bb, System.Globalization.NumberStyles.AllowHexSpecifier);

                return Color.FromArgb(A, R, G, B);
            }
            else
            {
                // Any other shape returns opaque black, including a six-digit "#FF0000" and a
                // string without the leading '#'.
                return Color.Black;
            }
        }
        #endregion

        #region Fields

        //colors palette
        private ColorPalette _palette; 
        #endregion

        #region Properties
        /// <summary>
        /// The getter returns the palette object itself, so changing its Entries changes this
        /// helper's palette.
        /// </summary>
        public ColorPalette Palette
        {
            get { return _palette; }
            set { _palette = value; }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// The palette comes from an 8-bit indexed bitmap, which gives a ColorPalette with 256
        /// entries; the bitmap only serves as its source.
        /// </summary>
        public DisplayHelper()
        {
            //Filling the palette with a repeating set of 15 colors
            _palette = new Bitmap(10, 10, PixelFormat.Format8bppIndexed).Palette;
            // Entry 0 lies outside the loop below, which writes from i + 1 upward, so it is the
            // only black entry.
            _palette.Entries[0] = Color.Black;

            // i takes the values 0, 15, ..., 240 (17 passes), and the last pass writes entries 241
            // to 255, the end of the palette. Entry n from 1 upward gets color ((n - 1) mod 15) +
            // 1, so entry 16 is red again and entry 255 is color 15.
            for (int i = 0; i < 248; i += 15)
            {
                //Color 1, Red, value 255
                _palette.Entries[i + 1] = Color.FromArgb(255, 255, 0, 0);
                //Color 2, Green, value 255
                _palette.Entries[i + 2] = Color.FromArgb(255, 0, 255, 0);
                //Color 3, Blue , value 255
                _palette.Entries[i + 3] = Color.FromArgb(255, 0, 0, 255);
                //Color 4, Yellow , value 255
                _palette.Entries[i + 4] = Color.FromArgb(255, 255, 255, 0);
                //Color 5, Magenta , value 255
                _palette.Entries[i + 5] = Color.FromArgb(255, 255, 0, 255);
                //Color 6, Cyan , value 255
                _palette.Entries[i + 6] = Color.FromArgb(255, 0, 255, 255);
                //Color 7
                _palette.Entries[i + 7] = Color.FromArgb(255, 255, 127, 0);
                //Color 8
                _palette.Entries[i + 8] = Color.FromArgb(255, 255, 0, 127);
                //Color 9
                _palette.Entries[i + 9] = Color.FromArgb(255, 127, 255, 0);
                //Color 10
                _palette.Entries[i + 10] = Color.FromArgb(255, 127, 0, 255);
                //Color 11
                _palette.Entries[i + 11] = Color.FromArgb(255, 0, 127, 255);
                //Color 12
                _palette.Entries[i + 12] = Color.FromArgb(255, 0, 255, 127);
                //Color 13
                _palette.Entries[i + 13] = Color.FromArgb(255, 255, 255, 127);
                //Color 14
                _palette.Entries[i + 14] = Color.FromArgb(255, 127, 255, 127);
                //Color 15
                _palette.Entries[i + 15] = Color.FromArgb(255, 127, 127, 255);
            }
        }

        /// <summary>
        /// Reads a lookup table of 256 lines, each "r,g,b" in decimal, into palette entries 0 to
        /// 255 in order.
        /// </summary>
        public void LoadPaletteFromFile(string Filename)
        {
            if (File.Exists(Filename))
            {
                StreamReader _fileStream;

                _fileStream = new StreamReader(Filename);
                int code = 0;
                string[] lut;

                try
                {
                    for (int i = 0; i < 256; i++)
                    {
                        // A file with fewer than 256 lines makes ReadLine return null and the
                        // Split call throw; a line with fewer than three fields throws on the
                        // missing index. Entries already written stay changed, and the finally
                        // block still closes the reader.
                        lut = _fileStream.ReadLine().Split(',');
                        int a;
                        int b;
                        int c;

                        // Values outside 0 to 255 pass this conversion but make Color.FromArgb
                        // throw an ArgumentException.
                        a = Convert.ToInt16(lut[0]);
                        b = Convert.ToInt16(lut[1]);
                        c = Convert.ToInt16(lut[2]);

                        // Alpha is always 255, so every loaded entry is opaque; code always equals
                        // i.
                        _palette.Entries[code] = Color.FromArgb(255, a, b, c);

                        code++;
                    }
                }
                finally
                {
                    _fileStream.Close();
                }
            }
            else
            {
                // A missing file only shows a message box: the palette is left as it was and the
                // caller gets no exception.
                MessageBox.Show("Palette file not found");
            }
        }


        /// <summary>
        /// Loads a table in the same "r,g,b" format as LoadPaletteFromFile, but from a resource
        /// embedded in this assembly.
        /// </summary>
        public void SetGradientPalette()
        {
            Assembly clrAssembly = this.GetType().Assembly;
            // GetManifestResourceStream returns null when no resource has exactly this name, and
            // the StreamReader constructor then throws an ArgumentNullException.
            Stream clrResource = clrAssembly.GetManifestResourceStream("OblaTo.Utilities.LUTGradient.txt");

            StreamReader _fileStream = new StreamReader(clrResource);

            int code = 0;
            string[] lut;

            for (int i = 0; i < 256; i++)
            {
                lut = _fileStream.ReadLine().Split(',');
                int a;
                int b;
                int c;

                a = Convert.ToInt16(lut[0]);
                b = Convert.ToInt16(lut[1]);
                c = Convert.ToInt16(lut[2]);

                _palette.Entries[code] = Color.FromArgb(255, a, b, c);

                code++;
            }
            
            _fileStream.Close();
        }

        /// <summary>
        /// Same procedure as SetGradientPalette, reading the rainbow table resource instead.
        /// </summary>
        public void SetRainbowPalette()
        {
            Assembly clrAssembly = this.GetType().Assembly;
            Stream clrResource = clrAssembly.GetManifestResourceStream("OblaTo.Utilities.LUTRainbow.txt");

            StreamReader _fileStream = new StreamReader(clrResource);

            int code = 0;
            string[] lut;

            for (int i = 0; i < 256; i++)
            {
                lut = _fileStream.ReadLine().Split(',');
                int a;
                int b;
                int c;

                a = Convert.ToInt16(lut[0]);
                b = Convert.ToInt16(lut[1]);
                c = Convert.ToInt16(lut[2]);

                _palette.Entries[code] = Color.FromArgb(255, a, b, c);

                code++;
            }

            _fileStream.Close();
        }
        #endregion

        #region Methods
        //Convert a byte array to a bitmap of a specific ColorSeries and zoom
        public Bitmap BufferToBitmap(byte[] Buffer, ColorSeries ColorSeries, int Width, int Height, int Zoom)
        {
            // An empty buffer or a zero area yields a 1 by 1 placeholder image instead of an
            // exception from the bitmap constructor or the pixel loops.
            if (Buffer.Length == 0)
            {
                return new Bitmap(1, 1);
            }

            if(Width * Height ==0)
            {
                return new Bitmap(1,1);
            }

            //This variable is to accelerate the conversion of bytes in the buffer to a bitmap
            Bitmap ImageBmp = new Bitmap(Width * Zoom, Height * Zoom, PixelFormat.Format24bppRgb);

            // Locked for reading and writing: pixels are written through the pointer, and what is
            // not written (the Bayer border) keeps the new bitmap's black.
            BitmapData iLabData = ImageBmp.LockBits(new Rectangle(0, 0, ImageBmp.Width, ImageBmp.Height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            unsafe
            {
                byte* lpBase;
                lpBase = (((byte*)iLabData.Scan0.ToPointer()));
                int stride = iLabData.Stride;
                int loc = 0;

                byte* pPixel;
                // Monochrome reads one byte per pixel in row-major order, so the buffer needs at
                // least Width * Height bytes.
                if (ColorSeries == ColorSeries.Monochrome)
                {
                    for (int i = 0; i < Height; i++)
                    {
                        for (int j = 0; j < Width; j++)
                        {
                            loc = i * Width + j;
                            for (int k = 0; k < Zoom; k++)
                            {
                                for (int l = 0; l < Zoom; l++)
                                {
                                    // Rows are addressed through Stride because GDI+ pads each row
                                    // to a multiple of four bytes: a 5-pixel-wide 24-bit row uses
                                    // 15 bytes but occupies 16. With Width 4 and Zoom 2, source
                                    // pixel (1, 2) is loc 6 and fills output rows 2 to 3, columns
                                    // 4 to 5.
                                    pPixel = lpBase + (i * Zoom + k) * iLabData.Stride + (j * Zoom + l) * 3;
                                    *pPixel = Buffer[loc];
                                    *(pPixel + 1) = Buffer[loc];
                                    *(pPixel + 2) = Buffer[loc];
                                }
                            }
                        }
                    }
                }

                // Bayer mode treats the buffer as one raw sample per pixel and rebuilds each
                // interior pixel's missing channels from its neighbours.
                if (ColorSeries == ColorSeries.ColorBayer)
                {
                    int R = 0, G = 0, B = 0;
                    int checkerboardR = 1;
                    int checkerboardC = 1;

                    #region Loop through the buffer
                    // The pattern phase starts at 1,1 for pixel (1,1), and every row starts on the
                    // same column phase.
                    for (int i = 1; i < Height - 1; i++)//rows
                    {
                        checkerboardC = 1;
                        for (int j = 1; j < Width - 1; j++)//columns
                        {
                            // Because i and j stay between 1 and Height - 2 or Width - 2, the
                            // neighbour reads at loc ± 1 and loc ± Width stay inside the Width *
                            // Height samples.
                            loc = i * Width + j;

                            #region Mix the bayer pattern RrBb
                            // checkerboardR is 1 on odd rows and checkerboardC is 1 on odd
                            // columns, so (odd row, odd column) takes red from its own sample,
                            // (even, even) takes blue from its own sample, and the two mixed cases
                            // take green from their own sample. For pixel (1, 1), R is its sample,
                            // B the mean of the four diagonal samples and G the mean of the four
                            // edge neighbours.
                            if (checkerboardR == 0)
                            {
                                if (checkerboardC == 1)
                                {//R
                                    //--B--
                                    //RrbbR
                                    //--B--
                                    R = (Buffer[loc - Width] + Buffer[loc + Width]) / 2;
                                    // Integer division truncates, so samples 10 and 13 average to
                                    // 11; the sums stay well inside int and every average fits in
                                    // a byte.
                                    B = (Buffer[loc - 1] + Buffer[loc + 1]) / 2;
                                    G = Buffer[loc];
                                }
                                else
                                {//r
                                    //bBBb
                                    //RrrR
                                    //bBBb
                                    R = (Buffer[loc - 1 - Width] + Buffer[loc + 1 - Width] + Buffer[loc - 1 + Width] + Buffer[loc + 1 + Width]) / 4;
                                    B = Buffer[loc];
                                    G = (Buffer[loc - Width] + Buffer[loc - 1] + Buffer[loc + 1] + Buffer[loc + Width]) / 4;
                                }
                            }
                            else
                            {
                                if (checkerboardC == 1)
                                {//b
                                    //RrrR
                                    //bBBb
                                    //RrrR
                                    R = Buffer[loc];
                                    B = (Buffer[loc - 1 - Width] + Buffer[loc + 1 - Width] + Buffer[loc - 1 + Width] + Buffer[loc + 1 + Width]) / 4;
                                    G = (Buffer[loc - Width] + Buffer[loc - 1] + Buffer[loc + 1] + Buffer[loc + Width]) / 4;
                                }
                                else
                                {//B
                                    //--r--
                                    //bRRb
                                    //--r--
                                    R = (Buffer[loc - 1] + Buffer[loc + 1]) / 2;
                                    B = (Buffer[loc - Width] + Buffer[loc + Width]) / 2;
                                    G = Buffer[loc];
                                }
                            }
                            #endregion
                            //This is to map one byte to many bytes if the zoom factor is bigger than 1
                            for (int k = 0; k < Zoom; k++)
                            {
                                for (int l = 0; l < Zoom; l++)
                                {
                                    // Written as B, G, R because 24-bit pixels are stored in that
                                    // order; each channel is at most 255, so the byte casts lose
                                    // nothing.
                                    pPixel = lpBase + (i * Zoom + k) * iLabData.Stride + (j * Zoom + l) * 3;
                                    *pPixel = (byte)B;
                                    *(pPixel + 1) = (byte)G;
                                    *(pPixel + 2) = (byte)R;
                                }
                            }

                            // The column phase flips after every pixel and is reset to 1 at the
                            // start of each row.
                            if (checkerboardC == 0)
                                checkerboardC = 1;
                            else
                                checkerboardC = 0;

                        }//end width

                        // The row phase flips once per row, so rows 1, 3, 5 ... share one phase
                        // and rows 2, 4, 6 ... the other.
                        if (checkerboardR == 0)
                            checkerboardR = 1;
                        else
                            checkerboardR = 0;


                    }//end 
                    #endregion
                }

                // Reads three bytes per pixel starting at (i*Width+j)*3, so the buffer holds
                // Width*Height*3 bytes. The first byte goes to blue, because 24-bit GDI+ pixels
                // are stored as BGR.
                if (ColorSeries == ColorSeries.ColorRGB)
                {
                    for (int i = 0; i < Height; i++)
                    {
                        for (int j = 0; j < Width; j++)
                        {
                            // For Width 4, pixel (1, 2) reads bytes 18, 19 and 20.
                            loc = (i * Width + j) * 3;

                            for (int k = 0; k < Zoom; k++)
                            {
                                for (int l = 0; l < Zoom; l++)
                                {
                                    pPixel = lpBase + (i * Zoom + k) * iLabData.Stride + (j * Zoom + l) * 3;
                                    *pPixel = Buffer[loc];
                                    *(pPixel + 1) = Buffer[loc + 1];
                                    *(pPixel + 2) = Buffer[loc + 2];
                                }
                            }
                        }
                    }
                }
            }
            
            // The bitmap must be unlocked before it is returned or drawn; the pointer taken from
            // Scan0 is only valid while the bits are locked.
            ImageBmp.UnlockBits(iLabData);
            return ImageBmp;
        }//end BufferToBitmap

        /// <summary>
        /// Draws on a fixed 256 by 92 canvas with index i as the x coordinate and each value
        /// divided by 3 as its height above the bottom edge; an empty vector returns the canvas all
        /// black.
        /// </summary>
        public Bitmap VectorToBitmap(int[] Vector, PlotStyle Style)
        {
            int w = 256;
            int h = 92;

            Bitmap TmpImage = new Bitmap(w, h, PixelFormat.Format24bppRgb);

            if (Vector.Length == 0)
                return TmpImage;

            Graphics Graph = Graphics.FromImage(TmpImage);
            SolidBrush Br = new SolidBrush(Color.Yellow);

            Pen P = new Pen(Color.Yellow);

            if (Style == PlotStyle.Histogram)
            {
                for (int i = 0; i < Vector.Length; i++)
                {
                    // Each bar runs from h - value / 3 down to h; with integer division, 255 gives
                    // 85 pixels, from y = 7 to the bottom.
                    Graph.DrawLine(P, i, h - Vector[i] / 3, i, h);
                }
            }
            else
            {
                int prevX, prevY, newX, newY;
                // The line starts at the first point, so the first segment is that point alone.
                prevX = 0;
                // Starting at the first point makes the first DrawLine a zero-length segment, so
                // the curve begins at index 0 without a jump from the corner.
                prevY = h - Vector[0] / 3;
                newX = 0;
                newY = 0;

                for (int i = 0; i < Vector.Length; i++)
                {
                    newX = i;
                    newY = h - Vector[i] / 3;

                    Graph.DrawLine(P, prevX, prevY, newX, newY);

                    prevX = newX;
                    prevY = newY;
                }
            }
            // The Graphics and drawing objects are disposed here, while the bitmap itself goes to
            // the caller.
            Graph.Dispose();
            Br.Dispose();
            P.Dispose();
            return TmpImage;
        }
        
        /// <summary>
        /// Widens the bytes into ints so both overloads share one drawing routine; byte 255 becomes
        /// a 85-pixel bar.
        /// </summary>
        public Bitmap VectorToBitmap(byte[] Vector, PlotStyle Style)
        {
            int[] buffer = new int[Vector.Length];
            for (int i = 0; i < Vector.Length; i++)
            {
                buffer[i] = Vector[i];
            }
            return VectorToBitmap(buffer, Style);
        }
        
        
        /// <summary>
        /// Unlike VectorToBitmap, scales the vector to the PictureBox: x spreads the n values
        /// across its width and y maps the largest value to its height.
        /// </summary>
        public void Plot(int[] Vector, PictureBox Pict, System.Drawing.Color Color, PlotStyle Style)
        {
            if (Vector.Length == 0)
                return;

            int w = Pict.Width;
            int h = Pict.Height;

            // Drawing goes onto the control's current image, so successive calls overlay earlier
            // plots; a new bitmap sized to the control is made only when there is none.
            Bitmap TmpImage = (Bitmap)Pict.Image;
            if (TmpImage == null)
                TmpImage = new Bitmap(w, h);

            Graphics Graph = Graphics.FromImage(TmpImage);

            int n = Vector.Length;
            // max starts at 0, so a vector with no positive value leaves max at 0 and takes the
            // early return.
            int max = 0;
            for (int i = 0; i < Vector.Length; i++ )
            {
                if (Vector[i] > max)
                    max = Vector[i];
            }
            if (max == 0)
            {
                // Returns without assigning the image, so nothing changes on screen when there is
                // no positive value.
                Graph.Dispose();
                return;
            }

            // With a 200 by 100 control, 256 values and a maximum of 50, sx is about 0.78 and sy
            // is 2, so a value of 25 has its top at y = 100 - 50 = 50.
            float sx = (float)w / n;
            float sy = (float)h / max;
                 

            SolidBrush Br = new SolidBrush(Color);
            Pen P = new Pen(Color);

            if (Style == PlotStyle.Histogram)
            {
                for (int i = 0; i < n; i++)
                {
                    int x = (int)(i * sx);
                    int y = h - (int)(Vector[i] * sy);
                    // Each bar is sx wide and value * sy tall, with its top at y so its base rests
                    // on the bottom edge.
                    Graph.FillRectangle(Br, x, y, sx, Vector[i] * sy);

                    // The pen is switched to gray dash-dot for the grid line at each bar's left
                    // edge; it stays gray, which affects only this branch since the line branch
                    // below never runs in the same call.
                    P.Color = System.Drawing.Color.Gray;
                    P.DashStyle = System.Drawing.Drawing2D.DashStyle.DashDot;
                    Graph.DrawLine(P, x, 0, x, h);

                    // Value labels are drawn only when bars are wider than 5 pixels, placed just
                    // inside each bar's top-left corner.
                    if (sx > 5)
                    {
                        using (Font font = new Font("Arial", 6))
                        using (SolidBrush black = new SolidBrush(System.Drawing.Color.Black))
                            Graph.DrawString(Vector[i].ToString(), font, black, x + 1, y + 1);
                    }
                }
            }
            else
            {
                int prevX, prevY, newX, newY;
                // As in VectorToBitmap, the curve starts at the first point.
                prevX = 0;
                // As in VectorToBitmap, x values are truncated to whole pixels, so several close
                // points can share a column when sx is below 1.
                prevY = h - (int)(Vector[0] * sy);
                newX = 0;
                newY = 0;

                for (int i = 0; i < n; i++)
                {
                    newX = (int)(i * sx);
                    newY = h - (int)(Vector[i] * sy);

                    Graph.DrawLine(P, prevX, prevY, newX, newY);

                    prevX = newX;
                    prevY = newY;
                }
            }
            Graph.Dispose();
            Br.Dispose();
            P.Dispose();
            // Assigning the image shows the result; when the control had no image this is the
            // bitmap created above.
            Pict.Image = TmpImage;
        }

        /// <summary>
        /// Widens the bytes into ints and reuses the int overload, which does the scaling and
        /// drawing.
        /// </summary>
        public void Plot(byte[] Vector, PictureBox Pict, System.Drawing.Color Color, PlotStyle Style)
        {
            if (Vector.Length == 0)
                return;

            int[] buffer = new int[Vector.Length];
            for (int i = 0; i < Vector.Length; i++)
            {
                buffer[i] = Vector[i];
            }
            Plot(buffer, Pict, Color, Style);
        }



        #endregion
    }
}//end namespace
