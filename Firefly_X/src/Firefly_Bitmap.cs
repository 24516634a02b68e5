using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Rhino.Geometry;

namespace Firefly_Bridge
{
    /// <summary>
    /// One pixel of a Firefly bitmap: colour, intensity V (0..1) and its previous value V0, the
    /// intensity gradient (gx, gy), the motion vector (mx, my) and, for depth images, the point in
    /// space dp.
    /// </summary>
    public struct Firefly_Pixel
    {
        public byte R, G, B, A;
        public double gx, gy, mx, my, V, V0;
        public Point3d dp;
    }

    /// <summary>
    /// The bitmap that Firefly components pass to each other. pixels[x, y] runs x from the left and
    /// y from the bottom row (y = 0) up; Wbitmap flips the rows back for display.
    /// </summary>
    public class Firefly_Bitmap
    {
        public Firefly_Pixel[,] pixels = new Firefly_Pixel[0, 0];

        private bool m_needupdate;
        private Bitmap m_wbitmap;
        private bool m_cornerwhite;
        private readonly Queue<DateTime> m_frames = new Queue<DateTime>();

        public int Rx { get { return pixels.GetLength(0); } }
        public int Ry { get { return pixels.GetLength(1); } }

        /// <summary>
        /// Set after the pixels change: Wbitmap is then rebuilt on its next use, and the change
        /// counts as a frame for FPS.
        /// </summary>
        public bool needupdate
        {
            get { return m_needupdate; }
            set
            {
                m_needupdate = value;
                if (value)
                {
                    lock (m_frames) m_frames.Enqueue(DateTime.Now);
                }
            }
        }

        /// <summary>Frames (pixel updates) in the last second.</summary>
        public int FPS
        {
            get
            {
                lock (m_frames)
                {
                    while (m_frames.Count > 0 && (DateTime.Now - m_frames.Peek()).TotalSeconds > 1.0) m_frames.Dequeue();
                    return m_frames.Count;
                }
            }
        }

        /// <summary>Whether the top-left corner of the displayed image, where the fps text goes, is bright.</summary>
        public bool IsCornerWhite
        {
            get
            {
                return Wbitmap != null && m_cornerwhite;
            }
        }

        /// <summary>The image for display and saving, 32-bit ARGB; null while the bitmap is empty.</summary>
        public Bitmap Wbitmap
        {
            get
            {
                if (Rx == 0 || Ry == 0) return null;
                if (m_wbitmap != null && !m_needupdate && m_wbitmap.Width == Rx && m_wbitmap.Height == Ry) return m_wbitmap;
                if (m_wbitmap == null || m_wbitmap.Width != Rx || m_wbitmap.Height != Ry)
                {
                    if (m_wbitmap != null) m_wbitmap.Dispose();
                    m_wbitmap = new Bitmap(Rx, Ry, PixelFormat.Format32bppArgb);
                }
                BitmapData data = m_wbitmap.LockBits(new Rectangle(0, 0, Rx, Ry), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                byte[] row = new byte[Rx * 4];
                for (int r = 0; r < Ry; r++)
                {
                    for (int x = 0; x < Rx; x++)
                    {
                        Firefly_Pixel p = pixels[x, Ry - 1 - r];
                        row[x * 4] = p.B;
                        row[x * 4 + 1] = p.G;
                        row[x * 4 + 2] = p.R;
                        row[x * 4 + 3] = p.A;
                    }
                    Marshal.Copy(row, 0, data.Scan0 + r * data.Stride, row.Length);
                }
                m_wbitmap.UnlockBits(data);
                m_needupdate = false;

                double sum = 0;
                int count = 0;
                for (int y = Ry - 1; y >= Ry - Math.Max(1, Ry / 10); y--)
                {
                    for (int x = 0; x < Math.Max(1, Rx / 4); x++)
                    {
                        sum += Luminance(pixels[x, y]);
                        count++;
                    }
                }
                m_cornerwhite = sum / count > 128;
                return m_wbitmap;
            }
        }

        private static double Luminance(Firefly_Pixel p)
        {
            return 0.3 * p.R + 0.59 * p.G + 0.11 * p.B;
        }

        /// <summary>Reallocates to rx by ry (negative sizes count as 0); the same size keeps the pixels.</summary>
        public void SetSize(int rx, int ry)
        {
            rx = Math.Max(0, rx);
            ry = Math.Max(0, ry);
            if (rx != Rx || ry != Ry) pixels = new Firefly_Pixel[rx, ry];
            needupdate = true;
        }

        /// <summary>Resamples every pixel field to rx by ry, nearest neighbour, up or down; an empty bitmap stays empty.</summary>
        public void SetResolution(int rx, int ry)
        {
            if (rx < 1 || ry < 1 || Rx == 0 || Ry == 0 || (rx == Rx && ry == Ry)) return;
            Firefly_Pixel[,] resampled = new Firefly_Pixel[rx, ry];
            for (int y = 0; y < ry; y++)
                for (int x = 0; x < rx; x++)
                    resampled[x, y] = pixels[x * Rx / rx, y * Ry / ry];
            pixels = resampled;
            needupdate = true;
        }

        public Firefly_Bitmap Clone()
        {
            Firefly_Bitmap copy = new Firefly_Bitmap();
            copy.pixels = (Firefly_Pixel[,])pixels.Clone();
            copy.needupdate = true;
            return copy;
        }

        /// <summary>Copies every pixel field into target, which takes this size first.</summary>
        public void CopyPixelsTo(ref Firefly_Bitmap target)
        {
            if (target == null)
            {
                target = Clone();
                return;
            }
            if (target.Rx != Rx || target.Ry != Ry) target.pixels = new Firefly_Pixel[Rx, Ry];
            Array.Copy(pixels, target.pixels, pixels.Length);
            target.needupdate = true;
        }

        /// <summary>Copies this bitmap's column into the same column of target (a slice for a slit-scan).</summary>
        public void CopyPixelsToColumn(ref Firefly_Bitmap target, int column)
        {
            if (target == null || column < 0 || column >= Rx || column >= target.Rx) return;
            for (int y = 0; y < Math.Min(Ry, target.Ry); y++) target.pixels[column, y] = pixels[column, y];
            target.needupdate = true;
        }

        /// <summary>Fills V with the intensity (0..1) and gx, gy with its central differences (y up).</summary>
        public void ComputeGradient()
        {
            for (int y = 0; y < Ry; y++)
                for (int x = 0; x < Rx; x++)
                    pixels[x, y].V = Luminance(pixels[x, y]) / 255.0;
            for (int y = 0; y < Ry; y++)
            {
                for (int x = 0; x < Rx; x++)
                {
                    int x0 = Math.Max(0, x - 1), x1 = Math.Min(Rx - 1, x + 1);
                    int y0 = Math.Max(0, y - 1), y1 = Math.Min(Ry - 1, y + 1);
                    pixels[x, y].gx = x1 > x0 ? (pixels[x1, y].V - pixels[x0, y].V) / (x1 - x0) : 0;
                    pixels[x, y].gy = y1 > y0 ? (pixels[x, y1].V - pixels[x, y0].V) / (y1 - y0) : 0;
                }
            }
        }

        /// <summary>
        /// Takes the video's current grid: colour, A = 255, V0 = the previous V, V = intensity, and
        /// the motion vector (mx, my).
        /// </summary>
        public void BuildFromVideo(C_talvino_media.VideoIN video)
        {
            SetSize(video.ResX, video.ResY);
            for (int i = 0; i < Ry; i++)
            {
                for (int j = 0; j < Rx; j++)
                {
                    C_talvino_media.VideoPixel vp = video.Pixels[i, j];
                    pixels[j, i].R = ClampNum(vp.R * 255 + 0.5, 0, 255);
                    pixels[j, i].G = ClampNum(vp.G * 255 + 0.5, 0, 255);
                    pixels[j, i].B = ClampNum(vp.B * 255 + 0.5, 0, 255);
                    pixels[j, i].A = 255;
                    pixels[j, i].V0 = pixels[j, i].V;
                    pixels[j, i].V = Luminance(pixels[j, i]) / 255.0;
                    pixels[j, i].mx = vp.mx;
                    pixels[j, i].my = vp.my;
                }
            }
            needupdate = true;
        }

        /// <summary>The value limited to min..max and truncated.</summary>
        public byte ClampNum(double value, byte min, byte max)
        {
            if (value < min) return min;
            if (value > max) return max;
            return (byte)value;
        }

        #region blending

        /// <summary>
        /// Blends top (the same size) over this bitmap in place: each channel becomes
        /// base*(1-a) + blend(base, top)*a with a = opacity * top alpha.
        /// </summary>
        private void Composite(Firefly_Bitmap top, double opacity, Func<double, double, double> blend)
        {
            opacity = Math.Max(0, Math.Min(1, opacity));
            for (int y = 0; y < Math.Min(Ry, top.Ry); y++)
            {
                for (int x = 0; x < Math.Min(Rx, top.Rx); x++)
                {
                    Firefly_Pixel b = pixels[x, y], t = top.pixels[x, y];
                    double a = opacity * t.A / 255.0;
                    pixels[x, y].R = Mix(b.R, t.R, a, blend);
                    pixels[x, y].G = Mix(b.G, t.G, a, blend);
                    pixels[x, y].B = Mix(b.B, t.B, a, blend);
                    pixels[x, y].A = ClampNum(a * 255 + b.A * (1 - a) + 0.5, 0, 255);
                }
            }
            needupdate = true;
        }

        private byte Mix(byte b, byte t, double a, Func<double, double, double> blend)
        {
            double bb = b / 255.0, c = blend(bb, t / 255.0);
            return ClampNum((bb * (1 - a) + c * a) * 255 + 0.5, 0, 255);
        }

        public void AlphaComposite(Firefly_Bitmap top, double opacity) { Composite(top, opacity, (b, t) => t); }
        public void MultiplyComposite(Firefly_Bitmap top, double opacity) { Composite(top, opacity, (b, t) => b * t); }
        public void ScreenComposite(Firefly_Bitmap top, double opacity) { Composite(top, opacity, (b, t) => 1 - (1 - b) * (1 - t)); }
        public void OverlayComposite(Firefly_Bitmap top, double opacity) { Composite(top, opacity, (b, t) => b < 0.5 ? 2 * b * t : 1 - 2 * (1 - b) * (1 - t)); }
        public void HardLightComposite(Firefly_Bitmap top, double opacity) { Composite(top, opacity, (b, t) => t < 0.5 ? 2 * b * t : 1 - 2 * (1 - b) * (1 - t)); }
        public void ColorDodgeComposite(Firefly_Bitmap top, double opacity) { Composite(top, opacity, (b, t) => t >= 1 ? 1 : Math.Min(1, b / (1 - t))); }
        public void ColorBurnComposite(Firefly_Bitmap top, double opacity) { Composite(top, opacity, (b, t) => t <= 0 ? 0 : 1 - Math.Min(1, (1 - b) / t)); }
        public void SoftLightComposite(Firefly_Bitmap top, double opacity) { Composite(top, opacity, (b, t) => (1 - 2 * t) * b * b + 2 * t * b); }
        public void LightenComposite(Firefly_Bitmap top, double opacity) { Composite(top, opacity, Math.Max); }
        public void DarkenComposite(Firefly_Bitmap top, double opacity) { Composite(top, opacity, Math.Min); }

        #endregion

        public override string ToString()
        {
            return "Firefly Bitmap (" + Rx + "x" + Ry + ")";
        }
    }
}

namespace Firefly_X
{
    /// <summary>The blend modes of Bitmap Layers, in menu order; the value is saved with the file.</summary>
    public enum FireFlyLayerType
    {
        Normal, Multiply, Screen, Overlay, ColorDodge, ColorBurn, SoftLight, HardLight, Lighten, Darken
    }

    /// <summary>The image file types of the snapshot sequence, as its T input numbers them.</summary>
    public enum iTypes
    {
        bmp, jpg, png, tiff, gif
    }
}

namespace talvino
{
}
