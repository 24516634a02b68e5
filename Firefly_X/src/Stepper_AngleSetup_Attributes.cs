/*
 * Canvas attributes for Stepper_AngleSetup that add a 22-unit bar under the standard component
 * body. Layout grows the bounds to make room, MenuRectangle finds the bar as the bottom strip, and
 * the mouse, tooltip and render overrides all hit-test against that rectangle. Clicking the bar
 * opens a drop-down menu whose items the component supplies through AppendStateMenuItems.
 */
using System;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel.Attributes;
using System.Drawing;
using System.Windows.Forms;
using Rhino;
using Rhino.Geometry;
using System.Web.Script.Serialization;
using System.Xml.Serialization;

namespace Firefly_X
{
    // custom attributes
    public class Stepper_AngleSetup_Attributes : GH_ComponentAttributes
    {

        /// <summary>
        /// Height of the bar in canvas units; Layout adds it and MenuRectangle subtracts it, so
        /// both stay in step through this one value.
        /// </summary>
        private const int MenuBarHeight = 22;
        RectangleF menurec = new RectangleF();

        internal Stepper_AngleSetup_Attributes(Stepper_AngleSetup component)
            : base(component)

        {

        }

        /// <summary>
        /// The base class lays out the body and parameters first, then the bounds are extended
        /// downward by the bar height; for example, a body 80 high becomes 102.
        /// </summary>
        protected override void Layout()
        {
            base.Layout();
            

            RectangleF bounds = Bounds;


            bounds.Height = Bounds.Height + MenuBarHeight;
            bounds.Width = Bounds.Width;

            bounds.Location = bounds.Location;
            Bounds = bounds;

            // size and location rectangle
            menurec.Height = MenuBarHeight;
            menurec.Width = Bounds.Width;
            menurec.Location = new Point((int)Bounds.X, (int)Bounds.Y);


        }

        /// <summary>
        /// Bottom strip of the current bounds; for example, Y=100 with height 102 gives a bar from
        /// Y=180 to 202.
        /// </summary>
        public RectangleF MenuRectangle
        {
            get
            {
                RectangleF rec = Bounds;
                rec.Y = rec.Bottom - MenuBarHeight;
                rec.Height = MenuBarHeight;
                return rec;
            }
        }



        #region interaction

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (MenuRectangle.Contains(e.CanvasLocation))
            {
                // A locked component swallows the click, so no menu opens and the base class gets
                // no mouse-down.
                if (Owner.Locked == true)
                {
                    return GH_ObjectResponse.Handled;
                }

                ToolStripDropDownMenu menu  = new ToolStripDropDownMenu();
                Stepper_AngleSetup comp = (Stepper_AngleSetup)Owner;

                // Cursor.Position is in screen coordinates, so the menu opens at the pointer
                // whatever the canvas zoom.
                comp.AppendStateMenuItems(menu);
                menu.Show(Cursor.Position);


                return GH_ObjectResponse.Handled;
            }
            return base.RespondToMouseDown(sender, e);
        }

        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // Mouse-up inside the bar is consumed too, so the base class does not react to the
            // second half of the click.
            if (MenuRectangle.Contains(e.CanvasLocation))
            {
                return GH_ObjectResponse.Handled;
            }
            return base.RespondToMouseUp(sender, e);
        }

        public override void SetupTooltip(PointF canvasPoint, GH_TooltipDisplayEventArgs e)
        {
            if (MenuRectangle.Contains(canvasPoint))
            {
                e.Title = "Input Type Options";
                e.Text = "Click here to change which input type you would like to use.";
                e.Icon = Owner.Icon_24x24;
            }
            else
            {
                base.SetupTooltip(canvasPoint, e);
            }
        }

        #endregion



        #region rendering

        /// <summary>
        /// base.Render draws the body. The bar and its label are added over it during the Objects
        /// channel pass.
        /// </summary>
        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            base.Render(canvas, graphics, channel);

            // Groups pass: draws incoming wires and returns, so the bar is drawn only in the
            // Objects pass.
            if (channel == GH_CanvasChannel.Groups)
            {
                // Render wires

                base.RenderIncomingWires(canvas.Painter, base.Owner.Params.Input, GH_ParamWireDisplay.@default);
                return;
            }


            if (channel == GH_CanvasChannel.Objects)
            {
                GH_Capsule button = null;

                // Render menu bar
                button = GH_Capsule.CreateCapsule(MenuRectangle, GH_Palette.Black, 2, 0);
                // Drawn with the component's selected and locked state so its look follows the
                // body.
                button.Render(graphics, Selected, Owner.Locked, false);

                // Render text
                StringFormat format = new StringFormat();
                format.Alignment = StringAlignment.Center;
                format.LineAlignment = StringAlignment.Center;
                format.Trimming = StringTrimming.EllipsisCharacter;

                RectangleF rec;
                rec = new RectangleF();
                rec.Width = MenuRectangle.Width;
                // The label box is 20 high and starts one unit below the bar's top, which centres
                // the text inside the 22-unit bar.
                rec.Height = 20;
                rec.X = MenuRectangle.X;
                rec.Y = MenuRectangle.Y + 1;

                graphics.DrawString("Input", GH_FontServer.StandardBold, Brushes.White, rec, format);
                format.Dispose();

            }

        }
        #endregion
       
    }
}
