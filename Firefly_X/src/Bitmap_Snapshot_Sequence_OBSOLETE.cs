/*
 * Copies the incoming Firefly bitmap on every solve and, once Start_Sequence is set, saves a run
 * of numbered image files spaced by a time interval. A sequence keeps its state across solves in
 * m_start, in_process, start_time, cnt and auto_enum. Each solve checks the time since the run
 * began and saves at most one file when the next slot is due. Timing therefore depends on the
 * component being solved again and again. BitmapSnapshot and the output both expose the last
 * captured frame.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Firefly_Bridge;
using Grasshopper.Kernel.Types;

namespace Firefly_X
{
    public class Bitmap_Snapshot_Sequence_OBSOLETE : GH_Component
    {
        /// <summary>
        /// Working copy of the input, reused across solves by copying pixels into it.
        /// </summary>
        Firefly_Bitmap theBitmap = new Firefly_Bitmap();
        /// <summary>
        /// Last captured frame. It stays null until the first snapshot is taken.
        /// </summary>
        Firefly_Bitmap StillImage;
        /// <summary>
        /// Zero-padded suffixes, one per snapshot index, built when a sequence starts.
        /// </summary>
        private List<string> auto_enum = new List<string>();
        /// <summary>
        /// Request flag, set through Start_Sequence. It is cleared when a sequence finishes.
        /// </summary>
        bool m_start;
        /// <summary>
        /// True while a sequence is running, so a further start request cannot restart it midway.
        /// </summary>
        bool in_process;
        /// <summary>
        /// Environment.TickCount in milliseconds, taken when the current sequence began.
        /// </summary>
        long start_time = Environment.TickCount;
        /// <summary>
        /// One-based index of the next snapshot. Snapshot cnt is due at timeInt * cnt milliseconds.
        /// </summary>
        int cnt = 1;
        /// <summary>
        /// Image type index. It is clamped in SolveInstance and read later by SaveBitmap.
        /// </summary>
        int m_type = 2;
        /// <summary>
        /// System.Drawing copy of the working bitmap, rebuilt on each solve. This is the image
        /// written to disk.
        /// </summary>
        public Bitmap bmpin;

        public Bitmap_Snapshot_Sequence_OBSOLETE()
            : base("Snapshot Sequence", "Sequence", "Create a sequence of image snapshots", "Firefly", "Vision")
        {
        }
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Bitmap To Modify", "B", "Firefly Bitmap To Modify", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Number of Snapshots to Record", "N", "Number of snapshots in the sequence", GH_ParamAccess.item, 10);
            pManager.AddIntegerParameter("Time Interval (milliseconds) Between Recordings", "I", "Time interval (milliseconds) to wait between recordings", GH_ParamAccess.item, 1000);
            pManager.AddTextParameter("File Directory", "D", "File Directory to Save Firefly Bitmap", GH_ParamAccess.item);
            pManager.AddTextParameter("File Name", "F", "File Name.  Note: This component will automatically enumerate the files in the sequence " +
                "(eg. filename_001.jpg, filename_002.jpg, etc)", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Image Type", "T", "Image Type:\n[0] = .bmp\n[1] = .jpg\n[2] = .png\n[3] = .tif\n[4] = .gif\n", GH_ParamAccess.item, 2);
        }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Firefly Bitmap", "B", "Firefly Bitmap", GH_ParamAccess.item);
        }
        public override void CreateAttributes()
        {
            m_attributes = new Snapshot_Sequence_Attributes_OBSOLETE(this);
        }
        /// <summary>
        /// Picks the format from the current m_type. A failed save is reported as a runtime error
        /// instead of being thrown.
        /// </summary>
        public void SaveBitmap(Bitmap bmp, String filename)
        {
            try
            {
                System.Drawing.Imaging.ImageFormat ForWrite = GetImageFormat(m_type);
                bmp.Save(filename, ForWrite);
            }
            catch (Exception ex)
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message.ToString());
            }
        }
        /// <summary>
        /// Any value other than bmp, jpg, png or tiff falls through to GIF.
        /// </summary>
        private static System.Drawing.Imaging.ImageFormat GetImageFormat(int bmp_type)
        {
            if (bmp_type == (int)iTypes.bmp)
                return System.Drawing.Imaging.ImageFormat.Bmp;
            else if (bmp_type == (int)iTypes.jpg)
                return System.Drawing.Imaging.ImageFormat.Jpeg;
            else if (bmp_type == (int)iTypes.png)
                return System.Drawing.Imaging.ImageFormat.Png;
            else if (bmp_type == (int)iTypes.tiff)
                return System.Drawing.Imaging.ImageFormat.Tiff;
            else
                return System.Drawing.Imaging.ImageFormat.Gif;
        }

        /// <summary>
        /// Setting this true only requests a sequence. The next solve starts it.
        /// </summary>
        public bool Start_Sequence
        {
            get { return m_start; }
            set { m_start = value; }
        }
        public bool Is_Processing
        {
            get { return in_process; }
            set { in_process = value; }
        }
        /// <summary>
        /// Returns null until at least one snapshot has been captured.
        /// </summary>
        public Bitmap BitmapSnapshot
        {
            get
            {
                if (StillImage == null) return null;
                return StillImage.Wbitmap;
            }
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_ObjectWrapper GHBitmap = new GH_ObjectWrapper();
            int numSnaps = 0;
            int timeInt = 0;
            string FilePath = "";
            string FileName = "";

            // All six inputs must be read, or the solve does nothing and sets no output.
            if (DA.GetData(0, ref GHBitmap) && DA.GetData(1, ref numSnaps) && DA.GetData(2, ref timeInt) &&
                DA.GetData(3, ref FilePath) && DA.GetData(4, ref FileName) && DA.GetData(5, ref m_type))
            {
                // Keeps the type inside the iTypes range from bmp to gif, so an out-of-range value
                // picks the nearest end.
                if (m_type < (int)iTypes.bmp)
                {
                    m_type = (int)iTypes.bmp;
                }
                else if (m_type > (int)iTypes.gif)
                {
                    m_type = (int)iTypes.gif;
                }

                // The minimum is 10 ms between snapshots, with at least one snapshot.
                if (timeInt < 10) { timeInt = 10; } 
                if (numSnaps < 1) { numSnaps = 1; }

                try
                {
                    // If the input is not a Firefly_Bitmap, the error is reported and the previous
                    // working bitmap stays in use.
                    Firefly_Bitmap theImagINBitMap = (Firefly_Bitmap)GHBitmap.Value;

                    if (this.theBitmap == null)
                        this.theBitmap = theImagINBitMap.Clone();
                    else
                        theImagINBitMap.CopyPixelsTo(ref this.theBitmap);

                    // The old copy is disposed before it is replaced, so its GDI resources are
                    // released on each solve.
                    if (bmpin != null) bmpin.Dispose();
                    bmpin = new Bitmap(theBitmap.Wbitmap);
                    theBitmap.needupdate = true;

                }
                catch (InvalidCastException ex)
                {
                    this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message.ToString());
                }

                // This runs only on a new request while no run is active. It rebuilds the suffixes
                // and restarts the clock.
                if (m_start && !in_process)
                {
                    in_process = true;
                    auto_enum.Clear();

                    for (int i = 0; i < numSnaps; i++)
                    {
                        // The padding width follows numSnaps. For N = 25 the suffixes are "_00" to
                        // "_24"; for N = 5 they are "_0" to "_4".
                        if (numSnaps < 10)
                            auto_enum.Add(String.Format("_{0:0}", i));
                        else if (numSnaps >= 10 && numSnaps < 100)
                            auto_enum.Add(String.Format("_{0:00}", i));
                        else if (numSnaps >= 100 && numSnaps < 1000)
                            auto_enum.Add(String.Format("_{0:000}", i));
                        else if (numSnaps >= 1000 && numSnaps < 10000)
                            auto_enum.Add(String.Format("_{0:0000}", i));
                        else
                            auto_enum.Add(String.Format("_{0:00000}", i));
                    }
                    start_time = Environment.TickCount;
                    cnt = 1;
                }

                if (in_process)
                {
                    long time_elapsed = (Environment.TickCount - start_time);

                    // With I = 1000, snapshot 3 is due once 3000 ms have passed. The first
                    // snapshot waits one full interval, and a late solve still takes only one.
                    if (time_elapsed >= (timeInt * cnt))
                    {
                        // bmpin is null until an input has been read successfully, so no frame is
                        // captured before then.
                        if (bmpin != null)
                        {
                            if (StillImage == null)
                                StillImage = theBitmap.Clone();
                            else
                                theBitmap.CopyPixelsTo(ref StillImage);

                            // Adds a trailing separator so the name can be concatenated directly.
                            FilePath = FilePath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) ? FilePath : (FilePath + System.IO.Path.DirectorySeparatorChar.ToString());
                            // The file extension follows the same clamped m_type as the format
                            // used for saving.
                            string res = ".bmp";
                            if (m_type == (int)iTypes.jpg)
                                res = ".jpg";
                            else if (m_type == (int)iTypes.png)
                                res = ".png";
                            else if (m_type == (int)iTypes.tiff)
                                res = ".tif";
                            else if (m_type == (int)iTypes.gif)
                                res = ".gif";

                            // If the name is empty, nothing is written, but cnt still advances
                            // below.
                            if (FilePath.Length > 0 && FileName.Length > 0)
                            {
                                // For example, D "frames", F "shot", N = 25, cnt = 3 and type png
                                // give "frames\shot_02.png".
                                String FullFileDir = FilePath + FileName + auto_enum[cnt - 1] + res;
                                SaveBitmap(this.bmpin, FullFileDir);
                            }
                        }
                        cnt++;
                    }

                    // After the last snapshot, all run state is reset so a new Start_Sequence can
                    // begin another run.
                    if (cnt > numSnaps)
                    {
                        in_process = false;
                        cnt = 1;
                        m_start = false;
                    }
                }

                // Outputs the last captured frame once one exists; otherwise outputs the live
                // copy.
                if (StillImage != null)
                    DA.SetData(0, StillImage);
                else
                    DA.SetData(0, this.theBitmap);
            }
        }

        public override Guid ComponentGuid { get { return new Guid("{21d7a9cd-b312-4c89-867a-1e35080ed463}"); } }
        public override GH_Exposure Exposure { get { return GH_Exposure.hidden; } }
        protected override System.Drawing.Bitmap Icon { get { return Properties.Resources.Icon_Snapshot_Sequence; } }
    }
}
