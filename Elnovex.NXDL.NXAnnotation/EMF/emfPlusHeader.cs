/*
 * Holds an EMF+ header record and splits its packed fields: Version carries a 20-bit signature
 * above a 12-bit graphics version, and bit 0 of EmfPlusFlags gives IsVideoDisplay.
 */
using System;

namespace Elnovex.NXDL.NXAnnotation.EMF
{
    internal struct emfPlusHeader
    {
        public ushort Type;
        public ushort Flags;
        public uint RecordSize;
        public uint DataSize;
        public uint Version;
        public uint EmfPlusFlags;
        public uint LogicalDpiX;
        public uint LogicalDpiY;

        public static int Index_EmfPlusFlags = 20;
        public static int Index_LogicalDpiX = 24;
        public static int Index_LogicalDpiY = 28;

        public uint MetafileSignature
        {
            // For example, Version 0x12345678 gives signature 0x12345 and graphics version 0x678.
            get { return (Version & 0xFFFFF000) >> 12; }
        }

        public GraphicsVersion GraphicsVersion
        {
            get
            {
                return (GraphicsVersion)(Version & 0x00000FFF);
            }
        }

        public bool IsVideoDisplay
        {
            get
            {
                return (EmfPlusFlags & 0x00000001u) != 0;
            }
        }
    }

}
