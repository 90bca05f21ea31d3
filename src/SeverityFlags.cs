/*
 * Severity bit flags that combine, so Red | Orange gives 3.
 */
using System;

namespace Resolve_Monitor;

[Flags]
public enum SeverityFlags
{
    /// <summary>
    /// Zero means no severity flag is set.
    /// </summary>
    None   = 0,
    Red    = 1,
    Orange = 2,
}
