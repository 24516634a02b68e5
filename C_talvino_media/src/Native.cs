using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using MediaDevices;

namespace TELBETEC_COMMON
{
	/// <summary>
	/// Clean-up record of the native library; it holds nothing.
	/// </summary>
	internal struct Janitor
	{
	}
}

/// <summary>
/// Motion-detection buffers at the processed resolution rx by ry; the intensity history lives
/// in the manager's state.
/// </summary>
internal struct C_motionbuffers
{
	public int rx;
	public int ry;
}

/// <summary>
/// Per-VideoIN native state. It starts with its motion buffers, so a pointer to it is also a
/// pointer to them.
/// </summary>
internal struct C_video_manager
{
	public C_motionbuffers motion;
	public IntPtr state;
}

internal struct C_soundin_manager
{
}

/// <summary>
/// Interleaved 16-bit stereo samples: frame i is data[2i] (left) and data[2i+1] (right).
/// </summary>
internal unsafe struct C_soundout_buffer
{
	public short* data;
	public int frames;
}

/// <summary>
/// A playing source with its clock, the frame last taken, and the intensity of that frame at
/// the processed resolution (the motion history).
/// </summary>
internal class C_video_state
{
	public VideoSource Source;
	public readonly Stopwatch Clock = new Stopwatch();
	public int LastFrame = -1;
	public double[,] PreviousV;

	public void Start(VideoSource source)
	{
		Source = source;
		LastFrame = -1;
		PreviousV = null;
		Clock.Reset();
		Clock.Start();
	}

	/// <summary>
	/// The frame that the clock has reached, looping over the source.
	/// </summary>
	public int CurrentFrame
	{
		get
		{
			int total = 0;
			for (int i = 0; i < Source.FrameCount; i++) total += Source.FrameDuration(i);
			long t = Clock.ElapsedMilliseconds % Math.Max(1, total);
			for (int i = 0; i < Source.FrameCount; i++)
			{
				t -= Source.FrameDuration(i);
				if (t < 0) return i;
			}
			return 0;
		}
	}
}

internal partial class Module1
{
	internal static double reciprocalLn2First;
	internal static double reciprocalLn2Second;
	internal static double reciprocalLn2Third;

	static Module1()
	{
		InitReciprocalLn2First();
		InitReciprocalLn2Second();
		InitReciprocalLn2Third();
	}

	internal static unsafe void* @new(ulong size)
	{
		IntPtr p = Marshal.AllocHGlobal((IntPtr)(long)size);
		byte* b = (byte*)p;
		for (ulong i = 0; i < size; i++) b[i] = 0;
		return p.ToPointer();
	}

	internal static unsafe void delete(void* p)
	{
		if (p != null) Marshal.FreeHGlobal((IntPtr)p);
	}

	/// <summary>
	/// Constructs a video manager in place.
	/// </summary>
	internal static unsafe C_video_manager* ConstructVideoManager(C_video_manager* c)
	{
		c->motion.rx = 0;
		c->motion.ry = 0;
		c->state = GCHandle.ToIntPtr(GCHandle.Alloc(new C_video_state()));
		return c;
	}

	/// <summary>
	/// Destroys a video manager: stops its source and frees its state.
	/// </summary>
	internal static unsafe void DestroyVideoManager(C_video_manager* c)
	{
		if (c->state == IntPtr.Zero) return;
		StopVideo(c);
		GCHandle.FromIntPtr(c->state).Free();
		c->state = IntPtr.Zero;
	}

	internal static unsafe C_video_state VideoState(C_video_manager* c)
	{
		return c->state == IntPtr.Zero ? null : (C_video_state)GCHandle.FromIntPtr(c->state).Target;
	}

	/// <summary>
	/// Sets the processed resolution (0 means the source's own size); a new size drops the
	/// motion history.
	/// </summary>
	internal static unsafe void MotionBuffersResize(C_motionbuffers* c, int _rx, int _ry)
	{
		if (c->rx == _rx && c->ry == _ry) return;
		c->rx = _rx;
		c->ry = _ry;
		C_video_state state = VideoState((C_video_manager*)c);
		if (state != null) state.PreviousV = null;
	}

	/// <summary>
	/// Starts camera camId at the processed resolution; false when there is no such camera.
	/// </summary>
	internal static unsafe bool StartCamera(C_video_manager* c, int _rx, int _ry, int _camid)
	{
		VideoSource source = VideoSource.OpenCamera(_camid);
		if (source == null) return false;
		VideoState(c).Start(source);
		MotionBuffersResize(&c->motion, _rx, _ry);
		return true;
	}

	/// <summary>
	/// Starts a picture or video file; false when it cannot be read.
	/// </summary>
	internal static unsafe bool StartFile(C_video_manager* c, string _path)
	{
		VideoSource source = VideoSource.OpenFile(_path);
		if (source == null) return false;
		VideoState(c).Start(source);
		return true;
	}

	/// <summary>
	/// Stops the camera or file.
	/// </summary>
	internal static unsafe void StopVideo(C_video_manager* c)
	{
		C_video_state state = VideoState(c);
		if (state == null) return;
		state.Source = null;
		state.Clock.Reset();
	}

	internal static unsafe void SetSampleRaw(C_soundout_buffer* c, int _i, short _l, short _r)
	{
		c->data[2 * _i] = _l;
		c->data[2 * _i + 1] = _r;
	}
}
