using System;
using System.Collections.Generic;

namespace VelraNo.Configuration.Metadata;

/// <summary>
/// PHP version metadata management
/// </summary>
public static class PhpVersions
{
    /// <summary>
    /// Get module directory prefix based on version number
    /// </summary>
    public static string GetModulePrefix(string version)
    {
        // Version.Parse needs at least major.minor, so "8" throws ArgumentException and null
        // throws ArgumentNullException. For example, "7.1" gets the second prefix, while "7.2" and
        // "8.0" get the first.
        var parts = Version.Parse(version);
        
        // PHP 7.2+ use one prefix, older versions use another
        if (parts.Major > 7 || (parts.Major == 7 && parts.Minor >= 2))
        {
            return daa.eqy.Px();
        }
        
        return daa.eqy.bJo();
    }

    /// <summary>
    /// Check if PHP version supports zend_extension
    /// </summary>
    public static bool SupportsZendExtension(string version)
    {
        // The version is ignored and never parsed, so even a malformed string returns true instead
        // of throwing.
        return true;
    }

    /// <summary>
    /// Get core extensions list (these extensions are usually built-in in PHP compilation)
    /// </summary>
    public static List<string> GetCoreExtensions(string version)
    {
        // A new list is built on each call, so callers may add to it freely.
        var coreExtensions = new List<string>
        {
            daa.eqy.biu(),
            daa.eqy.bJP(),
            daa.eqy.bJp()
        };
        
        // Add PHP 7.2+ specific extensions as core extensions
        var parts = Version.Parse(version);
        // Same 7.2 cut-off as GetModulePrefix. For example, "7.1" yields three entries and "7.2"
        // yields four.
        if (parts.Major > 7 || (parts.Major == 7 && parts.Minor >= 2))
        {
            coreExtensions.Add(daa.eqy.bJm());
        }
        
        return coreExtensions;
    }

    /// <summary>
    /// Get list of all supported PHP versions
    /// </summary>
    public static List<string> GetSupportedVersions()
    {
        return new List<string> 
        { 
            daa.eqy.aYW(), 
            daa.eqy.ayC(),
            daa.eqy.ayd(),
            daa.eqy.ayF(), 
            daa.eqy.ayg(), 
            daa.eqy.ayI(),
            daa.eqy.ayj(), 
            daa.eqy.ayL(), 
            daa.eqy.aym(),
            daa.eqy.ayO(), 
            daa.eqy.ayp(), 
            daa.eqy.ayR(),
            daa.eqy.ays(), 
            daa.eqy.ayU(), 
            daa.eqy.ayv(),
            daa.eqy.ayX()
        };
    }

    /// <summary>
    /// Check if PHP version is supported
    /// </summary>
    public static bool IsVersionSupported(string version)
    {
        // Exact, case-sensitive match that rebuilds the whole list on every call; null returns
        // false.
        return GetSupportedVersions().Contains(version);
    }
} 
