using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.PackageManagement
{
    /// <summary>
    /// Datenstruktur eines Verzeichnisses
    /// </summary>
    [Serializable]
    [DataContract]
    public class ResourceInfo
    {
        /// <summary>
        /// Pfad
        /// </summary>
        [DataMember]
        public string Path { get; set; }

        /// <summary>
        /// Typ
        /// </summary>
        [DataMember]
        public ResourceType Type { get; set; }

        /// <summary>
        /// Dateigröße
        /// </summary>
        [DataMember]
        public long? Size { get; set; }

        /// <summary>
        /// Zeitpunkt der letzten Speicherung
        /// </summary>
        [DataMember]
        public System.DateTime? ModifiedTime { get; set; }

        /// <summary>
        /// Dateiname
        /// </summary>
        public string Name
        {
            // Derived from Path and not a DataMember, so it is recomputed on the receiving side
            // and never transmitted.
            get { return System.IO.Path.GetFileName(Path); }
        }

    }

    /// <summary>
    /// Datenstruktur: Datenpaketinhalt und dessen Objektgröße
    /// </summary>
    [DataContract]
    public class ResourceSummary
    {
        /// <summary>
        /// Verzeichnisinformationen
        /// </summary>
        [DataMember]
        public List<ResourceInfo> ResourceInfos { get; set; }
    }

    /// <summary>
    /// Implementierung des <code>IResourceReader</code>
    /// </summary>
    public class ResourceReader : IResourceReader
    {
        /// <summary>
        /// Durchsucht den angegebenen Verzeichnis rekursiv
        /// </summary>
        public IList<ResourceInfo> GetResources(string path)
        {
            DirectoryScanner ds = new DirectoryScanner();
            ds.Scan(path);
            // A trailing separator is ensured so the stripped paths come out relative without a
            // leading separator, e.g. "C:\pkg" + "\\" turns "C:\pkg\a\b.txt" into "a\b.txt".
            path = path.EndsWith(Path.DirectorySeparatorChar.ToString()) ? path : path + Path.DirectorySeparatorChar;
            // Replace removes every occurrence of the root prefix, not just a leading one. Union
            // removes duplicates by reference, and these are always distinct objects.
            return ds.Files.Select(file => new ResourceInfo
            {
                Path = file.FullName.Replace(path, string.Empty),
                Size = file.Length,
                ModifiedTime = file.LastWriteTimeUtc,
                Type = ResourceType.File
            }).Union(ds.Directories.Select(d =>
                new ResourceInfo
                {
                    Path = d.Replace(path, string.Empty),
                    Type = ResourceType.Directory
                })).ToList();
        }

        /// <summary>
        /// Hilfsklasse zum Entnehmen der Informationen aus dem Verzeichnis
        /// </summary>
        private class DirectoryScanner
        {
            /// <summary>
            /// Both sets are created up front so Scan can add to them while recursing.
            /// </summary>
            public DirectoryScanner()
            {
                // FileInfo has no value equality, so this set does not merge equal paths;
                // duplicates cannot arise anyway, since every file is visited once.
                this.Files = new HashSet<FileInfo>();
                this.Directories = new HashSet<string>();
            }

            public HashSet<FileInfo> Files { get; private set; }
            public HashSet<string> Directories { get; private set; }

            /// <summary>
            /// Scan-Funktion: durchläuft rekursiv den gegebenen 
            /// Verzeichnis und deren Unterverzeichnis
            /// </summary>
            /// <param name="dir">der durchzulaufende Verzeichnis</param>
            public void Scan(string dir)
            {
                // Files of a directory are collected before descending into its subdirectories.
                // Exceptions from inaccessible folders are not caught and abort the whole scan.
                foreach (var file in Directory.GetFiles(dir))
                    this.Files.Add(new FileInfo(file));
                foreach (var d in Directory.GetDirectories(dir))
                {
                    // Each subdirectory is recorded before recursing, so empty folders also appear
                    // in the result.
                    this.Directories.Add(d);
                    this.Scan(d);
                }
            }
        }
    }
}
