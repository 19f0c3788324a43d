/*
 * XML settings naming the database data source and database name.
 */
using System.Xml.Serialization;

namespace Velvenor.NetCim6.Setup.SetupConfiguration
{
    public class Database
    {
        [XmlElement]
        public string DataSource { get; set; }

        [XmlElement]
        public string DbName { get; set; }
    }

}
