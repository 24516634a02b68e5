/*
 * Holds the unmanaged state for a two-dimensional FFT: a pointer to MKL double-complex data, a
 * DFTI descriptor pointer, the two dimensions m_rx and m_ry, and a size. Every field starts null
 * or zero, and Clear is reached from both the finalizer and Dispose.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace C_talvino_media
{
    public partial class CFFT2D : IDisposable
    {
        public int m_rx;
        public int m_ry;
        public int m_bsize;
        public unsafe mkl_double_complex* m_cdata;
        public unsafe DFTI_DESCRIPTOR* m_desc;

        public unsafe CFFT2D()
        {
            m_cdata = null;
            m_desc = null;
            m_rx = 0;
            m_ry = 0;
            m_bsize = 0;
        }

        ~CFFT2D()
        {
            Clear();
        }

        [HandleProcessCorruptedStateExceptions]
        protected unsafe virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Both branches call Clear, so an explicit Dispose and a finalizer run take the same
            // path.
            if ( disposing )
            {
                Clear();
            }
            else
            {
                Clear();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
