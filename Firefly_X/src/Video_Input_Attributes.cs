/*
 * Draws a Grasshopper component as a resizable video preview box, with play/pause and rewind
 * buttons in the bottom-right corner and input/output grips spread along its left and right edges.
 * Layout works out the inner preview area, the two button rectangles and the grip positions from
 * the current Bounds. Render, the tooltip and the cursor logic all read those cached rectangles,
 * so they match the layout from the last Layout pass. A mouse-down on a border edge starts a
 * GH_ResizeBorder drag that is kept in rb. Mouse-move updates the bounds and expires the layout,
 * and mouse-up ends the drag.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

using Grasshopper.Kernel;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;

using Firefly_X.Properties;

namespace Firefly_X
{
	/// <summary>
	/// Interface for custom attributes.
	/// </summary>
	public class Video_Input_Attributes : GH_ComponentAttributes
	{
		#region Private Fields
		// Cursor Declare
		Cursor m_cursor = Cursors.Arrow;
		// ResizeBorder Declare
		GH_ResizeBorder rb;
		// Black box Size
		static Size minimumsize = new Size(100, 100);
		/// <summary>
		/// These limits are passed to GH_ResizeBorder.Setup, so dragging a border can never shrink
		/// the box below 100x100 or grow it above 800x800.
		/// </summary>
		static Size maximumsize = new Size(800, 800);
		/// <summary>
		/// The size a new component gets in the constructor, before the user resizes it.
		/// </summary>
		static Size defaultsize = new Size(240, 180);
		// Padding
		static Padding pad = new Padding(5);
		// UI Area Initial
		RectangleF innerrec = new RectangleF();
		/// <summary>
		/// Only used as a template by MenuRectangle, which overwrites all four of its fields.
		/// </summary>
		RectangleF menubar = new RectangleF();
		/// <summary>
		/// The button rectangles are only set in Layout, so they keep their old position until the
		/// next Layout pass after a move or resize.
		/// </summary>
		RectangleF pauserec = new RectangleF();
		RectangleF rewindrec = new RectangleF();

		#endregion

		#region other Settings
		/// <summary>
		/// Draw the video on GH
		/// </summary>
		public bool DrawVideo = true;
		#endregion

		#region Constructor

		internal Video_Input_Attributes(Video_Input component) : base(component)
		{
			// Places the box at the pivot with the default 240x180 size, and Layout then keeps
			// whatever width and height Bounds has.
			Bounds = new RectangleF(Pivot, defaultsize);
		}

		#endregion

		#region outgoing UI Variables
		/// <summary>
		/// Get the minimum size that can be achieved through component resizing.
		/// </summary>
		protected Size MinimumSize { get { return minimumsize; } }

		/// <summary>
		/// Gets the padding that is used to create sizing borders.
		/// </summary>
		protected Padding SizingBorders { get { return pad; } }

		/// <summary>
		/// Get the maximum size that can be achieved through component resizing.
		/// </summary>
		protected Size MaximumSize { get { return maximumsize; } }
		#endregion

		#region Layout
		/// <summary>
		/// Rebuilds every cached rectangle from the current Pivot and size, and must run again
		/// after a move or resize so that hit tests and drawing follow the box.
		/// </summary>
		protected override void Layout()
		{
			Bounds = new RectangleF(Pivot.X, Pivot.Y, Bounds.Width, Bounds.Height);
			innerrec = Bounds;
			// Shrinks the bounds by 6 on every side, so a 240x180 box gives a 228x168 preview
			// area.
			innerrec.Inflate(-6, -6);

			GH_Component owner = (GH_Component)this.DocObject;
			// inpIter counts output parameters and outIter counts input parameters. Each starts at
			// 1 so the first grip sits one step below the top edge rather than on it.
			int inpIter = 1;
			int outIter = 1;

			// Create Pause Button Area
			pauserec.Width = 24;
			pauserec.Height = 24;
			// Puts the 24x24 button 6 units in from the inner area's right and bottom edges.
			pauserec.X = innerrec.X + innerrec.Width - 24 - 6;
			pauserec.Y = innerrec.Y + innerrec.Height - 24 - 6;

			// Create Rewind Button Area
			rewindrec.Width = 24;
			rewindrec.Height = 24;
			// Sits one button width further left, so the rewind button lies directly beside the
			// pause button.
			rewindrec.X = innerrec.X + innerrec.Width - 24 - 24 - 6;
			rewindrec.Y = innerrec.Y + innerrec.Height - 24 - 6;

			foreach (IGH_Param param in owner.Params)
			{
				if (param.Attributes.HasOutputGrip)
				{
					// Spreads the grips evenly down the right edge. With a height of 180 and 2
					// outputs the step is 60, so the grips land at Top+60 and Top+120.
					float ypos = Bounds.Height/(owner.Params.Output.Count+1);
					param.Attributes.Pivot = new PointF(Bounds.Right, Bounds.Top + ypos * inpIter);
					// A 4x4 hit box centred on the grip pivot.
					param.Attributes.Bounds = new RectangleF(Bounds.Right - 2, Bounds.Top + ypos * inpIter - 2, 4f, 4f);
					inpIter += 1;
				}
				else if (param.Attributes.HasInputGrip)
				{
					float ypos = Bounds.Height / (owner.Params.Input.Count + 1);
					param.Attributes.Pivot = new PointF(Bounds.Left, Bounds.Top + ypos * outIter);
					param.Attributes.Bounds =  new RectangleF(Bounds.Left - 2, Bounds.Top + ypos * outIter - 2, 4f, 4f);
					outIter += 1;
				}
			}
		}

		public RectangleF MenuRectangle
		{
			get
			{
				// Every field of the copy is replaced, so the result depends only on Bounds: a
				// strip MenuBarHeight tall along the bottom of the box, as wide as the box.
				RectangleF rec = menubar;
				rec.Y = Bounds.Bottom - MenuBarHeight;
				rec.X = Bounds.X;
				rec.Height = MenuBarHeight;
				rec.Width = Bounds.Width;
				return rec;
			}
		}

		public RectangleF PauseButton
		{
			get 
			{
				return pauserec;
			}
		}

		public RectangleF RewindButton
		{
			get
			{
				return rewindrec;
			}
		}
		#endregion

		public RectangleF InnerRectangle
		{
			get
			{
				return innerrec;
			}
		}

		#region RespondToMouseClick 
		/// <summary>
		/// Button clicks do not return early. After a button is handled, the same click still goes
		/// through the border test and on to the base handler.
		/// </summary>
		public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
		{
			List<GH_Border> list = GH_Border.CreateBorders(Bounds, SizingBorders);
			rb = null;
			GH_Border Border = null;


			// Buttons only react while DrawVideo is on, which matches Render drawing them only in
			// that case.
			if (PauseButton.Contains(e.CanvasLocation) && DrawVideo)
			{
				Video_Input comp;
				comp = (Video_Input)this.DocObject;
				// Flips the stored flag first, then tells the video object to match it. The
				// null-conditional calls skip this when no video is loaded, and only the flag
				// changes.
				comp.Paused = !comp.Paused;

				// Mannual Change Video status
				if (comp.Paused)
				{
					comp.thevideo?.Pause();
				}
				else
				{					
					comp.thevideo?.Play();
				}
				
				// Re-solves the component so it picks up the new paused state.
				comp.ExpireSolution(true);
			}

			if (RewindButton.Contains(e.CanvasLocation) && DrawVideo)
			{
				Video_Input comp;
				comp = (Video_Input)this.DocObject;
				// Clears the paused flag so that playback runs after the restart.
				comp.Paused = false;

				// Mannual Rewind Video
				comp.Restart();

				comp.ExpireSolution(true);
			}

			// Picks the last border in the list that holds the point. Where borders overlap, such
			// as at corners, the one created later wins.
			foreach (GH_Border item in list)
			{
				if (item.Contains(e.CanvasLocation))
				{
					Border = item;
				}
			}

			if (Border != null)
			{
				rb = new GH_ResizeBorder(Border);
				rb.Setup(this, e.CanvasLocation, MinimumSize, MaximumSize);
				// Capture sends the following move and up events to this object, so the drag keeps
				// going even when the pointer leaves the box.
				return GH_ObjectResponse.Capture;
			}
			rb = null;

			return base.RespondToMouseDown(sender, e);
		}
		#endregion

		#region RespondToMouseMove
		public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
		{
			if (this.rb != null)
			{
				Cursor.Current = m_cursor;
				RectangleF bounds;
				PointF pivot;
				// GH_ResizeBorder works out the new bounds and pivot from the drag, clamped to the
				// size limits given in Setup.
				rb.Solve(e.CanvasLocation, out bounds, out pivot);
				this.Pivot = pivot;
				this.Bounds = bounds;
				// Expiring the layout makes Layout run again, so the buttons, inner area and grips
				// follow the new size before the redraw.
				this.ExpireLayout();
				this.DocObject.OnDisplayExpired(true);
				return GH_ObjectResponse.Handled;
			}
			// While no resize is in progress, the move only updates the cursor. The event is still
			// reported as Handled, so base move handling never runs.
			SetupCursor(new Point((int)e.CanvasX, (int)e.CanvasY));
			return GH_ObjectResponse.Handled;
		}
		#endregion

		#region RespondToMouseUp
		public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
		{
			if (this.rb != null)
			{
				// Ends the drag and releases the mouse capture taken in RespondToMouseDown.
				this.rb = null;
				return GH_ObjectResponse.Release;
			}
			return base.RespondToMouseUp(sender, e);
		}
		#endregion

		#region SetupCursor
		/// <summary>
		/// Set up relative cursor for the current mouse status
		/// </summary>
		/// <param name="canvasPoint"></param>
		public void SetupCursor(Point canvasPoint)
		{
			Video_Input comp = (Video_Input)this.DocObject;
			// Shows a hand over either button, but only while the component's m_flag is false.
			if (PauseButton.Contains(canvasPoint) && !comp.m_flag)
			{
				m_cursor = Cursors.Hand;
			}
			else if (RewindButton.Contains(canvasPoint) && !comp.m_flag)
			{
				m_cursor = Cursors.Hand;
			}
			else
			{
				m_cursor = Cursors.Arrow;
			}

			// ReSize
			List<GH_Border> list = GH_Border.CreateBorders(Bounds, SizingBorders);
			foreach (GH_Border item in list)
			{
				GH_BorderTopology top = item.Topology;

				if (item.Contains(canvasPoint))
				{
					if (top == GH_BorderTopology.West || top == GH_BorderTopology.East)
					{
						m_cursor = Cursors.SizeWE;
					}
					else if (top == GH_BorderTopology.North || top == GH_BorderTopology.South)
					{
						m_cursor = Cursors.SizeNS;
					}
					else if (top == GH_BorderTopology.NorthWest || top == GH_BorderTopology.SouthEast)
					{
						m_cursor = Cursors.SizeNWSE;
					}
					else if (top == GH_BorderTopology.NorthEast || top == GH_BorderTopology.SouthWest)
					{
						m_cursor = Cursors.SizeNESW;
					}
					else
					{
						m_cursor = Cursors.Arrow;
					}
				}
			}
			// Sets the cursor directly. RespondToMouseMove also sets it from m_cursor while a
			// resize is in progress.
			Cursor.Current = m_cursor;
		}	//SetupCursor
		#endregion

		#region SetupToolTipParam
		public override void SetupTooltip(PointF canvasPoint, GH_TooltipDisplayEventArgs e)
		{
			RectangleF rect = PauseButton;
			// The pause button is tested first, and any point outside both buttons falls back to
			// the component's default tooltip.
			if (rect.Contains(canvasPoint))
			{
				e.Title = "Play/Pause Video";
				e.Text = "Click to play/pause the video.";
				e.Icon = this.Owner.Icon_24x24;
			}
			else if (RewindButton.Contains(canvasPoint))
			{
				e.Title = "Reset Video Marker";
				e.Text = "Replay the video from the beginning.";
				e.Icon = this.Owner.Icon_24x24;
			}
			else
			{
				base.SetupTooltip(canvasPoint, e);
			}
		}
		#endregion

		#region Render
		protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
		{

			// Draws the incoming wires by hand. Each wire goes from this input's pivot to the
			// source's output grip, or to the source's pivot if it has no output grip.
			if ((base.DocObject != null) && (channel == GH_CanvasChannel.Wires))
			{
				GH_Component owner = (GH_Component)this.DocObject;
				foreach (IGH_Param source in owner.Params.Input)
				{
					foreach (IGH_Param target in source.Sources)
					{
						if (target.Attributes.HasOutputGrip)
						{
							canvas.Painter.DrawConnection(source.Attributes.Pivot, new PointF(target.Attributes.OutputGrip.X, target.Attributes.OutputGrip.Y), GH_WireDirection.left, GH_WireDirection.right, source.Attributes.Selected, target.Attributes.Selected, GH_WireType.hidden);

						}
						else
						{
							canvas.Painter.DrawConnection(source.Attributes.Pivot, new PointF(target.Attributes.Pivot.X, target.Attributes.Pivot.Y), GH_WireDirection.left, GH_WireDirection.right, source.Attributes.Selected, target.Attributes.Selected, GH_WireType.hidden);
						}
					}
				}
			}

			if (channel == GH_CanvasChannel.Objects)
			{
				//Rendering Grasshopper Components
				{
					GH_Palette style = GH_Palette.Normal;
					// Picks the capsule colour from the runtime message level, and an error level
					// wins over the normal style.
					if (base.Owner.RuntimeMessageLevel == GH_RuntimeMessageLevel.Warning)
					{
						style = GH_Palette.Warning;
					}
					else if (base.Owner.RuntimeMessageLevel == GH_RuntimeMessageLevel.Error)
					{
						style = GH_Palette.Error;
					}
					GH_Capsule capsule = null;
					capsule = GH_Capsule.CreateCapsule(Bounds, style, 6, 30);


					if (base.DocObject != null)
					{
						GH_Component owner = (GH_Component)this.DocObject;
						// Adds a grip mark at each parameter's Y position, as placed by Layout, so
						// the drawn grips line up with the wire ends.
						foreach (IGH_Param item in owner.Params)
						{
							if (item.Attributes.HasOutputGrip)
							{
								capsule.AddOutputGrip(item.Attributes.Pivot.Y);
							}
							if (item.Attributes.HasInputGrip)
							{
								capsule.AddInputGrip(item.Attributes.Pivot.Y);
							}
						}
					}


					capsule.Render(graphics, this.Selected, base.Owner.Locked, false);


					/* Render Video Objects */
					if (base.DocObject != null)
					{
						Video_Input comp;
						comp = (Video_Input)this.DocObject;


						// Only draws the frame and controls when preview is on and a bitmap
						// exists. Otherwise the else branch shows a checker pattern and a
						// no-preview icon.
						if (this.DrawVideo && comp.WindowsBitmap != null)
						{
							//Draw (rescale) the video itself
							SolidBrush brush = new SolidBrush(Color.Black);
							graphics.FillRectangle(brush, GH_Convert.ToRectangle(InnerRectangle));
							brush.Dispose();
							// Nearest-neighbour scaling stretches the bitmap to fill the inner
							// area without smoothing it, and the aspect ratio is not kept.
							graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
							graphics.DrawImage(comp.WindowsBitmap, InnerRectangle);



							/* Render FPS */
							StringFormat format = new StringFormat();
							format.Alignment = StringAlignment.Near;
							format.LineAlignment = StringAlignment.Near;
							format.Trimming = StringTrimming.EllipsisCharacter;

							RectangleF textarea = new RectangleF();
							textarea.Width = 60;
							textarea.Height = 16;
							textarea.X = InnerRectangle.Left + 3;
							textarea.Y = InnerRectangle.Top + 2;

							string text;
							text = comp.FPS.ToString() + "fps";
							// Picks black text when IsCornerWhite is true and light grey
							// otherwise, so the fps label stays readable against the top-left
							// corner of the frame.
							if (comp.IsCornerWhite)
							{
								graphics.DrawString(text, GH_FontServer.Small, Brushes.Black, textarea, format);
							}
							else
							{
								graphics.DrawString(text, GH_FontServer.Small, Brushes.LightGray, textarea, format);
							}


							format.Dispose();



							// The icon shows the action a click will take: play while paused,
							// pause while playing.
							if (comp.Paused == true)
							{
								GH_GraphicsUtil.RenderCenteredIcon(graphics, PauseButton, Resources.Icon_Play2);
							}
							else
							{
								GH_GraphicsUtil.RenderCenteredIcon(graphics, PauseButton, Resources.Icon_Pause2);
							}

							GH_GraphicsUtil.RenderCenteredIcon(graphics, RewindButton, Resources.Icon_Rewind2);
						}
						else
						{
							TextureBrush brush = new TextureBrush(Resources.CheckerPattern);
							brush.WrapMode = WrapMode.Tile;
							graphics.FillRectangle(brush, InnerRectangle);
							brush.Dispose();

							GH_GraphicsUtil.RenderCenteredIcon(graphics, InnerRectangle, Resources.Icon_NoPreview);
						}


						// The shadow and black outline are drawn in both cases, so the preview
						// area looks the same with or without video.
						GH_GraphicsUtil.ShadowRectangle(graphics, GH_Convert.ToRectangle(InnerRectangle), 15, 40);
						graphics.DrawRectangle(Pens.Black, GH_Convert.ToRectangle(InnerRectangle));
					}
				}
			}
		}
		#endregion

		#region Private Methods

		/// <summary>
		/// MenuBarHeight sets the height of the strip in MenuRectangle.
		/// </summary>
		private const int MenuBarHeight = 22;
		private const int PauseButtonHeight = 24;
		private const int RewindButtonHeight = 24;
		#endregion

	}
}
