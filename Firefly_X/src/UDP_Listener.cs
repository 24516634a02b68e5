/*
 * Listens for UDP datagrams on the port given as input and outputs the most recent one, decoded as
 * ASCII text. Receiving is asynchronous. StartListener binds a socket and queues a receive into
 * the shared buffer. Each completed receive in DoReceiveFrom records the length, queues the next
 * receive and decodes the message into theMessage. The buffer doubles as the lock that serializes
 * the callback, socket setup and teardown, and the solve's read of theMessage. Nothing here
 * expires the solution when data arrives, so new messages appear only on a later solve.
 */
using System;
using Grasshopper.Kernel;
using Grasshopper;
using Grasshopper.Kernel.Types;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Rhino.Geometry;
using System.Windows.Forms;

namespace Firefly_X
{

    public class UDP_Listener : GH_Component
    {
        public int listenportUDP;

        /// <summary>
        /// Null means the document events are not hooked. The first solve hooks them and
        /// UnregisterEvents clears this again.
        /// </summary>
        private GH_Document mydoc;
        /// <summary>
        /// Set for the length of a solve, so a solve that starts while one is running returns at
        /// once.
        /// </summary>
        private bool processing = false;
        private string theMessage = "";


        /// <summary>
        /// Each datagram is received into this array, and it is also the object every lock uses.
        /// </summary>
        private byte[] buffer = new byte[4096];
        private Socket udpSock;
        /// <summary>
        /// Length of the last datagram, so only those bytes are decoded and stale bytes from longer
        /// earlier messages are left out.
        /// </summary>
        private int lastbuffersize;
        /// <summary>
        /// Together with lastlisteningport, this lets StartListener skip rebinding while the port
        /// input stays the same.
        /// </summary>
        private bool AlreadyListening = false;
        private int lastlisteningport;

        public UDP_Listener() : base( "UDP Listener", "UDP Listener", "UDP Listener.  Note: This listener needs an external timer to update properly (use Grasshopper Timer).", "Firefly", "Networking" ){ }


        #region Register and Solve

        protected override void RegisterInputParams( GH_InputParamManager pManager )
        {
            pManager.AddIntegerParameter( "Port", "Port", "UDP port to listen to", GH_ParamAccess.item, 6001 );
        }

        protected override void RegisterOutputParams( GH_OutputParamManager pManager )
        {
            pManager.AddTextParameter( "Data Received", "Data", "The data recieved from the port", GH_ParamAccess.item );
        }

        /// <summary>
        /// Detaches both handlers and clears mydoc, so a later solve hooks the events again.
        /// </summary>
        private void UnregisterEvents () {
            Instances.DocumentServer.DocumentRemoved -= OnDocRemoved;
            if (mydoc != null) {
                mydoc.ObjectsDeleted -= ObjectsDeleted;
            }
            mydoc = null;
        }


        /// <summary>
        /// Close frees the port so a later bind can reuse it. StartListener calls this
        /// while holding the lock on buffer; that lock is re-entrant, so this does not block.
        /// </summary>
        private void DestroySocket(){
          theMessage = "";
          lock (buffer) {
            if (udpSock != null) {
              udpSock.Close();
            }
            udpSock = null;
          }
          AlreadyListening = false;
        }


        /// <summary>
        /// Fires for the removal of any document. It acts only when the removed document is this
        /// component's own, or when the component no longer belongs to a document.
        /// </summary>
        void OnDocRemoved( GH_DocumentServer ds, GH_Document doc )
        {
          GH_Document realDoc = OnPingDocument();
          if( realDoc == null || object.ReferenceEquals( realDoc, doc ) == true ){
            UnregisterEvents();
            DestroySocket();
          }
        }

        public void ObjectsDeleted( Object sender, GH_DocObjectEventArgs e )
        {
            // Acts only when this component is among the deleted objects.
            if( e.Objects.Contains( this ) == true ){
              UnregisterEvents();
              DestroySocket();
            }
        }

        protected override void SolveInstance( IGH_DataAccess DA )
        {
            // The events are hooked once, on the first solve after construction or after
            // UnregisterEvents.
            if (mydoc == null) {
              mydoc = OnPingDocument();
              Instances.DocumentServer.DocumentRemoved += OnDocRemoved;
              mydoc.ObjectsDeleted += ObjectsDeleted;
            }

            if(processing==true){return;}
            processing = true;



            // Holding the lock means the receive callback cannot swap theMessage while this solve
            // reads it.
            lock (buffer) {
              GH_Integer thePort = new GH_Integer();
              if (DA.GetData(0, ref thePort)) {
                  listenportUDP = thePort.Value;
                  // When the port is unchanged this returns at once and the output repeats the
                  // latest message until a new one arrives. A new port closes the old socket,
                  // which empties theMessage, and binds again.
                  StartListener();
                  DA.SetData( 0, theMessage );
              }
            }

            processing = false;
        }
        #endregion

        #region Socket methods

        //convert and update data
        private void updateSliders()
        {
            if (buffer == null) { return; }
            // Encoding.ASCII turns any byte above 127 into '?'.
            theMessage = Encoding.ASCII.GetString( buffer, 0, lastbuffersize );
        }

        //receive datagram
        private void DoReceiveFrom( IAsyncResult iar )
        {
            lock (buffer) {
                try {
                    //check incase socket was destroyed while waiting for packet
                    if (udpSock != null) {
                        // A callback that belongs to a socket that has since been closed or
                        // replaced is ignored without calling EndReceiveFrom.
                        Socket recvSock = (Socket)iar.AsyncState;
                        if (recvSock == udpSock) {
                            EndPoint epFrom = new IPEndPoint( IPAddress.Any, 0 );
                            int msgLen = recvSock.EndReceiveFrom( iar, ref epFrom );
                            //update message object
                            byte[] localMsg = new byte[msgLen];
                            Array.Copy( buffer, localMsg, msgLen );
                            // Records how many bytes arrived, for updateSliders to decode.
                            lastbuffersize = msgLen;
                            EndPoint newClientEP = new IPEndPoint( IPAddress.Any, 0 );
                            // The next receive is queued at once, with the same socket as its
                            // state, so listening goes on after every datagram.
                            udpSock.BeginReceiveFrom( buffer, 0, buffer.Length, SocketFlags.None, ref newClientEP, new AsyncCallback( DoReceiveFrom ), udpSock );
                            updateSliders();
                        }
                    }
                }
                catch (Exception ex) {
                    // No next receive is queued after a failure, so the socket is dropped and the
                    // next solve binds a new one.
                    DestroySocket();
                    MessageBox.Show( "DoReceive Exception: " + ex.Message );
                    AddRuntimeMessage( GH_RuntimeMessageLevel.Warning, "Exception: " + ex.Message );
                }
            }
        }

        //start the listening UDP socket
        private void StartListener()
        {
            // The fast path applies only when a live socket is already bound to the requested
            // port.
            if (AlreadyListening && (lastlisteningport == listenportUDP) && udpSock != null) { return; }

            lock (buffer) {
                // The old socket is closed first so its port is released before a new bind, and
                // the message is reset.
                DestroySocket();
                try {
                    lastlisteningport = listenportUDP;
                    AlreadyListening = true;
                    udpSock = new Socket( AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp );
                    // Binds to all IPv4 interfaces. A port that is already in use ends up in the
                    // catch block, which drops the socket so that a later solve binds again.
                    udpSock.Bind( new IPEndPoint( IPAddress.Any, listenportUDP ) );
                    EndPoint epSender = new IPEndPoint( IPAddress.Any, 0 );
                    // Passes udpSock as the state so DoReceiveFrom can tell this socket's
                    // callbacks from those of older sockets.
                    udpSock.BeginReceiveFrom( buffer, 0, buffer.Length, SocketFlags.None, ref epSender, new AsyncCallback( DoReceiveFrom ), udpSock );
                }
                catch (Exception ex) {
                    DestroySocket();
                    MessageBox.Show( "StartListener Exception: " + ex.Message );
                    AddRuntimeMessage( GH_RuntimeMessageLevel.Warning, "Exception: " + ex.Message );
                }
            }
        }
        #endregion

        #region General
        public override Guid ComponentGuid
        {
            // This Guid identifies the component type in saved files, so it must stay constant.
            get { return new Guid("{e470c700-6c1f-451a-ba02-f61632e81d44}"); }
        }

        public override GH_Exposure Exposure { get { return GH_Exposure.primary; } }

        protected override System.Drawing.Bitmap Icon {
            get { return Properties.Resources.Icon_UDPListener2; }
        }
        #endregion
    }
}
