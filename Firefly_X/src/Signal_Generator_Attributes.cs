/*
 * Draws a Signal_Generator component on the Grasshopper canvas as a resizable box with a grid, one
 * period of the component's wave, a red tracker line and two range labels. Layout works out the
 * inner rectangle, the label widths, the tracker position and evenly spaced parameter grips, and
 * Render draws from those stored values, so Layout has to run before each Render. A mouse down on
 * a sizing border starts a drag kept in rb. Mouse moves then resize the box and expire its layout,
 * and mouse up ends the drag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel.Attributes;

namespace Firefly_X
{

	public class Signal_Generator_Attributes : GH_ComponentAttributes
	{


		private const Int32 MenuBarHeight = 22;
		private const Int32 PauseButtonHeight = 24;
		/// <summary>
		/// LabelRecWidth is not used as a label width: Render passes it as the last size argument
		/// of the capsule. LabelRecHeight sets the height of both label boxes.
		/// </summary>
		private const Int32 LabelRecWidth = 30;
		private const Int32 LabelRecHeight = 16;

		private static Size minimumsize = new Size(100, 100);
		private static Size maximumsize = new Size(800, 800);
		private static Size defaultsize = new Size(180, 180);
		/// <summary>
		/// Thickness of the border strips around Bounds where a resize drag can begin.
		/// </summary>
		private static Padding pad = new Padding(5);

		/// <summary>
		/// Set only while a resize drag runs, from a mouse down on a border until the mouse up.
		/// </summary>
		private GH_ResizeBorder rb;
		/// <summary>
		/// Bounds shrunk by 6 on each side, so the default 180x180 box gives a 168x168 plot area
		/// that starts 6 units in.
		/// </summary>
		private RectangleF innerrec = new RectangleF();
		private RectangleF pauserec = new RectangleF();
		private RectangleF highlightrec = new RectangleF();
		private RectangleF labelrec = new RectangleF();

		/// <summary>
		/// Set in Layout to the text width plus 6, capped at 80. Longer text is cut with an
		/// ellipsis in Render.
		/// </summary>
		public Int32 Label1_Width;
		public Int32 Label2_Width;
		private PointF TrackerPt = new PointF();

		/// <summary>
		/// Horizontal offset of the tracker inside the plot area, in canvas units.
		/// </summary>
		public Double TrackerPosition = 0;
		public Boolean DrawVideo = true;
		public Boolean first = true;
		/// <summary>
		/// The cursor last chosen by SetupCursor, set again on each drag move so the resize cursor
		/// stays shown.
		/// </summary>
		private Cursor m_cursor = Cursors.Arrow;

		internal Signal_Generator_Attributes(Signal_Generator component)
			:
			base(component)
		{
			this.Bounds = new RectangleF(this.Pivot , defaultsize);
		}

		protected Size MinimumSize
		{
			get
			{
				return minimumsize;
			}
		}

		protected Padding SizingBorders
		{
			get
			{
				return pad;
			}
		}
		protected Size MaximumSize
		{
			get
			{
				return maximumsize;
			}
		}

		protected override void Layout()
		{
			// Keeps the current size but follows Pivot, so moving the component moves the box
			// without undoing a resize.
			Bounds = new RectangleF(Pivot.X, Pivot.Y, Bounds.Width, Bounds.Height);
			innerrec = Bounds;
			innerrec.Inflate(-6f, -6f);

			// Dock the "video recorder" button toward the bottom right of the component.
			var comp = DocObject as GH_Component;
			var comp2 = DocObject as Signal_Generator;
			int inputs = 1;
			int outputs = 1;
			pauserec.Width = PauseButtonHeight;
			pauserec.Height = PauseButtonHeight;
			// A 24-unit square placed 6 units in from the bottom-right corner of the plot area.
			pauserec.X = innerrec.X + innerrec.Width - (PauseButtonHeight) - 6;
			pauserec.Y = innerrec.Y + innerrec.Height - PauseButtonHeight - 6;


			// Measures the same "T0:T1" amplitude text that Render draws, so the label box fits
			// it. A text width of 40 gives 46, and a width of 100 is capped to 80.
			String s0 = (comp2.m_amplitude.T0).ToString() + ":" + (comp2.m_amplitude.T1).ToString();
			this.Label1_Width = GH_FontServer.StringWidth(s0, GH_FontServer.Small);
			this.Label1_Width = Math.Min(this.Label1_Width + 6, 80);

			String s1 = "0" + ":" + (comp2.m_period).ToString();
			this.Label2_Width = GH_FontServer.StringWidth(s1, GH_FontServer.Small);
			this.Label2_Width = Math.Min(this.Label2_Width + 6, 80);

			// A _cv of 0 puts the tracker on the left edge of the plot area, and 1 puts it on the
			// right edge. For example, 0.25 times a width of 168 gives an offset of 42.
			TrackerPosition = comp2._cv * innerrec.Width;
			TrackerPt.X = (float)TrackerPosition + InnerRectangle.Location.X;
			TrackerPt.Y = InnerRectangle.Location.Y;

			foreach (IGH_Param p in comp.Params)
			{
				if (p.Attributes.HasOutputGrip)
				{
					// Splits the height into count+1 gaps and starts the counter at 1, so no grip
					// sits on a corner. Two outputs on a 180-tall box land at Top+60 and Top+120,
					// each with a 4x4 hit box centred on the pivot.
					Single step = Bounds.Height / (comp.Params.Output.Count + 1);
					p.Attributes.Pivot = new PointF(Bounds.Right, Bounds.Top + step * outputs);
					p.Attributes.Bounds = new RectangleF(Bounds.Right - 2f, Bounds.Top + step * outputs - 2f, 4f, 4f);
					outputs++;
				}
				else if (p.Attributes.HasInputGrip)
				{
					Single step = Bounds.Height / (comp.Params.Input.Count + 1);
					p.Attributes.Pivot = new PointF(Bounds.Left, Bounds.Top + step * inputs);
					p.Attributes.Bounds = new RectangleF(Bounds.Left - 2f, Bounds.Top + step * inputs - 2f, 4f, 4f);
					inputs++;
				}
			}
		}

		/// <summary>
		/// Built from innerrec on each get, so it follows the latest Layout: a band 30 units tall
		/// across the top of the plot area.
		/// </summary>
		public RectangleF HighlightRectangle
		{
			get
			{
				RectangleF result = highlightrec;
				result.Y = innerrec.Top;
				result.X = innerrec.Left;
				result.Height = 30;
				result.Width = innerrec.Width;
				return result;
			}
		}

		/// <summary>
		/// Label box at the top-left corner of the plot area, for the amplitude range.
		/// </summary>
		public RectangleF LabelRectangle1
		{
			get
			{
				RectangleF result = labelrec;
				result.Y = innerrec.Top;
				result.X = innerrec.Left;
				result.Height = LabelRecHeight;
				result.Width = Label1_Width;
				return result;
			}
		}


		/// <summary>
		/// Label box tucked into the bottom-right corner of the plot area, for the period range.
		/// </summary>
		public RectangleF LabelRectangle2
		{
			get
			{
				RectangleF result = labelrec;
				result.Y = innerrec.Bottom - LabelRecHeight;
				result.X = innerrec.Right - Label2_Width;
				result.Height = LabelRecHeight;
				result.Width = Label2_Width;
				return result;
			}
		}

		public RectangleF InnerRectangle
		{
			get
			{
				return innerrec;
			}
		}

		public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
		{
			// If several border strips contain the point, the last one in the list is used.
			List<GH_Border> border = GH_Border.CreateBorders(this.Bounds , this.SizingBorders);
			this.rb = null;

			GH_Border resize_border = null;
			foreach (GH_Border b in border)
			{
				if (b.Contains(e.CanvasLocation))
				{
					resize_border = b;
				}
			}

			if (resize_border != null)
			{
				this.rb = new GH_ResizeBorder(resize_border);
				this.rb.Setup(this, e.CanvasLocation, this.MinimumSize, this.MaximumSize);
				// Capture sends the following move and up events to this object until it returns
				// Release.
				return GH_ObjectResponse.Capture;
			}
			else
			{
				this.rb = null;
				// Away from the borders, the usual select and drag handling applies.
				return base.RespondToMouseDown(sender, e);
			}
		}

		public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
		{
			if (this.rb != null)
			{
				Cursor.Current = m_cursor;

				RectangleF bounds;
				PointF pivot;
				// The resize border clamps the new bounds between MinimumSize and MaximumSize.
				// ExpireLayout then makes Layout rebuild the plot area and grips for the new size
				// before the redraw.
				this.rb.Solve(e.CanvasLocation, out bounds, out pivot);
				this.Pivot = pivot;
				this.Bounds = bounds;
				this.ExpireLayout();
				this.DocObject.OnDisplayExpired(true);
				return GH_ObjectResponse.Handled;
			}
			else
			{
				// With no drag running, only the cursor is updated. The coordinates are cut to
				// whole numbers first.
				SetupCursor(new Point((int)e.CanvasX, (int)e.CanvasY));
				return GH_ObjectResponse.Handled;
			}
		}

		public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
		{
			if (this.rb != null)
			{
				this.rb = null;
				// Ends the drag and releases the capture taken on mouse down.
				return GH_ObjectResponse.Release;
			}
			else
			{
				return base.RespondToMouseUp(sender, e);
			}
		}

		public void SetupCursor(Point canvasPoint)
		{
			// Resets to the arrow first, so points off every border fall back to it. A border
			// strip under the point picks the matching resize arrow.
			m_cursor = Cursors.Arrow;

			List<GH_Border> border = GH_Border.CreateBorders(this.Bounds, this.SizingBorders);

			foreach (GH_Border b in border)
			{
				if (b.Contains(canvasPoint))
				{
					if (b.Topology == GH_BorderTopology.West || b.Topology == GH_BorderTopology.East)
					{
						m_cursor = Cursors.SizeWE;
					}
					else if (b.Topology == GH_BorderTopology.North || b.Topology == GH_BorderTopology.South)
					{
						m_cursor = Cursors.SizeNS;
					}
					else if (b.Topology == GH_BorderTopology.NorthWest || b.Topology == GH_BorderTopology.SouthEast)
					{
						m_cursor = Cursors.SizeNWSE;
					}
					else if (b.Topology == GH_BorderTopology.NorthEast || b.Topology == GH_BorderTopology.SouthWest)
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

		protected override void Render(GH_Canvas canvas, System.Drawing.Graphics graphics, GH_CanvasChannel channel)
		{
			// Draws each incoming wire by hand, from the input's pivot to the source's output
			// grip, or to its pivot when the source has no output grip.
			if (DocObject != null && channel == GH_CanvasChannel.Wires)
			{
				GH_Component comp = DocObject as GH_Component;
				foreach (IGH_Param p in comp.Params.Input)
				{
					foreach (IGH_Param p2 in p.Sources)
					{
						if (p2.Attributes.HasOutputGrip)
						{
							canvas.Painter.DrawConnection(p.Attributes.Pivot, new PointF(p2.Attributes.OutputGrip.X, p2.Attributes.OutputGrip.Y), GH_WireDirection.right, GH_WireDirection.left, p.Attributes.Selected, p2.Attributes.Selected, GH_WireType.Default);
						}
						else
						{
							canvas.Painter.DrawConnection(p.Attributes.Pivot, new PointF(p2.Attributes.Pivot.X, p2.Attributes.Pivot.Y), GH_WireDirection.right, GH_WireDirection.left, p.Attributes.Selected, p2.Attributes.Selected, GH_WireType.Default);

						}
					}
				}
			}
			if (channel == GH_CanvasChannel.Objects)
			{

				GH_Palette palette = GH_Palette.Normal;
				// Warnings and errors tint the capsule. Any other message level keeps the normal
				// palette.
				if (Owner.RuntimeMessageLevel == GH_RuntimeMessageLevel.Warning)
				{
					palette = GH_Palette.Warning;
				}
				else if (Owner.RuntimeMessageLevel == GH_RuntimeMessageLevel.Error)
				{
					palette = GH_Palette.Error;
				}
				GH_Capsule capsule = null;

				capsule = GH_Capsule.CreateCapsule(this.Bounds, palette, 6, LabelRecWidth);


				var comp = DocObject as GH_Component;
				foreach (IGH_Param p in comp.Params)
				{
					if (p.Attributes.HasOutputGrip)
					{
						// Grips are drawn at the pivots that Layout spaced along the edges.
						capsule.AddOutputGrip(p.Attributes.Pivot.Y);
					}
					if (p.Attributes.HasInputGrip)
					{
						capsule.AddInputGrip(p.Attributes.Pivot.Y);
					}

				}
				capsule.Render(graphics, this.Selected, Owner.Locked, false);
				var comp2 = DocObject as Signal_Generator;

				GH_GraphicsUtil.Grid(graphics, GH_Convert.ToRectangle(InnerRectangle), 12, 12, Color.FromArgb(220, 230, 230, 230), Color.FromArgb(100, 150, 150, 150));

				// A white gradient that fades down the top band. It is filled 4 units short of the
				// band's height.
				LinearGradientBrush highlight = new LinearGradientBrush(GH_Convert.ToRectangle(HighlightRectangle), Color.FromArgb(200, 255, 255, 255), Color.FromArgb(40, 255, 255, 255), LinearGradientMode.Vertical);
				graphics.FillRectangle(highlight, new RectangleF(HighlightRectangle.Location.X, HighlightRectangle.Location.Y, HighlightRectangle.Width, HighlightRectangle.Height - 4f));
				highlight.Dispose();


				// The chosen wave over one period, its amplitude scale on the Y axis.
				PointF[] wave = new PointF[101];
				// Samples SignalValue at 101 points from 0 to 1. X runs across the plot width, and
				// Y rises from the bottom by the value times the height. At i=50 a value of 0.5
				// lands in the centre. Values outside 0 to 1 are drawn outside the box.
				for (int i = 0; i <= 100; i++)
				{
					wave[i] = new PointF(InnerRectangle.X + InnerRectangle.Width * i / 100f, InnerRectangle.Bottom - InnerRectangle.Height * (float)comp2.SignalValue(i / 100.0));
				}
				graphics.DrawLines(Pens.Black, wave);

				// The tracker spans the full plot height from the TrackerPt set in Layout.
				graphics.DrawLine(Pens.Firebrick, TrackerPt.X, TrackerPt.Y, TrackerPt.X, TrackerPt.Y + InnerRectangle.Height);

				// The labels are filled white after the wave is drawn, so they cover it where they
				// overlap.
				SolidBrush eraser = new SolidBrush(Color.FromArgb(255, 255, 255, 255));
				graphics.FillRectangle(eraser, GH_Convert.ToRectangle(LabelRectangle1));
				graphics.FillRectangle(eraser, GH_Convert.ToRectangle(LabelRectangle2));
				eraser.Dispose();
				graphics.DrawRectangle(Pens.Black, GH_Convert.ToRectangle(LabelRectangle1));
				graphics.DrawRectangle(Pens.Black, GH_Convert.ToRectangle(LabelRectangle2));
				graphics.DrawRectangle(Pens.Black, GH_Convert.ToRectangle(InnerRectangle));

				StringFormat stringFormat = new StringFormat();
				stringFormat.Alignment = StringAlignment.Near;
				stringFormat.LineAlignment = StringAlignment.Near;
				stringFormat.Trimming = StringTrimming.EllipsisCharacter;

				// The text is inset 3 units right and 1 unit down inside each label box.
				var rec = new RectangleF();
				rec.Width = LabelRectangle1.Width;
				rec.Height = LabelRectangle1.Height;
				rec.X = LabelRectangle1.Location.X + 3;
				rec.Y = LabelRectangle1.Location.Y + 1;


				var rec2 = new RectangleF();
				rec2.Width = LabelRectangle2.Width;
				// Both label boxes are LabelRecHeight tall, so using the first box's height gives
				// the same value.
				rec2.Height = LabelRectangle1.Height;
				rec2.X = LabelRectangle2.Location.X + 3;
				rec2.Y = LabelRectangle2.Location.Y + 1;

				// These strings must match the ones measured in Layout, or the text would not fit
				// the label widths.
				String s0 = (comp2.m_amplitude.T0).ToString() + ":" + (comp2.m_amplitude.T1).ToString();
				graphics.DrawString(s0, GH_FontServer.Small, Brushes.Black, rec, stringFormat);

				String s1 = "0" + ":" + (comp2.m_period).ToString();
				graphics.DrawString(s1, GH_FontServer.Small, Brushes.Black, rec2, stringFormat);

				stringFormat.Dispose();
			}
		}


	}



}
