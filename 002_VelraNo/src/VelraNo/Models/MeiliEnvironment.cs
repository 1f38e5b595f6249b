/*
 * Byte-backed enum of two environments, where Development is 0 and Production is 1.
 */
namespace VelraNo.Models;

public enum MeiliEnvironment : byte
{
    Development,
    Production,
}
