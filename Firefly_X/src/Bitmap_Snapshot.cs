/*
 * Saves a still of a Firefly bitmap to disk on request, inside Grasshopper. Each solve copies the
 * incoming bitmap's pixels into theBitmap and makes a fresh GDI copy in bmpin. While SaveNow is
 * set, that same solve freezes the frame into StillImage and, if a directory and a name are given,
 * writes bmpin to a path built from them. SaveNow is cleared once a solve gets past the input
 * checks, so one request is acted on by one solve. The output is StillImage once any still exists,
 * otherwise the live buffer. The file also holds the canvas attributes for
 * Bitmap_Snapshot_Sequence, which add a clickable Start tab below that component and change its
 * label while a recording runs.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Grasshopper.Kernel;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Parameters.Hints;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;
using Firefly_Bridge;

namespace Firefly_X
{
	/// <summary>
	/// Buffers, the save flag and the last path live in fields, so they persist from one solve to
	/// the next.
	/// </summary>
	public class Bitmap_Snapshot : GH_Component
	{
        /// <summary>
        /// Created up front, so each solve normally fills it by copying pixels from the input
        /// instead of allocating a new Firefly_Bitmap.
        /// </summary>
        private Firefly_Bitmap theBitmap = new Firefly_Bitmap();
        private GH_Document mydoc;
        /// <summary>
        /// Stays null until the first solve that runs with SaveNow set. From then on it is the
        /// output, so the output holds the frozen frame and not the live one.
        /// </summary>
        private Firefly_Bitmap StillImage;
        /// <summary>
        /// A one-shot request, cleared near the end of SolveInstance. An early return on a bad cast
        /// or an empty size leaves it set, so the request carries over to the next solve.
        /// </summary>
        public bool SaveNow;
        /// <summary>
        /// Persists between solves and is only rebuilt when both the directory and the name are
        /// non-empty. With empty text in either input, the previous path is kept and is what a save
        /// would use.
        /// </summary>
        public string fullpath = "";
        /// <summary>
        /// A separate GDI copy of theBitmap's Wbitmap, replaced on every solve; this copy is the
        /// one written to disk.
        /// </summary>
        public Bitmap bmpin;

        public Bitmap_Snapshot()
        : base("Snapshot", "Snapshot", "Save a snapshot of a Firefly Bitmap", "Firefly", "Vision")
        {
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Firefly Bitmap", "Bmp", "Firefly Bitmap to Save", GH_ParamAccess.item);
            pManager.AddTextParameter("File Directory", "Directory", "File Directory to Save Firefly Bitmap", GH_ParamAccess.item);
            // The directory and the name are optional, so the component still passes bitmaps
            // through without them; a save needs both.
            pManager[1].Optional = true;
            pManager.AddTextParameter("File Name", "Name", "File Name with Image Format Extension (.png, .bmp, .tif, .jpg, etc.)", GH_ParamAccess.item);
            pManager[2].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Firefly Bitmap", "Bmp", "Firefly Bitmap", GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_ObjectWrapper wrap_theMutableBitmap = new GH_ObjectWrapper();
            GH_String NewFileName = new GH_String();
            GH_String NewFileNameExt = new GH_String();

            // With no bitmap on input 0, nothing runs and the output is not set.
            if (DA.GetData(0, ref wrap_theMutableBitmap))
            {
                try
                {
                        // A non-Firefly value on the input throws InvalidCastException here, which
                        // the catch turns into a warning.
                        Firefly_Bitmap theInputBitmap = (Firefly_Bitmap)wrap_theMutableBitmap.Value;
                        if (theBitmap == null)
                            theBitmap = theInputBitmap.Clone();
                        else
                            theInputBitmap.CopyPixelsTo(ref theBitmap);
                        // If either Rx or Ry is zero or negative, the solve ends before bmpin,
                        // StillImage or the output are touched.
                        if (theBitmap.Rx <= 0 || theBitmap.Ry <= 0)
                        {
                            return;
                        }
                }
                catch (InvalidCastException ice)
                {
                    this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, ice.Message.ToString());
                    return;
                }
                // The previous copy is disposed before it is replaced, so only one GDI copy is
                // held at a time.
                if (bmpin != null) bmpin.Dispose();
                bmpin = new Bitmap(theBitmap.Wbitmap);

                if (bmpin != null)
                {
                    // Clones on the first request and copies pixels into the existing StillImage
                    // after that.
                    if (SaveNow)
                    {
                        if (StillImage == null)
                            StillImage = theBitmap.Clone();
                        else
                            theBitmap.CopyPixelsTo(ref StillImage);
                            
                    }
                }

                // Both optional inputs must supply data before any path is built or any save is
                // tried.
                if (DA.GetData(1, ref NewFileName) && DA.GetData(2, ref NewFileNameExt))
                {
                    string filename = "";
                    string FileExtension = "";

                    //Get Directory
                    if (NewFileName.Value.Length > 0 && NewFileNameExt.Value.Length > 0)
                    {
                        // Example: with directory "C:\shots" and name "my photo.PNG", the name
                        // splits into "my photo" and ".PNG". A separator is added and the space
                        // becomes an underscore, giving "C:\shots\my_photo.PNG". GetImageFormat
                        // then lowercases ".PNG" and picks Png.
                        fullpath = NewFileName.Value;

                        //Add Filename (with Image Format extension)
                        filename = System.IO.Path.GetFileNameWithoutExtension(NewFileNameExt.Value);
                        FileExtension = System.IO.Path.GetExtension(NewFileNameExt.Value);

                        // A separator is appended only when one is missing, so "C:\shots" and
                        // "C:\shots\" give the same path.
                        fullpath = fullpath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) ? fullpath : fullpath + System.IO.Path.DirectorySeparatorChar.ToString();

                        // Only spaces in the file name are replaced; the directory is used as
                        // given.
                        filename = filename.Replace(' ', '_');
                        filename += FileExtension;
                        fullpath += filename;
                    }
                    
                    // This test also passes for a path kept from an earlier solve.
                    if (fullpath.Length > 0)
                    {
                        if (SaveNow)
                        {     
                          SaveBitmap(bmpin, fullpath);
                        }
                    }
                }

                // Cleared here so that a later solve with no new request does not save again.
                SaveNow = false;

                if (StillImage != null)
                    DA.SetData(0, StillImage);
                else
                    DA.SetData(0, theBitmap);

            }
        }

        /// <summary>
        /// Removing a handler that is not attached does nothing, so this can be called more than
        /// once. Setting mydoc to null also makes later calls skip the document step.
        /// </summary>
        public void UnregisterEvents()
        {
            Grasshopper.Instances.DocumentServer.DocumentRemoved -= OnDocRemoved;
            if (mydoc != null)
            {
                
             mydoc.ObjectsDeleted -= ObjectsDeleted;   

            }
            mydoc = null;
        }

        public void OnDocRemoved(GH_DocumentServer ds, GH_Document doc)
        {

            // Unregisters when the component no longer belongs to any document, or when the
            // removed document is its own.
            GH_Document agh = OnPingDocument();
            if (agh == null || ReferenceEquals(agh, doc))
            {
               
                UnregisterEvents();
            }

        }

        public void ObjectsDeleted(object sender, GH_DocObjectEventArgs e)
        {
            // Acts only when this component is among the deleted objects, not when other objects
            // are deleted.
            if (e.Objects.Contains(this))
            {
               
                UnregisterEvents();

            }
        }

        public override Guid ComponentGuid
        {
            // Grasshopper uses this id to match saved components to this type, so it must stay
            // fixed.
            get { return new Guid("{b5f43f7a-d59d-404b-a21e-0a943f3c04c8}"); }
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
                return Firefly_X.Properties.Resources.Icon_Snapshot;
            }
        }

        public override void CreateAttributes()
        {
            m_attributes = new Snapshot_Attributes(this);
        }

        public override bool AppendMenuItems(ToolStripDropDown iMenu)
        {
            return true;
        }

        /// <summary>
        /// Returns the live buffer's Wbitmap itself, not a copy, or null when there is no buffer.
        /// </summary>
        public Bitmap WindowsBitmap { get { if (theBitmap == null) return null; else return theBitmap.Wbitmap; } }

        /// <summary>
        /// Null until a still has been taken.
        /// </summary>
        public Bitmap BitmapSnapshot { get { if (StillImage == null) return null; else return StillImage.Wbitmap; } }

        /// <summary>
        /// Maps the file extension to a format, ignoring case. A missing extension throws
        /// ArgumentException and an unlisted one throws NotImplementedException. SaveBitmap reports
        /// both, as it does a failed save, with a warning.
        /// </summary>
        private static ImageFormat GetImageFormat(string fileName)
        {
            string fileExt = System.IO.Path.GetExtension(fileName);
            if (String.IsNullOrEmpty(fileExt))
                throw new ArgumentException(string.Format("Unable to determine file extension for fileName: {0}", fileName));

            // Example: "shot.TIFF" gives ".TIFF", which lowercases to ".tiff" and maps to Tiff.
            switch (fileExt.ToLower())
            {
                case ".bmp":
                    return ImageFormat.Bmp;
                case ".gif":
                    return ImageFormat.Gif;
                case ".ico":
                    return ImageFormat.Icon;
                case ".jpg":
                case ".jpeg":
                    return ImageFormat.Jpeg;
                case ".png":
                    return ImageFormat.Png;
                case ".tif":
                case ".tiff":
                    return ImageFormat.Tiff;
                case ".wmf":
                    return ImageFormat.Wmf;

                default:
                    throw new NotImplementedException();

            }
        }

        /// <summary>
        /// Picks the format from the extension of the path it is given. Because every exception is
        /// turned into a warning, a bad path or a failed write never stops the solve.
        /// </summary>
        public void SaveBitmap(Bitmap bmp, string filename)
        {
            try 
            {
                ImageFormat bmpFormat = GetImageFormat(filename);
                bmp.Save(filename, bmpFormat);

            }
            catch (Exception ice)
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, ice.Message.ToString());
            }

        }

    }

    /// <summary>
    /// Adds a Start tab to the bottom of a Bitmap_Snapshot_Sequence on the canvas. A click starts a
    /// recording, and the tab shows grey "Recording" while Is_Processing is true.
    /// </summary>
    public class Snapshot_Sequence_Attributes : GH_ComponentAttributes
    {
        private RectangleF MenuRec = new RectangleF();
        /// <summary>
        /// Height of the tab in canvas units. Layout adds it to the component's height, and the tab
        /// text box uses it less 2.
        /// </summary>
        const Int32 MenuTabHeight = 22;

        internal Snapshot_Sequence_Attributes(Bitmap_Snapshot_Sequence component)
          : base(component)
        {
        }

        /// <summary>
        /// Lets the base lay out the body, then keeps the same location and width and grows the
        /// height by the tab. Example: base bounds of 100x60 at (10,20) become 100x82, so the tab
        /// covers y 80 to 102.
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

        /// <summary>
        /// Recomputed from Bounds on every call, so it always follows the component when it is
        /// moved or laid out again.
        /// </summary>
        public RectangleF MenuRectangleTab
        {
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
            // The component is fetched through DocObject so that its Start_Sequence flag can be
            // set.
            Bitmap_Snapshot_Sequence comp = DocObject as Bitmap_Snapshot_Sequence;
            if (MenuRectangleTab.Contains(e.CanvasLocation))
            {
                // On a locked component a click on the tab is consumed and starts nothing.
                if (Owner.Locked)
                {
                    return GH_ObjectResponse.Handled;
                }
                else
                {
                    // Sets the flag and expires the solution with a recompute, so SolveInstance
                    // runs at once and begins the run. The method then falls through to the base,
                    // which still handles the click for selection and dragging.
                    comp.Start_Sequence = true;
                    comp.ExpireSolution(true);
                }
            }
            return base.RespondToMouseDown(sender, e);
        }

        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // Mouse-up inside the tab is consumed, so the base sees no release for a press there.
            if (MenuRectangleTab.Contains(e.CanvasLocation))
            {
                return GH_ObjectResponse.Handled;
            }
            return base.RespondToMouseUp(sender, e);
        }

        public override void SetupTooltip(PointF canvasPoint, GH_TooltipDisplayEventArgs e)
        {
            // A tab-specific tooltip over the tab; anywhere else the base tooltip is used.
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
            // The base draws the body and parameters first, so the tab capsule is drawn on top in
            // the Objects channel.
            base.Render(canvas, graphics, channel);
            Bitmap_Snapshot_Sequence comp = DocObject as Bitmap_Snapshot_Sequence;

            if (channel == GH_CanvasChannel.Wires)
            {
                // Incoming wires are drawn again on the Wires channel with default display.
                RenderIncomingWires(canvas.Painter, Owner.Params.Input, GH_ParamWireDisplay.@default);
            }
            if (channel == GH_CanvasChannel.Objects)
            {
                
                GH_Capsule Capsule = null;

                // Grey while a run is in progress, black otherwise, matching the "Recording" and
                // "Start" labels below.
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
                // The text box is inset 1 unit at the top and bottom of the 22-unit tab.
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
