/*
 * Maps a WebsiteType to an SVG icon resource path. Each of the four known types gets a file name
 * placed between a fixed prefix and suffix. Any other type, null or wrongly typed value returns
 * the default icon path, and unsupported types and non-null wrongly typed values are logged
 * through DebugLog first.
 */
using Avalonia.Data.Converters;
using VelraNo.Models;
using VelraNo.Utils;
using System;
using System.Globalization;

namespace VelraNo.Converters;

public class WebsiteTypeToIconConverter : IValueConverter
{
    const string DefaultIconPath = "avares://VelraNo/Assets/SvgIcons/velrano.svg";
    const string IconPath = "avares://VelraNo/Assets/SvgIcons/";

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Pass straightforward SVG icon resources, "velrano.svg" will be returned if the type is not supported.
        if (value is WebsiteType type)
        {
            string iconFilename;
            switch (type)
            {
                case WebsiteType.Php:
                    iconFilename = daa.eqy.nB();
                    break;
                case WebsiteType.Static:
                    iconFilename = daa.eqy.aXt();
                    break;
                case WebsiteType.Rproxy:
                    iconFilename = daa.eqy.aXU();
                    break;
                case WebsiteType.Redirect:
                    iconFilename = daa.eqy.aXu();
                    break;
                default:
                    DebugLog.Log($"{daa.eqy.bgi()}{type}{daa.eqy.bgJ()}");
                    // Unhandled enum values are logged with their name and return the full default
                    // path, skipping the prefix and suffix.
                    return DefaultIconPath;
            }

            // The path is built as prefix + file name + suffix, so changing one file name affects
            // only that type's icon.
            return daa.eqy.bgK() + iconFilename + daa.eqy.bga();
        }

        // Catch non-"WebsiteType"-typed argument
        if (value != null)
        {
            // Logs the runtime type name of an unexpected value. A null value is not logged and
            // simply gets the default path.
            DebugLog.Log(daa.eqy.bgk() + value.GetType().FullName + daa.eqy.bgL());
        }

        return DefaultIconPath;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
