/*
 * Returns the text of an enum value's DescriptionAttribute, or the value's name when its field has
 * no such attribute.
 */
using System;
using System.ComponentModel;

namespace VelraNo.Models;

public static class EnumExtensions
{
    public static string GetDescription(this Enum value)
    {
        var attributes = (DescriptionAttribute[])value.GetType()
            .GetField(value.ToString())
            .GetCustomAttributes(typeof(DescriptionAttribute), false);
            
        return attributes.Length > 0 ? attributes[0].Description : value.ToString();
    }
}
