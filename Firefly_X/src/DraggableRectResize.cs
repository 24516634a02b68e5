/*
 * Represents a timeline event as a bar whose start and end are held in seconds, and rebuilds its
 * screen rectangle from them through the component's time-to-x mapping after every change. A press
 * near either edge resizes that end, and a press elsewhere slides the whole bar. Moves turn the
 * pointer x back into time and pass it to the clamping Time0 and Time1 setters. Rendering draws a
 * soft shadow, the bar in its event colour, a highlight and an outline.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;

using System.Drawing.Drawing2D;
using System.Windows.Forms;


namespace Firefly_X
{
    public class DraggableRectResize : DraggableRect
    {
        int id;
        /// <summary>
        /// Distance in pixels from an edge within which a press or hover counts as grabbing that
        /// edge.
        /// </summary>
        protected double mousegap = 3;
        protected double time0;
        protected double time1;
        /// <summary>
        /// Smallest gap in seconds kept between start and end, and between the end and the cycle
        /// length.
        /// </summary>
        protected float tpad = 0.02f;

        /// <summary>
        /// Time between the bar start and the grabbed point, so sliding keeps that point under the
        /// pointer.
        /// </summary>
        private double timedown;
        private DRAGTYPE dragtype;

        public DraggableRectResize( string name, float x, float y, float w, float h, Wave_Builder_Attributes _comp, int _id )
            : base( name, x, y, w, h, _comp, _id )
        {
            // Times come from the given pixel span; after this the times are the source and the
            // rectangle follows them.
            time0 = comp.X2Time( x );
            time1 = comp.X2Time( x + w );
            id = _id;
        }

        public override void OnResize()
        {
            UpdateRect();
        }
        public virtual double Time0
        {
            set
            {
                // Start stays between 0 and tpad before the current end; e.g. with Time1 at 5,
                // setting 4.99 gives 4.98.
                if ( value < 0 )
                    time0 = 0;
                else if ( value > time1 - tpad )
                    time0 = time1 - tpad;
                else
                    time0 = value;
                UpdateRect();
            }
            get
            {
                return time0;
            }
        }
        public virtual double Time1
        {
            set
            {
                // End stays at least tpad after the start and tpad before the cycle length, so
                // asking for the full cycle length lands tpad short of it.
                if ( value < time0 + tpad )
                    time1 = time0 + tpad;
                else if ( value > comp.TimeLine_Component.CycleTime.TotalSeconds - tpad )
                    time1 = comp.TimeLine_Component.CycleTime.TotalSeconds - tpad;
                else
                    time1 = value;
                UpdateRect();
            }
            get
            {
                return time1;
            }

        }

        public float Width
        {
            get
            {
                return rect.Width;

            }
            set
            {
                mrect.Width = value;
            }
        }

        public void UpdateRect()
        {
            mrect.X = ( float ) comp.Time2X( Time0 );
            // Width is the duration mapped through Time2X, not the difference of two mapped x
            // positions.
            mrect.Width = ( float ) comp.Time2X( Time1 - Time0 );
            RequestRedraw();
        }

        public override void OnMouseDown( float x, float y, MouseButtons bn )
        {
            // Presses outside the bar are ignored and do not take mouse capture.
            if ( !HitTest( x, y ) ) return;
            if ( Math.Abs( x - rect.X ) <= mousegap )
            {
                dragtype = DRAGTYPE.LEFT;
                Cursor.Current = Cursors.SizeWE;
            }
            else if ( Math.Abs( x - rect.Right ) <= mousegap )
            {
                dragtype = DRAGTYPE.RIGHT;
                Cursor.Current = Cursors.SizeWE;
            }
            else
            {
                dragtype = DRAGTYPE.SLIDE;
                Cursor.Current = Cursors.Hand;
            }


            // Capture is taken here directly; the base press handler is not called.
            MiniControl.MouseCapturingObject = this;
            // E.g. Time0 at 2 s and a press at the x of 2.5 s gives 0.5, so moving the pointer to
            // 4 s puts the start at 3.5 s.
            timedown = comp.X2Time( x ) -Time0 ;
        }

        public override void OnMouseMove( float x, float y )
        {
            if ( IsCapturingMouse )
            {
                if ( dragtype == DRAGTYPE.LEFT )
                {
                    Time0 = comp.X2Time( x );
                }
                else if ( dragtype == DRAGTYPE.RIGHT )
                {
                    Time1 = comp.X2Time( x );
                }
                else
                {
                    double timeat = comp.X2Time( x );

                    // Sliding keeps this duration fixed and changes only the position.
                    double dur = Time1 - time0;
                    double t0 = timeat - timedown;
                    double t1 = t0 + dur;


                    // Past the cycle end the bar is pinned to the end, and the start is placed one
                    // duration before the clamped Time1 read back from the setter.
                    if ( t1 > comp.TimeLine_Component.CycleTime.TotalSeconds )
                    {
                        Time1 = comp.TimeLine_Component.CycleTime.TotalSeconds;
                        Time0 = Time1 - dur;
                    }
                    else if ( t0 < 0 )
                    {
                        // Before the cycle start the bar is pinned at 0 with its duration kept.
                        Time0 = 0;
                        Time1 = Time0 + dur;
                    }
                    else if ( t0 > time0 )
                    {
                        // Moving right, the end goes first, so Time0 is not held back by the
                        // old Time1.
                        Time1 = t1;
                        Time0 = t0;
                    }
                    else
                    {
                        // Moving left, the start goes first so Time1 is not held back by the old
                        // Time0.
                        Time0 = t0;
                        Time1 = t1;
                    }
                }
            }
            else
            {
                // While not dragging, hovering only picks the drag mode and cursor that the next
                // press would use.
                if ( Math.Abs( x - rect.X ) <= mousegap )
                {
                    dragtype = DRAGTYPE.LEFT;
                    Cursor.Current = Cursors.SizeWE;
                }
                else if ( Math.Abs( x - rect.Right ) <= mousegap )
                {
                    dragtype = DRAGTYPE.RIGHT;
                    Cursor.Current = Cursors.SizeWE;
                }
                else
                {
                    dragtype = DRAGTYPE.SLIDE;
                    Cursor.Current = Cursors.Hand;
                }
            }

        }

        public override void OnMouseUp( float x, float y, MouseButtons bn )
        {
            base.OnMouseUp( x, y, bn );
            dragtype = DRAGTYPE.NONE;
        }

        public override void Render( Graphics g )
        {
            base.Render( g );
            GraphicsPath g3=new GraphicsPath();
            // The shadow rectangle sits 2 units below the bar.
            RectangleF r=new RectangleF(rect.X,rect.Y+2,rect.Width,rect.Height);
            g3.AddRectangle(r) ;
            
            PathGradientBrush b3=new  PathGradientBrush(g3);
            Color[] pathColors = {Color.FromArgb(0,0,0,0),Color.FromArgb(100, 0, 0, 0),Color.FromArgb(255, 0, 0, 0)};
                // For a path gradient, position 0 is the path edge and 1 the centre, so the shadow
                // fades from transparent at the border to black in the middle.
                float[] pathPositions = {0,0.2f,1};
            
                ColorBlend cblend=new ColorBlend();
                cblend.Colors = pathColors;
                cblend.Positions=pathPositions;
                b3.InterpolationColors= cblend;
                    g.FillRectangle(b3,r);

            Color c = event_colors[ id ];
            if ( IsMouseOver || IsCapturingMouse )
            {

                // Hover darkens each channel by 20, floored at 0; e.g. (30, 10, 200) becomes (10,
                // 0, 180).
                int r_c = c.R - 20;; if ( r_c < 0 ) r_c = 0;
                int g_c = c.G - 20; if ( g_c < 0 ) g_c = 0;
                int b_c = c.B - 20; if ( b_c < 0 ) b_c = 0;
                g.FillRectangle( new SolidBrush( Color.FromArgb( 255, r_c, g_c, b_c ) ),
                    rect );
                Tooltip.Show( g );
            }
            else
            {
                g.FillRectangle( new SolidBrush( c ), rect );
            }


            // Translucent white over the top half gives the bar a highlight.
            g.FillRectangle( new SolidBrush( Color.FromArgb( 80, 255, 255, 255 ) ),
                new RectangleF( rect.X, rect.Y, rect.Width, rect.Height * 0.5f ) );


            g.DrawRectangle( new Pen( Color.FromArgb( 255, 40, 40, 40 ), 1.0f ),
                rect.X, rect.Y, rect.Width, rect.Height );
        }
        //handle timeline_event resizing here.
        enum DRAGTYPE
        {
            /// <summary>
            /// Set on mouse up; the press and hover handlers choose among the other three.
            /// </summary>
            NONE,
            LEFT,
            RIGHT,
            SLIDE
        }
    }
}
