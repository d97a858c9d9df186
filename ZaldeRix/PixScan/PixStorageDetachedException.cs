using System;
using System.Runtime.Serialization;
using ZaldeRix.PixCore;

namespace ZaldeRix.PixScan
{
    /// <summary>
    /// Raised in case if storage not attached.
    /// </summary>
    [Serializable]
    public class PixStorageDetachedException : PixException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PixStorageDetachedException" /> class.
        /// </summary>
        public PixStorageDetachedException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PixStorageDetachedException" /> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public PixStorageDetachedException(string message) : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PixStorageDetachedException" /> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        public PixStorageDetachedException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PixStorageDetachedException"/> class.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        protected PixStorageDetachedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
