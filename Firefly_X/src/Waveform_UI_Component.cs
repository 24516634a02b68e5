/*
 * Small mouse-driven controls drawn inside a Grasshopper component's custom attributes: a base
 * MiniControl, icon Buttons and Draggables with tooltips. Capture and hover are held in static
 * fields, so one control at a time across all instances owns the mouse. A press that hits a
 * control captures it. The release then runs the Button's action on comp.TimeLine_Component (play,
 * pause, repeat toggle, add or remove an event) and expires that component's solution before the
 * capture is released. Hover changes go through SetMouseOverControl, which calls leave and enter
 * handlers that ask the document object to redraw. Render draws each Button's state from run_state
 * and repeat.
 */
using System;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Firefly_X
{
    /// <summary>
    /// We first define a tooltip
    /// </summary>
    public class Draggable_Tooltip
    {
        /// <summary>
        /// Show reads drag.rect, so the Draggable passed in must be a DraggableRectResize; for any
        /// other type the as-cast leaves this null.
        /// </summary>
        public DraggableRectResize drag = null;
        public string Name = "";
        Wave_Builder_Attributes comp;
        Grasshopper.GUI.GH_ToolTipForm ttip;

        public Draggable_Tooltip(string name, Draggable _draggable, Wave_Builder_Attributes _comp)
        {
            drag = _draggable as DraggableRectResize;
            Name = name;
            comp = _comp;
        }

        /// <summary>
        /// Draws Name in a pale yellow label centered above the draggable's rectangle, with a soft
        /// drop shadow beneath it.
        /// </summary>
        public void Show(System.Drawing.Graphics g)
        {
            RectangleF rect1 = drag.rect;

            // by default it is 11 pixels high

            float width = Grasshopper.Kernel.GH_FontServer.MeasureString(Name, Grasshopper.Kernel.GH_FontServer.Small).Width + 6;
            float height = 11;

            float cx = rect1.X + rect1.Width * 0.5f;
            // Places the label's bottom 2 pixels above the rectangle's top: with rect.Y 100 and
            // height 11, the label spans y 87 to 98.
            float y = rect1.Y - height - 2;


            StringFormat format = new StringFormat();
            format.Alignment = StringAlignment.Center;
            format.LineAlignment = StringAlignment.Center;
            // Text that does not fit the label is cut with an ellipsis.
            format.Trimming = StringTrimming.EllipsisCharacter;
            Font font = new Font("Arial", 5f, FontStyle.Regular);

            RectangleF textrect = new RectangleF(cx - width * 0.5f, y, width, height);
            GraphicsPath shadowpath = new GraphicsPath();

            // The shadow is the label rectangle shifted 3 pixels right and down.
            float shadowdist = 3.0f;
            shadowpath.AddRectangle(new RectangleF(textrect.X + shadowdist, textrect.Y + shadowdist, textrect.Width, textrect.Height));

            // create a PathGradientBrush for this path
            PathGradientBrush pthGrBrush = new PathGradientBrush(shadowpath);

            try
            {
                pthGrBrush.WrapMode = System.Drawing.Drawing2D.WrapMode.Clamp;

                // Define the style of color on the central point of the shape and specify
                // the corresponding position where the center color decayed.
                //
                ColorBlend cblend = new ColorBlend(3);
                // For InterpolationColors position 0 is the path boundary and 1 its center, so the
                // shadow is transparent at the edges and reaches 180-alpha gray 30 percent of the
                // way in.
                cblend.Colors = new Color[3] { Color.Transparent, Color.FromArgb(180, Color.DimGray), Color.FromArgb(180, Color.DimGray) };
                cblend.Positions = new float[3] { 0f, 0.30f, 1f };
                pthGrBrush.InterpolationColors = cblend;
                g.FillPath(pthGrBrush, shadowpath);
            }
            finally
            {
                // The finally block disposes the brush even if filling throws.
                if (pthGrBrush != null) pthGrBrush.Dispose();
            }

            // The label is filled after the shadow so it covers the shadow's overlap, then
            // outlined, then the text is drawn on top.
            g.FillRectangle(new SolidBrush(Color.FromArgb(255, 255, 255, 192)), textrect);
            g.DrawRectangle(new Pen(Color.FromArgb(255, 40, 40, 40), 0.5f), textrect.X, textrect.Y, textrect.Width, textrect.Height);
            g.DrawString(Name, font, new SolidBrush(Color.FromArgb(255, 40, 40, 40)), textrect, format);
        }
    }

    public class MiniControl
    {
        /// <summary>
        /// Static, so all controls share one capturing control and one hovered control.
        /// </summary>
        static public MiniControl MouseCapturingObject = null;
        static public MiniControl MouseOverObject = null;
        /// <summary>
        /// Does nothing if mc is already hovered. Otherwise the previous control gets OnMouseLeave
        /// before the new one gets OnMouseEnter, and passing null only clears hover.
        /// </summary>
        static public void SetMouseOverControl(float x, float y, MiniControl mc)
        {
            if (mc == MouseOverObject) { return; }
            MiniControl lose_focus = MouseOverObject;
            MouseOverObject = mc;
            if (lose_focus != null) { lose_focus.OnMouseLeave(x, y); }
            if (MouseOverObject != null) { MouseOverObject.OnMouseEnter(x, y); }
        }
        protected Wave_Builder_Attributes comp;
        public string Name = "";
        public MiniControl(string name, Wave_Builder_Attributes _comp)
        {
            comp = _comp;
            Name = name;
        }

        public Boolean IsCapturingMouse
        {
            get { return (MouseCapturingObject == this); }
            set
            {
                // Clearing only releases the capture if this control holds it, so it cannot drop
                // another control's capture.
                if (value == true) { MouseCapturingObject = this; }
                else { if (MouseCapturingObject == this) { MouseCapturingObject = null; } }
            }
        }

        public Boolean IsMouseOver
        {
            get { return MouseOverObject == this; }
        }

        public void RequestRedraw()
        {
            // Redraws by expiring the display of the document object behind comp.
            comp.DocObject.OnDisplayExpired(true);
        }

        public virtual void OnResize() { }

        /// <summary>
        /// HitTest in this base class always returns false, so only subclasses that override
        /// HitTest can take the capture here.
        /// </summary>
        public virtual void OnMouseDown(float x, float y, MouseButtons bn)
        {
            if (HitTest(x, y) == false) { return; }
            Cursor.Current = Cursors.Hand;
            MouseCapturingObject = this;
        }

        public virtual void OnMouseMove(float x, float y)
        {
            if (IsCapturingMouse == false) { return; }
            Cursor.Current = Cursors.Hand;
        }

        /// <summary>
        /// Releases the capture only if this control holds it and resets the cursor.
        /// </summary>
        public virtual void OnMouseUp(float x, float y, MouseButtons bn)
        {
            if (IsCapturingMouse == false) { return; }
            Cursor.Current = Cursors.Default;
            MouseCapturingObject = null;
        }
        public virtual void OnMouseEnter(float x, float y)
        {
            RequestRedraw();
        }
        public virtual void OnMouseLeave(float x, float y)
        {
            RequestRedraw();
        }
        public virtual Boolean HitTest(float x, float y)
        {
            return false;
        }

        public virtual void Render(System.Drawing.Graphics g) { }

    }

    /// <summary>
    /// Clickable square with a drawn icon whose release changes the timeline component's state.
    /// </summary>
    public class Button : MiniControl
    {
        public enum ButtonType
        {
            GENERIC,
            PLAY,
            PAUSE,
            REPEAT,
            ADD_RECTANGLE,
            ADD_DOT,
            REMOVE
        }

        public ButtonType Type;
        public RectangleF rect = new RectangleF();

        public Button(string name, float x, float y, float w, float h, Wave_Builder_Attributes _comp, ButtonType _type)
            : base(name, _comp)
        {
            rect = new RectangleF(x, y, w, h);
            comp = _comp;
            Type = _type;
        }

        public override void OnMouseDown(float x, float y, MouseButtons bn)
        {
            base.OnMouseDown(x, y, bn);
        }

        /// <summary>
        /// Acts on any release while captured, wherever the pointer is, because only capture is
        /// checked. The action runs before base.OnMouseUp, since that call clears the capture this
        /// check relies on.
        /// </summary>
        public override void OnMouseUp(float x, float y, MouseButtons bn)
        {
            if (IsCapturingMouse == true)
            {
                UpdateState(this.Type);
                // true recomputes the timeline component at once so the new state takes effect.
                comp.TimeLine_Component.ExpireSolution(true);
            }
            base.OnMouseUp(x, y, bn);
        }

        public void UpdateState(ButtonType _type)
        {
            // GENERIC and ADD_DOT change nothing here.
            if (_type == ButtonType.PLAY)
            {
                // PLAY and PAUSE set run_state, so Render shows one of the two as active.
                comp.TimeLine_Component.run_state = true;
                return;
            }
            else if (_type == ButtonType.PAUSE)
            {
                comp.TimeLine_Component.run_state = false;
                return;
            }
            else if (_type == ButtonType.REPEAT)
            {
                // REPEAT flips the flag on each release.
                comp.TimeLine_Component.repeat = !comp.TimeLine_Component.repeat;
                return;
            }
            else if (_type == ButtonType.ADD_RECTANGLE)
            {
                Add_Rectangle_Event();
                return;
            }
            else if (_type == ButtonType.REMOVE)
            {
                comp.Unregister_Event();
                return;
            }
        }

        /// <summary>
        /// Virtual, so a subclass can change what adding an event does.
        /// </summary>
        public virtual void Add_Rectangle_Event()
        {
            comp.Register_Event();
        }

        /// <summary>
        /// Besides testing the point, it switches the cursor to a hand while over the button.
        /// </summary>
        public override bool HitTest(float x, float y)
        {
            if (rect.Contains(x, y))
            {
                Cursor.Current = Cursors.Hand;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Draws the hover-dependent background, the type's icon in red when its state is active or
        /// dark gray otherwise, then a translucent highlight and a border. GENERIC, ADD_DOT and
        /// REMOVE draw no icon.
        /// </summary>
        public override void Render(System.Drawing.Graphics g)
        {
            if (IsMouseOver == true)
            { g.FillRectangle(new SolidBrush(Color.FromArgb(255, 210, 210, 210)), rect); }

            else
            {
                g.FillRectangle(new SolidBrush(Color.FromArgb(255, 240, 240, 240)), rect);
            }

            GraphicsPath path = new GraphicsPath();
            GraphicsPath path1 = new GraphicsPath();

            if (Type == ButtonType.PLAY)
            {
                // Icon coordinates are fixed pixel offsets from the rectangle's corner and do not
                // scale with its size.
                PointF[] curvePoints = 
                {
                    new PointF(rect.X + 7, rect.Y + 5),
                    new PointF(rect.X + 7, rect.Y + 17),
                    new PointF(rect.X + 16, rect.Y + 11),
                    new PointF(rect.X + 7, rect.Y + 5)
                };
                path.AddPolygon(curvePoints);

                if (comp.TimeLine_Component.run_state == true)
                {
                    if (IsMouseOver == true)
                    {
                        g.FillPath(new SolidBrush(Color.FromArgb(255, 193, 0, 0)), path);
                    }
                    else
                    {
                        g.FillPath(new SolidBrush(Color.FromArgb(255, 218, 0, 0)), path);
                    }
                }
                else
                {

                    if (IsMouseOver == true)
                    {
                        g.FillPath(new SolidBrush(Color.FromArgb(255, 0, 0, 0)), path);
                    }
                    else
                    {
                        g.FillPath(new SolidBrush(Color.FromArgb(255, 40, 40, 40)), path);
                    }
                }
            }
            else if (Type == ButtonType.PAUSE)
            {
                path.AddRectangle(new RectangleF(rect.X + 6, rect.Y + 5, 3, 12));
                path.AddRectangle(new RectangleF(rect.X + 6 + 7, rect.Y + 5, 3, 12));

                // PAUSE is the inverse of PLAY: red while run_state is false.
                if (comp.TimeLine_Component.run_state == false)
                {
                    if (IsMouseOver == true)
                    {
                        g.FillPath(new SolidBrush(Color.FromArgb(255, 193, 0, 0)), path);
                    }
                    else
                    {
                        g.FillPath(new SolidBrush(Color.FromArgb(255, 218, 0, 0)), path);
                    }
                }
                else
                {

                    if (IsMouseOver == true)
                    {
                        g.FillPath(new SolidBrush(Color.FromArgb(255, 0, 0, 0)), path);
                    }
                    else
                    {
                        g.FillPath(new SolidBrush(Color.FromArgb(255, 40, 40, 40)), path);
                    }
                }
            }
            else if (Type == ButtonType.REPEAT)
            {
                // A 300 degree arc starting at 250 degrees leaves a 60 degree gap for the
                // arrowhead.
                path.AddArc(rect.X + 6, rect.Y + 5.5f, 11, 11, 250f, 300f);

                float o1 = 7.5f;
                float o2 = 3f;

                // With o1 7.5 and o2 3 this is the triangle (X+3, Y+10.5), (X+9, Y+10.5), (X+6,
                // Y+6.5), an upward arrowhead.
                PointF[] curvePoints3 = {
                new PointF(rect.X + o2, rect.Y + o1 + o2),
                new PointF(rect.X + 6 + o2, rect.Y + o1 + o2),
                new PointF(rect.X + 3 + o2, rect.Y - 4 + o1 + o2),
                new PointF(rect.X + o2, rect.Y + o1 + o2) };

                path1.AddPolygon(curvePoints3);

                if (comp.TimeLine_Component.repeat == true)
                {
                    if (IsMouseOver == false)
                    {
                        g.DrawPath(new Pen(Color.FromArgb(255, 218, 0, 0), 2.5f), path);
                        g.FillPath(new SolidBrush(Color.FromArgb(255, 218, 0, 0)), path1);
                    }
                    else
                    {
                        g.DrawPath(new Pen(Color.FromArgb(255, 193, 0, 0), 2.5f), path);
                        g.FillPath(new SolidBrush(Color.FromArgb(255, 193, 0, 0)), path1);
                    }
                }
                else
                {
                    if (IsMouseOver == false)
                    {
                        g.DrawPath(new Pen(Color.FromArgb(255, 40, 40, 40), 2.5f), path);
                        g.FillPath(new SolidBrush(Color.FromArgb(255, 40, 40, 40)), path1);
                    }
                    else
                    {
                        g.DrawPath(new Pen(Color.FromArgb(255, 0, 0, 0), 2.5f), path);
                        g.FillPath(new SolidBrush(Color.FromArgb(255, 0, 0, 0)), path1);
                    }
                }
            }

            else if (Type == ButtonType.ADD_RECTANGLE)
            {
                // A vertical 3 x 12 bar and a horizontal 12 x 3 bar, both centered at (X+11,
                // Y+11), form a plus sign.
                path.AddRectangle(new RectangleF(rect.X + 9.5f, rect.Y + 5, 3, 12));
                path1.AddRectangle(new RectangleF(rect.X + 5, rect.Y + 9.5f, 12, 3));

                if (IsMouseOver == true)
                {
                    g.FillPath(new SolidBrush(Color.FromArgb(255, 0, 0, 0)), path);
                    g.FillPath(new SolidBrush(Color.FromArgb(255, 0, 0, 0)), path1);
                }

                else
                {
                    g.FillPath(new SolidBrush(Color.FromArgb(255, 40, 40, 40)), path);
                    g.FillPath(new SolidBrush(Color.FromArgb(255, 40, 40, 40)), path1);
                }

            }

            // White at alpha 80 over the top 40 percent of the button gives a glossy highlight.
            RectangleF buttonTop = new RectangleF(rect.X, rect.Y, rect.Width, rect.Height * 0.4f);
            g.FillRectangle(new SolidBrush(Color.FromArgb(80, 255, 255, 255)), buttonTop);
            g.DrawRectangle(new Pen(Color.FromArgb(255, 40, 40, 40), 1f), rect.X, rect.Y, rect.Width, rect.Height);
        }
    }

    public class Draggable : MiniControl
    {

        // Assigning colors to draggables
        public Color[] event_colors = {
        Color.FromArgb(255, 255, 133, 0), 
        Color.FromArgb(255, 191, 122, 48), 
        Color.FromArgb(255, 166, 86, 0),
        Color.FromArgb(255, 255, 163, 64), 
        Color.FromArgb(255, 255, 188, 115),
        
        Color.FromArgb(255, 255, 201, 0), 
        Color.FromArgb(255, 191, 161, 48), 
        Color.FromArgb(255, 166, 130, 0),
        Color.FromArgb(255, 255, 214, 64), 
        Color.FromArgb(255, 255, 225, 115),
        
        Color.FromArgb(255, 243, 0, 33),  
        Color.FromArgb(255, 182, 46, 64), 
        Color.FromArgb(255, 158, 0, 22), 
        Color.FromArgb(255, 249, 62, 88), 
        Color.FromArgb(255, 249, 112, 131),
        
        Color.FromArgb(255, 7, 118, 160), 
        Color.FromArgb(255, 34, 96, 120), 
        Color.FromArgb(255, 2, 76, 104), 
        Color.FromArgb(255, 58, 166, 208), 
        Color.FromArgb(255, 98, 177, 208)
        };

        public Draggable_Tooltip Tooltip;

        /// <summary>
        /// Every Draggable gets its tooltip at construction, labeled with the same name.
        /// </summary>
        public Draggable(string name, Wave_Builder_Attributes _comp)
            : base(name, _comp)
        {
            // Generate Draggable_Tooltip object when creating Draggable
            Tooltip = new Draggable_Tooltip(name, this, _comp);
        }
    }

}
