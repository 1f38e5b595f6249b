/*
 * Wraps one environment value so it can be shown with text and used as an Id. Any instance can
 * also be enumerated to list every environment.
 */
using System;
using System.Collections.Generic;

namespace VelraNo.Models;

public class MeiliEnvironmentInfo : ITextRepresentable, IIdentifiable<MeiliEnvironment>, IEnumerable<MeiliEnvironmentInfo>
{
    public MeiliEnvironment Value { get; }
        
    public string Text => Value.ToString().Capitalize();
        
    public MeiliEnvironment Id => Value;

    public MeiliEnvironmentInfo(MeiliEnvironment value)
    {
        Value = value;
    }
    
    public IEnumerator<MeiliEnvironmentInfo> GetEnumerator()
    {
        // This ignores the instance's own Value. Each pass yields a new wrapper for each enum
        // member in ascending numeric order, so Development comes before Production.
        foreach (MeiliEnvironment item in Enum.GetValues(typeof(MeiliEnvironment)))
        {
            yield return new MeiliEnvironmentInfo(item);
        }
    }
        
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
