using System;
using System.Runtime.InteropServices;

namespace C_talvino_media
{
    /// <summary>
    /// A complex number in the layout the FFT buffers use.
    /// </summary>
    public struct mkl_double_complex
    {
        public double real;
        public double imag;
    }

    /// <summary>
    /// The plan of a transform: its dimensions.
    /// </summary>
    public struct DFTI_DESCRIPTOR
    {
        public int rx;
        public int ry;
    }

    public partial class CFFT
    {
        /// <summary>
        /// Frees the buffer and the descriptor; safe to call more than once.
        /// </summary>
        public unsafe void Clear()
        {
            if (m_cdata != null) Marshal.FreeHGlobal((IntPtr)m_cdata);
            if (m_desc != null) Marshal.FreeHGlobal((IntPtr)m_desc);
            m_cdata = null;
            m_desc = null;
            m_bsize = 0;
        }
    }

    public partial class CFFT2D
    {
        /// <summary>
        /// Frees the buffer and the descriptor; safe to call more than once.
        /// </summary>
        public unsafe void Clear()
        {
            if (m_cdata != null) Marshal.FreeHGlobal((IntPtr)m_cdata);
            if (m_desc != null) Marshal.FreeHGlobal((IntPtr)m_desc);
            m_cdata = null;
            m_desc = null;
            m_rx = 0;
            m_ry = 0;
            m_bsize = 0;
        }
    }
}
