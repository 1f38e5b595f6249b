/*
 * Answers ICertFileProbe existence queries by delegating to File.Exists.
 */
using System.IO;

namespace VelraNo.Services.Diagnostics;

public sealed class CertFileProbe : ICertFileProbe
{
    public bool Exists(string path) => File.Exists(path);
}
