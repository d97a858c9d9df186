using System;
using System.Runtime.Serialization;
using ZaldeRix.PixCore;

namespace ZaldeRix.PixScan
{
    /// <summary>
    /// Raised in case when image data not initialized.
    /// </summary>
    [Serializable]
    public class PixImageNotInitializedException : PixException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PixImageNotInitializedException" /> class.
        /// </summary>
        public PixImageNotInitializedException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PixImageNotInitializedException" /> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public PixImageNotInitializedException(string message) : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PixImageNotInitializedException" /> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        public PixImageNotInitializedException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PixImageNotInitializedException"/> class.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        protected PixImageNotInitializedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
