/*
 * Records a set number of frames of a Firefly bitmap into numbered image files, one every fixed
 * number of milliseconds. Each solve copies the input into theBitmap and a fresh GDI copy, bmpin.
 * A run starts on a false-to-true change of the Start input, or when the canvas tab sets
 * Start_Sequence. During a run, each solve compares the time since the run began with interval
 * times the next frame number and writes at most one frame. Frames are only taken when the
 * component solves again, so solves must keep coming for the run to finish. The file also holds an
 * older copy of the tab attributes, bound to Bitmap_Snapshot_Sequence_OBSOLETE.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Grasshopper.Kernel;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Parameters.Hints;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;
using System.Drawing;
using System.Drawing.Imaging;
using Firefly_Bridge;

namespace Firefly_X
{
    public class Bitmap_Snapshot_Sequence : GH_Component
    {
        /// <summary>
        /// Holds the last recorded frame; once set, it is the output.
        /// </summary>
        private Firefly_Bitmap StillImage;
        /// <summary>
        /// The flag behind Start_Sequence. It is set by a click on the tab or a rising Start input
        /// and cleared when the last frame is done.
        /// </summary>
        private bool m_start = false;
        /// <summary>
        /// True from the setup of a run until every frame has been counted. It is exposed as
        /// Is_Processing for the tab label.
        /// </summary>
        private bool in_process = false;

        private Firefly_Bitmap theBitmap = new Firefly_Bitmap();
        /// <summary>
        /// File name suffixes, one per frame, rebuilt at the start of each run.
        /// </summary>
        private List<string> auto_enum = new List<string>();
        public Bitmap bmpin;
        /// <summary>
        /// Last seen Start value, used to detect the false-to-true edge. A Start held true
        /// therefore begins only one run.
        /// </summary>
        private bool FWasSet;

        /// <summary>
        /// TickCount in milliseconds at the start of the current run.
        /// </summary>
        private long start_time = System.Environment.TickCount;
        /// <summary>
        /// 1-based number of the next frame. Frame k is due once at least interval times k
        /// milliseconds have passed since start_time.
        /// </summary>
        private int cnt = 1;
        /// <summary>
        /// Format code read by SaveBitmap; it is copied from the clamped BmpType just before each
        /// save.
        /// </summary>
        private int m_type = 2;

        public Bitmap_Snapshot_Sequence()
        : base("Snapshot Sequence", "Sequence", "Create a sequence of image snapshots", "Firefly", "Vision")
        {
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Bitmap To Modify", "B", "Firefly Bitmap To Modify", GH_ParamAccess.item);
            // Defaults are 10 frames, 1000 ms and type 2, which is png.
            pManager.AddIntegerParameter("Number of Snapshots to Record", "N", "Number of snapshots in the sequence", GH_ParamAccess.item, 10);
            pManager.AddIntegerParameter("Time Interval (milliseconds) Between Recordings", "I", "Time interval (milliseconds) to wait between recordings", GH_ParamAccess.item, 1000);
            pManager.AddTextParameter("File Directory", "D", "File Directory to Save Firefly Bitmap", GH_ParamAccess.item);
            pManager.AddTextParameter("File Name", "F", "File Name.  Note: This component will automatically enumerate the files in the sequence (eg. filename_001.jpg, filename_002.jpg, etc)", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Image Type", "T", "Image Type:\n[0] = .bmp\n[1] = .jpg\n[2] = .png\n[3] = .tif\n[4] = .gif\n", GH_ParamAccess.item, 2);
            // Taken as a list so that SolveInstance can insist on exactly one value.
            pManager.AddBooleanParameter("Start", "S", "Start Image Sequence Recording", GH_ParamAccess.list, false);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Firefly Bitmap", "B", "Firefly Bitmap", GH_ParamAccess.item);
        }

        public override void CreateAttributes()
        {
            m_attributes = new Snapshot_Sequence_Attributes(this);
        }

        /// <summary>
        /// Chooses the format from m_type, not from the file name. The extension and the encoding
        /// agree because SolveInstance derives both from the same clamped BmpType.
        /// </summary>
        public void SaveBitmap(Bitmap bmp, string filename)
        {
            try
            {
                ImageFormat bmpFormat = GetImageFormat(m_type);
                bmp.Save(filename, bmpFormat);
                

            }
            catch (Exception ice)
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, ice.Message.ToString());
            }

        }

        /// <summary>
        /// 0 to 3 map to Bmp, Jpeg, Png and Tiff. Any other value gives Gif, and SolveInstance
        /// clamps the type to 0 through 4.
        /// </summary>
        private static ImageFormat GetImageFormat(int bmp_type)
        {
            if (bmp_type == 0)
                return ImageFormat.Bmp;
            else if (bmp_type == 1)
                return ImageFormat.Jpeg;
            else if (bmp_type == 2)
                return ImageFormat.Png;
            else if (bmp_type == 3)
                return ImageFormat.Tiff;
            else
                return ImageFormat.Gif;
        }

        /// <summary>
        /// Read and written by the tab attributes: a click sets it, and SolveInstance clears it at
        /// the end of a run.
        /// </summary>
        public bool Start_Sequence { get { return m_start; } set { m_start = value; } }

        /// <summary>
        /// Read by the attributes to draw the grey "Recording" tab.
        /// </summary>
        public bool Is_Processing { get { return in_process; } set { in_process = value; } }

        public Bitmap BitmapSnapshot { get { if (StillImage == null) return null; else return StillImage.Wbitmap; } }

        protected override void SolveInstance(IGH_DataAccess DA)
        {

            GH_ObjectWrapper wrap_theMutableBitmap = new GH_ObjectWrapper();
            Int32 NumImages = 0;
            Int32 FlashTime = 0;
            string FileDirectory = "";
            string FileNameInput = "";
            Int32 BmpType = 0;
            List<Boolean> BoolList = new List<bool>();

            // Every input must yield data, including the directory and name, which have no
            // defaults. If any one fails, the solve ends with no output set.
            if (DA.GetData(0, ref wrap_theMutableBitmap))
                if (DA.GetData(1, ref NumImages))
                    if (DA.GetData(2, ref FlashTime))
                        if (DA.GetData(3, ref FileDirectory))
                            if (DA.GetData(4, ref FileNameInput))
                                if (DA.GetData(5, ref BmpType))
                                    if (DA.GetDataList(6, BoolList))
                                    {
                                        // A Start list with no values or with more than one gets a
                                        // warning and no output.
                                        if (BoolList.Count > 1 || BoolList.Count < 1)
                                        {
                                            this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "The start input should only contain a single boolean value.");
                                            return;
                                        }
                                        try
                                        {
                                            // On a failed cast, the warning is raised and the
                                            // solve goes on. bmpin then still holds the previous
                                            // frame, or null if there never was one, and recording
                                            // continues with it.
                                            Firefly_Bitmap theInputBitmap = (Firefly_Bitmap)wrap_theMutableBitmap.Value;
                                            if (theBitmap == null)
                                                theBitmap = theInputBitmap.Clone();
                                            else
                                                theInputBitmap.CopyPixelsTo(ref theBitmap);

                                            if (bmpin != null) bmpin.Dispose();
                                            bmpin = new Bitmap(theBitmap.Wbitmap);
                                            theBitmap.needupdate = true;

                                        }
                                        catch (InvalidCastException ice)
                                        {
                                            this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, ice.Message.ToString());
                                        }

                                        // Example: Start values of true, true, true over three
                                        // solves begin one run. A false in between re-arms
                                        // FWasSet, so the next true begins another.
                                        if (!FWasSet && BoolList[0])
                                        {
                                            FWasSet = true;
                                            Start_Sequence = true;
                                        }
                                        else if (!BoolList[0] && FWasSet)
                                        {
                                            FWasSet = false;
                                        }


                                        if (Start_Sequence)
                                        {
                                            // Clamps apply to this solve's locals only. For
                                            // example, type 7 becomes 4, which is .gif, an
                                            // interval of 3 becomes 10 ms, and 0 frames becomes 1.
                                            if (BmpType < 0)
                                                BmpType = 0;
                                            else if (BmpType > 4)
                                                BmpType = 4;

                                            if (FlashTime < 10)
                                                FlashTime = 10;

                                            if (NumImages < 1)
                                                NumImages = 1;

                                            // Setup happens only when no run is in progress, so a
                                            // start request during a run does not restart it or
                                            // reset the timer.
                                            if (m_start && !in_process)
                                            {
                                                in_process = true;
                                                auto_enum.Clear();
                                                int n1 = 0;

                                                // The suffix width depends on NumImages and the
                                                // numbers start at 0. For example, 5 frames give _0
                                                // to _4, 10 give _00 to _09, and 150 give _000 to
                                                // _149.
                                                for (int cnt1 = 0; cnt1 < NumImages; cnt1++)
                                                {
                                                    if (NumImages < 10)
                                                        auto_enum.Add(String.Format("_{0:0}", n1));
                                                    else if (NumImages >= 10 && NumImages < 100)
                                                        auto_enum.Add(String.Format("_{0:00}", n1));
                                                    else if (NumImages >= 100 && NumImages < 1000)
                                                        auto_enum.Add(String.Format("_{0:000}", n1));
                                                    else if (NumImages >= 1000 && NumImages < 10000)
                                                        auto_enum.Add(String.Format("_{0:0000}", n1));
                                                    else
                                                        auto_enum.Add(String.Format("_{0:00000}", n1));

                                                    n1++;

                                                }

                                                // The clock and frame counter are reset together, so
                                                // the first frame is due one interval after the
                                                // start.
                                                start_time = System.Environment.TickCount;
                                                cnt = 1;

                                            }

                                            if (in_process)
                                            {
                                                // Elapsed milliseconds since the run began.
                                                long ts = System.Environment.TickCount - start_time;

                                                // Example: with a 1000 ms interval, frame 3 is due
                                                // at 3000 ms or later. If several frames are due at
                                                // once, only one is written per solve, and the
                                                // others follow on later solves.
                                                if (ts >= (FlashTime * cnt))
                                                {

                                                    // With no GDI copy yet, no file is written, but cnt
                                                    // still advances below, so that frame is skipped.
                                                    if (bmpin != null)
                                                    {
                                                        // StillImage follows each recorded frame, so the
                                                        // output shows the most recent one.
                                                        if (StillImage == null)
                                                            StillImage = theBitmap.Clone();
                                                        else
                                                            theBitmap.CopyPixelsTo(ref StillImage);

                                                        //Input Directory.
                                                        FileDirectory = FileDirectory.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) ? FileDirectory : FileDirectory + System.IO.Path.DirectorySeparatorChar.ToString();

                                                        // Same 0 to 4 order as GetImageFormat, so the file
                                                        // extension matches the format written.
                                                        string FileExtension = ".bmp";
                                                        if (BmpType == 1)
                                                            FileExtension = ".jpg";
                                                        else if (BmpType == 2)
                                                            FileExtension = ".png";
                                                        else if (BmpType == 3)
                                                            FileExtension = ".tif";
                                                        else if (BmpType == 4)
                                                            FileExtension = ".gif";

                                                        // An empty name means no file is written, but
                                                        // StillImage is still updated and the frame still
                                                        // counts.
                                                        if (FileDirectory.Length > 0 && FileNameInput.Length > 0)
                                                        {
                                                            m_type = BmpType;

                                                            // Example: directory "C:\out", name "frame", 10
                                                            // frames, type 1 and cnt 3 give
                                                            // "C:\out\frame_02.jpg".
                                                            string filename = FileDirectory + FileNameInput + auto_enum[cnt - 1] + FileExtension;
                                                            SaveBitmap(bmpin, filename);
                                                        }
                                                    }

                                                    // Advances only when a frame was due, not on every
                                                    // solve.
                                                    cnt++;
                                                }

                                                // After the last frame, the run ends, the counter
                                                // resets and Start_Sequence clears, so the tab
                                                // returns to "Start".
                                                if (cnt > NumImages)
                                                {
                                                    in_process = false;
                                                    cnt = 1;
                                                    Start_Sequence = false;
                                                }

                                            }


                                        }

                                        // StillImage is output once any frame has been recorded,
                                        // otherwise the live buffer.
                                        if (StillImage != null)
                                            DA.SetData(0, StillImage);
                                        else
                                            DA.SetData(0, theBitmap);

                                    }

        }

        public override Guid ComponentGuid
        {
            // Grasshopper uses this id to match saved components to this type, so it must stay
            // fixed.
            get { return new Guid("{67eff4d4-91ec-4486-82f5-15aed29223dc}"); }
        }

        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.primary;
            }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Firefly_X.Properties.Resources.Icon_Snapshot_Sequence;
            }
        }

    }

    /// <summary>
    /// Same tab geometry, clicks, tooltip and drawing as Snapshot_Sequence_Attributes, but bound to
    /// Bitmap_Snapshot_Sequence_OBSOLETE and reading that component's Start_Sequence and
    /// Is_Processing.
    /// </summary>
    public class Snapshot_Sequence_Attributes_OBSOLETE : GH_ComponentAttributes
    {
        private RectangleF MenuRec = new RectangleF();
        const Int32 MenuTabHeight = 22;

        internal Snapshot_Sequence_Attributes_OBSOLETE(Bitmap_Snapshot_Sequence_OBSOLETE component) : base(component) { }

        /// <summary>
        /// Grows the bounds downward by MenuTabHeight after the base layout, keeping location and
        /// width.
        /// </summary>
        protected override void Layout()
        {
            base.Layout();

            RectangleF rec1 = Bounds;
            RectangleF rec0 = Bounds;

            rec1.Height = rec0.Height + MenuTabHeight;

            RectangleF rec0_w = Bounds;
            rec1.Width = rec0_w.Width;

            rec1.Location = rec1.Location;


            Bounds = rec1;

            MenuRec.Height = MenuTabHeight;
            MenuRec.Width = Bounds.Width;
            MenuRec.Location = new Point((int)Bounds.X, (int)Bounds.Y);

        }

        public RectangleF MenuRectangleTab
        {
            // The bottom 22 units of the current bounds, used for hit tests, the tooltip and
            // drawing.
            get
            {
                RectangleF rec0 = Bounds;
                RectangleF rec1 = rec0;

                rec1.Y = rec1.Bottom - MenuTabHeight;
                rec1.Height = MenuTabHeight;

                return rec1;
            }
        }

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // On an unlocked component, a click in the tab sets Start_Sequence and forces a
            // recompute, then the base handles the click as usual.
            Bitmap_Snapshot_Sequence_OBSOLETE comp = DocObject as Bitmap_Snapshot_Sequence_OBSOLETE;
            if (MenuRectangleTab.Contains(e.CanvasLocation))
            {
                if (Owner.Locked)
                {
                    return GH_ObjectResponse.Handled;
                }
                else
                {
                    comp.Start_Sequence = true;
                    comp.ExpireSolution(true);
                }
            }
            return base.RespondToMouseDown(sender, e);
        }

        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // Consumes the release inside the tab, pairing with the press handled above.
            if (MenuRectangleTab.Contains(e.CanvasLocation))
            {
                return GH_ObjectResponse.Handled;
            }
            return base.RespondToMouseUp(sender, e);
        }

        public override void SetupTooltip(PointF canvasPoint, GH_TooltipDisplayEventArgs e)
        {
            if (MenuRectangleTab.Contains(canvasPoint))
            {
                e.Title = "Start Recording";
                e.Text = "Click here to start recording the image sequence";
                e.Icon = Owner.Icon_24x24;
            }
            else
            {
                base.SetupTooltip(canvasPoint, e);
            }
        }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            // The tab is drawn over the base render, grey with "Recording" while Is_Processing is
            // true, otherwise black with "Start".
            base.Render(canvas, graphics, channel);
            Bitmap_Snapshot_Sequence_OBSOLETE comp = DocObject as Bitmap_Snapshot_Sequence_OBSOLETE;

            if (channel == GH_CanvasChannel.Wires)
            {
                RenderIncomingWires(canvas.Painter, Owner.Params.Input, GH_ParamWireDisplay.@default);
            }
            if (channel == GH_CanvasChannel.Objects)
            {

                GH_Capsule Capsule = null;

                if (comp.Is_Processing)
                {
                    Capsule = GH_Capsule.CreateCapsule(MenuRectangleTab, GH_Palette.Grey, 2, 0);
                }
                else
                {
                    Capsule = GH_Capsule.CreateCapsule(MenuRectangleTab, GH_Palette.Black, 2, 0);
                }

                Capsule.Render(graphics, Selected, Owner.Locked, false);

                // Draw Text
                StringFormat format = new StringFormat();
                format.Alignment = StringAlignment.Center;
                format.LineAlignment = StringAlignment.Center;
                format.Trimming = StringTrimming.EllipsisCharacter;

                RectangleF TextRec = new RectangleF();
                TextRec.Width = MenuRectangleTab.Width;
                // The text box is inset 1 unit top and bottom inside the tab.
                TextRec.Height = MenuTabHeight - 2;
                TextRec.X = MenuRectangleTab.X;
                TextRec.Y = MenuRectangleTab.Y + 1;

                if (comp.Is_Processing)
                    graphics.DrawString("Recording", GH_FontServer.Standard, Brushes.Black, TextRec, format);
                else
                    graphics.DrawString("Start", GH_FontServer.StandardBold, Brushes.White, TextRec, format);

                // The StringFormat is disposed once the label is drawn, on each render.
                format.Dispose();

            }

        }
    }
}
