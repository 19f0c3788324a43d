// Part of the System.Management.Automation stand-in (see PowerShell.cs): a runspace holds the variables and the
// location that each script run in it starts with.
using System.Collections.Generic;

namespace System.Management.Automation.Runspaces
{
    public static class RunspaceFactory
    {
        public static Runspace CreateRunspace() => new Runspace();
    }

    public sealed class Runspace : IDisposable
    {
        public Runspace() => SessionStateProxy = new SessionStateProxy(this);

        internal Dictionary<string, object> Variables { get; } = new Dictionary<string, object>();

        internal string Location { get; set; }

        public SessionStateProxy SessionStateProxy { get; }

        public void Open()
        {
        }

        public void Dispose()
        {
        }
    }

    public sealed class SessionStateProxy
    {
        private readonly Runspace runspace;

        internal SessionStateProxy(Runspace runspace)
        {
            this.runspace = runspace;
            Path = new PathIntrinsics(runspace);
        }

        public PathIntrinsics Path { get; }

        public void SetVariable(string name, object value) => runspace.Variables[name] = value;
    }

    public sealed class PathIntrinsics
    {
        private readonly Runspace runspace;

        internal PathIntrinsics(Runspace runspace) => this.runspace = runspace;

        /// <summary>Scripts run in this runspace start in the given folder.</summary>
        public void SetLocation(string path) => runspace.Location = System.IO.Path.GetFullPath(path);
    }
}
