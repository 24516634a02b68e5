using System;

namespace C_talvino_media
{
    /// <summary>
    /// One cell of VideoIN's processed grid: links to its neighbours (up is the next row), its
    /// normalised position, its colour (0..1) and its motion since the previous frame (mx, my in
    /// fractions of the image width and height).
    /// </summary>
    public class VideoPixel
    {
        public VideoPixel left;
        public VideoPixel right;
        public VideoPixel up;
        public VideoPixel down;
        public double nx;
        public double ny;
        public double R;
        public double G;
        public double B;
        public double mx;
        public double my;
    }

    public class VideoCaptureDevice
    {
        public string Name { get; set; }
        public int CamId { get; set; }
    }

    public partial class VideoIN
    {
        private unsafe C_video_state State
        {
            get { return TheVideoMan == null ? null : Module1.VideoState(TheVideoMan); }
        }

        public bool IsVideoCapturing
        {
            get { C_video_state s = State; return s != null && s.Source != null; }
        }

        public int RawResX
        {
            get { C_video_state s = State; return s != null && s.Source != null ? s.Source.Width : 0; }
        }

        public int RawResY
        {
            get { C_video_state s = State; return s != null && s.Source != null ? s.Source.Height : 0; }
        }

        /// <summary>
        /// A frame has come that UpdateFrame has not taken yet.
        /// </summary>
        public bool NeedUpdate
        {
            get { C_video_state s = State; return s != null && s.Source != null && s.CurrentFrame != s.LastFrame; }
        }

        /// <summary>
        /// Starts a file at the processed resolution _rx by _ry, where 0 keeps the file's own
        /// size. A file that cannot be read leaves nothing playing and returns false.
        /// </summary>
        public unsafe bool StartVideoFile(string _path, int _rx, int _ry)
        {
            if (TheVideoMan == null) return false;
            if (!Module1.StartFile(TheVideoMan, _path))
            {
                Module1.StopVideo(TheVideoMan);
                return false;
            }
            SetResolution(_rx, _ry);
            return true;
        }

        public void Pause()
        {
            C_video_state s = State;
            if (s != null) s.Clock.Stop();
        }

        public void Play()
        {
            C_video_state s = State;
            if (s != null && s.Source != null) s.Clock.Start();
        }

        /// <summary>
        /// Takes the current frame into Pixels: each cell is the mean colour of the raw pixels it
        /// covers, row 0 at the bottom. With _motion, each cell also gets the normal flow
        /// -(V - V0) * grad V / (|grad V|^2 + e) of its intensity V against the previous frame.
        /// </summary>
        public unsafe void UpdateFrame(bool _motion)
        {
            C_video_state s = State;
            if (s == null || s.Source == null) return;
            int frame = s.CurrentFrame;
            byte[] raw = s.Source.GetFrame(frame);
            s.LastFrame = frame;
            int rawx = s.Source.Width, rawy = s.Source.Height;
            C_motionbuffers* mb = (C_motionbuffers*)TheVideoMan;
            int rx = mb->rx > 0 ? mb->rx : rawx;
            int ry = mb->ry > 0 ? mb->ry : rawy;
            SetVideoDataResolution(rx, ry);

            double[,] v = new double[ry, rx];
            for (int i = 0; i < ry; i++)
            {
                int r0 = (ry - 1 - i) * rawy / ry, r1 = Math.Max(r0 + 1, (ry - i) * rawy / ry);
                for (int j = 0; j < rx; j++)
                {
                    int c0 = j * rawx / rx, c1 = Math.Max(c0 + 1, (j + 1) * rawx / rx);
                    double r = 0, g = 0, b = 0;
                    for (int y = r0; y < r1; y++)
                    {
                        for (int x = c0; x < c1; x++)
                        {
                            int k = (y * rawx + x) * 3;
                            r += raw[k];
                            g += raw[k + 1];
                            b += raw[k + 2];
                        }
                    }
                    double n = 255.0 * (r1 - r0) * (c1 - c0);
                    VideoPixel p = Pixels[i, j];
                    p.R = r / n;
                    p.G = g / n;
                    p.B = b / n;
                    v[i, j] = 0.3 * p.R + 0.59 * p.G + 0.11 * p.B;
                }
            }

            double[,] v0 = s.PreviousV;
            for (int i = 0; i < ry; i++)
            {
                for (int j = 0; j < rx; j++)
                {
                    VideoPixel p = Pixels[i, j];
                    p.mx = 0;
                    p.my = 0;
                    if (!_motion || v0 == null) continue;
                    int j0 = Math.Max(0, j - 1), j1 = Math.Min(rx - 1, j + 1);
                    int i0 = Math.Max(0, i - 1), i1 = Math.Min(ry - 1, i + 1);
                    double gx = j1 > j0 ? (v[i, j1] - v[i, j0]) / (j1 - j0) : 0;
                    double gy = i1 > i0 ? (v[i1, j] - v[i0, j]) / (i1 - i0) : 0;
                    double dv = v[i, j] - v0[i, j];
                    double k = -dv / (gx * gx + gy * gy + 0.01);
                    p.mx = k * gx / rx;
                    p.my = k * gy / ry;
                }
            }
            s.PreviousV = v;
            _RawPixelsNeedUpdate = true;
        }

        /// <summary>
        /// Copies the last frame taken into RawPixels[row, column, R/G/B], rows from the top.
        /// </summary>
        private void UpdateRawPixels()
        {
            C_video_state s = State;
            if (!_RawPixelsNeedUpdate || s == null || s.Source == null || s.LastFrame < 0) return;
            int rawx = s.Source.Width, rawy = s.Source.Height;
            SetVideoDataRawResolution(rawx, rawy);
            byte[] raw = s.Source.GetFrame(s.LastFrame);
            for (int i = 0; i < rawy; i++)
                for (int j = 0; j < rawx; j++)
                    for (int c = 0; c < 3; c++)
                        _RawPixels[i, j, c] = raw[(i * rawx + j) * 3 + c];
            _RawPixelsNeedUpdate = false;
        }
    }
}

namespace C_talvino_media.MediaIO
{
    /// <summary>
    /// The library's shared video player.
    /// </summary>
    public static class VideoIn
    {
        public static bool StartVideoFile(string _path)
        {
            return VideoIN.TheVideoIN.StartVideoFile(_path, 0, 0);
        }
    }
}
