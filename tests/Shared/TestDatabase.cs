using System;
using System.Data.Entity.Core.EntityClient;
using System.IO;
using Velvenor.NetCim6.Entities;

namespace Velvenor.NetCim6.Tests
{
    /// <summary>
    /// A fresh NetCim database for one test, made from the shipped script in a new folder that
    /// |DataDirectory| of the connection string NetCimEntities (App.config) then names. The folder
    /// is set for the whole AppDomain, so xunit.runner.json runs the tests one after another.
    /// </summary>
    public sealed class TestDatabase : IDisposable
    {
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "NetCimTests", Guid.NewGuid().ToString("N"));

        public TestDatabase()
        {
            Directory.CreateDirectory(Folder);
            AppDomain.CurrentDomain.SetData("DataDirectory", Folder);
            using (var reader = new StreamReader(typeof(NetCimEntities).Assembly.GetManifestResourceStream("NetCimDatabase.sql")))
            using (var connection = new EntityConnection("name=NetCimEntities").StoreConnection)
            using (var command = connection.CreateCommand())
            {
                connection.Open();
                command.CommandText = reader.ReadToEnd();
                command.ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }
}
