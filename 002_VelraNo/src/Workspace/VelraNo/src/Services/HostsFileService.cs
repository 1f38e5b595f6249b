/*
 * Keeps a block of custom lines, framed by two marker lines, inside the system hosts file.
 * UpdateAsync resolves the path through GetHostsPath and reads the whole file. It then swaps the
 * lines between the first start and end markers for the caller's text, or appends a new block, and
 * writes the file back. Finally it re-reads the file through VerifyHostsFileAsync to confirm the
 * block. ReadCustomLines uses the same path and marker search to return the current block.
 * Failures in UpdateAsync are logged through DebugLog, and write and verification failures are
 * also shown through GlobalMessageService.
 */
using System;
using System.Collections.Generic;
using System.Linq;       // For Linq operations (FindIndex, Any, LastOrDefault, Where)
using System.IO;         // For File, IOException
using System.Text;       // For StringBuilder, Encoding
using System.Threading.Tasks; // For async methods
using System.Runtime.InteropServices; // Required for RuntimeInformation
using VelraNo.Utils;           // For DebugLog

namespace VelraNo.Services
{
    internal class HostsFileService
    {
        // --- Constants for Markers ---
        private const string StartMarker = "# === BEGIN Custom VelraNo Hosts ===";
        private const string EndMarker = "# === END Custom VelraNo Hosts ===";

        // --- Platform-Specific Logic ---
        private static string GetHostsPath()
        {
              // 设置：VELRANO_HOSTS_FILE 指向另一个 hosts 文件（测试用临时副本）
              var hostsFile = Environment.GetEnvironmentVariable("VELRANO_HOSTS_FILE");
              // A non-empty VELRANO_HOSTS_FILE overrides the platform default on every OS; an
              // empty value counts as unset.
              if (!string.IsNullOrEmpty(hostsFile)) return hostsFile;
              // macOS and Linux share one fixed path; every other platform, Windows included, gets
              // a path built under the system folder from three parts.
              if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX) || RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
              {
                  return daa.eqy.ajV();
              }
              return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), daa.eqy.ajv(), daa.eqy.ajW(), daa.eqy.ajw());
        }

        // --- Public API ---
        public static async Task UpdateAsync(StringBuilder stringBuilder)
        {
            string hostsFilePath;
            try
            {
                hostsFilePath = GetHostsPath();
            }
            catch (PlatformNotSupportedException ex)
            {
                DebugLog.Log(ex.Message, daa.eqy.BNj(), daa.eqy.Cyd());
                return;
            }

            // A missing file is not created; the update just logs and stops.
            if (!File.Exists(hostsFilePath))
            {
                DebugLog.Log(daa.eqy.CyE() + hostsFilePath + daa.eqy.aFB(), daa.eqy.BNj(), daa.eqy.Cyd());
                return;
            }

            List<string> currentLines;
            try
            {
                // The file is loaded into a mutable list so the block can be removed and
                // reinserted in place. UTF-8 without a BOM is used for reading and writing, so the
                // rewrite adds no BOM.
                currentLines = (await File.ReadAllLinesAsync(hostsFilePath, new UTF8Encoding(false))).ToList();
            }
            catch (Exception ex)
            {
                 DebugLog.Log(daa.eqy.Cye() + hostsFilePath + daa.eqy.ald() + ex.Message, daa.eqy.BNj(), daa.eqy.Cyd());
                 return;
            }

            // StringSplitOptions.None keeps empty pieces, so an empty builder yields one empty
            // string and the block still gets a blank line between its markers.
            string[] newCustomLines = stringBuilder.ToString().Split(new[] { daa.eqy.aTI(), daa.eqy.CRv(), daa.eqy.aGS() }, StringSplitOptions.None);

            // Always ensure the block is cleanly updated
            // Even if we are removing all entries (newCustomLines is empty), maintain the block structure
            // so the next update knows where to find the markers to modify.

            List<string> linesList = new List<string> { daa.eqy.Cyc() };
            // The framing line from Cyc() comes first and the one from CyD() last; the searches
            // below and in the other methods look for exactly these.
            linesList.AddRange(newCustomLines);
            linesList.Add(daa.eqy.CyD());

            // Only the first match of each marker counts, and lines are trimmed, so surrounding
            // whitespace on a marker line is tolerated.
            int startIndex = currentLines.FindIndex(line => line.Trim() == daa.eqy.Cyc());
            int endIndex = currentLines.FindIndex(line => line.Trim() == daa.eqy.CyD());

            if (startIndex != -1 && endIndex != -1 && endIndex > startIndex)
            {
                // Replace existing block
                currentLines.RemoveRange(startIndex, endIndex - startIndex + 1);
                // Both markers are removed with the old content and reinserted as part of
                // linesList. For example, start 3 and end 6 remove 6 - 3 + 1 = 4 lines and insert
                // the new block at index 3.
                currentLines.InsertRange(startIndex, linesList);
            }
            else
            {
                // Ensure blank line separation if file exists and isn't empty
                if (currentLines.Any() && !string.IsNullOrWhiteSpace(currentLines.LastOrDefault()))
                {
                    // This branch also runs when only one marker exists or the end marker precedes
                    // the start. In those cases the stray marker lines stay and a new block is
                    // appended. An empty file or one ending in a blank line gets no extra
                    // separator.
                    currentLines.Add(string.Empty); // Add newline
                }
                currentLines.AddRange(linesList); // Add new entries
            }

            try
            {
                 // The entire file is rewritten from currentLines, not just the block.
                 await File.WriteAllLinesAsync(hostsFilePath, currentLines, new UTF8Encoding(false));
                 DebugLog.Log(daa.eqy.CyF() + hostsFilePath + daa.eqy.Cyf(), daa.eqy.BNj(), daa.eqy.Cyd());

                 // Verification
                 bool verified = await VerifyHostsFileAsync(hostsFilePath, newCustomLines);
                 // Verification checks the caller's lines, not the marker framing, against what is
                 // now between the markers.
                 if (!verified)
                 {
                     string msg = daa.eqy.CyG();
                     DebugLog.Log(daa.eqy.Cyg() + hostsFilePath + daa.eqy.aFB(), daa.eqy.BNj(), daa.eqy.Cyd());
                     await GlobalMessageService.ShowAsync(msg, TimeSpan.FromSeconds(10));
                 }
            }
            catch (UnauthorizedAccessException)
            {
                // Access denial is caught before IOException so it gets its own user message and
                // platform-specific log hints.
                DebugLog.Log(daa.eqy.CyH() + hostsFilePath + daa.eqy.alK(), daa.eqy.BNj(), daa.eqy.Cyd());
                await GlobalMessageService.ShowAsync(daa.eqy.Cyh(), TimeSpan.FromSeconds(10));

                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    DebugLog.Log(daa.eqy.CyI(), daa.eqy.BNj(), daa.eqy.Cyd());
                    DebugLog.Log(daa.eqy.Cyi(), daa.eqy.BNj(), daa.eqy.Cyd());
                }
                else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX) || RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                {
                    DebugLog.Log(daa.eqy.CyJ(), daa.eqy.BNj(), daa.eqy.Cyd());
                    DebugLog.Log(daa.eqy.Cyj(), daa.eqy.BNj(), daa.eqy.Cyd());
                    DebugLog.Log(daa.eqy.CyK(), daa.eqy.BNj(), daa.eqy.Cyd());
                }
                else
                {
                    DebugLog.Log(daa.eqy.Cyk(), daa.eqy.BNj(), daa.eqy.Cyd());
                }
            }
            catch (IOException ex)
            {
                 DebugLog.Log(daa.eqy.CyL() + hostsFilePath + daa.eqy.ald() + ex.Message, daa.eqy.BNj(), daa.eqy.Cyd());
                 await GlobalMessageService.ShowAsync(daa.eqy.Cyl(), TimeSpan.FromSeconds(10));
            }
            catch (Exception ex)
            {
                DebugLog.Log(daa.eqy.CyM() + hostsFilePath + daa.eqy.ald() + ex.Message, daa.eqy.BNj(), daa.eqy.Cyd());
                await GlobalMessageService.ShowAsync(daa.eqy.Cym(), TimeSpan.FromSeconds(10));
            }
        }

        // Lines of VelraNo's block (between the markers); none when the file or the block is missing
        public static List<string> ReadCustomLines()
        {
            // Unlike UpdateAsync, this synchronous read catches nothing, so path or I/O exceptions
            // reach the caller.
            var path = GetHostsPath();
            var lines = File.Exists(path) ? File.ReadAllLines(path, new UTF8Encoding(false)) : Array.Empty<string>();
            int startIndex = Array.FindIndex(lines, line => line.Trim() == daa.eqy.Cyc());
            int endIndex = Array.FindIndex(lines, line => line.Trim() == daa.eqy.CyD());
            return startIndex == -1 || endIndex <= startIndex ? new List<string>() : lines[(startIndex + 1)..endIndex].ToList();
        }

        private static async Task<bool> VerifyHostsFileAsync(string filePath, string[] expectedLines)
        {
             try
            {
                // The file is re-read after a short pause rather than trusting the list just
                // written.
                await Task.Delay(100); // Small delay for flush
                
                if (!File.Exists(filePath))
                {
                    DebugLog.Log(daa.eqy.CyN() + filePath + daa.eqy.aFB(), daa.eqy.Cyn(), daa.eqy.Cyd());
                    return false;
                }

                string[] actualLines = await File.ReadAllLinesAsync(filePath, new UTF8Encoding(false));
                
                int startIndex = Array.FindIndex(actualLines, line => line.Trim() == daa.eqy.Cyc());
                int endIndex = Array.FindIndex(actualLines, line => line.Trim() == daa.eqy.CyD());

                if (startIndex == -1 || endIndex == -1)
                {
                     DebugLog.Log(daa.eqy.CyO(), daa.eqy.Cyn(), daa.eqy.Cyd());
                     return false;
                }
                
                // An end marker before the start marker cannot frame a block and is reported with
                // both indexes.
                if (endIndex <= startIndex)
                {
                     DebugLog.Log(daa.eqy.Cyo() + startIndex + daa.eqy.CyP() + endIndex + daa.eqy.aeF(), daa.eqy.Cyn(), daa.eqy.Cyd());
                     return false;
                }

                List<string> actualContentLines = new List<string>();
                for (int i = startIndex + 1; i < endIndex; i++)
                {
                    actualContentLines.Add(actualLines[i]);
                }

                // Filter empty lines for comparison
                var cleanExpected = expectedLines.Where(l => !string.IsNullOrWhiteSpace(l)).ToList();
                // Blank and whitespace-only lines are dropped from both sides before comparing.
                // For example, expected ["", "a b"] matches a block holding just "a b".
                var cleanActual = actualContentLines.Where(l => !string.IsNullOrWhiteSpace(l)).ToList();

                if (cleanExpected.Count != cleanActual.Count)
                {
                    DebugLog.Log(daa.eqy.Cyp() + cleanExpected.Count + daa.eqy.CyQ() + cleanActual.Count + daa.eqy.aeF(), daa.eqy.Cyn(), daa.eqy.Cyd());
                    return false;
                }

                for (int i = 0; i < cleanExpected.Count; i++)
                {
                    // Entries are compared in order, trimmed and case-insensitively. The first
                    // mismatch logs its index with both values and fails the check.
                    if (!cleanExpected[i].Trim().Equals(cleanActual[i].Trim(), StringComparison.OrdinalIgnoreCase))
                    {
                         DebugLog.Log(daa.eqy.Cyq() + i, daa.eqy.Cyn(), daa.eqy.Cyd());
                         DebugLog.Log(daa.eqy.CyR() + cleanExpected[i].Trim() + daa.eqy.aFB(), daa.eqy.Cyn(), daa.eqy.Cyd());
                         DebugLog.Log(daa.eqy.Cyr() + cleanActual[i].Trim() + daa.eqy.aFB(), daa.eqy.Cyn(), daa.eqy.Cyd());
                         return false;
                    }
                }

                return true; // match
            }
            catch (Exception ex)
            {
                // Any exception during verification counts as a failed check rather than
                // propagating to UpdateAsync.
                DebugLog.Log(daa.eqy.CyS() + ex.Message, daa.eqy.Cyn(), daa.eqy.Cyd());
                return false;
            }
        }
    }
}
