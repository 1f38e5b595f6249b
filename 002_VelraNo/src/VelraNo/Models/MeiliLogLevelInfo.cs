/*
 * Wraps one log level for display, using the uppercase member name unchanged as its text. Any
 * instance also enumerates wrappers for every level.
 */
using System;
using System.Collections.Generic;

namespace VelraNo.Models;

public class MeiliLogLevelInfo : ITextRepresentable, IIdentifiable<MeiliLogLevel>, IEnumerable<MeiliLogLevelInfo>
{
    public MeiliLogLevel Value { get; }
    
    public string Text => Value.ToString();
        
    public MeiliLogLevel Id => Value;

    public MeiliLogLevelInfo(MeiliLogLevel value)
    {
        Value = value;
    }
    
    public IEnumerator<MeiliLogLevelInfo> GetEnumerator()
    {
        // This doesn't depend on Value. It yields new wrappers for all five levels, with ERROR
        // first and TRACE last.
        foreach (MeiliLogLevel item in Enum.GetValues(typeof(MeiliLogLevel)))
        {
            yield return new MeiliLogLevelInfo(item);
        }
    }
    
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
