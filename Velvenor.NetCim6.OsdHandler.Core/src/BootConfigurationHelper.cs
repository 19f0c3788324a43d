/*
 * Reads and changes the Windows boot configuration by running bcdedit.exe and parsing its console
 * text. GetBootManagerEntries runs it and turns the listing into a map from entry identifier to
 * description; GetBootLoaderGuid searches that map by description, and GetCurrentBootLoaderName
 * searches it by the {current} identifier. SetTemporaryBootLoader runs bcdedit with /bootsequence
 * to set a one-time boot entry. A failed process call surfaces as InvalidOperationException, with
 * the cause as the inner exception.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    public class BootConfigurationHelper
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public static string GetBootLoaderGuid(string name)
        {
            // The verbose listing is used so the keys come back as full GUIDs rather than aliases;
            // the description match ignores case, and the first match wins.
            KeyValuePair<string,string> bootLoaderEntry = GetBootManagerEntries(true).Where(x => x.Value.Equals(name, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
            // When nothing matches, FirstOrDefault gives a default pair whose Key is null, and
            // this check turns that into a null result.
            if (!String.IsNullOrEmpty(bootLoaderEntry.Key))
            {
                return bootLoaderEntry.Key;
            }
            return null;
        }

        public static string GetCurrentBootLoaderName()
        {
            // Here the plain listing is needed, because it shows the running entry under the
            // {current} alias instead of its GUID.
            KeyValuePair<string,string> bootLoaderEntry = GetBootManagerEntries(false).Where(x => x.Key.Equals("{current}", StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
            if (!String.IsNullOrEmpty(bootLoaderEntry.Key))
            {
                return bootLoaderEntry.Value;
            }
            return null;
        }

        public static void SetTemporaryBootLoader(string bootLoaderGuid)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo("bcdedit.exe", String.Format("/bootsequence {0}", bootLoaderGuid));
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            startInfo.CreateNoWindow = true;
            
            var process = new Process();
            process.StartInfo = startInfo;
            
            try
            {
                process.Start();
                // If the process is still running after 60 seconds, reading ExitCode throws, and
                // the catch below wraps that the same way as a non-zero exit code.
                process.WaitForExit(60000);
                if(process.ExitCode != 0)
                {
                    throw new Exception(String.Format("Exit code {0}", process.ExitCode));
                }
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Failed to set temporary boot loader.", ex);
            }
        }

        private static IDictionary<string, string> GetBootManagerEntries(bool verbose)
        {
            IDictionary<string,string> bootManagerentries = new Dictionary<string, string>();
            string arguments = verbose ? "/v" : null;
            var encoding = Encoding.GetEncoding(850); // CP-850

            ProcessStartInfo startInfo = new ProcessStartInfo("bcdedit.exe", arguments);
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            startInfo.CreateNoWindow = true;
            startInfo.RedirectStandardError = true;
            startInfo.RedirectStandardOutput = true;
            startInfo.UseShellExecute = false;
            startInfo.StandardOutputEncoding = encoding;            
            
            var process = new Process();
            process.StartInfo = startInfo;
            
            try
            {
                process.Start();
                // Read output stream
                string outputString = process.StandardOutput.ReadToEnd();
                // Waiting only after ReadToEnd keeps a full redirected output pipe from blocking
                // bcdedit while this thread waits for it to exit.
                process.WaitForExit(60000);
                
                if (process.ExitCode == 0)
                {
                    // Convert string to bytes using original encoding (CP-850)
                    byte[] originalEncodedOutput = encoding.GetBytes(outputString);
                    // Read bytes as UTF-8
                    string utf8String = Encoding.UTF8.GetString(Encoding.Convert(encoding, Encoding.UTF8, originalEncodedOutput));
                    Log.DebugFormat("Console output: {0}", utf8String);
                    
                    // After a line ending in dashes, the pattern skips one line, captures the
                    // first brace-delimited token as ID, then lazily skips to the next description
                    // label and captures the rest of that line without its line break.
                    string commandOutputPattern = @"(?:---\r\n.*\s*)(?<ID>{.*})(?:.|\r\n)*?(?:description\s*)(?<Description>.*[^\r\n])";
                    // Match element ID and description.
                    foreach(Match match in Regex.Matches(utf8String, commandOutputPattern))
                    {
                      string bootManagerID = match.Groups["ID"].Value;
                      string bootManagerEntry = match.Groups["Description"].Value;
                        // Add found value to generic output
                      Log.DebugFormat("Regex match, ID: {0}, Description: {1}", bootManagerID, bootManagerEntry);
                      // A repeated ID makes Add throw, which ends the whole call with
                      // InvalidOperationException.
                      bootManagerentries.Add(bootManagerID, bootManagerEntry);
                    }
                }
                else
                {
                    throw new Exception(String.Format("Exit code {0}", process.ExitCode));
                }
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Failed to get boot manager entries.", ex);
            }
            return bootManagerentries;
        }
    }
}
