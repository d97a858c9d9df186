/*
 * Defines the PixScan exception types, all derived from PixException and each with the usual
 * constructor set, including a serialization constructor. Several carry extra data and override
 * Message to format the resource text with that data when it is read. PixAlgorithmException uses a
 * driver name, PixScannerNotFoundException uses model and driver names, and
 * PixFeatureNotSupportedByFormatException uses a stored delegate. PixInvalidFileFormatException
 * exposes file type, color format and compression as properties instead of putting them in the
 * message.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using ZaldeRix.Annotation;
using ZaldeRix.PixCore;

namespace ZaldeRix.PixScan
{
    /// <summary>
    /// Error in case if file has invalid format
    /// </summary>
    [Serializable]
    public class PixInvalidFileFormatException : PixException
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly PixFileType m_FileType;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ColorFormat m_ColorFormat;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly PixCompression m_Compress;

        public PixInvalidFileFormatException() { }
        public PixInvalidFileFormatException(string message) : base(message) { }
        public PixInvalidFileFormatException(string message, Exception inner) : base(message, inner) { }

        public PixInvalidFileFormatException(PixFileType fileType, ColorFormat cf, PixCompression compress)
        {
            m_FileType = fileType;
            m_ColorFormat = cf;
            m_Compress = compress;
        }

        /// <summary>
        /// Reads the three values from the file driver, and queries Compression.Value at
        /// construction time.
        /// </summary>
        public PixInvalidFileFormatException(FileDriver fileDriver)
        {
            m_FileType = fileDriver.FileType;
            m_ColorFormat = fileDriver.ColorFormat;
            m_Compress = fileDriver.Compression.Value;
        }

        public PixFileType FileType
        {
            get { return m_FileType; }
        }

        public ColorFormat ColorFormat
        {
            get { return m_ColorFormat; }
        }

        public PixCompression Compression
        {
            get { return m_Compress; }
        }

        protected PixInvalidFileFormatException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Raised in case when driver caused an error
    /// </summary>
    [Serializable]
    public class PixAlgorithmException : PixException
    {
        private readonly string m_DriverName;
        private readonly bool m_CustomMessage;

        public PixAlgorithmException() { }
        public PixAlgorithmException(string message) : base(message) { }
        /// <summary>
        /// The fields are set before the trace call, so the traced Message is already formatted,
        /// with driverName as placeholder {0}.
        /// </summary>
        internal PixAlgorithmException( string message, string driverName )
            : base( message )
        {
            m_DriverName = driverName;
            m_CustomMessage = true;
            if (PixScanTracer.Trace.Enabled())
            {
                PixScanTracer.Trace.Error(Message);   
            }
        }

        public PixAlgorithmException(string message, Exception innerException) : base(message, innerException) { }
        protected PixAlgorithmException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public override string Message
        {
            get
            {
                // Only the driverName constructor turns formatting on. Messages from the other
                // constructors are returned unchanged, so braces in them are never parsed.
                return m_CustomMessage ? String.Format(base.Message, m_DriverName) : base.Message;
            }
        }
    }

    [Serializable]
    public class PixNotSupportedException : PixException
    {
        public PixNotSupportedException() { }
        public PixNotSupportedException(string message) : base(message) { }
        public PixNotSupportedException(string message, Exception innerException) : base(message, innerException) { }
        protected PixNotSupportedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Raised when file is already opened for processing
    /// </summary>
    [Serializable]
    public class PixFileInUseException : PixException
    {
        public PixFileInUseException() { }
        public PixFileInUseException(string message) : base(message) { }
        public PixFileInUseException(string message, Exception innerException) : base(message, innerException) { }
        protected PixFileInUseException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Raised when attempting to close file which has not been opened
    /// </summary>
    [Serializable]
    public class PixFileNotOpenedException : PixException
    {
        public PixFileNotOpenedException() { }
        public PixFileNotOpenedException(string message) : base(message) { }
        public PixFileNotOpenedException(string message, Exception innerException) : base(message, innerException) { }
        protected PixFileNotOpenedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class PixDisabledMultistreamException : PixException
    {
        public PixDisabledMultistreamException() { }
        public PixDisabledMultistreamException(string message) : base(message) { }
        public PixDisabledMultistreamException(string message, Exception innerException) : base(message, innerException) { }
        protected PixDisabledMultistreamException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
    /// <summary>
    ///    A PixFeatureNotSupportedByFormatException is thrown when a file is attempted to be open
    ///    using a file driver that doesn't support a specific feature.
    /// </summary>
    [Serializable]
    public class PixFeatureNotSupportedByFormatException : PixException
    {
        /// <summary>
        /// NonSerialized, so after deserialization it is null and Message falls back to the
        /// unformatted base text.
        /// </summary>
        [NonSerialized] private Func<String> m_MessageCreator;

        public PixFeatureNotSupportedByFormatException() { }
        public PixFeatureNotSupportedByFormatException(string message) : base(message) { }

        internal PixFeatureNotSupportedByFormatException( PixFileType fileType, Packaging.FormatFeatures features ) : base( resources.FormatNotSupport )
        {
            // Placeholder {0} receives the file type and {1} the features.
            m_MessageCreator =
                () => String.Format( GetBaseMessage( ), fileType, features );
        }

        internal PixFeatureNotSupportedByFormatException( PixFileType fileType, string features ) : base( resources.FormatNotSupport )
        {
            m_MessageCreator =
                () => String.Format( GetBaseMessage( ), fileType, features );
        }

        internal PixFeatureNotSupportedByFormatException( OpenFileMode openMode )
            : base( resources.NotSupportOpenFileMode )
        {
            // This text has one placeholder, filled with the open mode.
            m_MessageCreator =
                () => String.Format( GetBaseMessage( ), openMode );
        }

        public PixFeatureNotSupportedByFormatException(string message, Exception innerException) : base(message, innerException) { }
        protected PixFeatureNotSupportedByFormatException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public override string Message
        {
            get
            {
                return null == m_MessageCreator ? base.Message : m_MessageCreator( );
            }
        }

        /// <summary>
        /// Gives the lambdas the unformatted base text. Reading Message inside them would re-enter
        /// this override and recurse without end.
        /// </summary>
        private string GetBaseMessage( )
        {
            return base.Message;
        }
    }

    /// <summary>
    /// Error in case if scanner is not supported by some driver
    /// </summary>
    [Serializable]
    public class PixScannerNotFoundException : PixException
    {
        private readonly string m_DriverName;
        private readonly string m_ModelName;
        private readonly bool m_CustomMessage;

        public PixScannerNotFoundException() { }

        /// <summary>
        /// Formats with the model name as {0} and the driver name as {1}. The fields are assigned
        /// before the trace call reads Message.
        /// </summary>
        public PixScannerNotFoundException(string driverName, string scannerModel)
            : base(resources.ModelIsNotSupported)
        {
            m_DriverName = driverName;
            m_ModelName = scannerModel;
            m_CustomMessage = true;
            if (PixScanTracer.Trace.Enabled())
            {
                PixScanTracer.Trace.Error(this.Message);
            }
        }

        public PixScannerNotFoundException(string message) : base(message) { }
        public PixScannerNotFoundException(string message, Exception innerException) : base(message, innerException) { }
        protected PixScannerNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public override string Message
        {
            get
            {
                return m_CustomMessage ? String.Format(base.Message, m_ModelName, m_DriverName) : base.Message;
            }
        }
    }

    /// <summary>
    /// Error in case if the thunk for a driver platform is not found
    /// </summary>
    [Serializable]
    public class PixThunkNotFoundException : PixException
    {
        public PixThunkNotFoundException() { }

        /// <summary>
        /// Uses the ThunkNotFound resource as the message and keeps the cause as the inner
        /// exception.
        /// </summary>
        public PixThunkNotFoundException(Exception innerException) : base(resources.ThunkNotFound, innerException)
        {
        }

        public PixThunkNotFoundException(string message) : base(message) { }
        public PixThunkNotFoundException(string message, Exception innerException) : base(message, innerException) { }
        protected PixThunkNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
