/*
 * Builds a time-lapse strip image from successive frames and shows it inside a resizable component
 * on the Grasshopper canvas. On each solve, Additive_Timelapse copies the incoming bitmap and
 * passes it, with a rolling column index, to CopyPixelsToColumn on a persistent white canvas. The
 * index wraps at the image width, so old content is overwritten rather than cleared.
 * Additive_Timelapse_Attributes lays out the grips and handles border dragging through a resize
 * helper that lives across mouse-down, move and up. Its Render method reads TLBitmap and draws the
 * canvas, scaled, into the component body.
 */
using System;
using System.Linq;
using Grasshopper.Kernel;
using System.Drawing;
using Firefly_Bridge;
using Grasshopper;
using Grasshopper.Kernel.Types;
using System.Windows.Forms;

namespace Firefly_X
{
    public class Additive_Timelapse_Attributes : Grasshopper.Kernel.Attributes.GH_ComponentAttributes
    {
        //User editable values
        private static Size minimumsize = new Size(100, 100);
        /// <summary>
        /// These bounds limit dragging to between 100 and 800 units on each side; defaultsize is
        /// the size on creation.
        /// </summary>
        private static Size maximumsize = new Size(800, 800);
        private static Size defaultsize = new Size(240, 180);
        private static System.Windows.Forms.Padding pad = new Padding(5);
        /// <summary>
        /// This field is non-null only while a border drag is in progress, and it carries that drag
        /// state from mouse-down through mouse-move to mouse-up.
        /// </summary>
        private Grasshopper.GUI.Canvas.GH_ResizeBorder rb;
        private RectangleF innerrec = new RectangleF();
        private RectangleF menubar = new RectangleF();
        private const int MenuBarHeight = 22;
        /// <summary>
        /// This cursor is chosen by SetupCursor on hover and reapplied on every move during a drag,
        /// so the resize arrow stays visible.
        /// </summary>
        private Cursor m_cursor = Cursors.Arrow;

        internal Additive_Timelapse_Attributes(Additive_Timelapse component)
            : base(component)
        {
            // The size starts at 240 by 180 at the pivot; after that, the size comes from the
            // user's drags.
            this.Bounds = new RectangleF(this.Pivot, defaultsize);
        }
        /// <summary>
        /// Minimum size of component in canvas space units.
        /// </summary>
        protected Size MinimumSize
        {
            get
            {
                return minimumsize;
            }
        }
        /// <summary>
        /// Width of the sizing borders in canvas space units.
        /// </summary>
        protected System.Windows.Forms.Padding SizingBorders
        {
            get
            {
                return pad;
            }
        }
        /// <summary>
        /// Maximum size of component in canvas space units.
        /// </summary>
        protected Size MaximumSize
        {
            get
            {
                return maximumsize;
            }
        }

        /// <summary>
        /// Layout all of the elements that the user will need
        /// </summary>
        protected override void Layout()
        {
            // The bounds are rebuilt at the current pivot with the existing width and height, so
            // moving the component carries its resized body along. Base Layout is not called, so
            // grips are placed manually below.
            this.Bounds = new RectangleF(this.Pivot.X, this.Pivot.Y, this.Bounds.Width, this.Bounds.Height);
            this.innerrec = this.Bounds;
            // The preview area is inset 6 units on every side of the bounds.
            this.innerrec.Inflate(-6f, -6f);

            var comp = this.DocObject as Grasshopper.Kernel.GH_Component;

            // The counters start at 1, so grips fall at interior fractions of the height and never
            // on the top or bottom edge.
            int count_out = 1;
            int count_in = 1;
            foreach (var param in comp.Params)
            {
                if (param.Attributes.HasOutputGrip)
                {
                    // Outputs are spaced evenly down the right edge. With height 180 and one
                    // output, the spacing is 180/2 = 90, so the grip sits 90 below the top. The
                    // 4-by-4 grip bounds are centred on the pivot.
                    float space_O = this.Bounds.Height / (comp.Params.Output.Count + 1);
                    param.Attributes.Pivot = new PointF(this.Bounds.Right, this.Bounds.Top + space_O * count_out);
                    param.Attributes.Bounds = new RectangleF(this.Bounds.Right - 2f, this.Bounds.Top + space_O * count_out - 2f, 4, 4);
                    count_out++;
                }

                else if (param.Attributes.HasInputGrip)
                {
                    // Inputs use the same spacing on the left edge, counted against the number of
                    // inputs.
                    float space_I = this.Bounds.Height / (comp.Params.Input.Count + 1);
                    param.Attributes.Pivot = new PointF(this.Bounds.Left, this.Bounds.Top + space_I * count_in);
                    param.Attributes.Bounds = new RectangleF(this.Bounds.Left - 2f, this.Bounds.Top + space_I * count_in - 2f, 4, 4);
                    count_in++;
                }
            }
        }
        /// <summary>
        /// This returns a strip of MenuBarHeight along the bottom of the bounds, spanning the full
        /// width.
        /// </summary>
        public RectangleF MenuRectangle
        {
            get
            {
                var rec = this.menubar;
                rec.Y = this.Bounds.Bottom - Additive_Timelapse_Attributes.MenuBarHeight;
                rec.X = this.Bounds.X;
                rec.Height = Additive_Timelapse_Attributes.MenuBarHeight;
                rec.Width = Bounds.Width;
                return rec;
            }
        }
        public RectangleF InnerRectangle
        {
            get
            {
                return this.innerrec;
            }
        }
        public override Grasshopper.GUI.Canvas.GH_ObjectResponse RespondToMouseDown(Grasshopper.GUI.Canvas.GH_Canvas sender, Grasshopper.GUI.GH_CanvasMouseEvent e)
        {
            // Capture a list of border elements from the bounds.
            var elements = Grasshopper.GUI.Canvas.GH_Border.CreateBorders(Bounds, this.SizingBorders);
            rb = null;
            Grasshopper.GUI.Canvas.GH_Border selectedborder = null;
            // Loop through each element and test whether the point
            // in canvas sapce is within the element.
            foreach (Grasshopper.GUI.Canvas.GH_Border element in elements)
            {
                // If borders overlap at the click, the last matching element in the list wins.
                if (element.Contains(e.CanvasLocation))
                {
                    // A topological element was clicked, remember it.
                    selectedborder = element;
                }
            }
            if (selectedborder != null)
            {
                rb = new Grasshopper.GUI.Canvas.GH_ResizeBorder(selectedborder);
                // The resize is constrained to the minimum and maximum sizes. Capture keeps
                // subsequent mouse events routed here until release.
                rb.Setup(this, e.CanvasLocation, MinimumSize, MaximumSize);
                return Grasshopper.GUI.Canvas.GH_ObjectResponse.Capture;
            }
            else
            {
                rb = null;
                return base.RespondToMouseDown(sender, e);
            }
        }
        public override Grasshopper.GUI.Canvas.GH_ObjectResponse RespondToMouseMove(Grasshopper.GUI.Canvas.GH_Canvas sender, Grasshopper.GUI.GH_CanvasMouseEvent e)
        {
            if (this.rb != null)
            {
                System.Windows.Forms.Cursor.Current = m_cursor;
                RectangleF bounds;
                PointF pivot;
                rb.Solve(e.CanvasLocation, out bounds, out pivot);
                this.Pivot = pivot;
                this.Bounds = bounds;
                // Layout is expired so that the grips and the inner rectangle are recomputed for
                // the new bounds before the redraw.
                this.ExpireLayout();
                DocObject.OnDisplayExpired(true);
                return Grasshopper.GUI.Canvas.GH_ObjectResponse.Handled;
            }
            else
            {
                // When no drag is active, moving over a border only updates the cursor shape.
                SetupCursor(new System.Drawing.Point((int)e.CanvasX, (int)e.CanvasY));
                return Grasshopper.GUI.Canvas.GH_ObjectResponse.Handled;
            }
        }
        public override Grasshopper.GUI.Canvas.GH_ObjectResponse RespondToMouseUp(Grasshopper.GUI.Canvas.GH_Canvas sender, Grasshopper.GUI.GH_CanvasMouseEvent e)
        {
            if (this.rb != null)
            {
                // Clearing rb ends the drag, and returning Release gives up the mouse capture
                // taken on mouse-down.
                rb = null;
                return Grasshopper.GUI.Canvas.GH_ObjectResponse.Release;
            }
            return base.RespondToMouseUp(sender, e);
        }
        public void SetupCursor(Point canvasPoint)
        {

            var elements = Grasshopper.GUI.Canvas.GH_Border.CreateBorders(Bounds, this.SizingBorders);
            foreach (Grasshopper.GUI.Canvas.GH_Border element in elements)
            {
                if (element.Contains(canvasPoint))
                {
                    // Opposite corners share a diagonal cursor, and opposite edges share a
                    // straight one.
                    if (element.Topology == Grasshopper.GUI.Canvas.GH_BorderTopology.NorthEast || element.Topology == Grasshopper.GUI.Canvas.GH_BorderTopology.SouthWest)
                        m_cursor = Cursors.SizeNESW;
                    else if (element.Topology == Grasshopper.GUI.Canvas.GH_BorderTopology.West || element.Topology == Grasshopper.GUI.Canvas.GH_BorderTopology.East)
                        m_cursor = Cursors.SizeWE;
                    else if (element.Topology == Grasshopper.GUI.Canvas.GH_BorderTopology.North || element.Topology == Grasshopper.GUI.Canvas.GH_BorderTopology.South)
                        m_cursor = Cursors.SizeNS;
                    else if (element.Topology == Grasshopper.GUI.Canvas.GH_BorderTopology.NorthWest || element.Topology == Grasshopper.GUI.Canvas.GH_BorderTopology.SouthEast)
                        m_cursor = Cursors.SizeNWSE;
                    else
                        m_cursor = Cursors.Arrow;
                    System.Windows.Forms.Cursor.Current = m_cursor;
                }
            }

        }

        /// <summary>
        /// Render this component.
        /// </summary>
        protected override void Render(Grasshopper.GUI.Canvas.GH_Canvas canvas, Graphics graphics, Grasshopper.GUI.Canvas.GH_CanvasChannel channel)
        {
            // Wires are drawn here because the grip positions are custom. Each wire runs from an
            // input's pivot to its source's output grip, or to the source's pivot if the source
            // has no output grip.
            if (this.DocObject != null && channel == Grasshopper.GUI.Canvas.GH_CanvasChannel.Wires)
            {
                var comp = this.DocObject as Grasshopper.Kernel.GH_Component;
                foreach (var param in comp.Params.Input)
                {
                    foreach (var source in param.Sources)
                    {
                        if (source.Attributes.HasOutputGrip)
                            canvas.Painter.DrawConnection(param.Attributes.Pivot, new System.Drawing.PointF(source.Attributes.OutputGrip.X, source.Attributes.OutputGrip.Y),
                            Grasshopper.GUI.Canvas.GH_WireDirection.left, Grasshopper.GUI.Canvas.GH_WireDirection.right,
                            param.Attributes.Selected, source.Attributes.Selected,
                            Grasshopper.GUI.Canvas.GH_WireType.Beveled
                        );
                        else
                            canvas.Painter.DrawConnection(param.Attributes.Pivot, new System.Drawing.PointF(source.Attributes.Pivot.X, source.Attributes.Pivot.Y),
                            Grasshopper.GUI.Canvas.GH_WireDirection.left, Grasshopper.GUI.Canvas.GH_WireDirection.right,
                            param.Attributes.Selected, source.Attributes.Selected,
                            Grasshopper.GUI.Canvas.GH_WireType.Beveled
                        );
                    }
                }
            }
            
            if (channel == Grasshopper.GUI.Canvas.GH_CanvasChannel.Objects)
            {
                var color = Grasshopper.GUI.Canvas.GH_Palette.Normal;
                // The capsule colour follows the component's current runtime message level, so
                // warnings and errors show on the body.
                if (this.Owner.RuntimeMessageLevel == GH_RuntimeMessageLevel.Warning)
                    color = Grasshopper.GUI.Canvas.GH_Palette.Warning;
                else if (this.Owner.RuntimeMessageLevel == GH_RuntimeMessageLevel.Error)
                    color = Grasshopper.GUI.Canvas.GH_Palette.Error;

                Grasshopper.GUI.Canvas.GH_Capsule capsule = null;
                // The capsule is built from the full bounds, and grips are then added at each
                // parameter's laid-out height.
                capsule = Grasshopper.GUI.Canvas.GH_Capsule.CreateCapsule(Bounds, color, 6, 30);

                if (this.DocObject != null)
                {
                    var comp = this.DocObject as Grasshopper.Kernel.GH_Component;
                    foreach (var param in comp.Params)
                    {
                        if (param.Attributes.HasOutputGrip)
                            capsule.AddOutputGrip(param.Attributes.Pivot.Y);

                        if (param.Attributes.HasInputGrip)
                            capsule.AddInputGrip(param.Attributes.Pivot.Y);
                    }
                }

                capsule.Render(graphics, Selected, Owner.Locked, false);

                if (this.DocObject != null)
                {
                    var component = this.DocObject as Additive_Timelapse;
                    // A checker pattern is painted first, so transparent pixels of the time-lapse
                    // image show against it.
                    if (component != null && component.TLBitmap != null)
                    {
                        var pattern = new TextureBrush(Firefly_X.Properties.Resources.CheckerPattern);
                        pattern.WrapMode = System.Drawing.Drawing2D.WrapMode.Tile;
                        graphics.FillRectangle(pattern, InnerRectangle);
                        pattern.Dispose();

                        // Nearest-neighbour scaling keeps each sampled column as a sharp band
                        // instead of blurring neighbours together.
                        graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                        graphics.DrawImage(component.TLBitmap, InnerRectangle);
                    }
                    else
                    {
                        var pattern = new TextureBrush(Firefly_X.Properties.Resources.CheckerPattern);
                        pattern.WrapMode = System.Drawing.Drawing2D.WrapMode.Tile;
                        graphics.FillRectangle(pattern, InnerRectangle);
                        pattern.Dispose();

                        // if there is no bitmap to render, then render a warning icon.
                        Grasshopper.GUI.GH_GraphicsUtil.RenderCenteredIcon(graphics, InnerRectangle, Firefly_X.Properties.Resources.Icon_NoPreview);
                    }
                }


                // The shadow and black frame are drawn over the preview in both cases.
                Grasshopper.GUI.GH_GraphicsUtil.ShadowRectangle(graphics, Grasshopper.Kernel.GH_Convert.ToRectangle(InnerRectangle), 15, 50);
                graphics.DrawRectangle(Pens.Black, Grasshopper.Kernel.GH_Convert.ToRectangle(InnerRectangle));

            }
        }
    }
    public class Additive_Timelapse : GH_Component
    {
        /// <summary>
        /// This field is the document whose ObjectsDeleted handler UnregisterEvents detaches; it is
        /// set back to null there.
        /// </summary>
        private GH_Document mydoc;

        public Additive_Timelapse()
            : base("Additive Time Lapse", "Time Lapse", "Additive Time Lapse", "Firefly", "Vision")
        {

        }
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Bitmap To Sample", "Bmp", "Bitmap To Sample", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Firefly Bitmap", "Bmp", "Firefly Bitmap", GH_ParamAccess.item);
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("{60b0860f-163a-4a01-ade4-0ef8711d9e87}"); }
        }

        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.tertiary;
            }
        }

        // Use own icon
        protected override System.Drawing.Bitmap Icon
        {
            get { return Firefly_X.Properties.Resources.Icon_Timelapse; }
        }

        public override void CreateAttributes()
        {
            m_attributes = new Additive_Timelapse_Attributes(this);
        }

        /// <summary>
        /// It returns true without adding any items, and the base implementation is not called.
        /// </summary>
        public override bool AppendMenuItems(ToolStripDropDown iMenu)
        {
            return true;
        }

        // Events Stuff 
        public void UnregisterEvents()
        {
            // Removing a handler that was never attached has no effect, so this is harmless to
            // call more than once.
            Instances.DocumentServer.DocumentRemoved -= new Grasshopper.Kernel.GH_DocumentServer.DocumentRemovedEventHandler(OnDocRemoved);
            if (mydoc != null) mydoc.ObjectsDeleted -= new GH_Document.ObjectsDeletedEventHandler(ObjectsDeleted);
            mydoc = null;
        }

        public void OnDocRemoved(GH_DocumentServer ds, GH_Document doc)
        {
            // This local variable shadows the field. Events are detached when the component has no
            // document, or when its own document is the one removed.
            GH_Document mydoc = this.OnPingDocument();
            if (mydoc == null || object.ReferenceEquals(mydoc, doc)) UnregisterEvents();
        }

        public void ObjectsDeleted(Object sender, GH_DocObjectEventArgs e)
        {
            // Events are detached only when this component is among the deleted objects.
            if (e.Objects.Contains(this)) UnregisterEvents();
        }

        // Bitmap - window
        Firefly_Bitmap theBitmap = new Firefly_Bitmap();
        public Bitmap WindowsBitmap
        {
            get
            {
                if (theBitmap == null) return null;
                // This returns the latest copied input frame, or null if theBitmap is null.
                return theBitmap.Wbitmap;
            }
        }

        Firefly_Bitmap timelapsed_Bitmap = new Firefly_Bitmap();
        public Bitmap TLBitmap
        {
            get
            {
                if (timelapsed_Bitmap == null) return null;
                // Render reads this property for the preview; it is null only if the canvas is
                // null.
                return timelapsed_Bitmap.Wbitmap;
            }
        }

        /// <summary>
        /// This is the next column index to write. At -1 the next solve rebuilds the canvas, and
        /// the field is public, so other code can force a reset this way.
        /// </summary>
        public int row_counter = -1;

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Grasshopper.Kernel.Types.GH_ObjectWrapper ghc_bitmap = new GH_ObjectWrapper();

            if (DA.GetData(0, ref ghc_bitmap)) // (int,ref data)
            {
                try
                {
                    // If the wrapped value is not a Firefly_Bitmap, the cast throws; the catch
                    // below turns that into a warning and leaves the canvas as it was.
                    Firefly_Bitmap inputBitmap = (Firefly_Bitmap)ghc_bitmap.Value;

                    // Copy the bitmap into "theBitmap".
                    if (theBitmap == null) { theBitmap = inputBitmap.Clone(); }
                    else { inputBitmap.CopyPixelsTo(ref theBitmap); }

                    // Initialize the timelapsed bitmap if need be.
                    if (row_counter == -1 || timelapsed_Bitmap == null || timelapsed_Bitmap.Rx != theBitmap.Rx || timelapsed_Bitmap.Ry != theBitmap.Ry) { timelapsed_Bitmap = new Firefly_Bitmap(); timelapsed_Bitmap.SetSize(theBitmap.Rx, theBitmap.Ry); 
                    // A fresh canvas is filled with opaque white, so columns not yet written show
                    // as white. This happens on the first solve and whenever the input size
                    // changes.
                    for (int y = 0; y < timelapsed_Bitmap.Ry; y++) { for (int x = 0; x < timelapsed_Bitmap.Rx; x++) { timelapsed_Bitmap.pixels[x, y].R = 255; timelapsed_Bitmap.pixels[x, y].G = 255; timelapsed_Bitmap.pixels[x, y].B = 255; timelapsed_Bitmap.pixels[x, y].A = 255; } }
                    row_counter = 0;}

                    // Copy the bitmap to a column of the bitmap and then push the pixel limit beyond.
                    theBitmap.CopyPixelsToColumn(ref timelapsed_Bitmap, row_counter);
                    // The current frame goes in at index row_counter, then the index advances and
                    // wraps at the input width. With a width of 4, the indices run 0, 1, 2, 3, 0,
                    // so the oldest column is overwritten.
                    row_counter++;
                    // Wrap around at the right edge.
                    if (row_counter >= theBitmap.Rx) { row_counter = 0; }
                    
                    // Data was modified, so we need an update.
                    timelapsed_Bitmap.needupdate = true;
 
                }
                catch (InvalidCastException ex2)
                {
                    this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, ex2.Message.ToString());
                }

                // The output is set outside the try, so a failed cast still outputs the previous
                // canvas.
                if (timelapsed_Bitmap != null)
                {
                    DA.SetData(0, timelapsed_Bitmap);
                }
            }
        }
    }
}
