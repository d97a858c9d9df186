using System;
using System.Runtime.Serialization;
using ZaldeRix.PixCore;

namespace ZaldeRix.PixDoc
{
	/// <summary>
	/// This is an exception class which is used in PixDocument when some node is not found. 
	/// </summary>
	[Serializable]
	public class PixNodeNotFoundException : PixException
	{
		/// <summary>
		/// Default constructor used for serializable purposes
		/// </summary>
		public PixNodeNotFoundException()
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="message"> 
		/// The message explains the reason for this exception
		/// </param>
		public PixNodeNotFoundException(string message) : base(message)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="message">
		/// The message explains the reason for this exception  
		/// </param>
		/// <param name="innerException">
		/// This exception is added to inner exceptions list (it is used to
		/// make chains of exceptions)
		/// </param>
		public PixNodeNotFoundException(string message, Exception innerException) : base(message, innerException)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="info">
		/// SerializationInfo that is used for exception construction during deserialization
		/// </param>
		/// <param name="context">
		/// StreamingContext that is used for exception construction during deserialization
		/// </param>
		protected PixNodeNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}

	/// <summary>
	/// This is an exception class which is used in PixDocument when the tree depth exceeds the maximum level.
	/// </summary>
	[Serializable]
	internal class PixInvalidDepthException : PixException
	{
		/// <summary>
		/// Default constructor used for serializable purposes
		/// </summary>
		public PixInvalidDepthException()
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="message"> 
		/// The message explains the reason for this exception
		/// </param>
		public PixInvalidDepthException(string message) : base(message)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="message">
		/// The message explains the reason for this exception  
		/// </param>
		/// <param name="innerException">
		/// This exception is added to inner exceptions list (it is used to
		/// make chains of exceptions)
		/// </param>
		public PixInvalidDepthException(string message, Exception innerException) : base(message, innerException)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="info">
		/// SerializationInfo that is used for exception construction during deserialization
		/// </param>
		/// <param name="context">
		/// StreamingContext that is used for exception construction during deserialization
		/// </param>
		protected PixInvalidDepthException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		/// <summary>
		/// The resource message is used as a format string, and {0} is filled with maxDepthLevel in
		/// Message; other constructors keep their message unformatted.
		/// </summary>
		internal PixInvalidDepthException(int maxDepthLevel) : base(Resources.MaxDepthLevelsNumberExceeded)
		{
			m_MaxDepthLevel = maxDepthLevel;
			m_CustomMessage = true;
			if (PixDocTracer.Trace.Enabled())
			{
				PixDocTracer.Trace.Error(Message);
			}
		}
			
		public override string Message
		{
			get
			{
				return m_CustomMessage
						? String.Format(base.Message, m_MaxDepthLevel)
						: base.Message;
			}
		}

		private readonly int m_MaxDepthLevel;
		private readonly bool m_CustomMessage;
	}
}
