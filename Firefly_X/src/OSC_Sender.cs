/*
 * Builds one OSC message from the first value on each wire connected to the Data input and sends
 * each message as its own UDP datagram to the given IPv4 address and port. SolveInstance opens a
 * datagram socket for each solve, walks the input's sources in wiring order and passes each one to
 * GetInput. GetInput picks an address from the source's name and a type tag from the value's
 * Grasshopper type. The AddByteRepresentation overloads append 4-byte-aligned strings and
 * big-endian 32-bit numbers. Nothing is kept between solves, and errors appear as a message box
 * and a warning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Grasshopper.Kernel;
using Rhino.Geometry;

using System.Net.Sockets;
using System.Net;
using System.Runtime.InteropServices;
using Grasshopper.Kernel.Types;

using System.Windows.Forms;

namespace Firefly_X
{
    public class OSC_Sender : GH_Component
    {

        public OSC_Sender() : base("OSC Sender", "OSC Sender", "OSC Sender.  The OSC Sender will automatically format incoming data into the appropriate OSC format and send the message over a UDP port to a specified IP address."
                                    , "Firefly", "Networking") { }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Data", "Data", "Data", GH_ParamAccess.list);
            pManager.AddTextParameter("IP Address of UDP Server", "IP", "IP Address", GH_ParamAccess.item, "127.0.0.1");
            pManager.AddIntegerParameter("UDP Port", "Port", "UDP Port", GH_ParamAccess.item, 8001);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
        }


        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<GH_String> data = new List<GH_String>();

            GH_String ip = new GH_String();
            GH_Integer port = new GH_Integer();

            // All three inputs must yield data or nothing is sent. The text list read here only
            // decides whether to send; GetInput reads each source's own volatile data, so
            // integers, numbers and points keep their types instead of arriving as text.
            if (DA.GetDataList(0, data) && (DA.GetData(1, ref ip)) && (DA.GetData(2, ref port)))
            {
                // Send the data out over a UDP client
                Socket sender = null;
                try
                {
                    // InterNetwork limits the socket to IPv4. Parse throws on malformed text, and
                    // the catch below reports it.
                    sender = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                    IPAddress broadcast = IPAddress.Parse(ip.Value);
                    IPEndPoint endPoint = new IPEndPoint(broadcast, port.Value);

                    // Construct the data adhering to the OSC specification

                    string logtext = "";

                    // The loop index becomes the first address segment, so the second wire is sent
                    // under an address such as "/1/Name".
                    int numsources = Params.Input[0].SourceCount;

                    for (int i = 0; i < numsources; i++)
                    {
                        byte[] datasend =  GetInput( Params.Input[0].Sources[i], i, ref logtext);
        

                        if (datasend != null)
                        {   
                            // Send the buffer
                            sender.SendTo(datasend, endPoint);
                        }
                    }

                    // Close is reached only when every send succeeds. If a send throws, the catch
                    // closes the socket instead.
                    sender.Close();
                }
                catch (Exception ex)
                {
                    if (sender != null) sender.Close();
                    // The message box is modal and halts the solution until it is dismissed. The
                    // warning remains on the component afterwards.
                    MessageBox.Show("Exception: " + ex.Message);
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Exception: " + ex.Message);
                }
            }

            
        }


        /// <summary>
        /// Encodes as ASCII, adds a null terminator, then pads with zeros until the whole buffer
        /// length is a multiple of 4. Every earlier append leaves the buffer aligned, so this pads
        /// the string itself. For example, "/0/x" takes 4 bytes, 5 with the terminator, and 8 after
        /// padding.
        /// </summary>
        private void AddByteRepresentation(string _s, List<byte> _output)
        {
            byte[] reps = ASCIIEncoding.ASCII.GetBytes(_s);
            _output.AddRange(reps);

            _output.Add(0);

            // multiples of 4 bytes
            while (_output.Count % 4 != 0)
            {
                _output.Add(0);
            }
        }

        /// <summary>
        /// BitConverter returns bytes in host order. Reversing them gives the big-endian order OSC
        /// expects on a little-endian machine, so 1 becomes 00 00 00 01.
        /// </summary>
        private void AddByteRepresentation(int _i, List<byte> _output)
        {
            byte[] reps = System.BitConverter.GetBytes(_i);

            // Big Endian

            for (int i = reps.Length - 1; i >= 0; i--)
            {
                _output.Add(reps[i]);
            }
        }

        /// <summary>
        /// The caller narrows doubles to single precision, so each OSC float takes exactly 4 bytes.
        /// </summary>
        private void AddByteRepresentation(float _f, List<byte> _output)
        {
            byte[] reps = System.BitConverter.GetBytes(_f);

            // Big Endian

            for (int i = reps.Length - 1; i >= 0; i--)
            {
                _output.Add(reps[i]);
            }
        }


        /// <summary>
        /// Returns a complete OSC message for one source, or null when there is nothing to send. _c
        /// collects an ASCII view of each buffer, with zero bytes included.
        /// </summary>
        byte[] GetInput(IGH_Param _par, int numcnt, ref string _c)
        {
            // Only the first item of the first branch of each source is sent. A source with no
            // data, or a null first item, produces no message.
            if (_par == null || _par.VolatileDataCount == 0)
            {
                return null;
            }

            // Get Input Data

            // Data can be any of the following: Integer, Float (double), Boolean, Positions, & Strings

            object inpdata = _par.VolatileData.get_Branch(0)[0];
            if (inpdata == null)
            {
                return null;
            }


            string paramname = "test";


            // A floating parameter stands on the canvas by itself and is named by its own nickname
            // or name. A parameter attached to a component is named after its owning object.
            if (_par.Kind == GH_ParamKind.floating)
            {
                paramname = _par.NickName;

                if (paramname == null || paramname == "")
                {
                    paramname = _par.Name;
                }
            }
            else
            {
                paramname = _par.Attributes.Parent.DocObject.NickName;

                if (paramname == null || paramname == "")
                {
                    paramname = _par.Attributes.Parent.DocObject.Name;
                }
            }

            // With no usable name, the address falls back to something like "/2/Unknown2".
            if (paramname == null || paramname == "")
            {
                paramname = "Unknown" + numcnt.ToString();
            }

            // Construct the data adhering to the OSC specification

            List<byte> buffer = new List<byte>();



            // Add the data
            string address = "/" + numcnt.ToString() + "/" + paramname;
            AddByteRepresentation(address, buffer);



            // GH_Integer is tested before GH_Number, so integers get the ",i" tag rather than
            // ",f".
            string type;          

            // Integer
            if (inpdata is GH_Integer)
            {
                type = ",i";
                AddByteRepresentation(type, buffer);
                AddByteRepresentation((inpdata as GH_Integer).Value, buffer);
            }

            // Float
            else if (inpdata is GH_Number)
            {
                type = ",f";
                AddByteRepresentation(type, buffer);
                AddByteRepresentation((float)((inpdata as GH_Number).Value), buffer);                
            }

            // Position

            else if (inpdata is GH_Point)
            {
                // A point becomes three consecutive floats, X, Y and Z, under a single address.
                type = ",fff";
                AddByteRepresentation(type, buffer);
                AddByteRepresentation((float)((inpdata as GH_Point).Value).X, buffer);
                AddByteRepresentation((float)((inpdata as GH_Point).Value).Y, buffer);
                AddByteRepresentation((float)((inpdata as GH_Point).Value).Z, buffer);               
            }

            // String
            else if (inpdata is GH_String)
            {
                type = ",s";
                AddByteRepresentation(type, buffer);
                AddByteRepresentation((inpdata as GH_String).Value, buffer);
            }

            // Boolean            
            else if (inpdata is GH_Boolean)
            {
                type = ",i";
                AddByteRepresentation(type, buffer);

                // OSC has no boolean argument here, so true is sent as the integer 1 and false as
                // 0.
                int b = 0;

                if ((inpdata as GH_Boolean).Value)
                {
                    b = 1;
                }

                AddByteRepresentation(b, buffer);
            }

            // Default to string
            else
            {
                // Any other goo, such as a curve or vector, is sent as its ToString text.
                type = ",s";
                AddByteRepresentation(type, buffer);
                AddByteRepresentation(inpdata.ToString(), buffer);
            }

            _c += ASCIIEncoding.ASCII.GetString(buffer.ToArray());

            return buffer.ToArray();

        }

        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.primary;
            }
        }

        public override Guid ComponentGuid
        {
            // Grasshopper identifies the component by this GUID in saved definitions. Changing it
            // stops existing files from finding the component.
            get { return new Guid("{06271133-825b-4eb4-97d5-7ccd47c7206d}"); }
        }
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.Icon_OSCSender;
            }
        }

    }

}
