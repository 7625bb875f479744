using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace OblaTo.Cognisight
{
    public partial class CogniSight
    {
        /// <summary>
        /// Fills the image buffer with one byte per pixel in rows of the bitmap's width: the grey
        /// level for Monochrome, and for ColorBayer the mosaic value, red at odd row and odd column,
        /// blue at even row and even column, green elsewhere. A null bitmap leaves the buffer as it is.
        /// </summary>
        private void BitmapToBuffer(Bitmap Source, ColorSeries Series)
        {
            if (Source == null)
            {
                return;
            }
            _fwidth = Source.Width;
            _fheight = Source.Height;
            BitmapData data = Source.LockBits(new Rectangle(0, 0, _fwidth, _fheight), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            byte[] bgr = new byte[data.Stride * _fheight];
            Marshal.Copy(data.Scan0, bgr, 0, bgr.Length);
            Source.UnlockBits(data);

            _imageBuffer = new byte[_fwidth * _fheight];
            for (int y = 0; y < _fheight; y++)
            {
                for (int x = 0; x < _fwidth; x++)
                {
                    int p = y * data.Stride + x * 3;
                    if (Series != ColorSeries.ColorBayer)
                    {
                        _imageBuffer[y * _fwidth + x] = (byte)((bgr[p] + bgr[p + 1] + bgr[p + 2]) / 3);
                    }
                    else
                    {
                        // 0 blue, 1 green, 2 red in a 24-bit GDI+ pixel.
                        int channel = (y % 2 == 1 && x % 2 == 1) ? 2 : (y % 2 == 0 && x % 2 == 0) ? 0 : 1;
                        _imageBuffer[y * _fwidth + x] = bgr[p + channel];
                    }
                }
            }
        }
    }
}
