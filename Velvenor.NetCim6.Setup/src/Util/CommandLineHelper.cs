/*
 * Collects -name=value arguments from the bundle's command line into a dictionary, splitting the
 * line itself when running on Mono.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Velvenor.NetCim6.Setup.Util
{
    public class CommandLineHelper : ICommandLineHelper
    {
        Microsoft.Tools.WindowsInstallerXml.Bootstrapper.BootstrapperApplication bootstrapperApplication;

        public CommandLineHelper(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.BootstrapperApplication bootstrapperApplication)
        {
            this.bootstrapperApplication = bootstrapperApplication;
        }

        public IDictionary<string, string> GetConfigurationVariables()
        {
            IDictionary<string, string> variables = new Dictionary<string, string>();

            var command = this.bootstrapperApplication.Command;
            // GetCommandLineArgs calls shell32, which Mono lacks: there the command line is split
            // at spaces outside quotes, and the quotes are dropped.
            var args = Type.GetType("Mono.Runtime") != null
                ? Regex.Matches(command.CommandLine ?? string.Empty, "(?:\"[^\"]*\"|[^\\s\"])+").Cast<Match>().Select(x => x.Value.Replace("\"", string.Empty)).ToArray()
                : command.GetCommandLineArgs();
            foreach (var arg in args)
            {
                // Only arguments that start with a dash and contain '=' are kept. For
                // "-DIR=C:\a=b", the name is the text between the dash and the first '=', "DIR",
                // and the value is everything after it, "C:\a=b".
                if (arg.StartsWith("-") && arg.Contains("="))
                {
                    int index = arg.IndexOf('=');
                    string name = arg.Substring(1, index - 1);
                    string value = arg.Substring(name.Length + "-=".Length);

                    // Dictionary.Add throws ArgumentException when a name repeats, comparing names
                    // case-sensitively.
                    variables.Add(name, value);
                }
            }

            return variables;
        }
    }
}
