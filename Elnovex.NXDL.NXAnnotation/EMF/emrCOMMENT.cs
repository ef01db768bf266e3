/*
 * Parses one EMF comment record held as a byte count (DataSize) and a raw byte array
 * (CommentData). The properties classify the record by comparing its first four bytes with fixed
 * identifiers. Each Emf* method takes a start offset into CommentData and reads a 12-byte header
 * at start+4: a 16-bit Type, 16-bit Flags, 32-bit RecordSize and 32-bit DataSize. It then reads
 * the fields of one record kind into a new struct. The caller must choose the method that fits the
 * record; none of them checks Type, and most return an unfilled struct when too few bytes remain
 * past start.
 */
using System;

namespace Elnovex.NXDL.NXAnnotation.EMF
{
    /// <summary>
    /// The EMR_COMMENT structure specifies a comment record.
    /// </summary>
    internal struct emrCOMMENT
    {
        /// <summary>
        /// Count of meaningful bytes in CommentData. The bounds checks compare against it, and the
        /// ellipse, line and polygon copies run up to it rather than up to the inner record's own
        /// size.
        /// </summary>
        public uint DataSize;
        public byte[] CommentData;

        /// <summary>
        /// First four bytes read as one unsigned 32-bit value, or 0 when there are fewer than four
        /// bytes.
        /// </summary>
        public uint CommentTypeIdentifier
        {
            get
            {
                if (this.DataSize < 4) return 0;
                return BitConverter.ToUInt32(this.CommentData, 0);
            }
        }

        public string CommentTypeName
        {
            get
            {
                // Only an empty comment yields an empty name; otherwise exactly four bytes are
                // read.
                if (this.DataSize <= 0) return string.Empty;

                string ctn = "";
                for (int i = 0; i < 4; i++)
                {
                    // Each byte becomes the char with the same code, so bytes 0x41 0x42 0x43 0x44
                    // give "ABCD".
                    ctn += ((char)this.CommentData[i]).ToString();
                }

                return ctn;
            }
        }

        public bool CommentIdentifierIsEmfPlus
        {
            get
            {
                // Four bytes are enough here, while the two checks below need strictly more than
                // four.
                if (this.DataSize < 4) return false;
                return BitConverter.ToUInt32(this.CommentData, 0) == 0x2B464D45u;
            }
        }

        public bool CommentIdentifierIsEmfPublic
        {
            get
            {
                if (this.DataSize <= 4) return false;
                return BitConverter.ToUInt32(this.CommentData, 0) == 0x43494447u;
            }
        }

        public bool CommentIdentifierIsEmfSpool
        {
            get
            {
                if (this.DataSize <= 4) return false;
                return BitConverter.ToUInt32(this.CommentData, 0) == 0u;
            }
        }

        /// <summary>
        /// The preview readers pair a record offset with fixed absolute size thresholds and read
        /// the header fields at recordStart+4, +6, +8 and +12.
        /// </summary>
        public ushort EmfPlusPreviewType(int recordStart)
        {
            if (this.DataSize < 6) return 0;
            return BitConverter.ToUInt16(this.CommentData, recordStart + 4);
        }

        public ushort EmfPlusPreviewFlags(int recordStart)
        {
            if (this.DataSize < 8) return 0;
            return BitConverter.ToUInt16(this.CommentData, recordStart + 6);
        }

        public uint EmfPlusPreviewRecordSize(int recordStart)
        {
            if (this.DataSize < 12) return 0;
            return BitConverter.ToUInt32(this.CommentData, recordStart + 8);
        }

        public uint EmfPlusPreviewTotalObjectSize(int recordStart)
        {
            if (this.DataSize < 16) return 0;
            return BitConverter.ToUInt32(this.CommentData, recordStart + 12);
        }

        public emfPlusObject EmfPlusObject(int start)
        {
            emfPlusObject retObj = new emfPlusObject();

            // With fewer than 16 bytes past start, the default-constructed object is returned with
            // no fields set.
            if (this.DataSize - start < 16) return retObj;

            retObj.Type = BitConverter.ToUInt16(this.CommentData, start + 4);
            retObj.Flags = BitConverter.ToUInt16(this.CommentData, start + 6);
            // On a little-endian host, byte start+7 is the high byte of Flags. Its top bit marks a
            // continued object and its low seven bits give the object type.
            retObj.Continued = (this.CommentData[start + 7] & 0x80) != 0;
            retObj.ObjectType = (byte)(this.CommentData[start + 7] & 0x7f);
            // The low byte of Flags is the object ID.
            retObj.ObjectID = this.CommentData[start + 6];
            retObj.RecordSize = BitConverter.ToUInt32(this.CommentData, start + 8);
            // A continued object has its total size after the data size, and the data size counts it.
            var dataSizeIndex = retObj.Continued == true ? start + 16 : start + 12;
            // Stops before reading past the array when the size fields do not fit.
            if (dataSizeIndex + 4 > this.CommentData.Length) return retObj;
            // For a non-continued object this index is start+12, so TotalObjectSize repeats the
            // data size field.
            retObj.TotalObjectSize = BitConverter.ToUInt32(this.CommentData, dataSizeIndex);
            // Removes the extra 4-byte total-size field from a continued object's count. For
            // example, a data size field of 104 at start+12 with the continued bit set gives
            // DataSize 100, and the data is copied from start+20.
            retObj.DataSize = BitConverter.ToUInt32(this.CommentData, start + 12) - (uint)(dataSizeIndex - (start + 12));
            // The payload must fit in the bytes that follow the size fields, or
            // DataMisalignedException is thrown before any allocation.
            if (retObj.DataSize > (uint)(this.CommentData.Length - (dataSizeIndex + 4)))
            {
                throw new System.DataMisalignedException("DataSize doesn't match.");
            }
            retObj.ObjectData = new byte[retObj.DataSize];
            for (int i = 0; i < retObj.DataSize; i++)
            {
                // A new array starts zeroed, so += stores each byte unchanged.
                retObj.ObjectData[i] += this.CommentData[dataSizeIndex + 4 + i];
            }

            return retObj;
        }

        public emfPlusDrawEllipse EmfPlusDrawEllipse(int start)
        {
            var retObj = new emfPlusDrawEllipse();
            if (this.DataSize - start < 16) return retObj;

            retObj.Type = BitConverter.ToUInt16(this.CommentData, start + 4); // 2 bytes
            retObj.Flags = BitConverter.ToUInt16(this.CommentData, start + 6); // 2 bytes
            // Flag bits come from the high byte of Flags: 0x80 goes to ObjectReserved0 and 0x40
            // marks compressed data.
            retObj.ObjectReserved0 = (this.CommentData[start + 7] & 0x80) == 0x80;
            retObj.ObjectIsCompressed = (this.CommentData[start + 7] & 0x40) == 0x40;
            retObj.ObjectID = this.CommentData[start + 6]; // 1 byte
            retObj.RecordSize = BitConverter.ToUInt32(this.CommentData, start + 8); // 4 bytes
            retObj.DataSize = BitConverter.ToUInt32(this.CommentData, start + 12); // 4 bytes
            // RectData takes every byte from start+16 up to this.DataSize, not only the count
            // given by the inner DataSize field.
            retObj.RectData = new byte[this.DataSize - (start + 16)];
            for (int i = 0; start + 16 + i < this.DataSize; i++)
            {
                retObj.RectData[i] += this.CommentData[start + 16 + i];
            }

            return retObj;
        }

        public emfPlusFillEllipse EmfPlusFillEllipse(int start)
        {
            var retObj = new emfPlusFillEllipse();
            if (this.DataSize - start < 20) return retObj;

            retObj.Type = BitConverter.ToUInt16(this.CommentData, start + 4); // 2 bytes
            retObj.Flags = BitConverter.ToUInt16(this.CommentData, start + 6); // 2 bytes
            // High Flags byte: 0x80 selects an RGB colour over a brush ID, 0x40 marks compressed
            // data, 0x20 and 0x10 are kept as reserved bits, and the low nibble is stored as
            // Reserved5.
            retObj.ObjectIsRgb = (this.CommentData[start + 7] & 0x80) == 0x80;
            retObj.ObjectIsCompressed = (this.CommentData[start + 7] & 0x40) == 0x40;
            retObj.Reserved3 = (this.CommentData[start + 7] & 0x20) == 0x20;
            retObj.Reserved4 = (this.CommentData[start + 7] & 0x10) == 0x10;
            retObj.Reserved5 = (byte)(this.CommentData[start + 7] & 0x0f); // 1 byte
            retObj.RecordSize = BitConverter.ToUInt32(this.CommentData, start + 8); // 4 bytes
            retObj.DataSize = BitConverter.ToUInt32(this.CommentData, start + 12); // 4 bytes
            // A colour or a brush ID follows the header, so the rectangle bytes begin at start+20.
            retObj.BrushIDOrColor = BitConverter.ToUInt32(this.CommentData, start + 16); // 4 bytes

            retObj.RectData = new byte[this.DataSize - (start + 20)];
            for (int i = 0; start + 20 + i < this.DataSize; i++)
            {
                retObj.RectData[i] += this.CommentData[start + 20 + i];
            }

            return retObj;
        }

        public emfPlusDrawLines EmfPlusDrawLines(int start)
        {
            var retObj = new emfPlusDrawLines();
            if (this.DataSize - start < 20) return retObj;

            retObj.Type = BitConverter.ToUInt16(this.CommentData, start + 4); // 2 bytes
            retObj.Flags = BitConverter.ToUInt16(this.CommentData, start + 6); // 2 bytes
            retObj.ObjectIsCompressed = (this.CommentData[start + 7] & 0x40) == 0x40;
            retObj.ObjectIsClosed = (this.CommentData[start + 7] & 0x20) == 0x20;
            // The relative flag outranks the compressed flag when the expected sizes are computed
            // below.
            retObj.ObjectIsRelative = (this.CommentData[start + 7] & 0x08) == 0x08;
            retObj.RecordSize = BitConverter.ToUInt32(this.CommentData, start + 8); // 4 bytes
            retObj.DataSize = BitConverter.ToUInt32(this.CommentData, start + 12); // 4 bytes
            retObj.Count = BitConverter.ToUInt32(this.CommentData, start + 16); // 4 bytes

            // Expected RecordSize is the 12-byte header plus 4 bytes of Count plus the points.
            // Relative points take 2 bytes each, rounded up to a multiple of 4; compressed points
            // take 4 bytes and the rest take 8. For Count 3 this gives 24 relative, 28 compressed
            // and 40 otherwise.
            var expRecordSize = retObj.ObjectIsRelative == true ? (retObj.Count * 2 + 16 + 3) / 4 * 4 : retObj.ObjectIsCompressed == true ? retObj.Count * 4 + 16 : retObj.Count * 8 + 16;
            if (expRecordSize != retObj.RecordSize)
            {
                throw new System.DataMisalignedException("RecordSize doesn't match.");
            }

            // Same point sizes without the header, so each expected DataSize is 12 less than the
            // matching RecordSize. For Count 3 this gives 12, 16 and 28.
            var expDataSize = retObj.ObjectIsRelative == true ? (retObj.Count * 2 + 4 + 3) / 4 * 4 : retObj.ObjectIsCompressed == true ? retObj.Count * 4 + 4 : retObj.Count * 8 + 4;
            if (expDataSize != retObj.DataSize)
            {
                throw new System.DataMisalignedException("DataSize doesn't match.");
            }

            // PointData holds everything after Count up to this.DataSize, including any padding
            // that follows relative points.
            retObj.PointData = new byte[this.DataSize - (start + 20)];
            for (int i = 0; start + 20 + i < this.DataSize; i++)
            {
                retObj.PointData[i] += this.CommentData[start + 20 + i];
            }

            return retObj;
        }

        public emfPlusFillPolygon EmfPlusFillPolygon(int start)
        {
            var retObj = new emfPlusFillPolygon();
            if (this.DataSize - start < 24) return retObj;

            retObj.Type = BitConverter.ToUInt16(this.CommentData, start + 4); // 2 bytes
            retObj.Flags = BitConverter.ToUInt16(this.CommentData, start + 6); // 2 bytes
            retObj.ObjectIsRgb = (this.CommentData[start + 7] & 0x80) == 0x80;
            retObj.ObjectIsCompressed = (this.CommentData[start + 7] & 0x40) == 0x40;
            retObj.ObjectIsRelative = (this.CommentData[start + 7] & 0x08) == 0x08;
            retObj.RecordSize = BitConverter.ToUInt32(this.CommentData, start + 8); // 4 bytes
            retObj.DataSize = BitConverter.ToUInt32(this.CommentData, start + 12); // 4 bytes
            retObj.BrushIDOrColor = BitConverter.ToUInt32(this.CommentData, start + 16); // 4 bytes
            retObj.Count = BitConverter.ToUInt32(this.CommentData, start + 20); // 4 bytes

            // The brush or colour field adds 4 bytes to each case compared with the line record.
            // For example, Count 4 compressed expects RecordSize 36 and DataSize 24.
            var expRecordSize = retObj.ObjectIsRelative == true ? (retObj.Count * 2 + 20 + 3) / 4 * 4 : retObj.ObjectIsCompressed == true ? retObj.Count * 4 + 20 : retObj.Count * 8 + 20;
            if (expRecordSize != retObj.RecordSize)
            {
                throw new System.DataMisalignedException("RecordSize doesn't match.");
            }

            var expDataSize = retObj.ObjectIsRelative == true ? (retObj.Count * 2 + 8 + 3) / 4 * 4 : retObj.ObjectIsCompressed == true ? retObj.Count * 4 + 8 : retObj.Count * 8 + 8;
            if (expDataSize != retObj.DataSize)
            {
                throw new System.DataMisalignedException("DataSize doesn't match.");
            }

            // Points start after BrushIDOrColor and Count, at start+24.
            retObj.PointData = new byte[this.DataSize - (start + 24)];
            for (int i = 0; start + 24 + i < this.DataSize; i++)
            {
                retObj.PointData[i] += this.CommentData[start + 24 + i];
            }

            return retObj;
        }

        public emfPlusDrawString EmfPlusDrawString(int start)
        {
            var retObj = new emfPlusDrawString();

            if (this.DataSize - start < 44) return retObj;

            retObj.Type = BitConverter.ToUInt16(this.CommentData, start + 4);
            retObj.Flags = BitConverter.ToUInt16(this.CommentData, start + 6);
            // The 0x80 bit of the high Flags byte selects an RGB colour; the low byte is kept as
            // ObjectID.
            retObj.ObjectIsRgb = (this.CommentData[start + 7] & 0x80) == 0x80;
            retObj.ObjectID = this.CommentData[start + 6];
            retObj.RecordSize = BitConverter.ToUInt32(this.CommentData, start + 8);
            retObj.DataSize = BitConverter.ToUInt32(this.CommentData, start + 12);
            retObj.BrushIDOrColor = BitConverter.ToUInt32(this.CommentData, start + emfPlusDrawString.Index_BrushIDOrColor);
            // A full 32-bit value is read and only its low byte is kept.
            retObj.FormatID = (byte)BitConverter.ToUInt32(this.CommentData, start + emfPlusDrawString.Index_FormatID);
            retObj.Length = BitConverter.ToUInt32(this.CommentData, start + 24);
            // A layout rectangle of 16 bytes, from start+28 up to start+44, comes before the text.
            retObj.LayoutRect = BitConverterWithLimitCheck.MsbByteArrayToRECTF(this.CommentData, start + 28);
            // Each character needs 2 bytes after start+44, and the long cast keeps the subtraction
            // signed. For example, a 60-byte array with start 4 leaves 16 bytes, which allows at
            // most 8 characters.
            if (retObj.Length > (long)(this.CommentData.Length - (start + 44)) / 2)
            {
                throw new System.DataMisalignedException("Length doesn't match.");
            }
            retObj.StringData = new char[retObj.Length];
            for (int i = 0; i < retObj.Length; i++)
            {
                // Each UTF-16 code unit is read through BitConverterWithLimitCheck and stored as
                // one char.
                retObj.StringData[i] += (char)BitConverterWithLimitCheck.ToUInt16(this.CommentData, start + 44 + (i * 2));
            }

            return retObj;
        }

        public emfPlusEndOfFile EmfPlusEndOfFile(int start)
        {
            var retObj = new emfPlusEndOfFile();

            // Only the common header is read, since this record has no further fields.
            if (this.DataSize - start < 16) return retObj;

            retObj.Type = BitConverter.ToUInt16(this.CommentData, start + 4);
            retObj.Flags = BitConverter.ToUInt16(this.CommentData, start + 6);
            retObj.RecordSize = BitConverter.ToUInt32(this.CommentData, start + 8);
            retObj.DataSize = BitConverter.ToUInt32(this.CommentData, start + 12); // 4 bytes

            return retObj;
        }

        public emfPlusHeader EmfPlusHeader(int start)
        {
            emfPlusHeader retObj = new emfPlusHeader();

            if (this.DataSize - start < 32) return retObj;

            retObj.Type = BitConverter.ToUInt16(this.CommentData, start + 4);
            retObj.Flags = BitConverter.ToUInt16(this.CommentData, start + 6);
            retObj.RecordSize = BitConverter.ToUInt32(this.CommentData, start + 8);
            retObj.DataSize = BitConverter.ToUInt32(this.CommentData, start + 12);
            // Version sits right after the header; the flag and DPI fields use offsets defined on
            // emfPlusHeader.
            retObj.Version = BitConverter.ToUInt32(this.CommentData, start + 16);
            retObj.EmfPlusFlags = BitConverter.ToUInt32(this.CommentData, start + emfPlusHeader.Index_EmfPlusFlags);
            retObj.LogicalDpiX = BitConverter.ToUInt32(this.CommentData, start + emfPlusHeader.Index_LogicalDpiX);
            retObj.LogicalDpiY = BitConverter.ToUInt32(this.CommentData, start + emfPlusHeader.Index_LogicalDpiY);

            return retObj;
        }

        public emfPlusTranslateWorldTransform EmfPlusTranslateWorldTransform(int start)
        {
            emfPlusTranslateWorldTransform retObj = new emfPlusTranslateWorldTransform();

            if (this.DataSize - start < 24) return retObj;

            retObj.Type = BitConverter.ToUInt16(this.CommentData, start + 4);
            retObj.Flags = BitConverter.ToUInt16(this.CommentData, start + 6);
            retObj.RecordSize = BitConverter.ToUInt32(this.CommentData, start + 8);
            retObj.DataSize = BitConverter.ToUInt32(this.CommentData, start + 12);
            // Two 32-bit floats give the translation offsets on x and y.
            retObj.Dx = BitConverter.ToSingle(this.CommentData, start + 16);
            retObj.Dy = BitConverter.ToSingle(this.CommentData, start + 20);

            return retObj;
        }

        public emfPlusScaleWorldTransform EmfPlusScaleWorldTransform(int start)
        {
            emfPlusScaleWorldTransform retObj = new emfPlusScaleWorldTransform();

            if (this.DataSize - start < 24) return retObj;

            retObj.Type = BitConverter.ToUInt16(this.CommentData, start + 4);
            retObj.Flags = BitConverter.ToUInt16(this.CommentData, start + 6);
            retObj.RecordSize = BitConverter.ToUInt32(this.CommentData, start + 8);
            retObj.DataSize = BitConverter.ToUInt32(this.CommentData, start + 12);
            // Two 32-bit floats give the scale factors on x and y.
            retObj.Sx = BitConverter.ToSingle(this.CommentData, start + 16);
            retObj.Sy = BitConverter.ToSingle(this.CommentData, start + 20);

            return retObj;
        }

        public emfPlusSetClipRect EmfPlusSetClipRect(int start)
        {
            var retObj = new emfPlusSetClipRect();

            if (this.DataSize - start < 32) { return retObj; }

            retObj.Type = BitConverter.ToUInt16(this.CommentData, start + 4);
            retObj.Flags = BitConverter.ToUInt16(this.CommentData, start + 6);
            retObj.RecordSize = BitConverter.ToUInt32(this.CommentData, start + 8);
            retObj.DataSize = BitConverter.ToUInt32(this.CommentData, start + 12);
            retObj.ClipRect = new emfRECTF();
            // Four consecutive 32-bit floats from start+16 form the clip rectangle as X, Y, Width
            // and Height, which is why 32 bytes past start are required.
            retObj.ClipRect.X = BitConverterWithLimitCheck.ToSingle(this.CommentData, start + 16);
            retObj.ClipRect.Y = BitConverterWithLimitCheck.ToSingle(this.CommentData, start + 20);
            retObj.ClipRect.Width = BitConverterWithLimitCheck.ToSingle(this.CommentData, start + 24);
            retObj.ClipRect.Height = BitConverterWithLimitCheck.ToSingle(this.CommentData, start + 28);

            return retObj;
        }
    }
}
