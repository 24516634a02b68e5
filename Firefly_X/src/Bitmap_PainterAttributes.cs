/*
 * Canvas attributes that turn Bitmap_Painter into a resizable box showing its bitmap. Layout keeps
 * the box at Pivot with its current size, insets a picture area by 6 units per side and spaces the
 * input and output grips evenly down the left and right edges. A mouse down on a sizing border
 * stores a GH_ResizeBorder in rb; moves then resize the box and expire the layout until mouse up
 * clears it. Render draws incoming wires, a capsule coloured by runtime message level, and either
 * the bitmap on a checker background or a no-preview icon.
 */
using System;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;

using Firefly_Bridge;

namespace Firefly_X
{public class Bitmap_PainterAttributes : GH_ComponentAttributes
{
	/// <summary>
	/// Height of the strip that MenuRectangle places along the bottom of Bounds.
	/// </summary>
	private const int MenuBarHeight = 22; // this is the height of the menu bar

	#region Public Constructors

	internal Bitmap_PainterAttributes(Bitmap_Painter component) : base(component)

	{	
        // Starts at 240 by 180; because Layout reuses the current width and height, a size set by
        // resizing persists across later layouts.
        Bounds = new RectangleF(Pivot, defaultsize);
	}

	#endregion

	#region Public Properties

	protected override void Layout()

	{	
		// Only the position is refreshed from Pivot; the size comes from whatever Bounds already
		// holds.
		Bounds = new RectangleF(Pivot.X, Pivot.Y, Bounds.Width, Bounds.Height); 
        innerrec = Bounds;
        // Example: a 240 by 180 box gives a 228 by 168 picture area, 6 units in from each edge.
        innerrec.Inflate( -6, -6);

		//Adjust the input parameters location according to the size
		GH_Component comp = (GH_Component)DocObject;
		int index = 1;
		int indexIn = 1;
		// The loop sees both inputs and outputs, and each side keeps its own 1-based counter.
		foreach (IGH_Param p in comp.Params)
		{
			if (p.Attributes.HasOutputGrip)
			{
				// Splitting the height into Count+1 gaps keeps grips off the corners; one output
				// on a 180-high box sits at Top+90, and two sit at Top+60 and Top+120.
				float center = Bounds.Height/(comp.Params.Output.Count+1);
				p.Attributes.Pivot = new PointF(Bounds.Right, Bounds.Top + center*index);
				// A 4 by 4 hit box centred on the grip point.
				p.Attributes.Bounds = new RectangleF(Bounds.Right-2, Bounds.Top + center*index-2, 4,4);
				index++;
			}
			else if(p.Attributes.HasInputGrip)
			{
				float center = Bounds.Height/(comp.Params.Input.Count+1);
				p.Attributes.Pivot = new PointF(Bounds.Left, Bounds.Top + center*indexIn);
				p.Attributes.Bounds = new RectangleF(Bounds.Left -2, Bounds.Top + center*indexIn - 2, 4,4);
				indexIn++;
			}

		}
	}
	/// <summary>
	/// These limits are passed to GH_ResizeBorder.Setup as the smallest and largest box a drag may
	/// produce.
	/// </summary>
	private static Size minimumsize = new Size(100, 100);
	private static Size maximumsize = new Size(800, 800);
	private static Size defaultsize = new Size(240, 180);
	/// <summary>
	/// Passed to GH_Border.CreateBorders to size the grab bands along the edges of Bounds.
	/// </summary>
	private static Padding pad = new Padding(5);

	protected Size MinimumSize { get { return minimumsize; } }
	protected Padding SizingBorders { get { return pad; } }
	protected Size MaximumSize { get { return maximumsize; } }
	/// <summary>
	/// Set only between a mouse down on a border and the next mouse up; while it is set, mouse
	/// moves resize instead of updating the cursor.
	/// </summary>
	private GH_ResizeBorder rb;
	private RectangleF innerrec = new RectangleF();
	private RectangleF menubar = new RectangleF();
	/// <summary>
	/// Chosen by SetupCursor from the border under the pointer and applied again on every drag
	/// move.
	/// </summary>
	private Cursor m_cursor = Cursors.Arrow;
    public RectangleF MenuRectangle
	{
		// Recomputed on each get as a 22-high strip spanning the full width at the bottom of
		// Bounds.
		get //Calculate the actual rectangle for the menu bar
		{
			RectangleF r = menubar;
			r.Y = Bounds.Bottom -22;
			r.X = Bounds.X;
			r.Height = Bitmap_PainterAttributes.MenuBarHeight;
			r.Width = Bounds.Width;
			
			return r;
		}
	}
	public RectangleF InnerRectangle
	{
		get{
			return innerrec;
		}
	}

	#endregion

	// Some events and overrides

	#region Public Overrides

	// This is the event when the mouse is clicked
	public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
	{	
		// When the point lies in several borders, such as a corner band and an edge band, the last
		// match in the list wins.
		List<GH_Border> borders = GH_Border.CreateBorders(Bounds, SizingBorders);
		rb = null;
		GH_Border found = null;

		foreach (GH_Border b in borders)
		{
			if (b.Contains(e.CanvasLocation))
			{
				found = b;
			}
		}

		if (found != null)
		{
			rb = new GH_ResizeBorder(found);
			rb.Setup(this, e.CanvasLocation, MinimumSize, MaximumSize);
			// Capture sends the following move and up events to this object, which is what drives
			// the resize.
			return GH_ObjectResponse.Capture;
		}
		else
		{
			rb = null;
		}

		return base.RespondToMouseDown(sender, e);
	}

	// Resize the component using the resize borders
	public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
	{
		if (rb != null)
		{	
			System.Windows.Forms.Cursor.Current = m_cursor;
			RectangleF r;
			PointF point;
			// Solve gives the new rectangle and pivot for the dragged border within the limits
			// given to Setup.
			rb.Solve(e.CanvasLocation, out r, out point);
			
			Pivot = point;
			Bounds = r; 
			// Layout has to run again so that the picture area and grip positions follow the new
			// size before the redraw.
			ExpireLayout();
			DocObject.OnDisplayExpired(true);
			return GH_ObjectResponse.Handled;
		} 
		// Without a drag the move only updates the cursor and still returns Handled, so base hover
		// handling does not run.
		SetupCursor(new Point((int)e.CanvasX, (int)e.CanvasY));
		return GH_ObjectResponse.Handled;
	}

	// Release the mouse button and change the cursor for resizing the components
	public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
	{	
		if (rb != null)
		{
			rb = null;
			// Release ends the capture started in RespondToMouseDown.
			return GH_ObjectResponse.Release;
		}
		return base.RespondToMouseUp(sender, e);
	}

	#endregion
	public void SetupCursor(Point canvasPoint)
	{
		List<GH_Border> borders = GH_Border.CreateBorders(Bounds, SizingBorders);
				
		foreach (GH_Border b in borders)
		{
			if (b.Contains(canvasPoint))
			{
				if (b.Topology == GH_BorderTopology.West || b.Topology == GH_BorderTopology.East)
				{	
					m_cursor = Cursors.SizeWE;
				}else if(b.Topology == GH_BorderTopology.South || b.Topology == GH_BorderTopology.North)
				{
					m_cursor = Cursors.SizeNS;
				}else if (b.Topology == GH_BorderTopology.NorthWest || b.Topology == GH_BorderTopology.SouthEast)
				{
					m_cursor = Cursors.SizeNWSE;
				}else if(b.Topology == GH_BorderTopology.NorthEast || b.Topology == GH_BorderTopology.SouthWest)
				{
					m_cursor = Cursors.SizeNESW;
				}else{
					m_cursor = Cursors.Arrow;
				}
				// Applied only while the point is inside a border; elsewhere the cursor is left
				// unchanged.
				System.Windows.Forms.Cursor.Current = m_cursor;
			}
		}
	}
	protected override void Render(GH_Canvas canvas, System.Drawing.Graphics graphics, GH_CanvasChannel channel)
	{	
		
		// This is the wires for the parameters
		if (DocObject != null && channel == GH_CanvasChannel.Wires)
		{
			GH_Component comp = (GH_Component)DocObject;
			foreach (IGH_Param p in comp.Params.Input)
			{
				foreach (IGH_Param p2 in p.Sources)
				{
					if (p2.Attributes.HasOutputGrip)
					{
						canvas.Painter.DrawConnection(p.Attributes.Pivot, new PointF(p2.Attributes.OutputGrip.X, p2.Attributes.OutputGrip.Y)
						                              , GH_WireDirection.left, GH_WireDirection.right, p.Attributes.Selected, p2.Attributes.Selected, GH_WireType.standard);
					}
					else
						canvas.Painter.DrawConnection(p.Attributes.Pivot, new PointF(p2.Attributes.Pivot.X, p2.Attributes.Pivot.Y)
						                              , GH_WireDirection.left, GH_WireDirection.right, p.Attributes.Selected, p2.Attributes.Selected, GH_WireType.standard);
				}
			}
		}
		//render this item
		if (channel == GH_CanvasChannel.Objects)
		{
			// Render the component using the parameters from its attributes, first the normal or selected one
			GH_Palette p = GH_Palette.Normal;
			if (Owner.RuntimeMessageLevel == GH_RuntimeMessageLevel.Warning)
			{
				p = GH_Palette.Warning;
			}
			else if (Owner.RuntimeMessageLevel == GH_RuntimeMessageLevel.Error)
			{
				p = GH_Palette.Error;
			}

			// Create the "capsule" that will hold the component
			GH_Capsule o = null;

			o = GH_Capsule.CreateCapsule(Bounds, p, 6, 30);
			if (DocObject != null)
			{
				GH_Component comp = (GH_Component)DocObject;
				foreach (IGH_Param param in comp.Params)
				{
					if (param.Attributes.HasOutputGrip)
					{
						// Grips are placed at the heights Layout assigned, so the capsule's
						// notches line up with the parameter pivots.
						o.AddOutputGrip(param.Attributes.Pivot.Y);
					}
					if (param.Attributes.HasInputGrip)
					{
						o.AddInputGrip(param.Attributes.Pivot.Y);
					}
				}
			}
			o.Render(graphics, Selected, Owner.Locked, false);
			
            if(DocObject!=null)
            {
                Bitmap_Painter myBmp = DocObject as Bitmap_Painter;
                if (myBmp!=null && myBmp.WindowsBitmap!=null)
                {
					// draw checker background
					using (var bg = new TextureBrush(Firefly_X.Properties.Resources.CheckerPattern))
					{
						bg.WrapMode = System.Drawing.Drawing2D.WrapMode.Tile;
						graphics.FillRectangle(bg, this.InnerRectangle);
						bg.Dispose();
					}

					// Nearest-neighbour scaling keeps pixels as sharp blocks when a small bitmap
					// is stretched; the image fills the picture area, so its aspect follows the
					// box.
					graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                    graphics.DrawImage(myBmp.WindowsBitmap, InnerRectangle);
                }
                else
                {
					using (var bg = new TextureBrush(Firefly_X.Properties.Resources.CheckerPattern))
						{
							bg.WrapMode = System.Drawing.Drawing2D.WrapMode.Tile;
							graphics.FillRectangle(bg, this.InnerRectangle);
							bg.Dispose();
						}
                    // Reached when no bitmap has been received or the input was not a
                    // Firefly_Bitmap.
                    GH_GraphicsUtil.RenderCenteredIcon(graphics, InnerRectangle, Firefly_X.Properties.Resources.Icon_NoPreview);
                }
            }
			// The shadow and black frame are drawn whether or not a bitmap is shown.
			GH_GraphicsUtil.ShadowRectangle(graphics, GH_Convert.ToRectangle(InnerRectangle), 15, 50);
			graphics.DrawRectangle(Pens.Black, GH_Convert.ToRectangle(InnerRectangle));
		}
	}






}


}
