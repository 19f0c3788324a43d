/*
 * Base for core tests. Each instance gets its own TestDatabase, a config built from a Packages
 * folder inside the database folder, and a new ServerCore, and registers AdminSid as
 * administrator. The claims selector and log appender are set up once per process and reset by
 * each constructor. Dispose stops and disposes the core before the database.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Threading;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using Velvenor.NetCim6.Tests;
using Xunit;

namespace Velvenor.NetCim6.Core.Tests
{
    /// <summary>
    /// A fresh database and a ServerCore built behind the licence check with a licence the test
    /// makes. The caller is an administrator with access to all host groups unless a test changes it.
    /// </summary>
    public abstract class CoreTest : CoreRows, IDisposable
    {
        public const string AdminSid = "S-1-5-21-7-7-7-500";
        internal static ClaimsPrincipal Caller;
        internal readonly TestDatabase Db = new TestDatabase();
        internal readonly AppConfig Config;

        private static readonly MemoryAppender Appender = new MemoryAppender { Threshold = Level.Info };

        static CoreTest()
        {
            // ClaimsPrincipal.Current now returns the static Caller, so a test switches user by
            // reassigning it.
            ClaimsPrincipal.ClaimsPrincipalSelector = () => Caller;
            BasicConfigurator.Configure(Appender);
        }

        protected CoreTest()
        {
            Caller = Principal(AdminSid);
            Appender.Clear();
            Config = TestConfig(Directory.CreateDirectory(Path.Combine(Db.Folder, "Packages")).FullName);
            Core = new ServerCore(Config, License());
            Administrator(AdminSid);
        }

        internal static ClaimsPrincipal Principal(string sid) =>
            new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(ClaimTypes.Name, sid), new Claim(ClaimTypes.PrimarySid, sid) }, "test"));

        internal static bool Logged(string message) => Appender.GetEvents().Any(x => x.RenderedMessage == message);

        internal static void WaitFor(Func<bool> condition)
        {
            for (var i = 0; !condition(); i++)
            {
                // Polls every 100 ms and fails once i reaches 100, so a condition gets about ten
                // seconds.
                Assert.True(i < 100, "Timed out");
                Thread.Sleep(100);
            }
        }

        public void Dispose()
        {
            Core.Stop();
            Core.Dispose();
            Db.Dispose();
        }
    }
}
