/*
 * Custom canvas attributes for the TimeLine component. They draw a top bar of buttons, a graph
 * area with one row per event bar, and a bottom seconds ruler, and they route mouse input to these
 * mini controls. Controls use coordinates relative to the inner area, which is Bounds inset by 6
 * on each side. The mouse handlers subtract its origin, and Render translates to it, so both use
 * the same frame. Height is always derived from the number of bars, so resizing changes only the
 * width. Adding or removing an event keeps the output parameters and the Draggables list in the
 * same order, which SolveInstance relies on.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Parameters;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI;

namespace Firefly_X
{
    public class Wave_Builder_Attributes : GH_ComponentAttributes
    {
        public TimeLine TimeLine_Component;

        private Button PlayB, PauseB, RepeatB, AddB, RemoveB;

        //Mini Controls
        internal List<Draggable> Draggables = new List<Draggable>();
        /// <summary>
        /// Holds every button and bar, keyed by name. A name added again replaces the earlier
        /// entry.
        /// </summary>
        Dictionary<string, MiniControl> controls = new Dictionary<string, MiniControl>();

        /// <summary>
        /// Width 240 by height 71. The height equals the Layout formula for a single bar: 22*2 + 15
        /// + 12.
        /// </summary>
        static Size defaultsize = new Size(240, 71);

        RectangleF _totalarea = new RectangleF();
        RectangleF _topnav = new RectangleF();
        RectangleF _bottomnav = new RectangleF();
        RectangleF _maingraph = new RectangleF();
        RectangleF _title = new RectangleF();

        private float nav_height = 22;
        private float draggable_ht = 15;

        public Button AddButton(string name, float x, float y, float w, float h, Button.ButtonType _type)
        {
            Button a = new Button(name, x, y, w, h, this, _type);
            controls[name] = a;
            return a;
        }

        public DraggableRectResize AddDraggableRectResize(string name, float x, float y, float w, float h, int _id)
        {
            DraggableRectResize a = new DraggableRectResize(name, x, y, w, h, this, _id);
            controls[name] = a;
            Draggables.Add(a);
            return a;
        }

        public void RemoveDraggable(string name)
        {
            MiniControl control;
            if (controls.TryGetValue(name, out control))
            {
                // If the name maps to a Button, the cast yields null and nothing is removed.
                RemoveDraggable(control as DraggableRectResize);
            }
        }

        public void RemoveDraggable(DraggableRectResize d)
        {
            if (d != null)
            {
                Draggables.Remove(d);
                // The bar is removed from both collections so that rendering and hit testing stop
                // seeing it.
                controls.Remove(d.Name);
            }
        }

        internal Wave_Builder_Attributes(TimeLine component)
            : base(component)
        {
            TimeLine_Component = component;

            Bounds = new RectangleF(Pivot, defaultsize);
            _totalarea = Bounds;
            // Insetting by 6 on each side turns the default 240x71 into a 228x59 inner area.
            _totalarea.Inflate(-6, -6);

            Random rnd = new Random();
            // The first bar starts 50 units in and sits directly below the 22-high top bar. Its id
            // is a random integer from 0 to 19.
            AddDraggableRectResize("Event 1", 50, nav_height, 50, draggable_ht, (int)(rnd.NextDouble() * 20));

            AddB = AddButton("Add", 0, 0, nav_height, nav_height, Button.ButtonType.ADD_RECTANGLE);
            RemoveB = AddButton("Remove", AddB.rect.Width, 0, nav_height, nav_height, Button.ButtonType.REMOVE);

            // Play, Pause and Repeat line up from the right edge. In the default 228-wide inner
            // area they sit at x 206, 184 and 162, while Add and Remove sit at x 0 and 22.
            PlayB = AddButton("Play", Total_Inner_Area.Width - nav_height, 0, nav_height, nav_height, Button.ButtonType.PLAY);
            PauseB = AddButton("Pause", PlayB.rect.X - PlayB.rect.Width, 0, nav_height, nav_height, Button.ButtonType.PAUSE);
            RepeatB = AddButton("Repeat", PauseB.rect.X - PauseB.rect.Width, 0, nav_height, nav_height, Button.ButtonType.REPEAT);
        }

        public double X2Time(double x)
        {
            // Maps an inner-area x to seconds. With a width of 228 and a 5 s cycle, x = 114 gives
            // 2.5 s.
            return (x / this.Total_Inner_Area.Width) * TimeLine_Component.CycleTime.TotalSeconds;
        }

        public double Time2X(double t)
        {
            // This is the inverse of X2Time: 2.5 s maps back to x = 114 under the same width and
            // cycle.
            return (t / TimeLine_Component.CycleTime.TotalSeconds) * this.Total_Inner_Area.Width;
        }

        #region Custom Controls
        private Size minimumsize = new Size(200, 71);
        /// <summary>
        /// These limits are handed to the resize border in RespondToMouseDown. In practice only the
        /// widths (200 to 800) matter, because the height is overridden after each resize.
        /// </summary>
        protected Size MinimumSize
        {
            get { return minimumsize; }
        }

        public static Padding pad = new Padding(5);
        protected Padding SizingBorders
        {
            get { return pad; }
        }

        private Size maximumsize = new Size(800, 71);
        protected Size MaximumSize
        {
            get { return maximumsize; }
        }

        protected override void Layout()
        {
            // The height is two nav bars, one 15-unit row per bar and the 12 removed by the inset.
            // One bar gives 71 and three bars give 101.
            float maxheight = nav_height * 2 + Draggables.Count * draggable_ht + 12;

            // The width is kept as it is and only the height follows the bar count.
            Bounds = new RectangleF(Pivot.X, Pivot.Y, Bounds.Width, maxheight);

            _totalarea = Bounds;
            _totalarea.Inflate(-6, -6);

            _topnav.Width = _totalarea.Width;
            _topnav.Height = nav_height;
            _topnav.Location = new PointF(_totalarea.X, _totalarea.Y);

            _bottomnav.Width = _totalarea.Width;
            _bottomnav.Height = nav_height;
            _bottomnav.Location = new PointF(_totalarea.X, _totalarea.Y + _totalarea.Height - nav_height);

            _maingraph.Width = _totalarea.Width;
            // After the two nav bars are taken off, the graph height is exactly the bar count
            // times 15.
            _maingraph.Height = (float)(_totalarea.Height - nav_height * 2);
            _maingraph.Location = new PointF(_totalarea.X, _totalarea.Y + nav_height);

            // These buttons are re-anchored on every layout so they follow the right edge after a
            // width change. Add and Remove keep their left positions.
            PlayB.rect.Location = new PointF(Total_Inner_Area.Width - nav_height, 0);
            PauseB.rect.Location = new PointF(Total_Inner_Area.Width - nav_height * 2, 0);
            RepeatB.rect.Location = new PointF(Total_Inner_Area.Width - nav_height * 3, 0);

            // The title fills the space left by the five 22-wide buttons. Its X and Y are set in
            // Render, to the right of the Remove button.
            _title.Width = _totalarea.Width - nav_height * 5;
            _title.Height = nav_height;
            
            GH_Component comp = base.DocObject as GH_Component;

            int next = 1, oldnext = 1;
            float increment, oldincrement;

            foreach (IGH_Param param in comp.Params)
            {
                if (param.Attributes.HasOutputGrip)
                {
                    // Output grips are spaced evenly down the right edge. With a height of 71 and
                    // one output, the grip sits 35.5 below the top. With two outputs they sit at
                    // about 23.7 and 47.3.
                    increment = this.Bounds.Height / (comp.Params.Output.Count + 1);
                    param.Attributes.Pivot = new PointF(this.Bounds.Right, this.Bounds.Top + increment * next);
                    param.Attributes.Bounds = new RectangleF(this.Bounds.Right - 2, this.Bounds.Top + increment * next - 2, 4, 4);
                    next++;
                }
                else if (param.Attributes.HasInputGrip)
                {
                    // Input grips use the same even spacing along the left edge, counted
                    // separately from the outputs.
                    oldincrement = this.Bounds.Height / (comp.Params.Input.Count + 1);
                    param.Attributes.Pivot = new PointF(this.Bounds.Left, this.Bounds.Top + oldincrement * oldnext);
                    param.Attributes.Bounds = new RectangleF(this.Bounds.Left - 2, this.Bounds.Top + oldincrement * oldnext - 2, 4, 4);
                    oldnext++;
                }
            }
        }

        public RectangleF Total_Inner_Area
        {
            get { return _totalarea; }
        }

        public RectangleF Top_Nav
        {
            get { return _topnav; }
        }

        public RectangleF Bottom_Nav
        {
            get { return _bottomnav; }
        }

        public RectangleF Main_Graph
        {
            get { return _maingraph; }
        }

        public RectangleF Title
        {
            get { return _title; }
        }

        private GH_ResizeBorder rb;

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // Canvas coordinates are converted into the inner-area frame that the controls use.
            float x_inner = e.CanvasX - this.Total_Inner_Area.X;
            float y_inner = e.CanvasY - this.Total_Inner_Area.Y;

            foreach (MiniControl control in controls.Values)
            {
                if (control.HitTest(x_inner, y_inner))
                {
                    // The first control hit takes the press, and no resize is started.
                    control.OnMouseDown(x_inner, y_inner, e.Button);
                    return GH_ObjectResponse.Capture;
                }
            }

            List<GH_Border> _borders = GH_Border.CreateBorders(Bounds, SizingBorders);
            rb = null;
            GH_Border _active = null;
            foreach (GH_Border b in _borders)
            {
                // If the point falls in several sizing borders, the last one in the list wins.
                if (b.Contains(e.CanvasLocation))
                {
                    _active = b;
                }
            }

            if (_active != null)
            {
                rb = new GH_ResizeBorder(_active);
                // The resize starts here and continues in RespondToMouseMove for as long as rb is
                // non-null.
                rb.Setup(this, e.CanvasLocation, MinimumSize, MaximumSize);
                return GH_ObjectResponse.Capture;
            }
            else
            {
                rb = null;
                return base.RespondToMouseDown(sender, e);
            }
        }

        Cursor m_cursor = Cursors.Arrow;
        public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            float x_inner = e.CanvasX - this.Total_Inner_Area.X;
            float y_inner = e.CanvasY - this.Total_Inner_Area.Y;

            // While a control holds the mouse, every move goes to it, even outside its area. This
            // keeps a drag going when the pointer leaves the bar.
            if (MiniControl.MouseCapturingObject != null)
            {
                MiniControl.MouseCapturingObject.OnMouseMove(x_inner, y_inner);
                return GH_ObjectResponse.Handled;
            }

            MiniControl _controlBeingHovered = null;

            foreach (MiniControl control in controls.Values)
            {

                if (control.HitTest(x_inner, y_inner))
                {
                    _controlBeingHovered = control;
                    MiniControl.SetMouseOverControl(x_inner, y_inner, control);
                    control.OnMouseMove(x_inner, y_inner);
                    break;
                }
            }

            // Clearing the hover when no control is hit lets the previously hovered control drop
            // its hover state.
            if (_controlBeingHovered == null) MiniControl.SetMouseOverControl(x_inner, y_inner, null);

            if (rb != null)
            {
                Cursor.Current = m_cursor;
                RectangleF _r;
                PointF _p;
                rb.Solve(e.CanvasLocation, out _r, out _p);
                this.Pivot = _p;
                float maxheight = nav_height * 2 + Draggables.Count * draggable_ht + 12;
                // Both branches set the same value, so the height always snaps to the bar-based
                // height and a resize can only change the width.
                if (_r.Height > maxheight)
                {
                    _r.Height = maxheight;
                }
                else if (_r.Height < maxheight)
                {
                    _r.Height = maxheight;
                }

                Bounds = _r;

                foreach (Draggable d in Draggables)
                {
                    // The bars are told about the new width so they can rescale their positions to
                    // the changed time-to-x ratio.
                    d.OnResize();
                }

                // Expiring the layout makes Layout recompute the areas, buttons and grips for the
                // new width before the redraw.
                base.ExpireLayout();

                base.DocObject.OnDisplayExpired(true);
                return GH_ObjectResponse.Handled;
            }
            else
            {
                SetupCursor(new System.Drawing.Point((int)e.CanvasX, (int)e.CanvasY));
                return GH_ObjectResponse.Handled;
            }
        }

        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            float x_inner = e.CanvasX - this.Total_Inner_Area.X;
            float y_inner = e.CanvasY - this.Total_Inner_Area.Y;

            if (MiniControl.MouseCapturingObject != null)
            {
                // The capturing control gets the release. Returning Release ends the canvas
                // capture that started in RespondToMouseDown.
                MiniControl.MouseCapturingObject.OnMouseUp(x_inner, y_inner, e.Button);
                return GH_ObjectResponse.Release;
            }

            foreach (MiniControl control in controls.Values)
            {
                if (control.HitTest(x_inner, y_inner))
                {
                    control.OnMouseUp(x_inner, y_inner, e.Button);
                    break;
                }
            }


            if (rb != null)
            {
                // Ending a resize drops the border, so later moves no longer resize the component.
                rb = null;
                return GH_ObjectResponse.Release;
            }
            else
            {
                return base.RespondToMouseUp(sender, e);
            }
        }

        public void SetupCursor(Point canvasPoint)
        {
            List<GH_Border> _borders = GH_Border.CreateBorders(Bounds, SizingBorders);
            foreach (GH_Border b in _borders)
            {
                if (b.Contains(canvasPoint))
                {
                    // Left and right edges get a horizontal resize cursor and corners get diagonal
                    // ones. Top and bottom edges fall through to the arrow, in line with the fixed
                    // height. If the point is in no border, the cursor is left unchanged.
                    if (b.Topology == GH_BorderTopology.Left || b.Topology == GH_BorderTopology.Right)
                    {
                        m_cursor = Cursors.SizeWE;
                    }
                    else if (b.Topology == GH_BorderTopology.TopLeft || b.Topology == GH_BorderTopology.BottomRight)
                    {
                        m_cursor = Cursors.SizeNWSE;
                    }
                    else if (b.Topology == GH_BorderTopology.TopRight || b.Topology == GH_BorderTopology.BottomLeft)
                    {
                        m_cursor = Cursors.SizeNESW;
                    }
                    else
                    {
                        m_cursor = Cursors.Arrow;
                    }
                    Cursor.Current = m_cursor;
                }
            }
        }

        #endregion

        #region Timeline Utils

        public void Register_Event()
        {
            // The parameter is created before the bar. Both are appended at the end, so the new
            // output index equals the new bar's index in Draggables.
            CreateParameter(GH_ParameterSide.Output, TimeLine_Component.Params.Output.Count);
            Add_Rectangle_Event();
            // Expiring the solution re-solves the component, so the new output gets a value at
            // once.
            TimeLine_Component.ExpireSolution(true);
        }

        public void Add_Rectangle_Event()
        {
            Random rnd = new Random();
            int next = Draggables.Count;
            // At least one bar must exist, because the new one is placed relative to the last.
            // With an empty list the index -1 would throw.
            DraggableRectResize startPoint = Draggables[next-1] as DraggableRectResize;

            // Each new bar sits 15 below the last one. With one bar named "Event 1", the new bar
            // is "Event 2" at y 22 + 15 = 37 with x 100.
            AddDraggableRectResize("Event " + (next + 1), 100, startPoint.rect.Y + draggable_ht, 50, draggable_ht, (int)(rnd.NextDouble() * 20));
        }

        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            Param_String param = new Param_String();

            // For index 1 this gives nickname E2 and name "Timeline Event2", matching the bar
            // numbering.
            param.NickName = "E" + (index + 1);
            param.Name = "Timeline Event" + (index + 1);
            param.Description = "Timeline Event";
            param.Access = GH_ParamAccess.item;
            param.MutableNickName = true;

            // The parameter is always registered on the output side, at the given index.
            TimeLine_Component.Params.RegisterOutputParam(param, index);
            ExpireLayout();
            return param;
        }

        public bool DestroyParameter(GH_ParameterSide side, int index)
        {
            // This removes the output at the given index and returns true without checking
            // anything. An index outside the output list throws.
            TimeLine_Component.Params.UnregisterOutputParameter(TimeLine_Component.Params.Output[index]);
            ExpireLayout();
            return true;
        }

        /// <summary>
        /// Removes the last event bar and its output. The first one stays, since Add_Rectangle_Event
        /// places a new bar below the last.
        /// </summary>
        public void Unregister_Event()
        {
            int last = Draggables.Count - 1;
            if (last < 1) return;
            // The bar is removed before its output. Both use the same last index, so the two lists
            // stay aligned.
            RemoveDraggable(Draggables[last] as DraggableRectResize);
            DestroyParameter(GH_ParameterSide.Output, last);
        }
        #endregion

        #region Rendering

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            if (DocObject != null)
            {
                if (channel == GH_CanvasChannel.Wires)
                {
                    GH_Component com = DocObject as GH_Component;
                    foreach (IGH_Param param in com.Params.Input)
                    {
                        foreach (IGH_Param source in param.Sources)
                        {
                            if (source.Attributes.HasOutputGrip)
                            {
                                // Wires for input sources are drawn in the faint style. They run
                                // from the source's output grip when it has one, and otherwise
                                // from its pivot.
                                canvas.Painter.DrawConnection(param.Attributes.Pivot, new PointF(source.Attributes.OutputGrip.X, source.Attributes.OutputGrip.Y), GH_WireDirection.left, GH_WireDirection.right, param.Attributes.Selected, source.Attributes.Selected, GH_WireType.faint);
                            }
                            else
                            {
                                canvas.Painter.DrawConnection(param.Attributes.Pivot, new PointF(source.Attributes.Pivot.X, source.Attributes.Pivot.Y), GH_WireDirection.left, GH_WireDirection.right, param.Attributes.Selected, source.Attributes.Selected, GH_WireType.faint);
                            }
                        }
                    }
                }
            }

            if (channel == GH_CanvasChannel.Objects)
            {
                GH_Palette pal = GH_Palette.Normal;
                // The capsule colour follows the owner's message level: normal, or warning or
                // error.
                if (Owner.RuntimeMessageLevel == GH_RuntimeMessageLevel.Warning) pal = GH_Palette.Warning;
                else if (Owner.RuntimeMessageLevel == GH_RuntimeMessageLevel.Error) pal = GH_Palette.Error;
                GH_Capsule capsule = null;
                capsule = GH_Capsule.CreateCapsule(Bounds, pal, 6, 30);

                if (DocObject != null)
                {
                    GH_Component com = DocObject as GH_Component;
                    foreach (IGH_Param param in com.Params)
                    {
                        if (param.Attributes.HasOutputGrip)
                        {
                            // Grips are drawn at the pivots that Layout placed, so output grips
                            // follow the even spacing along the right edge.
                            capsule.AddOutputGrip(param.Attributes.Pivot.Y);
                        }
                        if (param.Attributes.HasInputGrip)
                        {
                            capsule.AddInputGrip(param.Attributes.Pivot.Y);
                        }
                    }
                }

                capsule.Render(graphics, Selected, Owner.Locked, false);

                TimeLine tl = DocObject as TimeLine;

                if (DocObject != null)
                {
                    //Main Area
                    graphics.FillRectangle(new SolidBrush(Color.FromArgb(255, 210, 210, 210)), this.Main_Graph);

                    //Main Graph Grid
                    GH_GraphicsUtil.Grid(graphics, new RectangleF(this.Main_Graph.X, this.Main_Graph.Y, this.Main_Graph.Width, this.Main_Graph.Height), tl.CycleTime.Seconds, Draggables.Count, Color.FromArgb(0, 255, 255, 255), Color.FromArgb(30, 0, 0, 0));

                    //Main Graph border
                    graphics.DrawRectangle(new Pen(Color.FromArgb(255, 40, 40, 40), 1), this.Total_Inner_Area.X, this.Total_Inner_Area.Y, this.Total_Inner_Area.Width, this.Total_Inner_Area.Height);

                    //Fill control panels
                    if (this.Owner.Attributes.Selected)
                    {
                        // The top bar turns green while the component is selected and grey
                        // otherwise.
                        graphics.FillRectangle(new SolidBrush(Color.FromArgb(255, 165, 216, 118)), this.Top_Nav);
                    }
                    else
                    {
                        graphics.FillRectangle(new SolidBrush(Color.FromArgb(255, 200, 200, 200)), this.Top_Nav);
                    }

                    graphics.DrawRectangle(new Pen(Color.FromArgb(255, 40, 40, 40), 1), this.Top_Nav.X, this.Top_Nav.Y, this.Top_Nav.Width, this.Top_Nav.Height);

                    GH_GraphicsUtil.ShadowRectangle(graphics, GH_Convert.ToRectangle(Main_Graph), 15, 25);

                    GraphicsState s = graphics.Save();
                    // From here on, drawing uses the inner-area frame, the same frame that the
                    // mouse handlers pass to the controls.
                    graphics.TranslateTransform(Total_Inner_Area.X, Total_Inner_Area.Y);

                    _title.X = RemoveB.rect.Right;
                    // In the translated frame the title starts right after the Remove button, at x
                    // 44 and y 0 in the default layout.
                    _title.Y = RemoveB.rect.Top;

                    graphics.FillRectangle(new SolidBrush(Color.FromArgb(255, 240, 240, 240)), this.Title);

                    StringFormat fex = new StringFormat();
                    fex.Alignment = StringAlignment.Center;
                    fex.LineAlignment = StringAlignment.Center;
                    fex.Trimming = StringTrimming.EllipsisCharacter;

                    Font fnt = new Font("Times New Roman", 10.0f, FontStyle.Bold | FontStyle.Italic);

                    RectangleF t = Title;
                    RectangleF text = new RectangleF(t.X, Title.Y + 0.5f, Title.Width, Title.Height);
                    graphics.DrawString("Time Line", fnt, new SolidBrush(Color.FromArgb(255, 40, 40, 40)), text, fex);
                    // A faint white band over the top 40% of the title gives it a highlight.
                    graphics.FillRectangle(new SolidBrush(Color.FromArgb(80, 255, 255, 255)), this.Title.X, this.Title.Y, this.Title.Width, this.Title.Height * 0.4f);

                    graphics.DrawRectangle(new Pen(Color.FromArgb(255, 40, 40, 40)), this.Title.X, this.Title.Y, this.Title.Width, this.Title.Height);

                    foreach (MiniControl control in controls.Values)
                    {
                        // Each button and bar draws itself in inner-area coordinates.
                        control.Render(graphics);
                    }

                    // The transform is restored so that the bottom ruler is drawn in canvas
                    // coordinates again.
                    graphics.Restore(s);

                    //Bottom Controls
                    graphics.FillRectangle(new SolidBrush(Color.FromArgb(255, 240, 240, 240)), this.Bottom_Nav);

                    double next_sec = tl.CycleTime.TotalSeconds;
                    // Below a width of 200 the ruler uses five minor ticks per second, and
                    // otherwise ten. That gives counts of 25 or 50 for a 5 s cycle, drawn on the
                    // lower half of the bottom bar.
                    if (Bottom_Nav.Width < 200)
                    {
                        GH_GraphicsUtil.Grid(graphics, new RectangleF(this.Bottom_Nav.X, this.Bottom_Nav.Y + this.Bottom_Nav.Height * 0.5f, this.Bottom_Nav.Width, this.Bottom_Nav.Height * 0.5f), (int)(tl.CycleTime.TotalSeconds * 5), 1, Color.FromArgb(0, 255, 255, 255), Color.FromArgb(128, 180, 180, 180));
                    }
                    else
                    {
                        GH_GraphicsUtil.Grid(graphics, new RectangleF(this.Bottom_Nav.X, this.Bottom_Nav.Y + this.Bottom_Nav.Height * 0.5f, this.Bottom_Nav.Width, this.Bottom_Nav.Height * 0.5f), (int)(tl.CycleTime.TotalSeconds * 10), 1, Color.FromArgb(0, 255, 255, 255), Color.FromArgb(128, 180, 180, 180));
                    }

                    // The whole-second marks span the full height of the bottom bar, one division
                    // per second of the cycle.
                    GH_GraphicsUtil.Grid(graphics, new RectangleF(this.Bottom_Nav.X, this.Bottom_Nav.Y + this.Bottom_Nav.Height * 0.0F, this.Bottom_Nav.Width, this.Bottom_Nav.Height * 1), (int)(next_sec), 1, Color.FromArgb(0, 255, 255, 255), Color.FromArgb(255, 180, 180, 180));
                    graphics.DrawRectangle(new Pen(Color.FromArgb(255, 40, 40, 40), 1), this.Bottom_Nav.X, this.Bottom_Nav.Y, this.Bottom_Nav.Width, this.Bottom_Nav.Height);
                }

            }
        }
        #endregion
    }
}
