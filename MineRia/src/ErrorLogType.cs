using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace MineRia
{
    /// <summary>
    /// Known Log entry types
    /// </summary>
    [Flags]
    public enum ErrorLogType
    {
        /// <summary>
        /// These are flag values, so types can be combined. Each e-prefixed name is an alias with
        /// the same value.
        /// </summary>
        None = 0,          // Same as eNone
        eNone = None,
        Error = 1,         // Same as eError
        eError = Error,
        Warning = 2,       // Same as eWarning
        eWarning = Warning,
        Debug = 4,
        eDebug = Debug,
        Info = 8,
        eInfo = Info,
        Performance = 16,
        ePerformance = Performance,
        Exception = 32,
        eException = Exception
    }
}
