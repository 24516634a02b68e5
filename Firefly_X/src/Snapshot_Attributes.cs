/*
 * Draws a resizable Grasshopper component box that previews the image held by a Bitmap_Snapshot
 * and offers a save button in its lower right corner. Layout rebuilds the box from the current
 * pivot and size, then spaces the input grips along the left edge and the output grips along the
 * right edge. Render draws the wires, the capsule, a checkerboard backdrop, the preview image and
 * the save icon. The three mouse handlers share the rb field: a press on an edge band starts a
 * resize, each move resizes, and the release ends it. A press on the save button sets SaveNow on
 * the component and expires its solution.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Types;

using Firefly_Bridge;

namespace Firefly_X
{
    /// <summary>
    /// Attributes for the Snapshot camera, incorporates a preview boz
    /// </summary> 
    public class Snapshot_Attributes : GH_ComponentAttributes
    {
        /// <summary>
        /// Minimum and maximum sizes are handed to GH_ResizeBorder.Setup at the start of every drag
        /// as the limits of the resize.
        /// </summary>
        private static Size minimumsize = new Size(100, 100);
        private static Size maximumsize = new Size(800, 800);
        /// <summary>
        /// Size applied in the constructor. After that, only resize drags change it.
        /// </summary>
        private static Size defaultsize = new Size(240, 180);
        /// <summary>
        /// Padding given to GH_Border.CreateBorders to build the edge bands that count as resize
        /// grabs.
        /// </summary>
        private static Padding pad = new Padding(5);

        /// <summary>
        /// Non-null only between a press on an edge band and the next mouse up. RespondToMouseMove
        /// uses this to tell a resize drag from a plain hover.
        /// </summary>
        private GH_ResizeBorder rb;             //Grips the shapeshifter!

        /// <summary>
        /// Rectangles
        /// </summary> 
        private RectangleF innerrec = new RectangleF();
        /// <summary>
        /// Serves only as a starting value for MenuRectangle, which overwrites all four of its
        /// fields.
        /// </summary>
        private RectangleF menubar = new RectangleF();
        /// <summary>
        /// Recomputed by each Layout. It is hit-tested for clicks and the cursor, and Render draws
        /// the save icon into it.
        /// </summary>
        private RectangleF saverec = new RectangleF();

        /// <summary>
        /// cursor for the shapeshifter!
        /// </summary> 
        private Cursor m_cursor = Cursors.Arrow;        


        internal Snapshot_Attributes(Bitmap_Snapshot component)
            : base(component)
        {
            // Pivot is the component's canvas position. The box starts at the default 240 by 180.
            Bounds = new RectangleF(Pivot, defaultsize);
        }




        protected Size MinimumSize
        {
            get { return minimumsize; }
        }
        protected Padding SizingBorders
        {
            get { return pad; }
        }
        protected Size MaximumSize
        {
            get { return maximumsize; }
        }

        //Draws the layout of the component
        protected override void Layout()
        {
            // Rebuilding Bounds from Pivot lets a canvas move shift the box while it keeps the
            // size from the last resize.
            Bounds = new RectangleF(Pivot.X, Pivot.Y, Bounds.Width, Bounds.Height);

            //Get the bounds of the component
            innerrec = Bounds;
            // The preview area sits 6 px inside every edge, so a 240 by 180 box gives a 228 by 168
            // preview.
            innerrec.Inflate(-6, -6);

            GH_Component comp = base.DocObject as GH_Component;

            //Initialize the wire dots!
            int hitcount = 1;
            // Inputs and outputs are spaced independently, so each kind has its own counter. Both
            // counters start at 1 so that no grip lands on a corner.
            int hitcount2 = 1;

            //Hardcoded save button size
            saverec.Width = 24;
            saverec.Height = 24; // 24px
            // Places the button a further 6 px in from the preview's right and bottom edges. For a
            // box at 0,0 of size 240 by 180, X = 6 + 228 - 30 = 204 and Y = 6 + 168 - 30 = 144.
            saverec.X = innerrec.X + innerrec.Width - 24 - 6; // 6px border padding
            saverec.Y = innerrec.Y + innerrec.Height - 24 - 6; // 6px border padding

            foreach (IGH_Param param in comp.Params)
            {

                if (param.Attributes.HasOutputGrip)
                {
                    // Splits the height into Count + 1 gaps. With one output on a 180 px box the
                    // step is 90, so the grip sits at the vertical middle.
                    float heightstep = Bounds.Height / (comp.Params.Output.Count + 1f);
                    param.Attributes.Pivot = new PointF(Bounds.Right, Bounds.Top + heightstep * hitcount);
                    // A 4 by 4 hit box centred on the grip pivot.
                    param.Attributes.Bounds = new RectangleF((Bounds.Right - 2), (Bounds.Top + heightstep * hitcount) - 2, 4, 4);
                    hitcount = hitcount + 1;
                }

                if (param.Attributes.HasInputGrip)
                {
                    float heightstep = Bounds.Height / (comp.Params.Input.Count + 1f);
                    // Inputs use the same spacing on the left edge. Two inputs on a 180 px box
                    // give a step of 60 and offsets of 60 and 120.
                    param.Attributes.Pivot = new PointF(Bounds.Left, Bounds.Top + heightstep * hitcount2);                                                
                    param.Attributes.Bounds = new RectangleF((Bounds.Left  - 2)  , (Bounds.Top + heightstep * hitcount2) - 2, 4, 4);
                    hitcount2 = hitcount2 + 1;
                }



            } //Closes foreach param
        } //Closes layout




        #region menu components
        /// <summary>
        /// rectangle for the menu button
        /// </summary>
        
        public RectangleF MenuRectangle
        {
            get
            {
                RectangleF rec_menu = menubar;

                // A strip MenuBarHeight tall that spans the full width along the bottom of Bounds.
                rec_menu.Y = Bounds.Bottom - MenuBarHeight;
                rec_menu.X = Bounds.X;
                rec_menu.Height = MenuBarHeight;
                rec_menu.Width = Bounds.Width;
                return rec_menu;
            }
        }

        private const int MenuBarHeight = 22;

        public RectangleF SaveButton
        {
            get
            {
                return saverec;
            }
        }

        public RectangleF InnerRectangle
        {
            get 
            {
                return innerrec;
            }
        }


        private const int SaveButtonHeight = 24;

        #endregion

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // The bands are built from the current Bounds on every press, so hit tests follow the
            // latest size.
            List<GH_Border> borders = GH_Border.CreateBorders(Bounds, SizingBorders);
            rb = null;
            GH_Border border = null;

            #region save button response

            // Expiring the solution makes the component solve again with SaveNow set. This branch
            // does not return, so control still reaches the border test below.
            if (SaveButton.Contains(e.CanvasLocation))
            {
                Bitmap_Snapshot comp = base.DocObject as Bitmap_Snapshot;
                comp.SaveNow = true;
                comp.ExpireSolution(true);                
            }
            
            #endregion

            #region border response (shape shifter grabbed)
            //If we hit a border, pick it up and resize it like Vegeta
            foreach (GH_Border border2 in borders)
            {
                // The loop does not break. If several bands contain the point, the last one in the
                // list is used.
                if (border2.Contains(e.CanvasLocation))
                {
                    border = border2;
                }
            }

            if (border != null)
            {
                rb = new GH_ResizeBorder(border);
                // Setup records the grab point and the size limits. Returning Capture sends the
                // following move and up events to this object.
                rb.Setup(this, e.CanvasLocation, MinimumSize, MaximumSize);
                return GH_ObjectResponse.Capture;
            }
            else
            {
                rb = null;
                return base.RespondToMouseDown(sender, e);
            }
            #endregion
        }//close mouse down


        public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (rb != null)
            {
                // Reuses the cursor that SetupTheCursor chose when the press happened, so the
                // resize arrow stays visible during the drag.
                Cursor.Current = m_cursor;
                RectangleF bounds;
                PointF pivot;
                // Solve turns the pointer position into new bounds and a new pivot. ExpireLayout
                // then makes Layout reposition the grips and the save button for the new size
                // before the redraw.
                rb.Solve(e.CanvasLocation, out bounds, out pivot);
                Pivot = pivot;
                Bounds = bounds;
                ExpireLayout();
                base.DocObject.OnDisplayExpired(true);
                return GH_ObjectResponse.Handled;
            }

            // Without a drag, only the cursor is updated.
            SetupTheCursor(new Point((int)e.CanvasX, (int)e.CanvasY));
            return GH_ObjectResponse.Handled;

        }//close mouse move

        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (rb != null)
            {
                // Clearing rb ends the drag. Release gives up the capture taken on mouse down.
                rb = null;
                return GH_ObjectResponse.Release;
            }

            return base.RespondToMouseUp(sender, e);
        }//close mouse up

        public void SetupTheCursor(Point canvasPoint)
        {
            //Cursor
            if (SaveButton.Contains(canvasPoint))
            {
                // Hand cursor over the save button. The border checks below can still override it.
                m_cursor = Cursors.Hand;
            }
            else
            {
                m_cursor = Cursors.Arrow;

            }


            #region shapeshifter arrow
            //Cursors and shaping

            List<GH_Border> borders = GH_Border.CreateBorders(Bounds, SizingBorders);
            // As in RespondToMouseDown, a band later in the list overrides an earlier one when
            // both contain the point.
            foreach (GH_Border border in borders)
            {
                if (border.Contains(canvasPoint))
                {
                    if (border.Topology == GH_BorderTopology.Left || border.Topology == GH_BorderTopology.Right)
                    {
                        m_cursor = Cursors.SizeWE;
                    }
                    else if (border.Topology == GH_BorderTopology.Top || border.Topology == GH_BorderTopology.Bottom)
                    {
                        m_cursor = Cursors.SizeNS;
                    }
                    else if (border.Topology == GH_BorderTopology.NorthWest || border.Topology == GH_BorderTopology.SouthEast)
                    {
                        m_cursor = Cursors.SizeNWSE;
                    }
                    else if (border.Topology == GH_BorderTopology.NorthEast || border.Topology == GH_BorderTopology.SouthWest)
                    {
                        m_cursor = Cursors.SizeNESW;
                    }
                    else
                    {
                        m_cursor = Cursors.Arrow;
                    }
                }
            }
            #endregion
            Cursor.Current = m_cursor;

        }


        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            #region wires

            // This class draws its own wires. Each wire runs from an input's pivot to the source's
            // output grip, or to the source's pivot when the source has no output grip.
            if (DocObject != null && channel == GH_CanvasChannel.Wires)
            {
                GH_Component comp = DocObject as GH_Component;

                foreach (IGH_Param param in comp.Params.Input)
                {
                    foreach (IGH_Param source_param in param.Sources)
                    {
                        //Hacked Wire Renders
                        if (source_param.Attributes.HasOutputGrip)
                        {
                            canvas.Painter.DrawConnection(param.Attributes.Pivot, new PointF(source_param.Attributes.OutputGrip.X, source_param.Attributes.OutputGrip.Y), GH_WireDirection.left, GH_WireDirection.right, param.Attributes.Selected, source_param.Attributes.Selected, GH_WireType.capsule);
                        }
                        else
                        {
                            canvas.Painter.DrawConnection(param.Attributes.Pivot, new PointF(source_param.Attributes.Pivot.X, source_param.Attributes.Pivot.Y), GH_WireDirection.left, GH_WireDirection.right, param.Attributes.Selected, source_param.Attributes.Selected, GH_WireType.capsule);
                        }
                    }
                }
            }

            #endregion


            #region component render

            if (channel == GH_CanvasChannel.Objects)
            {
                GH_Palette palette = GH_Palette.Normal;
                // The palette follows the component's runtime message level, so a warning or error
                // raised during solving tints the box.
                if (base.Owner.RuntimeMessageLevel == GH_RuntimeMessageLevel.Warning)
                {
                    palette = GH_Palette.Warning;
                }
                else if (base.Owner.RuntimeMessageLevel == GH_RuntimeMessageLevel.Error)
                {
                    palette = GH_Palette.Error;
                }

                GH_Capsule capsule = null;
                // The capsule covers the full Bounds. Its grips go at the pivot Y values that
                // Layout assigned, so they match the wire endpoints.
                capsule = GH_Capsule.CreateCapsule(Bounds, palette,6,30);

                if (DocObject != null)
                {
                    GH_Component comp = DocObject as GH_Component;

                    foreach (IGH_Param param in comp.Params)
                    {

                        if (param.Attributes.HasOutputGrip)
                        {
                            capsule.AddOutputGrip(param.Attributes.Pivot.Y);
                        }
                        if (param.Attributes.HasInputGrip)
                        {
                            capsule.AddInputGrip(param.Attributes.Pivot.Y);
                        }

                    } //Closes foreach param
                }//Closes DocObject != null if


                //Draw the component
                capsule.Render(graphics, Selected, base.Owner.Locked, false);

                ////DRAW BITMAP PREVIEW, UPPER INNER RECTANGLE

                #region try to draw bitmap
                if (DocObject != null)
                {
                    Bitmap_Snapshot comp = DocObject as Bitmap_Snapshot;
                    if (comp != null)
                    {
                        // The checker backdrop shows through any transparent pixels.
                        // BitmapSnapshot is drawn when present, and WindowsBitmap otherwise.
                        if (comp.WindowsBitmap != null)
                        {
                            //Set
                            TextureBrush t_brush = new TextureBrush(Firefly_X.Properties.Resources.CheckerPattern);
                            t_brush.WrapMode = System.Drawing.Drawing2D.WrapMode.Tile;
                            graphics.FillRectangle(t_brush, InnerRectangle);
                            t_brush.Dispose();

                            // Nearest-neighbour sampling keeps hard pixel edges when a small image
                            // is stretched over the preview area.
                            graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                            if (comp.BitmapSnapshot != null)
                            {
                                graphics.DrawImage(comp.BitmapSnapshot, InnerRectangle);
                            }
                            else
                            {
                                graphics.DrawImage(comp.WindowsBitmap, InnerRectangle);
                            }

                            //Render the save icon
                            GH_GraphicsUtil.RenderCenteredIcon(graphics, SaveButton, Firefly_X.Properties.Resources.Icon_Snapshot_Up);
                        }
                        else
                        {
                            //Set
                            TextureBrush t_brush = new TextureBrush(Firefly_X.Properties.Resources.CheckerPattern);
                            t_brush.WrapMode = System.Drawing.Drawing2D.WrapMode.Tile;
                            graphics.FillRectangle(t_brush, InnerRectangle);
                            t_brush.Dispose();

                            // With no bitmap, a placeholder icon is centred in the preview and no
                            // save icon is drawn, yet presses on the save region are still
                            // handled.
                            GH_GraphicsUtil.RenderCenteredIcon(graphics, InnerRectangle, Firefly_X.Properties.Resources.Icon_NoPreview);
                        }

                    }
                }
                #endregion



                //Make it pretty
                GH_GraphicsUtil.ShadowRectangle(graphics, Grasshopper.Kernel.GH_Convert.ToRectangle(InnerRectangle));
                // The outline is drawn last so that it sits on top of the image edges.
                graphics.DrawRectangle(Pens.Black, Grasshopper.Kernel.GH_Convert.ToRectangle(InnerRectangle));
            }
            #endregion
        }

    }
}
