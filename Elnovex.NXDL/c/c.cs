/*
 * Supplies exception types for module load failures and a process-wide list of cleanup handlers.
 * ModuleLoadExceptionHandlerException keeps a nested exception beside the inner one, saves it
 * during serialization and prints both in ToString. ModuleUninitializer is one static stack:
 * AddHandler pushes handlers under a shared lock, and a single handler runs them all when the app
 * domain unloads or the process exits.
 */
using System;
using System.Collections;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.Serialization;
using System.Security;
using System.Threading;

namespace c
{
    /// <summary>
    /// Shadows System.Exception inside namespace c, so an unqualified Exception there means this
    /// type; it only forwards to the base constructors.
    /// </summary>
    [Serializable]
    internal class Exception : System.Exception
    {
        public Exception(string message)
            : base(message)
        {
        }
        public Exception(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }
        protected Exception(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}

namespace c
{
    [Serializable]
    internal class ModuleLoadException : System.Exception
    {
        public const string Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";

        public ModuleLoadException(string message)
            : base(message)
        {
        }
        public ModuleLoadException(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }
        protected ModuleLoadException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    internal class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        /// <summary>
        /// The placeholders are filled with the type, the message, the inner exception text and the
        /// nested exception text, and empty strings stand in for a null inner or nested exception.
        /// </summary>
        private const string formatString = "\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n";

        private System.Exception m_nestedException;

        public System.Exception NestedException { get { return m_nestedException; } set { m_nestedException = value; } }

        public ModuleLoadExceptionHandlerException(string message, System.Exception innerException, System.Exception nestedException)
            : base(message, innerException)
        {
            NestedException = nestedException;
        }
        protected ModuleLoadExceptionHandlerException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The key must match the one written in GetObjectData, or GetValue throws during
            // deserialization.
            NestedException = (System.Exception)info.GetValue("NestedException", typeof(System.Exception));
        }

        [SecurityCritical]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("NestedException", NestedException, typeof(System.Exception));
        }
        public override string ToString()
        {
            // A null inner or nested exception prints as an empty section between its markers.
            string innerString = InnerException != null ? InnerException.ToString() : string.Empty;
            string nestedString = NestedException != null ? NestedException.ToString() : string.Empty;
            return string.Format(formatString, GetType(), Message ?? string.Empty, innerString ?? string.Empty, nestedString ?? string.Empty);
        }
    }
}

namespace c
{
    [Serializable]
    internal class OpenMPWithMultipleAppdomainsException : System.Exception
    {
        public OpenMPWithMultipleAppdomainsException()
        {
        }
        protected OpenMPWithMultipleAppdomainsException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    // This class ensures events are run in the reverse order in which they are registered.
    internal class ModuleUninitializer : Stack
    {
        internal static ModuleUninitializer _ModuleUninitializer;
        /// <summary>
        /// Shared by AddHandler and SingletonDomainUnload so that a push cannot interleave with
        /// enumeration of the stack.
        /// </summary>
        static object @lock;

        [SecurityCritical]
        static ModuleUninitializer()
        {
            @lock = new object();
            _ModuleUninitializer = new ModuleUninitializer();
        }
        [SecuritySafeCritical]
        private ModuleUninitializer()
        {
            // Nothing removes the handlers after a run, so they run again each time either event
            // is raised.
            EventHandler handler = this.SingletonDomainUnload;
            AppDomain.CurrentDomain.DomainUnload += handler;
            AppDomain.CurrentDomain.ProcessExit += handler;
        }
        [SecuritySafeCritical]
        internal void AddHandler(EventHandler handler)
        {
            bool lockWasTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(@lock, ref lockWasTaken);
                // Preparing the delegate when it is added lets it run at unload inside a
                // constrained region without JIT work.
                RuntimeHelpers.PrepareDelegate(handler);
                Push(handler);
            }
            finally
            {
                if (lockWasTaken)
                {
                    Monitor.Exit(@lock);
                }
            }
        }

        [PrePrepareMethod]
        [SecurityCritical]
        private void SingletonDomainUnload(object source, EventArgs arguments)
        {
            bool lockWasTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(@lock, ref lockWasTaken);
                // Enumerating a Stack yields the most recently pushed handler first, and the
                // handlers stay on the stack afterwards.
                foreach (EventHandler handler in this)
                {
                    // If a handler throws, the later ones are skipped, and the finally block still
                    // releases the lock.
                    handler(source, arguments);
                }
            }
            finally
            {
                if (lockWasTaken)
                {
                    Monitor.Exit(@lock);
                }
            }
        }
    }
}
