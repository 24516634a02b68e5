/*
 * Listens for OSC datagrams on a UDP port and outputs the latest value seen at each address as a
 * Grasshopper data tree. SolveInstance reads Port and Reset, calls StartListener to bind a socket
 * when none is open on that port, and writes one branch per stored control. Datagrams arrive on a
 * socket callback thread in DoReceiveFrom, which records their length and calls updateSliders to
 * read the type tag and arguments; the GotSlider overloads then store the value in the sliders
 * dictionary, and the next receive is posted. Receiving never expires the solution, so the output
 * shows new data only when the component is solved again. Document-removal and object-deletion
 * events detach the handlers and close the socket.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Text;
using System.Runtime.InteropServices;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Rhino;
using Rhino.Geometry;
using Rhino.Runtime;
using Grasshopper;
using Grasshopper.Kernel.Attributes;

using System.Net;
using System.Net.Sockets;
using Microsoft.Win32;
using System.Security.Permissions;

namespace Firefly_X
{
    public class OSC_Listener : GH_Component

    {
        /// <summary>
        /// One control per OSC address, holding the most recent value received there; SolveInstance
        /// turns each entry into one output branch and Reset empties it.
        /// </summary>
        Dictionary<string, UDPControl> sliders = new Dictionary<string, UDPControl>();
        /// <summary>
        /// The control most recently created or updated by a GotSlider overload. After a reset it
        /// is put back so the output is not empty; DestroySocket clears it, so a port change or
        /// teardown loses it.
        /// </summary>
        UDPControl thelastslider = null;


        /// <summary>
        /// Port copied from the first input on each solve; StartListener compares it with
        /// lastlisteningport to decide whether to rebind.
        /// </summary>
        public int listenportOSC;
        public bool resetbool;
        /// <summary>
        /// Document whose ObjectsDeleted event is subscribed. Null means no handlers are attached,
        /// and the next solve attaches them.
        /// </summary>
        GH_Document mydoc;
        /// <summary>
        /// Set for the duration of SolveInstance so a nested solve returns at once instead of
        /// running the body again.
        /// </summary>
        bool processing = false;
        /// <summary>
        /// Current listening socket, or null when nothing is bound. The receive callback compares
        /// its own socket with this one to ignore callbacks from a closed socket.
        /// </summary>
        Socket udpSock;
        /// <summary>
        /// Receive buffer shared by the socket and the parser, and also the object locked around
        /// socket and dictionary work. StartListener replaces it with a 1024-byte array each time
        /// it binds.
        /// </summary>
        byte[] buffer = new byte[4096];

        /// <summary>
        /// Byte count of the last datagram, set in DoReceiveFrom before parsing; it bounds every
        /// read in updateSliders, so bytes left over from a longer earlier datagram are ignored.
        /// </summary>
        int lastbuffersize;
        public OSC_Listener()
            : base("OSC Listener", "OSC Listener", "OSC Listener.  Note: This listener needs an external timer to update properly (use Grasshopper Timer).", "Firefly", "Networking")
        {


        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Port 6000 is used when nothing is connected to this input.
            pManager.AddIntegerParameter("Port", "Port", "UDP port to listen to", GH_ParamAccess.item, 6000);
            pManager.AddBooleanParameter("Reset", "Reset", "Reset (ie. clear) the OSC messages", GH_ParamAccess.item, false);

        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Data Received", "Data", "The data recieved from the port", GH_ParamAccess.item);

        }

        #region document events

        /// <summary>
        /// Detaches both event handlers and forgets the document, so the next SolveInstance
        /// subscribes afresh.
        /// </summary>
        void UnregisterEvents()
        {
            Grasshopper.Instances.DocumentServer.DocumentRemoved -= OnDocRemoved;
            if (mydoc != null)
            {
                mydoc.ObjectsDeleted -= ObjectsDeleted;
            }
            mydoc = null;
        }



        /// <summary>
        /// Closes the socket under the buffer lock and marks the listener as stopped, so the next
        /// StartListener call binds again. Once udpSock is null, a receive callback that was still
        /// pending returns without parsing.
        /// </summary>
        void DestroySocket()
        {
            thelastslider = null;
            lock (buffer)
            {
                if (udpSock!=null)
                {
                    udpSock.Close();
                }
                udpSock = null;

            }
            AlreadyListening = false;
        }

        #endregion




        #region event handlers

        /// <summary>
        /// Runs for any document closed in the server. The component tears down if the closed
        /// document is its own or if it no longer belongs to a document.
        /// </summary>
        void OnDocRemoved(GH_DocumentServer ds, GH_Document doc)
        {
            GH_Document myDoc = this.OnPingDocument();

            if ((myDoc == null) || ReferenceEquals(myDoc, doc))
            {
                UnregisterEvents();
                DestroySocket();
            }
        }



        /// <summary>
        /// Tears down only when this component is among the deleted objects; deleting other objects
        /// leaves the listener running.
        /// </summary>
        public void ObjectsDeleted(object sender, GH_DocObjectEventArgs e)
        {
            if (e.Objects.Contains(this))
            {
                UnregisterEvents ();
                DestroySocket();
            }
        }

        #endregion

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            #region document events

            // First solve, or first after a teardown: remember the owning document and subscribe
            // to the events that stop the listener.
            if (mydoc==null)
            {
                mydoc = this.OnPingDocument();
                Grasshopper.Instances.DocumentServer.DocumentRemoved += OnDocRemoved;
                mydoc.ObjectsDeleted += ObjectsDeleted;
            }

            #endregion 


            if (processing) { return; }
            processing = true;

            lock (buffer)
            {
                GH_Integer listenport = new GH_Integer();
                GH_Boolean resetH = new GH_Boolean();

                // access and update local values
                if (DA.GetData(0, ref listenport) && DA.GetData(1, ref resetH))
                {
                    listenportOSC = listenport.Value;
                    resetbool = resetH.Value;

                    // While Reset stays true, every solve clears the dictionary, so the output
                    // shows only addresses received since the previous solve.
                    if (resetbool)
                    {
                        sliders.Clear();
                    }

                    // start UDP server thread, if needed
                    StartListener();

                    // Each control becomes branch {i} holding two items, its address followed by
                    // its value; two stored controls give branches {0} and {1}.
                    DataTree<object> dt = new DataTree<object>();

                    int i = 0;


                    // With nothing received since the reset, the last updated control is shown
                    // again so the output does not go empty. If a port change has cleared that
                    // control in DestroySocket, the tree stays empty.
                    if (resetbool && sliders.Count == 0)
                    {
                        // We're resetted, but there's nothing!
                        if (thelastslider != null)
                        {
                            // Yet, we have a last slider
                            sliders.Add(thelastslider.name, thelastslider);
                        }
                    }

                    foreach (UDPControl cnctrl in sliders.Values)
                    {
                        GH_Path ghpath = new GH_Path(i);

                        dt.Add(cnctrl.name, ghpath);
                        dt.Add(cnctrl.Val, ghpath);


                        i = i + 1;
                    }

                    DA.SetDataTree(0, dt);
                }
          }

            processing = false;

        }

        #region osc parsing
        /// <summary>
        /// Parses the datagram in buffer and stores its value under its address. Only the first
        /// byte equal to 44 is acted on, because every path from there ends in break. The address
        /// is the first j-1 bytes before that byte, without the NUL bytes that pad it.
        /// </summary>
        void updateSliders()
        {
            if (buffer == null) { return; }

            lock (buffer)
            {
                int len = Math.Min(lastbuffersize, buffer.Length);
                string addr = Encoding.ASCII.GetString(buffer, 0, len);

                // Datagrams whose text begins with /ping, are skipped entirely and create no
                // control.
                if (addr.StartsWith("/ping,", StringComparison.Ordinal)) { return; }

                for (int j=0; j < len; j++)
                {
                    // The first byte equal to 44 starts the type tag. The tag bytes follow it, and
                    // the arguments begin after the tag padded to a multiple of four bytes, which
                    // is where each branch below reads.
                    if (buffer[j]==44)
                    {
                        // A tag at position 0 leaves no address, and a count of j-1 would be
                        // negative in GetString, so the datagram is dropped.
                        if (j < 1) { break; }

                        // ByteAt returns -1 past the datagram end, so short datagrams fail these
                        // tag tests instead of throwing.
                        if (ByteAt(j + 1, len)==102)
                        {
                            // A single 102 tag: the tag and its padding fill four bytes, so the
                            // value occupies j+4..j+7.
                            if (ByteAt(j + 2, len) == 0)
                            {
                                // All four value bytes must lie inside the datagram; for example,
                                // j=8 needs a length of at least 16.
                                if (j + 7 >= len) { break; }
                                float v = 0;
                                // The bytes are reversed before BitConverter, which reads in host
                                // order, so on a little-endian host the big-endian wire value
                                // decodes correctly.
                                byte[] b = { buffer[j + 7], buffer[j + 6], buffer[j + 5], buffer[j + 4] };
                                v = System.BitConverter.ToSingle(b, 0);
                                // The address is the first j-1 bytes with trailing NUL padding
                                // removed; for example, /a padded to four bytes puts the tag at
                                // j=4, and GetString over 3 bytes yields "/a" plus a NUL, trimmed
                                // to "/a".
                                string ssl = Encoding.ASCII.GetString(buffer, 0, j - 1).TrimEnd((char)0);
                                GotSlider(ssl, v);
                                break;
                            }
                            else if (ByteAt(j + 2, len) == 102 && ByteAt(j + 3, len) == 0)
                            {
                                // Two 102 tags: the values sit at j+4 and j+8, so the length must
                                // exceed j+11 to hold the second value's last byte.
                                if (j + 11 >= len) { break; }
                                float v1 = 0;
                                float v2 = 0;
                                byte[] b = { buffer[j + 7], buffer[j + 6], buffer[j + 5], buffer[j + 4] };
                                byte[] b2 = { buffer[j + 11], buffer[j + 10], buffer[j + 9], buffer[j + 8] };
                                v1 = System.BitConverter.ToSingle(b, 0);
                                v2 = System.BitConverter.ToSingle(b2, 0);
                                string ssl = Encoding.ASCII.GetString(buffer, 0, j - 1).TrimEnd((char)0);
                                // The trailing 0 selects the three-float overload, so two-float
                                // messages are stored as a Point3d with Z set to 0.
                                GotSlider(ssl, v1, v2, 0);
                                break;
                            }
                            else if (ByteAt(j + 2, len) == 102 && ByteAt(j + 3, len) == 102)
                            {
                                // Three or more 102 tags: the checks below choose between nine,
                                // four and three values.
                                if (ByteAt(j + 4, len) == 102)
                                {
                                    // Nine 102 tags in a row: the tag and its padding span twelve
                                    // bytes, so the nine values run from j+12 to j+47.
                                    if (ByteAt(j + 5, len)==102 && ByteAt(j + 6, len) == 102 && ByteAt(j + 7, len) == 102 && ByteAt(j + 8, len) == 102 && ByteAt(j + 9, len) == 102)
                                    {
                                        // matrix
                                        if (j + 47 >= len) { break; }
                                        float v1 = 0;
                                        float v2 = 0;
                                        float v3 = 0;
                                        float v4 = 0;
                                        float v5 = 0;
                                        float v6 = 0;
                                        float v7 = 0;
                                        float v8 = 0;
                                        float v9 = 0;

                                        // The offset shifts each index back by two, so b reads
                                        // j+12..j+15 and b9 reads j+44..j+47, the last bytes the
                                        // length check allowed.
                                        int offset = -2;

                                        byte[] b = { buffer[j + 17+offset], buffer[j + 16+offset], buffer[j + 15+offset], buffer[j + 14+offset] };
                                        byte[] b2 = { buffer[j + 21+offset], buffer[j + 20+offset], buffer[j + 19+offset], buffer[j + 18+offset] };
                                        byte[] b3 = { buffer[j + 25+offset], buffer[j + 24+offset], buffer[j + 23+offset], buffer[j + 22+offset] };
                                        byte[] b4 = { buffer[j + 29+offset], buffer[j + 28+offset], buffer[j + 27+offset], buffer[j + 26+offset] };
                                        byte[] b5 = { buffer[j + 33+offset], buffer[j + 32+offset], buffer[j + 31+offset], buffer[j + 30+offset] };
                                        byte[] b6 = { buffer[j + 37+offset], buffer[j + 36+offset], buffer[j + 35+offset], buffer[j + 34+offset] };
                                        byte[] b7 = { buffer[j + 41+offset], buffer[j + 40+offset], buffer[j + 39+offset], buffer[j + 38+offset] };
                                        byte[] b8 = { buffer[j + 45+offset], buffer[j + 44+offset], buffer[j + 43+offset], buffer[j + 42+offset] };
                                        byte[] b9 = { buffer[j + 49+offset], buffer[j + 48+offset], buffer[j + 47+offset], buffer[j + 46+offset] };


                                        v1 = System.BitConverter.ToSingle(b, 0);
                                        v2 = System.BitConverter.ToSingle(b2, 0);
                                        v3 = System.BitConverter.ToSingle(b3, 0);
                                        v4 = System.BitConverter.ToSingle(b4, 0);
                                        v5 = System.BitConverter.ToSingle(b5, 0);
                                        v6 = System.BitConverter.ToSingle(b6, 0);
                                        v7 = System.BitConverter.ToSingle(b7, 0);
                                        v8 = System.BitConverter.ToSingle(b8, 0);
                                        v9 = System.BitConverter.ToSingle(b9, 0);






                                        string ssl = Encoding.ASCII.GetString(buffer, 0, j - 1).TrimEnd((char)0);
                                        GotSlider(ssl, v1, v2, v3, v4, v5, v6, v7, v8, v9);
                                        break;
                                    }

                                    else
                                    {
                                        // A fourth 102 tag without the full nine: four values are
                                        // read at j+8..j+23. Tags of five to eight such bytes also
                                        // land here.
                                        float x = 0;
                                        float y = 0;
                                        float z = 0;
                                        float w = 0;
                                        if (j + 23 >= len) { break; }
                                        byte[] b = { buffer[j + 11], buffer[j + 10], buffer[j + 9], buffer[j + 8] };
                                        byte[] b2 = { buffer[j + 15], buffer[j + 14], buffer[j + 13], buffer[j + 12] };
                                        byte[] b3 = { buffer[j + 19], buffer[j + 18], buffer[j + 17], buffer[j + 16] };
                                        byte[] b4 = { buffer[j + 23], buffer[j + 22], buffer[j + 21], buffer[j + 20] };

                                        x = System.BitConverter.ToSingle(b, 0);
                                        y = System.BitConverter.ToSingle(b2, 0);
                                        z = System.BitConverter.ToSingle(b3, 0);
                                        w = System.BitConverter.ToSingle(b4, 0);



                                        string ssl = Encoding.ASCII.GetString(buffer, 0, j - 1).TrimEnd((char)0);
                                        GotSlider(ssl, x, y, z, w);
                                        break;
                                    }


                                }
                                else
                                {
                                    // Exactly three 102 tags, because the fourth tag byte is
                                    // something else: three values at j+8..j+19, stored as a
                                    // Point3d.
                                    float x = 0;
                                    float y = 0;
                                    float z = 0;
                                    if (j + 19 >= len) { break; }
                                    byte[] b = { buffer[j + 11], buffer[j + 10], buffer[j + 9], buffer[j + 8] };
                                    byte[] b2 = { buffer[j + 15], buffer[j + 14], buffer[j + 13], buffer[j + 12] };
                                    byte[] b3 = { buffer[j + 19], buffer[j + 18], buffer[j + 17], buffer[j + 16] };

                                    x = System.BitConverter.ToSingle(b, 0);
                                    y = System.BitConverter.ToSingle(b2, 0);
                                    z = System.BitConverter.ToSingle(b3, 0);


                                    string ssl = Encoding.ASCII.GetString(buffer, 0, j - 1).TrimEnd((char)0);
                                    GotSlider(ssl, x, y, z);
                                    break;
                                }
                            }
                            else
                            {
                                // A 102 tag followed by any other combination ends parsing without
                                // storing anything.
                                break;
                            }
                        }

                        // Tag 105: a single big-endian Int32 at j+4..j+7, byte-reversed like the
                        // floats.
                        if (ByteAt(j + 1, len) == 105)
                        {
                            if (j + 7 >= len) { break; }
                            int v = 0;
                            byte[] b = { buffer[j + 7], buffer[j + 6], buffer[j + 5], buffer[j + 4] };
                            v = System.BitConverter.ToInt32(b, 0);
                            string ssl = Encoding.ASCII.GetString(buffer, 0, j - 1).TrimEnd((char)0);
                            GotSlider(ssl, v);
                            break;
                        }

                        // Everything from j+4 to the end of the datagram, without its NUL padding,
                        // becomes the value. When j+4 equals len, the value is an empty string.
                        if (ByteAt(j + 1, len) == 115)
                        {
                            // string
                            if (j + 4 > len) { break; }
                            string s = "";
                            s = Encoding.ASCII.GetString(buffer, j + 4, len-j - 4).TrimEnd((char)0);

                            string ssl2 = Encoding.ASCII.GetString(buffer, 0, j - 1).TrimEnd((char)0);
                            GotSlider(ssl2, s);
                            break;
                        }

                        // Any other tag byte, including one past the datagram end, stops parsing
                        // at the first 44 byte.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Bounds-checked read for tag bytes: inside [0, length) it returns the byte as 0..255,
        /// outside it returns -1, so comparisons with tag values simply fail.
        /// </summary>
        private int ByteAt(int index, int length)
        {
            return (index >= 0 && index < length) ? buffer[index] : -1;
        }

        /// <summary>
        /// Update-or-create for string values: a known address is updated only if its control
        /// already holds strings. If another type holds that address, the message is dropped and
        /// thelastslider is left unchanged; a new address gets a new control.
        /// </summary>
        public void GotSlider(string s, string v)
        {
            UDPControl c = null;
            if (sliders.TryGetValue(s, out c))
            {
                if (c is UDPControlStr)
                {
                    (c as UDPControlStr).val = v;
                    thelastslider = c;
                }
            }

            else
            {
                UDPControlStr newslider = new UDPControlStr();
                newslider.val = v;
                newslider.name = s;
                sliders[s] = newslider;
                thelastslider = newslider;
            }
        }

        /// <summary>
        /// Same update-or-create rule as the string overload, for a single float kept in a
        /// UDPControlFloat.
        /// </summary>
        public void GotSlider(string s, float v)
        {
            UDPControl c = null;
            if (sliders.TryGetValue(s, out c))
            {
                if (c is UDPControlFloat)
                {
                    (c as UDPControlFloat).val = v;
                    thelastslider = c;
                }
            }

            else
            {
                UDPControlFloat newslider = new UDPControlFloat();
                newslider.val = v;
                newslider.name = s;
                sliders[s] = newslider;
                thelastslider = newslider;
            }

        }

        /// <summary>
        /// Three floats are widened to doubles in a Point3d held by UDPControlFloat2; the two-float
        /// path also arrives here with Z = 0.
        /// </summary>
        public void GotSlider(string s, float v, float v2, float v3)
        {
            UDPControl c = null;
            if (sliders.TryGetValue(s, out c))
            {
                if (c is UDPControlFloat2)
                {
                    UDPControlFloat2 c2 = (c as UDPControlFloat2);

                    c2.val = new Point3d(v, v2, v3);
                    thelastslider = c;
                }
            }

            else
            {
                UDPControlFloat2 newslider = new UDPControlFloat2();
                newslider.val = new Point3d(v, v2, v3);
                newslider.name = s;
                sliders[s] = newslider;
                thelastslider = newslider;
            }

        }

        /// <summary>
        /// Four floats are stored as text joined with commas in invariant culture, so the decimal
        /// mark is always a period; for example, 1.5, 0, -2, 3 gives "1.5,0,-2,3".
        /// </summary>
        public void GotSlider(string s, float v, float v2, float v3, float v4)
        {
            UDPControl c = null;
            if (sliders.TryGetValue(s, out c))
            {
                if (c is UDPControlFloat4)
                {
                    UDPControlFloat4 c2 = (c as UDPControlFloat4);

                    c2.val = v.ToString(CultureInfo.InvariantCulture) + "," + v2.ToString(CultureInfo.InvariantCulture) + "," + v3.ToString(CultureInfo.InvariantCulture) + "," + v4.ToString(CultureInfo.InvariantCulture);
                    thelastslider = c;
                }
            }

            else
            {
                UDPControlFloat4 newslider = new UDPControlFloat4();
                newslider.val = v.ToString(CultureInfo.InvariantCulture) + "," + v2.ToString(CultureInfo.InvariantCulture) + "," + v3.ToString(CultureInfo.InvariantCulture) + "," + v4.ToString(CultureInfo.InvariantCulture);
                newslider.name = s;
                sliders[s] = newslider;
                thelastslider = newslider;
            }

        }

        /// <summary>
        /// Nine floats become one comma-joined invariant-culture string in argument order, held by
        /// UDPControlFloat3x3Matrix.
        /// </summary>
        public void GotSlider(string s, float v, float v2, float v3, float v4, float v5, float v6, float v7, float v8, float v9)
        {
            UDPControl c = null;
            if (sliders.TryGetValue(s, out c))
            {
                if (c is UDPControlFloat3x3Matrix)
                {
                    UDPControlFloat3x3Matrix c2 = (c as UDPControlFloat3x3Matrix);

                    c2.val = v.ToString(CultureInfo.InvariantCulture) + "," + v2.ToString(CultureInfo.InvariantCulture) + "," + v3.ToString(CultureInfo.InvariantCulture) + "," + v4.ToString(CultureInfo.InvariantCulture) + "," + v5.ToString(CultureInfo.InvariantCulture) + "," + v6.ToString(CultureInfo.InvariantCulture) + "," + v7.ToString(CultureInfo.InvariantCulture) + "," + v8.ToString(CultureInfo.InvariantCulture) + "," + v9.ToString(CultureInfo.InvariantCulture);
                    thelastslider = c;
                }
            }

            else
            {
                UDPControlFloat3x3Matrix newslider = new UDPControlFloat3x3Matrix();
                newslider.val = v.ToString(CultureInfo.InvariantCulture) + "," + v2.ToString(CultureInfo.InvariantCulture) + "," + v3.ToString(CultureInfo.InvariantCulture) + "," + v4.ToString(CultureInfo.InvariantCulture) + "," + v5.ToString(CultureInfo.InvariantCulture) + "," + v6.ToString(CultureInfo.InvariantCulture) + "," + v7.ToString(CultureInfo.InvariantCulture) + "," + v8.ToString(CultureInfo.InvariantCulture) + "," + v9.ToString(CultureInfo.InvariantCulture);
                newslider.name = s;
                sliders[s] = newslider;
                thelastslider = newslider;
            }

        }

        /// <summary>
        /// Integers follow the same rule in a UDPControlInt; a float arriving at an integer address
        /// is dropped rather than converted.
        /// </summary>
        public void GotSlider(string s, int v)
        {
            UDPControl c = null;
            if (sliders.TryGetValue(s, out c))
            {
                if (c is UDPControlInt)
                {
                    (c as UDPControlInt).val = v;
                    thelastslider = c;
                }
            }

            else
            {
                UDPControlInt newslider = new UDPControlInt();
                newslider.val = v;
                newslider.name = s;
                sliders[s] = newslider;
                thelastslider = newslider;
            }
        }
        #endregion


        #region udp threading


        /// <summary>
        /// Runs on a socket callback thread for each received datagram. It parses the datagram in
        /// the buffer and only then posts the next receive into that same buffer, so at most one
        /// receive is outstanding.
        /// </summary>
        void DoReceiveFrom(IAsyncResult iar)
        {

            lock (buffer)
            {
                try
                {
                    if (udpSock != null)
                    {
                        Socket recvSock = (Socket)iar.AsyncState;


                        // A callback from a socket that has since been closed or replaced is
                        // ignored, and no further receive is posted for it.
                        if (recvSock == udpSock)
                        {

                            // EndReceiveFrom fills this with the sender's address; the sender is
                            // not used afterwards.
                            EndPoint epSender = new IPEndPoint(IPAddress.Any, 0);

                            // Get packet from client
                            int nBytesLength = recvSock.EndReceiveFrom(iar, ref epSender);
                            byte[] newbuffer;
                            newbuffer = new byte[nBytesLength];
                            System.Array.Copy(buffer, newbuffer, nBytesLength);

                            // Must be set before updateSliders, which limits its reads to this
                            // many bytes.
                            lastbuffersize = nBytesLength;

                            // Parsed before the next receive can write into the buffer.
                            updateSliders();

                            // Start another receive operation
                            EndPoint epSender2 = new IPEndPoint(IPAddress.Any, 0);


                            udpSock.BeginReceiveFrom(buffer, 0, buffer.Length,
                               SocketFlags.None, ref epSender2,
                             new AsyncCallback(DoReceiveFrom), udpSock);
                        }
                    }


                }

                catch (Exception ex)
                {
                    // A failed receive posts no other one, so the socket is dropped and the next
                    // solve binds a new one.
                    DestroySocket();
                    MessageBox.Show("DoReceive Exception: " + ex.Message);
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Exception: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Set as soon as StartListener begins binding; DestroySocket resets it, including when the
        /// bind fails.
        /// </summary>
        bool AlreadyListening = false;
        /// <summary>
        /// Port of the current socket; a different input port forces a rebind.
        /// </summary>
        int lastlisteningport;
        /// <summary>
        /// Opens a UDP socket for listenportOSC unless one is already open on that port. Rebinding
        /// always starts with DestroySocket, which also clears thelastslider.
        /// </summary>
        void StartListener()
        {
            if (AlreadyListening == true && lastlisteningport == listenportOSC && udpSock!=null) { return; }



            lock (buffer)
            {

                // kill the old socket
                DestroySocket();

                try
                {
                    lastlisteningport = listenportOSC;
                    AlreadyListening = true;

                    udpSock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                    // IPAddress.Any accepts datagrams on every local IPv4 interface. Bind throws
                    // if the port is already taken, which lands in the catch below; it drops the
                    // socket, so a later solve binds again.
                    udpSock.Bind(new IPEndPoint(IPAddress.Any, listenportOSC));

                    // Each new socket gets a fresh 1024-byte buffer; parsing reads only the bytes
                    // a datagram filled.
                    buffer = new byte[1024];

                    EndPoint epSender = new IPEndPoint(IPAddress.Any, 0);

                    // Posts the first receive. The socket is passed as state so the callback can
                    // tell which socket completed.
                    udpSock.BeginReceiveFrom(buffer, 0, buffer.Length, SocketFlags.None, ref epSender, new AsyncCallback(DoReceiveFrom), udpSock);


                }
                catch (Exception ex)
                {
                    DestroySocket();
                    MessageBox.Show("StartListener Exception: " + ex.Message);
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Exception: " + ex.Message);

                }

            }

        }
        #endregion

        public override Guid ComponentGuid
        {
            // Grasshopper matches saved instances of this component by this identifier, so
            // changing it breaks existing definitions.
            get { return new Guid("{59c2d8d2-b78b-4c49-a095-e436d6a562e1}"); }
        }
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.primary; }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Firefly_X.Properties.Resources.Icon_OSCListener2;
            }
        }
    }
}
