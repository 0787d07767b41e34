/*
 * Gives the base driver check data with a length of 12.
 */
using System.Collections.Generic;

internal sealed class CheckDataDriver : CheckDataDriverBase
{
    public CheckDataDriver()
    {
        CheckData = new Dictionary<string, object> { { "CheckDataLength", 12 } };
    }
}
