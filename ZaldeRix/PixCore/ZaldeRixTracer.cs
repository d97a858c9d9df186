using System;
using System.Diagnostics;
using System.Reflection;

namespace ZaldeRix.PixCore
{
    /// <summary>
    /// The simsple listner that filters call sequences and output it on new line
    /// </summary>
    /// <remarks>It is neccessary as Trace.WriteLine method of ZaldeRix driver calls several times to build completed trace message.
    /// Each call adds part to trace message (such as: time, tracer name, call type "info/warning/error", etc. Last call of Trace.WriteLine causes
    /// to put full message into listner</remarks>
    public class ZaldeRixListener : DelimitedListTraceListener
    {
        #region Fields
        /// <summary>
        /// Counts the Write calls since the last WriteLine. Only WriteLine resets it.
        /// </summary>
        private int m_CallNumber;
        private string m_Level;
        private string m_TraceSource;
        private string m_Message;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="ZaldeRixListener"/> class.
        /// </summary>
        /// <param name="fileName">Name of the file</param>
        public ZaldeRixListener(string fileName)
            : base(fileName)
        {
            // A fixed listener name, so configuration can refer to it by that name.
            Name = "zaldeRixListener";
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Writes trace information, such: date & time, etc.
        /// </summary>
        /// <param name="message">A trace info part</param>
        /// <remarks>This methods is called automatically by Trace.WriteLine method</remarks>
        public override void Write(string message)
        {
            m_CallNumber++;
            // Only parts 1, 3 and 7 are kept; every other part is dropped. This relies on the
            // trace framework always sending the parts in the same order. A different sequence
            // would fill the fields with the wrong pieces.
            switch (m_CallNumber)
            {
                case 1:
                    m_TraceSource = message;
                    break;
                case 3:
                    m_Level = message;
                    break;
                case 7:
                    m_Message = message;
                    break;
            }
        }

        /// <summary>
        /// Writes the last part of trace information
        /// </summary>
        /// <param name="message">The last trace info part</param>
        public override void WriteLine(string message)
        {
            // Local time in short date and time form, written ahead of the message.
            if ((TraceOutputOptions & TraceOptions.DateTime) != 0)
                Writer.Write(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString() + " ");

            if ((TraceOutputOptions & TraceOptions.ProcessId) != 0)
                Writer.Write(System.Diagnostics.Process.GetCurrentProcess().Id.ToString() + " ");

            if ((TraceOutputOptions & TraceOptions.ThreadId) != 0)
                Writer.Write(System.Threading.Thread.CurrentThread.ManagedThreadId.ToString() + " ");

            // Uses fields captured by earlier Write calls. If no Write came since the last line,
            // the previous message's values are printed again.
            Writer.Write("{0} {1} -- {2}", m_TraceSource, m_Level, m_Message);

            // Environment.StackTrace is taken here, so it also includes the listener's own frames.
            if ((TraceOutputOptions & TraceOptions.Callstack) != 0)
                Writer.WriteLine(Environment.NewLine + Environment.StackTrace);
            
            Writer.WriteLine();
            
            // Reset so the next message's parts are numbered from 1 again.
            m_CallNumber = 0;
        }
        #endregion
    }

    /// <summary>
    /// A simple tracer class. Uses TraceSource class to write trace messages
    /// </summary>
    /// <remarks>This this tracer is used for .NET wrappers of PIX Drivers and support 3 level of the trace switch: "Info", "Warning" and "Error"</remarks>
    public class ZaldeRixTracer
    {
        /// <summary>
        /// Debug is 0, then Info 1, Warning 2 and Error 3.
        /// </summary>
        public enum Level : int
        {
            Debug = 0,
            Info,
            Warning,
            Error,
        };

        private TraceSource m_tracer;

        private SourceLevels m_level;
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="ZaldeRixTracer"/> class.
        /// </summary>
        /// <param name="tracerName">Name of the trace source</param>
        /// <remarks>Tracer instance automatically creates new instance of trace source</remarks>
        public ZaldeRixTracer(string tracerName)
        {
            m_tracer = new TraceSource(tracerName);
            // The switch level is read once. Later changes to the switch do not change what
            // Enabled() reports.
            m_level = m_tracer.Switch.Level;

            // GetCallingAssembly gives the assembly that called this constructor. Its name and
            // location go into the trace as the first two entries.
            Assembly assembly = Assembly.GetCallingAssembly();
            // These go through the TraceSource like any other call, so the switch can filter them
            // out.
            Info("Full assembly name: {0}", assembly.FullName);
            Info("Assembly location: {0}", assembly.Location);
        }

        private void TraceEvent(TraceEventType type, int id)
        {
            try
            {
                // All exceptions are swallowed, including format errors, so tracing never breaks
                // the caller.
                m_tracer.TraceEvent(type, id);
            } catch {
            }
        }

        private void TraceEvent(TraceEventType type, int id, string msg)
        {
            try
            {
                m_tracer.TraceEvent(type, id, msg);
            } catch {
            }
        }

        private void TraceEvent(TraceEventType type, int id, string format, params object[] args)
        {
            try
            {
                m_tracer.TraceEvent(type, id, format, args);
            } catch {
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Get value indicating whether tracer is enabled
        /// </summary>
        public bool Enabled()
        {
            // SourceLevels.Off is 0. Any other level counts as enabled, whatever severities it
            // actually lets through.
            return (m_level != 0);
        }

        /// <summary>
        /// Write simple error message
        /// </summary>
        /// <param name="message">Message</param>
        public void Error(string message) 
        { 
            TraceEvent(TraceEventType.Error, 0, message);
        }

        /// <summary>
        /// Write formatted error message
        /// </summary>
        /// <param name="format">Composite format message</param>
        /// <param name="args">Format arguments</param>
        public void Error(string format, params object[] args) 
        { 
            TraceEvent(TraceEventType.Error, 0, format, args);
        }

        /// <summary>
        /// Write simple warning message
        /// </summary>
        /// <param name="message">Message</param>
        public void Warning(string message)
        {
            TraceEvent(TraceEventType.Warning, 0, message);
        }
                /// <summary>
        /// Write formatted warning message
        /// </summary>
        /// <param name="format">Composite format message</param>
        /// <param name="args">Format arguments</param>
        public void Warning(string format, params object[] args) 
        {
            TraceEvent(TraceEventType.Warning, 0, format, args);
        }

        /// <summary>
        /// Write simple information message
        /// </summary>
        /// <param name="message">Message</param>
        public void Info(string message)
        {
            TraceEvent(TraceEventType.Information, 0, message);
        }

        /// <summary>
        /// Write formatted information message
        /// </summary>
        /// <param name="format">Composite format message</param>
        /// <param name="args">Format arguments</param>
        public void Info(string format, params object[] args)
        {
            TraceEvent(TraceEventType.Information, 0, format, args);
        }

        /// <summary>
        /// Write simple debug message
        /// </summary>
        /// <param name="message">Message</param>
        public void Debug(string message)
        {
            TraceEvent(TraceEventType.Verbose, 0, message);
        }

        /// <summary>
        /// Write formatted debug message
        /// </summary>
        /// <param name="format">Composite format message</param>
        /// <param name="args">Format arguments</param>
        public void Debug(string format, params object[] args)
        {
            TraceEvent(TraceEventType.Verbose, 0, format, args);
        }

        /// <summary>
        /// Write simple message and specify message level
        /// </summary>
        /// <param name="messageLevel">Specify the message level. Case messageLevel is different from info, warning or error the message is written as debug message</param>
        /// <param name="message">Simple message</param>
        /// <remarks>Normal or non-verbose mode</remarks>
        public void Message(Level messageLevel, string message)
        {
            switch (messageLevel)
            {
                case Level.Info:
                    this.Info(message);
                    break;
                case Level.Warning:
                    this.Warning(message);
                    break;
                case Level.Error:
                    this.Error(message);
                    break;
                // Handles Level.Debug and any value outside the enum.
                default:
                    this.Debug(message);
                    break;
            }
        }

        /// <summary>
        /// Write formatted message and specify message level
        /// </summary>
        /// <param name="messageLevel">Specify the message level. Case messageLevel is different from info, warning or error the message is written as debug message</param>
        /// <param name="format">Composite format</param>
        /// <param name="args">Aprgumnets of format</param>
        /// <remarks>Normal or non-verbose mode</remarks>
        public void Message(Level messageLevel, string format, params object[] args)
        {
            switch (messageLevel)
            {
                case Level.Info:
                    this.Info(format, args);
                    break;
                case Level.Warning:
                    this.Warning(format, args);
                    break;
                case Level.Error:
                    this.Error(format, args);
                    break;
                default:
                    this.Debug(format, args);
                    break;
            }
        }
        #endregion
    }

    /// <summary>
    /// A lazily created tracer shared through a static. Because the class is internal, only code in
    /// this assembly reads it.
    /// </summary>
    internal sealed class PixCoreTracer
    {
        private static ZaldeRixTracer m_tracer;
        public static ZaldeRixTracer Trace
        {
            get
            {
                if (m_tracer == null)
                {
                    // Created on first access. The caller of this getter is in this assembly, so
                    // the source takes this assembly's name.
                    m_tracer = new ZaldeRixTracer(Assembly.GetCallingAssembly().GetName().Name);
                }
                return m_tracer;
            }
        }
    }

    internal sealed class PixIsisTracer
    {
        private static ZaldeRixTracer m_tracer;
        public static ZaldeRixTracer Trace
        {
            get
            {
                if (m_tracer == null)
                {
                    // A fixed source name; trace configuration must use "IsisDriver" to control
                    // it.
                    m_tracer = new ZaldeRixTracer("IsisDriver");
                }
                return m_tracer;
            }
        }
    }
}
