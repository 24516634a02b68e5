/*
 * Draws a Grasshopper component as a resizable box showing a 3x3 grid of numbers above a two-cell
 * strip, and lets the user drag its edges to resize it. Layout shrinks the bounds by 6 on each
 * side and splits the result into 3 columns and 4 rows. It stores each cell rectangle in a field
 * and spaces the input and output grips evenly down the left and right edges. Render reads those
 * fields, along with the owning Convolver_Matrix's m_00 to m_22, m_sf and m_off values, to paint
 * the capsule, wires, cells and text. The three mouse handlers share the rb field: mouse down on a
 * border band creates it and captures the mouse, mouse move resizes through it, and mouse up
 * clears it and releases.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Rhino.Geometry;
using System.Windows.Forms;

namespace Firefly_X
{
    /// <summary>
    /// Replaces the default component look with a custom grid and handles its own edge resizing.
    /// The cell rectangles are only valid after Layout has run at least once.
    /// </summary>
    public class Convolver_Attributes : Grasshopper.Kernel.Attributes.GH_ComponentAttributes
    {
        /// <summary>
        /// Resize helper for the drag in progress; null whenever no border drag is active, which is
        /// how the move and up handlers tell a resize from ordinary mouse use.
        /// </summary>
        GH_ResizeBorder rb;
        /// <summary>
        /// Bounds shrunk by 6 pixels on every side; all cells and labels are laid out inside it.
        /// </summary>
        RectangleF innerrec = new RectangleF();
        /// <summary>
        /// Grid cells named by row then column: M01 sits in row 0, column 1, and M10 sits in row 1,
        /// column 0.
        /// </summary>
        RectangleF M00_rec = new RectangleF();
        RectangleF M01_rec = new RectangleF();
        RectangleF M02_rec = new RectangleF();
        RectangleF M10_rec = new RectangleF();
        RectangleF M11_rec = new RectangleF();
        RectangleF M12_rec = new RectangleF();
        RectangleF M20_rec = new RectangleF();
        RectangleF M21_rec = new RectangleF();
        RectangleF M22_rec = new RectangleF();
        /// <summary>
        /// Covers the top three rows, the whole 3x3 grid area.
        /// </summary>
        RectangleF matrix_rec = new RectangleF();
        /// <summary>
        /// label_rec spans the full bottom row; label1_rec and label2_rec are its left and right
        /// halves, showing m_sf and m_off.
        /// </summary>
        RectangleF label_rec = new RectangleF();
        RectangleF label1_rec = new RectangleF();
        RectangleF label2_rec = new RectangleF();


        /// <summary>
        /// Last cursor chosen by SetupCursor, reapplied on each move while a resize drag is active.
        /// </summary>
        Cursor m_cursor = Cursors.Arrow;

        /// <summary>
        /// Starts the box at its pivot with the 150x120 default size.
        /// </summary>
        internal Convolver_Attributes(Convolver_Matrix component) : base(component)
        {
            Bounds = new RectangleF(this.Pivot, defaultsize);  // default size of component
        }

        /// <summary>
        /// Minimum and maximum are handed to GH_ResizeBorder.Setup on mouse down, so a drag cannot
        /// shrink or grow the box past them.
        /// </summary>
        static Size minimumsize = new Size(100, 100);  // minimum size of the component
        static Size maximumsize = new Size(800, 800); // maximum size of the component
        static Size defaultsize = new Size(150, 120);
        /// <summary>
        /// Thickness of the border bands built by GH_Border.CreateBorders; the same padding is used
        /// for hit-testing in mouse down and for cursor choice in SetupCursor.
        /// </summary>
        static Padding pad = new Padding(5);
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
          // Rebuilds Bounds at the current Pivot while keeping the current size, so moving the
          // pivot moves the whole box; only a resize drag changes width and height.
          Bounds = new RectangleF(this.Pivot.X, this.Pivot.Y, this.Bounds.Width, this.Bounds.Height);

          innerrec = Bounds;
          // Inflate with negative values shrinks each side, so width and height each lose 12. At
          // the default 150x120, the inner box is 138x108, giving boxw 46 and boxh 27.
          innerrec.Inflate(-6, -6);

          float boxw = (innerrec.Width) / 3;
          // Four rows: three for the matrix and one for the label strip.
          float boxh = (innerrec.Height) / 4;

          M00_rec.Width = boxw;
          M00_rec.Height = boxh;
          // Each cell's origin is the inner origin plus column times boxw and row times boxh; at
          // the default size, M22 starts 92 right and 54 down from the inner corner.
          M00_rec.Location = new PointF(innerrec.X, innerrec.Y);

          M01_rec.Width = boxw;
          M01_rec.Height = boxh;
          M01_rec.Location = new PointF(innerrec.X + boxw, innerrec.Y);

          M02_rec.Width = boxw;
          M02_rec.Height = boxh;
          M02_rec.Location = new PointF(innerrec.X + boxw + boxw, innerrec.Y);

          M10_rec.Width = boxw;
          M10_rec.Height = boxh;
          M10_rec.Location = new PointF(innerrec.X, innerrec.Y + boxh);

          M11_rec.Width = boxw;
          M11_rec.Height = boxh;
          M11_rec.Location = new PointF(innerrec.X + boxw, innerrec.Y + boxh);

          M12_rec.Width = boxw;
          M12_rec.Height = boxh;
          M12_rec.Location = new PointF(innerrec.X + boxw + boxw, innerrec.Y + boxh);

          M20_rec.Width = boxw;
          M20_rec.Height = boxh;
          M20_rec.Location = new PointF(innerrec.X, innerrec.Y + boxh + boxh);

          M21_rec.Width = boxw;
          M21_rec.Height = boxh;
          M21_rec.Location = new PointF(innerrec.X + boxw, innerrec.Y + boxh + boxh);

          M22_rec.Width = boxw;
          M22_rec.Height = boxh;
          M22_rec.Location = new PointF(innerrec.X + boxw + boxw, innerrec.Y + boxh + boxh);

          // Three rows tall, so at the default size it is 138x81.
          matrix_rec.Width = innerrec.Width;
          matrix_rec.Height = boxh + boxh + boxh;
          matrix_rec.Location = new PointF(innerrec.X, innerrec.Y);

          label_rec.Width = innerrec.Width;
          label_rec.Height = boxh;
          label_rec.Location = new PointF(innerrec.X, innerrec.Y + boxh + boxh + boxh);

          // Each half is half the inner width; at the default size, the left half spans 69 pixels
          // and the right half starts 69 pixels in, both at row offset 81.
          label1_rec.Width = innerrec.Width/2;
          label1_rec.Height = boxh;
          label1_rec.Location = new PointF(innerrec.X, innerrec.Y + boxh + boxh + boxh);

          label2_rec.Width = innerrec.Width / 2;
          label2_rec.Height = boxh;
          label2_rec.Location = new PointF(innerrec.X + (innerrec.Width/2), innerrec.Y + boxh + boxh + boxh);

          GH_Component comp = base.DocObject as GH_Component;
          // Counters start at 1, so the first grip sits one step below the top edge rather than on
          // the corner.
          int outputs = 1;
          int input = 1;
          foreach (IGH_Param param in comp.Params)
          {
              // Output is tested first, so a parameter reporting both grips is placed on the right
              // edge only.
              if (param.Attributes.HasOutputGrip)
              {
                  float step;
                  // Grips split the full box height into count + 1 equal steps. With height 120
                  // and one output, the step is 60, which places the grip at the middle; with two
                  // inputs, the step is 40 and the grips sit at 40 and 80.
                  step = Bounds.Height / (comp.Params.Output.Count() + 1);

                  float x = this.Bounds.Right;
                  float y = this.Bounds.Top + (step * (outputs));

                  param.Attributes.Pivot = new PointF(x, y);
                  // A 4x4 box centred on the grip point; Render reads Pivot.Y to place the capsule
                  // grips.
                  param.Attributes.Bounds = new RectangleF(x - 2, y - 2, 4, 4);
                  outputs++;
              }
              else if (param.Attributes.HasInputGrip)
              {
                  float step;
                  step = Bounds.Height / (comp.Params.Input.Count() + 1);

                  float x = this.Bounds.Left;
                  float y = this.Bounds.Top + (step * (input));

                  param.Attributes.Pivot = new PointF(x, y);
                  param.Attributes.Bounds = new RectangleF(x - 2, y - 2, 4, 4);
                  input++;
              }
          }        
      }

      /// <summary>
      /// Read-only views of the rectangles computed in Layout; they reflect the most recent Layout
      /// call.
      /// </summary>
      public RectangleF InnerRectangle
      {
          get
          {
              return innerrec;
          }
      }

      public RectangleF M00
      {
          get
          {
              return M00_rec;
          }
      }
      public RectangleF M01
      {
          get
          {
              return M01_rec;
          }
      }
      public RectangleF M02
      {
          get
          {
              return M02_rec;
          }
      }
      public RectangleF M10
      {
          get
          {
              return M10_rec;
          }
      }
      public RectangleF M11
      {
          get
          {
              return M11_rec;
          }
      }
      public RectangleF M12
      {
          get
          {
              return M12_rec;
          }
      }
      public RectangleF M20
      {
          get
          {
              return M20_rec;
          }
      }
      public RectangleF M21
      {
          get
          {
              return M21_rec;
          }
      }
      public RectangleF M22
      {
          get
          {
              return M22_rec;
          }
      }

      public RectangleF Matrix_Rectangle
      {
          get
          {
              return matrix_rec;
          }
      }

      public RectangleF Label_Rectangle
      {
          get
          {
              return label_rec;
          }
      }
      public RectangleF Label1_Rectangle
      {
          get
          {
              return label1_rec;
          }
      }
      public RectangleF Label2_Rectangle
      {
          get
          {
              return label2_rec;
          }
      }

      /// <summary>
      /// Starts a resize when the click lands in one of the border bands; otherwise it defers to
      /// the default handling, such as selection and dragging the whole component.
      /// </summary>
      public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
      {

          List<GH_Border> list = GH_Border.CreateBorders(this.Bounds, SizingBorders);
          // Cleared first so a stale helper from an earlier drag never survives a click outside
          // the bands.
          this.rb = null;
          GH_Border s = null;
          // No break, so when bands overlap at a point, the last matching band in the list wins.
          foreach (GH_Border border in list)
          {
              if (border.Contains(e.CanvasLocation))
              {
                  s = border;
              }
          }
          if (s != null)
          {
              this.rb = new GH_ResizeBorder(s);
              // The press point becomes the drag origin; later moves are measured against it and
              // clamped to the size limits.
              this.rb.Setup(this, e.CanvasLocation, this.MinimumSize, this.MaximumSize);
              // Capture keeps sending mouse events to this object until mouse up returns Release.
              return GH_ObjectResponse.Capture;
          }
          this.rb = null;
          return base.RespondToMouseDown(sender, e);
      }

      // resize according to mouse position:
      public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
      {

          // Only a drag begun in mouse down takes this branch.
          if (this.rb != null)
          {
              Cursor.Current = m_cursor;
              RectangleF bounds;
              PointF pivot;
              // Solve turns the current mouse point into new bounds and a new pivot for the box.
              this.rb.Solve(e.CanvasLocation, out bounds, out pivot);
              this.Pivot = pivot;  // if changing pivot we also need to change the 
              this.Bounds = bounds; // all dependents bounds
              // Expiring the layout makes Layout recompute cells and grips from the new bounds;
              // expiring the display triggers a redraw so the change shows during the drag.
              this.ExpireLayout();
              this.DocObject.OnDisplayExpired(true);
              return GH_ObjectResponse.Handled;
          }
          else
          {
              // Not dragging: only the hover cursor is updated. Both branches return Handled.
              SetupCursor(new Point((int)e.CanvasX, (int)e.CanvasY));
              return GH_ObjectResponse.Handled;
          }
      }


      // release the mouse:
      public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
      {
          // Ends a resize: dropping the helper and returning Release frees the captured mouse.
          if (this.rb != null)
          {
              this.rb = null;
              return GH_ObjectResponse.Release;
          }
          return base.RespondToMouseUp(sender, e);
      }

      /// <summary>
      /// Picks a resize cursor from the topology of the band under the point: north or south gives
      /// vertical, west or east gives horizontal, and corners give the matching diagonal. When the
      /// point lies in no band, neither m_cursor nor the current cursor is changed.
      /// </summary>
      public void SetupCursor(Point canvasPoint)
      {
          List<GH_Border> list = GH_Border.CreateBorders(this.Bounds, SizingBorders);
          foreach (GH_Border border in list)
          {
              if (border.Contains(canvasPoint))
              {
                  if ((border.Topology == GH_BorderTopology.North) | (border.Topology == GH_BorderTopology.South))
                  {
                      this.m_cursor = System.Windows.Forms.Cursors.SizeNS;
                  }
                  else if ((border.Topology == GH_BorderTopology.West) | (border.Topology == GH_BorderTopology.East))
                  {
                      this.m_cursor = System.Windows.Forms.Cursors.SizeWE;
                  }
                  else if ((border.Topology == GH_BorderTopology.NorthWest) | (border.Topology == GH_BorderTopology.SouthEast))
                  {
                      this.m_cursor = System.Windows.Forms.Cursors.SizeNWSE;
                  }
                  else if ((border.Topology == GH_BorderTopology.NorthEast) | (border.Topology == GH_BorderTopology.SouthWest))
                  {
                      this.m_cursor = System.Windows.Forms.Cursors.SizeNESW;
                  }
                  else
                  {
                      this.m_cursor = System.Windows.Forms.Cursors.Arrow;
                  }
                  // Applied inside the loop, so with overlapping bands the last match decides the
                  // cursor.
                  Cursor.Current = m_cursor;
              }
          }

      }

      /// <summary>
      /// Draws on two canvas channels: wires on the Wires channel, and the body, cells and text on
      /// the Objects channel.
      /// </summary>
      protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
      {

          // draw connections
          if (DocObject != null && channel == GH_CanvasChannel.Wires)
          {
              GH_Component comp = DocObject as GH_Component;
              // For each input, a spline runs from the input's pivot to each connected source: to
              // the source's output grip when it has one, otherwise to the source's pivot.
              foreach (IGH_Param source in comp.Params.Input)
              {
                  foreach (IGH_Param target in source.Sources)
                  {
                      if (target.Attributes.HasOutputGrip)
                      {
                          canvas.Painter.DrawConnection(source.Attributes.Pivot, new PointF(target.Attributes.OutputGrip.X, target.Attributes.OutputGrip.Y), Grasshopper.GUI.Canvas.GH_WireDirection.right, GH_WireDirection.left, source.Attributes.Selected, target.Attributes.Selected, Grasshopper.GUI.Canvas.GH_WireType.Spline);
                      }
                      else
                      {
                          canvas.Painter.DrawConnection(source.Attributes.Pivot, new PointF(target.Attributes.Pivot.X, target.Attributes.Pivot.Y), Grasshopper.GUI.Canvas.GH_WireDirection.right, GH_WireDirection.left, source.Attributes.Selected, target.Attributes.Selected, Grasshopper.GUI.Canvas.GH_WireType.Spline);
                      }
                  }
              }
          }

          // draw matrix box

          if (channel == GH_CanvasChannel.Objects)
          {
              // Defaults are two greys: 200 for non-zero cells and 217 for zero cells and labels.
              // Warning and error states switch both brushes to the same orange or red, so zero
              // and non-zero cells look alike in those states.
              GH_Palette pal = GH_Palette.Normal;
              SolidBrush cellcolor = new SolidBrush(Color.FromArgb(255, 200, 200, 200));
              SolidBrush labelcolor = new SolidBrush(Color.FromArgb(255, 217, 217, 217));

              if (this.Owner.RuntimeMessageLevel == GH_RuntimeMessageLevel.Warning)
              {
                  cellcolor.Color = Color.FromArgb(255, 255, 153, 33);
                  labelcolor.Color = Color.FromArgb(255, 255, 153, 33);

                  pal = GH_Palette.Warning;
              }
              else if (this.Owner.RuntimeMessageLevel == GH_RuntimeMessageLevel.Error)
              {
                  cellcolor.Color = Color.FromArgb(255, 213, 13, 13);
                  labelcolor.Color = Color.FromArgb(255, 213, 13, 13);

                  pal = GH_Palette.Error;
              }

              GH_Capsule capsule = null;
              // The capsule body covers the whole Bounds, and its grips are added at each
              // parameter's pivot height, matching the positions set in Layout.
              capsule = GH_Capsule.CreateCapsule(this.Bounds, pal, 6, 30);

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
                  }
              }

              // The capsule is painted first, so the cells and text drawn afterwards appear on top
              // of it.
              capsule.Render(graphics, this.Selected, this.Owner.Locked, false);

              // Matrix values and the two label values are read from the owning component on every
              // repaint.
              Convolver_Matrix output = DocObject as Convolver_Matrix;
              if (DocObject != null)
              {
                  // matrix cell boxes

                  graphics.FillRectangle(labelcolor, Grasshopper.Kernel.GH_Convert.ToRectangle(Label1_Rectangle));
                  // The label halves are filled and outlined in the label colour before the cells
                  // are drawn.
                  graphics.FillRectangle(labelcolor, Grasshopper.Kernel.GH_Convert.ToRectangle(Label2_Rectangle));
                  graphics.DrawRectangle(Pens.Black, Grasshopper.Kernel.GH_Convert.ToRectangle(Label1_Rectangle));
                  graphics.DrawRectangle(Pens.Black, Grasshopper.Kernel.GH_Convert.ToRectangle(Label2_Rectangle));
        
                  // Non-zero entries get the darker cell colour, and zero entries get the label
                  // colour; for example, m_11 = 0 draws the centre cell in grey 217 instead of
                  // 200.
                  if (output.m_00 != 0)
                  {
                      graphics.FillRectangle(cellcolor, Grasshopper.Kernel.GH_Convert.ToRectangle(M00));
                      graphics.DrawRectangle(Pens.Black, Grasshopper.Kernel.GH_Convert.ToRectangle(M00));
                  }
                  else
                  {
                      graphics.FillRectangle(labelcolor, Grasshopper.Kernel.GH_Convert.ToRectangle(M00));
                      graphics.DrawRectangle(Pens.Black, Grasshopper.Kernel.GH_Convert.ToRectangle(M00));
                  }

                  if (output.m_01 != 0)
                  {
                      graphics.FillRectangle(cellcolor, Grasshopper.Kernel.GH_Convert.ToRectangle(M01));
                      graphics.DrawRectangle(Pens.Black, Grasshopper.Kernel.GH_Convert.ToRectangle(M01));

                  }
                  else
                  {
                      graphics.FillRectangle(labelcolor, Grasshopper.Kernel.GH_Convert.ToRectangle(M01));
                      graphics.DrawRectangle(Pens.Black, Grasshopper.Kernel.GH_Convert.ToRectangle(M01));
                  }

                  if (output.m_02 != 0)
                  {
                      graphics.FillRectangle(cellcolor, Grasshopper.Kernel.GH_Convert.ToRectangle(M02));
                      graphics.DrawRectangle(Pens.Black, Grasshopper.Kernel.GH_Convert.ToRectangle(M02));
                  }
                  else
                  {
                      graphics.FillRectangle(labelcolor, Grasshopper.Kernel.GH_Convert.ToRectangle(M02));
                      graphics.DrawRectangle(Pens.Black, Grasshopper.Kernel.GH_Convert.ToRectangle(M02));
                  }

                  if (output.m_10 != 0)
                  {
                      graphics.FillRectangle(cellcolor, Grasshopper.Kernel.GH_Convert.ToRectangle(M10));
                      graphics.DrawRectangle(Pens.Black, Grasshopper.Kernel.GH_Convert.ToRectangle(M10));
                  }
                  else
                  {
                      graphics.FillRectangle(labelcolor, Grasshopper.Kernel.GH_Convert.ToRectangle(M10));
                      graphics.DrawRectangle(Pens.Black, Grasshopper.Kernel.GH_Convert.ToRectangle(M10));
                  }

                  if (output.m_11 != 0)
                  {
                      graphics.FillRectangle(cellcolor, Grasshopper.Kernel.GH_Convert.ToRectangle(M11));
                      graphics.DrawRectangle(Pens.Black, Grasshopper.Kernel.GH_Convert.ToRectangle(M11));
                  }
                  else
                  {
                      graphics.FillRectangle(labelcolor, Grasshopper.Kernel.GH_Convert.ToRectangle(M11));
                      graphics.DrawRectangle(Pens.Black, Grasshopper.Kernel.GH_Convert.ToRectangle(M11));
                  }


                  if (output.m_12 != 0)
                  {
                      graphics.FillRectangle(cellcolor, Grasshopper.Kernel.GH_Convert.ToRectangle(M12));
                      graphics.DrawRectangle(Pens.Black, Grasshopper.Kernel.GH_Convert.ToRectangle(M12));
                  }
                  else
                  {
                      graphics.FillRectangle(labelcolor, Grasshopper.Kernel.GH_Convert.ToRectangle(M12));
                      graphics.DrawRectangle(Pens.Black, Grasshopper.Kernel.GH_Convert.ToRectangle(M12));
                  }

                  if (output.m_20 != 0)
                  {
                      graphics.FillRectangle(cellcolor, Grasshopper.Kernel.GH_Convert.ToRectangle(M20));
                      graphics.DrawRectangle(Pens.Black, Grasshopper.Kernel.GH_Convert.ToRectangle(M20));
                  }
                  else
                  {
                      graphics.FillRectangle(labelcolor, Grasshopper.Kernel.GH_Convert.ToRectangle(M20));
                      graphics.DrawRectangle(Pens.Black, Grasshopper.Kernel.GH_Convert.ToRectangle(M20));
                  }

                  if (output.m_21 != 0)
                  {
                      graphics.FillRectangle(cellcolor, Grasshopper.Kernel.GH_Convert.ToRectangle(M21));
                      graphics.DrawRectangle(Pens.Black, Grasshopper.Kernel.GH_Convert.ToRectangle(M21));

                  }
                  else
                  {
                      graphics.FillRectangle(labelcolor, Grasshopper.Kernel.GH_Convert.ToRectangle(M21));
                      graphics.DrawRectangle(Pens.Black, Grasshopper.Kernel.GH_Convert.ToRectangle(M21));
                  }

                  if (output.m_22 != 0)
                  {
                      graphics.FillRectangle(cellcolor, Grasshopper.Kernel.GH_Convert.ToRectangle(M22));
                      graphics.DrawRectangle(Pens.Black, Grasshopper.Kernel.GH_Convert.ToRectangle(M22));

                  }
                  else
                  {
                      graphics.FillRectangle(labelcolor, Grasshopper.Kernel.GH_Convert.ToRectangle(M22));
                      graphics.DrawRectangle(Pens.Black, Grasshopper.Kernel.GH_Convert.ToRectangle(M22));
                  }

                  // The brushes are done here; the text below uses the shared Brushes.Black.
                  cellcolor.Dispose();
                  labelcolor.Dispose();

                  // matrix cell numbers

                  StringFormat stringFormat = new StringFormat();
                  // Text is centred both ways in its cell, and a value too wide for the cell is
                  // cut off with an ellipsis.
                  stringFormat.Alignment = StringAlignment.Center;
                  stringFormat.LineAlignment = StringAlignment.Center;
                  stringFormat.Trimming = StringTrimming.EllipsisCharacter;

                  // A copy of the M00 cell used as the text box, so each number is centred over
                  // its own cell.
                  RectangleF rect00 = new RectangleF();
                  rect00.Width = M00.Width;
                  rect00.Height = M00.Height;
                  rect00.Location = M00.Location;
                  // Uses the value's default string form, with no fixed decimal places.
                  graphics.DrawString(output.m_00.ToString(), Grasshopper.Kernel.GH_FontServer.Standard, Brushes.Black, rect00, stringFormat);

                  RectangleF rect01 = new RectangleF();
                  rect01.Width = M01.Width;
                  rect01.Height = M01.Height;
                  rect01.Location = M01.Location;
                  graphics.DrawString(output.m_01.ToString(), Grasshopper.Kernel.GH_FontServer.Standard, Brushes.Black, rect01, stringFormat);

                  RectangleF rect02 = new RectangleF();
                  rect02.Width = M02.Width;
                  rect02.Height = M02.Height;
                  rect02.Location = M02.Location;
                  graphics.DrawString(output.m_02.ToString(), Grasshopper.Kernel.GH_FontServer.Standard, Brushes.Black, rect02, stringFormat);

                  RectangleF rect10 = new RectangleF();
                  rect10.Width = M10.Width;
                  rect10.Height = M10.Height;
                  rect10.Location = M10.Location;
                  graphics.DrawString(output.m_10.ToString(), Grasshopper.Kernel.GH_FontServer.Standard, Brushes.Black, rect10, stringFormat);

                  RectangleF rect11 = new RectangleF();
                  rect11.Width = M11.Width;
                  rect11.Height = M11.Height;
                  rect11.Location = M11.Location;
                  graphics.DrawString(output.m_11.ToString(), Grasshopper.Kernel.GH_FontServer.Standard, Brushes.Black, rect11, stringFormat);

                  RectangleF rect12 = new RectangleF();
                  rect12.Width = M12.Width;
                  rect12.Height = M12.Height;
                  rect12.Location = M12.Location;
                  graphics.DrawString(output.m_12.ToString(), Grasshopper.Kernel.GH_FontServer.Standard, Brushes.Black, rect12, stringFormat);

                  RectangleF rect20 = new RectangleF();
                  rect20.Width = M20.Width;
                  rect20.Height = M20.Height;
                  rect20.Location = M20.Location;
                  graphics.DrawString(output.m_20.ToString(), Grasshopper.Kernel.GH_FontServer.Standard, Brushes.Black, rect20, stringFormat);

                  RectangleF rect21 = new RectangleF();
                  rect21.Width = M21.Width;
                  rect21.Height = M21.Height;
                  rect21.Location = M21.Location;
                  graphics.DrawString(output.m_21.ToString(), Grasshopper.Kernel.GH_FontServer.Standard, Brushes.Black, rect21, stringFormat);

                  RectangleF rect22 = new RectangleF();
                  rect22.Width = M22.Width;
                  rect22.Height = M22.Height;
                  rect22.Location = M22.Location;
                  graphics.DrawString(output.m_22.ToString(), Grasshopper.Kernel.GH_FontServer.Standard, Brushes.Black, rect22, stringFormat);

                  // label cells

                  RectangleF rect0 = new RectangleF();
                  rect0.Width = Label1_Rectangle.Width;
                  rect0.Height = Label1_Rectangle.Height;
                  rect0.Location = this.Label1_Rectangle.Location;
                  // The left label always shows two decimals: 0.5 becomes "0.50" and 1 becomes
                  // "1.00"; the right label uses m_off's default string form.
                  string sf = string.Format("{0:0.00}", output.m_sf);
                  graphics.DrawString(sf, Grasshopper.Kernel.GH_FontServer.Standard, Brushes.Black, rect0, stringFormat);

                  RectangleF rect1 = new RectangleF();
                  rect1.Width = Label2_Rectangle.Width;
                  rect1.Height = Label2_Rectangle.Height;
                  rect1.Location = this.Label2_Rectangle.Location;
                  graphics.DrawString(output.m_off.ToString(), Grasshopper.Kernel.GH_FontServer.Standard, Brushes.Black, rect1, stringFormat);

                  stringFormat.Dispose();
              }

              // inner shadow
              GH_GraphicsUtil.ShadowRectangle(graphics, Grasshopper.Kernel.GH_Convert.ToRectangle(InnerRectangle), 15, 30);

              // inner box

              graphics.DrawRectangle(Pens.Black, Grasshopper.Kernel.GH_Convert.ToRectangle(this.InnerRectangle));
          }
      }   
        
    }
}
