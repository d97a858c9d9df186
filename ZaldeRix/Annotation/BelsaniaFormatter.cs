/*
 * Reads a linked list of annotation items from a binary stream and turns them into an
 * AnnotationDocument without running constructors; writing is not supported. Deserialize wraps the
 * stream in a BinaryReader and calls Parse, which reads a 22-byte file header and then, item by
 * item, a 22-byte link and a 36-byte item header before handing off to one ReadXxx method chosen
 * by the item's major opcode. Each ReadXxx method fills a pending type/member/value triple, calls
 * FinishAnnotationItem to append it to three index-aligned lists, and returns how many payload
 * bytes it consumed so Parse can check that against the link's byte count. InstantiateObjects then
 * builds the document, its item list and each annotation through FormatterServices and an
 * ObjectManager, reversing item order. All of this runs through instance fields, so one formatter
 * must not deserialize two streams at the same time.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Runtime.Serialization;
using System.Reflection;
using System.Drawing;
using System.Drawing.Imaging;

using ZaldeRix.PixCore;

using ZaldeRix.Annotation.Properties;

namespace ZaldeRix.Annotation
{
    /// <summary>
    /// Provides Serialization/Deserialization of AnnotationDocuments in the Belsania File
    /// format. This format was derived from the Windows BelsaNia annotation editor.
    /// </summary>
    public class BelsaniaFormatter : IFormatter
    {
        /// <summary>
        /// Streaming context passed to FormatterServices when listing serializable members and to
        /// the ObjectManager; its Context object may also receive the storage format in
        /// Deserialize.
        /// </summary>
        private StreamingContext m_Context;
        /// <summary>
        /// Reader over the caller's stream, created per Deserialize call and shared by Parse and
        /// the nested header classes; it is never disposed, so the caller's stream is not closed
        /// here.
        /// </summary>
        private BinaryReader m_Reader;
        /// <summary>
        /// Layer name given to every parsed annotation; refreshed from the resource string at the
        /// start of each Parse.
        /// </summary>
        private string m_DefaultLayer;

        /// <summary>
        /// Serializable members of AnnotationDocument and, at the same indexes, the values
        /// InstantiateObjects writes into them; only the m_Items slot ever gets a value, the rest
        /// stay null.
        /// </summary>
        private MemberInfo[] m_DocMembers;
        private object[] m_DocObjects;

        /// <summary>
        /// Three parallel lists with one entry per finished annotation in file order: entry k of
        /// each holds the concrete type, its serializable members and the matching values.
        /// FinishAnnotationItem is the only place that appends, which keeps the three counts equal.
        /// </summary>
        private List<Type> m_AnnotsType;
        private List<MemberInfo[]> m_AnnotsMembers;
        private List<object[]> m_AnnotsObjects;

        /// <summary>
        /// The annotation currently being read: set at the top of each ReadXxx method and cleared
        /// by FinishAnnotationItem once moved into the lists.
        /// </summary>
        private Type m_AnnotType;
        private MemberInfo[] m_AnnotMembers;
        private object[] m_AnnotObjects;

        /// <summary>
        /// Object manager for one InstantiateObjects call; it tracks the object ids and raises the
        /// deserializing and deserialized callbacks.
        /// </summary>
        private ObjectManager m_Manager;

        /// <summary>
        /// Returns the localized untitled-layer resource string; Parse copies it into
        /// m_DefaultLayer once per run.
        /// </summary>
        private static string DefaultLayer
        {
            get { return AnnStrings.PropValBracedUntitled; }
        }

        /// <summary>
        /// Uses a File-state context carrying a fresh AnnotationSerializationContext, so
        /// Deserialize can record the storage format on it.
        /// </summary>
        public BelsaniaFormatter()
        {
            m_Context = new StreamingContext(StreamingContextStates.File, new AnnotationSerializationContext());
        }

        /// <summary>
        /// Keeps the given context as is; if its Context object is not an
        /// AnnotationSerializationContext, no format is recorded during Deserialize.
        /// </summary>
        public BelsaniaFormatter(StreamingContext context)
        {
            m_Context = context;
        }

        /// <summary>
        /// No binder is used: the getter returns null and assignments are ignored, because the
        /// annotation types created are fixed by opcode in Parse rather than named in the stream.
        /// </summary>
        public SerializationBinder Binder
        {
            get { return null; }
            set { }
        }

        public StreamingContext Context
        {
            get { return m_Context; }
            set { m_Context = value; }
        }

        /// <summary>
        /// Surrogates are not supported; the getter returns null and the setter discards the value.
        /// </summary>
        public ISurrogateSelector SurrogateSelector
        {
            get { return null; }
            set { }
        }

        /// <summary>
        /// Returns an AnnotationDocument built from the stream. Throws ArgumentNullException for a
        /// null stream and SerializationException for an empty seekable stream, a wrong note type,
        /// an unknown opcode, an item whose byte count does not match its link, or a stream that
        /// ends early; image decoding failures surface as PixException.
        /// </summary>
        public object Deserialize(Stream serializationStream)
        {
            if (null == serializationStream)
            {
                throw new ArgumentNullException("serializationStream");
            }

            // An empty stream is a design-time error and should therefore result
            // in an exception being thrown. Note that an empty stream has a 
            // value of zero for its Length property and the Position property
            // will be also be zero. However, relying on Position is not reliable
            // because it could be the case that a stream be partially filled or
            // is a pipe and Position may not be valid.
            if (serializationStream.CanSeek && (0 == serializationStream.Length))
            {
                throw new SerializationException(AnnStrings.EmptyStream);
            }

            // The reader is stored in a field because every parsing step below reads through it.
            m_Reader = new BinaryReader(serializationStream);

            // Records Pixel as the storage format on the shared context object before any item is
            // read.
            if (m_Context.Context is AnnotationSerializationContext)
            {
                ((AnnotationSerializationContext)m_Context.Context).Format = AnnotationStorageFormat.Pixel;
            }

            try
            {
                // Only this parsing phase is guarded: a BinaryReader that runs out of bytes throws
                // EndOfStreamException, which is rewrapped as a SerializationException with the
                // original as inner exception.
                Parse();
            }
            catch (EndOfStreamException e)
            {
                throw new SerializationException(AnnStrings.InvalidPixelStreamData, e);
            }

            // Objects are created only after the whole stream has parsed successfully, so a
            // malformed item yields no partial document.
            return InstantiateObjects();
        }

        /// <summary>
        /// Any call throws NotSupportedException, so this formatter can only read.
        /// </summary>
        public void Serialize(Stream serializationStream, object graph)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Parses all the AnnotationItem data out of the serialized stream.
        /// </summary>
        private void Parse()
        {
            // Per-run state is rebuilt here, so annotations from an earlier Deserialize call on
            // the same instance are not carried over.
            m_DocMembers = FormatterServices.GetSerializableMembers(typeof(AnnotationDocument), m_Context);
            m_DocObjects = new object[m_DocMembers.Length];

            m_AnnotsType = new List<Type>();
            m_AnnotsMembers = new List<MemberInfo[]>();
            m_AnnotsObjects = new List<Object[]>();
            m_AnnotType = null;
            m_AnnotMembers = null;
            m_AnnotObjects = null;

            m_DefaultLayer = DefaultLayer;

            // Read the annotation file header.
            NoteFileHeader noteHdr = new NoteFileHeader(m_Reader);
            // The header is 22 bytes (2 + 4 + 4 + 10 + 2). Only a note type of 0 is accepted;
            // anything else is rejected before any item is read.
            if (noteHdr.NoteType != 0)
            {
                // The file is not a NOTES type
                throw new SerializationException(AnnStrings.InvalidPixelStreamData);
            }
            
            ///
            /// Loop thru the entire list of annotation items
            /// 
            
            PixLink pixLink;
            // Items are read back to back from the current reader position; the link's next offset
            // only decides whether another item follows and is never used to seek. The loop stops
            // when that offset is 0 or not below the header's total byte count.
            uint offset = 0;
            do
            {
                // Read the item link
                pixLink = new PixLink(m_Reader);
                // Read the item header
                PixItemHeader itemHdr = new PixItemHeader(m_Reader);

                // 58 bytes were read to xfer both link and item header structures
                int itemHdrLen = 58;

                // dispatch to annotation type specific parsing.
                switch (itemHdr.OpMajor)
                {
                    // Box and ellipse share ReadBox; the flag selects the rounded form, which also
                    // consumes 4 more bytes.
                    case OP_MAJOR.OP_BOX:
                        itemHdrLen += ReadBox(itemHdr, m_Reader, false);
                        break;
                    // Highlight and redaction both become plain BoxAnnotations with a background
                    // color and read no payload bytes.
                    case OP_MAJOR.OP_HILITE:
                        itemHdrLen += ReadFilled(itemHdr);
                        break;
                    case OP_MAJOR.OP_REDACT:
                        itemHdrLen += ReadFilled(itemHdr);
                        break;
                    case OP_MAJOR.OP_ELLIPSE:
                        itemHdrLen += ReadBox(itemHdr, m_Reader, true);
                        break;
                    case OP_MAJOR.OP_LINE:
                        itemHdrLen += ReadLine(itemHdr, m_Reader);
                        break;
                    case OP_MAJOR.OP_TEXT:
                        itemHdrLen += ReadText(itemHdr, m_Reader);
                        break;
                    case OP_MAJOR.OP_ARROW:
                        itemHdrLen += ReadArrow(itemHdr, m_Reader);
                        break;
                    case OP_MAJOR.OP_POPUP:
                        itemHdrLen += ReadPopup(itemHdr, m_Reader);
                        break;
                    case OP_MAJOR.OP_IMAGE:
                        itemHdrLen += ReadImage(itemHdr, m_Reader);
                        break;
                    // OP_ENDLIST, OP_CIRCLE, OP_PALETTE and any byte value outside the enum land
                    // here and abort the whole deserialization.
                    default:
                        throw new SerializationException(AnnStrings.InvalidPixelStreamData);
                }

                // Verify that the entire item has been read in.
                if (itemHdrLen != pixLink.MBytes)
                {
                    // Each reader returns the bytes it consumed after the 58 link and header
                    // bytes; for example a rounded box adds 6, so its link must declare 64 bytes,
                    // and any other total is treated as corrupt data.
                    throw new SerializationException(AnnStrings.InvalidPixelStreamData);
                }

                offset = pixLink.Nxt;
            }
            while (offset != 0 && offset < noteHdr.NoteBytes);
        }

        /// <summary>
        /// Reads a filled annotation's data out of the belsania stream.
        /// </summary>
        private int ReadFilled(PixItemHeader itemHdr)
        {
            // Consumes no bytes beyond the item header and returns 0; every value comes from the
            // header. Unlike ReadBox, no m_Line value is collected, so the line field keeps the
            // default of an uninitialized object.
            m_AnnotType = typeof(BoxAnnotation);
            m_AnnotMembers = FormatterServices.GetSerializableMembers(m_AnnotType, m_Context);
            m_AnnotObjects = new object[m_AnnotMembers.Length];

            // Provide values for the BoxAnnotation fields.
            int i = MemberInfoIndex(m_AnnotMembers, "m_Bounds", typeof(RectangleF));
            // Each field is located by name and type; when the annotation type has no such field,
            // the value is simply not supplied.
            if (0 <= i)
            {
                // The header's absolute bounding box, converted from an integer Rectangle to
                // RectangleF.
                m_AnnotObjects[i] = (RectangleF)itemHdr.AbsBBox;
            }

            i = MemberInfoIndex(m_AnnotMembers, "m_Visible", typeof(Boolean));
            if (0 <= i)
            {
                m_AnnotObjects[i] = itemHdr.Visible;
            }

            i = MemberInfoIndex(m_AnnotMembers, "m_Layer", typeof(String));
            if (0 <= i)
            {
                m_AnnotObjects[i] = m_DefaultLayer;
            }

            i = MemberInfoIndex(m_AnnotMembers, "m_UnknownData", typeof(List<byte[]>));
            if (0 <= i)
            {
                m_AnnotObjects[i] = new List<byte[]>();
            }

            i = MemberInfoIndex(m_AnnotMembers, "m_BackColor", typeof(Color));
            if (0 <= i)
            {
                // Alpha rules shared by every reader: an alpha of 0 becomes fully opaque, and when
                // the header's transparent draw flag (0x40) is set an opaque color drops to alpha
                // 127. Example: a transparent header color with stored alpha 0 ends up at 127, a
                // non-transparent one stays at 255, and an alpha between 1 and 254 passes through
                // unchanged.
                Color backColor = itemHdr.Color;
                if (0 == backColor.A)
                {
                    backColor = Color.FromArgb(255, backColor);
                }

                if (itemHdr.Transparent && 255 == backColor.A)
                {
                    backColor = Color.FromArgb(127, backColor);
                }
                
                m_AnnotObjects[i] = backColor;
            }

            // Moves the collected values into the lists; it must come after every m_AnnotObjects
            // assignment for this item.
            FinishAnnotationItem();

            return 0;
        }

        /// <summary>
        /// Reads a box or ellipse annotation's data out of the belsania stream.
        /// </summary>
        private int ReadBox(PixItemHeader itemHdr, BinaryReader reader, bool rounded)
        {
            m_AnnotType = typeof(BoxAnnotation);
            m_AnnotMembers = FormatterServices.GetSerializableMembers(m_AnnotType, m_Context);
            m_AnnotObjects = new object[m_AnnotMembers.Length];

            // Provide values for the BoxAnnotation fields.
            int i = MemberInfoIndex(m_AnnotMembers, "m_Bounds", typeof(RectangleF));
            if (0 <= i)
            {
                m_AnnotObjects[i] = (RectangleF)itemHdr.AbsBBox;
            }

            i = MemberInfoIndex(m_AnnotMembers, "m_Visible", typeof(Boolean));
            if (0 <= i)
            {
                m_AnnotObjects[i] = itemHdr.Visible;
            }

            i = MemberInfoIndex(m_AnnotMembers, "m_Layer", typeof(String));
            if (0 <= i)
            {
                m_AnnotObjects[i] = m_DefaultLayer;
            }

            i = MemberInfoIndex(m_AnnotMembers, "m_UnknownData", typeof(List<byte[]>));
            if (0 <= i)
            {
                m_AnnotObjects[i] = new List<byte[]>();
            }

            // Get the OpMinor value out of the stream
            reader.ReadByte();
            // These two bytes (the discarded OpMinor, then the line width) are the 2 bytes every
            // box reports; both are read whether or not an m_Line field exists, which keeps the
            // stream in step.
            byte width = reader.ReadByte();

            i = MemberInfoIndex(m_AnnotMembers, "m_Line", typeof(ItemLine));
            if (0 <= i)
            {
                // Starts from black with the stream's width, then takes the header color under the
                // same alpha rules as ReadFilled.
                ItemLine line = new ItemLine(Color.Black, width);
                line.Visible = true;
                line.Color = itemHdr.Color;
                if (0 == line.Color.A)
                {
                    line.Color = Color.FromArgb(255, line.Color);
                }
                if (itemHdr.Transparent && 255 == line.Color.A)
                {
                    line.Color = Color.FromArgb(127, line.Color);
                }
                m_AnnotObjects[i] = line;
            }

            // Ellipses are stored as boxes with a rounding of 0.5 on both axes; the 4-byte value
            // that follows in the stream is read and dropped.
            if (rounded)
            {
                i = MemberInfoIndex(m_AnnotMembers, "m_Rounded", typeof(SizeF));
                if (0 <= i)
                {
                    m_AnnotObjects[i] = new SizeF(0.5f, 0.5f);
                }

                // Discard the next value.
                reader.ReadInt32();
            }

            FinishAnnotationItem();

            // 2 bytes for OpMinor and width, plus 4 for the discarded value when rounded: 2 for a
            // box, 6 for an ellipse.
            return rounded ? 2 + (2 + 2) : 2;
        }

        /// <summary>
        /// Reads a freehand based annotation's data out of the belsania stream.
        /// </summary>
        private int ReadLine(PixItemHeader itemHdr, BinaryReader reader)
        {
            // Freehand item whose payload holds OpMinor, width, a point count and then 8 bytes per
            // point.
            m_AnnotType = typeof(FreehandAnnotation);
            m_AnnotMembers = FormatterServices.GetSerializableMembers(m_AnnotType, m_Context);
            m_AnnotObjects = new object[m_AnnotMembers.Length];

            // Provide values for the FreehandAnnotation's BaseAnnotation fields.
            int i = MemberInfoIndex(m_AnnotMembers, "m_Bounds", typeof(RectangleF));
            if (0 <= i)
            {
                m_AnnotObjects[i] = (RectangleF)itemHdr.AbsBBox;
            }

            i = MemberInfoIndex(m_AnnotMembers, "m_Visible", typeof(Boolean));
            if (0 <= i)
            {
                m_AnnotObjects[i] = itemHdr.Visible;
            }

            i = MemberInfoIndex(m_AnnotMembers, "m_Layer", typeof(String));
            if (0 <= i)
            {
                m_AnnotObjects[i] = m_DefaultLayer;
            }

            i = MemberInfoIndex(m_AnnotMembers, "m_UnknownData", typeof(List<byte[]>));
            if (0 <= i)
            {
                m_AnnotObjects[i] = new List<byte[]>();
            }

            // Plain lines carry no arrow tips, so both tips are created hidden.
            i = MemberInfoIndex(m_AnnotMembers, "m_HeadTip", typeof(ItemArrowTip));
            if (0 <= i)
            {
                m_AnnotObjects[i] = new ItemArrowTip(false);
            }

            i = MemberInfoIndex(m_AnnotMembers, "m_TailTip", typeof(ItemArrowTip));
            if (0 <= i)
            {
                m_AnnotObjects[i] = new ItemArrowTip(false);
            }

            // Advance passed OpMinor
            reader.ReadByte();
            
            // Get the line width out of the stream.
            byte width = reader.ReadByte();

            // Setup the ItemLine value
            i = MemberInfoIndex(m_AnnotMembers, "m_Line", typeof(ItemLine));
            if (0 <= i)
            {
                ItemLine line = new ItemLine(Color.Black, width);
                line.Visible = true;
                line.Color = itemHdr.Color;
                if (0 == line.Color.A)
                {
                    line.Color = Color.FromArgb(255, line.Color);
                }
                if (itemHdr.Transparent && 255 == line.Color.A)
                {
                    line.Color = Color.FromArgb(127, line.Color);
                }
                m_AnnotObjects[i] = line;
            }

            // Get the number of points that represent the freehand drawing.
            ushort numPts = reader.ReadUInt16();

            // 2 bytes are read to get the line width and 2 more for number of points
            // This is the running total of bytes being added to the standard pixtann item header.
            int values = (2 + 2) + 0;
            // With no points the method returns 4 before FinishAnnotationItem, so nothing is
            // queued for this item and its pending values are replaced by the next reader.
            if (0 == numPts)
            {
                return values;
            }

            // Point bytes are consumed only when an m_Points field is found; without one the
            // method returns 4, and Parse's byte-count check compares that against the link.
            i = MemberInfoIndex(m_AnnotMembers, "m_Points", typeof(ItemPoints));
            if (0 <= i)
            {
                ItemPoints points = new ItemPoints(false);
                // A single point is read inside the loop's guard as well and is kept as an open
                // path.
                if (1 <= numPts)
                {
                    for (int j = 0; j < numPts; j++)
                    {
                        // Each point is 8 bytes: X and Y offsets added to the header's absolute
                        // anchor, then two Int16 values that are discarded. Example: anchor (100,
                        // 50) and offsets (5, -3) give (105, 47), and three points make the method
                        // return 4 + 3 * 8 = 28.
                        int pointX = itemHdr.AbsAnchor.X + reader.ReadInt16();
                        int pointY = itemHdr.AbsAnchor.Y + reader.ReadInt16();
                        reader.ReadInt16();
                        reader.ReadInt16();
                        points.Points.Add(new PointF(pointX, pointY));
                        // 4 Ints
                        values += 2 + 2 + 2 + 2;
                    }

                    // A path whose last point equals its first is treated as a closed shape and
                    // the repeated end point is dropped, so the stored points A, B, C, A become a
                    // closed A, B, C. A single point stays open.
                    if (points.Points.Count > 1 && points.Points[0] == points.Points[points.Points.Count - 1])
                    {
                        points.Closed = true;
                        // remove the duplicate endpoint
                        points.Points.RemoveAt(points.Points.Count - 1);
                    }
                    else
                    {
                        points.Closed = false;
                    }
                }

                m_AnnotObjects[i] = points;
            }

            FinishAnnotationItem();

            return values;
        }

        /// <summary>
        /// Reads an arrow annotation's data out of the belsania stream.
        /// </summary>
        private int ReadArrow(PixItemHeader itemHdr, BinaryReader reader)
        {
            // The fixed payload is read up front because the bounds and points depend on it:
            // OpMinor, width, one dropped byte, a 32-bit flag word, and a rectangle stored as
            // eight Int16 values of which the 1st, 2nd, 5th and 6th are kept.
            m_AnnotType = typeof(ArrowAnnotation);
            m_AnnotMembers = FormatterServices.GetSerializableMembers(m_AnnotType, m_Context);
            m_AnnotObjects = new object[m_AnnotMembers.Length];

            // Read the OpMinor out of the stream
            reader.ReadByte();
            
            // Get the arrow width.
            byte width = reader.ReadByte();
            
            // Discard the garbage
            reader.ReadByte();
            
            // Get the flags out of the stream
            uint flags = reader.ReadUInt32();
            
            // Get the rectangle out of the stream
            int left = reader.ReadInt16();
            int top = reader.ReadInt16();
            reader.ReadInt16();
            reader.ReadInt16();
            int right = reader.ReadInt16();
            int bottom = reader.ReadInt16();
            reader.ReadInt16();
            reader.ReadInt16();

            // Provide values for the ArrowAnnotion fields.
            int i = MemberInfoIndex(m_AnnotMembers, "m_Bounds", typeof(RectangleF));
            if (0 <= i)
            {
                // Bounds are anchor-relative and not normalized. Example: anchor (100, 200) with
                // left 10, top 20, right 50 and bottom 5 gives (110, 220) with width 40 and height
                // -15.
                m_AnnotObjects[i] = new RectangleF(itemHdr.AbsAnchor.X + left, itemHdr.AbsAnchor.Y + top, right - left, bottom - top);
            }

            i = MemberInfoIndex(m_AnnotMembers, "m_Visible", typeof(Boolean));
            if (0 <= i)
            {
                m_AnnotObjects[i] = itemHdr.Visible;
            }

            i = MemberInfoIndex(m_AnnotMembers, "m_Layer", typeof(String));
            if (0 <= i)
            {
                m_AnnotObjects[i] = m_DefaultLayer;
            }

            i = MemberInfoIndex(m_AnnotMembers, "m_UnknownData", typeof(List<byte[]>));
            if (0 <= i)
            {
                m_AnnotObjects[i] = new List<byte[]>();
            }

            // These hidden tips are placeholders; the same slots are overwritten below once the
            // flag word has been examined.
            i = MemberInfoIndex(m_AnnotMembers, "m_HeadTip", typeof(ItemArrowTip));
            if (0 <= i)
            {
                m_AnnotObjects[i] = new ItemArrowTip(false);
            }

            i = MemberInfoIndex(m_AnnotMembers, "m_TailTip", typeof(ItemArrowTip));
            if (0 <= i)
            {
                m_AnnotObjects[i] = new ItemArrowTip(false);
            }

            i = MemberInfoIndex(m_AnnotMembers, "m_Line", typeof(ItemLine));
            if (0 <= i)
            {
                ItemLine line = new ItemLine(Color.Black, width);
                line.Visible = true;
                line.Color = itemHdr.Color;
                if (0 == line.Color.A)
                {
                    line.Color = Color.FromArgb(255, line.Color);
                }
                if (itemHdr.Transparent && 255 == line.Color.A)
                {
                    line.Color = Color.FromArgb(127, line.Color);
                }
                m_AnnotObjects[i] = line;
            }

            i = MemberInfoIndex(m_AnnotMembers, "m_Points", typeof(ItemPoints));
            if (0 <= i)
            {
                ItemPoints points = new ItemPoints(false);
                // The arrow runs from the anchor-relative left/top corner to the right/bottom
                // corner as an open two-point path.
                points.Points.Add(new PointF(itemHdr.AbsAnchor.X + left, itemHdr.AbsAnchor.Y + top));
                points.Points.Add(new PointF(itemHdr.AbsAnchor.X + right, itemHdr.AbsAnchor.Y + bottom));
                points.Closed = false;
                m_AnnotObjects[i] = points;
            }

            // Tip color under the same alpha rules as the line, computed once for both tips.
            Color color = itemHdr.Color;
            if (0 == color.A)
            {
                color = Color.FromArgb(255, color);
            }
            if (itemHdr.Transparent && 255 == color.A)
            {
                color = Color.FromArgb(127, color);
            }

            i = MemberInfoIndex(m_AnnotMembers, "m_HeadTip", typeof(ItemArrowTip));
            if (0 <= i)
            {
                ItemArrowTip headTip = new ItemArrowTip(true);
                // Bit 0 of the flags shows the head tip and bit 1 the tail tip; when the upper 16
                // bits equal 2 the tip is closed. Example: flags 0x00020003 show both tips closed,
                // and 0x00000002 shows only an open tail. A hidden tip gets none of the styling
                // values.
                headTip.Visible = (1 == (flags & 0x1));
                if (headTip.Visible)
                {
                    headTip.Closed = ((flags >> 16) == 2);
                    headTip.FillColor = color;
                    headTip.FrameColor = color;
                    headTip.FrameWidth = width;
                    // A fixed length of 30 and angle of 45 are used for every visible tip; the
                    // stream supplies neither.
                    headTip.Length = 30;
                    headTip.Angle = 45;
                }

                m_AnnotObjects[i] = headTip;
            }

            i = MemberInfoIndex(m_AnnotMembers, "m_TailTip", typeof(ItemArrowTip));
            if (0 <= i)
            {
                ItemArrowTip tailTip = new ItemArrowTip(true);
                tailTip.Visible = (2 == (flags & 0x2));
                if (tailTip.Visible)
                {
                    tailTip.Closed = ((flags >> 16) == 2);
                    tailTip.FillColor = color;
                    tailTip.FrameColor = color;
                    tailTip.FrameWidth = width;
                    tailTip.Length = 30;
                    tailTip.Angle = 45;
                }

                m_AnnotObjects[i] = tailTip;
            }

            // Read the rest of the item data.
            reader.ReadBytes(48);

            // The bytes read total 1 + 1 + 1 + 4 for OpMinor, width, the dropped byte and the
            // flags, 16 for the rectangle and 48 trailing bytes: 71, as returned below.
            FinishAnnotationItem();

            // Doesn't include PixItemHeader
            return 1 + 1 + 1 + 4 +
                        8 * 2 +
                        48;
        }

        /// <summary>
        /// Reads an image annotation's data out of the belsania stream.
        /// </summary>
        private int ReadImage(PixItemHeader itemHdr, BinaryReader reader)
        {
            // Image item: three Int32 values (width and height, which are discarded, then the
            // bitmap byte count) followed by that many bytes of bitmap data that begin with the
            // info header, with no file header.
            m_AnnotType = typeof(ImageAnnotation);
            m_AnnotMembers = FormatterServices.GetSerializableMembers(m_AnnotType, m_Context);
            m_AnnotObjects = new object[m_AnnotMembers.Length];

            // Provide values for the ImageAnnotation fields.
            int i = MemberInfoIndex(m_AnnotMembers, "m_Bounds", typeof(RectangleF));
            if (0 <= i)
            {
                m_AnnotObjects[i] = (RectangleF)itemHdr.AbsBBox;
            }

            i = MemberInfoIndex(m_AnnotMembers, "m_Visible", typeof(Boolean));
            if (0 <= i)
            {
                m_AnnotObjects[i] = itemHdr.Visible;
            }

            i = MemberInfoIndex(m_AnnotMembers, "m_Layer", typeof(String));
            if (0 <= i)
            {
                m_AnnotObjects[i] = m_DefaultLayer;
            }

            i = MemberInfoIndex(m_AnnotMembers, "m_UnknownData", typeof(List<byte[]>));
            if (0 <= i)
            {
                m_AnnotObjects[i] = new List<byte[]>();
            }

            // Throw away nWidth and nHeight, then get the size of the bitmap data.
            reader.ReadInt32();
            reader.ReadInt32();
            int bitsLength = reader.ReadInt32();

            // The item size is stored in 16 bits, so the bitmap data can never exceed it.
            if (bitsLength < 0 || bitsLength > ushort.MaxValue)
            {
                throw new SerializationException(AnnStrings.InvalidPixelStreamData);
            }

            // The bitmap bytes are read only when an m_Image field exists, but the return value
            // counts them either way.
            i = MemberInfoIndex(m_AnnotMembers, "m_Image", typeof(ItemImage));
            if (0 <= i)
            {
                ItemImage item = new ItemImage();
                item.Orientation = PixOrientation.Normal;
                byte[] bitmapbits = reader.ReadBytes(bitsLength);

                // The bitmap data must at least hold a complete BITMAPINFOHEADER.
                if (bitmapbits.Length < 40)
                {
                    throw new SerializationException(AnnStrings.InvalidPixelStreamData);
                }

                // Rebuilds a complete BMP file in memory: the 14-byte header computed from the
                // data, then the data itself, then a rewind so the decoder starts at the 'BM'
                // signature.
                BmpFileHeader fileHdr = new BmpFileHeader(bitmapbits);
                MemoryStream ms = new MemoryStream(fileHdr.BmpFileSize);
                fileHdr.Write(ms);
                ms.Write(bitmapbits, 0, bitmapbits.Length);
                ms.Position = 0;
                try
                {
                    // Copying into a new Bitmap detaches the result from the memory stream
                    // disposed in the finally block, since an image decoded by Image.FromStream
                    // needs its stream for its whole lifetime.
                    item.Image = new Bitmap(Image.FromStream(ms));
                }
                catch (Exception ex)
                {
                    // Any decoding failure is rethrown as PixException carrying only the original
                    // message, not as a SerializationException.
                    throw new PixException(String.Format("Exception while creating new bitmap. {0}", ex.Message));
                }
                finally
                {
                    ms.Dispose();
                }

                m_AnnotObjects[i] = item;
            }

            FinishAnnotationItem();

            // 12 bytes for the three Int32 values plus the bitmap bytes.
            return 3 * 4 + bitsLength;
        }

        /// <summary>
        /// Reads a text annotation's data out of the belsania stream.
        /// </summary>
        private int ReadText(PixItemHeader itemHdr, BinaryReader reader)
        {
            // Text item: the line is hidden, tabs use a fixed value, and text, color, font and
            // orientation go into an ItemText; the background color is applied only when bit 0 of
            // the item's OpMinor byte is set.
            m_AnnotType = typeof(TextAnnotation);
            m_AnnotMembers = FormatterServices.GetSerializableMembers(m_AnnotType, m_Context);
            m_AnnotObjects = new object[m_AnnotMembers.Length];

            // Provide values for the TextAnnotation BaseAnnotation fields.
            int i = MemberInfoIndex(m_AnnotMembers, "m_Bounds", typeof(RectangleF));
            if (0 <= i)
            {
                m_AnnotObjects[i] = (RectangleF)itemHdr.AbsBBox;
            }

            i = MemberInfoIndex(m_AnnotMembers, "m_Visible", typeof(Boolean));
            if (0 <= i)
            {
                m_AnnotObjects[i] = itemHdr.Visible;
            }

            i = MemberInfoIndex(m_AnnotMembers, "m_Layer", typeof(String));
            if (0 <= i)
            {
                m_AnnotObjects[i] = m_DefaultLayer;
            }

            i = MemberInfoIndex(m_AnnotMembers, "m_Line", typeof(ItemLine));
            if (0 <= i)
            {
                ItemLine line = new ItemLine(Color.Black, 1);
                line.Visible = false;
                m_AnnotObjects[i] = line;
            }

            i = MemberInfoIndex(m_AnnotMembers, "m_UnknownData", typeof(List<byte[]>));
            if (0 <= i)
            {
                m_AnnotObjects[i] = new List<byte[]>();
            }

            // Get the OpMinor out of the stream
            byte opMinor = reader.ReadByte();

            // Discard the fields
            reader.ReadUInt16();     // ExtraBytes
            reader.ReadUInt16();     // CaptionSize
            reader.ReadUInt16();     // TextSize
            reader.ReadInt16();      // x
            // This height replaces the font's stored height when the font is built below.
            short height = reader.ReadInt16();
            reader.ReadByte();       // Indent
            byte orientation = reader.ReadByte();   // Orientation
            // The 50-byte font block sits between the orientation byte and the text length, so it
            // must be read here in stream order even though it is used later.
            AnnLogFont logfont = new AnnLogFont(reader);
            reader.ReadInt16();      // *PixFont
            reader.ReadInt16();      // pad
            ushort chars = reader.ReadUInt16();     // ByteLength
            // The length counts bytes, decoded as ASCII with trailing NUL characters trimmed; the
            // one-byte terminator after the text is read separately.
            string text = BytesToString(reader.ReadBytes(chars), Encoding.ASCII); // Text
            reader.ReadByte();       // Terminator

            i = MemberInfoIndex(m_AnnotMembers, "m_Tabs", typeof(ItemTabs));
            if (0 <= i)
            {
                // Don't know how to convert Belsania tabs into annotation tabs.  Use
                // these guesses for now.
                m_AnnotObjects[i] = new ItemTabs(200);
            }

            // build a text object because some parts of the annotation value are stored in
            // ItemText, at least in Belsania...
            i = MemberInfoIndex(m_AnnotMembers, "m_Text", typeof(ItemText));
            if (0 <= i)
            {
                ItemText itemText = new ItemText();

                // Build up the color that gets stored in ItemText.
                Color color = itemHdr.Color;
                if (0 == color.A)
                {
                    color = Color.FromArgb(255, color);
                }
                if (itemHdr.Transparent && 255 == color.A)
                {
                    color = Color.FromArgb(127, color);
                }

                itemText.Color = color;

                // Height comes from the item and width is forced to 1, so only the face name and
                // style flags of the stored font are kept.
                logfont.Height = height;
                logfont.Width = 1;
                itemText.FontInfo = GetFontInfo(logfont);
                itemText.Text = text;
                // The stored orientation byte is shifted by one to get the enum value, so a stored
                // 0 maps to the enum member numbered 1.
                itemText.Orientation = (PixOrientation)orientation + 1;

                m_AnnotObjects[i] = itemText;
            }

            // Example: OpMinor 0x03 has bit 0 set and takes the header's background color under
            // the usual alpha rules, while 0x02 leaves m_BackColor unassigned.
            if (1 == (opMinor & 0x1))
            {
                // The flag doesn't turn off the color of
                // the background.  It can't be determined
                // if the background color applies or not.
                i = MemberInfoIndex(m_AnnotMembers, "m_BackColor", typeof(Color));
                if (0 <= i)
                {
                    Color backColor = itemHdr.Background;
                    if (0 == backColor.A)
                    {
                        backColor = Color.FromArgb(255, backColor);
                    }
                    if (itemHdr.Transparent && 255 == backColor.A)
                    {
                        backColor = Color.FromArgb(127, backColor);
                    }
                    m_AnnotObjects[i] = backColor;
                }
            }
            // there is a border color value in belsania, also...

            FinishAnnotationItem();

            // 70 fixed bytes plus the text: OpMinor 1, four 16-bit fields 8, height 2, indent and
            // orientation 2, font 50, the two Int16 fields after it 4, length 2 and terminator 1.
            // A 12-byte text gives 82.
            return 1 + 2 + 2 + 2 + 2 +
                        2 + 1 + 1 +
                        50 +
                        2 + 2 + 2 + chars + 1;
        }

        /// <summary>
        /// Reads a popup annotation's data out of the belsania stream.
        /// </summary>
        private int ReadPopup(PixItemHeader itemHdr, BinaryReader reader)
        {
            // Popup item: bounds, icon, margin and colors are fixed values; the stream supplies
            // only the caption, the content text and a font whose face and style are reused at two
            // sizes.
            m_AnnotType = typeof(PopupAnnotation);
            m_AnnotMembers = FormatterServices.GetSerializableMembers(m_AnnotType, m_Context);
            m_AnnotObjects = new object[m_AnnotMembers.Length];

            // The value for the bounds can not be found.
            // It will use the size of the content instead.  Perhaps it should
            // calc a bound given the default font size and the number of words inthe popup
            // content window.
            int i = MemberInfoIndex(m_AnnotMembers, "m_Bounds", typeof(RectangleF));
            if (0 <= i)
            {
                // A 60 by 100 box centered on the absolute anchor. Example: anchor (200, 300)
                // gives (170, 250, 60, 100).
                m_AnnotObjects[i] = new RectangleF(itemHdr.AbsAnchor.X - 30, itemHdr.AbsAnchor.Y - 50, 60, 100);
            }

            i = MemberInfoIndex(m_AnnotMembers, "m_Visible", typeof(Boolean));
            if (0 <= i)
            {
                m_AnnotObjects[i] = itemHdr.Visible;
            }

            i = MemberInfoIndex(m_AnnotMembers, "m_Layer", typeof(String));
            if (0 <= i)
            {
                m_AnnotObjects[i] = m_DefaultLayer;
            }

            i = MemberInfoIndex(m_AnnotMembers, "m_UnknownData", typeof(List<byte[]>));
            if (0 <= i)
            {
                m_AnnotObjects[i] = new List<byte[]>();
            }

            // Discard the unknown values
            reader.ReadInt16();
            reader.ReadInt16();
            reader.ReadInt16();
            reader.ReadInt16();

            // Get the caption string out of the stream. Caption length is 11.
            string capt = BytesToString(reader.ReadBytes(11), Encoding.ASCII);

            // Get the content string out of the stream. Not terminated
            ushort contentLength = reader.ReadUInt16();
            string content = BytesToString(reader.ReadBytes(contentLength), Encoding.ASCII);
            
            // Get the new line character out of the stream.
            reader.ReadByte();
            
            // The font follows the content and one separator byte; its face and style are shared
            // by the text and the caption.
            AnnLogFont logfont = new AnnLogFont(reader);
            
            i = MemberInfoIndex(m_AnnotMembers, "m_Tabs", typeof(ItemTabs));
            if (0 <= i)
            {
                // Don't know how to convert Belsania tabs into annotation tabs.  Use
                // these guesses for now.
                m_AnnotObjects[i] = new ItemTabs(200);
            }

            i = MemberInfoIndex(m_AnnotMembers, "m_Text", typeof(ItemText));
            if (0 <= i)
            {
                ItemText text = new ItemText();

                // Build up the color that gets stored in ItemText.
                Color color = itemHdr.Color;
                if (0 == color.A)
                {
                    color = Color.FromArgb(255, color);
                }
                if (itemHdr.Transparent && 255 == color.A)
                {
                    color = Color.FromArgb(127, color);
                }

                text.Color = color;

                // The same AnnLogFont instance is reused: GetFontInfo takes its values at each
                // call, so the content font is built at height 60 before the caption changes it to
                // 40. Swapping these blocks would change the sizes used.
                logfont.Height = 60;
                logfont.Width = 1;
                text.FontInfo = GetFontInfo(logfont);
                text.Text = content;
                // It's always normal
                text.Orientation = PixOrientation.Normal;

                m_AnnotObjects[i] = text;
            }

            i = MemberInfoIndex(m_AnnotMembers, "m_Caption", typeof(ItemCaption));
            if (0 <= i)
            {
                // The caption's ItemText is taken, given the caption string and a height-40 font,
                // then assigned back to the caption.
                ItemCaption capIcon = new ItemCaption("");
                capIcon.Visible = true;
                ItemText text = capIcon.Text;
                text.Text = capt;
                logfont.Height = 40;
                logfont.Width = 1;
                text.FontInfo = GetFontInfo(logfont);
                capIcon.Text = text;
                // Given by Belsania
                capIcon.BackColor = Color.FromArgb(255, 255, 0, 0);
                m_AnnotObjects[i] = capIcon;
            }

            i = MemberInfoIndex(m_AnnotMembers, "m_Image", typeof(ItemImage));
            if (0 <= i)
            {
                // Each popup gets its own clone of the default icon resource, so annotations do
                // not share one Bitmap instance with the resource.
                ItemImage icon = new ItemImage();
                // It's always normal
                icon.Orientation = PixOrientation.Normal;

                // Assign the default icon image
                icon.Image = (Bitmap)Resources.DefaultPopup_Icon.Clone();

                m_AnnotObjects[i] = icon;
            }

            i = MemberInfoIndex(m_AnnotMembers, "m_Margin", typeof(PointF));
            if (0 <= i)
            {
                // It always seems to be 10.
                m_AnnotObjects[i] = new PointF(10, 10);
            }

            i = MemberInfoIndex(m_AnnotMembers, "m_BackColor", typeof(Color));
            if (0 <= i)
            {
                //  Give a default background for now
                m_AnnotObjects[i] = Color.FromArgb(255, 255, 0, 0);
            }

            FinishAnnotationItem();

            // 8 dropped bytes, 11 caption bytes, 2 + contentLength + 1 for the content with its
            // length and trailing byte, and 50 for the font: 72 plus the content length.
            return 8 +
                        11 +
                        (2 + contentLength + 1) +
                        AnnLogFont.SizeOf;
        }

        /// <summary>
        /// Does what it is named.
        /// </summary>
        private AnnotationDocument InstantiateObjects()
        {
            // Start ObjectIDs on 1 just like the BinaryFormatter
            int objectId = 1;

            // Object ids: the document is 1, its item list 2, and the annotations 3 onward in file
            // order. No constructor runs for any of them, and fields with no collected value keep
            // the zero or null defaults of an uninitialized object.
            AnnotationDocument doc = (AnnotationDocument) 
                FormatterServices.GetSafeUninitializedObject(typeof(AnnotationDocument));
            m_Manager = new ObjectManager(null, m_Context);
            m_Manager.RegisterObject(doc, objectId++);
            m_Manager.RaiseOnDeserializingEvent(doc);

            // The document's m_Items field matches when its type implements IList; that concrete
            // type is then created uninitialized and filled the same way.
            int i = MemberInfoIndex(m_DocMembers, "m_Items", typeof(IList));
            if (0 <= i)
            {
                Type type = ((FieldInfo)m_DocMembers[i]).FieldType;
                IList docList = (IList)FormatterServices.GetSafeUninitializedObject(type);
                m_Manager.RegisterObject(docList, objectId++);
                m_Manager.RaiseOnDeserializingEvent(docList);
            
                MemberInfo[] typeMembers = FormatterServices.GetSerializableMembers(type, m_Context);
                object[] typeObjects = new object[typeMembers.Length];

                // Inside the item list type, the field implementing IList<AnnotationItem> receives
                // a new List built from the parsed entries; if none matches, the item list is
                // populated with no values.
                int j = MemberInfoIndex(typeMembers, "m_List", typeof(IList<AnnotationItem>));
                if (0 <= j)
                {
                    List<AnnotationItem> annotList = new List<AnnotationItem>(m_AnnotsType.Count);

                    for (int k = 0; k < m_AnnotsType.Count; k++)
                    {
                        // Each annotation is registered and its deserializing callback raised
                        // before its fields are populated, the same order used for the document
                        // and the list.
                        object annot = FormatterServices.GetSafeUninitializedObject(m_AnnotsType[k]);
                        m_Manager.RegisterObject(annot, objectId++);
                        m_Manager.RaiseOnDeserializingEvent(annot);

                        FormatterServices.PopulateObjectMembers(annot, m_AnnotsMembers[k], m_AnnotsObjects[k]);

                        // !!!
                        // The belsania item list was storing the annotations in the opposite direction
                        // of ZaldeRix.  The order will need to be reversed.
                        // !!!
                        annotList.Insert(0, (AnnotationItem)annot);
                    }

                    // Because each entry was inserted at index 0, file order A, B, C ends up as C,
                    // B, A here.
                    typeObjects[j] = annotList;
                }

                // Population runs inner-first: annotations, then the item list, then the document,
                // so each parent receives an already filled child.
                FormatterServices.PopulateObjectMembers(docList, typeMembers, typeObjects);

                m_DocObjects[i] = docList;
            }

            FormatterServices.PopulateObjectMembers(doc, m_DocMembers, m_DocObjects);

            // Raised once, after every object is populated, so deserialized callbacks see the
            // complete document.
            m_Manager.RaiseDeserializationEvent();

            return doc;
        }

        /// <summary>
        /// Appends the pending annotation to the three parallel lists and clears the pending fields
        /// so a later reader cannot add to it; it does nothing when no annotation is pending.
        /// </summary>
        private void FinishAnnotationItem()
        {
            if (null != m_AnnotType)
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
        /// Starts from the system dialog font and overrides name, size and style, with size taken
        /// as the font's Height value unchanged. Weight above 500 counts as bold, so 700 is bold
        /// while 400 and 500 are not; any nonzero italic, strikeout or underline byte turns that
        /// style on.
        /// </summary>
        private static FontInfo GetFontInfo(AnnLogFont logfont)
        {
            FontInfo fontInfo = new FontInfo(SystemFonts.DialogFont);
            fontInfo.Name = logfont.FaceName;
            fontInfo.Size = logfont.Height;
            fontInfo.Style = FontStyle.Regular;
            if (0 != logfont.Italic)
            {
                fontInfo.Style |= FontStyle.Italic;
            }

            if (500 < logfont.Weight)
            {
                fontInfo.Style |= FontStyle.Bold;
            }

            if (0 != logfont.Strikeout)
            {
                fontInfo.Style |= FontStyle.Strikeout;
            }

            if (0 != logfont.Underline)
            {
                fontInfo.Style |= FontStyle.Underline;
            }

            return fontInfo;
        }

        /// <summary>
        /// This is only special because it also looks for members that may be
        /// assignable to the specified type.
        /// </summary>
        /// <param name="members"></param>
        /// <param name="name"></param>
        /// <param name="memberType"></param>
        /// <returns></returns>
        private static int MemberInfoIndex(MemberInfo[] members, string name, Type memberType)
        {
            // Non-field members are skipped. A name matches exactly or as the suffix after '+',
            // the form the serializable-member list uses for fields declared on a base type. The
            // field's type must equal the requested type, implement it when the requested type is
            // an interface, or derive from it otherwise; the first match wins and -1 means none.
            for (int i = 0; i < members.Length; i++)
            {
                MemberInfo member = members[i];
                if (MemberTypes.Field == member.MemberType)
                {
                    if (member.Name.Equals(name) || member.Name.EndsWith("+" + name))
                    {
                        Type fieldType = ((FieldInfo)member).FieldType;
                        if (fieldType == memberType)
                        {
                            return i;
                        }
                        else if (memberType.IsInterface)
                        {
                            Type[] interfaces = fieldType.GetInterfaces();
                            foreach (Type type in interfaces)
                            {
                                if (type == memberType)
                                {
                                    return i;
                                }
                            }
                        }
                        else if (fieldType.IsSubclassOf(memberType))
                        {
                            return i;
                        }
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Decodes the whole array, then trims only trailing NUL characters, so fixed-width fields
        /// such as the 10-byte short name or the 32-byte face name lose their padding while NULs in
        /// the middle stay. With ASCII, bytes above 127 decode as '?'.
        /// </summary>
        private static string BytesToString(byte[] bytes, Encoding encoding)
        {
            char[] chars = new char[encoding.GetCharCount(bytes, 0, bytes.Length)];
            encoding.GetChars(bytes, 0, bytes.Length, chars, 0);
            return new string(chars).TrimEnd(new char[] { '\0' });
        }

        /// <summary>
        /// Returns at least minSize bytes, with the encoded string at the start and any remaining
        /// bytes left zero. Example: "AB" with minSize 10 gives 10 bytes, two written and eight
        /// zero.
        /// </summary>
        private static byte[] StringToBytes(string str, Encoding encoding, int minSize)
        {
            byte[] bytes = new byte[Math.Max(encoding.GetByteCount(str.ToCharArray(), 0, str.Length), minSize)];
            encoding.GetBytes(str, 0, str.Length, bytes, 0);
            return bytes;
        }
        
        /// <summary>
        /// File header of 22 bytes: note type, total byte count, first item offset, a 10-byte name
        /// and an extra-byte count. Only the type and the byte count are exposed.
        /// </summary>
        private class NoteFileHeader
        {
            private short m_NoteType;
            private uint m_NoteBytes;
            private uint m_FirstItem;
            private string m_ShortName;
            private short m_ExtraByteCnt;

            public NoteFileHeader(BinaryReader reader)
            {
                BinaryRead(reader);
            }

            public void BinaryRead(BinaryReader reader)
            {
                m_NoteType = reader.ReadInt16();
                m_NoteBytes = reader.ReadUInt32();
                m_FirstItem = reader.ReadUInt32();
                m_ShortName = BytesToString(reader.ReadBytes(10), Encoding.ASCII);
                m_ExtraByteCnt = reader.ReadInt16();
            }

            public uint NoteBytes
            {
                get { return m_NoteBytes; }
            }

            public short NoteType
            {
                get { return m_NoteType; }
            }
        }

        /// <summary>
        /// Item header of 36 bytes read right after each link: opcodes, draw flags, relative and
        /// absolute anchors and boxes as Int16 values, and two RGBA colors.
        /// </summary>
        private class PixItemHeader
        {
            private byte m_OpMajor;
            private byte m_OpMinor;
            private ushort m_DrawFlags;
            private Point m_Anchor;
            private Point m_AbsAnchor;
            private Rectangle m_BBox;
            private Rectangle m_AbsBBox;
            private Color m_Color;
            private Color m_Background;
            private Boolean m_Visible;
            private Boolean m_Transparent;

            public PixItemHeader(BinaryReader reader)
            {
                BinaryRead(reader);
            }

            public void BinaryRead(BinaryReader reader)
            {

                m_OpMajor = reader.ReadByte();
                m_OpMinor = reader.ReadByte();
                m_DrawFlags = reader.ReadUInt16();
                // Bit 0 of the draw flags set means hidden; bit 6 (0x40) means transparent.
                // Example: flags 0x41 give a hidden, transparent item.
                m_Visible = !((m_DrawFlags & 0x1) == 0x1);
                m_Transparent = (m_DrawFlags & 0x40) == 0x40;

                m_Anchor = new Point();
                m_Anchor.X = reader.ReadInt16();
                m_Anchor.Y = reader.ReadInt16();

                m_AbsAnchor = new Point();
                m_AbsAnchor.X = reader.ReadInt16();
                m_AbsAnchor.Y = reader.ReadInt16();

                int left = reader.ReadInt16();
                int top = reader.ReadInt16();
                int right = reader.ReadInt16();
                int bottom = reader.ReadInt16();
                // Boxes are stored as left, top, right, bottom and converted to position and size.
                // Example: 10, 20, 110, 70 become (10, 20) with width 100 and height 50.
                m_BBox = new Rectangle(left, top, right - left, bottom - top);

                left = reader.ReadInt16();
                top = reader.ReadInt16();
                right = reader.ReadInt16();
                bottom = reader.ReadInt16();
                m_AbsBBox = new Rectangle(left, top, right - left, bottom - top);

                byte r, g, b;
                // Colors are stored as R, G, B, A in that order.
                r = reader.ReadByte();
                g = reader.ReadByte();
                b = reader.ReadByte();
                byte a = reader.ReadByte();
                // A value of 0 == 255
                if (0 == a)
                {
                    a = 255;
                }
                m_Color = Color.FromArgb(a, r, g, b);

                r = reader.ReadByte();
                g = reader.ReadByte();
                b = reader.ReadByte();
                a = reader.ReadByte();
                // A value of 0 == 255
                if (0 == a)
                {
                    a = 255;
                }
                m_Background = Color.FromArgb(a, r, g, b);
            }

            /// <summary>
            /// Cast without a range check; values outside the enum fall into Parse's default
            /// branch.
            /// </summary>
            public OP_MAJOR OpMajor
            {
                get { return (OP_MAJOR)m_OpMajor; }
            }

            public Color Color
            {
                get { return m_Color; }
            }

            public Color Background
            {
                get { return m_Background; }
            }

            public Rectangle AbsBBox
            {
                get { return m_AbsBBox; }
            }

            public Boolean Visible
            {
                get { return m_Visible; }
            }

            public Boolean Transparent
            {
                get { return m_Transparent; }
            }

            public Point AbsAnchor
            {
                get { return m_AbsAnchor; }
            }
        }

        /// <summary>
        /// Item link of 22 bytes: the item's total size including this link and its header, an id,
        /// the next item's offset, and 14 dropped bytes spread around them.
        /// </summary>
        private class PixLink
        {
            private ushort m_MBytes;
            private ushort m_ItemID;
            private uint m_Nxt;

            public PixLink(BinaryReader reader)
            {
                BinaryRead(reader);
            }

            public void BinaryRead(BinaryReader reader)
            {
                m_MBytes = reader.ReadUInt16();
                m_ItemID = reader.ReadUInt16();
                reader.ReadUInt16();
                reader.ReadUInt32();
                m_Nxt = reader.ReadUInt32();
                reader.ReadUInt32();
                reader.ReadUInt32();
            }

            public uint Nxt
            {
                get { return m_Nxt; }
            }

            public ushort MBytes
            {
                get { return m_MBytes; }
            }
        }

        /// <summary>
        /// Computes the 14-byte BMP file header that precedes bitmap data whose info header starts
        /// at offset 0 of the given array.
        /// </summary>
        private class BmpFileHeader
        {
            private int bfSize;  // The size, in bytes, of the bitmap file.
            private int bfOffBits;  // The offset, in bytes, from the beginning of the BITMAPFILEHEADER structure to the bitmap bits.

            public BmpFileHeader(byte[] bmpinfo)
            {
                int palsize = 0;
                // Reads the low byte of the bit count at offset 14 and of the used-color count at
                // offset 32 of the info header. When the color count is 0, the palette size
                // follows from the bit depth, and any depth not listed gets no palette.
                int wBitCount = bmpinfo[14];
                int colors = bmpinfo[32];
                if (0 == colors)
                {
                    switch (wBitCount)
                    {
                        case 1:
                            palsize = 2;
                            break;
                        case 4:
                            palsize = 16;
                            break;
                        case 8:
                            palsize = 256;
                            break;
                        case 16:
                        case 24:
                        case 32:
                            palsize = 0;
                            break;
                    }
                }
                else
                {
                    palsize = colors;
                }

                // The pixel offset assumes a 40-byte info header: 14 + 40 = 54, plus 4 bytes per
                // palette entry. Example: 8 bits with 0 colors used gives 54 + 256 * 4 = 1078.
                bfSize = 14 + bmpinfo.Length;
                bfOffBits = 54 + palsize * 4;
            }

            public void Write(Stream stream)
            {
                BinaryWriter bw = new BinaryWriter(stream);
                // Writes 'BM' as a little-endian 16-bit value, the file size, 4 reserved zero
                // bytes and the pixel offset: 14 bytes, matching SizeOf.
                bw.Write((short)0x4d42);
                bw.Write(bfSize);
                bw.Write((int)0);
                bw.Write(bfOffBits);
            }

            public int BmpFileSize
            {
                get { return bfSize; }
            }

            public static int SizeOf
            {
                get { return 14; }
            }
        }

        /// <summary>
        /// Major opcodes stored as the first byte of each item header; Parse handles nine of them.
        /// </summary>
        private enum OP_MAJOR : byte
        {
            OP_ENDLIST = 0,
            OP_BOX = 1,
            OP_LINE = 2,
            OP_CIRCLE = 3,
            OP_HILITE = 4,
            OP_TEXT = 5,
            OP_PALETTE = 6,
            OP_POPUP = 7,
            OP_REDACT = 8,
            OP_ARROW = 9,
            OP_IMAGE = 10,
            OP_ELLIPSE = 11,
            OP_MAJOR_UNK = 12
        }

        /// <summary>
        /// Font block of 50 bytes: five Int16 values, eight single-byte fields and a 32-byte face
        /// name, matching SizeOf, which the popup reader adds to its byte count.
        /// </summary>
        private class AnnLogFont
        {
            public short Height;
            public short Width;
            public short Escapement;
            public short Orientation;
            public short Weight;
            public byte Italic;
            public byte Underline;
            public byte Strikeout;
            public byte CharSet;
            public byte OutPrecision;
            public byte ClipPrecision;
            public byte Quality;
            public byte PitchAndFamily;
            public string FaceName;

            public AnnLogFont(BinaryReader reader)
            {
                BinaryRead(reader);
            }

            public void BinaryRead(BinaryReader reader)
            {
                Height = reader.ReadInt16();
                Width = reader.ReadInt16();
                Escapement = reader.ReadInt16();
                Orientation = reader.ReadInt16();
                Weight = reader.ReadInt16();
                Italic = reader.ReadByte();
                Underline = reader.ReadByte();
                Strikeout = reader.ReadByte();
                CharSet = reader.ReadByte();
                OutPrecision = reader.ReadByte();
                ClipPrecision = reader.ReadByte();
                Quality = reader.ReadByte();
                PitchAndFamily = reader.ReadByte();
                // The face name is a fixed 32-byte field whose trailing NUL padding is trimmed.
                FaceName = BytesToString(reader.ReadBytes(32), Encoding.ASCII);
            }

            public static int SizeOf
            {
                get { return 50; }
            }
        }
    }
}
