/*
 * Draws a round handle: the centre and radius become the bounding square of the inherited
 * rectangle, and each render outlines that circle in red while hovered or dragged and in black
 * otherwise.
 */
using System.Drawing;
using Grasshopper.Kernel;

using System.Windows.Forms;


namespace Firefly_X
{
    public class DraggableDot : DraggableRect
    {
        public DraggableDot( string name, float x, float y, float r, Wave_Builder_Attributes _comp, int _id )
            : base( name, x - r, y - r, r * 2, r * 2, _comp, _id )
        {
        }
        public override void Render( Graphics g )
        {
            base.Render( g );

            if ( IsMouseOver || IsCapturingMouse )
            {
                g.DrawEllipse( Pens.Red, rect );
            }
            else
            {
                g.DrawEllipse( Pens.Black, rect );

            }

        }
    }
}
