using System;
using System.IO;
using System.Runtime.Serialization;

namespace ZaldeRix.Annotation
{
    /// <summary>
    /// Saves and loads annotation documents in a stream. Documents are saved as Wang streams
    /// (<see cref="WangFormatter"/>); they are loaded from Wang streams or from pixel streams
    /// (<see cref="BelsaniaFormatter"/>), as the format given names.
    /// </summary>
    public static class CommonAnnotationStorage
    {
        /// <summary>
        /// Loads a document from the stream.
        /// </summary>
        /// <exception cref="ArgumentException">The format is <see cref="AnnotationStorageFormat.None"/>.</exception>
        public static AnnotationDocument Load(Stream stream, AnnotationStorageFormat format)
        {
            return Load(stream, new StreamingContext(StreamingContextStates.File, new AnnotationSerializationContext()), format);
        }

        /// <summary>
        /// Loads a document from the stream in the context, which may carry an
        /// <see cref="AnnotationSerializationContext"/>.
        /// </summary>
        /// <exception cref="ArgumentException">The format is <see cref="AnnotationStorageFormat.None"/>.</exception>
        public static AnnotationDocument Load(Stream stream, StreamingContext context, AnnotationStorageFormat format)
        {
            IFormatter formatter;
            switch (format)
            {
                case AnnotationStorageFormat.Wang:
                    formatter = new WangFormatter(context);
                    break;
                case AnnotationStorageFormat.Pixel:
                    formatter = new BelsaniaFormatter(context);
                    break;
                default:
                    throw new ArgumentException(AnnStrings.InvalidArgument, "format");
            }
            return (AnnotationDocument)formatter.Deserialize(stream);
        }

        /// <summary>
        /// Saves the document to the stream.
        /// </summary>
        public static void Save(AnnotationDocument document, Stream stream)
        {
            Save(document, stream, new StreamingContext(StreamingContextStates.File, new AnnotationSerializationContext()));
        }

        /// <summary>
        /// Saves the document to the stream in the context, which may carry an
        /// <see cref="AnnotationSerializationContext"/>.
        /// </summary>
        public static void Save(AnnotationDocument document, Stream stream, StreamingContext context)
        {
            new WangFormatter(context).Serialize(stream, document);
        }
    }
}
