/*
 * Bridges a native video manager to managed pixel grids. The constructor allocates and builds a
 * C_video_manager through Module1. Resizing, camera start and stop forward to it only while its
 * pointer is non-null. ReleaseVideoManager, reached from Dispose, destroys the manager and resets
 * the managed state. Frames are exposed as a byte[,,] indexed row, column, channel, and as a
 * VideoPixel grid whose cells link to their neighbours and carry normalised coordinates.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace C_talvino_media
{
    public partial class VideoIN : IDisposable
    {
        public VideoPixel[,] Pixels;
        public static List<VideoCaptureDevice> CaptureDevices = new List<VideoCaptureDevice>();
        /// <summary>
        /// Built during type initialisation, so a native video manager is constructed as soon as
        /// the class is first used.
        /// </summary>
        public static VideoIN TheVideoIN = new VideoIN();
        private int _ResX;
        private int _ResY;
        private byte[,,] _RawPixels;
        private bool _RawPixelsNeedUpdate;
        private unsafe C_video_manager* TheVideoMan;

        public unsafe VideoIN()
        {
            _ResX = 0;
            _ResY = 0;
            Pixels = null;
            _RawPixels = null;
            _RawPixelsNeedUpdate = true;
            // Raw native memory is allocated first, and ConstructVideoManager then initialises the
            // object in place. If the allocation returns null, TheVideoMan stays null and every
            // later call becomes a no-op or returns false.
            C_video_manager* memory = (C_video_manager*)Module1.@new((ulong)sizeof(C_video_manager));
            bool constructed = false;
            try
            {
                TheVideoMan = memory != null ? Module1.ConstructVideoManager(memory) : null;
                constructed = true;
            }
            finally
            {
                // Reached only if ConstructVideoManager threw. The raw block is freed here so it
                // does not leak. On success, the block is owned by TheVideoMan.
                if ( !constructed )
                {
                    Module1.delete(memory);
                }
            }
        }

        private unsafe void ReleaseVideoManager()
        {
            if ( TheVideoMan != null )
            {
                // The native teardown runs on the object before its memory is freed.
                Module1.DestroyVideoManager(TheVideoMan);
                Module1.delete(TheVideoMan);
            }
            // Nulling the pointer makes a second call skip the native release.
            TheVideoMan = null;
            _ResX = 0;
            _ResY = 0;
            Pixels = null;
            _RawPixels = null;
            _RawPixelsNeedUpdate = true;
        }

        public unsafe void SetResolution(int _rx, int _ry)
        {
            if ( TheVideoMan != null )
            {
                // Only the native buffers are resized here; Pixels and _RawPixels keep their
                // current dimensions.
                Module1.MotionBuffersResize((C_motionbuffers*)TheVideoMan, _rx, _ry);
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool StartCamera(int ResolutionX, int ResolutionY)
        {
            if ( TheVideoMan == null )
            {
                return false;
            }
            else
            {
                // Without a device, camera id 0 is passed.
                return Module1.StartCamera(TheVideoMan, ResolutionX, ResolutionY, 0);
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool StartCamera(VideoCaptureDevice _device, int ResolutionX, int ResolutionY)
        {
            if ( TheVideoMan == null )
            {
                return false;
            }
            else
            {
                // A null _device throws NullReferenceException here, because its CamId is read.
                return Module1.StartCamera(TheVideoMan, ResolutionX, ResolutionY, _device.CamId);
            }
        }

        public unsafe void Stop()
        {
            if ( TheVideoMan != null )
            {
                Module1.StopVideo(TheVideoMan);
            }
        }

        public int ResX
        {
            get { return _ResX; }
        }

        public int ResY
        {
            get { return _ResY; }
        }

        public byte[,,] RawPixels
        {
            get
            {
                UpdateRawPixels();
                return _RawPixels;
            }
        }

        private void SetVideoDataRawResolution(int _rawx, int _rawy)
        {
            // GetLength(0) is rows (_rawy) and GetLength(1) is columns (_rawx). The array is
            // replaced only when either dimension differs, so an unchanged size keeps the existing
            // array and its contents.
            if ( _RawPixels == null || _RawPixels.GetLength(1) != _rawx || _RawPixels.GetLength(0) != _rawy )
            {
                if ( _RawPixels != null )
                {
                    _RawPixels = null;
                }
                _RawPixels = new byte[_rawy, _rawx, 3];
                for ( int i = 0; i < _rawy; i++ )
                {
                    for ( int j = 0; j < _rawx; j++ )
                    {
                        _RawPixels[i, j, 0] = 0;
                        _RawPixels[i, j, 1] = 0;
                        _RawPixels[i, j, 2] = 0;
                    }
                }
            }
        }

        private void SetVideoDataResolution(int _rx, int _ry)
        {
            // When the resolution is unchanged, the existing grid and its links are kept.
            if ( _rx != _ResX || _ry != _ResY )
            {
                _ResX = _rx;
                _ResY = _ry;
                if ( Pixels != null )
                {
                    Pixels = null;
                }
                Pixels = new VideoPixel[_ry, _rx];
                for ( int i = 0; i < _ResY; i++ )
                {
                    for ( int j = 0; j < _ResX; j++ )
                    {
                        Pixels[i, j] = new VideoPixel();
                    }
                }
                // The step is 1/resolution, so coordinates run from 0 up to but not including 1.
                // For example, ResX = 4 gives nx values 0, 0.25, 0.5 and 0.75.
                double _xconv = 1.0 / _ResX;
                double _yconv = 1.0 / _ResY;
                for ( int i = 0; i < _ResY; i++ )
                {
                    double _ny = i * _yconv;
                    for ( int j = 0; j < _ResX; j++ )
                    {
                        // Links point to the cell at j-1 for left and j+1 for right, to row i-1
                        // for down and to row i+1 for up. Cells on the grid edge leave the outward
                        // link unset.
                        if ( j != 0 )
                        {
                            Pixels[i, j].left = Pixels[i, j - 1];
                        }
                        if ( i != 0 )
                        {
                            Pixels[i, j].down = Pixels[i - 1, j];
                        }
                        if ( j != _ResX - 1 )
                        {
                            Pixels[i, j].right = Pixels[i, j + 1];
                        }
                        if ( i != _ResY - 1 )
                        {
                            Pixels[i, j].up = Pixels[i + 1, j];
                        }
                        Pixels[i, j].nx = j * _xconv;
                        Pixels[i, j].ny = _ny;
                    }
                }
            }
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if ( disposing )
            {
                // With disposing false nothing is released. Since the class has no finalizer, the
                // native manager is freed only through Dispose().
                ReleaseVideoManager();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
