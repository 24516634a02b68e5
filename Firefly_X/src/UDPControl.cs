/*
 * Small named value holders, each exposing its payload through the shared Val property as an
 * object. Float2 carries a Point3d, and Float4 and Float3x3Matrix carry strings. UDPIncomingEvent
 * is an empty EventArgs type.
 */
using System;
using System.Net.Sockets;

using Rhino.Geometry;

namespace Firefly_X
{
    public abstract class UDPControl
    {
        public string name="";
        /// <summary>
        /// For the float, int and Point3d holders, each read boxes the value, so the caller gets a
        /// copy; changing it does not change val.
        /// </summary>
        public abstract object Val { get; }
    }
    public class UDPControlFloat : UDPControl
    {
        public float val;
        public override object Val { get { return val; } }
    }
    public class UDPControlFloat2 : UDPControl
    {
        public Point3d val = Point3d.Origin;
        public override object Val { get { return val; } }
    }

    public class UDPControlFloat4 : UDPControl
    {
        public string val = "";
        public override object Val { get { return val; } }

    }

    public class UDPControlFloat3x3Matrix : UDPControl
    {
        public string val = "";
        public override object Val { get { return val; } }

    }

    public class UDPControlInt : UDPControl
    {
        public int val;
        public override object Val { get { return val; } }
    }
    public class UDPControlStr : UDPControl
    {
        public string val = "";
        public override object Val { get { return val; } }
    }
    public class UDPIncomingEvent : EventArgs { }
}
