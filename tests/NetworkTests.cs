using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Example;
using Xunit;

namespace Tests
{
  public class NetworkTests
  {
    private static int FreePort()
    {
      using (Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
      {
        s.Bind(new IPEndPoint(IPAddress.Loopback, 0));
        return ((IPEndPoint)s.LocalEndPoint).Port;
      }
    }

    /// <summary>
    /// Runs the definition while another program holds the UDP port (Mono's own sockets may share
    /// one); the port is free again afterwards.
    /// </summary>
    private static Host WhilePortHeld(int port, params string[] lines)
    {
      using (Process holder = Process.Start(new ProcessStartInfo("python3", "-c \"import socket, time; s = socket.socket(socket.AF_INET, socket.SOCK_DGRAM); " +
        "s.bind(('', " + port + ")); print('bound', flush=True); time.sleep(60)\"") { UseShellExecute = false, RedirectStandardOutput = true }))
      {
        holder.StandardOutput.ReadLine();
        Host h = Definition.Run(lines);
        holder.Kill();
        holder.WaitForExit();
        return h;
      }
    }

    [Fact]
    public void UdpSender()
    {
      using (UdpClient peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
      {
        int port = ((IPEndPoint)peer.Client.LocalEndPoint).Port;
        Definition.Run("add s UDP Sender", "set s.Data hello;world", "set s.Port " + port, "solve");
        IPEndPoint from = null;
        Assert.Equal("hello", Encoding.ASCII.GetString(peer.Receive(ref from)));
        Assert.Equal("world", Encoding.ASCII.GetString(peer.Receive(ref from)));
      }
    }

    [Fact]
    public void UdpListener()
    {
      // Moved to another port before any traffic, it listens there.
      int port = FreePort();
      Host h = Definition.Run("add l UDP Listener", "set l.Port " + FreePort(), "solve", "set l.Port " + port, "solve");
      using (UdpClient peer = new UdpClient())
        peer.Send(Encoding.ASCII.GetBytes("ping 42"), 7, new IPEndPoint(IPAddress.Loopback, port));
      Thread.Sleep(200);
      h.Run("solve 1 1");
      Assert.Equal(new object[] { "ping 42" }, h.Output("l.Data"));
      // Deleting the component closes its socket: the port is free again.
      h.Document.RemoveObject(h["l"], false);
      using (UdpClient again = new UdpClient(new IPEndPoint(IPAddress.Any, port))) { }
      // So does closing the document of a listener that received nothing.
      port = FreePort();
      Definition.Run("add l UDP Listener", "set l.Port " + port, "solve").Close();
      using (UdpClient again = new UdpClient(new IPEndPoint(IPAddress.Any, port))) { }
      // Started while its port is taken, it binds on a later solve once the port is free.
      port = FreePort();
      h = WhilePortHeld(port, "add l UDP Listener", "set l.Port " + port, "dialog OK", "solve");
      h.Run("solve 1 1");
      using (UdpClient peer = new UdpClient())
        peer.Send(Encoding.ASCII.GetBytes("pong"), 4, new IPEndPoint(IPAddress.Loopback, port));
      Thread.Sleep(200);
      h.Run("solve 1 1");
      Assert.Equal(new object[] { "pong" }, h.Output("l.Data"));
    }

    /// <summary>OSC Sender to OSC Listener on loopback, with one value of each type.</summary>
    private static Host Osc()
    {
      int port = FreePort();
      Host h = Definition.Run("add l OSC Listener", "set l.Port " + port, "solve",
        "add slider Number Slider", "set slider 0.5", "add toggle Boolean Toggle", "set toggle true",
        "add panel Panel", "set panel hi", "add pt Point", "set pt 1,2,3", "add n Integer", "set n 7",
        "add s OSC Sender", "set s.Port " + port, "wire slider s.Data", "wire toggle s.Data", "wire panel s.Data",
        "wire pt s.Data", "wire n s.Data", "solve");
      Thread.Sleep(300);
      h.Run("solve 1 1");
      return h;
    }

    [Fact]
    public void OscSenderAndListener()
    {
      Host h = Osc();
      Assert.Equal(new object[] { "/0/Slider", "0.5", "/1/Toggle", "1", "/2/Panel", "hi", "/3/Pt", "1,2,3", "/4/Int", "7" },
        h.Output("l.Data"));
      // Reset clears what was kept, but for the last message.
      h.Run("set l.Reset true");
      h.Run("solve");
      Assert.Equal(2, h.Output("l.Data").Count);
      // Started while its port is taken, it binds on a later solve once the port is free; four
      // floats read back with decimal points, whatever the culture.
      int port = FreePort();
      h = WhilePortHeld(port, "add l OSC Listener", "set l.Port " + port, "dialog OK", "solve");
      h.Run("solve 1 1");
      CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
      try
      {
        byte[] packet = Encoding.ASCII.GetBytes("/q\0\0,ffff\0\0\0").Concat(new[] { 0.5f, 1, 2, 3 }.SelectMany(f => BitConverter.GetBytes(f).Reverse())).ToArray();
        using (UdpClient peer = new UdpClient())
          peer.Send(packet, packet.Length, new IPEndPoint(IPAddress.Loopback, port));
        Thread.Sleep(200);
        h.Run("solve 1 1");
      }
      finally
      {
        CultureInfo.DefaultThreadCurrentCulture = null;
      }
      Assert.Equal(new object[] { "/q", "0.5,1,2,3" }, h.Output("l.Data"));
      // Deleted before any traffic, a listener frees its port.
      port = FreePort();
      h = Definition.Run("add l OSC Listener", "set l.Port " + port, "solve");
      h.Document.RemoveObject(h["l"], false);
      using (UdpClient again = new UdpClient(new IPEndPoint(IPAddress.Any, port))) { }
    }

    [Fact]
    public void KeyValueSearch()
    {
      Host h = Osc();
      h.Run("add kv Key/Value Search");
      h.Run("wire l.Data kv.A");
      h.Run("set kv.S /2/PANEL;/4/Int");
      h.Run("solve");
      Assert.Equal(new object[] { "hi", "7" }, h.Output("kv.V"));
      h.Run("set kv.C true");
      h.Run("set kv.R false");
      h.Run("solve");
      Assert.Equal(new object[] { "7" }, h.Output("kv.V"));
    }

    [Fact]
    public void JsonParser()
    {
      int port = FreePort();
      using (HttpListener server = new HttpListener())
      {
        server.Prefixes.Add("http://127.0.0.1:" + port + "/");
        server.Start();
        ThreadPool.QueueUserWorkItem(_ =>
        {
          HttpListenerContext c = server.GetContext();
          byte[] feed = Encoding.UTF8.GetBytes("[{\"body\":\"hello\",\"lat\":\"51.5\",\"longitude\":\"-0.12\",\"sent_at\":\"2026-12-14\"}," +
            "{\"body\":\"bye\",\"lat\":\"48.8\",\"longitude\":\"2.35\",\"sent_at\":\"2026-12-15\"}]");
          c.Response.OutputStream.Write(feed, 0, feed.Length);
          c.Response.Close();
        });
        Host h = Definition.Run("add j JSON Parser", "set j.U http://127.0.0.1:" + port + "/feed.json", "solve");
        Assert.Equal(new object[] { "hello", "bye" }, h.Output("j.Body"));
        Assert.Equal(new object[] { "51.5", "48.8" }, h.Output("j.Latitude"));
        Assert.Equal(new object[] { "-0.12", "2.35" }, h.Output("j.Longitude"));
        Assert.Equal(new object[] { "2026-12-14", "2026-12-15" }, h.Output("j.TimeStamp"));
      }
    }
  }
}
