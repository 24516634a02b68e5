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
        /// Prepares a transform of _size points (a power of two).
        /// </summary>
        public unsafe void Init(int _size)
        {
            Clear();
            m_cdata = (mkl_double_complex*)Marshal.AllocHGlobal(_size * sizeof(mkl_double_complex));
            m_desc = (DFTI_DESCRIPTOR*)Marshal.AllocHGlobal(sizeof(DFTI_DESCRIPTOR));
            m_desc->rx = _size;
            m_desc->ry = 1;
            m_bsize = _size;
        }

        /// <summary>
        /// The unscaled forward transform X[k] = sum x[n] e^(-2 pi i k n / N), in place.
        /// </summary>
        public unsafe void Forward(double[] _re, double[] _im)
        {
            int n = m_bsize;
            mkl_double_complex* c = m_cdata;
            // Bit-reversed order, then butterflies of growing length.
            for (int i = 0, j = 0; i < n; i++)
            {
                c[j].real = _re[i];
                c[j].imag = _im[i];
                int bit = n >> 1;
                for (; bit > 0 && (j & bit) != 0; bit >>= 1) j ^= bit;
                j |= bit;
            }
            for (int len = 2; len <= n; len <<= 1)
            {
                double a = -2 * Math.PI / len;
                for (int i = 0; i < n; i += len)
                {
                    for (int k = 0; k < len / 2; k++)
                    {
                        double wr = Math.Cos(a * k), wi = Math.Sin(a * k);
                        mkl_double_complex u = c[i + k], v = c[i + k + len / 2];
                        double tr = v.real * wr - v.imag * wi, ti = v.real * wi + v.imag * wr;
                        c[i + k].real = u.real + tr;
                        c[i + k].imag = u.imag + ti;
                        c[i + k + len / 2].real = u.real - tr;
                        c[i + k + len / 2].imag = u.imag - ti;
                    }
                }
            }
            for (int i = 0; i < n; i++)
            {
                _re[i] = c[i].real;
                _im[i] = c[i].imag;
            }
        }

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
