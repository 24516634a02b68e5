/*
 * Sends each string of the input list as one UDP datagram to the given IPv4 address and port. A
 * new socket is opened for each solve and closed after the last send. Failures in parsing the
 * address or sending are shown both in a message box and as a component warning.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Net.Sockets;
using Grasshopper.Kernel;

using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Expressions;

namespace Firefly_X
{
    public class UDP_Sender : GH_Component
    {
        public UDP_Sender()
            : base("UDP Sender", "UDP Sender", "UDP Sender.  The UDP Sender will automatically send any message (string) over a UDP port to a specified IP address.", "Firefly", "Networking")
        {

        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // List access means the whole list is handled in one solve, one datagram per item.
            pManager.AddTextParameter("Data", "Data", "Data", GH_ParamAccess.list);
            // Defaults to the local machine.
            pManager.AddTextParameter("IP Address of UDP Server", "IP", "IP Address", GH_ParamAccess.item, "127.0.0.1");
            pManager.AddIntegerParameter("UDP Port", "Port", "UDP Port", GH_ParamAccess.item, 8000);
        }

        /// <summary>
        /// No outputs are registered; sending is the component's only effect.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {

        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<GH_String> data = new List<GH_String>();

            GH_String IPAddress = new GH_String();
            GH_Integer UDPPort = new GH_Integer();

            if (!DA.GetDataList<GH_String>(0, data)) { return; }
            if (!DA.GetData<GH_String>(1, ref IPAddress)) { return; }
            if (!DA.GetData<GH_Integer>(2, ref UDPPort)) { return; }

            try
            {
                // InterNetwork limits the target to IPv4 addresses.
                Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                // Fully qualified because the local variable IPAddress hides the type name; a
                // malformed string throws FormatException, which is caught below.
                IPAddress broadcast = System.Net.IPAddress.Parse(IPAddress.Value);

                IPEndPoint ep = new IPEndPoint(broadcast, UDPPort.Value);

                foreach (GH_String D in data)
                {
                    // ASCII encoding turns any non-ASCII character into '?'.
                    byte[] senddata = Encoding.ASCII.GetBytes(D.Value);
                    socket.SendTo(senddata, ep);
                }

                socket.Close();
            }
            catch (Exception e)
            {
                // The message box blocks until it is dismissed.
                System.Windows.Forms.MessageBox.Show("Exception: " + e.Message);
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Exception: " + e.Message);
            }


        }

        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.primary;
            }
        }

        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.Icon_UDPSender;
            }
        }

        /// <summary>
        /// Each component must have a unique Guid to identify it. 
        /// It is vital this Guid doesn't change otherwise old ghx files 
        /// that use the old ID will partially fail during loading.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{c18592f8-44c5-47dc-8488-dd24c797c969}"); }
        }
    }
}
