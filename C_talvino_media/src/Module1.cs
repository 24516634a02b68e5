internal partial class Module1
{
	internal static unsafe void DestroyJanitor(TELBETEC_COMMON.Janitor* c)
	{
	}

	internal static unsafe void ResizeMotionBuffers(C_video_manager* c, int _rx, int _ry)
	{
		MotionBuffersResize((C_motionbuffers*)c, _rx, _ry);
	}

	internal static void InitReciprocalLn2First()
	{
		// 1/ln 2 is about 1.4427; multiplying a natural logarithm by it gives a base-2 logarithm.
		reciprocalLn2First = 1 / System.Math.Log(2);
	}

	internal static unsafe double NoteToFrequency(C_soundin_manager* c, double _nt)
	{
		// Equal-tempered pitch with note 13 fixed at 55 Hz, doubling every 12 notes; for example,
		// note 25 gives 2^1 × 55 = 110 Hz.
		return System.Math.Pow(2, (_nt - 13) / 12) * 55;
	}

	internal static unsafe void SetSample(C_soundout_buffer* c, int _i, double _ls, double _rs)
	{
		// Scales each channel by 32767 and truncates toward zero, so 1.0 becomes 32767 and 0.5
		// becomes 16383.
		SetSampleRaw(c, _i, (short)(int)(_ls * short.MaxValue), (short)(int)(_rs * short.MaxValue));
	}

	internal static void InitReciprocalLn2Second()
	{
		reciprocalLn2Second = 1 / System.Math.Log(2);
	}

	internal static void InitReciprocalLn2Third()
	{
		reciprocalLn2Third = 1 / System.Math.Log(2);
	}
}
