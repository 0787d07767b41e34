/*
 * Check-data template whose constructor fills CheckData with one decoded key mapped to 14.
 */
using System.Collections.Generic;

sealed class DefaultCheckDataTemplate : CheckDataDriverBase
{
    public DefaultCheckDataTemplate()
    {
        CheckData = new Dictionary<string, object>
        {
            { StringDecoder.GetString(442634758), 14 }
        };
    }
}
