/*
 * Holds the unmanaged state for a one-dimensional FFT: a pointer to MKL double-complex data, a
 * DFTI descriptor pointer and a size, all starting null or zero, with Clear called from both the
 * finalizer and Dispose.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace C_talvino_media
{
    public partial class CFFT : IDisposable
    {
        public int m_bsize;
        public unsafe mkl_double_complex* m_cdata;
        public unsafe DFTI_DESCRIPTOR* m_desc;

        public unsafe CFFT()
        {
            m_cdata = null;
            m_desc = null;
            m_bsize = 0;
        }

        ~CFFT()
        {
            Clear();
        }

        [HandleProcessCorruptedStateExceptions]
        protected unsafe virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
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
            // Clear has already run through Dispose(true), so this stops the finalizer from
            // calling it a second time.
            GC.SuppressFinalize(this);
        }
    }
}
