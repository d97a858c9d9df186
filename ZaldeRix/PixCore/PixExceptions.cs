using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace ZaldeRix.PixCore
{
    /// <summary>
    /// Base class for pix scanner exceptions
    /// </summary>
    [Serializable]
    public class PixException : Exception
    {
        /// <summary>
        /// Both values are set only through the properties or by deserialization.
        /// </summary>
        private int m_ErrCode;
        private string m_DriverDescription;

        /// <summary>
        /// Initializes a new instance of the <see cref="PixException"/> class.
        /// </summary>
        public PixException()
        {
            // Every constructor traces, so even an exception that is created but never thrown is
            // logged.
            Trace();
        }

        /// <summary>
        /// Initializes a new instance of <see cref="PixException"/> class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        public PixException(string message)
            : base(message)
        {
            Trace();
        }

        /// <summary>
        /// Initializes a new instance of <see cref="PixException"/> class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">The inner exception.</param>
        public PixException(string message, Exception innerException)
            : base(message, innerException)
        {
            Trace();
        }

        /// <summary>
        /// Creates a new instance of <see cref="PixException"/> with data satisfying it's key
        /// </summary>
        /// <param name="message">Exception message</param>
        /// <param name="key">Additional data key</param>
        /// <param name="data">Additional data</param>
        public PixException(string message, string key, object data)
            : base(message)
        {
            // Stored in the exception's Data. A null key throws ArgumentNullException. On .NET
            // Framework a value that is not serializable throws ArgumentException.
            Data[key] = data;
            Trace();
        }
        
        /// <summary>
        /// Adds this class's two fields before the base data. The keys must match those read by the
        /// serialization constructor.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, StreamingContext context) 
        {
            if (info == null)
                throw new ArgumentNullException("info");

            info.AddValue("ErrCode", m_ErrCode);
            info.AddValue("DriverDescription", m_DriverDescription);

            base.GetObjectData(info, context);
        }

        /// <summary>
        /// Gets a message that describes the current exception.
        /// </summary>
        /// <value></value>
        /// <returns>The error message that explains the reason for the exception, or an empty string("").</returns>
        public override string Message
        {
            get
            {
                // Localized on every read, using PixLocalizer's language at the moment of the
                // read.
                return PixLocalizer.Loc(base.Message);
            }
        }

        /// <summary>
        /// Gets localized message that describes the current exception.
        /// </summary>
        /// <value></value>
        /// <returns>The localized error message that explains the reason for the exception, or a localized empty string("").</returns>
        [Obsolete("The base Message property contains localized message now. To get message on the different language use GetMessage() method.", true)]
        public string LocalizedMessage
        {
            get
            {
                return PixLocalizer.Loc(Message);
            }
        }

        /// <summary>
        /// Returns exception message in appropriate language
        /// </summary>
        /// <param name="locale">Windows LCID code of the language</param>
        /// <returns>Localized message</returns>
        public string GetMessage(int locale)
        {
            // The language is shared state. Other readers see the requested locale until the
            // finally block restores it.
            int savedLanguage = PixLocalizer.Language;
            try
            {
                PixLocalizer.Language = locale;
                return Message;
            }
            finally
            {
                // Restored even if localizing throws.
                PixLocalizer.Language = savedLanguage;
            }
        }

        /// <summary>
        /// Gets or sets the error code.
        /// </summary>
        /// <value>The error code.</value>
        public int ErrCode
        {
            get { return m_ErrCode; }
            set { m_ErrCode = value; }
        }

        /// <summary>
        /// Gets or sets the driver description.
        /// </summary>
        /// <value>The driver description.</value>
        public string DriverDescription
        {
            get { return m_DriverDescription; }
            set { m_DriverDescription = value; }
        }

        /// <summary>
        /// Reads the keys written by GetObjectData; a missing key throws SerializationException.
        /// </summary>
        protected PixException(SerializationInfo information, StreamingContext context)
            : base(information, context)
        {
            if (information == null)
                throw new ArgumentNullException("information");

            m_ErrCode = information.GetInt32("ErrCode");
            m_DriverDescription = information.GetString("DriverDescription");
        }

        private void Trace()
        {
            if (PixCoreTracer.Trace.Enabled())
            {
                // Formatting "this" calls Message. When the base constructor runs, derived fields
                // are not yet set, so a derived template message is logged unformatted here. That
                // is why those derived constructors log once more after setting their fields.
                PixCoreTracer.Trace.Error("Exception occurred: {0}", this);
                PixCoreTracer.Trace.Error("StackTrace: {0}", Environment.StackTrace);
            }
        }
    }

    /// <summary>
    /// The exception is thrown when paper is jammed during scanning
    /// </summary>
    [Serializable]
    public class PixPaperJamException : PixException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PixPaperJamException"/> class.
        /// </summary>
        public PixPaperJamException()
            : base(strings.PaperJam)
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="PixPaperJamException"/> class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        public PixPaperJamException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="PixPaperJamException"/> class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">The inner exception.</param>
        public PixPaperJamException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Needed so the exception can be rebuilt after serialization, for example across
        /// AppDomains.
        /// </summary>
        protected PixPaperJamException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// The exception is thrown when more then one page is fed during scanning
    /// </summary>
    [Serializable]
    public class PixDoubleFeedException : PixException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PixDoubleFeedException"/> class.
        /// </summary>
        public PixDoubleFeedException()
            : base(strings.DoubleFeed)
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="PixDoubleFeedException"/> class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        public PixDoubleFeedException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="PixDoubleFeedException"/> class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">The inner exception.</param>
        public PixDoubleFeedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected PixDoubleFeedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// The exception is thrown when an image file is invalid or unsupported
    /// </summary>
    [Serializable]
    public class PixInvalidOrUnsupportedImageFileException : PixException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PixInvalidOrUnsupportedImageFileException"/> class.
        /// </summary>
        public PixInvalidOrUnsupportedImageFileException()
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="PixInvalidOrUnsupportedImageFileException"/> class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        public PixInvalidOrUnsupportedImageFileException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="PixInvalidOrUnsupportedImageFileException"/> class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">The inner exception.</param>
        public PixInvalidOrUnsupportedImageFileException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected PixInvalidOrUnsupportedImageFileException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// The exception is thrown when scanner can't open file with the appropriate open mode
    /// </summary>
    [Serializable]
    public class PixCantOpenFileException : PixException
    {
        /// <summary>
        /// These fields are not written by GetObjectData. After a serialization round trip
        /// m_CustomMessage is false, and Message returns the template as it stands.
        /// </summary>
        private readonly OpenFileMode m_OpenMode;
        private readonly bool m_CustomMessage;

        /// <summary>
        /// Initializes a new instance of the <see cref="PixCantOpenFileException"/> class.
        /// </summary>
        public PixCantOpenFileException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PixCantOpenFileException"/> class.
        /// </summary>
        /// <param name="openMode">The open mode.</param>
        internal PixCantOpenFileException(OpenFileMode openMode)
            : base(strings.InvalidOpenMode)
        {
            // Set after the base constructor has already traced, so the formatted message is
            // logged again here.
            this.m_OpenMode = openMode;
            this.m_CustomMessage = true;
            if (PixCoreTracer.Trace.Enabled())
            {
                PixCoreTracer.Trace.Error(Message);
            }
        }

        /// <summary>
        /// Initializes a new instance of <see cref="PixCantOpenFileException"/> class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        public PixCantOpenFileException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="PixCantOpenFileException"/> class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">The inner exception.</param>
        public PixCantOpenFileException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected PixCantOpenFileException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Gets a message that describes the current exception.
        /// </summary>
        /// <value></value>
        /// <returns>The error message that explains the reason for the exception, or an empty string("").</returns>
        public override string Message
        {
            get
            {
                if (!this.m_CustomMessage)
                {
                    return base.Message;
                }
                // The template's {0} receives the open mode.
                return string.Format(base.Message, this.m_OpenMode);
            }
        }
    }

    /// <summary>
    /// The exception is thrown when scanner feeder is empty
    /// </summary>
    [Serializable]
    public class PixFeederEmptyException : PixException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PixFeederEmptyException"/> class.
        /// </summary>
        public PixFeederEmptyException()
            : base(strings.FeederEmpty)
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="PixFeederEmptyException"/> class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        public PixFeederEmptyException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="PixFeederEmptyException"/> class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">The inner exception.</param>
        public PixFeederEmptyException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected PixFeederEmptyException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// The exception is thrown when scanner doen't have permssion to get access to the application
    /// </summary>
    [Serializable]
    public class PixInvalidPermissionException : PixException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PixInvalidPermissionException"/> class.
        /// </summary>
        public PixInvalidPermissionException()
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="PixInvalidPermissionException"/> class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        public PixInvalidPermissionException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="PixInvalidPermissionException"/> class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">The inner exception.</param>
        public PixInvalidPermissionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected PixInvalidPermissionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// The exception is thrown when scanner can't find job separator code in the document
    /// </summary>
    [Serializable]
    public class PixJobSeparatorException : PixException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PixJobSeparatorException"/> class.
        /// </summary>
        public PixJobSeparatorException()
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="PixJobSeparatorException"/> class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        public PixJobSeparatorException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="PixJobSeparatorException"/> class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">The inner exception.</param>
        public PixJobSeparatorException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected PixJobSeparatorException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// The exception is thrown when various tag values are inconsistent
    /// </summary>
    [Serializable]
    public class PixInvalidTypeException : PixException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PixInvalidTypeException"/> class.
        /// </summary>
        public PixInvalidTypeException()
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="PixInvalidTypeException"/> class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        public PixInvalidTypeException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="PixInvalidTypeException"/> class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">The inner exception.</param>
        public PixInvalidTypeException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected PixInvalidTypeException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// The exception is thrown when method hasn't implemented yet
    /// </summary>
    [Serializable]
    public class PixNotImplementedException : PixException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PixNotImplementedException"/> class.
        /// </summary>
        public PixNotImplementedException()
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="PixNotImplementedException"/> class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        public PixNotImplementedException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="PixNotImplementedException"/> class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">The inner exception.</param>
        public PixNotImplementedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected PixNotImplementedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// The exception is thrown when scanner doesn't support tag 
    /// </summary>
    [Serializable]
    public class PixNotSupportedTagException : PixException
    {
        private readonly TagId m_TagId;
        private readonly bool m_CustomMessage;

        /// <summary>
        /// Initializes a new instance of the <see cref="PixNotSupportedTagException"/> class.
        /// </summary>
        public PixNotSupportedTagException()
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="PixNotSupportedTagException"/> class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        public PixNotSupportedTagException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="PixNotSupportedTagException"/> class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">The inner exception.</param>
        public PixNotSupportedTagException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PixNotSupportedTagException"/> class.
        /// </summary>
        /// <param name="tagId">The tag id.</param>
        public PixNotSupportedTagException(TagId tagId)
            : this(strings.TagNotSupported, tagId)
        {
        }

        /// <summary>
        /// The template may hold {0}, which Message fills with the tag id.
        /// </summary>
        internal PixNotSupportedTagException(string messageTemplate, TagId tagId)
            : base(messageTemplate)
        {
            this.m_TagId = tagId;
            this.m_CustomMessage = true;
            if (PixCoreTracer.Trace.Enabled())
            {
                PixCoreTracer.Trace.Error(Message);
            }
        }

        protected PixNotSupportedTagException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Gets a message that describes the current exception.
        /// </summary>
        /// <value></value>
        /// <returns>The error message that explains the reason for the exception, or an empty string("").</returns>
        public override string Message
        {
            get
            {
                if (!this.m_CustomMessage)
                {
                    return base.Message;
                }
                // A template with a placeholder other than {0} makes string.Format throw
                // FormatException.
                return string.Format(base.Message, this.m_TagId);
            }
        }
    }

    /// <summary>
    /// The exception is thrown when scanner driver method is completed unsuccessfully
    /// </summary>
    [Serializable]
    public class PixDriverRunException : PixException, System.Runtime.Serialization.ISerializable
    {
        /// <summary>
        /// Like the other custom fields, these are lost on serialization and Message falls back to
        /// the template.
        /// </summary>
        private readonly string m_DriverName;
        private readonly CommandId m_CommandId;
        private readonly bool m_CustomMessage;

        /// <summary>
        /// Initializes a new instance of the <see cref="PixDriverRunException"/> class.
        /// </summary>
        public PixDriverRunException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PixDriverRunException"/> class.
        /// </summary>
        /// <param name="driverName">Name of the driver.</param>
        /// <param name="commandId">The command id.</param>
        public PixDriverRunException(string driverName, CommandId commandId)
            : base(strings.MethodRunFailed)
        {
            this.m_DriverName = driverName;
            this.m_CommandId = commandId;
            this.m_CustomMessage = true;
            if (PixCoreTracer.Trace.Enabled())
            {
                PixCoreTracer.Trace.Error(Message);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PixDriverRunException"/> class.
        /// </summary>
        /// <param name="driverName">Name of the driver.</param>
        /// <param name="commandId">The command id.</param>
        /// <param name="innerException">The inner exception.</param>
        public PixDriverRunException(string driverName, CommandId commandId, Exception innerException)
            : base(strings.MethodRunFailed, innerException)
        {
            this.m_DriverName = driverName;
            this.m_CommandId = commandId;
            this.m_CustomMessage = true;
            if (PixCoreTracer.Trace.Enabled())
            {
                PixCoreTracer.Trace.Error(Message);
            }
        }

        /// <summary>
        /// Initializes a new instance of <see cref="PixDriverRunException"/> class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        public PixDriverRunException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="PixDriverRunException"/> class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">The inner exception.</param>
        public PixDriverRunException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Creates a new instance of <see cref="PixException"/> with data satisfying it's key
        /// </summary>
        /// <param name="message">Exception message</param>
        /// <param name="key">Additional data key</param>
        /// <param name="data">Additional data</param>
        public PixDriverRunException(string message, string key, object data)
            : base(message, key, data)
        {
        }

        protected PixDriverRunException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Gets a message that describes the current exception.
        /// </summary>
        /// <value></value>
        /// <returns>The error message that explains the reason for the exception, or an empty string("").</returns>
        public override string Message
        {
            get
            {
                if (!this.m_CustomMessage)
                {
                    return base.Message;
                }
                // The template receives {0} as the command id and {1} as the driver name.
                return string.Format(base.Message, this.m_CommandId, this.m_DriverName);
            }
        }
    }

    /// <summary>
    /// The exception is thrown when scanner hasn't initializied properly
    /// </summary>
    [Serializable]
    public class PixDriverNotInitializedException : PixException
    {
        private readonly string m_DriverName;
        private readonly bool m_CustomMessage;

        /// <summary>
        /// Initializes a new instance of the <see cref="PixDriverNotInitializedException"/> class.
        /// </summary>
        public PixDriverNotInitializedException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PixDriverNotInitializedException"/> class.
        /// </summary>
        /// <param name="driverName">Name of the driver.</param>
        public PixDriverNotInitializedException(string driverName)
            : base(strings.DriverNotInitialized)
        {
            // Same pattern: the field is set after the base constructor's trace, then the
            // formatted message is logged.
            this.m_DriverName = driverName;
            this.m_CustomMessage = true;
            if (PixCoreTracer.Trace.Enabled())
            {
                PixCoreTracer.Trace.Error(Message);
            }
        }

        /// <summary>
        /// Initializes a new instance of <see cref="PixDriverNotInitializedException"/> class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">The inner exception.</param>
        public PixDriverNotInitializedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected PixDriverNotInitializedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Gets a message that describes the current exception.
        /// </summary>
        /// <value></value>
        /// <returns>The error message that explains the reason for the exception, or an empty string("").</returns>
        public override string Message
        {
            get
            {
                if (!this.m_CustomMessage)
                {
                    return base.Message;
                }
                // The template's {0} receives the driver name.
                return string.Format(base.Message, this.m_DriverName);
            }
        }
    }
}
