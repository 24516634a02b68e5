/*
 * Polls a shared Kinect v1 sensor for color frames and outputs each as a half-size Firefly_Bitmap.
 * The sensor's ColorFrameReady handler copies raw pixel bytes into a buffer and raises a flag.
 * SolveInstance converts that buffer into the bitmap, clears the flag, and schedules its own next
 * run after a delay picked from the context menu. The first solve hooks document-removal and
 * object-deletion events and adds a sensor reference. UnregisterEvents undoes both when the
 * component or its document goes away.
 */
using System;
using Grasshopper.Kernel;
using Microsoft.Kinect;

using Firefly_Bridge;
using Firefly_X;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;
using Grasshopper.Kernel.Attributes;
using Grasshopper;

namespace Firefly_Kinect
{
    public class Kinect_Color_VideoStream : GH_Component
    {
        public override Guid ComponentGuid
        {
            get
            {
                return new Guid("{f86824ec-4903-4514-8f14-c480b192b061}");
            }
        }
        public override GH_Exposure Exposure => GH_Exposure.quinary;

        protected override Bitmap Icon => Properties.Resources.Icon_Kinect_VideoStream3;
        public override void CreateAttributes()
        {
            m_attributes = new Kinect_Color_VideoStreamAttributes(this);
        }

        /// <summary>
        /// Radio-style refresh flags that drive the menu checkmarks. Each speed handler sets
        /// exactly one of them true, and the default speed4 matches the initial m_refresh of 5.
        /// </summary>
        public bool speed1_state { get { return m_speed1_state; } set { m_speed1_state = value; } }
        public bool speed2_state { get { return m_speed2_state; } set { m_speed2_state = value; } }
        public bool speed3_state { get { return m_speed3_state; } set { m_speed3_state = value; } }
        public bool speed4_state { get { return m_speed4_state; } set { m_speed4_state = value; } }
        public bool m_speed1_state = false;
        public bool m_speed2_state = false;
        public bool m_speed3_state = false;
        public bool m_speed4_state = true;

        /// <summary>
        /// Radio-style resolution flags. Res4 defaults to true, matching the initial 160x120 in
        /// xres/yres. Res0 and Res1 have no menu entry, so they are only ever set false.
        /// </summary>
        public bool Res0 { get { return m_Res0_state; } set { m_Res0_state = value; } }
        public bool Res1 { get { return m_Res1_state; } set { m_Res1_state = value; } }
        public bool Res2 { get { return m_Res2_state; } set { m_Res2_state = value; } }
        public bool Res3 { get { return m_Res3_state; } set { m_Res3_state = value; } }
        public bool Res4 { get { return m_Res4_state; } set { m_Res4_state = value; } }
        public bool Res5 { get { return m_Res5_state; } set { m_Res5_state = value; } }
        public bool Res6 { get { return m_Res6_state; } set { m_Res6_state = value; } }
        public bool m_Res0_state = false;
        public bool m_Res1_state = false;
        public bool m_Res2_state = false;
        public bool m_Res3_state = false;
        public bool m_Res4_state = true;
        public bool m_Res5_state = false;
        public bool m_Res6_state = false;
        public bool Paused = false;

        KinectSensor kinectSensor;

        /// <summary>
        /// Decremented in UnregisterEvents and clamped so it never drops below zero.
        /// </summary>
        public static int refcount = 0;

        /// <summary>
        /// Document whose ObjectsDeleted event is subscribed. While it is null, SolveInstance hooks
        /// the events again, so UnregisterEvents resetting it lets a later solve re-subscribe.
        /// </summary>
        GH_Document mydoc = null;

        private Firefly_Bitmap theBitmap = new Firefly_Bitmap();
        public int ResX = 0;
        public int ResY = 0;
        /// <summary>
        /// Delay in milliseconds passed to ScheduleSolution. The menu sets it to 10000, 900, 70 or
        /// 5.
        /// </summary>
        int m_refresh = 5;
        /// <summary>
        /// Copied into ResX/ResY and passed to SetResolution only when a new frame is converted, so
        /// a menu change shows up with the next frame.
        /// </summary>
        public int xres = 160;
        public int yres = 120;

        /// <summary>
        /// Stored on the attributes object rather than here. It reads false and ignores writes
        /// until CreateAttributes has run.
        /// </summary>
        public bool preview
        {
            get
            {
                if (m_attributes == null) return false;
                return (m_attributes as Kinect_Color_VideoStreamAttributes).DrawVideo;
            }
            set
            {
                if (m_attributes == null) return;
                (m_attributes as Kinect_Color_VideoStreamAttributes).DrawVideo = value;
            }
        }


        public Kinect_Color_VideoStream()
          : base("Kinect V1 Color Stream", "Video Stream",
              "Kinect Color Video Stream",
              "Firefly", "Vision")
        {
        }

        /// <summary>
        /// No inputs: the component keeps itself running through ScheduleSolution at the end of
        /// SolveInstance.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Raw Video Bitmap", "B", "Raw Video Bitmap");
        }
        /// <summary>
        /// Checkmarks are read from the flag fields, so each handler below must leave exactly one
        /// flag of its group set.
        /// </summary>
        public override bool AppendMenuItems(ToolStripDropDown iMenu)
        {
            MenuHeaderItem HeaderItem = new MenuHeaderItem();
            HeaderItem.Text = "Video Frame Update:";
            HeaderItem.Font = GH_FontServer.StandardItalic;
            iMenu.Items.Add(HeaderItem);

            Menu_AppendItem(iMenu, "Excruciating  (10s)", Menu_ItemClicked1, true, speed1_state);
            Menu_AppendItem(iMenu, "Slow (1s)", Menu_ItemClicked2, true, speed2_state);
            Menu_AppendItem(iMenu, "Jagged (100ms)", Menu_ItemClicked3, true, speed3_state);
            Menu_AppendItem(iMenu, "Smooth (25ms)", Menu_ItemClicked4, true, speed4_state);
            Menu_AppendSeparator(iMenu);

            MenuHeaderItem HeaderItem2 = new MenuHeaderItem();
            HeaderItem2.Text = "Video Resolution:";
            HeaderItem2.Font = GH_FontServer.StandardItalic;
            iMenu.Items.Add(HeaderItem2);

            Menu_AppendItem(iMenu, "320px x 240px", Menu_ItemClicked7, true, Res2);
            Menu_AppendItem(iMenu, "240px x 180px", Menu_ItemClicked8, true, Res3);
            Menu_AppendItem(iMenu, "160px x 120px", Menu_ItemClicked9, true, Res4);
            Menu_AppendItem(iMenu, "80px x 60px", Menu_ItemClicked10, true, Res5);
            Menu_AppendItem(iMenu, "40px x 30px", Menu_ItemClicked11, true, Res6);
            Menu_AppendSeparator(iMenu);

            Menu_AppendItem(iMenu, "Show Video Preview", Menu_ItemClicked12, true, preview);

            return true;
        }

        /// <summary>
        /// Speed handlers only change the flags and m_refresh; the new delay is used the next time
        /// SolveInstance schedules itself.
        /// </summary>
        void Menu_ItemClicked1(Object sender, EventArgs e)
        {
            speed1_state = true;
            speed2_state = false;
            speed3_state = false;
            speed4_state = false;

            m_refresh = 10000;
        }
        void Menu_ItemClicked2(Object sender, EventArgs e)
        {
            speed1_state = false;
            speed2_state = true;
            speed3_state = false;
            speed4_state = false;

            m_refresh = 900;
        }
        void Menu_ItemClicked3(Object sender, EventArgs e)
        {
            speed1_state = false;
            speed2_state = false;
            speed3_state = true;
            speed4_state = false;

            m_refresh = 70;
        }
        void Menu_ItemClicked4(Object sender, EventArgs e)
        {
            speed1_state = false;
            speed2_state = false;
            speed3_state = false;
            speed4_state = true;

            m_refresh = 5;
        }

        /// <summary>
        /// Resolution handlers do not expire the solution; the sampled pixel grid is fixed by the
        /// frame size, and only the values handed to SetResolution change.
        /// </summary>
        void Menu_ItemClicked7(Object sender, EventArgs e)
        {
            m_Res0_state = false;
            m_Res1_state = false;
            m_Res2_state = true;
            m_Res3_state = false;
            m_Res4_state = false;
            m_Res5_state = false;
            m_Res6_state = false;

            xres = 320;
            yres = 240;
        }
        void Menu_ItemClicked8(Object sender, EventArgs e)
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
        void Menu_ItemClicked9(Object sender, EventArgs e)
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
        void Menu_ItemClicked10(Object sender, EventArgs e)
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
        void Menu_ItemClicked11(Object sender, EventArgs e)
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
        void Menu_ItemClicked12(Object sender, EventArgs e)
        {
            preview = !preview;
        }

        /// <summary>
        /// Detaches every hook made in SolveInstance. The frame handler is removed before RemoveRef
        /// so no more frames arrive once the sensor is released. kinectSensor is nulled even if
        /// that throws, so a later solve acquires the sensor afresh.
        /// </summary>
        public void UnregisterEvents()
        {
            Grasshopper.Instances.DocumentServer.DocumentRemoved -= OnDocRemoved;
            if (mydoc != null) mydoc.ObjectsDeleted -= ObjectsDeleted;
            mydoc = null;

            if (kinectSensor != null)
            {
                try
                {
                    kinectSensor.ColorFrameReady -= this.kinectSensor_ColorFrameReady;
                    XKinect.RemoveRef();
                }
                catch (Exception e)
                {
                    MessageBox.Show("Kinect Uninitialize Error: " + e.Message);
                }
                kinectSensor = null;
            }

            refcount--;
            if (refcount < 0) refcount = 0;
        }


        /// <summary>
        /// Raised for every closed document. The component unregisters only when its own document
        /// is the one removed, or when it no longer belongs to any document.
        /// </summary>
        public void OnDocRemoved(GH_DocumentServer ds, GH_Document doc)
        {
            GH_Document ghdoc = OnPingDocument();
            if (ghdoc == null || Object.ReferenceEquals(ghdoc, doc)) UnregisterEvents();
        }
        public void ObjectsDeleted(Object sender, GH_DocObjectEventArgs e)
        {
            if (e.Objects.Contains(this)) UnregisterEvents();
        }


        /// <summary>
        /// ExpireSolution(false) marks this component stale without starting a solve of its own.
        /// The scheduled document solution then re-runs SolveInstance, which schedules again,
        /// forming the polling loop.
        /// </summary>
        private void ScheduleDelegate(GH_Document doc)
        {
            ExpireSolution(false);
        }

        public System.Drawing.Bitmap WindowsBitmap
        {
            get 
            {
                if (theBitmap == null) return null;
                return theBitmap.Wbitmap;
            }
        }

        public bool IsCornerWhite { get { return theBitmap.IsCornerWhite; } }
        public int FPS { get{ return theBitmap.FPS; } }

        /// <summary>
        /// Order matters: hook events, acquire the sensor, check its status, convert any pending
        /// frame, output, then reschedule.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (mydoc == null)
            {
                mydoc = OnPingDocument();
                Grasshopper.Instances.DocumentServer.DocumentRemoved += OnDocRemoved;
                mydoc.ObjectsDeleted += ObjectsDeleted;
            }

            // If XKinect.Sensor is still null, kinectSensor stays null and acquisition is tried
            // again on the next solve.
            if (kinectSensor == null)
            {
                kinectSensor = XKinect.Sensor;
                if (kinectSensor != null)
                {
                    try
                    {
                        XKinect.AddRef();

                        kinectSensor.ColorFrameReady += this.kinectSensor_ColorFrameReady;
                    }
                    catch (Exception strangeError)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, strangeError.Message);
                    }
  
                }
            }
            // Returning here skips the ScheduleSolution call at the end, so polling stops until
            // something else triggers a solve.
            if(XKinect.Status != KinectStatus.Connected)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Kinect Status: " + XKinect.Status.ToString());
                return;
            }

            if (gotframe)
            {
                // The bitmap is resized only when the half-size frame dimensions differ from its
                // current size.
                if (theBitmap.Rx != bw2 || theBitmap.Ry != bh2)
                {
                    theBitmap.SetSize(bw2, bh2);
                }
                int bytp;
                for (int yp = 0; yp < bh2; yp++)
                {
                    for (int xp = 0; xp < bw2; xp++)
                    {
                        // Takes every second pixel of every second source row, because bw2*2 is
                        // the full width. Example with 640x480 and bpp 4: xp=1, yp=1 gives
                        // (640+1)*8 = 5128, which is source pixel (2,2) at (2*640+2)*4.
                        bytp = (yp * bw2 * 2 + xp) * 2 * bpp;
                        // Rows are written bottom-up (yp 0 lands at row bh2-1). Bytes are read in
                        // B, G, R order, and alpha is forced to opaque.
                        theBitmap.pixels[xp, bh2 - yp - 1].B = kimbuffer[bytp + 0];
                        theBitmap.pixels[xp, bh2 - yp - 1].G = kimbuffer[bytp + 1];
                        theBitmap.pixels[xp, bh2 - yp - 1].R = kimbuffer[bytp + 2];
                        theBitmap.pixels[xp, bh2 - yp - 1].A = 255;
                    }
                }

                ResX = xres;
                ResY = yres;

                theBitmap.SetResolution(ResX, ResY);
                // Flags the bitmap as changed after its pixels and resolution were rewritten.
                theBitmap.needupdate = true;
               
                // Clearing the flag lets the frame handler accept the next frame; until then
                // incoming frames are dropped.
                gotframe = false;
            }

            // When no new frame arrived, the previous bitmap contents are output again.
            if (theBitmap != null) DA.SetData(0, theBitmap);

            // When Paused is set, the solve is not rescheduled, so polling stops after this run.
            if (!Paused) this.OnPingDocument().ScheduleSolution(m_refresh, ScheduleDelegate);
        }

        /// <summary>
        /// State shared between the frame handler and SolveInstance. gotframe hands the buffer
        /// over: the handler fills kimbuffer only while gotframe is false, and SolveInstance reads
        /// it only while gotframe is true.
        /// </summary>
        private byte[] kimbuffer;
        private bool proccessing = false;
        private bool gotframe = false;
        private int bw2;
        private int bh2;
        private int bpp;

        /// <summary>
        /// Frames that arrive while the previous one is still unconsumed are skipped, as are frames
        /// the sensor returns as null.
        /// </summary>
        void kinectSensor_ColorFrameReady(object sender, ColorImageFrameReadyEventArgs e)
        {
            if (proccessing || gotframe) return;
            ColorImageFrame shot = e.OpenColorImageFrame();
            if (shot == null) return;
            proccessing = true;
            bw2 = shot.Width / 2;
            bh2 = shot.Height / 2;
            bpp = shot.BytesPerPixel;
            // The buffer is sized once from the first frame's width, height and bytes per pixel,
            // and reused afterwards.
            if (kimbuffer == null)
            {
                kimbuffer = new byte[shot.BytesPerPixel * shot.Width * shot.Height];
            }
            shot.CopyPixelDataTo(kimbuffer);
            // The frame is disposed right after copying, since its pixels now live in kimbuffer.
            shot.Dispose();

            gotframe = true;
            proccessing = false;
        }

        /// <summary>
        /// Builds a readable label for the reported status. For values not listed, "Kinect error"
        /// is appended only when the Error flag bit is set.
        /// </summary>
        private void Kinects_StatusChanged(object sender, StatusChangedEventArgs e)
        {
            string a = "Status Changed: ";
            switch (e.Status)
            {
                case KinectStatus.Connected:
                   a += ("Connected");
                   break;
                case KinectStatus.Disconnected:
                    a += ("Disconnected");
                    break;
                case KinectStatus.Error:
                    a += ("Error");
                    break;
                case KinectStatus.NotPowered:
                    a += ("Not Powered");
                    break;
                case KinectStatus.NotReady:
                    a += ("Not Ready");
                    break;
                default:
                    if (e.Status.HasFlag(KinectStatus.Error))
                    {
                        a += ("Kinect error");
                    }
                    break;
            }
        }
    }

 
}
