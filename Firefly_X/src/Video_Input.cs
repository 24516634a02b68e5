/*
 * Plays a video file named by the path input and outputs its current frame as a Firefly_Bitmap,
 * polling itself for new frames. On the first solve it subscribes to document-removal and
 * object-deletion events. Later solves start or restart playback through C_talvino_media.VideoIN
 * when the path changes, apply any pending resolution choice, copy a fresh frame into theBitmap
 * when the player reports one, and schedule another solution 5 ms later unless Paused is set. The
 * context menu picks one of eight resolutions, stored as exclusive flags plus xres/yres. Teardown
 * disposes the player and resets m_flag so the next solve starts it again.
 */
using System;
using Grasshopper.Kernel;
using System.Drawing;
using Firefly_Bridge;

namespace Firefly_X
{
    /// <summary>
    /// Video 'FromFile' Component (Grasshopper)
    /// </summary>
    public class Video_Input : GH_Component
    {
        //Instance variables
        public Boolean m_Res0_state = false;
        /// <summary>
        /// After any menu click exactly one of the eight m_ResN_state flags is true, and it drives
        /// the check mark shown on that menu item.
        /// </summary>
        public Boolean m_Res1_state = false;
        public Boolean m_Res2_state = false;
        public Boolean m_Res3_state = false;
        public Boolean m_Res4_state = false;
        /// <summary>
        /// Res5 starts checked to match the 160 x 120 defaults in xres and yres.
        /// </summary>
        public Boolean m_Res5_state = true;
        public Boolean m_Res6_state = false;
        public Boolean m_Res7_state = false;
        /// <summary>
        /// Document whose ObjectsDeleted event is subscribed; null means no subscriptions exist
        /// yet, and SolveInstance then sets them up.
        /// </summary>
        private GH_Document mydoc;
        /// <summary>
        /// When true, SolveInstance neither pulls new frames nor schedules the next solution, so
        /// polling stops until something expires the component again.
        /// </summary>
        public Boolean Paused = false;
        public C_talvino_media.VideoIN thevideo;
        private Firefly_Bitmap theBitmap = new Firefly_Bitmap();
        /// <summary>
        /// True when no video has been started yet or after teardown; SolveInstance then starts
        /// playback from the path input even if that path equals vpath.
        /// </summary>
        public Boolean m_flag = true;
        /// <summary>
        /// Delay in milliseconds passed to ScheduleSolution between polling solutions.
        /// </summary>
        private int m_refresh = 5;
        /// <summary>
        /// Path of the file currently playing; a different path in a later solve restarts playback
        /// with that file.
        /// </summary>
        public string vpath = "";
        /// <summary>
        /// Requested frame size set by the menu handlers; 0 in both means the video's native size,
        /// resolved from RawResX and RawResY in SolveInstance.
        /// </summary>
        public int xres = 160;
        public int yres = 120;
        /// <summary>
        /// Frame size last passed to the player; SolveInstance compares it with xres and yres to
        /// detect a pending menu change.
        /// </summary>
        public int ResX;
        public int ResY;


        /// <summary>
        /// Constructor of Grasshopper Component "Video_FromFile".
        /// </summary>
        public Video_Input()
            : base("Video Player", "Video Player", "Load or play a movie or video file.", "Firefly", "Vision")
        {
        }

        /// <summary>
        /// Input is a string path.
        /// </summary>
        /// <param name="pManager"> is a GH_InputParameterManager.</param>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("File Path", "P", "File path for video file", GH_ParamAccess.item);
        }

        /// <summary>
        /// Outputs Raw bitmap.
        /// </summary>
        /// <param name="pManager"> is a GH_OutputParamManager.</param>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // The output carries the Firefly_Bitmap object itself rather than a converted image.
            pManager.AddGenericParameter("Raw Video Bitmap", "B", "Raw Video Bitmap", GH_ParamAccess.item);
        }

        /// <summary>
        /// Component GUID
        /// </summary>
        public override Guid ComponentGuid
        {
            // Grasshopper matches saved components to this GUID, so it must not change.
            get { return new Guid("{fad48e77-adea-4c36-ae58-85e7396693a3}"); }
        }

        /// <summary>
        /// Component Exposure
        /// </summary>
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.primary; }
        }


        /// <summary>
        /// Component icon
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get { return Firefly_X.Properties.Resources.Icon_VideoInput; }
        }

        /// <summary>
        /// Set new VideoInputAttributes
        /// </summary>
        public override void CreateAttributes()
        {
            m_attributes = new Video_Input_Attributes(this);
        }

        /// <summary>
        /// The Res0 to Res7 properties give the menu read and write access to the flags; setting
        /// one directly does not clear the others or change xres and yres.
        /// </summary>
        public bool Res0
        {
            get { return m_Res0_state; }
            set { m_Res0_state = value; }
        }

        public bool Res1
        {
            get { return m_Res1_state; }
            set { m_Res1_state = value; }
        }

        public bool Res2
        {
            get { return m_Res2_state; }
            set { m_Res2_state = value; }
        }

        public bool Res3
        {
            get { return m_Res3_state; }
            set { m_Res3_state = value; }
        }

        public bool Res4
        {
            get { return m_Res4_state; }
            set { m_Res4_state = value; }
        }

        public bool Res5
        {
            get { return m_Res5_state; }
            set { m_Res5_state = value; }
        }

        public bool Res6
        {
            get { return m_Res6_state; }
            set { m_Res6_state = value; }
        }

        public bool Res7
        {
            get { return m_Res7_state; }
            set { m_Res7_state = value; }
        }

        /// <summary>
        /// Append Video Resolution Toggles
        /// </summary>
        /// <param name="iMenu"></param>
        /// <returns></returns>
        public override Boolean AppendMenuItems(System.Windows.Forms.ToolStripDropDown iMenu)
        {
            //add text for the drop down menu
            MenuHeaderItem textBox = new MenuHeaderItem();
            textBox.Text = "Video Resolution";
            textBox.Font = GH_FontServer.StandardItalic;
            iMenu.Items.Add(textBox);

            GH_DocumentObject.Menu_AppendSeparator(iMenu);

            //add 8 toggle values for Menu
            GH_DocumentObject.Menu_AppendItem(iMenu, "Full Resolution", Menu_ItemClicked0, true, this.Res0);
            // Each item's checked state is read from its ResN flag when the menu opens, and
            // clicking it runs the matching handler.
            GH_DocumentObject.Menu_AppendItem(iMenu, "640px x 480px", Menu_ItemClicked1, true, this.Res1);
            GH_DocumentObject.Menu_AppendItem(iMenu, "480px x 360px", Menu_ItemClicked2, true, this.Res2);
            GH_DocumentObject.Menu_AppendItem(iMenu, "320px x 240px", Menu_ItemClicked3, true, this.Res3);
            GH_DocumentObject.Menu_AppendItem(iMenu, "240px x 180px", Menu_ItemClicked4, true, this.Res4);
            GH_DocumentObject.Menu_AppendItem(iMenu, "160px x 120px", Menu_ItemClicked5, true, this.Res5);
            GH_DocumentObject.Menu_AppendItem(iMenu, "80px x 60px", Menu_ItemClicked6, true, this.Res6);
            GH_DocumentObject.Menu_AppendItem(iMenu, "40px x 30px", Menu_ItemClicked7, true, this.Res7);
            return true;
        }

        /// <summary>
        /// The menu handlers only record the choice. The running poll loop picks it up on the next
        /// scheduled solution, where xres or yres differing from ResX or ResY triggers
        /// SetResolution.
        /// </summary>
        private void Menu_ItemClicked0(Object sender, EventArgs e)
        {
            m_Res0_state = true;
            m_Res1_state = false;
            m_Res2_state = false;
            m_Res3_state = false;
            m_Res4_state = false;
            m_Res5_state = false;
            m_Res6_state = false;
            m_Res7_state = false;
            // Zero is the marker for native size, which SolveInstance replaces with the player's
            // raw width and height.
            this.xres = 0;
            this.yres = 0;
        }

        private void Menu_ItemClicked1(Object sender, EventArgs e)
        {
            m_Res0_state = false;
            m_Res1_state = true;
            m_Res2_state = false;
            m_Res3_state = false;
            m_Res4_state = false;
            m_Res5_state = false;
            m_Res6_state = false;
            m_Res7_state = false;
            this.xres = 640;
            this.yres = 480;
        }

        private void Menu_ItemClicked2(Object sender, EventArgs e)
        {
            m_Res0_state = false;
            m_Res1_state = false;
            m_Res2_state = true;
            m_Res3_state = false;
            m_Res4_state = false;
            m_Res5_state = false;
            m_Res6_state = false;
            m_Res7_state = false;
            this.xres = 480;
            this.yres = 360;
        }

        private void Menu_ItemClicked3(Object sender, EventArgs e)
        {
            m_Res0_state = false;
            m_Res1_state = false;
            m_Res2_state = false;
            m_Res3_state = true;
            m_Res4_state = false;
            m_Res5_state = false;
            m_Res6_state = false;
            m_Res7_state = false;
            this.xres = 320;
            this.yres = 240;
        }

        private void Menu_ItemClicked4(Object sender, EventArgs e)
        {
            m_Res0_state = false;
            m_Res1_state = false;
            m_Res2_state = false;
            m_Res3_state = false;
            m_Res4_state = true;
            m_Res5_state = false;
            m_Res6_state = false;
            m_Res7_state = false;
            this.xres = 240;
            this.yres = 180;
        }

        private void Menu_ItemClicked5(Object sender, EventArgs e)
        {
            m_Res0_state = false;
            m_Res1_state = false;
            m_Res2_state = false;
            m_Res3_state = false;
            m_Res4_state = false;
            m_Res5_state = true;
            m_Res6_state = false;
            m_Res7_state = false;
            this.xres = 160;
            this.yres = 120;
        }

        private void Menu_ItemClicked6(Object sender, EventArgs e)
        {
            m_Res0_state = false;
            m_Res1_state = false;
            m_Res2_state = false;
            m_Res3_state = false;
            m_Res4_state = false;
            m_Res5_state = false;
            m_Res6_state = true;
            m_Res7_state = false;
            this.xres = 80;
            this.yres = 60;
        }

        private void Menu_ItemClicked7(Object sender, EventArgs e)
        {
            m_Res0_state = false;
            m_Res1_state = false;
            m_Res2_state = false;
            m_Res3_state = false;
            m_Res4_state = false;
            m_Res5_state = false;
            m_Res6_state = false;
            m_Res7_state = true;
            this.xres = 40;
            this.yres = 30;
        }

        /// <summary>
        /// Tears down in the reverse order of SolveInstance's setup. Removing freshly built
        /// delegates works because C# delegate equality compares target and method.
        /// </summary>
        public void UnregisterEvents()
        {
            Grasshopper.Instances.DocumentServer.DocumentRemoved -= new GH_DocumentServer.DocumentRemovedEventHandler(OnDocRemoved);
            if (mydoc != null)
                mydoc.ObjectsDeleted -= new GH_Document.ObjectsDeletedEventHandler(ObjectsDeleted);
            mydoc = null;
            // Resetting the flag makes the next solve create a player and start the current path
            // again.
            m_flag = true;
            if (thevideo != null)
            {
                // The player is disposed and cleared so the next start allocates a new VideoIN.
                thevideo.Dispose();
                thevideo = null;
            }
        }

        public void OnDocRemoved(GH_DocumentServer ds, GH_Document doc)
        {
            // The local variable holds the component's current document, looked up fresh; the
            // field of the same name is left to UnregisterEvents.
            GH_Document mydoc = OnPingDocument();
            // Tears down when the removed document is this component's own, or when the component
            // no longer belongs to any document.
            if (mydoc == null || Object.ReferenceEquals(mydoc, doc))
            { UnregisterEvents(); }
        }

        public void ObjectsDeleted(Object sender, GH_DocObjectEventArgs e)
        {
            // Fires for any deletion in the document, so this checks that this component is among
            // the deleted objects.
            if (e.Objects.Contains(this))
                UnregisterEvents();
        }

        private void ScheduleDelegate(GH_Document doc)
        {
            // Called back by ScheduleSolution; false only marks the component expired so the
            // scheduled solution recomputes it.
            ExpireSolution(false);
        }

        public Bitmap WindowsBitmap
        {
            get
            {
                // Returns the current frame as a System.Drawing bitmap.
                if (theBitmap == null)
                    return null;
                else
                    return theBitmap.Wbitmap;
            }
        }

        public Boolean IsCornerWhite
        {
            get
            {
                return theBitmap.IsCornerWhite;
            }
        }

        public int FPS
        {
            get
            {
                return theBitmap.FPS;
            }
        }

        /// <summary>
        /// Restarts the last path at the size last applied (ResX, ResY), creating a player if
        /// teardown cleared it, and marks playback as started.
        /// </summary>
        public void Restart()
        {
            if (vpath != null)
            {
                if (thevideo == null)
                    thevideo = new C_talvino_media.VideoIN();
                thevideo.StartVideoFile(vpath, ResX, ResY);
                m_flag = false;
            }
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // The first solve after construction or teardown subscribes to the events that let the
            // component dispose its player.
            if (mydoc == null)
            {
                mydoc = OnPingDocument();
                Grasshopper.Instances.DocumentServer.DocumentRemoved += new GH_DocumentServer.DocumentRemovedEventHandler(OnDocRemoved);
                mydoc.ObjectsDeleted += new GH_Document.ObjectsDeletedEventHandler(ObjectsDeleted);
            }

            String filepath = null;

            // If no path is available, nothing is output and no further solution is scheduled, so
            // polling stops.
            if (DA.GetData(0, ref filepath))
            {
                // First start after construction or teardown: the player is created if needed and
                // started at the requested size.
                if (m_flag == true && filepath != null)
                {
                    if (thevideo == null)
                        thevideo = new C_talvino_media.VideoIN();

                    thevideo.StartVideoFile(filepath, xres, yres);
                    ResX = xres;
                    ResY = yres;
                    m_flag = false;
                    vpath = filepath;
                }
                else if (filepath != null && filepath != vpath)
                {
                    thevideo.StartVideoFile(filepath, xres, yres);
                    ResX = xres;
                    ResY = yres;
                    m_flag = false;
                    vpath = filepath;
                }

                if (thevideo != null && Paused == false)
                {
                    // Only differs right after a menu click. Example: menu sets 640 x 480 while
                    // ResX, ResY are 160, 120; both lie in 3 to 1280, so SetResolution(640, 480).
                    // A value outside that range and not 0 falls back to 240 or 180.
                    if (yres != ResY || xres != ResX)
                    {
                        if (xres == 0)
                            ResX = thevideo.RawResX;
                        else if (xres > 2 && xres <= 1280)
                            ResX = xres;
                        else
                            ResX = 240;

                        if (yres == 0)
                            ResY = thevideo.RawResY;
                        else if (yres > 2 && yres <= 1280)
                            ResY = yres;
                        else
                            ResY = 180;

                        thevideo.SetResolution(ResX, ResY);
                    }

                    // Frames are copied only when the player reports a new one, so theBitmap keeps
                    // the last frame otherwise.
                    if (thevideo.NeedUpdate)
                    {
                        thevideo.UpdateFrame(true);
                        theBitmap.BuildFromVideo(thevideo);
                    }
                }
                
                // ResX and ResY are set back to the requested values, so with native size chosen
                // they hold 0, not the raw size, and the check above stays false until the next
                // menu change.
                ResX = xres;
                ResY = yres;

                if (theBitmap != null)
                    DA.SetData(0, theBitmap);

                // Each unpaused solve schedules the next one m_refresh ms later, which keeps
                // frames flowing without any input change.
                if(Paused == false)
                    OnPingDocument().ScheduleSolution(m_refresh, ScheduleDelegate);
            }
        }
    }
}
