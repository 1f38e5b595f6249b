/*
 * Byte-backed log levels, from ERROR (0) to TRACE (4).
 */
namespace VelraNo.Models;

public enum MeiliLogLevel : byte
{
    ERROR,
    WARN,
    INFO,
    DEBUG,
    TRACE,
}
