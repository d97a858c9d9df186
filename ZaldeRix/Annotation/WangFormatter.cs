/*
 * Reads and writes annotation documents in a block-structured binary format, implementing
 * IFormatter so an AnnotationDocument can be loaded from or saved to a stream. Deserialize runs
 * Parse, which walks a run of 8-byte record headers. Default named blocks there fill the
 * document's field values, each mark block starts a pending annotation, and the named blocks after
 * it fold into that annotation's field array. InstantiateObjects then builds the document and its
 * items from those arrays through FormatterServices and an ObjectManager. Serialize does the
 * reverse: FillMembersInfo snapshots the document and items into the same parallel lists,
 * SerializeDocumentInfo writes document blocks, and SerializeAnnotations writes one mark plus
 * named blocks per item. The instance fields hold the state of a single call, so one instance must
 * not run two operations at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace ZaldeRix.Annotation
{
    /// <summary>
    /// Implements IFormatter only through Serialize, Deserialize and Context. Binder and
    /// SurrogateSelector are not used. An annotation kind it cannot map is dropped on reading and
    /// rejected on writing.
    /// </summary>
    public class WangFormatter : IFormatter
    {
        /// <summary>
        /// Streaming context passed to every FormatterServices and ObjectManager call. When its
        /// Context object is an AnnotationSerializationContext, both directions record the storage
        /// format and version in it.
        /// </summary>
        private StreamingContext m_Context;

        //for decoding annotation doc
        private BinaryReader m_Reader;
        /// <summary>
        /// Writer over the caller's stream, set by Serialize. It is never closed here, so the
        /// caller keeps ownership of the stream.
        /// </summary>
        private BinaryWriter m_Writer;

        /// <summary>
        /// Layer name given to each annotation as its mark block is read. It starts as DefaultLayer
        /// and is replaced by a document OiGroup or OiUGroup block.
        /// </summary>
        private string m_DefaultLayer;

        /// <summary>
        /// Serializable fields of AnnotationDocument. m_DocObjects holds, at the same positions,
        /// the values to put in them, and MemberInfoIndex maps a field name to that shared index.
        /// </summary>
        private MemberInfo[] m_DocMembers;
        private object[] m_DocObjects;

        /// <summary>
        /// One entry per finished annotation, kept in step with m_AnnotsMembers and
        /// m_AnnotsObjects, so entry i of all three describes the same item. On reading the entries
        /// follow file order; on writing they follow reversed item order.
        /// </summary>
        private List<Type> m_AnnotsType;
        private List<MemberInfo[]> m_AnnotsMembers;
        private List<object[]> m_AnnotsObjects;

        /// <summary>
        /// Annotation currently being built from a mark block and the named blocks after it. It is
        /// null when nothing is pending, and Parse uses that to reject named blocks that have no
        /// owner.
        /// </summary>
        private Type m_AnnotType;
        private MemberInfo[] m_AnnotMembers;
        private object[] m_AnnotObjects;

        /// <summary>
        /// Maps CLR types to the VARIANT type codes written by WriteVariant; filled once by
        /// InitVarTypes.
        /// </summary>
        private Hashtable m_varTypes;

        /// <summary>
        /// Registers the rebuilt objects in InstantiateObjects and raises their deserializing and
        /// deserialization events.
        /// </summary>
        private ObjectManager m_Manager;

        /// <summary>
        /// Registers the objects being written and raises their serialized events at the end of
        /// Serialize. It must exist before FillMembersInfo runs.
        /// </summary>
        private SerializationObjectManager m_SerializationManager;

        /// <summary>
        /// Set after a mark block of a kind this formatter does not map, so the named blocks that
        /// follow are read and dropped. The next mark or default named block resets it.
        /// </summary>
        private bool m_SkippedAnnotation;
        /// <summary>
        /// Value of the document PxDocData block, or 0 when the block is missing. It decides
        /// whether OiText orientations are swapped and whether PxTextOrientation blocks are
        /// applied.
        /// </summary>
        private int m_WangPixVersion;
        /// <summary>
        /// Text scale read from the last OiText block. FinishAnnotationItem rescales the text font
        /// with it unless a later PxFont block has reset it to zero.
        /// </summary>
        private int m_TextScale;

        #region BMP Decoding data
        /// <summary>
        /// Builds the 14-byte BMP file header that is put in front of the raw DIB from an OiDib
        /// block, so the bytes can be decoded as a BMP file.
        /// </summary>
        private class BmpFileHeader
        {
            #region private members
            /// <summary>
            /// Whole file length: the 14 header bytes plus the DIB bytes.
            /// </summary>
            private int bfSize;
            /// <summary>
            /// Offset of the pixel data from the start of the file.
            /// </summary>
            private int bfOffBits;
            #endregion

            #region constructors
            /// <summary>
            /// Derives both values from the DIB buffer, which starts with a BITMAPINFOHEADER. The
            /// bit count is at offset 14 and the used-colour count at offset 32. Only the low byte
            /// of each field is read.
            /// </summary>
            public BmpFileHeader(byte[] bmpinfo)
            {
                int bmiColors, bitsPerPixel;
                bitsPerPixel = bmpinfo[14];
                bmiColors = bmpinfo[32];
                // A used-colour count of zero means a full palette for 1, 4 and 8 bits per pixel.
                // Deeper formats have no palette here, so the count stays 0.
                if (bmiColors == 0)
                {
                    switch (bitsPerPixel)
                    {
                        case 1:
                            bmiColors = 2;
                            break;
                        case 4:
                            bmiColors = 16;
                            break;
                        case 8:
                            bmiColors = 256;
                            break;
                        default:
                            bmiColors = 0;
                            break;
                    }
                }
                // Example: a 1,000-byte DIB gives a file size of 1,014 bytes.
                this.bfSize = 14 + bmpinfo.Length;
                // Assumes a 40-byte info header after the 14-byte file header (54 bytes), followed
                // by 4-byte palette entries. For an 8-bit image with no count given, 54 + 256 * 4
                // = 1078.
                this.bfOffBits = 54 + bmiColors * 4;
            }
            #endregion constructors

            #region properties
            public int BmpFileSize
            {
                get
                {
                    return bfSize;
                }
            }
            #endregion properties

            #region style methods
            /// <summary>
            /// Writes the header in little-endian order. The BinaryWriter is not disposed, because
            /// disposing it would close the stream that the DIB bytes are written to next.
            /// </summary>
            public void Write(Stream stream)
            {
                BinaryWriter writer = new BinaryWriter(stream);
                // 0x4d42 stored little-endian gives the bytes 'B' then 'M' that open a BMP file.
                writer.Write((short)0x4d42);
                writer.Write(bfSize);
                // The two reserved 16-bit fields, written together as one zero int.
                writer.Write((int)0);
                writer.Write(bfOffBits);
            }
            #endregion style methods

            #region static properties
            /// <summary>
            /// Used by WriteItemImage to strip the file header from a saved BMP before the DIB goes
            /// into an OiDib block.
            /// </summary>
            public static int SizeOf
            {
                get
                {
                    return 14; // don't sizeof(BmpFileHeader) instead of 14, as padding may make the value smaller
                }
            }
            #endregion static properties
        }
        #endregion BMP Decoding data

        #region Wang Decoding data

        /// <summary>
        /// Bit layout of the caption alignment word in PxCaptionInfo blocks: anchor bits sit in the
        /// low byte and justification bits above them. The members equal to zero mean "no bit set"
        /// and cannot be tested with a mask.
        /// </summary>
        [Flags]
        private enum AlignAttributes
        {
            JustifyXCenter = 0x00,
            JustifyLeft = 0x100,
            JustifyRight = 0x200,

            /// <summary>
            /// JustifyYCenter holds both the top and bottom bits, so vertical justification is read
            /// by masking with 0x3000 and comparing the result.
            /// </summary>
            JustifyTop = 0x1000,
            JustifyBottom = 0x2000,
            JustifyYCenter = 0x3000,

            AnchorXCenter = 0x00,
            AnchorLeft = 0x01,
            AnchorRight = 0x02,
            
            AnchorYCenter = 0x00,
            AnchorTop = 0x10,
            AnchorBottom = 0x20
        }

        /// <summary>
        /// Fixed 60-byte font record with a 32-byte single-byte face name. It is used inside mark
        /// blocks, PxFont and PxCaptionFont blocks, and its field order must match the file
        /// exactly.
        /// </summary>
        private class LogFont
        {
            #region Initialization public members

            public int Height;
            public int Width;
            public int Escapement;
            public int Orientation;
            public int Weight;
            public byte Italic;
            public byte Underline;
            public byte Strikeout;
            public byte CharSet;
            public byte OutPrecision;
            public byte ClipPrecision;
            public byte Quality;
            public byte PitchAndFamily;
            public string FaceName;

            #endregion Initialization public members

            #region Constructors

            /// <summary>
            /// Builds a regular-weight record (weight 400) with only name and height set; every
            /// other field stays zero.
            /// </summary>
            public LogFont(string name, int height)
            {
                this.Height = height;
                this.Weight = 400;
                this.FaceName = name;
            }

            #endregion Constructors

            #region IBinaryStreamable Members

            public LogFont(BinaryReader reader) { BinaryRead(reader); }

            /// <summary>
            /// Reads five 32-bit fields, eight single bytes and the 32-byte face name, 60 bytes in
            /// all. The name is decoded with the system default code page and its trailing NULs are
            /// trimmed.
            /// </summary>
            protected void BinaryRead(BinaryReader reader)
            {
                this.Height = reader.ReadInt32();
                this.Width = reader.ReadInt32();
                this.Escapement = reader.ReadInt32();
                this.Orientation = reader.ReadInt32();
                this.Weight = reader.ReadInt32();
                this.Italic = reader.ReadByte();
                this.Underline = reader.ReadByte();
                this.Strikeout = reader.ReadByte();
                this.CharSet = reader.ReadByte();
                this.OutPrecision = reader.ReadByte();
                this.ClipPrecision = reader.ReadByte();
                this.Quality = reader.ReadByte();
                this.PitchAndFamily = reader.ReadByte();
                this.FaceName = BytesToString(reader.ReadBytes(32), Encoding.Default);
            }

            /// <summary>
            /// Writes the same 60-byte layout BinaryRead expects. The face name is ASCII-encoded
            /// and padded or cut to exactly 32 bytes.
            /// </summary>
            public void BinaryWrite(BinaryWriter writer)
            {
                writer.Write(this.Height);
                writer.Write(this.Width);
                writer.Write(this.Escapement);
                writer.Write(this.Orientation);
                writer.Write(this.Weight);
                writer.Write(this.Italic);
                writer.Write(this.Underline);
                writer.Write(this.Strikeout);
                writer.Write(this.CharSet);
                writer.Write(this.OutPrecision);
                writer.Write(this.ClipPrecision);
                writer.Write(this.Quality);
                writer.Write(this.PitchAndFamily);
                // StringToBytes zero-pads short names. Only the first 32 bytes are written, so a
                // longer name is cut without a terminator.
                writer.Write(StringToBytes(this.FaceName, Encoding.ASCII, 32), 0, 32);
            }

            #endregion IBinaryStreamable

            #region Static Members

            /// <summary>
            /// 5 * 4 + 8 + 32 = 60 bytes.
            /// </summary>
            public static int SizeOf { get { return 60; } }

            #endregion //Static Members
        }

        /// <summary>
        /// Same record as LogFont but with a 64-byte UTF-16 face name, 92 bytes in all. When
        /// reading PxFontU and PxCaptionFontU blocks, only its face name is used.
        /// </summary>
        private class LogFontU
        {
            #region Initialization public members

            public int Height;
            public int Width;
            public int Escapement;
            public int Orientation;
            public int Weight;
            public byte Italic;
            public byte Underline;
            public byte Strikeout;
            public byte CharSet;
            public byte OutPrecision;
            public byte ClipPrecision;
            public byte Quality;
            public byte PitchAndFamily;
            public string FaceName;

            #endregion Initialization public members

            #region Constructors

            /// <summary>
            /// Builds a regular-weight record with only name and height set, as LogFont does.
            /// </summary>
            public LogFontU(string name, int height)
            {
                this.Height = height;
                this.Weight = 400;
                this.FaceName = name;
            }

            #endregion Constructors

            #region IBinaryStreamable Members

            public LogFontU(BinaryReader reader) { BinaryRead(reader); }

            /// <summary>
            /// Reads the 28 bytes of numeric fields, then 64 bytes of UTF-16 name with trailing
            /// NULs trimmed.
            /// </summary>
            public void BinaryRead(BinaryReader reader)
            {
                this.Height = reader.ReadInt32();
                this.Width = reader.ReadInt32();
                this.Escapement = reader.ReadInt32();
                this.Orientation = reader.ReadInt32();
                this.Weight = reader.ReadInt32();
                this.Italic = reader.ReadByte();
                this.Underline = reader.ReadByte();
                this.Strikeout = reader.ReadByte();
                this.CharSet = reader.ReadByte();
                this.OutPrecision = reader.ReadByte();
                this.ClipPrecision = reader.ReadByte();
                this.Quality = reader.ReadByte();
                this.PitchAndFamily = reader.ReadByte();
                this.FaceName = BytesToString(reader.ReadBytes(64), Encoding.Unicode);
            }

            /// <summary>
            /// Writes the name as exactly 64 bytes of UTF-16, zero-padded.
            /// </summary>
            public void BinaryWrite(BinaryWriter writer)
            {
                writer.Write(this.Height);
                writer.Write(this.Width);
                writer.Write(this.Escapement);
                writer.Write(this.Orientation);
                writer.Write(this.Weight);
                writer.Write(this.Italic);
                writer.Write(this.Underline);
                writer.Write(this.Strikeout);
                writer.Write(this.CharSet);
                writer.Write(this.OutPrecision);
                writer.Write(this.ClipPrecision);
                writer.Write(this.Quality);
                writer.Write(this.PitchAndFamily);
                writer.Write(StringToBytes(this.FaceName, Encoding.Unicode, 64), 0, 64);
            }

            #endregion IBinaryStreamable

            #region Static Members
            /// <summary>
            /// 5 * 4 + 8 + 64 = 92 bytes.
            /// </summary>
            public static int SizeOf { get { return 92; } }
            #endregion //Static Members
        }

        /// <summary>
        /// The 8-byte header in front of each record: a record kind and the size of the fixed
        /// record that follows it. That size does not include any payload after the record.
        /// </summary>
        private class WangBlockDataHeader
        {
            /// <summary>
            /// Record kinds this formatter knows; any other value read from a stream makes
            /// BinaryRead throw.
            /// </summary>
            public enum WangBlockDataType
            {
                None = 0,
                DefaultNamedBlock = 2,
                AnnotationMark = 5,
                NamedBlock = 6,
            }

            /// <summary>
            /// Kind of the record after this header.
            /// </summary>
            private WangBlockDataType m_BlockType;
            private int m_BlockSize;

            public int BlockSize { get { return m_BlockSize; } }
            public WangBlockDataType BlockType { get { return m_BlockType; } }

            public static int SizeOf
            {
                get
                {
                    return 8;
                }
            }

            /// <summary>
            /// Builds a header for writing, taking the size from the matching record class. None
            /// and any other kind throw.
            /// </summary>
            public WangBlockDataHeader(WangBlockDataType type)
            {
                m_BlockType = type;

                switch (m_BlockType)
                {
                    case WangBlockDataType.DefaultNamedBlock:
                        m_BlockSize = WangDefaultNamedBlock.SizeOf;
                        break;
                    case WangBlockDataType.AnnotationMark:
                        m_BlockSize = WangAnnotationMarkBlock.SizeOf;
                        break;
                    case WangBlockDataType.NamedBlock:
                        m_BlockSize = WangNamedBlock.SizeOf;
                        break;
                    default:
                        throw new SerializationException(AnnStrings.InvalidWangSerialObject);
                }
            }

            public WangBlockDataHeader(BinaryReader reader) { BinaryRead(reader); }

            /// <summary>
            /// Reads kind and size and accepts only the three known kinds. An all-zero header is
            /// followed by one more int read. At the end of the stream that read throws
            /// EndOfStreamException, which Parse treats as a normal end; otherwise the
            /// SerializationException below is thrown.
            /// </summary>
            public void BinaryRead(BinaryReader reader)
            {
                m_BlockType = (WangBlockDataType)reader.ReadInt32();
                m_BlockSize = reader.ReadInt32();

                switch (m_BlockType)
                {
                    case WangBlockDataType.DefaultNamedBlock:
                    case WangBlockDataType.AnnotationMark:
                    case WangBlockDataType.NamedBlock:
                        break;
                    default:
                        if (m_BlockType == WangBlockDataType.None && m_BlockSize == 0)
                        {
                            //Unclear what this is, a possible simple EOF block
                            //causes read fall out of the file
                            reader.ReadInt32();
                        }
                        throw new SerializationException(AnnStrings.InvalidWangStreamData);
                }
            }

            /// <summary>
            /// Writes kind then size, the layout BinaryRead expects.
            /// </summary>
            public void BinaryWrite(BinaryWriter writer)
            {
                writer.Write((int)m_BlockType);
                writer.Write(this.BlockSize);
            }
        }

        /// <summary>
        /// Record that names a per-annotation property with an 8-character ASCII tag and gives the
        /// byte length of the payload that follows it. ProcessNamedBlock and
        /// SerializeAnnotationBlocks interpret each payload by its tag.
        /// </summary>
        private class WangNamedBlock
        {
            /// <summary>
            /// Tags known to this formatter; each value maps to one stored name in BlockType.
            /// Unknown stands for any other name, and such blocks are skipped on reading.
            /// </summary>
            public enum NamedBlockType
            {
                Unknown = 0,
                PxUserDataStorage,
                PxPersistentUserData,

                PxDpi,
                PxImageSize,
                OiAnnotData,
                OiFileName,
                OiDib,
                OiGroup,
                OiUGroup,
                OiIndex,
                OiText,
                OiUText,

                PxRoundRect,
                PxFill,
                PxFrame,            // border(line) style
                PxFrameDash,        // border dashes style
                PxNoFill,
                PxNoFrame,
                PxData,
                PxIsPolyline,
                PxIsClosed,

                PxImageAdjust,
                PxImageMask,
                PxImageTransparencyColor,
                PxImageArrowHead,
                PxImageArrowTail,

                PxTextSpacing,
                PxTabs,
                PxInsertPosition,
                PxScrollPosition,
                PxPopup,

                PxCaption,
                PxUCaption,
                PxPopCaption,
                PxUPopCaption,

                PxFont,
                PxFontU,
                PxCaptionFont,      // text font of caption
                PxCaptionFontU,
                PxPopupBackground,
                PxTextMirror,
                PxIsBox,
                PxTextJustification,
                PxCaptionInfo,
                PxTextOrientation,
                PxTextAscent,

                PtImageArrowHead,
                PtImageArrowTail,
                PtTextVerticalAlignment,
                PtLineClosed,
                PtIsLine,
                PtImageTransparencyColor,
                
                PtArrowFill,
                PtNoArrowFill,

                PxHighlightRoundRect,
                PxHighlightFrame,
                PxHighlightFrameDash,
                PxHighlightNoFrame,
            }

            /// <summary>
            /// The tag as read, with trailing NULs trimmed; an unrecognised tag keeps its text, so
            /// BlockType returns Unknown.
            /// </summary>
            public string Name;
            /// <summary>
            /// Byte length of the payload that follows this record.
            /// </summary>
            public int DataSize;

            /// <summary>
            /// Translates between the stored name and the enum. The getter compares Name against
            /// each known tag and returns Unknown when none matches. The setter stores the tag for
            /// a value and throws for Unknown.
            /// </summary>
            public NamedBlockType BlockType
            {
                get
                {
                    // Names are compared exactly after BytesToString has trimmed trailing NULs
                    // from the 8 stored bytes. A stored "PxDPI" padded with three zeros therefore
                    // matches "PxDPI".
                    if ("PxStorag".Equals(Name))
                        return NamedBlockType.PxUserDataStorage;

                    if ("PxPUData".Equals(Name))
                        return NamedBlockType.PxPersistentUserData;

                    if ("PxDPI".Equals(Name))
                        return NamedBlockType.PxDpi;
                    else if ("PxImSize".Equals(Name))
                        return NamedBlockType.PxImageSize;

                    else if ("OiAnoDat".Equals(Name))
                        return NamedBlockType.OiAnnotData;
                    else if ("OiFilNam".Equals(Name))
                        return NamedBlockType.OiFileName;
                    else if ("OiDIB".Equals(Name))
                        return NamedBlockType.OiDib;
                    else if ("OiGroup".Equals(Name))
                        return NamedBlockType.OiGroup;
                    else if ("OiUGroup".Equals(Name))
                        return NamedBlockType.OiUGroup;
                    else if ("OiIndex".Equals(Name))
                        return NamedBlockType.OiIndex;
                    else if ("OiAnText".Equals(Name))
                        return NamedBlockType.OiText;
                    else if ("OiUText".Equals(Name))
                        return NamedBlockType.OiUText;

                    else if ("PxRndRct".Equals(Name))
                        return NamedBlockType.PxRoundRect;
                    else if ("PxFill".Equals(Name))
                        return NamedBlockType.PxFill;
                    else if ("PxFrame".Equals(Name))
                        return NamedBlockType.PxFrame;
                    else if ("PxFrDash".Equals(Name))
                        return NamedBlockType.PxFrameDash;
                    else if ("PxHideFl".Equals(Name))
                        return NamedBlockType.PxNoFill;
                    else if ("PxHideFr".Equals(Name))
                        return NamedBlockType.PxNoFrame;
                    else if ("PxData".Equals(Name))
                        return NamedBlockType.PxData;
                    else if ("PxIsPoly".Equals(Name))
                        return NamedBlockType.PxIsPolyline;
                    else if ("PxClosed".Equals(Name))
                        return NamedBlockType.PxIsClosed;

                    else if ("PxImAdjs".Equals(Name))
                        return NamedBlockType.PxImageAdjust;
                    else if ("PxImMask".Equals(Name))
                        return NamedBlockType.PxImageMask;
                    else if ("PxImTrns".Equals(Name))
                        return NamedBlockType.PxImageTransparencyColor;
                    else if ("PxArrwHd".Equals(Name))
                        return NamedBlockType.PxImageArrowHead;
                    else if ("PxArrwTl".Equals(Name))
                        return NamedBlockType.PxImageArrowTail;

                    else if ("PxTxSpac".Equals(Name))
                        return NamedBlockType.PxTextSpacing;
                    else if ("PxTxTabs".Equals(Name))
                        return NamedBlockType.PxTabs;
                    else if ("PxTxNsrt".Equals(Name))
                        return NamedBlockType.PxInsertPosition;
                    else if ("PxTxScPs".Equals(Name))
                        return NamedBlockType.PxScrollPosition;
                    else if ("PxPopup".Equals(Name))
                        return NamedBlockType.PxPopup;

                    else if ("PxCapTxt".Equals(Name))
                        return NamedBlockType.PxCaption;
                    else if ("PxUCapTx".Equals(Name))
                        return NamedBlockType.PxUCaption;
                    else if ("PxPopCap".Equals(Name))
                        return NamedBlockType.PxPopCaption;
                    else if ("PxUPopCp".Equals(Name))
                        return NamedBlockType.PxUPopCaption;

                    else if ("PxTxtFnt".Equals(Name))
                        return NamedBlockType.PxFont;
                    else if ("PxTxtFnU".Equals(Name))
                        return NamedBlockType.PxFontU;
                    else if ("PxCapFnt".Equals(Name))
                        return NamedBlockType.PxCaptionFont;
                    else if ("PxCapFnU".Equals(Name))
                        return NamedBlockType.PxCaptionFontU;
                    else if ("PxPopBck".Equals(Name))
                        return NamedBlockType.PxPopupBackground;
                    else if ("PxMirror".Equals(Name))
                        return NamedBlockType.PxTextMirror;
                    else if ("PxIsBox".Equals(Name))
                        return NamedBlockType.PxIsBox;
                    else if ("PxTxJust".Equals(Name))
                        return NamedBlockType.PxTextJustification;
                    else if ("PxCapInf".Equals(Name))
                        return NamedBlockType.PxCaptionInfo;
                    else if ("PxTextOr".Equals(Name))
                        return NamedBlockType.PxTextOrientation;
                    else if ("PxTextAs".Equals(Name))
                        return NamedBlockType.PxTextAscent;

                    else if ("PtArrwHd".Equals(Name))
                        return NamedBlockType.PtImageArrowHead;
                    else if ("PtArrwTl".Equals(Name))
                        return NamedBlockType.PtImageArrowTail;
                    else if ("PtTxVtAl".Equals(Name))
                        return NamedBlockType.PtTextVerticalAlignment;
                    else if ("PtLnClsd".Equals(Name))
                        return NamedBlockType.PtLineClosed;
                    else if ("PtIsLine".Equals(Name))
                        return NamedBlockType.PtIsLine;
                    else if ("PtImTrns".Equals(Name))
                        return NamedBlockType.PtImageTransparencyColor;
                    else if ("PtArrwFl".Equals(Name))
                        return NamedBlockType.PtArrowFill;
                    else if ("PtNoArFl".Equals(Name))
                        return NamedBlockType.PtNoArrowFill;

                    else if ("PxHRndRc".Equals(Name))
                        return NamedBlockType.PxHighlightRoundRect;
                    else if ("PxHFrame".Equals(Name))
                        return NamedBlockType.PxHighlightFrame;
                    else if ("PxHFrDsh".Equals(Name))
                        return NamedBlockType.PxHighlightFrameDash;
                    else if ("PxHHidFr".Equals(Name))
                        return NamedBlockType.PxHighlightNoFrame;

                    else
                        return NamedBlockType.Unknown;
                }

                // Inverse of the getter. Keep both lists in step when adding a tag: a value
                // without a case here makes the writers throw.
                set
                {
                    switch (value)
                    {
                        case WangNamedBlock.NamedBlockType.PxUserDataStorage:
                            Name = "PxStorag";
                            break;
                        case WangNamedBlock.NamedBlockType.PxPersistentUserData:
                            Name = "PxPUData";
                            break;
                        case WangNamedBlock.NamedBlockType.PxDpi:
                            Name = "PxDPI";
                            break;
                        case WangNamedBlock.NamedBlockType.PxImageSize:
                            Name = "PxImSize";
                            break;
                        case WangNamedBlock.NamedBlockType.OiAnnotData:
                            Name = "OiAnoDat";
                            break;
                        case WangNamedBlock.NamedBlockType.OiFileName:
                            Name = "OiFilNam";
                            break;
                        case WangNamedBlock.NamedBlockType.OiDib:
                            Name = "OiDIB";
                            break;
                        case WangNamedBlock.NamedBlockType.OiGroup:
                            Name = "OiGroup";
                            break;
                        case WangNamedBlock.NamedBlockType.OiUGroup:
                            Name = "OiUGroup";
                            break;
                        case WangNamedBlock.NamedBlockType.OiIndex:
                            Name = "OiIndex";
                            break;
                        case WangNamedBlock.NamedBlockType.OiText:
                            Name = "OiAnText";
                            break;
                        case WangNamedBlock.NamedBlockType.OiUText:
                            Name = "OiUText";
                            break;
                        case WangNamedBlock.NamedBlockType.PxRoundRect:
                            Name = "PxRndRct";
                            break;
                        case WangNamedBlock.NamedBlockType.PxFill:
                            Name = "PxFill";
                            break;
                        case WangNamedBlock.NamedBlockType.PxFrame:
                            Name = "PxFrame";
                            break;
                        case WangNamedBlock.NamedBlockType.PxFrameDash:
                            Name = "PxFrDash";
                            break;
                        case WangNamedBlock.NamedBlockType.PxNoFill:
                            Name = "PxHideFl";
                            break;
                        case WangNamedBlock.NamedBlockType.PxNoFrame:
                            Name = "PxHideFr";
                            break;
                        case WangNamedBlock.NamedBlockType.PxData:
                            Name = "PxData";
                            break;
                        case WangNamedBlock.NamedBlockType.PxIsPolyline:
                            Name = "PxIsPoly";
                            break;
                        case WangNamedBlock.NamedBlockType.PxIsClosed:
                            Name = "PxClosed";
                            break;
                        case WangNamedBlock.NamedBlockType.PxImageAdjust:
                            Name = "PxImAdjs";
                            break;
                        case WangNamedBlock.NamedBlockType.PxImageMask:
                            Name = "PxImMask";
                            break;
                        case WangNamedBlock.NamedBlockType.PxImageTransparencyColor:
                            Name = "PxImTrns";
                            break;
                        case WangNamedBlock.NamedBlockType.PxImageArrowHead:
                            Name = "PxArrwHd";
                            break;
                        case WangNamedBlock.NamedBlockType.PxImageArrowTail:
                            Name = "PxArrwTl";
                            break;
                        case WangNamedBlock.NamedBlockType.PxTextSpacing:
                            Name = "PxTxSpac";
                            break;
                        case WangNamedBlock.NamedBlockType.PxTabs:
                            Name = "PxTxTabs";
                            break;
                        case WangNamedBlock.NamedBlockType.PxInsertPosition:
                            Name = "PxTxNsrt";
                            break;
                        case WangNamedBlock.NamedBlockType.PxScrollPosition:
                            Name = "PxTxScPs";
                            break;
                        case WangNamedBlock.NamedBlockType.PxPopup:
                            Name = "PxPopup";
                            break;
                        case WangNamedBlock.NamedBlockType.PxCaption:
                            Name = "PxCapTxt";
                            break;
                        case WangNamedBlock.NamedBlockType.PxUCaption:
                            Name = "PxUCapTx";
                            break;
                        case WangNamedBlock.NamedBlockType.PxPopCaption:
                            Name = "PxPopCap";
                            break;
                        case WangNamedBlock.NamedBlockType.PxUPopCaption:
                            Name = "PxUPopCp";
                            break;
                        case WangNamedBlock.NamedBlockType.PxFont:
                            Name = "PxTxtFnt";
                            break;
                        case WangNamedBlock.NamedBlockType.PxFontU:
                            Name = "PxTxtFnU";
                            break;
                        case WangNamedBlock.NamedBlockType.PxCaptionFont:
                            Name = "PxCapFnt";
                            break;
                        case WangNamedBlock.NamedBlockType.PxCaptionFontU:
                            Name = "PxCapFnU";
                            break;
                        case WangNamedBlock.NamedBlockType.PxPopupBackground:
                            Name = "PxPopBck";
                            break;
                        case WangNamedBlock.NamedBlockType.PxTextMirror:
                            Name = "PxMirror";
                            break;
                        case WangNamedBlock.NamedBlockType.PxIsBox:
                            Name = "PxIsBox";
                            break;
                        case WangNamedBlock.NamedBlockType.PxTextJustification:
                            Name = "PxTxJust";
                            break;
                        case WangNamedBlock.NamedBlockType.PxCaptionInfo:
                            Name = "PxCapInf";
                            break;
                        case WangNamedBlock.NamedBlockType.PxTextOrientation:
                            Name = "PxTextOr";
                            break;
                        case WangNamedBlock.NamedBlockType.PxTextAscent:
                            Name = "PxTextAs";
                            break;
                        case WangNamedBlock.NamedBlockType.PtImageArrowHead:
                            Name = "PtArrwHd";
                            break;
                        case WangNamedBlock.NamedBlockType.PtImageArrowTail:
                            Name = "PtArrwTl";
                            break;
                        case WangNamedBlock.NamedBlockType.PtTextVerticalAlignment:
                            Name = "PtTxVtAl";
                            break;
                        case WangNamedBlock.NamedBlockType.PtLineClosed:
                            Name = "PtLnClsd";
                            break;
                        case WangNamedBlock.NamedBlockType.PtIsLine:
                            Name = "PtIsLine";
                            break;
                        case WangNamedBlock.NamedBlockType.PtImageTransparencyColor:
                            Name = "PtImTrns";
                            break;
                        case WangNamedBlock.NamedBlockType.PtArrowFill:
                            Name = "PtArrwFl";
                            break;
                        case WangNamedBlock.NamedBlockType.PtNoArrowFill:
                            Name = "PtNoArFl";
                            break;
                        case WangNamedBlock.NamedBlockType.PxHighlightRoundRect:
                            Name = "PxHRndRc";
                            break;
                        case WangNamedBlock.NamedBlockType.PxHighlightFrame:
                            Name = "PxHFrame";
                            break;
                        case WangNamedBlock.NamedBlockType.PxHighlightFrameDash:
                            Name = "PxHFrDsh";
                            break;
                        case WangNamedBlock.NamedBlockType.PxHighlightNoFrame:
                            Name = "PxHHidFr";
                            break;
                        default:
                            throw new SerializationException(AnnStrings.InvalidWangSerialObject);
                    }
                }
            }

            /// <summary>
            /// 8 name bytes plus the 4-byte payload size.
            /// </summary>
            public static int SizeOf
            {
                get
                {
                    return 12;
                }
            }

            /// <summary>
            /// Sets the payload size, then the tag name through the BlockType setter.
            /// </summary>
            public WangNamedBlock(NamedBlockType type, int dataSize)
            {
                this.DataSize = dataSize;
                this.BlockType = type;
            }

            public WangNamedBlock(BinaryReader reader) { BinaryRead(reader); }

            /// <summary>
            /// Reads only the 8-byte name and the payload size. The caller must then consume
            /// DataSize payload bytes to stay aligned with the next header.
            /// </summary>
            public void BinaryRead(BinaryReader reader)
            {
                this.Name = BytesToString(reader.ReadBytes(8), Encoding.ASCII);
                this.DataSize = reader.ReadInt32();
            }

            public void BinaryWrite(BinaryWriter writer)
            {
                // Names shorter than 8 bytes are zero-padded to fill the fixed field.
                writer.Write(StringToBytes(this.Name, Encoding.ASCII, 8), 0, 8);
                writer.Write(this.DataSize);
            }
        }

        /// <summary>
        /// Same 12-byte layout as WangNamedBlock but used for document-level properties. It has its
        /// own smaller tag set, which includes the version string and PxDocData.
        /// </summary>
        private class WangDefaultNamedBlock
        {
            /// <summary>
            /// Document-level tags; Unknown covers any other name and is skipped by
            /// ProcessDefaultNamedBlock.
            /// </summary>
            public enum DefaultBlockType
            {
                Unknown = 0,
                PxUserDataStorage,
                PxPersistentUserData,
                PxVersion,
                PxDocData,
                PxDpi,
                PxImageSize,
                OiGroup,
                OiUGroup,
                OiIndex,
            }

            /// <summary>
            /// The tag as read, trailing NULs trimmed.
            /// </summary>
            public string Name;
            public int DataSize;

            /// <summary>
            /// Same name-to-enum mapping as WangNamedBlock.BlockType, restricted to the
            /// document-level tags.
            /// </summary>
            public DefaultBlockType BlockType
            {
                get
                {
                    if ("OiGroup".Equals(Name))
                        return DefaultBlockType.OiGroup;
                    else if ("OiUGroup".Equals(Name))
                        return DefaultBlockType.OiUGroup;
                    else if ("OiIndex".Equals(Name))
                        return DefaultBlockType.OiIndex;
                    else if ("PxStorag".Equals(Name))
                        return DefaultBlockType.PxUserDataStorage;
                    else if ("PxPUData".Equals(Name))
                        return DefaultBlockType.PxPersistentUserData;
                    else if ("PxVerStr".Equals(Name))
                        return DefaultBlockType.PxVersion;
                    else if ("PxDocDat".Equals(Name))
                        return DefaultBlockType.PxDocData;
                    else if ("PxDPI".Equals(Name))
                        return DefaultBlockType.PxDpi;
                    else if ("PxImSize".Equals(Name))
                        return DefaultBlockType.PxImageSize;
                    else
                        return DefaultBlockType.Unknown;
                }

                // Throws for Unknown, so only the listed tags can be written.
                set
                {
                    switch (value)
                    {
                        case WangDefaultNamedBlock.DefaultBlockType.PxUserDataStorage:
                            Name = "PxStorag";
                            break;
                        case WangDefaultNamedBlock.DefaultBlockType.PxPersistentUserData:
                            Name = "PxPUData";
                            break;
                        case WangDefaultNamedBlock.DefaultBlockType.PxVersion:
                            Name = "PxVerStr";
                            break;
                        case WangDefaultNamedBlock.DefaultBlockType.PxDocData:
                            Name = "PxDocDat";
                            break;
                        case WangDefaultNamedBlock.DefaultBlockType.PxDpi:
                            Name = "PxDPI";
                            break;
                        case WangDefaultNamedBlock.DefaultBlockType.PxImageSize:
                            Name = "PxImSize";
                            break;
                        case WangDefaultNamedBlock.DefaultBlockType.OiGroup:
                            Name = "OiGroup";
                            break;
                        case WangDefaultNamedBlock.DefaultBlockType.OiUGroup:
                            Name = "OiUGroup";
                            break;
                        case WangDefaultNamedBlock.DefaultBlockType.OiIndex:
                            Name = "OiIndex";
                            break;
                        default:
                            throw new SerializationException(AnnStrings.InvalidWangSerialObject);
                    }
                }
            }

            /// <summary>
            /// 8 name bytes plus the 4-byte payload size.
            /// </summary>
            public static int SizeOf { get { return 12; } }

            /// <summary>
            /// Sets payload size and tag name for writing.
            /// </summary>
            public WangDefaultNamedBlock(DefaultBlockType type, int dataSize)
            {
                this.DataSize = dataSize;
                this.BlockType = type;
            }

            public WangDefaultNamedBlock(BinaryReader reader) { BinaryRead(reader); }

            /// <summary>
            /// Reads name and payload size; ProcessDefaultNamedBlock then reads or skips the
            /// payload.
            /// </summary>
            public void BinaryRead(BinaryReader reader)
            {
                this.Name = BytesToString(reader.ReadBytes(8), Encoding.ASCII);
                this.DataSize = reader.ReadInt32();
            }

            public void BinaryWrite(BinaryWriter writer)
            {
                writer.Write(StringToBytes(this.Name, Encoding.ASCII, 8), 0, 8);
                writer.Write(this.DataSize);
            }
        }

        /// <summary>
        /// Fixed 164-byte record that opens each annotation. It holds the kind, bounds, two
        /// colours, flags, line size, font and time stamp, and the named blocks that follow refine
        /// it.
        /// </summary>
        private class WangAnnotationMarkBlock
        {
            #region Wang Mark Enums
            /// <summary>
            /// Annotation kinds as stored in the file. ProcessAnnotationMarkBlock maps most of them
            /// to annotation types; Form, ImageReference, TextFromFile, Unknown and undefined
            /// values are skipped.
            /// </summary>
            public enum MarkType
            {
                Unknown = 0,
                ImageEmbedded = 1,
                ImageReference = 2,
                StraightLine = 3,
                FreehandLine = 4,
                HollowRectangle = 5,
                FilledRectangle = 6,
                TypedText = 7,
                TextFromFile = 8,
                TextStamp = 9,
                Note = 10,
                Form = 12,
            }
            #endregion Wang Mark Enums

            #region Wang Mark Data Members
            /// <summary>
            /// Kind read from the first int of the record.
            /// </summary>
            public MarkType AnnotationType;

            /// <summary>
            /// Stored as left, top, right, bottom, and normalised on reading to a non-negative
            /// width and height.
            /// </summary>
            public Rectangle Bounds;

            /// <summary>
            /// Meaning depends on the kind. Color1 is the line colour of lines and hollow
            /// rectangles, the fill of filled rectangles, the back colour of notes and the text
            /// colour of other text. Color2 holds the other colour.
            /// </summary>
            public Color Color1;
            public Color Color2;

            /// <summary>
            /// Stored as a 32-bit int; it decides highlight types and halves opaque alphas to 127
            /// when read.
            /// </summary>
            public bool Highlighting;
            public bool Transparent;

            /// <summary>
            /// Line width in whole units. Lines read 0 as 1, and negative values make the stream
            /// invalid.
            /// </summary>
            public int LineSize;
            public LogFont Font;

            /// <summary>
            /// Time stamp in UTC; it is not copied into any annotation.
            /// </summary>
            public System.DateTime Time;

            /// <summary>
            /// Copied into each annotation's m_Visible field.
            /// </summary>
            public bool Visible;
            #endregion Wang Mark Data Members

            #region Constructors
            /// <summary>
            /// Defaults for writing: black and white colours, line size 1, an empty font record,
            /// the current UTC time and visible.
            /// </summary>
            public WangAnnotationMarkBlock(MarkType type)
            {
                AnnotationType = type;
                Bounds = new Rectangle(0, 0, 0, 0);
                Color1 = Color.Black;
                Color2 = Color.White;
                LineSize = 1;
                Font = new LogFont("", 0);
                Time = DateTime.UtcNow;
                Visible = true;
            }
            #endregion Constructors

            #region Properties
            /// <summary>
            /// 104 bytes of fixed fields plus the 60-byte font record. Parse rejects mark headers
            /// of any other size.
            /// </summary>
            public static int SizeOf
            {
                get
                {
                    return 104 + LogFont.SizeOf;
                }
            }
            #endregion Properties

            #region IBinaryStreamable Members

            public WangAnnotationMarkBlock(BinaryReader reader) { BinaryRead(reader); }

            /// <summary>
            /// Reads the fields in file order. Every read must stay, even of discarded fields,
            /// because the record size is fixed and a missing read would shift all later blocks.
            /// </summary>
            public void BinaryRead(BinaryReader reader)
            {
                this.AnnotationType = (MarkType)reader.ReadInt32();

                // The file holds edges, so width and height are found by subtracting left and top
                // from right and bottom.
                this.Bounds.X = reader.ReadInt32();
                this.Bounds.Y = reader.ReadInt32();
                this.Bounds.Width = reader.ReadInt32() - this.Bounds.X;
                this.Bounds.Height = reader.ReadInt32() - this.Bounds.Y;

                // Reversed edges are flipped. With left 100 and right 40 the width is -60, so X
                // becomes Right (100 - 60 = 40) and the width becomes 60.
                if (this.Bounds.Width < 0)
                {
                    this.Bounds.X = this.Bounds.Right;
                    this.Bounds.Width = -this.Bounds.Width;
                }
                if (this.Bounds.Height < 0)
                {
                    this.Bounds.Y = this.Bounds.Bottom;
                    this.Bounds.Height = -this.Bounds.Height;
                }

                // Colours are stored in B, G, R, A byte order.
                byte B = reader.ReadByte();
                byte G = reader.ReadByte();
                byte R = reader.ReadByte();
                byte A = reader.ReadByte();
                this.Color1 = Color.FromArgb((int)A, (int)R, (int)G, (int)B);
                B = reader.ReadByte();
                G = reader.ReadByte();
                R = reader.ReadByte();
                A = reader.ReadByte();
                this.Color2 = Color.FromArgb((int)A, (int)R, (int)G, (int)B);

                // Flags are 32-bit integers, and any non-zero value means true.
                this.Highlighting = (0 != reader.ReadInt32());
                this.Transparent = (0 != reader.ReadInt32());

                // Line width as a plain int.
                this.LineSize = reader.ReadInt32();
                reader.ReadInt32(); // *fill bytes
                reader.ReadInt32();
                this.Font = new LogFont(reader);
                // Int between the font record and the time stamp, read and discarded.
                reader.ReadInt32();

                // The stored value counts units of 10 ticks (one microsecond) since the Unix epoch
                // in UTC. A value of 1,000,000 is one second after the epoch.
                this.Time = new DateTime((reader.ReadInt32() * 10L) + new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).Ticks, DateTimeKind.Utc);

                // Visibility flag, any non-zero value meaning visible.
                this.Visible = (0 != reader.ReadInt32());

                // unknown data, only read to keep the stream position
                reader.ReadInt32();
                // Five longs, 40 bytes, bring the record to its fixed 164-byte size.
                reader.ReadInt64();
                reader.ReadInt64();
                reader.ReadInt64();
                reader.ReadInt64();
                reader.ReadInt64();
            }

            /// <summary>
            /// Writes the same 164-byte layout BinaryRead reads. Bounds are stored as edges, and
            /// zeros go into every field BinaryRead discards.
            /// </summary>
            public void BinaryWrite(BinaryWriter writer)
            {
                writer.Write((int)this.AnnotationType);
                // Rectangle.Right and Bottom are X + Width and Y + Height, the edges BinaryRead
                // subtracts from.
                writer.Write(this.Bounds.Left);
                writer.Write(this.Bounds.Top);
                writer.Write(this.Bounds.Right);
                writer.Write(this.Bounds.Bottom);

                writer.Write(this.Color1.B);
                writer.Write(this.Color1.G);
                writer.Write(this.Color1.R);
                writer.Write(this.Color1.A);

                writer.Write(this.Color2.B);
                writer.Write(this.Color2.G);
                writer.Write(this.Color2.R);
                writer.Write(this.Color2.A);

                // Booleans are written as the ints 1 or 0.
                writer.Write(this.Highlighting ? 1 : 0);
                writer.Write(this.Transparent ? 1 : 0);

                writer.Write(this.LineSize);
                writer.Write(0);
                writer.Write(0);

                // The 60-byte font record sits between the two zero ints and the int that precedes
                // the time stamp.
                this.Font.BinaryWrite(writer);

                writer.Write(0);
                writer.Write((int)(this.Time.Ticks - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).Ticks) / 10);
                writer.Write(this.Visible ? 1 : 0);
                writer.Write(0);

                // Five zero longs fill the 40 trailing bytes BinaryRead skips.
                writer.Write(0L);
                writer.Write(0L);
                writer.Write(0L);
                writer.Write(0L);
                writer.Write(0L);
            }
            #endregion IBinaryStreamable Members
        }
        #endregion Wang Decoding data

        #region Constructors/Destructor/accessors
        // ********************************IFormatter**********************************

        public WangFormatter()
        {
            // Without a caller context, a file context with a fresh AnnotationSerializationContext
            // is used, so both directions can record format and version.
            m_Context = new StreamingContext(StreamingContextStates.File, new AnnotationSerializationContext());
            InitVarTypes();
        }

        /// <summary>
        /// Uses the given context. Format and version are recorded only if its Context object is an
        /// AnnotationSerializationContext.
        /// </summary>
        public WangFormatter(StreamingContext context)
        {
            m_Context = context;
            InitVarTypes();
        }

        /// <summary>
        /// Fills the type table used by GetVarType. Types not listed are written as strings through
        /// ToString, so they come back from the file as strings.
        /// </summary>
        private void InitVarTypes()
        {
            m_varTypes = new Hashtable();
            m_varTypes.Add(typeof(byte), VarEnum.VT_UI1);
            m_varTypes.Add(typeof(bool), VarEnum.VT_BOOL);
            m_varTypes.Add(typeof(short), VarEnum.VT_I2);
            m_varTypes.Add(typeof(ushort), VarEnum.VT_UI2);
            m_varTypes.Add(typeof(int), VarEnum.VT_I4);
            m_varTypes.Add(typeof(uint), VarEnum.VT_UI4);
            m_varTypes.Add(typeof(long), VarEnum.VT_I8);
            m_varTypes.Add(typeof(ulong), VarEnum.VT_UI8);
            m_varTypes.Add(typeof(float), VarEnum.VT_R4);
            m_varTypes.Add(typeof(double), VarEnum.VT_R8);
            m_varTypes.Add(typeof(string), VarEnum.VT_BSTR);
            // Byte arrays combine the array flag with VT_UI1. WriteVariant writes them as a
            // length-prefixed block, and ReadVariant returns them as byte[].
            m_varTypes.Add(typeof(byte[]), (VarEnum)(VarEnum.VT_ARRAY | VarEnum.VT_UI1));
        }

        /// <summary>
        /// Layer name written for the document and for items without a layer. Parse compares
        /// m_DefaultLayer against it to tell whether the file has already supplied a layer.
        /// </summary>
        private static string DefaultLayer { get { return AnnStrings.PropValBracedUntitled; } }

        #endregion Constructors/Destructor/accessors

        #region IFormatter Members

        /// <summary>
        /// No binder is used; assigning one has no effect.
        /// </summary>
        public SerializationBinder Binder { get { return null; } set { } }

        /// <summary>
        /// Replacing the context affects the next Serialize or Deserialize call.
        /// </summary>
        public StreamingContext Context { get { return m_Context; } set { m_Context = value; } }

        /// <summary>
        /// No surrogate selector is used; assigning one has no effect.
        /// </summary>
        public ISurrogateSelector SurrogateSelector { get { return null; } set { } }

        /// <summary>
        /// Reads a whole stream and returns the rebuilt AnnotationDocument. Parse only collects
        /// field values, and InstantiateObjects creates objects afterwards, so a failure while
        /// parsing produces no partial document.
        /// </summary>
        public object Deserialize(Stream serializationStream)
        {
            if (serializationStream == null) throw new ArgumentNullException("serializationStream");
            // Emptiness can only be checked on seekable streams; an empty non-seekable stream
            // fails later when its header cannot be read.
            if (serializationStream.CanSeek)
            {
                if (serializationStream.Length == 0L)
                {
                    throw new SerializationException(AnnStrings.EmptyStream);
                }
            }

            // The reader is not disposed, so the caller's stream stays open.
            m_Reader = new BinaryReader(serializationStream);
            // Marks the caller's context as holding this storage format.
            if (m_Context.Context is AnnotationSerializationContext)
            {
                ((AnnotationSerializationContext)m_Context.Context).Format = AnnotationStorageFormat.Wang;
            }

            // A stream that ends inside a record raises EndOfStreamException from the reader, and
            // it is reported as invalid data. An end between records is handled inside Parse.
            try
            {
                Parse();
            }
            catch (EndOfStreamException ex)
            {
                throw new SerializationException(AnnStrings.InvalidWangStreamData, ex);
            }

            // Runs only after the whole stream has parsed without error.
            return InstantiateObjects();
        }

        /// <summary>
        /// Writes graph as a stream this formatter can read back. The serialization manager must
        /// exist before FillMembersInfo, which registers objects with it. Document blocks are
        /// written first, then one mark block and its named blocks per item.
        /// </summary>
        public void Serialize(Stream serializationStream, object graph)
        {
            if (serializationStream == null) throw new ArgumentNullException("serializationStream");
            if (graph == null) throw new ArgumentNullException("graph");
            // Only AnnotationDocument graphs are supported.
            if (graph is AnnotationDocument == false)
            {
                throw new SerializationException(AnnStrings.InvalidWangSerialObject);
            }

            // Not disposed, so the caller's stream stays open after writing.
            m_Writer = new BinaryWriter(serializationStream);
            if (m_Context.Context is AnnotationSerializationContext)
            {
                AnnotationSerializationContext asc = (AnnotationSerializationContext)m_Context.Context;
                asc.Format = AnnotationStorageFormat.Wang;
                // The version recorded is that of the executing assembly, the same value
                // SerializeDocumentInfo writes in the PxVersion block.
                asc.Version = Assembly.GetExecutingAssembly().GetName().Version;
            }
            m_SerializationManager = new SerializationObjectManager(m_Context);

            m_Writer.Write((int)0);     // first block size should be zero
            m_Writer.Write((int)1);     // seems to always be one for annotations

            // Order matters: FillMembersInfo fills the lists that both writers read, and document
            // blocks must precede every mark.
            FillMembersInfo(graph);
            SerializeDocumentInfo();
            SerializeAnnotations();
            // Raises the serialized events of every object registered in FillMembersInfo, once all
            // bytes have been written.
            m_SerializationManager.RaiseOnSerializedEvent();
        }

        #endregion IFormatter Members

        /// <summary>
        /// Reads the stream header, then loops over records until the stream ends between records.
        /// Each mark block finishes the pending annotation and starts a new one; named blocks fill
        /// the pending annotation; default named blocks fill the document. After the loop the last
        /// pending annotation is finished.
        /// </summary>
        private void Parse()
        {
            // All per-call state is reset here, so the same instance can be reused for another
            // Deserialize.
            m_DocMembers = FormatterServices.GetSerializableMembers(typeof(AnnotationDocument), m_Context);
            m_DocObjects = new object[m_DocMembers.Length];
            m_AnnotsType = new List<Type>();
            m_AnnotsMembers = new List<MemberInfo[]>();
            m_AnnotsObjects = new List<object[]>();
            m_AnnotType = null;
            m_AnnotMembers = null;
            m_AnnotObjects = null;
            m_WangPixVersion = 0;
            m_SkippedAnnotation = false;
            // Each parse starts from the default layer until a document layer block replaces it.
            m_DefaultLayer = DefaultLayer;
            // The first header int is ignored; Serialize writes 0 there.
            m_Reader.ReadInt32();
            // The second header int must be 1, as Serialize writes.
            if (1 != m_Reader.ReadInt32())
            {
                throw new SerializationException(AnnStrings.InvalidWangStreamData);
            }

            while (true)
            {
                WangBlockDataHeader blockHeader;
                // Only the header read is guarded. The stream may end cleanly between records, but
                // an end inside a record propagates to Deserialize as invalid data.
                try
                {
                    blockHeader = new WangBlockDataHeader(m_Reader);
                }
                catch (EndOfStreamException)
                {
                    break;
                }

                switch (blockHeader.BlockType)
                {
                    case WangBlockDataHeader.WangBlockDataType.DefaultNamedBlock:
                        // The header's size must equal the fixed record size, which catches
                        // misaligned or foreign data before the record is read.
                        if (blockHeader.BlockSize != WangDefaultNamedBlock.SizeOf)
                        {
                            throw new SerializationException(AnnStrings.InvalidWangStreamData);
                        }
                        // A document block ends any skipped annotation, so any named blocks after
                        // it need a new mark first.
                        m_SkippedAnnotation = false;
                        ProcessDefaultNamedBlock(new WangDefaultNamedBlock(m_Reader));
                        break;
                    case WangBlockDataHeader.WangBlockDataType.AnnotationMark:
                        if (blockHeader.BlockSize != WangAnnotationMarkBlock.SizeOf)
                        {
                            throw new SerializationException(AnnStrings.InvalidWangStreamData);
                        }
                        m_SkippedAnnotation = false;
                        // The whole mark record is read before ProcessAnnotationMarkBlock finishes
                        // the previous item.
                        ProcessAnnotationMarkBlock(new WangAnnotationMarkBlock(m_Reader));
                        break;
                    case WangBlockDataHeader.WangBlockDataType.NamedBlock:
                        if (blockHeader.BlockSize != WangNamedBlock.SizeOf)
                        {
                            throw new SerializationException(AnnStrings.InvalidWangStreamData);
                        }
                        // A named block must follow a mark that is either being built or being
                        // skipped; otherwise the stream is invalid.
                        if (m_SkippedAnnotation == false && m_AnnotType == null)
                        {
                            throw new SerializationException(AnnStrings.InvalidWangStreamData);
                        }
                        // The record is read here; ProcessNamedBlock reads its payload.
                        ProcessNamedBlock(new WangNamedBlock(m_Reader));
                        break;
                    // Unreachable for headers read by WangBlockDataHeader, which already rejects
                    // other kinds, but it keeps the switch total.
                    default:
                        throw new SerializationException(AnnStrings.InvalidWangStreamData);
                }
            }

            // The last annotation has no following mark to finish it.
            FinishAnnotationItem();
        }

        /// <summary>
        /// Reads one VARIANT in the layout WriteVariant uses: a 16-bit type code followed by its
        /// value. Error, currency and date values are read past and returned as null, as is an
        /// empty string or array. A null reader returns null without reading.
        /// </summary>
        private object ReadVariant(BinaryReader reader)
        {
            if (reader == null)
                return null;

            VarEnum type = (VarEnum)reader.ReadInt16();
            object ret = null;

            switch (type)
            {
                // Object references cannot be stored in a file, so these codes make the stream
                // invalid.
                case VarEnum.VT_DISPATCH:
                case VarEnum.VT_UNKNOWN:
                    throw new SerializationException(AnnStrings.InvalidWangStreamData);
                case VarEnum.VT_I1:
                case VarEnum.VT_UI1:
                    ret = reader.ReadByte();
                    break;
                case VarEnum.VT_I2:
                    ret = reader.ReadInt16();
                    break;
                case VarEnum.VT_UI2:
                    ret = reader.ReadUInt16();
                    break;
                case VarEnum.VT_BOOL:
                    // Any non-zero 16-bit value counts as true; WriteVariant writes -1.
                    ret = (reader.ReadInt16() != 0);
                    break;
                case VarEnum.VT_I4:
                case VarEnum.VT_INT:
                    ret = reader.ReadInt32();
                    break;
                case VarEnum.VT_UI4:
                case VarEnum.VT_UINT:
                    ret = reader.ReadUInt32();
                    break;
                case VarEnum.VT_R4:
                    ret = reader.ReadSingle();
                    break;
                // VT_ERROR consumes 4 bytes and yields null.
                case VarEnum.VT_ERROR:
                    reader.ReadInt32();
                    break;
                case VarEnum.VT_I8:
                    ret = reader.ReadInt64();
                    break;
                case VarEnum.VT_UI8:
                    ret = reader.ReadUInt64();
                    break;
                case VarEnum.VT_R8:
                    ret = reader.ReadDouble();
                    break;
                // Currency and date values consume 8 bytes and yield null.
                case VarEnum.VT_CY:
                case VarEnum.VT_DATE:
                    reader.ReadDouble();
                    break;
                // Every other code, including BSTR and byte arrays, carries a 32-bit byte length
                // that covers the data and a 2-byte terminator. For a length of 6, 4 data bytes
                // are read and then the 2-byte terminator. A length of 0 reads nothing and yields
                // null.
                default:
                    int len = reader.ReadInt32();
                    if (len > 0)
                    {
                        byte[] bytes = reader.ReadBytes(len - 2);
                        reader.ReadInt16();
                        // Only BSTR is decoded as UTF-16; any other code returns the raw bytes.
                        if (VarEnum.VT_BSTR == type)
                            ret = BytesToString(bytes, Encoding.Unicode);
                        else
                            ret = bytes;
                    }
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Looks up the VARIANT code for a CLR type; types missing from the table fall back to
        /// BSTR.
        /// </summary>
        private VarEnum GetVarType(Type type)
        {
            if (m_varTypes.ContainsKey(type) == false)
                return VarEnum.VT_BSTR;
            return (VarEnum)m_varTypes[type];
        }

        /// <summary>
        /// Writes the type code and value in the layout ReadVariant reads. Null is written as a
        /// BSTR of length 0, which ReadVariant returns as null.
        /// </summary>
        private void WriteVariant(object var, BinaryWriter writer)
        {
            VarEnum type = VarEnum.VT_BSTR;
            if (var != null)
                type = GetVarType(var.GetType());

            // The code is written as 16 bits, which the byte-array code (VT_ARRAY | VT_UI1) fits.
            writer.Write((Int16)type);
            switch (type)
            {
                case VarEnum.VT_BOOL:
                    // True is written as -1 (all bits set), false as 0.
                    writer.Write(((bool)var) ? (Int16)(-1) : (Int16)0);
                    break;
                case VarEnum.VT_I1:
                case VarEnum.VT_UI1:
                    writer.Write((byte)var);
                    break;
                case VarEnum.VT_I2:
                    writer.Write((Int16)var);
                    break;
                case VarEnum.VT_UI2:
                    writer.Write((UInt16)var);
                    break;
                case VarEnum.VT_I4:
                case VarEnum.VT_ERROR:
                case VarEnum.VT_INT:
                    writer.Write((Int32)var);
                    break;
                case VarEnum.VT_UI4:
                case VarEnum.VT_UINT:
                    writer.Write((UInt32)var);
                    break;
                case VarEnum.VT_R4:
                    writer.Write((float)var);
                    break;
                case VarEnum.VT_I8:
                    writer.Write((Int64)var);
                    break;
                case VarEnum.VT_UI8:
                    writer.Write((UInt64)var);
                    break;
                // Currency and date codes are not in the type table, so only doubles reach this
                // branch in practice.
                case VarEnum.VT_R8:
                case VarEnum.VT_CY:
                case VarEnum.VT_DATE:
                    writer.Write((double)var);
                    break;
                default:
                    byte[] bytes;
                    // Byte arrays get their length plus 2 for the zero terminator written after
                    // them; 10 bytes are written with a length of 12.
                    if (type == (VarEnum)(VarEnum.VT_ARRAY | VarEnum.VT_UI1))
                    {
                        bytes = (byte[])var;
                        writer.Write(bytes.Length + 2);
                        writer.Write(bytes);
                        writer.Write((Int16)0);
                    }
                    else
                    {
                        // Other values are written as their ToString text with a NUL added. "ab"
                        // gives 6 bytes of UTF-16 and a length of 6.
                        if (var != null)
                        {
                            string str = var.ToString();
                            int size = Encoding.Unicode.GetByteCount(str + "\0");
                            writer.Write(size);
                            writer.Write(StringToBytes(str + "\0", Encoding.Unicode, size), 0, size);
                        }
                        else
                        {
                            // Null writes a zero length and no bytes.
                            writer.Write((int)0);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Reads a 32-bit count and then that many key and value variants into dict. Pairs whose
        /// key reads as null are dropped.
        /// </summary>
        private void ReadUserDataStorage(BinaryReader reader, SyncDictionary<object, object> dict)
        {
            int itemCount = reader.ReadInt32();
            if (itemCount == 0)
            {
                return;
            }
            for (int i = 0; i < itemCount; ++i)
            {
                object key = ReadVariant(reader);
                object val = ReadVariant(reader);
                // Values may be null; only keys are checked.
                if (key != null) dict.Add(key, val);
            }
        }

        /// <summary>
        /// Writes the count and then each key and value as variants. For an empty dictionary
        /// nothing at all is written, not even the count, so both callers only call it for
        /// non-empty dictionaries.
        /// </summary>
        private void WriteUserDataStorage(SyncDictionary<object, object> dict, BinaryWriter writer)
        {
            int count = dict.Count;
            if (count == 0)
                return;
            writer.Write(count);
            foreach (KeyValuePair<object, object> pair in dict)
            {
                WriteVariant(pair.Key, writer);
                WriteVariant(pair.Value, writer);
            }
        }

        /// <summary>
        /// Applies one document-level block to m_DocObjects or to the formatter state. Unknown tags
        /// are skipped by DataSize so the next header stays aligned; known tags are read by the
        /// payload layout of their tag.
        /// </summary>
        private void ProcessDefaultNamedBlock(WangDefaultNamedBlock block)
        {
            int index;
            switch (block.BlockType)
            {
                case WangDefaultNamedBlock.DefaultBlockType.PxUserDataStorage:
                    // Variant form of the user data. An existing dictionary is cleared and
                    // refilled, so a second block of this kind replaces the first.
                    index = MemberInfoIndex(m_DocMembers, "m_PersistentUserData", typeof(SyncDictionary<object, object>));
                    if (index >= 0)
                    {
                        if (m_DocObjects[index] == null)
                        {
                            m_DocObjects[index] = new SyncDictionary<object, object>();
                        }
                        else
                        {
                            ((SyncDictionary<object, object>)m_DocObjects[index]).Clear();
                        }
                        ReadUserDataStorage(m_Reader, (SyncDictionary<object, object>)m_DocObjects[index]);
                    }
                    break;
                // BinaryFormatter form of the same dictionary. Serialize writes it after the
                // variant form, so when both are present this one replaces the dictionary built
                // from the variant block.
                case WangDefaultNamedBlock.DefaultBlockType.PxPersistentUserData:
                    index = MemberInfoIndex(m_DocMembers, "m_PersistentUserData", typeof(SyncDictionary<object, object>));
                    if (index >= 0)
                    {
                        // Exactly DataSize bytes are copied into a separate stream, so the
                        // formatter cannot read past the block.
                        MemoryStream memStream = new MemoryStream(m_Reader.ReadBytes(block.DataSize));
                        BinaryFormatter formatter = new BinaryFormatter();
                        // The binder resolves the type names stored in the payload.
                        formatter.Binder = new SyncDictionaryDeserializationBinder();
                        m_DocObjects[index] = formatter.Deserialize(memStream);
                        memStream.Dispose();
                    }
                    break;
                case WangDefaultNamedBlock.DefaultBlockType.PxVersion:
                    // The payload is ASCII text that must parse as a System.Version; otherwise the
                    // Version constructor throws.
                    String verStr = BytesToString(m_Reader.ReadBytes(block.DataSize), Encoding.ASCII);
                    if (String.Compare(verStr, "5PRJ.$Archive: /4.1/SRC/PIXANNOT/PIXANNOT.CHG $.$Revision: 11 $", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        //cycle the version string die to the rev number being dynamic
                        //but the formater changes sucessful for the last version.
                        verStr = @"6.4";
                    }
                    // The version goes both into the caller's context and into the document's
                    // m_Version field.
                    if (m_Context.Context is AnnotationSerializationContext)
                    {
                        ((AnnotationSerializationContext)m_Context.Context).Version = new Version(verStr);
                    }
                    index = MemberInfoIndex(m_DocMembers, "m_Version", typeof(Version));
                    if (index >= 0)
                    {
                        m_DocObjects[index] = new Version(verStr);
                    }
                    break;
                case WangDefaultNamedBlock.DefaultBlockType.PxDocData:
                    // Only the first 4 bytes of the payload are read. Serialize writes this block
                    // with a 4-byte payload holding 1.
                    m_WangPixVersion = m_Reader.ReadInt32();
                    break;
                case WangDefaultNamedBlock.DefaultBlockType.PxDpi:
                    // The payload must be four 32-bit values: X numerator, X denominator, Y
                    // numerator, Y denominator.
                    if (block.DataSize != 16)
                    {
                        throw new SerializationException(AnnStrings.InvalidWangStreamData);
                    }
                    else
                    {
                        int xNumerator = m_Reader.ReadInt32();
                        int xDenominator = m_Reader.ReadInt32();
                        int yNumerator = m_Reader.ReadInt32();
                        int yDenominator = m_Reader.ReadInt32();
                        // A zero denominator is read as 1, after which every part must be
                        // positive. 600/2 and 300/1 give a referenced DPI of (300, 300).
                        if (xDenominator == 0) xDenominator = 1;
                        if (yDenominator == 0) yDenominator = 1;
                        if (xNumerator <= 0 || xDenominator <= 0 || yNumerator <= 0 || yDenominator <= 0)
                        {
                            throw new SerializationException(AnnStrings.InvalidWangStreamData);
                        }
                        index = MemberInfoIndex(m_DocMembers, "m_ReferencedDpi", typeof(PointF));
                        if (index >= 0)
                        {
                            // Each axis is numerator divided by denominator in float.
                            m_DocObjects[index] = new PointF((float)xNumerator / (float)xDenominator, ((float)yNumerator / (float)yDenominator));
                        }
                    }
                    break;
                case WangDefaultNamedBlock.DefaultBlockType.PxImageSize:
                    // The payload must be two positive 32-bit values, width then height.
                    if (block.DataSize != 8)
                    {
                        throw new SerializationException(AnnStrings.InvalidWangStreamData);
                    }
                    else
                    {
                        int width = m_Reader.ReadInt32();
                        int height = m_Reader.ReadInt32();
                        if (width <= 0 || height <= 0)
                        {
                            throw new SerializationException(AnnStrings.InvalidWangStreamData);
                        }
                        index = MemberInfoIndex(m_DocMembers, "m_ReferencedImageSize", typeof(Size));
                        if (index >= 0)
                        {
                            m_DocObjects[index] = new Size(width, height);
                        }
                    }
                    break;
                case WangDefaultNamedBlock.DefaultBlockType.OiGroup:
                    // Only the first layer name the file supplies is kept. Once m_DefaultLayer
                    // holds a name other than DefaultLayer, later OiGroup blocks are skipped.
                    if (DefaultLayer.Equals(m_DefaultLayer) == false)
                    {
                        //treat as uninterested data, skip
                        m_Reader.ReadBytes(block.DataSize);
                    }
                    else
                    {
                        // Decoded with the system code page, with trailing NULs trimmed.
                        m_DefaultLayer = BytesToString(m_Reader.ReadBytes(block.DataSize), Encoding.Default);
                    }
                    break;
                case WangDefaultNamedBlock.DefaultBlockType.OiUGroup:
                    // Payload layout: a 32-bit byte count, that many single-byte characters
                    // (skipped), then the UTF-16 name in the remaining DataSize - size - 4 bytes.
                    // This block always replaces the layer name.
                    int size = m_Reader.ReadInt32();
                    m_Reader.ReadBytes(size);
                    m_DefaultLayer = BytesToString(m_Reader.ReadBytes(block.DataSize - size - 4), Encoding.Unicode);
                    break;
                case WangDefaultNamedBlock.DefaultBlockType.Unknown:
                default:
                    // Unknown tags are skipped by their payload size.
                    m_Reader.ReadBytes(block.DataSize);
                    break;
            }
        }

        /// <summary>
        /// Switches the pending annotation to newType while keeping the values already collected.
        /// Each serializable field of newType takes the value of the old field with a matching name
        /// and type, and fields without a match start as null. Does nothing when no annotation is
        /// pending.
        /// </summary>
        private void ChangeAnnotType(Type newType)
        {
            if (m_AnnotType == null || m_AnnotMembers == null || m_AnnotObjects == null)
                return;

            MemberInfo[] newAnnotMembers = FormatterServices.GetSerializableMembers(newType, m_Context);
            object[] newAnnotObjects = new object[newAnnotMembers.Length];
            for (int i = 0; i < newAnnotMembers.Length; ++i)
            {
                // Matching uses the new member's full name and field type, compared as
                // MemberInfoIndex does.
                int index = MemberInfoIndex(m_AnnotMembers, newAnnotMembers[i].Name, ((FieldInfo)newAnnotMembers[i]).FieldType);
                if (index < 0)
                {
                    newAnnotObjects[i] = null;
                }
                else
                {
                    newAnnotObjects[i] = m_AnnotObjects[index];
                }
            }

            // All three pending-annotation fields are replaced together so they stay in step.
            m_AnnotType = newType;
            m_AnnotMembers = newAnnotMembers;
            m_AnnotObjects = newAnnotObjects;
        }

        /// <summary>
        /// Finishes the pending annotation and starts a new one from the mark. It picks the
        /// annotation type from the mark kind and colours, gets that type's serializable fields,
        /// and fills bounds, visibility, layer, an empty unknown-data list and the type's line and
        /// colour defaults. Later named blocks then adjust these values.
        /// </summary>
        private void ProcessAnnotationMarkBlock(WangAnnotationMarkBlock block)
        {
            int index;

            // Must come first: it moves the previous annotation into the finished lists before
            // m_AnnotType is overwritten.
            FinishAnnotationItem();

            switch (block.AnnotationType)
            {
                case WangAnnotationMarkBlock.MarkType.FilledRectangle:
                case WangAnnotationMarkBlock.MarkType.HollowRectangle:
                    // A filled rectangle becomes a highlight when flagged. Otherwise a fully
                    // opaque or fully transparent Color1 marks a redaction and a partly
                    // transparent one a plain box: alpha 255 gives RedactAnnotation, alpha 127
                    // gives BoxAnnotation.
                    if (WangAnnotationMarkBlock.MarkType.FilledRectangle == block.AnnotationType)
                    {
                        if (block.Highlighting)
                            m_AnnotType = typeof(HighlightAnnotation);
                        else
                        {
                            if ((block.Color1.A == 255) || (0 == block.Color1.A))
                            {
                                m_AnnotType = typeof(RedactAnnotation);
                            }
                            else
                            {
                                m_AnnotType = typeof(BoxAnnotation);
                            }
                        }
                    }
                    else
                    {
                        m_AnnotType = typeof(BoxAnnotation);
                    }

                    // Field arrays are rebuilt for the chosen type. Each value below is set only
                    // if the type has a field of that name and type, so missing fields are passed
                    // over rather than failing.
                    m_AnnotMembers = FormatterServices.GetSerializableMembers(m_AnnotType, m_Context);
                    m_AnnotObjects = new object[m_AnnotMembers.Length];

                    index = MemberInfoIndex(m_AnnotMembers, "m_Bounds", typeof(RectangleF));
                    if (index >= 0)
                    {
                        // Integer mark bounds convert to RectangleF.
                        m_AnnotObjects[index] = (RectangleF)block.Bounds;
                    }
                    index = MemberInfoIndex(m_AnnotMembers, "m_Visible", typeof(bool));
                    if (index >= 0)
                    {
                        m_AnnotObjects[index] = block.Visible;
                    }
                    index = MemberInfoIndex(m_AnnotMembers, "m_Layer", typeof(string));
                    if (index >= 0)
                    {
                        // Every annotation starts on the current document layer; an OiGroup or
                        // OiUGroup block may replace it.
                        m_AnnotObjects[index] = m_DefaultLayer;
                    }
                    index = MemberInfoIndex(m_AnnotMembers, "m_UnknownData", typeof(List<byte[]>));
                    if (index >= 0)
                    {
                        // Each item gets its own empty unknown-data list.
                        m_AnnotObjects[index] = new List<byte[]>();
                    }

                    if (block.AnnotationType == WangAnnotationMarkBlock.MarkType.HollowRectangle)
                    {
                        // A hollow rectangle needs a positive line size; zero or less makes the
                        // stream invalid.
                        if (block.LineSize <= 0)
                        {
                            throw new SerializationException(AnnStrings.InvalidWangStreamData);
                        }
                        index = MemberInfoIndex(m_AnnotMembers, "m_Line", typeof(ItemLine));
                        if (index >= 0)
                        {
                            ItemLine line = new ItemLine(Color.Black, (float)block.LineSize);
                            line.Visible = true;
                            line.Color = block.Color1;
                            // A stored alpha of 0 is taken as opaque. With highlighting, an opaque
                            // line becomes half transparent (alpha 127).
                            if (line.Color.A == 0) line.Color = Color.FromArgb(255, line.Color);
                            if (block.Highlighting)
                            {
                                if (line.Color.A == 255) line.Color = Color.FromArgb(127, line.Color);
                            }
                            m_AnnotObjects[index] = line;
                        }

                        index = MemberInfoIndex(m_AnnotMembers, "m_BackColor", typeof(Color));
                        if (index >= 0)
                        {
                            // A hollow rectangle has no fill.
                            m_AnnotObjects[index] = Color.Transparent;
                        }
                    }
                    else
                    {
                        // Filled rectangles start without a visible border; a later PxFrame block
                        // can show one.
                        index = MemberInfoIndex(m_AnnotMembers, "m_Line", typeof(ItemLine));
                        if (index >= 0)
                        {
                            ItemLine line = new ItemLine(Color.Black);
                            line.Visible = false;
                            m_AnnotObjects[index] = line;
                        }
                        index = MemberInfoIndex(m_AnnotMembers, "m_BackColor", typeof(Color));
                        if (index >= 0)
                        {
                            Color color = block.Color1;
                            // Fill colour is Color1, with alpha 0 taken as opaque.
                            if (color.A == 0) color = Color.FromArgb(255, color);
                            m_AnnotObjects[index] = color;
                        }
                    }
                    break;
                case WangAnnotationMarkBlock.MarkType.FreehandLine:
                case WangAnnotationMarkBlock.MarkType.StraightLine:
                    // Freehand marks become FreehandAnnotation, which PxIsPolyline or PtIsLine
                    // blocks may later change. Straight lines become ArrowAnnotation.
                    if (block.AnnotationType == WangAnnotationMarkBlock.MarkType.FreehandLine)
                    {
                        m_AnnotType = typeof(FreehandAnnotation);
                    }
                    else
                    {
                        m_AnnotType = typeof(ArrowAnnotation);
                    }
                    m_AnnotMembers = FormatterServices.GetSerializableMembers(m_AnnotType, m_Context);
                    m_AnnotObjects = new object[m_AnnotMembers.Length];

                    index = MemberInfoIndex(m_AnnotMembers, "m_Bounds", typeof(RectangleF));
                    if (index >= 0)
                    {
                        m_AnnotObjects[index] = (RectangleF)block.Bounds;
                    }
                    index = MemberInfoIndex(m_AnnotMembers, "m_Visible", typeof(bool));
                    if (index >= 0)
                    {
                        m_AnnotObjects[index] = block.Visible;
                    }
                    index = MemberInfoIndex(m_AnnotMembers, "m_Layer", typeof(string));
                    if (index >= 0)
                    {
                        m_AnnotObjects[index] = m_DefaultLayer;
                    }
                    index = MemberInfoIndex(m_AnnotMembers, "m_UnknownData", typeof(List<byte[]>));
                    if (index >= 0)
                    {
                        m_AnnotObjects[index] = new List<byte[]>();
                    }
                    // Both tip fields get default tips here, so later arrow-tip blocks can update
                    // them in place.
                    index = MemberInfoIndex(m_AnnotMembers, "m_HeadTip", typeof(ItemArrowTip));
                    if (index >= 0)
                    {
                        m_AnnotObjects[index] = new ItemArrowTip(false);
                    }
                    index = MemberInfoIndex(m_AnnotMembers, "m_TailTip", typeof(ItemArrowTip));
                    if (index >= 0)
                    {
                        m_AnnotObjects[index] = new ItemArrowTip(false);
                    }
                    index = MemberInfoIndex(m_AnnotMembers, "m_BackColor", typeof(Color));
                    if (index >= 0)
                    {
                        Color color = block.Color2;
                        // Back colour is Color2. A highlighted line whose colour is all zero gets
                        // half-transparent black instead.
                        if (block.Highlighting && color.ToArgb() == 0x00000000) color = Color.FromArgb(127, 0, 0, 0);
                        m_AnnotObjects[index] = color;
                    }
                    // A line size of 0 is read as 1; only negative sizes are rejected.
                    if (block.LineSize == 0)
                    {
                        block.LineSize = 1;
                    }
                    if (block.LineSize <= 0)
                    {
                        throw new SerializationException(AnnStrings.InvalidWangStreamData);
                    }
                    index = MemberInfoIndex(m_AnnotMembers, "m_Line", typeof(ItemLine));
                    if (index >= 0)
                    {
                        ItemLine line = new ItemLine(Color.Black, (float)block.LineSize);
                        line.Visible = true;
                        line.Color = block.Color1;
                        // Line colour follows the same alpha rules as hollow rectangles.
                        if (line.Color.A == 0) line.Color = Color.FromArgb(255, line.Color);
                        if (block.Highlighting)
                        {
                            if (line.Color.A == 255) line.Color = Color.FromArgb(127, line.Color);
                        }
                        m_AnnotObjects[index] = line;
                    }

                    break;
                case WangAnnotationMarkBlock.MarkType.ImageEmbedded:
                    // Embedded images become ImageAnnotation. The picture itself comes from later
                    // OiAnnotData, OiDib and transparency blocks.
                    m_AnnotType = typeof(ImageAnnotation);
                    m_AnnotMembers = FormatterServices.GetSerializableMembers(m_AnnotType, m_Context);
                    m_AnnotObjects = new object[m_AnnotMembers.Length];

                    index = MemberInfoIndex(m_AnnotMembers, "m_Bounds", typeof(RectangleF));
                    if (index >= 0)
                    {
                        m_AnnotObjects[index] = (RectangleF)block.Bounds;
                    }
                    index = MemberInfoIndex(m_AnnotMembers, "m_Visible", typeof(bool));
                    if (index >= 0)
                    {
                        m_AnnotObjects[index] = block.Visible;
                    }
                    index = MemberInfoIndex(m_AnnotMembers, "m_Layer", typeof(string));
                    if (index >= 0)
                    {
                        m_AnnotObjects[index] = m_DefaultLayer;
                    }
                    index = MemberInfoIndex(m_AnnotMembers, "m_UnknownData", typeof(List<byte[]>));
                    if (index >= 0)
                    {
                        m_AnnotObjects[index] = new List<byte[]>();
                    }
                    index = MemberInfoIndex(m_AnnotMembers, "m_BackColor", typeof(Color));
                    if (index >= 0)
                    {
                        Color color = block.Color2;
                        // Back colour is Color2 with alpha 0 taken as opaque; the Transparent flag
                        // lowers an opaque colour to alpha 127.
                        if (color.A == 0) color = Color.FromArgb(255, color);
                        if (block.Transparent && color.A == 255) color = Color.FromArgb(127, color);
                        m_AnnotObjects[index] = color;
                    }
                    break;

                case WangAnnotationMarkBlock.MarkType.TypedText:
                case WangAnnotationMarkBlock.MarkType.TextStamp:
                case WangAnnotationMarkBlock.MarkType.Note:
                    // Typed text, stamps and notes all become TextAnnotation; a later PxPopup
                    // block can turn one into PopupAnnotation.
                    m_AnnotType = typeof(TextAnnotation);
                    m_AnnotMembers = FormatterServices.GetSerializableMembers(m_AnnotType, m_Context);
                    m_AnnotObjects = new object[m_AnnotMembers.Length];

                    index = MemberInfoIndex(m_AnnotMembers, "m_Bounds", typeof(RectangleF));
                    if (index >= 0)
                    {
                        m_AnnotObjects[index] = (RectangleF)block.Bounds;
                    }
                    index = MemberInfoIndex(m_AnnotMembers, "m_Visible", typeof(bool));
                    if (index >= 0)
                    {
                        m_AnnotObjects[index] = block.Visible;
                    }
                    index = MemberInfoIndex(m_AnnotMembers, "m_Layer", typeof(string));
                    if (index >= 0)
                    {
                        m_AnnotObjects[index] = m_DefaultLayer;
                    }
                    index = MemberInfoIndex(m_AnnotMembers, "m_Line", typeof(ItemLine));
                    if (index >= 0)
                    {
                        // Text items start with a hidden 1-unit border that a PxFrame block can
                        // show.
                        ItemLine line = new ItemLine(Color.Black, 1.0f);
                        line.Visible = false;
                        m_AnnotObjects[index] = line;
                    }
                    index = MemberInfoIndex(m_AnnotMembers, "m_UnknownData", typeof(List<byte[]>));
                    if (index >= 0)
                    {
                        m_AnnotObjects[index] = new List<byte[]>();
                    }
                    index = MemberInfoIndex(m_AnnotMembers, "m_BackColor", typeof(Color));
                    if (index >= 0)
                    {
                        Color color;
                        // Only notes get a background, taken from Color1: alpha 0 is read as
                        // opaque and lowered to 127 when highlighted. Other text gets a
                        // transparent background.
                        if (WangAnnotationMarkBlock.MarkType.Note == block.AnnotationType)
                        {
                            color = block.Color1;
                            if (color.A == 0) color = Color.FromArgb(255, color);
                            if (block.Highlighting && color.A == 255) color = Color.FromArgb(127, color);
                        }
                        else
                        {
                            color = Color.Transparent;
                        }
                        m_AnnotObjects[index] = color;
                    }
                    index = MemberInfoIndex(m_AnnotMembers, "m_Tabs", typeof(ItemTabs));
                    if (index >= 0)
                    {
                        // Default tab settings; a PxTabs block adds stops and sets the default.
                        m_AnnotObjects[index] = new ItemTabs(200.0f);
                    }
                    // The mark supplies colour and font; the text itself arrives in OiText or
                    // OiUText.
                    index = MemberInfoIndex(m_AnnotMembers, "m_Text", typeof(ItemText));
                    if (index >= 0)
                    {
                        ItemText itemText = (m_AnnotObjects[index] != null) ? (ItemText)m_AnnotObjects[index] : new ItemText();
                        // Notes keep their text colour in Color2 and other text in Color1, the
                        // same split SerializeAnnotationMark writes.
                        Color color = (WangAnnotationMarkBlock.MarkType.Note == block.AnnotationType) ? block.Color2 : block.Color1;
                        if (color.A == 0) color = Color.FromArgb(255, color);
                        itemText.Color = color;
                        LogFont logFont = block.Font;
                        // The mark's font is a first value that PxFont, PxFontU and the rescale in
                        // FinishAnnotationItem can change.
                        itemText.FontInfo = GetFontInfo(logFont);
                        m_AnnotObjects[index] = itemText;
                    }
                    break;

                case WangAnnotationMarkBlock.MarkType.Form:
                default:
                    // Unmapped kinds leave m_AnnotType null, so nothing is added for them, and
                    // their named blocks are read and dropped.
                    m_SkippedAnnotation = true;
                    break;
            }
        }

        /// <summary>
        /// Converts a font record into FontInfo, starting from the dialog font's settings and
        /// replacing name, size and style. The height's sign is dropped, so -16 and 16 both give
        /// size 16.
        /// </summary>
        private static FontInfo GetFontInfo(LogFont logfont)
        {
            FontInfo fontinfo = new FontInfo(SystemFonts.DialogFont);
            fontinfo.Name = logfont.FaceName;
            fontinfo.Size = Math.Abs(logfont.Height);
            fontinfo.Style = FontStyle.Regular;
            if (logfont.Italic != 0)
            {
                fontinfo.Style |= FontStyle.Italic;
            }
            // Weights above 500 count as bold; the regular weight 400 does not.
            if (logfont.Weight > 500)
            {
                fontinfo.Style |= FontStyle.Bold;
            }
            if (logfont.Strikeout != 0)
            {
                fontinfo.Style |= FontStyle.Strikeout;
            }
            if (logfont.Underline != 0)
            {
                fontinfo.Style |= FontStyle.Underline;
            }
            return fontinfo;
        }

        /// <summary>
        /// Inverse of GetFontInfo for writing. The size is rounded to a whole height (10.6 gives
        /// 11), and bold maps to weight 700, anything else to 400.
        /// </summary>
        private static LogFont GetLogFont(FontInfo fontinfo)
        {
            LogFont logfont = new LogFont(fontinfo.Name, (int)Math.Round(fontinfo.Size));
            logfont.Italic = ((fontinfo.Style & FontStyle.Italic) == FontStyle.Italic) ? (byte)1 : (byte)0;
            logfont.Strikeout = ((fontinfo.Style & FontStyle.Strikeout) == FontStyle.Strikeout) ? (byte)1 : (byte)0;
            logfont.Underline = ((fontinfo.Style & FontStyle.Underline) == FontStyle.Underline) ? (byte)1 : (byte)0;
            logfont.Weight = ((fontinfo.Style & FontStyle.Bold) == FontStyle.Bold) ? 700 : 400;
            return logfont;
        }

        /// <summary>
        /// Same conversion producing the 92-byte record with a UTF-16 face name.
        /// </summary>
        private static LogFontU GetLogFontU(FontInfo fontinfo)
        {
            LogFontU logfontu = new LogFontU(fontinfo.Name, (int)Math.Round(fontinfo.Size));
            logfontu.Italic = ((fontinfo.Style & FontStyle.Italic) == FontStyle.Italic) ? (byte)1 : (byte)0;
            logfontu.Strikeout = ((fontinfo.Style & FontStyle.Strikeout) == FontStyle.Strikeout) ? (byte)1 : (byte)0;
            logfontu.Underline = ((fontinfo.Style & FontStyle.Underline) == FontStyle.Underline) ? (byte)1 : (byte)0;
            logfontu.Weight = ((fontinfo.Style & FontStyle.Bold) == FontStyle.Bold) ? 700 : 400;
            return logfontu;
        }

        /// <summary>
        /// Applies one per-annotation block to the pending annotation. The whole payload is read
        /// into a buffer first, so the main stream always moves by exactly DataSize bytes however
        /// much of the payload a case uses. Each case parses its fields from that buffer.
        /// </summary>
        private void ProcessNamedBlock(WangNamedBlock block)
        {
            int index;
            byte[] str = m_Reader.ReadBytes(block.DataSize);
            // The sub-reader sees only this payload, so reading too far throws
            // EndOfStreamException instead of running into the next record.
            BinaryReader reader = new BinaryReader(new MemoryStream(str));

            // Payloads of skipped annotations are consumed above and then ignored.
            if (m_SkippedAnnotation)
            {
                return;
            }

            switch (block.BlockType)
            {
                // general  annotation items
                case WangNamedBlock.NamedBlockType.PxUserDataStorage:
                    // Same clear-and-refill rule as document user data.
                    index = MemberInfoIndex(m_AnnotMembers, "m_PersistentUserData", typeof(SyncDictionary<object, object>));
                    if (index >= 0)
                    {
                        if (m_AnnotObjects[index] == null)
                        {
                            m_AnnotObjects[index] = new SyncDictionary<object, object>();
                        }
                        else
                        {
                            ((SyncDictionary<object, object>)m_AnnotObjects[index]).Clear();
                        }
                        ReadUserDataStorage(reader, (SyncDictionary<object, object>)m_AnnotObjects[index]);
                    }
                    break;
                case WangNamedBlock.NamedBlockType.PxPersistentUserData:
                    // The BinaryFormatter copy replaces whatever the variant block produced, as
                    // for document user data.
                    index = MemberInfoIndex(m_AnnotMembers, "m_PersistentUserData", typeof(SyncDictionary<object, object>));
                    if (index >= 0)
                    {
                        MemoryStream memStream = new MemoryStream(str);
                        BinaryFormatter formatter = new BinaryFormatter();
                        formatter.Binder = new SyncDictionaryDeserializationBinder();
                        m_AnnotObjects[index] = formatter.Deserialize(memStream);
                        memStream.Dispose();
                    }
                    break;
                case WangNamedBlock.NamedBlockType.PxNoFrame:
                case WangNamedBlock.NamedBlockType.PxHighlightNoFrame:
                    // Hides the border, creating a default black one if none exists yet.
                    index = MemberInfoIndex(m_AnnotMembers, "m_Line", typeof(ItemLine));
                    if (index >= 0)
                    {
                        ItemLine border = (m_AnnotObjects[index] != null) ? (ItemLine)m_AnnotObjects[index] : new ItemLine(Color.Black);
                        border.Visible = false;
                        m_AnnotObjects[index] = border;
                    }
                    break;
                case WangNamedBlock.NamedBlockType.PxNoFill:
                case WangNamedBlock.NamedBlockType.PtNoArrowFill:
                    // Keeps the current fill colour's RGB but sets alpha 0; with no colour yet,
                    // transparent white is stored. Serialize writes this block after PxFill, so an
                    // item written without fill ends up transparent.
                    index = MemberInfoIndex(m_AnnotMembers, "m_BackColor", typeof(Color));
                    if (index >= 0)
                    {
                        Color fillbk = (m_AnnotObjects[index] != null) ? (Color)m_AnnotObjects[index] : Color.White;
                        fillbk = Color.FromArgb(0, fillbk);
                        m_AnnotObjects[index] = fillbk;
                    }
                    break;
                // Payload: B, G, R, A bytes. A read colour that differs from the current one takes
                // the current alpha, or 255 when the current alpha is 0. With a current red at
                // alpha 127 and a read blue at alpha 0, the result is blue at 127. A colour equal
                // to the current one is kept as read.
                case WangNamedBlock.NamedBlockType.PxFill:
                case WangNamedBlock.NamedBlockType.PtArrowFill:
                    index = MemberInfoIndex(m_AnnotMembers, "m_BackColor", typeof(Color));
                    if (index >= 0)
                    {
                        Color fillbk = (m_AnnotObjects[index] != null) ? (Color)m_AnnotObjects[index] : Color.FromArgb(0);
                        byte b = reader.ReadByte();
                        byte g = reader.ReadByte();
                        byte r = reader.ReadByte();
                        Color c = Color.FromArgb(reader.ReadByte(), r, g, b);
                        if (c != fillbk)
                        {
                            c = Color.FromArgb((fillbk.A == 0) ? 255 : fillbk.A, c);
                        }
                        m_AnnotObjects[index] = c;
                    }
                    break;
                // Payload: B, G, R, A and a 32-bit width. The frame is shown and takes the read
                // colour.
                case WangNamedBlock.NamedBlockType.PxFrame:
                case WangNamedBlock.NamedBlockType.PxHighlightFrame:
                    index = MemberInfoIndex(m_AnnotMembers, "m_Line", typeof(ItemLine));
                    if (index >= 0)
                    {
                        ItemLine frame = (m_AnnotObjects[index] != null) ? (ItemLine)m_AnnotObjects[index] : new ItemLine(Color.Black);
                        frame.Visible = true;
                        byte b = reader.ReadByte();
                        byte g = reader.ReadByte();
                        byte r = reader.ReadByte();
                        byte a = reader.ReadByte();
                        // A stored alpha of 0 keeps the existing line alpha, or 255 if that is
                        // also 0, so a highlight's 127 survives a frame block.
                        int alpha = (a != 0) ? a : ((frame.Color.A != 0) ? frame.Color.A : 255);
                        frame.Color = Color.FromArgb(alpha, r, g, b);
                        frame.Width = reader.ReadInt32();
                        m_AnnotObjects[index] = frame;
                    }
                    break;
                case WangNamedBlock.NamedBlockType.PxFrameDash:
                case WangNamedBlock.NamedBlockType.PxHighlightFrameDash:
                    index = MemberInfoIndex(m_AnnotMembers, "m_Line", typeof(ItemLine));
                    if (index >= 0)
                    {
                        ItemLine frame = (m_AnnotObjects[index] != null) ? (ItemLine)m_AnnotObjects[index] : new ItemLine(Color.Black);
                        // The stored int is cast directly to DashStyle, matching the cast
                        // Serialize writes.
                        frame.DashStyle = (System.Drawing.Drawing2D.DashStyle)reader.ReadInt32();
                        m_AnnotObjects[index] = frame;
                    }
                    break;
                case WangNamedBlock.NamedBlockType.PxRoundRect:
                case WangNamedBlock.NamedBlockType.PxHighlightRoundRect:
                    // Payload: corner rounding as two ints from 0 to 100, stored as fractions of
                    // 200. 40 gives 0.2, and the maximum 100 gives 0.5, the value ellipses use.
                    // Values out of range make the stream invalid.
                    index = MemberInfoIndex(m_AnnotMembers, "m_Rounded", typeof(SizeF));
                    if (index >= 0)
                    {
                        int roundX = reader.ReadInt32();
                        int roundY = reader.ReadInt32();
                        if (roundX > 100 || roundY > 100 || roundX < 0 || roundY < 0)
                        {
                            throw new SerializationException(AnnStrings.InvalidWangStreamData);
                        }
                        m_AnnotObjects[index] = new SizeF(roundX / 200.0f, roundY / 200.0f);
                    }
                    break;
                case WangNamedBlock.NamedBlockType.OiAnnotData:
                    // For line-type items the payload is a point list relative to the bounds'
                    // origin: two equal counts, then that many X, Y int pairs.
                    if ((m_AnnotType == typeof(PolylineAnnotation)) || (m_AnnotType == typeof(FreehandAnnotation)) ||
                        (m_AnnotType == typeof(ArrowAnnotation)))
                    {
                        index = MemberInfoIndex(m_AnnotMembers, "m_Bounds", typeof(RectangleF));
                        // Without a bounds field the points are offset from (0, 0).
                        RectangleF bounds = new RectangleF();
                        if (index >= 0)
                        {
                            bounds = (RectangleF)m_AnnotObjects[index];
                        }
                        index = MemberInfoIndex(m_AnnotMembers, "m_Points", typeof(ItemPoints));
                        if (index >= 0)
                        {
                            // The two counts must agree, or the stream is invalid.
                            int count = reader.ReadInt32();
                            int count2 = reader.ReadInt32();
                            if (count != count2)
                            {
                                throw new SerializationException(AnnStrings.InvalidWangStreamData);
                            }
                            ItemPoints points = (m_AnnotObjects[index] != null) ? (ItemPoints)m_AnnotObjects[index] : new ItemPoints(false);
                            // A two-point arrow is read as a start offset and an end offset. When
                            // the start is the origin and the end spans the whole bounds, the
                            // endpoints go on bounds corners, with direction taken from the signs.
                            // Bounds (10, 20, 30, 40) with end offset (-30, 40) give (40, 20) to
                            // (10, 60).
                            if (count2 == 2 && m_AnnotType == typeof(ArrowAnnotation))
                            {
                                int xoff = reader.ReadInt32();
                                int yoff = reader.ReadInt32();
                                int xwid = reader.ReadInt32();
                                int ywid = reader.ReadInt32();
                                if (xoff == 0 && yoff == 0 && Math.Abs(xwid) == bounds.Width && Math.Abs(ywid) == bounds.Height)
                                {
                                    int x1 = xwid >= 0 ? (int)bounds.X : (int)bounds.X + (int)bounds.Width;
                                    int x2 = xwid >= 0 ? (int)bounds.X + (int)bounds.Width : (int)bounds.X;
                                    int y1 = ywid >= 0 ? (int)bounds.Y : (int)bounds.Y + (int)bounds.Height;
                                    int y2 = ywid >= 0 ? (int)bounds.Y + (int)bounds.Height : (int)bounds.Y;
                                    points.Points.Add(new PointF(x1, y1));
                                    points.Points.Add(new PointF(x2, y2));
                                }
                                else
                                {
                                    // Otherwise both offsets are added to the bounds origin.
                                    points.Points.Add(new PointF((int)bounds.X + xoff, (int)bounds.Y + yoff));
                                    points.Points.Add(new PointF((int)bounds.X + xwid, (int)bounds.Y + ywid));
                                }
                            }
                            else
                            {
                                // Each pair is an offset from the bounds origin, whose coordinates
                                // are truncated to int first.
                                for (int i = 0; i < count2; ++i)
                                {
                                    int x = (int)bounds.X + reader.ReadInt32();
                                    int y = (int)bounds.Y + reader.ReadInt32();

                                    points.Points.Add(new PointF(x, y));
                                }
                            }
                            // A last point equal to the first marks a closed shape, and the
                            // duplicate is dropped. SerializeAnnotationBlocks writes closed shapes
                            // with the first point repeated, so this restores the original list.
                            if (points.Points.Count >= 2 && points.Points[0] == points.Points[points.Points.Count - 1])
                            {
                                points.Closed = true;
                                points.Points.RemoveAt(points.Points.Count - 1);
                            }
                            else
                            {
                                points.Closed = false;
                            }

                            m_AnnotObjects[index] = points;
                        }
                    }
                    else if ((m_AnnotType == typeof(ImageAnnotation)) || (m_AnnotType == typeof(PopupAnnotation)))
                    {
                        // For images the payload starts with six ints, and only the first, the
                        // orientation code, is used.
                        index = MemberInfoIndex(m_AnnotMembers, "m_Image", typeof(ItemImage));
                        if (index >= 0)
                        {
                            ItemImage image = (m_AnnotObjects[index] != null) ? (ItemImage)m_AnnotObjects[index] : new ItemImage();

                            int orientation = reader.ReadInt32();
                            int width = reader.ReadInt32();
                            int height = reader.ReadInt32();
                            int millimeterWidth = reader.ReadInt32();
                            int millimeterHeight = reader.ReadInt32();
                            int attribute = reader.ReadInt32();

                            // Codes 1 to 8 follow the same table WriteItemImage writes; other
                            // codes leave the orientation unchanged.
                            switch (orientation)
                            {
                                case 1:
                                    image.Orientation = PixOrientation.Orientation;
                                    break;
                                case 2:
                                    image.Orientation = PixOrientation.Oriented90;
                                    break;
                                case 3:
                                    image.Orientation = PixOrientation.Oriented180;
                                    break;
                                case 4:
                                    image.Orientation = PixOrientation.Oriented270;
                                    break;
                                case 5:
                                    image.Orientation = PixOrientation.MirroredOrientation;
                                    break;
                                case 6:
                                    image.Orientation = PixOrientation.MirroredOriented270;
                                    break;
                                case 7:
                                    image.Orientation = PixOrientation.MirroredOriented180;
                                    break;
                                case 8:
                                    image.Orientation = PixOrientation.MirroredOriented90;
                                    break;
                            }

                            m_AnnotObjects[index] = image;
                        }
                    }
                    break;
                case WangNamedBlock.NamedBlockType.PxIsBox:
                    // Value 2 turns the pending item into an ellipse with full rounding (0.5,
                    // 0.5); a highlight's opaque fill is first lowered to alpha 127. Other values
                    // make it a box unless it is a highlight or redaction.
                    if (2 == reader.ReadInt32())
                    {
                        if (m_AnnotType == typeof(HighlightAnnotation))
                        {
                            index = MemberInfoIndex(m_AnnotMembers, "m_BackColor", typeof(Color));
                            if (index >= 0)
                            {
                                Color color = (Color)m_AnnotObjects[index];
                                if (255 == color.A)
                                {
                                    color = Color.FromArgb(127, color);
                                    m_AnnotObjects[index] = color;
                                }
                            }
                        }
                        m_AnnotType = typeof(EllipseAnnotation);
                        index = MemberInfoIndex(m_AnnotMembers, "m_Rounded", typeof(SizeF));
                        if (index >= 0)
                        {
                            m_AnnotObjects[index] = new SizeF(0.5f, 0.5f);
                        }
                    }
                    else
                    {
                        if ((typeof(HighlightAnnotation) != m_AnnotType) && (typeof(RedactAnnotation) != m_AnnotType))
                        {
                            m_AnnotType = typeof(BoxAnnotation);
                        }
                    }
                    break;
                case WangNamedBlock.NamedBlockType.PxIsPolyline:
                    // A non-zero value turns a freehand item into a polyline, keeping the values
                    // read so far.
                    if (reader.ReadInt32() != 0 && m_AnnotType == typeof(FreehandAnnotation))
                    {
                        ChangeAnnotType(typeof(PolylineAnnotation));
                    }
                    break;
                case WangNamedBlock.NamedBlockType.PtIsLine:
                    // A non-zero value turns a freehand item into a straight line, keeping the
                    // values read so far.
                    if (reader.ReadInt32() != 0 && m_AnnotType == typeof(FreehandAnnotation))
                    {
                        ChangeAnnotType(typeof(LineAnnotation));
                    }
                    break;
                case WangNamedBlock.NamedBlockType.PxImageArrowHead:
                case WangNamedBlock.NamedBlockType.PxImageArrowTail:
                case WangNamedBlock.NamedBlockType.PtImageArrowHead:
                case WangNamedBlock.NamedBlockType.PtImageArrowTail:
                    // Head and tail blocks share one layout and differ only in the field they
                    // update.
                    String name = ((block.BlockType == WangNamedBlock.NamedBlockType.PxImageArrowHead) || (block.BlockType == WangNamedBlock.NamedBlockType.PtImageArrowHead)) ? "m_HeadTip" : "m_TailTip";
                    index = MemberInfoIndex(m_AnnotMembers, name, typeof(ItemArrowTip));
                    if (index >= 0)
                    {
                        ItemArrowTip tip = (m_AnnotObjects[index] != null) ? (ItemArrowTip)m_AnnotObjects[index] : new ItemArrowTip(true);
                        // Style code from 0 to 3: 1 is an open tip, while 0, 2 and 3 are closed.
                        // Any other value hides the tip and the rest of the payload is not read;
                        // WriteArrowTip writes 0x10000000 for hidden tips.
                        int closed = reader.ReadInt32();
                        tip.Visible = !((closed < 0) || closed > 3);
                        if (tip.Visible)
                        {
                            tip.Closed = (closed != 1);
                            byte fillb = reader.ReadByte();
                            byte fillg = reader.ReadByte();
                            byte fillr = reader.ReadByte();
                            byte filla = reader.ReadByte();
                            // Fill alpha is 0 for styles 1 and 3, and frame alpha is 0 for style
                            // 0; otherwise a stored alpha of 0 means opaque. Style 3 is thus a
                            // frame without fill and style 0 a fill without frame, as
                            // WriteArrowTip encodes them.
                            int a = (closed == 1 || closed == 3) ? 0 : ((filla != 0) ? filla : 255);
                            tip.FillColor = Color.FromArgb(a, fillr, fillg, fillb);
                            byte b = reader.ReadByte();
                            byte g = reader.ReadByte();
                            byte r = reader.ReadByte();
                            byte a2 = reader.ReadByte();
                            int lc = (closed == 0) ? 0 : (a2 != 0) ? a2 : 255;
                            tip.FrameColor = Color.FromArgb(lc, r, g, b);
                            // Frame width, length and angle follow the colours as ints.
                            tip.FrameWidth = (float)reader.ReadInt32();
                            tip.Length = reader.ReadInt32();
                            tip.Angle = reader.ReadInt32();
                        }
                        m_AnnotObjects[index] = tip;
                    }
                    break;
                case WangNamedBlock.NamedBlockType.PtLineClosed:
                    // Sets the closed flag directly, overriding what the point list implied.
                    if ((m_AnnotType == typeof(PolylineAnnotation)) || (m_AnnotType == typeof(FreehandAnnotation)) || (m_AnnotType == typeof(ArrowAnnotation)))
                    {
                        index = MemberInfoIndex(m_AnnotMembers, "m_Points", typeof(ItemPoints));
                        if (index >= 0)
                        {
                            ItemPoints points = (m_AnnotObjects[index] != null) ? (ItemPoints)m_AnnotObjects[index] : new ItemPoints(false);
                            points.Closed = (reader.ReadInt32() != 0);
                            m_AnnotObjects[index] = points;
                        }
                    }
                    break;
                case WangNamedBlock.NamedBlockType.OiText:
                    // Payload: an orientation value (0, 900, 1800 or 2700), a horizontal scale
                    // that is ignored, the text scale, and a byte length followed by ASCII text.
                    if (m_AnnotType == typeof(TextAnnotation) || (m_AnnotType == typeof(PopupAnnotation)))
                    {
                        index = MemberInfoIndex(m_AnnotMembers, "m_Text", typeof(ItemText));
                        if (index >= 0)
                        {
                            ItemText itemText = (m_AnnotObjects[index] != null) ? (ItemText)m_AnnotObjects[index] : new ItemText();

                            int offset = reader.ReadInt32();
                            int scaleFactorX = reader.ReadInt32();
                            // Kept for FinishAnnotationItem, which rescales the font with it.
                            m_TextScale = reader.ReadInt32();
                            int length = reader.ReadInt32();
                            String text = BytesToString(reader.ReadBytes(length), Encoding.ASCII);
                            // Unlisted orientation values fall back to Oriented90.
                            switch (offset)
                            {
                                case 0:
                                    itemText.Orientation = PixOrientation.Orientation;
                                    break;
                                case 900:
                                    // The values are a mess here, the orientation is likely rotated
                                    // and inverted from versions prior to 6.4 it is unclear
                                    // where 6.4 sits.  Thus the name change.
                                    itemText.Orientation = PixOrientation.Oriented90;
                                    break;
                                case 1800:
                                    itemText.Orientation = PixOrientation.Oriented180;
                                    break;
                                case 2700:
                                    itemText.Orientation = PixOrientation.Oriented270;
                                    break;
                                default:
                                    itemText.Orientation = PixOrientation.Oriented90;
                                    break;
                            }
                            //fix the orientation issue, with Wang Pix v1.
                            if(m_WangPixVersion == 0)
                                switch(itemText.Orientation)
                                {
                                    // Streams without a PxDocData version swap 90 and 270 degrees.
                                    case PixOrientation.Oriented90:
                                        itemText.Orientation = PixOrientation.Oriented270;
                                        break;
                                    case PixOrientation.Oriented270:
                                    case PixOrientation.MirroredOriented90:
                                        itemText.Orientation = PixOrientation.Oriented90;
                                        break;
                                }
                            // The text is replaced only when it is unset or differs within the
                            // length both strings share. Read text "Hello" against an existing
                            // "Hello world" keeps the existing, longer text.
                            if(itemText.Text == null || String.Compare(text, 0, itemText.Text, 0, Math.Min(text.Length, itemText.Text.Length)) != 0)    
                            {
                                // Annotations change the text during displaing, so make sure 
                                // the persistent text are same with the item text in order to 
                                // edit it by layer edit to present the same text correctly  
                                // in all formats now. Normally it should be not a problem since 
                                // most annotations have the same text with its item.
                                itemText.Text = text;
                            }
                            m_AnnotObjects[index] = itemText;
                        }
                    }
                    break;
                // Payload: a 32-bit length, that many single-byte characters (skipped), then twice
                // as many bytes of UTF-16 text, which always replaces the text. Serialize writes
                // this block after OiText, so the Unicode text wins.
                case WangNamedBlock.NamedBlockType.OiUText:
                    if (m_AnnotType == typeof(TextAnnotation) || (m_AnnotType == typeof(PopupAnnotation)))
                    {
                        index = MemberInfoIndex(m_AnnotMembers, "m_Text", typeof(ItemText));
                        if (index >= 0)
                        {
                            ItemText itemText = (m_AnnotObjects[index] != null) ? (ItemText)m_AnnotObjects[index] : new ItemText();
                            int length = reader.ReadInt32();
                            reader.ReadBytes(length); // dup of ascii
                            itemText.Text = BytesToString(reader.ReadBytes(length * 2), Encoding.Unicode);
                            m_AnnotObjects[index] = itemText;
                        }
                    }
                    break;
                case WangNamedBlock.NamedBlockType.PxFont:
                    if (m_AnnotType == typeof(TextAnnotation) || (m_AnnotType == typeof(PopupAnnotation)))
                    {
                        index = MemberInfoIndex(m_AnnotMembers, "m_Text", typeof(ItemText));
                        // Resets the text scale, so an OiText block read before this PxFont does
                        // not cause the rescale in FinishAnnotationItem.
                        m_TextScale = 0;
                        if (index >= 0)
                        {
                            ItemText itemText = (m_AnnotObjects[index] != null) ? (ItemText)m_AnnotObjects[index] : new ItemText();
                            // Payload: two font records, a float width scale and an int version
                            // flag. The second record is used when the first equals the font
                            // already taken from the mark and either the flag is non-zero or the
                            // width scale is zero; otherwise the first is used. A font of 16
                            // written with a non-zero flag stores 12 in the mark and first record
                            // and 16 in the second, so 16 is picked.
                            FontInfo fontinfo = GetFontInfo(new LogFont(reader));
                            LogFont logfont = new LogFont(reader);
                            FontInfo fontinfo2 = fontinfo;

                            // ignore scale factors
                            float widthScale = reader.ReadSingle();
                            int version = reader.ReadInt32();
                            if (fontinfo.Equals(itemText.FontInfo))
                            {
                                if (0 != version || 0.0f == widthScale)
                                {
                                    fontinfo2 = GetFontInfo(logfont);
                                }
                            }
                            // Without bit 2 of the flag and with a non-zero width scale, the size
                            // shrinks by 5% and is truncated: 16 becomes 15.
                            if (0 == (version & 2) && 0.0f != widthScale)
                            {
                                // adjust size when PX_IT_TEXT_CHAR_WIDTH is not set, looks like a Windows 3.1 size is available but never used
                                fontinfo2.Size = (int)(fontinfo2.Size * 0.95);
                            }
                            // Flag 0 widens the bounds by one unit and stores a zero VersionFlag.
                            // WriteItemText then writes the unscaled font twice and a width scale
                            // of 0.
                            if (0 == version)
                            {
                                // add one pixel to bounding box to match rendering of document (upsize)
                                index = MemberInfoIndex(m_AnnotMembers, "m_Bounds", typeof(RectangleF));
                                if (index >= 0)
                                {
                                    RectangleF bounds = (RectangleF)m_AnnotObjects[index];
                                    bounds.Width += 1;
                                    m_AnnotObjects[index] = bounds;
                                }
                                fontinfo2.VersionFlag = 0;
                            }
                            // A width scale of 0 is stored as 1.
                            if (0.0f == widthScale)
                            {
                                widthScale = 1.0f;
                            }
                            fontinfo2.WidthScale = widthScale;
                            itemText.FontInfo = fontinfo2;
                            index = MemberInfoIndex(m_AnnotMembers, "m_Text", typeof(ItemText));
                            m_AnnotObjects[index] = itemText;
                        }
                    }
                    break;
                case WangNamedBlock.NamedBlockType.PxFontU:
                    if (m_AnnotType == typeof(TextAnnotation) || (m_AnnotType == typeof(PopupAnnotation)))
                    {
                        index = MemberInfoIndex(m_AnnotMembers, "m_Text", typeof(ItemText));
                        if (index >= 0)
                        {
                            ItemText itemText = (m_AnnotObjects[index] != null) ? (ItemText)m_AnnotObjects[index] : new ItemText();
                            // Only the face name is taken from the Unicode record, so names
                            // outside the single-byte code page survive; size and style stay as
                            // set before.
                            FontInfo fontinfo = itemText.FontInfo;
                            LogFontU logfontu = new LogFontU(reader);
                            fontinfo.Name = logfontu.FaceName;
                            itemText.FontInfo = fontinfo;
                            m_AnnotObjects[index] = itemText;
                        }
                    }
                    break;
                case WangNamedBlock.NamedBlockType.PxTextOrientation:
                    // Payload: the old orientation and the new one. The new value is applied only
                    // for PxDocData version 1 and only when the old value equals the current
                    // orientation's numeric value.
                    if (m_AnnotType == typeof(TextAnnotation))
                    {
                        index = MemberInfoIndex(m_AnnotMembers, "m_Text", typeof(ItemText));
                        if (index >= 0)
                        {
                            ItemText itemText = (m_AnnotObjects[index] != null) ? (ItemText)m_AnnotObjects[index] : new ItemText();
                            int oldOrientation = reader.ReadInt32();
                            int orientation = reader.ReadInt32();
                            if (oldOrientation == (int)itemText.Orientation && m_WangPixVersion == 1)
                            {
                                itemText.Orientation = (PixOrientation)orientation;
                            }
                            m_AnnotObjects[index] = itemText;
                        }
                    }
                    break;
                case WangNamedBlock.NamedBlockType.PxTabs:
                    // Payload: default tab size, a count and that many int tab stops, appended to
                    // the existing list.
                    if (m_AnnotType == typeof(TextAnnotation))
                    {
                        index = MemberInfoIndex(m_AnnotMembers, "m_Tabs", typeof(ItemTabs));
                        ItemTabs tabs = (m_AnnotObjects[index] != null) ? (ItemTabs)m_AnnotObjects[index] : new ItemTabs(200.0f);
                        int defaultSize = reader.ReadInt32();
                        int count = reader.ReadInt32();

                        for (int i = 0; i < count; ++i)
                        {
                            tabs.Tabs.Add((float)reader.ReadInt32());
                        }
                        tabs.Default = defaultSize;
                        if (m_AnnotObjects[index] == null) m_AnnotObjects[index] = tabs;
                    }
                    break;
                case WangNamedBlock.NamedBlockType.PxTextAscent:
                    // The ascent value is read and ignored.
                    if (m_AnnotType == typeof(TextAnnotation))
                    {
                        reader.ReadInt32();
                    }
                    break;
                case WangNamedBlock.NamedBlockType.PxTextJustification:
                    // 0, 1 and 2 select left, centre and right; other values fall back to left.
                    if (m_AnnotType == typeof(TextAnnotation))
                    {
                        index = MemberInfoIndex(m_AnnotMembers, "m_Text", typeof(ItemText));
                        if (index >= 0)
                        {
                            ItemText itemText = (m_AnnotObjects[index] != null) ? (ItemText)m_AnnotObjects[index] : new ItemText();
                            int justification = reader.ReadInt32();
                            switch (justification)
                            {
                                case 0:
                                    itemText.HorizontalAlignment = System.Windows.Forms.HorizontalAlignment.Left;
                                    break;
                                case 1:
                                    itemText.HorizontalAlignment = System.Windows.Forms.HorizontalAlignment.Center;
                                    break;
                                case 2:
                                    itemText.HorizontalAlignment = System.Windows.Forms.HorizontalAlignment.Right;
                                    break;
                                default:
                                    itemText.HorizontalAlignment = System.Windows.Forms.HorizontalAlignment.Left;
                                    break;
                            }
                            m_AnnotObjects[index] = itemText;
                        }
                    }
                    break;
                case WangNamedBlock.NamedBlockType.PtTextVerticalAlignment:
                    // The int is cast directly to VerticalAlignment, matching the cast
                    // WriteItemText writes.
                    if (m_AnnotType == typeof(TextAnnotation))
                    {
                        index = MemberInfoIndex(m_AnnotMembers, "m_Text", typeof(ItemText));
                        if (index >= 0)
                        {
                            ItemText itemText = (m_AnnotObjects[index] != null) ? (ItemText)m_AnnotObjects[index] : new ItemText();
                            int vertical = reader.ReadInt32();
                            itemText.VerticalAlignment = (VerticalAlignment)vertical;
                            m_AnnotObjects[index] = itemText;
                        }
                    }
                    break;

                case WangNamedBlock.NamedBlockType.OiDib:
                    // The payload is a DIB without a file header. A BMP file header is built for
                    // it, the two are decoded together, and the result is copied into a new Bitmap
                    // so it does not depend on the memory stream disposed below.
                    if ((m_AnnotType == typeof(ImageAnnotation)) || m_AnnotType == typeof(PopupAnnotation))
                    {
                        index = MemberInfoIndex(m_AnnotMembers, "m_Image", typeof(ItemImage));
                        if (index >= 0)
                        {
                            ItemImage image = (m_AnnotObjects[index] != null) ? (ItemImage)m_AnnotObjects[index] : new ItemImage();
                            // The sub-reader holds only this payload, so this reads the whole DIB.
                            byte[] buffer = reader.ReadBytes(block.DataSize);

                            BmpFileHeader fh = new BmpFileHeader(buffer);
                            MemoryStream outstream = new MemoryStream(fh.BmpFileSize);
                            fh.Write(outstream);
                            outstream.Write(buffer, 0, buffer.Length);
                            try
                            {
                                image.Image = new Bitmap(System.Drawing.Image.FromStream(outstream));
                            }
                            catch (Exception ex)
                            {
                                // Decoding failures are reported as PixException carrying the
                                // original message.
                                throw new ZaldeRix.PixCore.PixException(String.Format("Exception while creating new bitmap. {0}", ex.Message));
                            }
                            finally
                            {
                                outstream.Dispose();
                            }

                            // handle ARGB
                            if (PixelFormat.Format32bppArgb == image.Image.PixelFormat)
                            {
                                Bitmap bitmap = image.Image as Bitmap;
                                BitmapData bdata = null;
                                try
                                {
                                    if (bitmap != null)
                                    {
                                        Rectangle rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
                                        bdata = bitmap.LockBits(rect, ImageLockMode.ReadWrite, bitmap.PixelFormat);
                                        if (bdata != null)
                                        {
                                            int lineWidth = bdata.Width * 4;
                                            // The copy runs only when the buffer is longer than
                                            // the pixel data, so every source offset is
                                            // non-negative. A 10 x 5 image needs more than 200
                                            // bytes.
                                            if (lineWidth * bdata.Height < buffer.Length)
                                            {
                                                for (int y = 0; y < bdata.Height; ++y)
                                                {
                                                    IntPtr scanline = bdata.Scan0 + (bdata.Stride * y);
                                                    // Each copy moves one row of Width * 4 bytes to the
                                                    // start of its scanline.
                                                    System.Runtime.InteropServices.Marshal.Copy(buffer, buffer.Length - ((y + 1) * lineWidth), scanline, lineWidth);
                                                }
                                            }
                                        }
                                    }
                                }
                                finally
                                {
                                    // Bits are unlocked even if the copy throws.
                                    if (bitmap != null && bdata != null)
                                        bitmap.UnlockBits(bdata);
                                }
                            }
                            m_AnnotObjects[index] = image;
                        }
                    }
                    break;
                case WangNamedBlock.NamedBlockType.PxImageTransparencyColor:
                    if ((m_AnnotType == typeof(ImageAnnotation)) || (m_AnnotType == typeof(PopupAnnotation)))
                    {
                        index = MemberInfoIndex(m_AnnotMembers, "m_Image", typeof(ItemImage));
                        if (index >= 0)
                        {
                            ItemImage image = (m_AnnotObjects[index] != null) ? (ItemImage)m_AnnotObjects[index] : new ItemImage();
                            // Payload: B, G, R, A of the drop-out colour, and the block's presence
                            // turns drop-out on. Alpha 0 means opaque, the inverse of
                            // WriteItemImage writing 255 as 0.
                            byte b = reader.ReadByte();
                            byte g = reader.ReadByte();
                            byte r = reader.ReadByte();
                            byte a = reader.ReadByte();
                            image.UseDropout = true;
                            image.DropoutColor = Color.FromArgb((a == 0) ? 255 : a, r, g, b);
                            m_AnnotObjects[index] = image;
                        }
                    }
                    break;
                case WangNamedBlock.NamedBlockType.PtImageTransparencyColor:
                    if ((m_AnnotType == typeof(ImageAnnotation)) || (m_AnnotType == typeof(PopupAnnotation)))
                    {
                        index = MemberInfoIndex(m_AnnotMembers, "m_Image", typeof(ItemImage));
                        if (index >= 0)
                        {
                            ItemImage image = (m_AnnotObjects[index] != null) ? (ItemImage)m_AnnotObjects[index] : new ItemImage();
                            byte b = reader.ReadByte();
                            byte g = reader.ReadByte();
                            byte r = reader.ReadByte();
                            byte a = reader.ReadByte();
                            // Same colour followed by an int that sets the drop-out flag
                            // explicitly.
                            image.UseDropout = (0 != reader.ReadInt32());
                            image.DropoutColor = Color.FromArgb((a == 0) ? 255 : a, r, g, b);
                            m_AnnotObjects[index] = image;
                        }
                    }
                    break;
                case WangNamedBlock.NamedBlockType.PxPopup:
                    // Turns a text item into a popup, keeping its fields.
                    if (m_AnnotType == typeof(TextAnnotation))
                    {
                        ChangeAnnotType(typeof(PopupAnnotation));
                    }
                    break;
                case WangNamedBlock.NamedBlockType.PxPopupBackground:
                    // Payload: B, G, R, A background, X and Y margins, and flags in which bit 2
                    // means filled and bit 1 bordered. Without fill the background is transparent.
                    // With fill, alpha 0 becomes 255, and a bordered opaque fill becomes alpha
                    // 127, mirroring how Serialize derives the flags from the alpha.
                    if (m_AnnotType == typeof(PopupAnnotation))
                    {
                        byte b = reader.ReadByte();
                        byte g = reader.ReadByte();
                        byte r = reader.ReadByte();
                        byte a = reader.ReadByte();

                        int margin_x = reader.ReadInt32();
                        int margin_y = reader.ReadInt32();

                        int flags = reader.ReadInt32();
                        bool fill = (0x02 == (flags & 0x02));
                        bool border = (0x01 == (flags & 0x01));
                        index = MemberInfoIndex(m_AnnotMembers, "m_Margin", typeof(Point));
                        if (index >= 0)
                        {
                            Point margin = m_AnnotObjects[index] != null ? (Point)m_AnnotObjects[index] : new Point();
                            margin.X = margin_x;
                            margin.Y = margin_y;
                            m_AnnotObjects[index] = margin;
                        }
                        index = MemberInfoIndex(m_AnnotMembers, "m_BackColor", typeof(Color));
                        if (index >= 0)
                        {
                            Color bkg = Color.Transparent;
                            if (fill)
                            {
                                bkg = m_AnnotObjects[index] != null ? (Color)m_AnnotObjects[index] : Color.White;
                                if (0 == a) a = 255;
                                bkg = Color.FromArgb((border && 255 == a) ? 127 : a, r, g, b);
                            }
                            m_AnnotObjects[index] = bkg;
                        }
                    }
                    break;
                // generic and layer oriented annotation items
                case WangNamedBlock.NamedBlockType.OiGroup:  // overriden by OiUGroup if avaialble
                    // Reads the layer name only while the item still holds the document's layer,
                    // so the first OiGroup wins; a following OiUGroup replaces it regardless.
                    index = MemberInfoIndex(m_AnnotMembers, "m_Layer", typeof(string));
                    if (index >= 0)
                    {
                        String str2 = (m_AnnotObjects[index] != null) ? (String)m_AnnotObjects[index] : m_DefaultLayer;
                        if (m_DefaultLayer.Equals(str2))
                        {
                            //This is a tricky: Wang code doesn't write the default layer name, but reads it. So
                            //We have to change name ourselves..
                            str2 = BytesToString(reader.ReadBytes(block.DataSize), Encoding.Default);
                        }
                        m_AnnotObjects[index] = str2;
                    }
                    break;
                case WangNamedBlock.NamedBlockType.OiUGroup:
                    index = MemberInfoIndex(m_AnnotMembers, "m_Layer", typeof(string));
                    if (index >= 0)
                    {
                        // Same layout as the document OiUGroup: a count, that many skipped
                        // single-byte characters, and UTF-16 in the remaining DataSize - size - 4
                        // bytes.
                        int size = reader.ReadInt32();

                        reader.ReadBytes(size);
                        m_AnnotObjects[index] = BytesToString(reader.ReadBytes(block.DataSize - size - 4), Encoding.Unicode);
                    }
                    break;

                case WangNamedBlock.NamedBlockType.PxUCaption:
                case WangNamedBlock.NamedBlockType.PxUPopCaption:
                    // Unicode caption text, laid out like OiUGroup; it always replaces the caption
                    // text and makes the caption visible.
                    index = MemberInfoIndex(m_AnnotMembers, "m_Caption", typeof(ItemCaption));
                    if (index >= 0)
                    {
                        ItemCaption caption = (m_AnnotObjects[index] != null) ? (ItemCaption)m_AnnotObjects[index] : new ItemCaption("");
                        int length = reader.ReadInt32();
                        caption.Visible = true;
                        reader.ReadBytes(length);
                        String unicodeStr = BytesToString(reader.ReadBytes(block.DataSize - length - 4), Encoding.Unicode);

                        ItemText text = caption.Text;
                        text.Text = unicodeStr;
                        caption.Text = text;

                        m_AnnotObjects[index] = caption;
                    }
                    break;
                case WangNamedBlock.NamedBlockType.PxCaption:
                case WangNamedBlock.NamedBlockType.PxPopCaption:
                    // Single-byte caption text is used only while the caption text is empty, so it
                    // does not override a Unicode caption read earlier. The three ints skipped
                    // before the length match the three Serialize writes.
                    index = MemberInfoIndex(m_AnnotMembers, "m_Caption", typeof(ItemCaption));
                    if (index >= 0)
                    {
                        ItemCaption caption = (m_AnnotObjects[index] != null) ? (ItemCaption)m_AnnotObjects[index] : new ItemCaption("");
                        if ("".Equals(caption.Text.Text))
                        {
                            reader.ReadInt32();
                            reader.ReadInt32();
                            reader.ReadInt32();
                            int length = reader.ReadInt32();
                            caption.Visible = true;
                            ItemText text = caption.Text;
                            text.Text = BytesToString(reader.ReadBytes(length), Encoding.Default);
                            caption.Text = text;
                        }
                        m_AnnotObjects[index] = caption;
                    }
                    break;
                case WangNamedBlock.NamedBlockType.PxCaptionInfo:
                    // Payload: the alignment word, X and Y offsets, flags and text orientation.
                    index = MemberInfoIndex(m_AnnotMembers, "m_Caption", typeof(ItemCaption));
                    if (index >= 0)
                    {
                        ItemCaption caption = (m_AnnotObjects[index] != null) ? (ItemCaption)m_AnnotObjects[index] : new ItemCaption("");
                        ItemText text = caption.Text;
                        AlignAttributes attr = (AlignAttributes)reader.ReadInt32();
                        int offset_x = reader.ReadInt32();
                        int offset_y = reader.ReadInt32();
                        int flags = reader.ReadInt32();
                        // Orientation is cast directly from the stored int.
                        PixOrientation textOrientation = (PixOrientation)reader.ReadInt32();
                        
                        caption.Offset = new PointF((float)offset_x, (float)offset_y);
                        // AnchorLeft is tested first, so a word with both anchor bits set reads as
                        // left.
                        if ((attr & AlignAttributes.AnchorLeft) == AlignAttributes.AnchorLeft)
                        {
                            caption.HorizontalAnchor = System.Windows.Forms.HorizontalAlignment.Left;
                        }
                        else if ((attr & AlignAttributes.AnchorRight) == AlignAttributes.AnchorRight)
                        {
                            caption.HorizontalAnchor = System.Windows.Forms.HorizontalAlignment.Right;
                        }
                        else
                        {
                            caption.HorizontalAnchor = System.Windows.Forms.HorizontalAlignment.Center;
                        }
                        if ((attr & AlignAttributes.AnchorTop) == AlignAttributes.AnchorTop)
                        {
                            caption.VerticalAnchor = VerticalAlignment.Top;
                        }
                        else if ((attr & AlignAttributes.AnchorBottom) == AlignAttributes.AnchorBottom)
                        {
                            caption.VerticalAnchor = VerticalAlignment.Bottom;
                        }
                        else
                        {
                            caption.VerticalAnchor = VerticalAlignment.Center;
                        }

                        if ((attr & AlignAttributes.JustifyLeft) == AlignAttributes.JustifyLeft)
                        {
                            text.HorizontalAlignment = System.Windows.Forms.HorizontalAlignment.Left;
                        }
                        else if ((attr & AlignAttributes.JustifyRight) == AlignAttributes.JustifyRight)
                        {
                            text.HorizontalAlignment = System.Windows.Forms.HorizontalAlignment.Right;
                        }
                        else
                        {
                            text.HorizontalAlignment = System.Windows.Forms.HorizontalAlignment.Center;
                        }
                        // Masking with 0x3000 separates top (0x1000), bottom (0x2000) and centre
                        // (0 or 0x3000). The word 0x1122 reads as anchor right and bottom, text
                        // left and top.
                        if ((attr & AlignAttributes.JustifyYCenter) == AlignAttributes.JustifyTop)
                        {
                            text.VerticalAlignment = VerticalAlignment.Top;
                        }
                        else if ((attr & AlignAttributes.JustifyYCenter) == AlignAttributes.JustifyBottom)
                        {
                            text.VerticalAlignment = VerticalAlignment.Bottom;
                        }
                        else
                        {
                            text.VerticalAlignment = VerticalAlignment.Center;
                        }
                        text.Orientation = textOrientation;

                        // Flag bit 1 makes an opaque caption background half transparent; bit 2
                        // sets Relative.
                        if ((flags & 1) == 1)
                        {
                            // transparent?
                            if (caption.BackColor.A == 255)
                            {
                                caption.BackColor = Color.FromArgb(127, caption.BackColor);
                            }
                        }
                        caption.Relative = (flags & 2) == 2;
                        caption.Text = text;
                        m_AnnotObjects[index] = caption;
                    }
                    break;
                case WangNamedBlock.NamedBlockType.PxCaptionFont:
                    // Payload: a font record, the text colour (B, G, R and an ignored byte), the
                    // background B, G, R, A with alpha 0 read as 255, an int where 0 makes the
                    // background transparent, and a float width scale.
                    index = MemberInfoIndex(m_AnnotMembers, "m_Caption", typeof(ItemCaption));
                    if (index >= 0)
                    {
                        ItemCaption caption = (m_AnnotObjects[index] != null) ? (ItemCaption)m_AnnotObjects[index] : new ItemCaption("");
                        ItemText text = caption.Text;
                        LogFont logfont = new LogFont(reader);
                        FontInfo fontinfo = text.FontInfo;

                        fontinfo.Name = logfont.FaceName;
                        // Unlike GetFontInfo, the height is taken with its sign.
                        fontinfo.Size = logfont.Height;
                        fontinfo.Style = FontStyle.Regular;
                        if (logfont.Italic != 0)
                        {
                            fontinfo.Style |= FontStyle.Italic;
                        }
                        if (logfont.Weight > 500)
                        {
                            fontinfo.Style |= FontStyle.Bold;
                        }
                        if (logfont.Strikeout != 0)
                        {
                            fontinfo.Style |= FontStyle.Strikeout;
                        }
                        if (logfont.Underline != 0)
                        {
                            fontinfo.Style |= FontStyle.Underline;
                        }

                        byte b = reader.ReadByte();
                        byte g = reader.ReadByte();
                        byte r = reader.ReadByte();
                        reader.ReadByte();
                        // Text colour is built fully opaque from R, G and B.
                        text.Color = Color.FromArgb(r, g, b);

                        b = reader.ReadByte();
                        g = reader.ReadByte();
                        r = reader.ReadByte();
                        byte a = reader.ReadByte();
                        caption.BackColor = Color.FromArgb((a == 0) ? 255 : a, r, g, b);

                        // A zero here keeps the RGB but makes the background fully transparent.
                        if (reader.ReadInt32() == 0)
                        {
                            caption.BackColor = Color.FromArgb(0, caption.BackColor);
                        }

                        // ignore scale factors
                        float widthScale = reader.ReadSingle();
                        if (0.0f == widthScale)
                        {
                            widthScale = 1.0f;
                        }
                        fontinfo.WidthScale = widthScale;
                        text.FontInfo = fontinfo;
                        caption.Text = text;

                        m_AnnotObjects[index] = caption;
                    }
                    break;
                case WangNamedBlock.NamedBlockType.PxCaptionFontU:
                    // Only the Unicode face name is taken from this record.
                    index = MemberInfoIndex(m_AnnotMembers, "m_Caption", typeof(ItemCaption));
                    if (index >= 0)
                    {
                        ItemCaption caption = (m_AnnotObjects[index] != null) ? (ItemCaption)m_AnnotObjects[index] : new ItemCaption("");

                        LogFontU logfont = new LogFontU(reader);
                        ItemText text = caption.Text;
                        FontInfo fontinfo = text.FontInfo;
                        fontinfo.Name = logfont.FaceName;
                        text.FontInfo = fontinfo;
                        caption.Text = text;

                        m_AnnotObjects[index] = caption;
                    }
                    break;
                // Unknown and unhandled tags are ignored; their payload was already consumed.
                default:
                    break;
            }
        }

        /// <summary>
        /// Builds the document from the collected values. Each object is created uninitialized,
        /// registered with the ObjectManager under ids counting from 1, given its deserializing
        /// event, and then filled; the deserialization events are raised last. The list object in
        /// m_Items is created from that field's declared type, and its m_List field receives the
        /// annotations.
        /// </summary>
        private AnnotationDocument InstantiateObjects()
        {
            int objectId = 1;

            // No constructor runs, so the document's fields come only from m_DocObjects.
            AnnotationDocument document = (AnnotationDocument)FormatterServices.GetSafeUninitializedObject(typeof(AnnotationDocument));
            m_Manager = new ObjectManager(null, m_Context);
            m_Manager.RegisterObject(document, objectId++);
            m_Manager.RaiseOnDeserializingEvent(document);

            // The list field matches any field type that implements IList.
            int index = MemberInfoIndex(m_DocMembers, "m_Items", typeof(IList));
            if (index >= 0)
            {
                Type annotationListType = ((FieldInfo)m_DocMembers[index]).FieldType;

                IList annotationList = (IList)FormatterServices.GetSafeUninitializedObject(annotationListType);
                m_Manager.RegisterObject(annotationList, objectId++);
                m_Manager.RaiseOnDeserializingEvent(annotationList);

                MemberInfo[] annotationsMembers = FormatterServices.GetSerializableMembers(annotationListType, m_Context);
                object[] annotationsObjects = new object[annotationsMembers.Length];

                // The items field is found as any type implementing IList<AnnotationItem>.
                int ii = MemberInfoIndex(annotationsMembers, "m_List", typeof(IList<AnnotationItem>));
                if (ii >= 0)
                {
                    List<AnnotationItem> newlist = new List<AnnotationItem>(m_AnnotsType.Count);
                    for (int i = 0; i < m_AnnotsType.Count; ++i)
                    {
                        object annotation = FormatterServices.GetSafeUninitializedObject(m_AnnotsType[i]);
                        m_Manager.RegisterObject(annotation, objectId++);
                        m_Manager.RaiseOnDeserializingEvent(annotation);

                        FormatterServices.PopulateObjectMembers(annotation, m_AnnotsMembers[i], m_AnnotsObjects[i]);
                        // Items are inserted at the front, reversing file order: file order C, B,
                        // A becomes A, B, C. FillMembersInfo stores items last to first, so this
                        // restores the original order.
                        newlist.Insert(0, (AnnotationItem)annotation);//the items stored in reversed order
                    }
                    annotationsObjects[ii] = newlist;
                }

                // Fields of the list object other than m_List stay null.
                FormatterServices.PopulateObjectMembers(annotationList, annotationsMembers, annotationsObjects);
                m_DocObjects[index] = annotationList;
            }

            // Document fields that no block set stay null or zero, since the document was created
            // uninitialized.
            FormatterServices.PopulateObjectMembers(document, m_DocMembers, m_DocObjects);
            // Raised once everything is populated, so callbacks see complete objects.
            m_Manager.RaiseDeserializationEvent();
            return document;
        }

        /// <summary>
        /// Moves the pending annotation into the finished lists and clears it, rescaling a text
        /// item's font first when m_TextScale is non-zero. It adds nothing when no annotation is
        /// pending, which includes the time after a skipped mark.
        /// </summary>
        private void FinishAnnotationItem()
        {
            if (m_AnnotType == typeof(TextAnnotation) || (m_AnnotType == typeof(PopupAnnotation)))
            {
                if (m_TextScale != 0)
                {
                    int index = MemberInfoIndex(m_AnnotMembers, "m_Text", typeof(ItemText));
                    if (index >= 0)
                    {
                        ItemText itemText = (m_AnnotObjects[index] != null) ? (ItemText)m_AnnotObjects[index] : new ItemText();
                        int dpiindex = MemberInfoIndex(m_DocMembers, "m_ReferencedDpi", typeof(PointF));
                        // DPI comes from the document's PxDpi block, otherwise from the context's
                        // ImageDpi, otherwise 300 in both directions.
                        PointF dpi = new PointF(300, 300);
                        if (dpiindex >= 0 && m_DocObjects[dpiindex] != null)
                        {
                            dpi = (PointF)m_DocObjects[dpiindex];
                        }
                        else if (Context.Context is AnnotationSerializationContext)
                        {
                            dpi = ((AnnotationSerializationContext)Context.Context).ImageDpi;
                        }
                        FontInfo fontinfo = itemText.FontInfo;
                        // Two steps, each rounded: size * 72000 / scale / DPI, then * 96 / 72.
                        // Size 50 with scale 1000 and DPI 300 gives 12, then 16.
                        fontinfo.Size = (float)Math.Round(fontinfo.Size * 72000f / m_TextScale / dpi.Y);
                        fontinfo.Size = (float)Math.Round(fontinfo.Size * 96f / 72f);
                        itemText.FontInfo = fontinfo;
                        m_AnnotObjects[index] = itemText;
                    }
                }
            }

            // All three lists grow together, keeping index i aligned across them.
            if (m_AnnotType != null)
            {
                m_AnnotsType.Add(m_AnnotType);
                m_AnnotsMembers.Add(m_AnnotMembers);
                m_AnnotsObjects.Add(m_AnnotObjects);
                m_AnnotType = null;
                m_AnnotMembers = null;
                m_AnnotObjects = null;
            }
        }

        /// <summary>
        /// Snapshots the document for writing. It gets the document's serializable fields and
        /// values, then those of the list object in m_Items and of each item in its m_List,
        /// registering every object with the serialization manager. Items are added from last to
        /// first, the order in which they are written.
        /// </summary>
        private void FillMembersInfo(object document)
        {
            m_AnnotsType = new List<Type>();
            m_AnnotsMembers = new List<MemberInfo[]>();
            m_AnnotsObjects = new List<object[]>();
            m_AnnotType = null;
            m_AnnotMembers = null;
            m_AnnotObjects = null;
            // Needs m_SerializationManager, which Serialize creates before calling this.
            m_SerializationManager.RegisterObject(document);

            m_DocMembers = FormatterServices.GetSerializableMembers(document.GetType(), m_Context);
            m_DocObjects = FormatterServices.GetObjectData(document, m_DocMembers);

            int annotIndex = MemberInfoIndex(m_DocMembers, "m_Items", typeof(IList<AnnotationItem>));
            if (annotIndex >= 0 && m_DocObjects[annotIndex] != null)
            {
                object annotsObj = m_DocObjects[annotIndex];
                m_SerializationManager.RegisterObject(annotsObj);
                MemberInfo[] mcontainer = FormatterServices.GetSerializableMembers(annotsObj.GetType(), m_Context);
                object[] ocontainer = FormatterServices.GetObjectData(annotsObj, mcontainer);
                annotIndex = MemberInfoIndex(mcontainer, "m_List", typeof(IList<AnnotationItem>));
                if (annotIndex >= 0 && ocontainer[annotIndex] != null)
                {
                    IList<AnnotationItem> annotlist = (IList<AnnotationItem>)ocontainer[annotIndex];
                    m_SerializationManager.RegisterObject(annotlist);
                    // Walking backwards puts the last item first in the lists, and so first in the
                    // stream.
                    for (int index = annotlist.Count - 1; index >= 0; --index)
                    {
                        m_SerializationManager.RegisterObject(annotlist[index]);
                        m_AnnotsType.Add(annotlist[index].GetType());
                        MemberInfo[] anns = FormatterServices.GetSerializableMembers(annotlist[index].GetType(), m_Context);
                        m_AnnotsMembers.Add(anns);
                        m_AnnotsObjects.Add(FormatterServices.GetObjectData(annotlist[index], anns));
                    }
                }
            }
        }

        /// <summary>
        /// Writes the document-level blocks in a fixed order: layer, item count, version and
        /// PxDocData, then DPI, image size and user data when present.
        /// </summary>
        private void SerializeDocumentInfo()
        {
            // The document layer block always carries the default name.
            WriteStringAsDefaultNamedBlock(WangDefaultNamedBlock.DefaultBlockType.OiGroup, DefaultLayer, Encoding.Default, 0, Int32.MaxValue);
            // The count is decimal text in exactly 8 bytes, zero-padded: 12 items give "12"
            // followed by six zero bytes.
            WriteStringAsDefaultNamedBlock(WangDefaultNamedBlock.DefaultBlockType.OiIndex, m_AnnotsType.Count.ToString(CultureInfo.InvariantCulture), Encoding.Default, 8, 8);
            // Assembly version text, NUL-terminated, at full length.
            WriteStringAsDefaultNamedBlock(WangDefaultNamedBlock.DefaultBlockType.PxVersion, Assembly.GetExecutingAssembly().GetName().Version.ToString(), Encoding.Default, 0, Int32.MaxValue);

            WriteDefaultNamedBlock(WangDefaultNamedBlock.DefaultBlockType.PxDocData, 4);
            // Version flag 1, so Parse skips the version-0 orientation swap and applies
            // PxTextOrientation blocks.
            m_Writer.Write(1);

            int index = MemberInfoIndex(m_DocMembers, "m_ReferencedDpi", typeof(PointF));
            if (index >= 0 && m_DocObjects[index] != null)
            {
                WriteDefaultNamedBlock(WangDefaultNamedBlock.DefaultBlockType.PxDpi, 16);
                float refdpix = ((PointF)m_DocObjects[index]).X;
                float refdpiy = ((PointF)m_DocObjects[index]).Y;
                // Whole DPI values are written over 1 (300 becomes 300/1); fractional ones go
                // through the Rational conversion.
                if (refdpix == Math.Truncate(refdpix))
                {
                    m_Writer.Write((int)refdpix);
                    m_Writer.Write(1);
                }
                else
                {
                    ZaldeRix.PixCore.Rational r = (ZaldeRix.PixCore.Rational)(double)refdpix;
                    m_Writer.Write(r.Numerator);
                    m_Writer.Write(r.Denominator);
                }
                if (refdpiy == Math.Truncate(refdpiy))
                {
                    m_Writer.Write((int)refdpiy);
                    m_Writer.Write(1);
                }
                else
                {
                    ZaldeRix.PixCore.Rational r = (ZaldeRix.PixCore.Rational)(double)refdpiy;
                    m_Writer.Write(r.Numerator);
                    m_Writer.Write(r.Denominator);
                }
            }

            index = MemberInfoIndex(m_DocMembers, "m_ReferencedImageSize", typeof(Size));
            if (index >= 0 && m_DocObjects[index] != null)
            {
                WriteDefaultNamedBlock(WangDefaultNamedBlock.DefaultBlockType.PxImageSize, 8);
                m_Writer.Write(((Size)m_DocObjects[index]).Width);
                m_Writer.Write(((Size)m_DocObjects[index]).Height);
            }

            // User data is written twice, as a variant list and as BinaryFormatter bytes; when
            // reading, the second replaces the first.
            index = MemberInfoIndex(m_DocMembers, "m_PersistentUserData", typeof(SyncDictionary<object, object>));
            if (index >= 0 && m_DocObjects[index] != null)
            {
                SyncDictionary<object, object> dict = (SyncDictionary<object, object>)m_DocObjects[index];
                if (dict != null && dict.Count != 0)
                {
                    MemoryStream stream = new MemoryStream();
                    BinaryWriter writer = new BinaryWriter(stream);
                    WriteUserDataStorage(dict, writer);
                    // The payload is built in memory first so the block record can carry its
                    // length. GetBuffer may be longer than the data, so only Length bytes are
                    // written.
                    WriteDefaultNamedBlock(WangDefaultNamedBlock.DefaultBlockType.PxUserDataStorage, (int)stream.Length);
                    m_Writer.Write(stream.GetBuffer(), 0, (int)stream.Length);
                    writer.Close();      // To meet FXCop required close the writer, which will target to close the memory stream also.
                    stream.Dispose();

                    MemoryStream stream2 = new MemoryStream();
                    BinaryFormatter formater = new BinaryFormatter();
                    formater.Serialize(stream2, dict);
                    WriteDefaultNamedBlock(WangDefaultNamedBlock.DefaultBlockType.PxPersistentUserData, (int)stream2.Length);
                    m_Writer.Write(stream2.GetBuffer(), 0, (int)stream2.Length);
                    stream2.Dispose();
                }
            }
        }

        /// <summary>
        /// Writes one mark block and its named blocks per item. It loads each item's values into
        /// the pending-annotation fields that the writing helpers read, and the OiIndex written is
        /// the position in this reversed order.
        /// </summary>
        private void SerializeAnnotations()
        {
            for (int index = 0; index < m_AnnotsType.Count; ++index)
            {
                m_AnnotType = m_AnnotsType[index];
                m_AnnotMembers = m_AnnotsMembers[index];
                m_AnnotObjects = m_AnnotsObjects[index];

                SerializeAnnotationMark();
                SerializeAnnotationBlocks(index);
            }
        }

        /// <summary>
        /// Writes the record header and mark block for the current item, choosing kind and colours
        /// so that ProcessAnnotationMarkBlock maps them back to an annotation type. Types other
        /// than boxes, polylines, text, popups and images throw.
        /// </summary>
        private void SerializeAnnotationMark()
        {
            WangBlockDataHeader header = new WangBlockDataHeader(WangBlockDataHeader.WangBlockDataType.AnnotationMark);
            header.BinaryWrite(m_Writer);

            int index;
            if (m_AnnotType == typeof(BoxAnnotation) || m_AnnotType.IsSubclassOf(typeof(BoxAnnotation)))
            {
                // Without a back colour field the fill counts as transparent.
                Color backcolor = Color.Transparent;
                index = MemberInfoIndex(m_AnnotMembers, "m_BackColor", typeof(Color));
                if (index >= 0 && m_AnnotObjects[index] != null)
                {
                    backcolor = (Color)m_AnnotObjects[index];
                }
                bool hasfill = (0 != backcolor.A);
                WangAnnotationMarkBlock mark;
                // Unfilled plain boxes and ellipses become hollow rectangles. Every other box-like
                // item, highlights and redactions included, becomes a filled rectangle with its
                // fill in Color1.
                if ((typeof(BoxAnnotation) == m_AnnotType || (typeof(EllipseAnnotation) == m_AnnotType)) && !hasfill)
                {
                    mark = new WangAnnotationMarkBlock(WangAnnotationMarkBlock.MarkType.HollowRectangle);
                }
                else
                {
                    mark = new WangAnnotationMarkBlock(WangAnnotationMarkBlock.MarkType.FilledRectangle);
                }

                index = MemberInfoIndex(m_AnnotMembers, "m_Bounds", typeof(RectangleF));
                if (index >= 0 && m_AnnotObjects[index] != null)
                {
                    mark.Bounds = Transformer.RoundRectangle((RectangleF)m_AnnotObjects[index]);
                }
                index = MemberInfoIndex(m_AnnotMembers, "m_Visible", typeof(bool));
                if (index >= 0 && m_AnnotObjects[index] != null)
                {
                    mark.Visible = (bool)m_AnnotObjects[index];
                }
                mark.Color1 = backcolor;
                mark.Highlighting = (typeof(HighlightAnnotation) == m_AnnotType);
                index = MemberInfoIndex(m_AnnotMembers, "m_Line", typeof(ItemLine));
                if (index >= 0 && m_AnnotObjects[index] != null)
                {
                    ItemLine line = (ItemLine)m_AnnotObjects[index];
                    // Widths below 1 are written as 1; others are truncated.
                    mark.LineSize = (line.Width < 1.0F ? 1 : (int)line.Width);
                    // For hollow rectangles the line colour moves to Color1 and the back colour to
                    // Color2. A fully transparent line hides the mark, and a line that is not
                    // fully opaque sets highlighting.
                    if (mark.AnnotationType == WangAnnotationMarkBlock.MarkType.HollowRectangle)
                    {
                        if (line.Color.A == 0)
                        {
                            mark.Visible = false;
                        }
                        mark.Color2 = mark.Color1;
                        mark.Color1 = line.Color;
                        mark.Highlighting = (255 != line.Color.A);
                    }
                }

                mark.BinaryWrite(m_Writer);
            }
            else if ((m_AnnotType == typeof(PolylineAnnotation)) || (m_AnnotType.IsSubclassOf(typeof(PolylineAnnotation))))
            {
                WangAnnotationMarkBlock.MarkType type;
                // Arrows are written as straight lines and every other polyline type as freehand;
                // the PxIsPolyline or PtIsLine blocks written later restore polylines and lines.
                if (m_AnnotType == typeof(ArrowAnnotation))
                {
                    type = WangAnnotationMarkBlock.MarkType.StraightLine;
                }
                else
                {
                    type = WangAnnotationMarkBlock.MarkType.FreehandLine;
                }
                WangAnnotationMarkBlock mark = new WangAnnotationMarkBlock(type);

                index = MemberInfoIndex(m_AnnotMembers, "m_Bounds", typeof(RectangleF));
                if (index >= 0 && m_AnnotObjects[index] != null)
                {
                    mark.Bounds = Transformer.RoundRectangle((RectangleF)m_AnnotObjects[index]);
                }
                index = MemberInfoIndex(m_AnnotMembers, "m_Visible", typeof(bool));
                if (index >= 0 && m_AnnotObjects[index] != null)
                {
                    mark.Visible = (bool)m_AnnotObjects[index];
                }
                index = MemberInfoIndex(m_AnnotMembers, "m_BackColor", typeof(Color));
                if (index >= 0 && m_AnnotObjects[index] != null)
                {
                    Color color = (Color)m_AnnotObjects[index];
                    mark.Color2 = color;
                }
                index = MemberInfoIndex(m_AnnotMembers, "m_Line", typeof(ItemLine));
                if (index >= 0 && m_AnnotObjects[index] != null)
                {
                    ItemLine line = (ItemLine)m_AnnotObjects[index];
                    mark.LineSize = (line.Width < 1.0F ? 1 : (int)line.Width);
                    mark.Color1 = line.Color;
                    mark.Highlighting = (255 != line.Color.A);
                }
                mark.BinaryWrite(m_Writer);
            }
            else if (m_AnnotType == typeof(TextAnnotation) || (m_AnnotType == typeof(PopupAnnotation)))
            {
                Color backcolor = Color.Transparent;
                index = MemberInfoIndex(m_AnnotMembers, "m_BackColor", typeof(Color));
                if (index >= 0 && m_AnnotObjects[index] != null)
                {
                    backcolor = (Color)m_AnnotObjects[index];
                }
                WangAnnotationMarkBlock.MarkType type;
                // TypedText is chosen only for a TextAnnotation whose back colour is ==
                // Color.Transparent, a comparison that for System.Drawing colours also includes
                // the known-colour identity. Anything else, and every popup, is written as a note.
                if ((typeof(TextAnnotation) == m_AnnotType) &&
                    backcolor == Color.Transparent)
                {
                    type = WangAnnotationMarkBlock.MarkType.TypedText;
                }
                else
                {
                    type = WangAnnotationMarkBlock.MarkType.Note;
                }
                WangAnnotationMarkBlock mark = new WangAnnotationMarkBlock(type);

                index = MemberInfoIndex(m_AnnotMembers, "m_Bounds", typeof(RectangleF));
                if (index >= 0 && m_AnnotObjects[index] != null)
                {
                    mark.Bounds = Transformer.RoundRectangle((RectangleF)m_AnnotObjects[index]);
                }
                index = MemberInfoIndex(m_AnnotMembers, "m_Visible", typeof(bool));
                if (index >= 0 && m_AnnotObjects[index] != null)
                {
                    mark.Visible = (bool)m_AnnotObjects[index];
                }

                // Notes carry their background as Color1 and set highlighting when it is not fully
                // opaque.
                if (WangAnnotationMarkBlock.MarkType.Note == type)
                {
                    index = MemberInfoIndex(m_AnnotMembers, "m_BackColor", typeof(Color));
                    if (index >= 0 && m_AnnotObjects[index] != null)
                    {
                        Color color = (Color)m_AnnotObjects[index];
                        mark.Color1 = color;
                        mark.Highlighting = (255 != color.A);
                    }
                }

                index = MemberInfoIndex(m_AnnotMembers, "m_Text", typeof(ItemText));
                if (index >= 0 && m_AnnotObjects[index] != null)
                {
                    ItemText text = (ItemText)m_AnnotObjects[index];
                    if (WangAnnotationMarkBlock.MarkType.Note == type)
                    {
                        // Notes carry the text colour in Color2, other text in Color1.
                        mark.Color2 = text.Color;
                    }
                    else
                    {
                        mark.Color1 = text.Color;
                    }

                    FontInfo info = text.FontInfo;
                    // The mark font is written at three quarters of the size; PxFont then carries
                    // the full size.
                    info.Size = info.Size * 0.75F;
                    mark.Font = GetLogFont(info);
                }
                mark.BinaryWrite(m_Writer);
            }
            else if (m_AnnotType == typeof(ImageAnnotation))
            {
                WangAnnotationMarkBlock mark = new WangAnnotationMarkBlock(WangAnnotationMarkBlock.MarkType.ImageEmbedded);

                index = MemberInfoIndex(m_AnnotMembers, "m_Bounds", typeof(RectangleF));
                if (index >= 0 && m_AnnotObjects[index] != null)
                {
                    mark.Bounds = Transformer.RoundRectangle((RectangleF)m_AnnotObjects[index]);
                }
                index = MemberInfoIndex(m_AnnotMembers, "m_Visible", typeof(bool));
                if (index >= 0 && m_AnnotObjects[index] != null)
                {
                    mark.Visible = (bool)m_AnnotObjects[index];
                }
                index = MemberInfoIndex(m_AnnotMembers, "m_BackColor", typeof(Color));
                if (index >= 0 && m_AnnotObjects[index] != null)
                {
                    Color color = (Color)m_AnnotObjects[index];
                    mark.Color2 = color;
                    // Any back colour that is not fully opaque sets the Transparent flag.
                    mark.Transparent = (255 != color.A);
                }
                mark.BinaryWrite(m_Writer);
            }
            else
            {
                // Reached for any type that none of the branches above handles.
                throw new SerializationException(AnnStrings.InvalidWangSerialObject);
            }
        }

        /// <summary>
        /// Builds an int from four bytes starting at offset, with byte 1 highest, then byte 0, byte
        /// 3 and byte 2. It returns 0 for a null buffer, which is the case when the item has no
        /// image.
        /// </summary>
        static private int ReadPelsPerMeter(byte[] buf, int offset)
        {
            if (buf == null)
                return 0;
            return (((int)buf[offset + 1]) << 24) | (((int)buf[offset]) << 16) | (((int)buf[offset + 3]) << 8) | (int)buf[offset + 2];
        }

        /// <summary>
        /// Writes the named blocks for the current item: layer and index first, then user data,
        /// then blocks chosen by type, then caption blocks when a visible caption exists. Each
        /// payload size given to WriteNamedBlock must equal the bytes written after it, since the
        /// reader skips by that size.
        /// </summary>
        private void SerializeAnnotationBlocks(int annotationIndex)
        {
            int index = MemberInfoIndex(m_AnnotMembers, "m_Layer", typeof(string));
            if (index >= 0 && m_AnnotObjects[index] != null)
            {
                string layer = (string)m_AnnotObjects[index];
                // An empty layer is written as the default layer.
                if ("".Equals(layer))
                {
                    layer = DefaultLayer;
                }
                WriteStringAsNamedBlock(WangNamedBlock.NamedBlockType.OiGroup, layer, Encoding.Default, 0, Int32.MaxValue);
                // OiUGroup payload: a 4-byte count, the NUL-terminated single-byte name and the
                // NUL-terminated UTF-16 name. For "A" that is 4 + 2 + 4 = 10 bytes.
                int size = Encoding.Default.GetByteCount(layer + "\0");
                int size2 = Encoding.Unicode.GetByteCount(layer + "\0");
                WriteNamedBlock(WangNamedBlock.NamedBlockType.OiUGroup, 4 + size + size2);
                m_Writer.Write(size);
                m_Writer.Write(StringToBytes(layer + "\0", Encoding.Default, size), 0, size);
                m_Writer.Write(StringToBytes(layer + "\0", Encoding.Unicode, size2), 0, size2);
            }
            else
            {
                WriteStringAsNamedBlock(WangNamedBlock.NamedBlockType.OiGroup, DefaultLayer, Encoding.Default, 0, Int32.MaxValue);
            }
            // The item's position in write order, as 8 bytes of zero-padded decimal text.
            WriteStringAsNamedBlock(WangNamedBlock.NamedBlockType.OiIndex, (annotationIndex).ToString(CultureInfo.InvariantCulture), Encoding.Default, 8, 8);

            index = MemberInfoIndex(m_AnnotMembers, "m_PersistentUserData", typeof(SyncDictionary<object, object>));
            if (index >= 0 && m_AnnotObjects[index] != null)
            {
                SyncDictionary<object, object> dict = (SyncDictionary<object, object>)m_AnnotObjects[index];
                if (dict != null && dict.Count != 0)
                {
                    MemoryStream stream = new MemoryStream();
                    BinaryWriter writer = new BinaryWriter(stream);
                    WriteUserDataStorage(dict, writer);
                    WriteNamedBlock(WangNamedBlock.NamedBlockType.PxUserDataStorage, (int)stream.Length);
                    m_Writer.Write(stream.GetBuffer(), 0, (int)stream.Length);
                    writer.Close();   // To meet FXCop required close the writer
                    stream.Dispose();

                    MemoryStream stream2 = new MemoryStream();
                    BinaryFormatter formater = new BinaryFormatter();
                    formater.Serialize(stream2, dict);
                    WriteNamedBlock(WangNamedBlock.NamedBlockType.PxPersistentUserData, (int)stream2.Length);
                    m_Writer.Write(stream2.GetBuffer(), 0, (int)stream2.Length);
                    stream2.Dispose();
                }
            }

            if (m_AnnotType == typeof(BoxAnnotation) || m_AnnotType.IsSubclassOf(typeof(BoxAnnotation)))
            {
                Color fill = Color.Transparent;
                index = MemberInfoIndex(m_AnnotMembers, "m_BackColor", typeof(Color));
                if (index >= 0 && m_AnnotObjects[index] != null)
                {
                    fill = (Color)m_AnnotObjects[index];
                }
                ItemLine border = new ItemLine(Color.Black);
                index = MemberInfoIndex(m_AnnotMembers, "m_Line", typeof(ItemLine));
                if (index >= 0 && m_AnnotObjects[index] != null)
                {
                    border = (ItemLine)m_AnnotObjects[index];
                }

                bool hasfill = (0 != fill.A);
                bool hasborder = border.Visible;

                // Evaluated as (plain box with fill) or ellipse. PxIsBox is 1 for a filled box and
                // 2 for an ellipse, and it is omitted for unfilled boxes and the other box types.
                if ((typeof(BoxAnnotation) == m_AnnotType) && hasfill || (typeof(EllipseAnnotation) == m_AnnotType))
                {
                    WriteNamedBlock(WangNamedBlock.NamedBlockType.PxIsBox, 4);
                    m_Writer.Write(typeof(EllipseAnnotation) == m_AnnotType ? 2 : 1);
                }

                // 16 bytes: B, G, R, A and three zero ints. PxFill is always written; PxNoFill
                // after it clears the alpha on reading when there is no fill.
                WriteNamedBlock(WangNamedBlock.NamedBlockType.PxFill, 16);
                m_Writer.Write(fill.B);
                m_Writer.Write(fill.G);
                m_Writer.Write(fill.R);
                m_Writer.Write(fill.A);
                m_Writer.Write(0);
                m_Writer.Write(0);
                m_Writer.Write(0);
                if (!hasfill)
                {
                    WriteNamedBlock(WangNamedBlock.NamedBlockType.PxNoFill, 4);
                    m_Writer.Write(1);
                }

                bool hightlighting = (typeof(HighlightAnnotation) == m_AnnotType);
                WangNamedBlock.NamedBlockType type;

                // Rounding is written as fractions times 200, truncated; 0.2 gives 40.
                if ((typeof(BoxAnnotation) == m_AnnotType) || (typeof(RedactAnnotation) == m_AnnotType) || (typeof(HighlightAnnotation) == m_AnnotType))
                {
                    index = MemberInfoIndex(m_AnnotMembers, "m_Rounded", typeof(SizeF));
                    if (index >= 0 && m_AnnotObjects[index] != null)
                    {
                        SizeF size = (SizeF)m_AnnotObjects[index];
                        type = hightlighting ? WangNamedBlock.NamedBlockType.PxHighlightRoundRect : WangNamedBlock.NamedBlockType.PxRoundRect;
                        WriteNamedBlock(type, 8);
                        m_Writer.Write((int)(size.Width * 200.0f));
                        m_Writer.Write((int)(size.Height * 200.0f));
                    }
                }

                if (hasborder)
                {
                    type = (hightlighting ? WangNamedBlock.NamedBlockType.PxHighlightFrame : WangNamedBlock.NamedBlockType.PxFrame);
                    WriteNamedBlock(type, 16);
                    m_Writer.Write(border.Color.B);
                    m_Writer.Write(border.Color.G);
                    m_Writer.Write(border.Color.R);
                    m_Writer.Write(border.Color.A);
                    // A width below 1 is written as 1 and others are truncated, followed by two
                    // zero ints to make 16 bytes.
                    m_Writer.Write((int)(border.Width < 1.0F ? 1.0F : border.Width));
                    m_Writer.Write(0);
                    m_Writer.Write(0);
                    if (System.Drawing.Drawing2D.DashStyle.Solid != border.DashStyle)
                    {
                        type = (hightlighting ? WangNamedBlock.NamedBlockType.PxHighlightFrameDash : WangNamedBlock.NamedBlockType.PxFrameDash);
                        WriteNamedBlock(type, 4);
                        m_Writer.Write((int)border.DashStyle);
                    }
                }
                else
                {
                    // Hidden borders are written as a no-frame block instead of a frame.
                    type = (hightlighting ? WangNamedBlock.NamedBlockType.PxHighlightNoFrame : WangNamedBlock.NamedBlockType.PxNoFrame);
                    WriteNamedBlock(type, 4);
                    m_Writer.Write(1);
                }
            }
            else if ((m_AnnotType == typeof(PolylineAnnotation)) || (m_AnnotType.IsSubclassOf(typeof(PolylineAnnotation))))
            {
                index = MemberInfoIndex(m_AnnotMembers, "m_Bounds", typeof(RectangleF));
                if (index >= 0 && m_AnnotObjects[index] != null)
                {
                    Rectangle bounds = Transformer.RoundRectangle((RectangleF)m_AnnotObjects[index]);
                    index = MemberInfoIndex(m_AnnotMembers, "m_Points", typeof(ItemPoints));
                    if (index >= 0 && m_AnnotObjects[index] != null)
                    {
                        ItemPoints points = (ItemPoints)m_AnnotObjects[index];
                        // A closed list is written with its first point repeated at the end, which
                        // Parse detects and removes. A closed triangle gives 4 points and a
                        // payload of 4 * (2 + 2 * 4) = 40 bytes.
                        int offset = points.Points.Count;
                        int delta = (points.Closed == true) && (points.Points.Count > 0) ? 1 : 0;
                        int newcount = offset + delta;
                        int size = 4 * (2 + 2 * newcount);
                        WriteNamedBlock(WangNamedBlock.NamedBlockType.OiAnnotData, size);
                        m_Writer.Write(newcount);
                        m_Writer.Write(newcount);
                        foreach (PointF pt in points.Points)
                        {
                            // Coordinates are truncated to int and stored relative to the rounded
                            // bounds' top-left corner.
                            m_Writer.Write((int)pt.X - bounds.X);
                            m_Writer.Write((int)pt.Y - bounds.Y);
                        }
                        if (points.Closed == true && points.Points.Count > 0)
                        {
                            m_Writer.Write((int)points.Points[0].X - bounds.X);
                            m_Writer.Write((int)points.Points[0].Y - bounds.Y);
                        }
                        // The closed flag is written explicitly after the points.
                        WriteNamedBlock(WangNamedBlock.NamedBlockType.PtLineClosed, 4);
                        m_Writer.Write(points.Closed ? 1 : 0);
                    }
                }
                // Type markers come after the points, so on reading the points are parsed while
                // the item is still FreehandAnnotation, a type the point reader accepts;
                // LineAnnotation is not one of those types.
                if (m_AnnotType == typeof(PolylineAnnotation))
                {
                    WriteNamedBlock(WangNamedBlock.NamedBlockType.PxIsPolyline, 4);
                    m_Writer.Write(1);
                }
                if (m_AnnotType == typeof(LineAnnotation))
                {
                    WriteNamedBlock(WangNamedBlock.NamedBlockType.PtIsLine, 4);
                    m_Writer.Write(1);
                }

                index = MemberInfoIndex(m_AnnotMembers, "m_HeadTip", typeof(ItemArrowTip));
                if (index >= 0 && m_AnnotObjects[index] != null)
                {
                    ItemArrowTip head = (ItemArrowTip)m_AnnotObjects[index];
                    // Arrows use the Px tip tags and other polylines the Pt tags; both carry the
                    // 32-byte layout WriteArrowTip writes.
                    WangNamedBlock.NamedBlockType type = (m_AnnotType == typeof(ArrowAnnotation)) ? WangNamedBlock.NamedBlockType.PxImageArrowHead : WangNamedBlock.NamedBlockType.PtImageArrowHead;
                    WriteNamedBlock(type, 32);
                    WriteArrowTip(head, m_Writer);
                }
                index = MemberInfoIndex(m_AnnotMembers, "m_TailTip", typeof(ItemArrowTip));
                if (index >= 0 && m_AnnotObjects[index] != null)
                {
                    ItemArrowTip tail = (ItemArrowTip)m_AnnotObjects[index];
                    WangNamedBlock.NamedBlockType type = (m_AnnotType == typeof(ArrowAnnotation)) ? WangNamedBlock.NamedBlockType.PxImageArrowTail : WangNamedBlock.NamedBlockType.PtImageArrowTail;
                    WriteNamedBlock(type, 32);
                    WriteArrowTip(tail, m_Writer);
                }

                index = MemberInfoIndex(m_AnnotMembers, "m_Line", typeof(ItemLine));
                if (index >= 0 && m_AnnotObjects[index] != null)
                {
                    ItemLine line = (ItemLine)m_AnnotObjects[index];
                    if (System.Drawing.Drawing2D.DashStyle.Solid != line.DashStyle)
                    {
                        WriteNamedBlock(WangNamedBlock.NamedBlockType.PxFrameDash, 4);
                        m_Writer.Write((int)line.DashStyle);
                    }
                    // Hidden lines are marked with a no-frame block.
                    if (!line.Visible)
                    {
                        WriteNamedBlock(WangNamedBlock.NamedBlockType.PxNoFrame, 4);
                        m_Writer.Write(1);
                    }
                }

                // Arrows use the Pt fill tags and other polylines the Px ones. A back colour with
                // the ARGB value of Transparent writes the no-fill tag instead of a colour.
                WangNamedBlock.NamedBlockType posType = WangNamedBlock.NamedBlockType.PxFill;
                WangNamedBlock.NamedBlockType negType = WangNamedBlock.NamedBlockType.PxNoFill;
                if (typeof(ArrowAnnotation) == m_AnnotType)
                {
                    posType = WangNamedBlock.NamedBlockType.PtArrowFill;
                    negType = WangNamedBlock.NamedBlockType.PtNoArrowFill;
                }
                index = MemberInfoIndex(m_AnnotMembers, "m_BackColor", typeof(Color));
                if (index >= 0 && m_AnnotObjects[index] != null)
                {
                    Color color = (Color)m_AnnotObjects[index];
                    if (color.ToArgb() != Color.Transparent.ToArgb())
                    {
                        WriteNamedBlock(posType, 16);
                        m_Writer.Write(color.B);
                        m_Writer.Write(color.G);
                        m_Writer.Write(color.R);
                        m_Writer.Write(color.A);
                        m_Writer.Write(0);
                        m_Writer.Write(0);
                        m_Writer.Write(0);
                    }
                    else
                    {
                        WriteNamedBlock(negType, 4);
                        m_Writer.Write(1);
                    }
                }
            }
            else if (m_AnnotType == typeof(TextAnnotation))
            {
                // Text and font blocks first, then tabs and frame.
                WriteItemText();

                index = MemberInfoIndex(m_AnnotMembers, "m_Tabs", typeof(ItemTabs));
                if (index >= 0)
                {
                    ItemTabs tabs = (ItemTabs)m_AnnotObjects[index];
                    // Tabs are written only when at least one stop exists: the default, the count
                    // and each stop truncated to int.
                    if (tabs.Tabs.Count > 0)
                    {
                        WriteNamedBlock(WangNamedBlock.NamedBlockType.PxTabs, 4 * (2 + tabs.Tabs.Count));
                        m_Writer.Write((int)tabs.Default);
                        m_Writer.Write(tabs.Tabs.Count);
                        foreach (float tab in tabs.Tabs)
                        {
                            m_Writer.Write((int)tab);
                        }
                    }
                }
                index = MemberInfoIndex(m_AnnotMembers, "m_Line", typeof(ItemLine));
                // A visible border writes PxFrame, plus PxFrameDash when not solid; otherwise
                // PxNoFrame is written.
                if (index >= 0 && m_AnnotObjects[index] != null && ((ItemLine)m_AnnotObjects[index]).Visible)
                {
                    ItemLine line = (ItemLine)m_AnnotObjects[index];
                    WriteNamedBlock(WangNamedBlock.NamedBlockType.PxFrame, 16);
                    m_Writer.Write(line.Color.B);
                    m_Writer.Write(line.Color.G);
                    m_Writer.Write(line.Color.R);
                    m_Writer.Write(line.Color.A);
                    m_Writer.Write((int)(line.Width < 1.0F ? 1.0F : line.Width));
                    m_Writer.Write(0);
                    m_Writer.Write(0);
                    if (System.Drawing.Drawing2D.DashStyle.Solid != line.DashStyle)
                    {
                        WriteNamedBlock(WangNamedBlock.NamedBlockType.PxFrameDash, 4);
                        m_Writer.Write((int)line.DashStyle);
                    }
                }
                else
                {
                    WriteNamedBlock(WangNamedBlock.NamedBlockType.PxNoFrame, 4);
                    m_Writer.Write(1);
                }
            }
            else if (m_AnnotType == typeof(ImageAnnotation))
            {
                WriteItemImage();
            }
            else if (m_AnnotType == typeof(PopupAnnotation))
            {
                // Popup text is written without the orientation and alignment blocks, which
                // WriteItemText adds only for TextAnnotation.
                WriteItemText();
                WriteNamedBlock(WangNamedBlock.NamedBlockType.PxPopup, 4);
                m_Writer.Write(1);
                // 20 bytes: B, G, R, A, the X and Y margins, the flags and a zero int.
                WriteNamedBlock(WangNamedBlock.NamedBlockType.PxPopupBackground, 20);

                index = MemberInfoIndex(m_AnnotMembers, "m_BackColor", typeof(Color));
                Color bkg = (index < 0 || m_AnnotObjects[index] == null) ? Color.FromArgb(0, 0, 0, 0) : (Color)m_AnnotObjects[index];
                m_Writer.Write(bkg.B);
                m_Writer.Write(bkg.G);
                m_Writer.Write(bkg.R);
                m_Writer.Write(bkg.A);

                index = MemberInfoIndex(m_AnnotMembers, "m_Margin", typeof(Point));
                // Without a margin field, 10 by 10 is written.
                Point margin = (index < 0 || m_AnnotObjects[index] == null) ? new Point(10, 10) : (Point)m_AnnotObjects[index];
                m_Writer.Write(margin.X);
                m_Writer.Write(margin.Y);

                // Filled unless the colour equals Color.Transparent, and bordered when not fully
                // opaque; ProcessNamedBlock rebuilds the alpha from these flags.
                bool fill = (Color.Transparent != bkg);
                bool border = (bkg.A < 255);
                int flags = (fill ? 0x02 : 0) | (border ? 0x01 : 0);
                m_Writer.Write(flags);
                m_Writer.Write(0);

                // Popups also write image blocks, which ProcessNamedBlock accepts for
                // PopupAnnotation.
                WriteItemImage();
            }

            index = MemberInfoIndex(m_AnnotMembers, "m_Caption", typeof(ItemCaption));
            if (index >= 0 && m_AnnotObjects[index] != null)
            {
                // Caption blocks are written only for a visible caption: the font with its
                // colours, the Unicode font, single-byte and Unicode text, then alignment.
                if (((ItemCaption)m_AnnotObjects[index]).Visible)
                {
                    ItemCaption caption = (ItemCaption)m_AnnotObjects[index];
                    ItemText text = caption.Text;
                    FontInfo fontinfo = text.FontInfo;
                    LogFont logfont = GetLogFont(fontinfo);
                    // 88 bytes: a 60-byte font, 4 text colour bytes, 4 background bytes, the fill
                    // int, the float width scale and three zero ints.
                    WriteNamedBlock(WangNamedBlock.NamedBlockType.PxCaptionFont, LogFont.SizeOf + 8 + 20);
                    logfont.BinaryWrite(m_Writer);
                    m_Writer.Write(text.Color.B);
                    m_Writer.Write(text.Color.G);
                    m_Writer.Write(text.Color.R);
                    m_Writer.Write((byte)0);
                    m_Writer.Write(caption.BackColor.B);
                    m_Writer.Write(caption.BackColor.G);
                    m_Writer.Write(caption.BackColor.R);
                    // An opaque background is written with alpha 0, which the reader turns back
                    // into 255.
                    m_Writer.Write((byte)((255 == caption.BackColor.A) ? 0 : caption.BackColor.A));
                    // 0 marks a fully transparent background, which the reader restores by setting
                    // alpha 0.
                    m_Writer.Write((caption.BackColor.A == 0) ? 0 : 1);
                    m_Writer.Write(fontinfo.WidthScale);
                    m_Writer.Write(0);
                    m_Writer.Write(0);
                    m_Writer.Write(0);

                    // The Unicode record lets the reader recover face names that do not fit the
                    // single-byte record.
                    WriteNamedBlock(WangNamedBlock.NamedBlockType.PxCaptionFontU, LogFontU.SizeOf);
                    LogFontU logfontu = GetLogFontU(fontinfo);
                    logfontu.BinaryWrite(m_Writer);
                    int total = Encoding.Default.GetByteCount(text.Text + "\0");
                    int total2 = Encoding.Unicode.GetByteCount(text.Text + "\0");
                    // 16 + total bytes: three ints, the length, and the NUL-terminated single-byte
                    // text; the reader skips the three ints.
                    WriteNamedBlock(WangNamedBlock.NamedBlockType.PxCaption, 16 + total);
                    m_Writer.Write(0);
                    m_Writer.Write(1000);
                    m_Writer.Write(360);
                    m_Writer.Write(total);
                    m_Writer.Write(StringToBytes(text.Text + "\0", Encoding.Default, total), 0, total);
                    // Unicode caption: count, single-byte text and UTF-16 text, the layout the
                    // PxUCaption reader expects.
                    WriteNamedBlock(WangNamedBlock.NamedBlockType.PxUCaption, 4 + total + total2);
                    m_Writer.Write(total);
                    m_Writer.Write(StringToBytes(text.Text + "\0", Encoding.Default, total), 0, total);
                    m_Writer.Write(StringToBytes(text.Text + "\0", Encoding.Unicode, total2), 0, total2);

                    // Starts from 0 and ORs in one anchor and one justification choice per axis.
                    // Centred choices add nothing, except vertical text centring, which adds
                    // 0x3000. A left and bottom anchor with right and top text gives 0x01 | 0x20 |
                    // 0x200 | 0x1000 = 0x1221.
                    AlignAttributes attr = AlignAttributes.JustifyXCenter;
                    switch (caption.HorizontalAnchor)
                    {
                        case HorizontalAlignment.Left:
                            attr |= AlignAttributes.AnchorLeft;
                            break;
                        case HorizontalAlignment.Right:
                            attr |= AlignAttributes.AnchorRight;
                            break;
                        case HorizontalAlignment.Center:
                            attr |= AlignAttributes.JustifyXCenter;
                            break;
                    }
                    switch (caption.VerticalAnchor)
                    {
                        case VerticalAlignment.Top:
                            attr |= AlignAttributes.AnchorTop;
                            break;
                        case VerticalAlignment.Bottom:
                            attr |= AlignAttributes.AnchorBottom;
                            break;
                        case VerticalAlignment.Center:
                            attr |= AlignAttributes.JustifyXCenter;
                            break;
                    }
                    switch (text.HorizontalAlignment)
                    {
                        case HorizontalAlignment.Left:
                            attr |= AlignAttributes.JustifyLeft;
                            break;
                        case HorizontalAlignment.Right:
                            attr |= AlignAttributes.JustifyRight;
                            break;
                        case HorizontalAlignment.Center:
                            attr |= AlignAttributes.JustifyXCenter;
                            break;
                    }
                    switch (text.VerticalAlignment)
                    {
                        case VerticalAlignment.Top:
                            attr |= AlignAttributes.JustifyTop;
                            break;
                        case VerticalAlignment.Bottom:
                            attr |= AlignAttributes.JustifyBottom;
                            break;
                        case VerticalAlignment.Center:
                            attr |= AlignAttributes.JustifyYCenter;
                            break;
                    }
                    // Bit 1 for a background that is not fully opaque, bit 2 for a relative
                    // caption.
                    uint flags = 0;
                    if (255 != caption.BackColor.A)
                    {
                        flags |= 1;
                    }
                    if (caption.Relative)
                    {
                        flags |= 2;
                    }

                    // 24 bytes: alignment, X and Y offsets, flags, orientation cast to int and a
                    // zero int.
                    WriteNamedBlock(WangNamedBlock.NamedBlockType.PxCaptionInfo, 24);
                    m_Writer.Write((uint)attr);
                    m_Writer.Write((int)caption.Offset.X);
                    m_Writer.Write((int)caption.Offset.Y);
                    m_Writer.Write(flags);
                    m_Writer.Write((int)text.Orientation);
                    m_Writer.Write(0);
                }
            }
        }

        /// <summary>
        /// Writes the text, the fonts and, for plain text items, the orientation and alignment
        /// blocks for the current item. It expects an m_Text value whenever that field exists.
        /// </summary>
        private void WriteItemText()
        {
            int index = MemberInfoIndex(m_AnnotMembers, "m_Text", typeof(ItemText));
            if (index >= 0)
            {
                ItemText text = (ItemText)m_AnnotObjects[index];
                int offset = 0;
                int orientation = 0;
                // Mirrored orientations share the unmirrored codes. orientation is the value
                // OiText carries, and offset is the code from 1 to 4 written first in
                // PxTextOrientation.
                switch (text.Orientation)
                {
                    case PixOrientation.Orientation:
                    case PixOrientation.MirroredOrientation:
                        orientation = 0;
                        offset = 1;
                        break;
                    case PixOrientation.Oriented90:
                    case PixOrientation.MirroredOriented90:
                        orientation = 900;
                        offset = 2;
                        break;
                    case PixOrientation.Oriented180:
                    case PixOrientation.MirroredOriented180:
                        orientation = 1800;
                        offset = 3;
                        break;
                    case PixOrientation.Oriented270:
                    case PixOrientation.MirroredOriented270:
                        orientation = 2700;
                        offset = 4;
                        break;
                }
                // Byte counts include the NUL terminator; OiText holds 16 bytes of ints plus the
                // single-byte text.
                int size = Encoding.Default.GetByteCount(text.Text + "\0");
                int size2 = Encoding.Unicode.GetByteCount(text.Text + "\0");

                WriteNamedBlock(WangNamedBlock.NamedBlockType.OiText, 16 + size);
                m_Writer.Write(orientation);
                // 1000 and 360 fill the horizontal-scale and text-scale slots; PxFont, written
                // after, resets the text scale when read.
                m_Writer.Write(1000);
                m_Writer.Write(360);
                m_Writer.Write(size);
                m_Writer.Write(StringToBytes(text.Text + "\0", Encoding.Default, size), 0, size);
                WriteNamedBlock(WangNamedBlock.NamedBlockType.OiUText, 4 + size + size2);
                m_Writer.Write(size);
                m_Writer.Write(StringToBytes(text.Text + "\0", Encoding.Default, size), 0, size);
                m_Writer.Write(StringToBytes(text.Text + "\0", Encoding.Unicode, size2), 0, size2);

                FontInfo fontinfo = text.FontInfo;
                LogFont logfont = GetLogFont(fontinfo);
                FontInfo fontinfo2 = fontinfo;
                float widthScale = 0.0f;
                // With a non-zero VersionFlag the first font record is written at three quarters
                // of the size, together with the real width scale. With flag 0 both records are
                // equal and the width scale is 0. ProcessNamedBlock relies on this pairing to pick
                // the right record.
                if (0 != fontinfo.VersionFlag)
                {
                    fontinfo2.Size = fontinfo2.Size * 0.75F;
                    widthScale = fontinfo.WidthScale;
                }
                LogFont logfont2 = GetLogFont(fontinfo2);
                // 128 bytes: two 60-byte font records, the float width scale and the int flag.
                WriteNamedBlock(WangNamedBlock.NamedBlockType.PxFont, LogFont.SizeOf * 2 + 8);
                logfont2.BinaryWrite(m_Writer);
                logfont.BinaryWrite(m_Writer);
                m_Writer.Write(widthScale);
                m_Writer.Write(fontinfo.VersionFlag);

                // The Unicode record uses the possibly reduced size; the reader takes only its
                // face name.
                WriteNamedBlock(WangNamedBlock.NamedBlockType.PxFontU, LogFontU.SizeOf);
                LogFontU logfontu = GetLogFontU(fontinfo2);
                logfontu.BinaryWrite(m_Writer);

                if (typeof(TextAnnotation) == m_AnnotType)
                {
                    // 8 bytes: the offset code and the orientation value.
                    WriteNamedBlock(WangNamedBlock.NamedBlockType.PxTextOrientation, 8);
                    m_Writer.Write(offset);
                    m_Writer.Write((int)text.Orientation);
                    // 0, 1 and 2 for left, centre and right.
                    WriteNamedBlock(WangNamedBlock.NamedBlockType.PxTextJustification, 4);
                    int justify = 0;
                    switch (text.HorizontalAlignment)
                    {
                        case System.Windows.Forms.HorizontalAlignment.Left:
                            justify = 0;
                            break;
                        case System.Windows.Forms.HorizontalAlignment.Center:
                            justify = 1;
                            break;
                        case System.Windows.Forms.HorizontalAlignment.Right:
                            justify = 2;
                            break;
                        default:
                            justify = 0;
                            break;
                    }
                    m_Writer.Write(justify);
                    // *In Wang, vertical alignment is included in text justification which is optional.
                    WriteNamedBlock(WangNamedBlock.NamedBlockType.PtTextVerticalAlignment, 4);
                    m_Writer.Write((int)text.VerticalAlignment);
                }
            }
        }

        /// <summary>
        /// Writes the image blocks for the current item: orientation data, drop-out colour, and the
        /// picture as a DIB. The image is saved as BMP and its 14-byte file header is stripped,
        /// because ProcessNamedBlock rebuilds it.
        /// </summary>
        private void WriteItemImage()
        {
            int index = MemberInfoIndex(m_AnnotMembers, "m_Image", typeof(ItemImage));
            if (index >= 0)
            {
                ItemImage image = (ItemImage)m_AnnotObjects[index];
                MemoryStream stream = null;
                byte[] buffer = null;
                int bufferLen = 0;
                if (image.Image != null)
                {
                    stream = new MemoryStream();
                    // note that image.Save doesn't keep 32ARGB format when saving as bmp, if needed please add the new save stream
                    image.Image.Save(stream, ImageFormat.Bmp);
                    // GetBuffer may be longer than the data, so bufferLen keeps the real length.
                    buffer = stream.GetBuffer();
                    bufferLen = (int)stream.Length;
                }

                // Codes 1 to 8 match the table ProcessNamedBlock reads; 1 is also the fallback.
                int orientation = 1;
                switch (image.Orientation)
                {
                    case PixOrientation.Orientation:
                        orientation = 1;
                        break;
                    case PixOrientation.Oriented90:
                        orientation = 2;
                        break;
                    case PixOrientation.Oriented180:
                        orientation = 3;
                        break;
                    case PixOrientation.Oriented270:
                        orientation = 4;
                        break;
                    case PixOrientation.MirroredOrientation:
                        orientation = 5;
                        break;
                    case PixOrientation.MirroredOriented270:
                        orientation = 6;
                        break;
                    case PixOrientation.MirroredOriented180:
                        orientation = 7;
                        break;
                    case PixOrientation.MirroredOriented90:
                        orientation = 8;
                        break;
                }
                // Fixed values for the remaining slots; the reader uses only the orientation code.
                int attribute = 1000;
                int width = 200;
                int height = 200;

                // Reads four bytes at offsets 36 and 40 of the saved BMP; without an image both
                // values are 0.
                int dpix = ReadPelsPerMeter(buffer, WangFormatter.BmpFileHeader.SizeOf + 22);
                int dpiy = ReadPelsPerMeter(buffer, WangFormatter.BmpFileHeader.SizeOf + 26);

                // Rounded scaling by 254 / 10000: a value of 3780 gives (960120 + 253) / 10000 =
                // 96.
                int millimeterWidth = (dpix * 254 + 253) / 10000;
                int millimeterHeight = (dpiy * 254 + 253) / 10000;

                // 56 bytes: six ints and eight zero ints.
                WriteNamedBlock(WangNamedBlock.NamedBlockType.OiAnnotData, 56);
                m_Writer.Write(orientation);
                m_Writer.Write(attribute);
                m_Writer.Write(width);
                m_Writer.Write(height);
                m_Writer.Write(millimeterWidth);
                m_Writer.Write(millimeterHeight);
                for (int ii = 0; ii < 8; ++ii)
                {
                    m_Writer.Write(0);
                }

                // PxImTrns is written only while drop-out is on, since its presence alone turns
                // drop-out on when read. PtImTrns always carries the colour and the flag.
                if (image.UseDropout)
                {
                    WriteNamedBlock(WangNamedBlock.NamedBlockType.PxImageTransparencyColor, 4);
                    m_Writer.Write(image.DropoutColor.B);
                    m_Writer.Write(image.DropoutColor.G);
                    m_Writer.Write(image.DropoutColor.R);
                    m_Writer.Write((byte)((255 == image.DropoutColor.A) ? 0 : image.DropoutColor.A));
                }

                WriteNamedBlock(WangNamedBlock.NamedBlockType.PtImageTransparencyColor, 8);
                m_Writer.Write(image.DropoutColor.B);
                m_Writer.Write(image.DropoutColor.G);
                m_Writer.Write(image.DropoutColor.R);
                m_Writer.Write((byte)((255 == image.DropoutColor.A) ? 0 : image.DropoutColor.A));
                m_Writer.Write(image.UseDropout ? 1 : 0);

                // Skips the 14-byte file header so the payload is the DIB the reader expects.
                if (buffer != null)
                {
                    int size = bufferLen - WangFormatter.BmpFileHeader.SizeOf;
                    WriteNamedBlock(WangNamedBlock.NamedBlockType.OiDib, size);
                    m_Writer.Write(buffer, WangFormatter.BmpFileHeader.SizeOf, size);
                }
                if (stream != null) stream.Dispose();
            }
        }

        /// <summary>
        /// Writes a 32-byte tip payload: style code, fill and frame colours as B, G, R, A, frame
        /// width (at least 1), length, angle and two zero ints. Hidden tips get an out-of-range
        /// style followed by zeros.
        /// </summary>
        private static void WriteArrowTip(ItemArrowTip arrowTip, BinaryWriter writer)
        {
            if (arrowTip.Visible)
            {
                int flag = 0x00000001;//tip line
                // Closed tips start as style 2. A transparent fill makes it 3 and a transparent
                // frame makes it 0; the frame test runs last, so a tip with both transparent
                // becomes 0.
                if (arrowTip.Closed)
                {
                    flag = 0x00000002;//fill and line
                    if (arrowTip.FillColor.A == 0)
                    {
                        flag = 0x00000003;//line only
                    }
                    if (arrowTip.FrameColor.A == 0)
                    {
                        flag = 0x00000000;//fill only
                    }
                }

                writer.Write(flag);
                writer.Write(arrowTip.FillColor.B);
                writer.Write(arrowTip.FillColor.G);
                writer.Write(arrowTip.FillColor.R);
                writer.Write(arrowTip.FillColor.A);
                writer.Write(arrowTip.FrameColor.B);
                writer.Write(arrowTip.FrameColor.G);
                writer.Write(arrowTip.FrameColor.R);
                writer.Write(arrowTip.FrameColor.A);
                writer.Write((int)(arrowTip.FrameWidth < 1.0F ? 1.0F : arrowTip.FrameWidth));
                writer.Write((int)arrowTip.Length);
                writer.Write(arrowTip.Angle);
                writer.Write(0);
                writer.Write(0);
            }
            else
            {
                // 0x10000000 is above 3, so the reader marks the tip hidden and reads no further;
                // the eight ints still fill 32 bytes.
                writer.Write(0x10000000);
                writer.Write(0x00000000);
                writer.Write(0x00000000);
                writer.Write(0x00000000);
                writer.Write(0x00000000);
                writer.Write(0x00000000);
                writer.Write(0x00000000);
                writer.Write(0x00000000);
            }
        }

        /// <summary>
        /// Writes the 8-byte record header and the 12-byte document block record. The caller must
        /// write exactly size payload bytes next.
        /// </summary>
        private void WriteDefaultNamedBlock(WangDefaultNamedBlock.DefaultBlockType type, int size)
        {
            WangBlockDataHeader header = new WangBlockDataHeader(WangBlockDataHeader.WangBlockDataType.DefaultNamedBlock);
            header.BinaryWrite(m_Writer);

            WangDefaultNamedBlock block = new WangDefaultNamedBlock(type, size);
            block.BinaryWrite(m_Writer);
        }

        /// <summary>
        /// Writes the 8-byte record header and the 12-byte named block record. The caller must
        /// write exactly size payload bytes next.
        /// </summary>
        private void WriteNamedBlock(WangNamedBlock.NamedBlockType type, int size)
        {
            WangBlockDataHeader header = new WangBlockDataHeader(WangBlockDataHeader.WangBlockDataType.NamedBlock);
            header.BinaryWrite(m_Writer);

            WangNamedBlock block = new WangNamedBlock(type, size);
            block.BinaryWrite(m_Writer);
        }

        /// <summary>
        /// Writes str with a NUL added, using a payload size clamped to [min, max]. Shorter text is
        /// zero-padded up to min and longer text is cut at max; with min 0 the size is the full
        /// byte count including the NUL.
        /// </summary>
        private void WriteStringAsDefaultNamedBlock(WangDefaultNamedBlock.DefaultBlockType type, string str, Encoding encoding, int min, int max)
        {
            str += "\0";
            int size = Math.Max(min, Math.Min(max, encoding.GetByteCount(str.ToCharArray())));
            WriteDefaultNamedBlock(type, size);
            m_Writer.Write(StringToBytes(str, encoding, size), 0, size);
        }

        /// <summary>
        /// Named-block counterpart of WriteStringAsDefaultNamedBlock, with the same clamping.
        /// </summary>
        private void WriteStringAsNamedBlock(WangNamedBlock.NamedBlockType type, string str, Encoding encoding, int min, int max)
        {
            str += "\0";
            int size = Math.Max(min, Math.Min(max, encoding.GetByteCount(str.ToCharArray())));
            WriteNamedBlock(type, size);
            m_Writer.Write(StringToBytes(str, encoding, size), 0, size);
        }

        #region helper static methods
        /// <summary>
        /// Finds the first field whose name equals name or ends with "+" and name, so "Base+m_Line"
        /// also matches "m_Line". Its type must equal memberType, implement it when it is an
        /// interface, or derive from it. Returns -1 when nothing matches, which every caller treats
        /// as an absent field.
        /// </summary>
        private static int MemberInfoIndex(MemberInfo[] members, string name, Type memberType)
        {
            for (int ii = 0; ii < members.Length; ++ii)
            {
                MemberInfo info = members[ii];
                if (info.MemberType == MemberTypes.Field)
                {
                    // Non-field members are never matched.
                    if (info.Name.Equals(name) || info.Name.EndsWith("+" + name))
                    {
                        Type type = ((FieldInfo)info).FieldType;
                        if (type == memberType)
                        {
                            return ii;
                        }
                        if (memberType.IsInterface)
                        {
                            Type[] interfs = type.GetInterfaces();
                            foreach (Type inter in interfs)
                            {
                                if (inter == memberType)
                                {
                                    return ii;
                                }
                            }
                        }
                        else if (type.IsSubclassOf(memberType))
                        {
                            return ii;
                        }
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Decodes all bytes and trims trailing NUL characters only, so text after an inner NUL is
        /// kept. The eight bytes "PxDPI" plus three zeros give "PxDPI".
        /// </summary>
        private static string BytesToString(byte[] bytes, Encoding encoding)
        {
            char[] chars = new char[encoding.GetCharCount(bytes, 0, bytes.Length)];
            encoding.GetChars(bytes, 0, bytes.Length, chars, 0);
            return new String(chars).TrimEnd('\0');
        }

        /// <summary>
        /// Encodes str into an array of at least minSize bytes, zero-padded. A longer encoding
        /// makes the array longer, so callers write only the number of bytes they counted.
        /// </summary>
        private static byte[] StringToBytes(string str, Encoding encoding, int minSize)
        {
            byte[] bytes = new byte[Math.Max(encoding.GetByteCount(str.ToCharArray(), 0, str.Length), minSize)];
            encoding.GetBytes(str, 0, str.Length, bytes, 0);
            return bytes;
        }
        #endregion
    }
}
