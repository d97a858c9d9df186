using System;
using System.Runtime.Serialization;
using ZaldeRix.PixCore;

namespace ZaldeRix.PixScan
{
    /// <summary>
    /// Raised in case if storage information is null.
    /// </summary>
    [Serializable]
    public class PixStorageInformationIsNullException : PixException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PixStorageInformationIsNullException" /> class.
        /// </summary>
        public PixStorageInformationIsNullException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PixStorageInformationIsNullException" /> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public PixStorageInformationIsNullException(string message) : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PixStorageInformationIsNullException" /> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        public PixStorageInformationIsNullException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PixStorageInformationIsNullException"/> class.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        protected PixStorageInformationIsNullException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
