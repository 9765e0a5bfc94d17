/*
 * Parses the binary AEB animation format from byte arrays and BinaryReaders into plain record
 * objects. AebHeader decodes a fixed header whose count, offset and size triples describe string,
 * marker, layer, sequence, frame and entity tables. Each nested type's static Read method then
 * decodes one record from a reader that must already be positioned at it. The order in which each
 * reader consumes fields, not the order the fields are declared, defines the file layout. Colours
 * are stored as four bytes and converted to Unity colours in the 0..1 range, and a record cut
 * short yields null instead of an exception.
 */
using System;
using System.IO;
using UnityEngine;

internal class Aeb
{
    /// <summary>
    /// Assigned to AebHeader.version before the file's own version is read, which then replaces it.
    /// </summary>
    private const int AEB_VERSION = 0x101; // 1.01
    private const int AEB_ANIMATION = 0x00000001; // V1.0
    private const int AEB_SVG = 0x00000002; // V1.0

    private const int AEB_FIXEDPOINT =
        0x00000100; // Fixed point for float to int. Fixed point value represents 0x.ffff (65535)

    public enum AebMarkerFlags
    {
        AebMarkerType_Default = 0,
        AebMarkerType_Solo = 1,
        AebMarkerType_Clamp = 2
    }

    /// <summary>
    /// Raw on-disk colour: four bytes in r, g, b, a order, matching both ReadAebColour and the
    /// stroke bytes at the end of the entity union.
    /// </summary>
    public struct AebColour
    {
        public byte r;
        public byte g;
        public byte b;
        public byte a;
    }

    /// <summary>
    /// Divides each byte by 255, so 0 maps to 0.0 and 255 to 1.0; for example, a byte of 128
    /// becomes about 0.502.
    /// </summary>
    public static Color ToUnityColor(AebColour aeb)
    {
        return new Color {r = aeb.r / 255.0f, g = aeb.g / 255.0f, b = aeb.b / 255.0f, a = aeb.a / 255.0f};
    }

    /// <summary>
    /// Consumes exactly four bytes and throws EndOfStreamException if fewer remain, which the
    /// record readers below catch.
    /// </summary>
    public static AebColour ReadAebColour(BinaryReader r)
    {
        return new AebColour {r = r.ReadByte(), g = r.ReadByte(), b = r.ReadByte(), a = r.ReadByte()};
    }

    /// <summary>
    /// Fields are declared in a different order from the stream; the constructor's read sequence is
    /// the authoritative layout, and the hex comments give some byte offsets.
    /// </summary>
    public class AebHeader
    {
        private string magic = "AEBX"; // 4
        public int version; // 0x4
        public int format; // 0x8
        public int fill;

        public float framerate; // 0xc
        public int frametable_count;
        public int frametable_offset;
        public int frametable_size;

        public int height;
        public int layertable_count;
        public int layertable_offset;
        public int layertable_size;

        public int markertable_count;
        public int markertable_offset;
        public int markertable_size;

        public int sequencetable_count;
        public int sequencetable_offset;
        public int sequencetable_size;

        public int stringtable_count;
        public int stringtable_offset;
        public int stringtable_size;

        public int entitytable_count;
        public int entitytable_offset;
        public int entitytable_size;

        public int width;

        /// <summary>
        /// Reads from the start of the array: four magic characters, then 24 four-byte values, then
        /// seven reserved ints, which is 128 bytes when the magic is single-byte characters. An
        /// array shorter than that lets EndOfStreamException escape the constructor, since nothing
        /// here catches it. Bytes past the header are ignored.
        /// </summary>
        public AebHeader(byte[] bytes)
        {
            var memStream = new MemoryStream(bytes);
            var reader = new BinaryReader(memStream);

            version = AEB_VERSION;

            // ReadChars decodes with the reader's default UTF-8 encoding, so four ASCII characters
            // take four bytes.
            magic = new string(reader.ReadChars(4));
            version = reader.ReadInt32();
            format = reader.ReadInt32();
            framerate = reader.ReadSingle();
            width = reader.ReadInt32();
            height = reader.ReadInt32();
            fill = reader.ReadInt32();
            // Each table is described by count, offset and size, read in that order, and the
            // tables come in the order string, marker, layer, sequence, frame, entity.
            stringtable_count = reader.ReadInt32();
            stringtable_offset = reader.ReadInt32();
            stringtable_size = reader.ReadInt32();
            markertable_count = reader.ReadInt32();
            markertable_offset = reader.ReadInt32();
            markertable_size = reader.ReadInt32();
            layertable_count = reader.ReadInt32();
            layertable_offset = reader.ReadInt32();
            layertable_size = reader.ReadInt32();
            sequencetable_count = reader.ReadInt32();
            sequencetable_offset = reader.ReadInt32();
            sequencetable_size = reader.ReadInt32();
            frametable_count = reader.ReadInt32();
            frametable_offset = reader.ReadInt32();
            frametable_size = reader.ReadInt32();
            entitytable_count = reader.ReadInt32();
            entitytable_offset = reader.ReadInt32();
            // Seven reserved ints follow this field and are read only to move past them.
            entitytable_size = reader.ReadInt32();

            // reserved
            for (int i = 0; i < 7; i++)
                reader.ReadInt32();
        }
    }

    /// <summary>
    /// A 16-byte record: id, name and flags as ints, then time as a float.
    /// </summary>
    public class AebMarker
    {
        public int flags;

        public int id;
        public int name; // string pointer to name
        public float time;

        /// <summary>
        /// Returns null if the stream ends partway through; bytes already read stay consumed, so
        /// the reader is left mid-record.
        /// </summary>
        public static AebMarker ReadMarker(BinaryReader reader)
        {
            var m = new AebMarker();

            try
            {
                m.id = reader.ReadInt32();
                m.name = reader.ReadInt32();
                m.flags = reader.ReadInt32();
                m.time = reader.ReadSingle();
            }
            catch (Exception e)
            {
                return null;
            }

            return m;
        }
    }

    /// <summary>
    /// An 8-byte record: id, then name.
    /// </summary>
    public class AebLayer
    {
        public int id;

        public int name;

        public static AebLayer ReadLayer(BinaryReader reader)
        {
            var l = new AebLayer();

            try
            {
                l.id = reader.ReadInt32();
                l.name = reader.ReadInt32();
            }
            catch (Exception e)
            {
                return null;
            }

            return l;
        }
    }

    /// <summary>
    /// A 16-byte record: id, name and numTracks as ints, then duration as a float.
    /// </summary>
    public class AebSequence
    {
        public float duration;
        public int id;
        public int name;
        public int numTracks;
        /// <summary>
        /// Like the other readers, this returns null on a short stream rather than throwing.
        /// </summary>
        public static AebSequence ReadSequence(BinaryReader reader)
        {
            var s = new AebSequence();

            try
            {
                s.id = reader.ReadInt32();
                s.name = reader.ReadInt32();
                s.numTracks = reader.ReadInt32();
                s.duration = reader.ReadSingle();
            }
            catch (Exception e)
            {
                return null;
            }

            return s;
        }
    }

    /// <summary>
    /// A 12-byte record read as layerId, numFrames, frameId, which differs from the declaration
    /// order.
    /// </summary>
    public class AebTrack
    {
        //ok these layer to track numbers are important for each 'track'
        public int frameId;

        public int layerId;
        public int numFrames;
        public static AebTrack ReadTrack(BinaryReader reader)
        {
            var t = new AebTrack();

            try
            {
                t.layerId = reader.ReadInt32();
                t.numFrames = reader.ReadInt32();
                t.frameId = reader.ReadInt32();
            }
            catch (Exception e)
            {
                return null;
            }

            return t;
        }
    }

    /// <summary>
    /// A 36-byte key: eight floats in the order t, px, py, ax, ay, sx, sy, r, then four colour
    /// bytes.
    /// </summary>
    public class AebFrame
    {
        public Color c;
        public float ax;
        public float ay;
        public float px;
        public float py;
        public float r;
        public float sx;
        public float sy;
        public float t;//time - the key's time

        public static AebFrame ReadFrame(BinaryReader reader)
        {
            var f = new AebFrame();

            try
            {
                f.t = reader.ReadSingle();
                f.px = reader.ReadSingle();
                f.py = reader.ReadSingle();
                f.ax = reader.ReadSingle();
                f.ay = reader.ReadSingle();
                f.sx = reader.ReadSingle();
                f.sy = reader.ReadSingle();
                f.r = reader.ReadSingle();
                // The colour is converted at once, so the raw bytes are not kept.
                f.c = ToUnityColor(ReadAebColour(reader));
            }
            catch (Exception e)
            {
                return null;
            }

            return f;
        }
    }

    /// <summary>
    /// Bit fields packed into AebEntity.attributes: type in bits 0-2, flag bits 3-5, horizontal
    /// alignment in bits 8-9, vertical alignment in bits 10-11, rect type in bits 12-14 and a text
    /// gradient bit at 15. A field is extracted by masking; for example, 0x1103 gives type 0x1103
    /// &amp; 7 = 3 (Text), horizontal 0x100 (Centre), vertical 0 (Top) and rect 0x1000 (TextWrap).
    /// </summary>
    public class AebEntityAttributes
    {
        // Type Types
        public const int AebEntityType_Shift = 0;
        /// <summary>
        /// With shift 0, a masked type is 0..7; only 0..5 have names here.
        /// </summary>
        public const int AebEntityType_Mask = (7 << AebEntityType_Shift);

        public const int AebEntityType_Default = (0 << AebEntityType_Shift);
        public const int AebEntityType_Group = (1 << AebEntityType_Shift);
        public const int AebEntityType_Image = (2 << AebEntityType_Shift);
        public const int AebEntityType_Text = (3 << AebEntityType_Shift);
        public const int AebEntityType_Rect = (4 << AebEntityType_Shift);
        public const int AebEntityType_Panel = (5 << AebEntityType_Shift);

        // Flags
        public const int AebEntityFlag_Mask = (0x03 << 3); // 2 bits from pos 3..4

        /// <summary>
        /// Hidden and Anchor together make up AebEntityFlag_Mask (0x18); Shadow is the next bit up,
        /// 0x20.
        /// </summary>
        public const int AebEntityFlag_Hidden = 0x0008;
        public const int AebEntityFlag_Anchor = 0x0010;
        public const int AebEntityFlag_Shadow = 0x0020;

        // Alignment Types
        public const int AebEntityAlignHorz_Shift = 8;

        /// <summary>
        /// Two bits allow four values, but only Left, Centre and Right (0..2) are named; the
        /// vertical field below uses the same scheme two bits higher.
        /// </summary>
        public const int AebEntityAlignHorz_Mask = (3 << AebEntityAlignHorz_Shift);

        public const int AebEntityAlignHorz_Left = (0 << AebEntityAlignHorz_Shift);
        public const int AebEntityAlignHorz_Centre = (1 << AebEntityAlignHorz_Shift);
        public const int AebEntityAlignHorz_Right = (2 << AebEntityAlignHorz_Shift);

        public const int AebEntityAlignVert_Shift = 10;
        public const int AebEntityAlignVert_Mask = (3 << AebEntityAlignVert_Shift);

        public const int AebEntityAlignVert_Top = (0 << AebEntityAlignVert_Shift);
        public const int AebEntityAlignVert_Middle = (1 << AebEntityAlignVert_Shift);
        public const int AebEntityAlignVert_Bottom = (2 << AebEntityAlignVert_Shift);

        // Rect types
        public const int AebEntityRectType_Shift = 12;

        /// <summary>
        /// Three bits allow eight values, of which 0..4 are named.
        /// </summary>
        public const int AebEntityRectType_Mask = (7 << AebEntityRectType_Shift);

        public const int AebEntityRectType_Default = (0 << AebEntityRectType_Shift);
        public const int AebEntityRectType_TextWrap = (1 << AebEntityRectType_Shift);
        public const int AebEntityRectType_TextFit = (2 << AebEntityRectType_Shift);
        public const int AebEntityRectType_HitBox = (3 << AebEntityRectType_Shift);
        public const int AebEntityRectType_ClipBox = (4 << AebEntityRectType_Shift);

        // Text types
        public const int AebEntityTextType_Shift = 15;

        /// <summary>
        /// A single bit with no mask, tested with a bitwise AND on its own.
        /// </summary>
        public const int AebEntityTextType_Gradient = (1 << AebEntityTextType_Shift);
    }

    /// <summary>
    /// A 68-byte record: name, attributes and children as ints, nine floats for size and transform,
    /// four colour bytes, then a 16-byte union decoded three ways.
    /// </summary>
    public class AebEntity
    {
        public int attributes; // 4

        public int children; // 4
        public Color c; // 4

        public Color stroke; //4

        public int fontfamily; // 4

        public float fontsize; // 4

        public int fonttext; // 4
        public float h; // 4
        public int name; // 4
        public float px; // 4
        public float py; // 4

        public float r; // 4

        public int source; // 4

        public float sx; // 4

        public float sy; // 4
        public float w; // 4
        public float shadowangle;//4
        public float ax; // 4

        public float ay; // 4

        public float shadowdistance;//4

        //add ons
        public float shadowopacity; // 4

        /// <summary>
        /// Every union view is filled regardless of attributes, so the fields of views that do not
        /// apply hold the other views' bytes reinterpreted. If the stream is short, ReadBytes
        /// returns fewer than 16 bytes and the BitConverter calls throw, which is caught here, so a
        /// record cut short gives null.
        /// </summary>
        public static AebEntity ReadEntity(BinaryReader reader)
        {
            var e = new AebEntity();

            try
            {
                e.name = reader.ReadInt32();
                e.attributes = reader.ReadInt32();
                e.children = reader.ReadInt32();
                e.w = reader.ReadSingle();
                e.h = reader.ReadSingle();
                e.px = reader.ReadSingle();
                e.py = reader.ReadSingle();
                e.ax = reader.ReadSingle();
                e.ay = reader.ReadSingle();
                e.sx = reader.ReadSingle();
                e.sy = reader.ReadSingle();
                e.r = reader.ReadSingle();
                e.c = ToUnityColor(ReadAebColour(reader));

                // union
                byte[] attribBuf = reader.ReadBytes(16);
                // Bytes 0-3 as an int; the same four bytes are read again below as fontsize and as
                // shadowopacity.
                e.source = BitConverter.ToInt32(attribBuf, 0);

                // Text
                e.fontsize = BitConverter.ToSingle(attribBuf, 0);
                // Text view: bytes 4-7 are the font family, bytes 8-11 the text, and bytes 12-15
                // the stroke colour.
                e.fontfamily = BitConverter.ToInt32(attribBuf, 4);
                e.fonttext = BitConverter.ToInt32(attribBuf, 8);

                var eColour = new AebColour
                {
                    r = attribBuf[12],
                    g = attribBuf[13],
                    b = attribBuf[14],
                    a = attribBuf[15]
                };
                e.stroke = ToUnityColor(eColour);

                // Add-ons
                e.shadowopacity = BitConverter.ToSingle(attribBuf, 0);
                // The shadow view overlaps the text view: distance shares bytes 4-7 with
                // fontfamily and angle shares bytes 8-11 with fonttext, read as floats instead of
                // ints.
                e.shadowdistance = BitConverter.ToSingle(attribBuf, 4);
                e.shadowangle = BitConverter.ToSingle(attribBuf, 8);
            }
            catch (Exception ex)
            {
                // something went wrong!
                return null;
            }

            return e;
        }
    }
}
