/*
 * Gives a draggable element a float rectangle that serves for hit testing and horizontal dragging.
 * A press records where the pointer sits relative to the centre. Each captured move then places
 * the centre at the pointer minus that offset, clamped inside the component's width.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;

using System.Windows.Forms;

namespace Firefly_X
{
    public class DraggableRect : Draggable
    {
        protected RectangleF mrect = new RectangleF();
        public PointF mouseOffset;

        public DraggableRect( string name, float x, float y, float w, float h, Wave_Builder_Attributes _comp, int _id )
            : base( name, _comp )
        {
            mrect = new RectangleF( x, y, w, h );
        }

        public PointF Center
        {
            get
            {
                return new PointF( rect.X + rect.Width * 0.5f, rect.Y + rect.Height * 0.5f );
            }
            // Only X is assigned, so setting Center moves the rectangle horizontally.
            set
            {
                mrect.X = value.X - rect.Width * 0.5f;
            }
        }

        public virtual RectangleF rect
        {
            get
            {
                return mrect;
            }
        }


        public override void OnMouseDown( float x, float y, MouseButtons bn )
        {
            base.OnMouseDown( x, y, bn );
            // Keeping this offset stops the shape from jumping to centre itself under the pointer
            // when a drag starts.
            mouseOffset = new PointF( x - Center.X, y - Center.Y );
        }
        public override void OnMouseMove( float x, float y )
        {
            base.OnMouseMove( x, y );
            if ( !IsCapturingMouse ) return;
            float new_x = x - mouseOffset.X;
            float new_y = y - mouseOffset.Y;


            int margine = 6;
            // Clamps the centre so the whole shape stays 6 units from either side; with width 20
            // and bounds width 200 the centre stays within 16 to 184.
            if ( new_x < margine + rect.Width * 0.5f )
                new_x = margine + rect.Width * 0.5f;
            else if ( new_x > comp.Bounds.Width - margine - rect.Width * 0.5f )
                new_x = comp.Bounds.Width - margine - rect.Width * 0.5f;

            Center = new PointF( new_x, new_y );
        }
        public override void OnMouseUp( float x, float y, MouseButtons bn )
        {
            base.OnMouseUp( x, y, bn );
        }

        public override bool HitTest( float x, float y )
        {
            return rect.Contains( x, y );
        }

    }
}
