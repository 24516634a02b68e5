/*
 * Shows the live Kinect V2 video as a bitmap on the canvas. On each solve it copies one stream
 * from KinectManager's shared buffers (color, depth or infrared) into a Firefly_Bitmap. It skips
 * source pixels by the stride dn_sample and outputs the result. It then schedules its own next
 * solve after 20 ms unless Paused is set. Context-menu handlers keep the resolution flags and
 * input flags mutually exclusive and recompute dn_sample and the frame size. The first solve hooks
 * document events so UnregisterEvents can release the sensor reference taken with
 * KinectManager.AddRef.
 */
using System;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Firefly;
using Firefly.Kinect.V2;
using Firefly_Bridge;
using Firefly_X;

namespace Firefly.Kinect.V2
{
  public class Kinect_VideoStream : GH_Component
  {
   public override System.Guid ComponentGuid
    {
      get { return new Guid("{a0cfaca0-cb1e-4fe5-a91d-85b42952d646}"); }
    }

    public override GH_Exposure Exposure
    {
      get { return GH_Exposure.senary; }
    }

    protected override System.Drawing.Bitmap Icon
    {
      get { return Firefly.Kinect.V2.Properties.Resources.Icon_KinectV2_VideoStream2; }

    }


    //Resolution & Type--
    public bool _vres0 = false;
    /// <summary>
    /// _vres0, _vres1 and _vres2 are the Fine, Medium and Coarse checkmarks; each resolution
    /// handler sets one of them and clears the other two.
    /// </summary>
    public bool _vres1 = false;
    public bool _vres2 = true;
    public bool _vidColor = true;
    public bool _vidDepth = false;
         public bool _vidIR = false;


         /// <summary>
         /// Buffer that SolveInstance resizes, fills and outputs; the canvas attributes also read
         /// it through WindowsBitmap, IsCornerWhite and FPS.
         /// </summary>
         private Firefly_Bitmap KinectBitmap = new Firefly_Bitmap();
         /// <summary>
         /// Starts at the color frame dimensions to match the default Color input; the input
         /// handlers switch these between color and depth sizes.
         /// </summary>
         public int img_Width = KinectManager.CWidth;
         public int img_Height = KinectManager.CHeight;
         /// <summary>
         /// Sampling stride: output size is the frame size divided by this (integer division), and
         /// only every dn_sample-th row and column is copied. The start value 5 matches the default
         /// Coarse color setting.
         /// </summary>
         private int dn_sample = 5;

         /// <summary>
         /// Toggled by the pause button in the attributes; while true, SolveInstance stops
         /// rescheduling itself, so the image freezes.
         /// </summary>
         public bool Paused;

         public Kinect_VideoStream()
            : base("Kinect V2 Video Stream", "Video Stream",
              "Stream video data from the Kinect sensor.",
              "Firefly", "Vision")
    {
    }
    #region Inputs and Output

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
    }
    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      // The single output, index 0, carries the Firefly_Bitmap itself rather than a converted
      // image.
      pManager.Register_GenericParam("Raw Video Bitmap", "B", "Raw Video Bitmap");
    }
    #endregion

    #region Menu Override, Additional UI
    public override bool AppendMenuItems(ToolStripDropDown iMenu)
    {
      var subitem = new MenuHeaderItem();
      subitem.Text = "Video Resolution:";
      subitem.Font = GH_FontServer.StandardItalic;
      iMenu.Items.Add(subitem);

      Menu_AppendItem(iMenu, "Fine", VideoRes0_Clicked, true, _vres0);
      Menu_AppendItem(iMenu, "Medium", VideoRes1_Clicked, true, _vres1);
      Menu_AppendItem(iMenu, "Coarse", VideoRes2_Clicked, true, _vres2);

      // delimiter
      Menu_AppendSeparator(iMenu);

      var subitem2 = new MenuHeaderItem();
      subitem2.Text = "Video Input:";
      subitem2.Font = GH_FontServer.StandardItalic;
      iMenu.Items.Add(subitem2);

      Menu_AppendItem(iMenu, "Color", VideoInputColor, true, _vidColor);
      Menu_AppendItem(iMenu, "Depth", VideoInputDepth, true, _vidDepth);
      Menu_AppendItem(iMenu, "Infrared", VideoInputIR, true, _vidIR);

      return true;
    }

    private void VideoRes0_Clicked(Object sender, EventArgs e)
    {
      _vres0 = true;
      _vres1 = false;
      _vres2 = false;

      // Fine copies every pixel, whatever the input.
      dn_sample = 1;
    }
    private void VideoRes1_Clicked(Object sender, EventArgs e)
    {
      _vres0 = false;
      _vres1 = true;
      _vres2 = false;

      // The Medium stride depends on the input: 3 for color, 2 for depth or infrared. If no input
      // flag is set, dn_sample keeps its old value.
      if (_vidColor == true)
      {
        dn_sample = 3;
      }
      else if (_vidDepth == true)
      {
        dn_sample = 2;
      }
      else if (_vidIR == true)
      {
        dn_sample = 2;
      }
    }
    private void VideoRes2_Clicked(Object sender, EventArgs e)
    {
      _vres0 = false;
      _vres1 = false;
      _vres2 = true;

      if (_vidColor == true)
      {
        dn_sample = 5;
      }
      else if (_vidDepth == true)
      {
        dn_sample = 4;
      }
      else if (_vidIR == true)
      {
        dn_sample = 4;
      }
    }


    /// <summary>
    /// Choosing Color also resets the resolution to Coarse, so the if chain below always takes the
    /// _vres2 branch and sets dn_sample to 5.
    /// </summary>
    private void VideoInputColor(Object sender, EventArgs e)
    {
      _vidColor = true;
      _vidDepth = false;
            _vidIR = false;

      img_Width = KinectManager.CWidth;
      img_Height = KinectManager.CHeight;

      _vres0 = false;
      _vres1 = false;
      _vres2 = true;


      if (_vres0 == true)
      {
        dn_sample = 1;
      }
      else if (_vres1 == true)
      {
        dn_sample = 3;
      }
      else if (_vres2 == true)
      {
        dn_sample = 5;
      }
    }

    /// <summary>
    /// Depth uses the depth frame size and resets to Medium, so the chain below always ends with
    /// dn_sample = 2.
    /// </summary>
    private void VideoInputDepth(Object sender, EventArgs e)
    {
      _vidColor = false;
      _vidDepth = true;
            _vidIR = false;


      img_Width = KinectManager.DWidth;
      img_Height = KinectManager.DHeight;

      _vres0 = false;
      _vres1 = true;
      _vres2 = false;

      if (_vres0 == true)
      {
        dn_sample = 1;
      }
      else if (_vres1 == true)
      {
        dn_sample = 2;
      }
      else if (_vres2 == true)
      {
        dn_sample = 4;
      }
    }

        /// <summary>
        /// Infrared shares the depth frame size and, like Depth, resets to Medium with dn_sample =
        /// 2.
        /// </summary>
        private void VideoInputIR(Object sender, EventArgs e) {
            _vidColor = false;
            _vidDepth = false;
            _vidIR = true;


            img_Width = KinectManager.DWidth;
            img_Height = KinectManager.DHeight;

            _vres0 = false;
            _vres1 = true;
            _vres2 = false;

            if (_vres0 == true) {
                dn_sample = 1;
            }
            else if (_vres1 == true) {
                dn_sample = 2;
            }
            else if (_vres2 == true) {
                dn_sample = 4;
            }
        }

    #endregion

    /// <summary>
    /// Document whose events are hooked; null means not yet hooked, which SolveInstance uses to
    /// hook them once.
    /// </summary>
    GH_Document mydoc;
    #region Event Handling
    /// <summary>
    /// Detaches both handlers and releases the sensor reference only if one was acquired. Nulling
    /// mydoc and kinectSensor lets a later solve hook events and call AddRef again.
    /// </summary>
    public void UnregisterEvents()
    {
      Instances.DocumentServer.DocumentRemoved -= OnDocRemoved;

      if (mydoc != null)
      {
        mydoc.ObjectsDeleted -= ObjectsDeleted;
      }
      mydoc = null;

      if (kinectSensor != null)
        KinectManager.RemoveRef();
      kinectSensor = null;
    }

    /// <summary>
    /// Fires for every document removed from the server; it only unregisters when that document is
    /// this component's own, or the component no longer belongs to any document.
    /// </summary>
    public void OnDocRemoved(GH_DocumentServer ds, GH_Document doc)
    {
      var currDoc = OnPingDocument();

      if (currDoc == null || object.ReferenceEquals(currDoc, doc))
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
    #endregion


    /// <summary>
    /// Callback for ScheduleSolution: expiring without recomputing lets the scheduled solution
    /// rerun SolveInstance, which schedules again, forming the polling loop.
    /// </summary>
    void ScheduleDelegate(GH_Document doc)
    {
      ExpireSolution(false);
    }




    public System.Drawing.Bitmap WindowsBitmap
    {
      get { if (KinectBitmap == null) return null; else return KinectBitmap.Wbitmap; }
    }

    public bool IsCornerWhite
    {
      get { return KinectBitmap.IsCornerWhite; }
    }

    public int FPS
    {
      get { return KinectBitmap.FPS; }
    }

    Microsoft.Kinect.KinectSensor kinectSensor;

    #region Solution Function
    protected override void SolveInstance(IGH_DataAccess DA)
    {

      // OnPingDocument is assumed non-null here; both handlers are attached together, once per
      // hook.
      if (mydoc == null)
      {
        mydoc = OnPingDocument();
        Instances.DocumentServer.DocumentRemoved += OnDocRemoved;
        mydoc.ObjectsDeleted += ObjectsDeleted;
      }

      // Resizes only when the target size changed, e.g. after a menu pick, so the buffer is not
      // reallocated every frame.
      if (KinectBitmap.Rx != img_Width/ dn_sample || KinectBitmap.Ry != img_Height/ dn_sample)
      {
        KinectBitmap.SetSize(img_Width/ dn_sample, img_Height/ dn_sample);
      }

      // Acquires the sensor lazily. If AddRef throws, the message becomes a warning, but
      // kinectSensor stays set, so AddRef is not retried.
      if (kinectSensor == null)
      {
        kinectSensor = KinectManager.Sensor;
        if (kinectSensor != null)
        {
          try
          {
            KinectManager.AddRef();
          }
          catch (Exception ex)
          {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, ex.Message);
          }
        }
      }

      // Without a new frame, the previous pixels are output again unchanged.
      if (KinectManager.gotframe)
      {
        // Convert Kinect Image and write it into internal buffer
        int c = 0;
        int dcu_w = (img_Width / dn_sample);
        int dcu_h = (img_Height / dn_sample);
        int nchannels = 4;
        for (int y = 0; y < dcu_h; ++y)
        {
          for (int x = 0; x < dcu_w; ++x)
          {
            // Byte offset of the sampled source pixel, 4 bytes each, in rows of dcu_w*dn_sample
            // pixels. E.g. dn_sample 2, dcu_w 100, x 3, y 1: (200+3)*8 = 1624 bytes = pixel 406 =
            // row 2, column 6.
            c = (y * dn_sample * dcu_w + x) * (nchannels * dn_sample);
                    if (_vidColor)
                    {
                        // Source bytes are in B, G, R order at c+0..c+2; each row is written to
                        // dcu_h-y-1, which reverses the row order in pixels.
                        KinectBitmap.pixels[x, dcu_h - y-1].B = KinectManager.KColors[c + 0];
                        KinectBitmap.pixels[x, dcu_h - y-1].G = KinectManager.KColors[c + 1];
                        KinectBitmap.pixels[x, dcu_h - y-1].R = KinectManager.KColors[c + 2];
                    }
                    else if (_vidDepth)
                    {
                        KinectBitmap.pixels[x, dcu_h - y-1].B = KinectManager.DepthImgBuffer[c + 0];
                        KinectBitmap.pixels[x, dcu_h - y-1].G = KinectManager.DepthImgBuffer[c + 1];
                        KinectBitmap.pixels[x, dcu_h - y-1].R = KinectManager.DepthImgBuffer[c + 2];
                    }
                    else if (_vidIR)
                    {
                        KinectBitmap.pixels[x, dcu_h - y-1].B = KinectManager.IRImgBuffer[c + 0];
                        KinectBitmap.pixels[x, dcu_h - y-1].G = KinectManager.IRImgBuffer[c + 1];
                        KinectBitmap.pixels[x, dcu_h - y-1].R = KinectManager.IRImgBuffer[c + 2];
                    }
                    // The fourth source byte is ignored and every pixel is made fully opaque.
                    KinectBitmap.pixels[x, dcu_h - y-1].A = 255;
          }
        }
        // Set only after a copy, so an unchanged frame leaves the flag as it was.
        KinectBitmap.needupdate = true;
      }

      // Output happens even before the first frame arrives, giving the blank buffer.
      if (KinectBitmap != null)
        DA.SetData(0, KinectBitmap);

      if (Paused == false)
      {
        // Queues the next solve 20 ms ahead; unpausing through the attributes restarts this loop
        // via ExpireSolution(true).
        OnPingDocument().ScheduleSolution(20, ScheduleDelegate);
      }
    }
    #endregion

    public override void CreateAttributes()
    {
      // Replaces the standard component look with the resizable video preview.
      m_attributes = new Kinect_VideoStream_Attributes(this);
    }

  }
}
