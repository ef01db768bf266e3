using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;

namespace Elnovex.NXDL.NXVideo
{
    /// <summary>
    /// XKLVTokenizer is a class that tokenizes a KLV Packet
    /// into constituent KLV tokens. 
    /// This tokenizer can:
    ///	a. Tell whether the packet is valid.
    ///	b. Separate KLV tokens even if the packet is corrupted.
    ///	c. Verify the checksum of the packet.
    ///	d. Give number of KLV tokens in the packet.
    ///	   Individual component tokens in a series can now be retrieved separately.
    ///    e.g. "KLV, TLV[KLV, KLV, KLV, ...]" will give 2.
    ///	e. Give number of TLV tokens in the packet.
    ///	f. Give number of KLV tokens in a series in the packet.
    ///	g. Give next KLV token.
    ///
    /// </summary>
    public unsafe class XKLVTokenizer : IDisposable
    {
        private XDL.VD.XKLVTokenizer* m_pNativeTokenizer;
        private Int32 m_nPacketPos;
        /// <summary>
        /// Pins the packet the native tokenizer reads from. The native side holds the raw address,
        /// so this handle must stay allocated while tokens are read.
        /// </summary>
        private GCHandle gchData;

        /// <summary>
        /// Default constructor
        /// </summary>
        public XKLVTokenizer()
        {
            // Raw native storage of 32 bytes. The same size is passed to delete below, so both
            // numbers must change together.
            XDL.VD.XKLVTokenizer* pMemory = (XDL.VD.XKLVTokenizer*)Module1.@new(32);
            XDL.VD.XKLVTokenizer* pTokenizer = null;
            // Stays false only if Construct throws. The finally block then frees the raw memory,
            // so a failed construction leaks nothing.
            Boolean bConstructed = false;
            try
            {
                if (null != pMemory)
                {
                    // Passes 16 to the native constructor, which matches the universal key size
                    // named in the SetPacket docs.
                    pTokenizer = XDL.VD.XKLVTokenizer.Construct(pMemory, 16);
                }
                bConstructed = true;
            }
            finally
            {
                if (!bConstructed)
                    Module1.delete(pMemory, 32);
            }

            // If new returned null, this pointer stays null and later calls hand null to the
            // native tokenizer.
            m_pNativeTokenizer = pTokenizer;
            m_nPacketPos = 0;
        }
        /// <summary>
        /// Destructor
        /// </summary>
        ~XKLVTokenizer()
        {
            Dispose(false);
        }

        /// <summary>
        /// Can be called more than once: the pointer is cleared after deletion, so a second call
        /// does nothing.
        /// </summary>
        private void DisposeNative()
        {
            XDL.VD.XKLVTokenizer* pTokenizer = m_pNativeTokenizer;
            if (null != pTokenizer)
            {
                XDL.VD.XKLVTokenizer.DeletingDestructor(pTokenizer, 1u);
                m_pNativeTokenizer = null;
            }
            if (gchData.IsAllocated)
                gchData.Free();
            // Keeps the object reachable until the native destructor has returned, so the
            // finalizer cannot run while native code is still inside.
            GC.KeepAlive(this);
        }


        /// <summary>
        /// Specify a UASDatalink KLV packet and the size of its keys
        ///
        /// <para>The packet must be kept alive while reading values out of it.</para>
        /// </summary>
        /// <param name="packet">A UASDatalink KLV packet
        /// The KLVs should conform to the composn described in XKLVTokenizer</param>
        /// <param name="keySize">Specifies whether a universal key (16 bytes) or a local key(2 bytes) is used in the UASDatalink packet</param>
        /// <returns> True upon success</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean SetPacket(Byte[] packet, Int32 keySize)
        {
            Boolean bSuccess = false;

            if (null != packet)
            {
                Int32 nSize = packet.Length;
                // The key size must be positive and smaller than the packet. For example, a
                // 20-byte packet accepts key sizes from 1 to 19. Invalid input leaves the current
                // pin untouched.
                if (nSize > 0 && keySize > 0 && keySize < nSize)
                {
                    // Only one packet is pinned at a time, so the previous pin is released before
                    // the new array is pinned.
                    if (gchData.IsAllocated)
						gchData.Free();

                    unsafe

                    {
                        // Pinned so the GC cannot move the array while native code keeps its
                        // address after this call returns.
                        gchData = GCHandle.Alloc(packet, GCHandleType.Pinned);

                        Byte* pData = (Byte*)Marshal.UnsafeAddrOfPinnedArrayElement(packet, 0).ToPointer();


                        bSuccess = XDL.VD.XKLVTokenizer.SetPacket(m_pNativeTokenizer, pData, packet.Length, keySize, false);

                        // A rejected packet is unpinned at once, so only accepted packets stay
                        // held.
                        if (!bSuccess)
                            gchData.Free();
                    }
                }
            }

            GC.KeepAlive(this);
            return bSuccess;
        }



        /// <summary>
        /// Specify a UASDatalink KLV packet 
        ///
        /// <para>The packet must be kept alive while reading values out of it.</para>
        /// </summary>
        /// <param name="packet">A UASDatalink KLV packet
        /// The KLVs should conform to the composition described in XKLVTokenizer</param>
        /// <returns>True upon success</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool SetPacket(Byte[] packet)
        {
            Boolean bSuccess = false;
            // Null or empty arrays are rejected without touching the current pin.
            if (null != packet && packet.Length > 0)
            {
                if (gchData.IsAllocated)
					gchData.Free();

                unsafe

                {
                    gchData = GCHandle.Alloc(packet, GCHandleType.Pinned);

                    Byte* pData = (Byte*)Marshal.UnsafeAddrOfPinnedArrayElement(packet, 0).ToPointer();

                    bSuccess = XDL.VD.XKLVTokenizer.SetPacket(m_pNativeTokenizer, pData, packet.Length, false);


                    // Same as the other overload: a failed packet does not stay pinned.
                    if (!bSuccess)
                        gchData.Free();
                }
            }


            GC.KeepAlive(this);
            return bSuccess;
        }

        /// <summary>
        /// Checks if the packet passed using the above function
        /// has any Metadata KLV tokens
        /// </summary>
        /// <returns>Returns 1 if any Metadat KLVs exist</returns>
        public int GetNumberOfKLVTokens()
        {
            // Returns 0 or 1, not a count: any nonzero native result is reported as 1. If no
            // packet is pinned, native code is not queried and the result is 0.
            int nResult = 0;
            if (gchData.IsAllocated && XDL.VD.XKLVTokenizer.GetNumberOfKLVTokens(m_pNativeTokenizer) != 0)
                nResult = 1;

            GC.KeepAlive(this);
            return (nResult);
        }

        /// <summary>
        /// Checks to find out if the packet has any more
        /// tokens to tokenize
        /// </summary>
        /// <returns>Returns true if tokens to tokenize exist</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean HasNextToken()
        {
            Boolean bHas = false;
            // Native code is queried only while a packet is pinned. Otherwise the result is false.
            if (gchData.IsAllocated && XDL.VD.XKLVTokenizer.HasNextToken(m_pNativeTokenizer))
                bHas = true;

            GC.KeepAlive(this);
            return (bHas);
        }

        /// <summary>
        /// Checks if the packet passed has any TLV tokens
        /// </summary>
        /// <returns>Returns 1 if any TLV tokens exist</returns>
        public int GetNumberOfTLVTokens()
        {
            int nResult = 0;
            // Also a presence flag (0 or 1), guarded by the pin like the other queries.
            if (gchData.IsAllocated && XDL.VD.XKLVTokenizer.GetNumberOfTLVTokens(m_pNativeTokenizer) != 0)
                nResult = 1;

            GC.KeepAlive(this);
            return (nResult);
        }

        /// <summary>
        /// Checks if the packet passed has any KLV tokens in a series
        /// </summary>
        /// <returns>Returns 1 if any series tokens exist</returns>
        public int GetNumberOfSeriesTokens()
        {
            int nResult = 0;
            if (gchData.IsAllocated && XDL.VD.XKLVTokenizer.GetNumberOfSeriesTokens(m_pNativeTokenizer) != 0)
                nResult = 1;

            GC.KeepAlive(this);
            return (nResult);
        }
        


        /// <summary>
        /// Called by the destructor
        /// </summary>
        /// <param name="bDestructor">true:destuctor called, false:otherwise</param>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] Boolean bDestructor) 
        {
            // Both branches release the same native tokenizer, whether called from the finalizer
            // or from Dispose.
            if (bDestructor)
            {
				DisposeNative();
			}
            else
            {
				DisposeNative();
			}
		}

        /// <summary>
        /// Frees memory
        /// </summary>
        public void Dispose() {
            Dispose(true);
            // Suppressed only after the native object is released, so the finalizer does not run
            // the release a second time.
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }
}
