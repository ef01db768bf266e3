/*
 * Converts raw little-endian byte buffers into integers, floats and record structures such as
 * points, rectangles, transforms, colors, fonts, polylines and bit-block transfers. The composite
 * readers call the primitive readers at fixed byte offsets, so each structure's layout is written
 * out as a list of offsets. Most readers check the buffer length first and return zero or a
 * default-constructed value instead of throwing when the buffer is null or too short. The polyline
 * readers also check their stored counts against the bytes left before allocating arrays. There is
 * no shared state, so the static methods can be called in any order.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Elnovex.NXDL.NXAnnotation.EMF
{
    /// <summary>
    /// Stateless helpers that each take a buffer and a start offset and read, or in one case write,
    /// a fixed layout from there.
    /// </summary>
    static class BitConverterWithLimitCheck
    {
        /// <summary>
        /// Combines two bytes low byte first: bytes 0x34, 0x12 give 0x34 + 0x12 * 0x100 = 0x1234,
        /// while bytes 0xFF, 0xFF give 65535, which the cast to Int16 wraps to -1 in the default
        /// unchecked context.
        /// </summary>
        public static System.Int16 ToInt16(byte[] data, int startOffset)
        {
            return (Int16)(data[startOffset + 0] + data[1 + startOffset] * 0x100);
        }

        /// <summary>
        /// Uses the same low-byte-first composition without the sign, so bytes 0xFF, 0xFF give
        /// 65535.
        /// </summary>
        public static System.UInt16 ToUInt16(byte[] data, int startOffset)
        {
            return (ushort)(data[startOffset + 0] + data[1 + startOffset] * 0x100);
        }

        public static System.Int32 ToInt32(byte[] data, int startOffset)
        {
            // Needs four readable bytes from startOffset; a null or short buffer yields 0, which
            // callers cannot tell apart from a stored zero.
            if (data == null || data.Length < startOffset + 4)
                return 0;

            // Builds the value little-endian whatever the machine's byte order; a top byte of 0x80
            // or more pushes the int sum past its range and it wraps negative, so bytes 00 00 00
            // 80 give -2147483648.
            return data[startOffset + 0] + data[1 + startOffset] * 0x100 + data[2 + startOffset] * 0x10000 + data[3 + startOffset] * 0x1000000;
        }

        public static System.UInt32 ToUInt32(byte[] data, int startOffset)
        {
            if (data == null || data.Length < startOffset + 4)
                return 0;

            // Unlike ToInt32, this method and ToSingle defer to System.BitConverter, which reads
            // in the machine's byte order.
            return System.BitConverter.ToUInt32(data, startOffset);
        }

        public static float ToSingle(byte[] data, int startOffset)
        {
            if (data == null || data.Length < startOffset + 4)
                return 0f;

            return System.BitConverter.ToSingle(data, startOffset);
        }

        /// <summary>
        /// Writes value into four bytes at startOffset and reports whether it did; on a null or
        /// short buffer it returns false and leaves data untouched.
        /// </summary>
        public static bool SetBytesFromUInt32(byte[] data, int startOffset, uint value)
        {
            if (data == null || data.Length < (startOffset + 4))
                return false;

            // GetBytes yields the machine's byte order, which matches the BitConverter-based
            // readers above.
            byte[] sourceData = System.BitConverter.GetBytes(value);

            for (int i = 0; i < 4; i++)
            {
                data[startOffset + i] = sourceData[i];
            }
            return true;
        }

        /// <summary>
        /// Reads two consecutive 16-bit signed coordinates, X then Y, four bytes in all.
        /// </summary>
        public static tagPOINTS MsbByteArrayToPOINTS(byte[] data, int startOffset)
        {
            tagPOINTS poi = new tagPOINTS();


            // On a null or short buffer the caller gets the default-constructed point rather than
            // an exception.
            if (data == null || data.Length < (startOffset + 4))
                return poi;

            poi.X = System.BitConverter.ToInt16(data, startOffset);
            poi.Y = System.BitConverter.ToInt16(data, startOffset + 2);

            return poi;
        }

        /// <summary>
        /// Reads X then Y as 32-bit signed values, eight bytes in all; the SIZEL reader below uses
        /// the same layout for Width and Height.
        /// </summary>
        public static tagPOINTL MsbByteArrayToPOINTL(byte[] data, int startOffset)
        {
            tagPOINTL poiL = new tagPOINTL();

            if (data == null || data.Length < (startOffset + 8))
                return poiL;

            poiL.X = System.BitConverter.ToInt32(data, startOffset);
            poiL.Y = System.BitConverter.ToInt32(data, startOffset + 4);

            return poiL;
        }

        public static tagSIZEL MsbByteArrayToSIZEL(byte[] data, int startOffset)
        {
            tagSIZEL size = new tagSIZEL();

            if (data == null || data.Length < (startOffset + 8))
                return size;

            size.Width = System.BitConverter.ToInt32(data, startOffset);
            size.Height = System.BitConverter.ToInt32(data, startOffset + 4);

            return size;
        }

        /// <summary>
        /// Reads four 32-bit values in Left, Top, Right, Bottom order, sixteen bytes in all; the
        /// record parsers below use it for the Bounds field that opens each record.
        /// </summary>
        public static tagRECTL MsbByteArrayToRECTL(byte[] data, int startOffset)
        {
            tagRECTL rectL = new tagRECTL();

            if (data == null || data.Length < (startOffset + 16))
                return rectL;

            rectL.Left = System.BitConverter.ToInt32(data, startOffset);
            rectL.Top = System.BitConverter.ToInt32(data, startOffset + 4);
            rectL.Right = System.BitConverter.ToInt32(data, startOffset + 8);
            rectL.Bottom = System.BitConverter.ToInt32(data, startOffset + 12);

            return rectL;
        }

        /// <summary>
        /// Has the same sixteen-byte footprint as the RECTL reader, but reads floats in X, Y,
        /// Width, Height order.
        /// </summary>
        public static emfRECTF MsbByteArrayToRECTF(byte[] data, int startOffset)
        {
            emfRECTF rectF = new emfRECTF();

            if (data == null || data.Length < (startOffset + 16))
                return rectF;

            rectF.X = System.BitConverter.ToSingle(data, startOffset);
            rectF.Y = System.BitConverter.ToSingle(data, startOffset + 4);
            rectF.Width = System.BitConverter.ToSingle(data, startOffset + 8);
            rectF.Height = System.BitConverter.ToSingle(data, startOffset + 12);

            return rectF;
        }

        /// <summary>
        /// Reads six floats, 24 bytes in all: the 2x2 matrix M11, M12, M21, M22 followed by the Dx,
        /// Dy translation.
        /// </summary>
        public static tagXFORM MsbByteArrayToXFORM(byte[] data, int startOffset)
        {
            tagXFORM transform = new tagXFORM();

            if (data == null || data.Length < (startOffset + 24))
                return transform;
            transform.M11 = System.BitConverter.ToSingle(data, startOffset);
            transform.M12 = System.BitConverter.ToSingle(data, startOffset + 4);
            transform.M21 = System.BitConverter.ToSingle(data, startOffset + 8);
            transform.M22 = System.BitConverter.ToSingle(data, startOffset + 12);
            transform.Dx = System.BitConverter.ToSingle(data, startOffset + 16);
            transform.Dy = System.BitConverter.ToSingle(data, startOffset + 20);

            return transform;
        }

        /// <summary>
        /// Takes the bytes in red, green, blue, reserved order.
        /// </summary>
        public static tagCOLOR MsbByteArrayToCOLOR(byte[] data, int startOffset)
        {
            tagCOLOR color = new tagCOLOR();

            if (data == null || data.Length < (startOffset + 4))
                return color;

            color.Red = data[startOffset];
            color.Green = data[startOffset + 1];
            color.Blue = data[startOffset + 2];
            color.Reserved = data[startOffset + 3];

            return color;
        }

        /// <summary>
        /// Uses the reverse of the COLOR reader's order, reserved first and red last, so the same
        /// four bytes yield swapped red and blue between the two readers.
        /// </summary>
        public static tagLOGPALENTRY MsbByteArrayToLOGPALENTRY(byte[] data, int startOffset)
        {
            tagLOGPALENTRY logPal = new tagLOGPALENTRY();

            if (data == null || data.Length < (startOffset + 4))
                return logPal;

            logPal.Reserved = data[startOffset];
            logPal.Blue = data[startOffset + 1];
            logPal.Green = data[startOffset + 2];
            logPal.Red = data[startOffset + 3];

            return logPal;
        }

        /// <summary>
        /// Reads twelve bytes: a 32-bit style, a four-byte color read by MsbByteArrayToCOLOR at +4,
        /// and a 32-bit hatch at +8.
        /// </summary>
        public static tagLOGBRUSH MsbByteArrayToLOGBRUSH(byte[] data, int startOffset)
        {
            tagLOGBRUSH logBrush = new tagLOGBRUSH();

            if (data == null || data.Length < (startOffset + 12))
                return logBrush;

            logBrush.Style = System.BitConverter.ToUInt32(data, startOffset);
            logBrush.ColorRef = MsbByteArrayToCOLOR(data, startOffset + 4);
            logBrush.Hatch = System.BitConverter.ToUInt32(data, startOffset + 8);

            return logBrush;
        }

        public static tagLOGFONT MsbByteArrayToLogFont(byte[] data, int startOffset)
        {
            tagLOGFONT logFont = new tagLOGFONT();

            // Requires 92 bytes: five 32-bit fields (20 bytes), eight single-byte fields (8
            // bytes), then 32 two-byte characters for the face name (64 bytes).
            if (data == null || data.Length < (startOffset + 92))
                return logFont;

            logFont.Height = System.BitConverter.ToInt32(data, startOffset);
            logFont.Width = System.BitConverter.ToInt32(data, startOffset + 4);
            logFont.Escapement = System.BitConverter.ToInt32(data, startOffset + 8);
            logFont.Orientation = System.BitConverter.ToInt32(data, startOffset + 12);
            logFont.Weight = System.BitConverter.ToInt32(data, startOffset + 16);
            logFont.Italic = data[startOffset + 20];
            logFont.Underline = data[startOffset + 21];
            logFont.StrikeOut = data[startOffset + 22];
            logFont.CharSet = data[startOffset + 23];
            logFont.OutPrecision = data[startOffset + 24];
            logFont.ClipPrecision = data[startOffset + 25];
            logFont.Quality = data[startOffset + 26];
            logFont.PitchAndFamily = data[startOffset + 27];
            logFont.Facename = new char[32];
            for (int i = 0; i < 32; i++)
            {
                // Each char comes from a two-byte pair at +28, +30 and so on up to +90; the array
                // is always 32 long, and any terminating or padding characters are kept.
                logFont.Facename[i] = System.BitConverter.ToChar(data, startOffset + 28 + i * 2);
            }

            return logFont;
        }

        /// <summary>
        /// Expects a 16-byte bounds, a 32-bit point count at 16, then Count eight-byte points
        /// starting at 20.
        /// </summary>
        public static emrPOLYLINE MsbByteArrayToPOLYLINE(byte[] data, int startOffset)
        {
            emrPOLYLINE PolyCommon = new emrPOLYLINE();

            if (data == null || data.Length < (startOffset + 20))
                return PolyCommon;

            PolyCommon.Bounds = MsbByteArrayToRECTL(data, 0);
            PolyCommon.Count = ToUInt32(data, 16);
            // Checks the count against the bytes after the 20-byte header before allocating,
            // widened to long so a huge count cannot overflow the product. For a 44-byte buffer,
            // Count 3 needs 24 bytes and passes; Count 4 needs 32, so a default instance is
            // returned instead.
            if ((long)PolyCommon.Count * 8 > (long)data.Length - 20)
                return new emrPOLYLINE();
            PolyCommon.Points = new tagPOINTL[PolyCommon.Count];

            for (int i = 0; i < (long)PolyCommon.Count; i++)
            {
                PolyCommon.Points[i] = MsbByteArrayToPOINTL(data, 20 + i * 8);
            }

            return PolyCommon;
        }

        /// <summary>
        /// Follows the POLYLINE reader but reads four-byte points of two 16-bit values, so the
        /// check multiplies Count by 4.
        /// </summary>
        public static emrPOLYLINE16 MsbByteArrayToPOLYLINE16(byte[] data, int startOffset)
        {
            emrPOLYLINE16 Poly16 = new emrPOLYLINE16();

            if (data == null || data.Length < (startOffset + 20))
                return Poly16;

            Poly16.Bounds = MsbByteArrayToRECTL(data, 0);
            Poly16.Count = ToUInt32(data, 16);
            if ((long)Poly16.Count * 4 > (long)data.Length - 20)
                return new emrPOLYLINE16();
            Poly16.Points = new tagPOINTS[Poly16.Count];

            for (int i = 0; i < (long)Poly16.Count; i++)
            {
                Poly16.Points[i] = MsbByteArrayToPOINTS(data, 20 + i * 4);
            }

            return Poly16;
        }

        /// <summary>
        /// Expects a 16-byte bounds, a polygon count at 16 and a total point count at 20, then
        /// nPolys 32-bit per-polygon counts from 24, then cptl eight-byte points directly after
        /// them.
        /// </summary>
        public static emrPOLYPOLYLINE MsbByteArrayToPOLYPOLYLINE(byte[] data, int startOffset)
        {
            emrPOLYPOLYLINE PolyPolyCommon = new emrPOLYPOLYLINE();

            if (data == null || data.Length < (startOffset + 24))
                return PolyPolyCommon;
            PolyPolyCommon.Bounds = MsbByteArrayToRECTL(data, 0);
            PolyPolyCommon.nPolys = ToUInt32(data, 16);
            PolyPolyCommon.cptl = ToUInt32(data, 20);
            // Both arrays must fit after the 24-byte header. With nPolys 2 and cptl 5 that is 2*4
            // + 5*8 = 48 bytes, so data needs at least 72; otherwise a default instance is
            // returned.
            if ((long)PolyPolyCommon.nPolys * 4 + (long)PolyPolyCommon.cptl * 8 > (long)data.Length - 24)
                return new emrPOLYPOLYLINE();
            PolyPolyCommon.aPolyCounts = new uint[PolyPolyCommon.nPolys];
            for (int i = 0; i < (long)PolyPolyCommon.nPolys; i++)
            {
                PolyPolyCommon.aPolyCounts[i] = ToUInt32(data, 24 + i * 4);
            }
            PolyPolyCommon.aptl = new tagPOINTL[PolyPolyCommon.cptl];
            for (int i = 0; i < (long)PolyPolyCommon.cptl; i++)
            {
                // Points begin where the count array ends, at 24 + nPolys*4; for nPolys 2 the
                // first point is at 32 and the second at 40.
                PolyPolyCommon.aptl[i] = MsbByteArrayToPOINTL(data, 24 + (int)PolyPolyCommon.nPolys * 4 + i * 8);
            }

            return PolyPolyCommon;
        }

        /// <summary>
        /// Uses the same layout as the 32-bit reader, but each point is two 16-bit values (four
        /// bytes), so the check uses cpts*4.
        /// </summary>
        public static emrPOLYPOLYLINE16 MsbByteArrayToPOLYPOLYLINE16(byte[] data, int startOffset)
        {
            emrPOLYPOLYLINE16 PolyPolyCommon16 = new emrPOLYPOLYLINE16();

            if (data == null || data.Length < (startOffset + 24))
                return PolyPolyCommon16;
            PolyPolyCommon16.Bounds = MsbByteArrayToRECTL(data, 0);
            PolyPolyCommon16.nPolys = ToUInt32(data, 16);
            PolyPolyCommon16.cpts = ToUInt32(data, 20);
            if ((long)PolyPolyCommon16.nPolys * 4 + (long)PolyPolyCommon16.cpts * 4 > (long)data.Length - 24)
                return new emrPOLYPOLYLINE16();
            PolyPolyCommon16.aPolyCounts = new uint[PolyPolyCommon16.nPolys];
            for (int i = 0; i < (long)PolyPolyCommon16.nPolys; i++)
            {
                PolyPolyCommon16.aPolyCounts[i] = ToUInt32(data, 24 + i * 4);
            }
            PolyPolyCommon16.apts = new tagPOINTS[PolyPolyCommon16.cpts];
            for (int i = 0; i < (long)PolyPolyCommon16.cpts; i++)
            {
                PolyPolyCommon16.apts[i] = MsbByteArrayToPOINTS(data, 24 + (int)PolyPolyCommon16.nPolys * 4 + i * 4);
            }

            return PolyPolyCommon16;
        }

        public static emrBITBLT MsbByteArrayToBITBLT(byte[] data, int startOffset)
        {
            emrBITBLT bitblt = new emrBITBLT();

            // Reads a fixed 92-byte record: bounds, destination rectangle, raster operation,
            // source origin, a 24-byte transform at 44, a background color at 68, then usage and
            // the bitmap-info and bits offsets and sizes from 72 to 88.
            if (data == null || data.Length < (startOffset + 92))
                return bitblt;

            bitblt.Bounds = MsbByteArrayToRECTL(data, 0);
            bitblt.xDest = ToInt32(data, 16);
            bitblt.yDest = ToInt32(data, 20);
            bitblt.cxDest = ToInt32(data, 24);
            bitblt.cyDest = ToInt32(data, 28);
            bitblt.bitBltRasterOperation = ToUInt32(data, 32);
            bitblt.xSrc = ToInt32(data, 36);
            bitblt.ySrc = ToInt32(data, 40);
            // The transform fills bytes 44 to 67, so the color that follows starts at 68.
            bitblt.transform = MsbByteArrayToXFORM(data, 44);
            bitblt.bkColorSrc = MsbByteArrayToCOLOR(data, 68);
            bitblt.usageSrc = ToUInt32(data, 72);
            bitblt.offBmiSrc = ToUInt32(data, 76);
            bitblt.cbBmiSrc = ToUInt32(data, 80);
            bitblt.offBitsSrc = ToUInt32(data, 84);
            bitblt.cbBitsSrc = ToUInt32(data, 88);

            return bitblt;
        }

        public static tagBITMAPINFOHEADER MsbByteArrayToBITMAPINFOHEADER(byte[] data, int startOffset)
        {
            tagBITMAPINFOHEADER info = new tagBITMAPINFOHEADER();

            if (data == null || data.Length < (startOffset + 40))
                return info;

            // Reads Size first; the other fields are read only when it equals 0x28, the 40 bytes
            // this reader consumes, and otherwise the returned header has only Size set.
            info.Size = ToUInt32(data, 0);

            if (info.Size != 0x28) return info;

            info.Width = ToInt32(data, 4);
            info.Height = ToInt32(data, 8);
            // Planes and BitCount are the only 16-bit fields, at 12 and 14; the 40-byte length
            // test above already covers them.
            info.Planes = ToUInt16(data, 12);
            info.BitCount = ToUInt16(data, 14);
            info.Compression = ToUInt32(data, 16);
            info.SizeImage = ToUInt32(data, 20);
            info.XPelsPerMeter = ToInt32(data, 24);
            info.YPelsPerMeter = ToInt32(data, 28);
            info.ClrUsed = ToUInt32(data, 32);
            info.ClrImportant = ToUInt32(data, 36);

            return info;
        }
    }
}
