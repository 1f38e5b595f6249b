/*
 * Validates a named service, returning a bool plus a message through an out parameter.
 */
namespace VelraNo.Services.Diagnostics.Checks
{
    public interface IConfigValidator
    {
        bool Validate(string serviceName, out string message);
    }
}
