// --------------------------------------------------------------------------------------------------------------------
// Error.cs
// ILOG.Controls.Gantt
// --------------------------------------------------------------------------------------------------------------------

using System;
using System.Threading;

namespace ILOG.Controls.Gantt
{
    internal static class Error
    {
        /// <summary>
        /// Matches by type with 'is', so subclasses also count. Returns true for out of memory,
        /// stack overflow, access violation, execution engine and thread abort exceptions, and
        /// false for every other exception and for null.
        /// </summary>
        public static bool IsCriticalException(Exception e)
        {
            return e is OutOfMemoryException ||
                   e is StackOverflowException ||
                   e is AccessViolationException ||
                   e is ExecutionEngineException ||
                   e is ThreadAbortException;
        }
    }
}
