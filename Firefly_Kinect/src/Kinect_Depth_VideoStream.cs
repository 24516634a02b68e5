/*
 * Streams Kinect v1 depth frames into a Grasshopper component as a Firefly_Bitmap that refreshes
 * on a timer. The sensor's DepthFrameReady handler copies raw depth samples into kimbuffer and
 * raises gotdepthframe. SolveInstance later decodes that buffer into a colour and a 3D point per
 * pixel, then clears the flag so the handler may accept the next frame. It then schedules its own
 * re-solve after m_refresh milliseconds. Context-menu handlers change the refresh delay, the
 * requested output resolution and preview drawing between solves, and UnregisterEvents detaches
 * document and sensor events and releases the XKinect reference when the component or its document
 * goes away.
 */
using System;

using Rhino;
using Rhino.Geometry;

using Grasshopper.Kernel;

using System.Windows.Forms;

using System.Drawing;
using Firefly_Bridge;

using Microsoft.Kinect;

namespace Firefly_Kinect
{
    public class Kinect_Depth_VideoStream : GH_Component
    {
        /// <summary>
        /// Static count shared by all instances; UnregisterEvents decrements it and clamps it at
        /// zero.
        /// </summary>
        public static int refcount = 0;

        /// <summary>
        /// Check states for the four refresh options; each menu click leaves exactly one true, and
        /// the 5 ms option starts on to match the default m_refresh.
        /// </summary>
        public bool m_speed1_state = false;
        public bool m_speed2_state = false;
        public bool m_speed3_state = false;
        public bool m_speed4_state = true;

        /// <summary>
        /// Check states for the resolution menu; each resolution handler sets one of Res2..Res6
        /// true and the rest false, and Res4 matches the default 160 x 120 in xres/yres.
        /// </summary>
        public bool m_Res0_state = false;
        public bool m_Res1_state = false;
        public bool m_Res2_state = false;
        public bool m_Res3_state = false;
        public bool m_Res4_state = true;
        public bool m_Res5_state = false;
        public bool m_Res6_state = false;

        /// <summary>
        /// When true, SolveInstance stops scheduling the next solution, so the stream freezes after
        /// the current solve.
        /// </summary>
        public bool Paused = false;

        //  Kinect-Stuff
        private Firefly_Bitmap theBitmap = new Firefly_Bitmap();
        /// <summary>
        /// Non-null means DepthFrameReady is attached and an XKinect reference is held for this
        /// component.
        /// </summary>
        private KinectSensor kinectSensor = null;
        /// <summary>
        /// Document whose ObjectsDeleted event is hooked; null means the events are subscribed
        /// again on the next solve.
        /// </summary>
        private GH_Document mydoc = null;
        /// <summary>
        /// Delay in milliseconds passed to ScheduleSolution; the menu sets 10000, 900, 70 or 5,
        /// read only at the end of SolveInstance.
        /// </summary>
        private int m_refresh = 5;

        /// <summary>
        /// Resolution applied on the previous solve, compared against xres/yres to raise
        /// resswitched for one solve after a menu change.
        /// </summary>
        public int ResX = 0;
        public int ResY = 0;
        public bool resswitched = false;

        /// <summary>
        /// Requested output resolution, set by the menu and handed to theBitmap.SetResolution,
        /// separate from the depth frame's own size used by SetSize.
        /// </summary>
        public int xres = 160;
        public int yres = 120;

        /// <summary>
        /// Raw samples from the last frame; each short packs a player index in its low bits and the
        /// depth above them.
        /// </summary>
        private short[] kimbuffer = null;

        /// <summary>
        /// Handoff between the frame handler and SolveInstance: gotdepthframe stays true from the
        /// copy until SolveInstance has decoded kimbuffer, and while it is set the handler drops
        /// new frames so the buffer is not overwritten during decoding.
        /// </summary>
        private bool proccessing = false;
        private bool gotdepthframe = false;

        /// <summary>
        /// Width and height of the last copied frame; they size the bitmap and drive the vertical
        /// flip in the decode loop.
        /// </summary>
        private int bw2 = 0;
        private int bh2 = 0;
        private int bpp = 0; // bytes per pixel;

        public Kinect_Depth_VideoStream()
            : base("Kinect V1 Depth Stream", "Depth Stream", "Kinect Depth Video Stream", "Firefly", "Vision")
        {
        }

        /// <summary>
        /// Defaults to true; chooses per-player false colour over plain greyscale.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("Show Falsecolor", "C", "Show Falsecolor", GH_ParamAccess.item, true);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            // Carries the Firefly_Bitmap object itself, set on every solve even when no new frame
            // arrived.
            pManager.Register_GenericParam("Raw Depth Bitmap", "B", "Raw Depth Bitmap");
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("{9c0329b8-9d38-4ab8-8bdc-dea3c2f983c7}"); }
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.quinary; }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return Properties.Resources.Icon_Kinect_DepthStream2; }
        }

        //this defines the UI of the component
        public override void CreateAttributes()
        {
            m_attributes = new Kinect_Depth_VideoStreamAttributes(this);
        }

        //these are the properties needed for the UI
        public bool speed1_state { get { return m_speed1_state; } set { m_speed1_state = value; } }
        public bool speed2_state { get { return m_speed2_state; } set { m_speed2_state = value; } }
        public bool speed3_state { get { return m_speed3_state; } set { m_speed3_state = value; } }
        public bool speed4_state { get { return m_speed4_state; } set { m_speed4_state = value; } }

        public bool Res0 { get { return m_Res0_state; } set { m_Res0_state = value; } }
        public bool Res1 { get { return m_Res1_state; } set { m_Res1_state = value; } }
        public bool Res2 { get { return m_Res2_state; } set { m_Res2_state = value; } }
        public bool Res3 { get { return m_Res3_state; } set { m_Res3_state = value; } }
        public bool Res4 { get { return m_Res4_state; } set { m_Res4_state = value; } }
        public bool Res5 { get { return m_Res5_state; } set { m_Res5_state = value; } }
        public bool Res6 { get { return m_Res6_state; } set { m_Res6_state = value; } }

        //this special property gets and sets the kinect preview output in the UI
        public bool preview
        {
            // Proxies DrawVideo on the custom attributes; reads false and ignores writes until
            // CreateAttributes has run.
            get { return (m_attributes != null) ? (m_attributes as Kinect_Depth_VideoStreamAttributes).DrawVideo : false; }
            set { if (m_attributes != null) (m_attributes as Kinect_Depth_VideoStreamAttributes).DrawVideo = value; }
        }

        /// <summary>
        /// The checkmarks come from the state flags, so every click handler must keep those flags
        /// consistent with m_refresh and xres/yres.
        /// </summary>
        public override bool AppendMenuItems(ToolStripDropDown iMenu)
        {
            Firefly_X.MenuHeaderItem mi = new Firefly_X.MenuHeaderItem();
            mi.Text = "Video Frame Update:";
            mi.Font = GH_FontServer.StandardItalic;
            iMenu.Items.Add(mi);
            Menu_AppendItem(iMenu, "Excruciating  (10s)", Menu_ItemClicked1, true, speed1_state);
            Menu_AppendItem(iMenu, "Slow (1s)", Menu_ItemClicked2, true, speed2_state);
            Menu_AppendItem(iMenu, "Jagged (100ms)", Menu_ItemClicked3, true, speed3_state);
            Menu_AppendItem(iMenu, "Smooth (25ms)", Menu_ItemClicked4, true, speed4_state);

            Menu_AppendSeparator(iMenu);

            Firefly_X.MenuHeaderItem mi2 = new Firefly_X.MenuHeaderItem();
            mi2.Text = "Video Resolution:";
            mi2.Font = GH_FontServer.StandardItalic;
            iMenu.Items.Add(mi2);
            Menu_AppendItem(iMenu, "320px x 240px", Menu_ItemClicked7, true, Res2);
            Menu_AppendItem(iMenu, "240px x 180px", Menu_ItemClicked8, true, Res3);
            Menu_AppendItem(iMenu, "160px x 120px", Menu_ItemClicked9, true, Res4);
            Menu_AppendItem(iMenu, "80px x 60px", Menu_ItemClicked10, true, Res5);
            Menu_AppendItem(iMenu, "40px x 30px", Menu_ItemClicked11, true, Res6);



            Menu_AppendSeparator(iMenu);

            Menu_AppendItem(iMenu, "Show Video Preview", Menu_ItemClicked12, true, preview);

            return true;
        }

        private void Menu_ItemClicked1(Object sender, EventArgs e)
        {
            speed1_state = true;
            speed2_state = false;
            speed3_state = false;
            speed4_state = false;
            m_refresh = 10000;

        }

        private void Menu_ItemClicked2(Object sender, EventArgs e)
        {
            speed1_state = false;
            speed2_state = true;
            speed3_state = false;
            speed4_state = false;
            m_refresh = 900;
        }

        private void Menu_ItemClicked3(Object sender, EventArgs e)
        {
            speed1_state = false;
            speed2_state = false;
            speed3_state = true;
            speed4_state = false;
            m_refresh = 70;
        }

        private void Menu_ItemClicked4(Object sender, EventArgs e)
        {
            speed1_state = false;
            speed2_state = false;
            speed3_state = false;
            speed4_state = true;
            m_refresh = 5;
        }

        private void Menu_ItemClicked7(Object sender, EventArgs e)
        {
            m_Res0_state = false;
            m_Res1_state = false;
            m_Res2_state = true;
            m_Res3_state = false;
            m_Res4_state = false;
            m_Res5_state = false;
            m_Res6_state = false;
            // The click does not expire the solution; SetResolution picks these values up on the
            // next timed solve.
            xres = 320;
            yres = 240;
        }

        private void Menu_ItemClicked8(Object sender, EventArgs e)
        {
            m_Res0_state = false;
            m_Res1_state = false;
            m_Res2_state = false;
            m_Res3_state = true;
            m_Res4_state = false;
            m_Res5_state = false;
            m_Res6_state = false;
            xres = 240;
            yres = 180;
        }

        private void Menu_ItemClicked9(Object sender, EventArgs e)
        {
            m_Res0_state = false;
            m_Res1_state = false;
            m_Res2_state = false;
            m_Res3_state = false;
            m_Res4_state = true;
            m_Res5_state = false;
            m_Res6_state = false;
            xres = 160;
            yres = 120;
        }

        private void Menu_ItemClicked10(Object sender, EventArgs e)
        {
            m_Res0_state = false;
            m_Res1_state = false;
            m_Res2_state = false;
            m_Res3_state = false;
            m_Res4_state = false;
            m_Res5_state = true;
            m_Res6_state = false;
            xres = 80;
            yres = 60;
        }

        private void Menu_ItemClicked11(Object sender, EventArgs e)
        {
            m_Res0_state = false;
            m_Res1_state = false;
            m_Res2_state = false;
            m_Res3_state = false;
            m_Res4_state = false;
            m_Res5_state = false;
            m_Res6_state = true;
            xres = 40;
            yres = 30;
        }

        private void Menu_ItemClicked12(Object sender, EventArgs e)
        {
            preview = !preview;
        }

        /// <summary>
        /// Undoes what SolveInstance subscribed: document events, the depth handler and the XKinect
        /// reference. Because mydoc and kinectSensor become null, a later solve on the same
        /// instance subscribes and adds a reference again.
        /// </summary>
        public void UnregisterEvents()
        {
            Grasshopper.Instances.DocumentServer.DocumentRemoved -= OnDocRemoved;
            if (mydoc != null)
            {
                mydoc.ObjectsDeleted -= ObjectsDeleted;
            }
            mydoc = null;

            if (kinectSensor != null)
            {
                try
                {
                    kinectSensor.DepthFrameReady -= kinectSensor_DepthFrameReady;
                    XKinect.RemoveRef();
                }
                catch (Exception e)
                {
                    // A detach failure is shown to the user, but the sensor field is still cleared
                    // below.
                    MessageBox.Show("Kinect Uninitialize Error: " + e.Message);
                }
                kinectSensor = null;
            }

            refcount--;
            if (refcount <= 0)
                refcount = 0;
        }

        /// <summary>
        /// Runs for every document removed from the server; it unregisters only when this component
        /// has no document left or the removed one is its own.
        /// </summary>
        public void OnDocRemoved(GH_DocumentServer ds, GH_Document doc)
        {
            GH_Document _doc = OnPingDocument();
            if (_doc == null || Object.ReferenceEquals(_doc, doc))
            {
                UnregisterEvents();
            }
        }

        public void ObjectsDeleted(Object sender, GH_DocObjectEventArgs e)
        {
            if (e.Objects.Contains(this))
            {
                UnregisterEvents();
            }
        }

        /// <summary>
        /// Callback for ScheduleSolution; expiring this component triggers its next SolveInstance,
        /// which closes the refresh loop.
        /// </summary>
        private void ScheduleDelegate(GH_Document doc)
        {
            ExpireSolution(false);
        }

        public Bitmap WindowsBitmap 
        { 
            get 
            {
                if (theBitmap == null) return null;
                return theBitmap.Wbitmap; 
            }
        }

        public bool IsCornerWhite
        {
            get { return theBitmap.IsCornerWhite; }
        }

        public int FPS
        {
            get { return theBitmap.FPS; }
        }

        /// <summary>
        /// Right-shift amounts per player index 0..7 for red, green and blue; a larger shift dims
        /// that channel, giving each player a tint. Example: player 3 uses shifts 2, 0, 2, so
        /// intensity 193 becomes R 48, G 193, B 48.
        /// </summary>
        static readonly int[] IntensityShiftByPlayerR = { 1, 2, 0, 2, 0, 0, 2, 0 };
        static readonly int[] IntensityShiftByPlayerG = { 1, 2, 2, 0, 2, 0, 0, 1 };
        static readonly int[] IntensityShiftByPlayerB = { 1, 0, 2, 2, 0, 2, 0, 2 };

        //The solve instance bit
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // First solve only: hooks document events so the sensor reference is released when the
            // component or its document is deleted.
            if (mydoc == null)
            {
                mydoc = OnPingDocument();
                Grasshopper.Instances.DocumentServer.DocumentRemoved += OnDocRemoved;
                mydoc.ObjectsDeleted += this.ObjectsDeleted;
            }

            //inputs
            bool falsecolor = false;
            // Returning here also skips the reschedule, so the refresh loop stops until the input
            // has a value.
            if (!DA.GetData(0, ref falsecolor)) return;

            // Update Kinect Sensor
            if (kinectSensor == null)
            {
                // If XKinect has no sensor yet, the hookup is retried on the next solve.
                kinectSensor = XKinect.Sensor;
                if (kinectSensor != null)
                {
                    try
                    {
                        XKinect.AddRef();
                        kinectSensor.DepthFrameReady += kinectSensor_DepthFrameReady;

                    }
                    catch (Exception e)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, e.Message);
                    }
                }
            }
            // This return also skips ScheduleSolution, so a disconnected sensor halts the timed
            // refresh until the component is expired some other way.
            if (XKinect.Status != KinectStatus.Connected)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Kinect Status: " + XKinect.Status.ToString());
                return;
            }

            // Decodes only when the handler delivered a new frame; otherwise the previous bitmap
            // contents are output again.
            if (gotdepthframe)
            {

                if (theBitmap.Rx != bw2 || theBitmap.Ry != bh2)
                {
                    theBitmap.SetSize(bw2, bh2);
                }

                int mypx = 0;

                int tooFarDepth = kinectSensor.DepthStream.TooFarDepth;
                int unknownDepth = kinectSensor.DepthStream.UnknownDepth;

                if (theBitmap.Rx > 0 && theBitmap.Ry > 0)
                {
                    for (int y = 0; y < theBitmap.Ry; y++)
                    {
                        for (int x = 0; x < theBitmap.Rx; x++)
                        {
                            // Player index (0..7, indexing the shift tables) is in the low bits,
                            // depth in the rest. Example: raw 8003 gives player 8003 & 7 = 3 and
                            // depth 8003 >> 3 = 1000.
                            int player = kimbuffer[mypx] & DepthImageFrame.PlayerIndexBitmask;

                            int realDepth = kimbuffer[mypx] >> DepthImageFrame.PlayerIndexBitmaskWidth;

                            // Drops four bits and inverts, so nearer is brighter: depth 1000 gives
                            // 1000 >> 4 = 62, ~62 = -63, which as a byte is 193; depth 0 gives
                            // 255.
                            byte intensity = (byte)~(realDepth >> 4);

                            // Each pixel also stores a 3D point mapped with the 320x240 depth
                            // format, with Y negated; row bh2 - y - 1 flips the image vertically,
                            // so frame row 0 lands in the bitmap's last row.
                            SkeletonPoint world = kinectSensor.MapDepthToSkeletonPoint(DepthImageFormat.Resolution320x240Fps30, x, y, kimbuffer[mypx]);
                            theBitmap.pixels[x, bh2 - y - 1].dp = new Point3d(world.X, -world.Y, world.Z);

                            if (falsecolor)
                            {
                                // Player 0 pixels with zero, too-far or unknown depth each get one
                                // fixed colour; all other pixels are tinted by player.
                                if (player == 0 && realDepth == 0)
                                {
                                    theBitmap.pixels[x, bh2 - y - 1].B = 255;
                                    theBitmap.pixels[x, bh2 - y - 1].G = 255;
                                    theBitmap.pixels[x, bh2 - y - 1].R = 255;
                                    theBitmap.pixels[x, bh2 - y - 1].A = 255;
                                }
                                else if (player == 0 && realDepth == tooFarDepth)
                                {
                                    theBitmap.pixels[x, bh2 - y - 1].B = 66;
                                    theBitmap.pixels[x, bh2 - y - 1].G = 0;
                                    theBitmap.pixels[x, bh2 - y - 1].R = 66;
                                    theBitmap.pixels[x, bh2 - y - 1].A = 255;
                                }
                                else if (player == 0 && realDepth == unknownDepth)
                                {
                                    theBitmap.pixels[x, bh2 - y - 1].B = 33;
                                    theBitmap.pixels[x, bh2 - y - 1].G = 66;
                                    theBitmap.pixels[x, bh2 - y - 1].R = 66;
                                    theBitmap.pixels[x, bh2 - y - 1].A = 255;
                                }
                                else
                                {
                                    theBitmap.pixels[x, bh2 - y - 1].R = (byte)(intensity >> IntensityShiftByPlayerR[player]);
                                    theBitmap.pixels[x, bh2 - y - 1].G = (byte)(intensity >> IntensityShiftByPlayerG[player]);
                                    theBitmap.pixels[x, bh2 - y - 1].B = (byte)(intensity >> IntensityShiftByPlayerB[player]);
                                    theBitmap.pixels[x, bh2 - y - 1].A = 255;
                                }
                            }
                            else
                            {
                                theBitmap.pixels[x, bh2 - y - 1].B = intensity;
                                theBitmap.pixels[x, bh2 - y - 1].G = intensity;
                                theBitmap.pixels[x, bh2 - y - 1].R = intensity;
                                theBitmap.pixels[x, bh2 - y - 1].A = 255;
                            }
                            // kimbuffer is row-major with width bw2, so one running index follows
                            // the y-then-x loop order.
                            mypx++;
                        }
                    }
                }
                // Clearing gotdepthframe after decoding lets the handler copy the next frame.
                theBitmap.needupdate = true;
                gotdepthframe = false;
            }

            // True only on the solve where the chosen resolution first differs from the one
            // applied before.
            if (ResX != xres || ResY != yres) resswitched = true; else resswitched = false;
            ResX = xres; ResY = yres;
            theBitmap.SetResolution(ResX, ResY);

            //outputs
            if (theBitmap != null) DA.SetData(0, theBitmap);

            // Each solve queues the next via ScheduleDelegate, which keeps the stream updating.
            if (!Paused) OnPingDocument().ScheduleSolution(m_refresh, ScheduleDelegate);
        }

        /// <summary>
        /// Drops frames while a copy is under way or while the previous one still waits for
        /// SolveInstance.
        /// </summary>
        private void kinectSensor_DepthFrameReady(object sender, DepthImageFrameReadyEventArgs e)
        {
            if (proccessing || gotdepthframe) return;
            DepthImageFrame frame = e.OpenDepthImageFrame();
            if (frame == null) return;

            proccessing = true;
                    
            bw2 = frame.Width;
            bh2 = frame.Height;
            bpp = frame.BytesPerPixel;

            // Allocated once from the first frame's length and reused for every later copy.
            if (kimbuffer == null)
            {
                kimbuffer = new short[frame.PixelDataLength];
            }

            frame.CopyPixelDataTo(kimbuffer);
            // Only kimbuffer is read after this point.
            frame.Dispose();
            gotdepthframe = true;

            proccessing = false;
        }
    }
}
