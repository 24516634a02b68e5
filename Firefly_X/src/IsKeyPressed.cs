/*
 * Turns a key name into a Windows virtual-key code and reports whether that key is held down when
 * the component solves. Single letters and digits map straight to their codes. F followed by one
 * or two characters maps to a function key, and a fixed set of words such as ESC, CTRL or LEFT
 * maps through a switch. The code is then passed to the Win32 GetKeyState call, and its high bit
 * gives the result.
 */
using System;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using Rhino.Runtime;
using System.Drawing;

using System.Windows.Forms;
using System.Runtime.InteropServices;

using Firefly_Bridge;


namespace Firefly_X
{
    public class IsKeyPressed : GH_Component
    {
        /// <summary>
        /// Win32 call that returns the key's state as a short; the high bit is set while the key is
        /// down.
        /// </summary>
        [DllImport("User32.dll")]
        private static extern short GetKeyState(Keys vKey);

        public IsKeyPressed()
            : base("Is Key Pressed", "Pressed",
                "Test whether or not a specified key has been pressed on the keyboard. Note: This component requires the use of the GH_Timer component (Params/Special/Timer).",
                "Firefly", "Utility")
        {
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Key to Test", "K", "Key to Test", GH_ParamAccess.item);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddBooleanParameter("Result", "R", "Result", GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string theKeyName = "";
            // Get the inputs
            if (DA.GetData(0, ref theKeyName))
            {
                // Parse the Key Names
                Keys thekey = Keys.A;

                // Uppercasing makes names case-insensitive, so "esc", "f5" and "a" match the same
                // keys as their capitals. A name that matches no rule keeps the default, Keys.A.
                theKeyName = theKeyName.ToUpper();
                if(theKeyName.Length == 1)
                {
                    // Keys values for letters equal the uppercase ASCII codes, so 'A' (65) casts
                    // straight to Keys.A.
                    if (theKeyName[0] >= 'A' && theKeyName[0] <= 'Z')
                        thekey = (Keys)theKeyName[0];
                    else if (theKeyName[0] >= '0' && theKeyName[0] <= '9')
                    {
                        // Digit keys start at 48 (Keys.D0). Example: "7" gives 55, which is
                        // Keys.D7.
                        thekey = (Keys)(48 + int.Parse(theKeyName));
                    }

                }
                else if (theKeyName.Length > 1 && theKeyName.Length < 4 && theKeyName[0] == 'F')
                {
                    // This branch takes lengths 2 and 3 that begin with F. A lone "F" was already
                    // handled above as the letter F.
                    string theNumString = theKeyName.Substring(1);
                    int n = 0;
                    if (int.TryParse(theNumString, out n))
                    {
                        // Function keys start at 112 for F1. Example: "F5" gives 112 + 4 = 116,
                        // which is Keys.F5. A tail that is not a number, as in "FOO", fails
                        // TryParse and keeps the default.
                        thekey = (Keys)(112 + (n-1));
                    }
                }
                else
                {
                    // Some keys have two spellings: ENTER and RETURN, CONTROL and CTRL. ALT maps
                    // to Keys.Menu, the Windows virtual key for Alt.
                    switch (theKeyName)
                    {
                        
                        case "ESC":
                            thekey = Keys.Escape;
                            break;
                        case "LSHIFT":
                            thekey = Keys.LShiftKey;
                            break;
                        case "RSHIFT":
                            thekey = Keys.RShiftKey;
                            break;
                        case "SHIFT":
                            thekey = Keys.ShiftKey;
                            break;
                        case "ENTER":
                            thekey = Keys.Return;
                            break;
                        case "SPACE":
                            thekey = Keys.Space;
                            break;
                        case "CONTROL":
                            thekey = Keys.ControlKey;
                            break;
                        case "CTRL":
                            thekey = Keys.ControlKey;
                            break;
                        case "ALT":
                            thekey = Keys.Menu;
                            break;
                        case "DOWN":
                            thekey = Keys.Down;
                            break;
                        case "UP":
                            thekey = Keys.Up;
                            break;
                        case "LEFT":
                            thekey = Keys.Left;
                            break;
                        case "RIGHT":
                            thekey = Keys.Right;
                            break;
                        case "RETURN":
                            thekey = Keys.Return;
                            break;
                        case "DELETE":
                            thekey = Keys.Delete;
                            break;
                        case "CAPS":
                            thekey = Keys.Capital;
                            break;
                        case "BACKSPACE":
                            thekey = Keys.Back;
                            break;




                        default:
                            break;
                    }


                }



                // Query the Keyboard
                short result = GetKeyState(thekey);
                bool pressed = false;
                // The short is widened to int with its sign kept, so a key that is down (a
                // negative short) still has bit 0x8000 set. The low bit, which holds the toggle
                // state, is ignored.
                if ((result & 0x8000) != 0)
                {
                    pressed = true;
                }



                DA.SetData(0, pressed);
                
                

            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("{7de7cc6a-d9bc-4c7e-ba0b-0074c6eadc91}"); }
        }
        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.senary;
            }
        }

        protected override Bitmap Icon
        {
            get { return Properties.Resources.Icon_KeyPressed; }
        }
    }
}
