/*
 * Draws, and handles mouse input for, a resizable Grasshopper component that shows a live Kinect
 * colour image. Layout derives everything from the current Bounds: the inset image rectangle, a
 * pause button in its lower-right corner, and evenly spaced parameter grips. The mouse handlers
 * either toggle the owner's Paused flag or drive a GH_ResizeBorder, which rewrites Bounds and
 * re-runs Layout. Render paints the capsule, then either the owner's bitmap with its frame rate
 * and a pause/play icon, or a checker placeholder. The owner is reached through dynamic, so it
 * must expose Paused, WindowsBitmap, FPS and IsCornerWhite at run time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel.Attributes;

using Rhino.Geometry;
using Rhino.DocObjects;
using Microsoft.Kinect;

namespace Firefly_Kinect
{
    public class Kinect_Color_VideoStreamAttributes : GH_ComponentAttributes
    {
        /// <summary>
        /// Resize limits and starting size in canvas units; the padding is handed to
        /// GH_Border.CreateBorders to build the resize hit zones.
        /// </summary>
        static Size minimumsize = new Size(100, 100);
        static Size maximumsize = new Size(800, 800);
        static Size defaultsize = new Size(240, 180);
        static Padding pad = new Padding(5);
        const int MenuBarHeight = 22;
        const int PauseButtonHeight = 24;

        /// <summary>
        /// When false, the pause button ignores clicks, keeps the arrow cursor, and the placeholder
        /// is drawn instead of video.
        /// </summary>
        public bool DrawVideo = true;

        /// <summary>
        /// Active resize handle; non-null only between a mouse-down on a border and the following
        /// mouse-up.
        /// </summary>
        GH_ResizeBorder rb;

        RectangleF innerrec = new RectangleF();
        RectangleF menubar = new RectangleF();
        RectangleF pauserec = new RectangleF();

        /// <summary>
        /// Cursor last chosen by SetupCursor, reapplied on every move while resizing.
        /// </summary>
        Cursor m_cursor = Cursors.Arrow;

        internal Kinect_Color_VideoStreamAttributes(GH_Component component)
            : base(component)
        {
            // A new component starts 240 by 180 at its pivot.
            Bounds = new RectangleF(Pivot, defaultsize);
        }

        /// <summary>
        /// These are not overrides; they only take effect through the GH_ResizeBorder.Setup call in
        /// RespondToMouseDown.
        /// </summary>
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

        protected override void Layout()
        {
            // Keeps the size a resize produced but moves the box to the current pivot, so dragging
            // the component carries the video area with it.
            Bounds = new RectangleF(Pivot.X, Pivot.Y, Bounds.Width, Bounds.Height);
            innerrec = this.Bounds;
            // A 6-unit inset on every side: a 240 by 180 box gives a 228 by 168 image area.
            innerrec.Inflate(-6, -6);

            GH_Component component = base.DocObject as GH_Component;

            int inputnum = 1;
            int outputnum = 1;

            pauserec.Width = PauseButtonHeight;
            pauserec.Height = PauseButtonHeight;
            // The pause button sits 6 units inside the inner rectangle's lower-right corner.
            pauserec.X = innerrec.X + innerrec.Width - PauseButtonHeight - 6;
            pauserec.Y = innerrec.Y + innerrec.Height - PauseButtonHeight - 6;

            // Inputs and outputs keep separate counters, so each side is spaced on its own.
            foreach (IGH_Param src in component.Params)
            {
                if (src.Attributes.HasOutputGrip)
                {
                    // Grips are spread evenly down the edge: with height 180 and one output, slice
                    // is 90 and the grip sits at mid-height; with two outputs, they sit at 60 and
                    // 120.
                    float slice = Bounds.Height / (component.Params.Output.Count + 1);

                    src.Attributes.Pivot = new PointF(Bounds.Right, Bounds.Top + slice * outputnum);
                    // A 4-unit square centred on the grip point.
                    src.Attributes.Bounds = new RectangleF(Bounds.Right - 2, Bounds.Top + slice * outputnum - 2, 4, 4);

                    outputnum++;
                }
                else if (src.Attributes.HasInputGrip)
                {
                    float slice = Bounds.Height / (component.Params.Input.Count + 1);

                    src.Attributes.Pivot = new PointF(Bounds.Left, Bounds.Top + slice * inputnum);
                    src.Attributes.Bounds = new RectangleF(Bounds.Left - 2, Bounds.Top + slice * inputnum - 2, 4, 4);

                    inputnum++;
                }
            }
        }


        public RectangleF MenuRectangle
        {
            get
            {
                // Rebuilt from Bounds on each read as a strip 22 units high, spanning the full
                // width along the bottom edge.
                RectangleF menurec = menubar;
                menurec.Y = Bounds.Bottom - MenuBarHeight;
                menurec.X = Bounds.X;
                menurec.Height = MenuBarHeight;
                menurec.Width = Bounds.Width;
                return menurec;
            }
        }

        public RectangleF PauseButton
        {
            get
            {
                return pauserec;
            }
        }

        public RectangleF InnerRectangle
        {
            get
            {
                return this.innerrec;
            }
        }

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            List<GH_Border> border_list = GH_Border.CreateBorders(Bounds, SizingBorders);
            rb = null;

            GH_Border gh_b = null;


            // Pause toggling applies only while video is drawn; the solution is expired so the
            // owner re-solves with the new Paused value.
            if (this.PauseButton.Contains(e.CanvasLocation) && this.DrawVideo)
            {
                // dynamic binds Paused and ExpireSolution at run time, so an owner lacking them
                // throws here.
                dynamic k = base.DocObject;

                k.Paused = !k.Paused;
                k.ExpireSolution(true);
            }

            // If the click lies in several border zones, the last one in the list wins.
            foreach (GH_Border b in border_list)
            {
                if (b.Contains(e.CanvasLocation))
                {
                    gh_b = b;
                }
            }

            if (gh_b != null)
            {
                // Setup records the grab point together with the size limits used when Solve
                // computes the new rectangle.
                rb = new GH_ResizeBorder(gh_b);
                rb.Setup(this, e.CanvasLocation, MinimumSize, MaximumSize);

                // Capture routes the following moves and the mouse-up to this object until
                // Release.
                return GH_ObjectResponse.Capture;
            }

            rb = null;
            return base.RespondToMouseDown(sender, e);
        }

        public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (rb != null)
            {
                Cursor.Current = m_cursor;

                RectangleF r;
                PointF p;
                // Solve turns the mouse position into a new rectangle and pivot. ExpireLayout
                // makes Layout re-run, so the grips, image area and pause button follow the new
                // size before the redraw.
                rb.Solve(e.CanvasLocation, out r, out p);

                Pivot = p;
                Bounds = r;
                ExpireLayout();
                DocObject.OnDisplayExpired(true);

                return GH_ObjectResponse.Handled;
            }

            // Outside a resize, only the hover cursor is updated; canvas coordinates are truncated
            // to whole units for the hit tests.
            SetupCursor(new Point((int)e.CanvasX, (int)e.CanvasY));

            return GH_ObjectResponse.Handled;
        }

        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (rb != null)
            {
                // Clearing rb ends the resize, and Release hands the mouse back to the canvas.
                rb = null;
                return GH_ObjectResponse.Release;
            }

            return base.RespondToMouseUp(sender, e);
        }


        //--------------DRAWING STUFF-----------------\\
        public void SetupCursor(Point canvasPoint)
        {
            // Priority rises through the method: arrow first, then the hand over the pause button,
            // then any resize border, which overrides the hand.
            m_cursor = Cursors.Arrow;

            if (PauseButton.Contains(canvasPoint) && this.DrawVideo)
            {
                m_cursor = Cursors.Hand;
            }

            List<GH_Border> border_list = GH_Border.CreateBorders(Bounds, SizingBorders);

            foreach (GH_Border b in border_list)
            {
                if (b.Contains(canvasPoint))
                {
                    // Edge and corner zones map to the matching double-arrow cursor; opposite
                    // edges share one cursor, as do opposite corners.
                    if (b.Topology == GH_BorderTopology.E || b.Topology == GH_BorderTopology.W)
                    {
                        m_cursor = Cursors.SizeWE;
                    }
                    else if (b.Topology == GH_BorderTopology.N || b.Topology == GH_BorderTopology.S)
                    {
                        m_cursor = Cursors.SizeNS;
                    }
                    else if (b.Topology == GH_BorderTopology.NW || b.Topology == GH_BorderTopology.SE)
                    {
                        m_cursor = Cursors.SizeNWSE;
                    }
                    else if (b.Topology == GH_BorderTopology.NE || b.Topology == GH_BorderTopology.SW)
                    {
                        m_cursor = Cursors.SizeNESW;
                    }
                    else
                    {
                        m_cursor = Cursors.Arrow;
                    }
                }
            }

            Cursor.Current = m_cursor;
        }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            // Draws each input's incoming wires faintly, from the input's pivot to the source's
            // output grip, or to the source's pivot when it has no output grip.
            if (DocObject != null && channel == GH_CanvasChannel.Wires)
            {
                GH_Component component = DocObject as GH_Component;

                foreach (IGH_Param param in component.Params.Input)
                {
                    foreach (IGH_Param source in param.Sources)
                    {

                        if (source.Attributes.HasOutputGrip)
                        {
                            canvas.Painter.DrawConnection(param.Attributes.Pivot,
                                                        new PointF(source.Attributes.OutputGrip.X, source.Attributes.OutputGrip.Y),
                                                        GH_WireDirection.left,
                                                        GH_WireDirection.right,
                                                        param.Attributes.Selected,
                                                        source.Attributes.Selected,
                                                    GH_WireType.faint);
                        }
                        else
                        {
                            canvas.Painter.DrawConnection(param.Attributes.Pivot,
                                                        new PointF(source.Attributes.Pivot.X, source.Attributes.Pivot.Y),
                                                        GH_WireDirection.left,
                                                        GH_WireDirection.right,
                                                        param.Attributes.Selected,
                                                        source.Attributes.Selected,
                                                    GH_WireType.faint);
                        }

                    }
                }
            }

            if (channel == GH_CanvasChannel.Objects)
            {

                GH_Palette pal = GH_Palette.Normal;
                // The capsule colour follows the owner's message level: warning, error, or normal
                // otherwise.
                if (Owner.RuntimeMessageLevel == GH_RuntimeMessageLevel.Warning) { pal = GH_Palette.Warning; }
                else if (Owner.RuntimeMessageLevel == GH_RuntimeMessageLevel.Error) { pal = GH_Palette.Error; }
                GH_Capsule mainCaps = null;


                mainCaps = GH_Capsule.CreateCapsule(Bounds, pal, 6, 30);

                GH_Component component = DocObject as GH_Component;

                foreach (IGH_Param param in component.Params)
                {
                    if (param.Attributes.HasOutputGrip)
                    {
                        // Grips use the Y positions that Layout gave each parameter's pivot.
                        mainCaps.AddOutputGrip(param.Attributes.Pivot.Y);
                    }
                    if (param.Attributes.HasInputGrip)
                    {
                        mainCaps.AddInputGrip(param.Attributes.Pivot.Y);
                    }
                }

                mainCaps.Render(graphics, Selected, Owner.Locked, false);

                dynamic dko = DocObject;

                if (this.DrawVideo && dko.WindowsBitmap != null)
                {
                    SolidBrush blackbrush = new SolidBrush(Color.Black);
                    graphics.FillRectangle(blackbrush, GH_Convert.ToRectangle(this.InnerRectangle));
                    blackbrush.Dispose();

                    // Nearest-neighbour scaling keeps each camera pixel a sharp block when the
                    // bitmap is stretched to fill the inner rectangle, whatever its aspect.
                    graphics.InterpolationMode = InterpolationMode.NearestNeighbor;

                    graphics.DrawImage(dko.WindowsBitmap, this.InnerRectangle);

                    StringFormat sf = new StringFormat();
                    sf.Alignment = StringAlignment.Near;
                    sf.LineAlignment = StringAlignment.Near;
                    sf.Trimming = StringTrimming.EllipsisCharacter;
                    RectangleF rect = new RectangleF();
                    rect.Width = 60;
                    rect.Height = 16;
                    // Frame-rate label box, 60 by 16, just inside the image's top-left corner;
                    // longer text is cut with an ellipsis.
                    rect.X = this.InnerRectangle.Left + 3;
                    rect.Y = this.InnerRectangle.Top + 2;

                    string FPS = dko.FPS.ToString() + "fps";

                    // The text colour follows the owner's IsCornerWhite flag: black over a light
                    // corner, light gray otherwise.
                    if (dko.IsCornerWhite)
                    {
                        graphics.DrawString(FPS, GH_FontServer.Small, Brushes.Black, rect, sf);
                    }
                    else
                    {
                        graphics.DrawString(FPS, GH_FontServer.Small, Brushes.LightGray, rect, sf);
                    }

                    sf.Dispose();

                    // The button shows the action a click will take: play while paused, pause
                    // while running.
                    if (dko.Paused)
                    {
                        GH_GraphicsUtil.RenderCenteredIcon(graphics, this.PauseButton, Firefly_Kinect.Properties.Resources.Icon_Play);
                    }
                    else
                    {
                        GH_GraphicsUtil.RenderCenteredIcon(graphics, this.PauseButton, Firefly_Kinect.Properties.Resources.Icon_Pause);
                    }
                }
                else
                {
                    // With no bitmap yet, or with video turned off, the area is filled with a
                    // tiled checker pattern and a centred no-preview icon.
                    TextureBrush textureBrush = new TextureBrush(Firefly_Kinect.Properties.Resources.CheckerPattern);
                    textureBrush.WrapMode = WrapMode.Tile;

                    graphics.FillRectangle(textureBrush, this.InnerRectangle);
                    textureBrush.Dispose();

                    GH_GraphicsUtil.RenderCenteredIcon(graphics, this.InnerRectangle, Firefly_Kinect.Properties.Resources.Icon_NoPreview);
                }

                // The shadow and black outline are drawn in both cases, on top of the image edge.
                GH_GraphicsUtil.ShadowRectangle(graphics, GH_Convert.ToRectangle(this.InnerRectangle), 15, 40);
                graphics.DrawRectangle(Pens.Black, GH_Convert.ToRectangle(this.InnerRectangle));
            }
        }
    }
}
