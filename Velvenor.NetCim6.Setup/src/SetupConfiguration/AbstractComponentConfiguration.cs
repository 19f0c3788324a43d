/*
 * Base class that gives a component section its desired state, written as an XML attribute.
 */
using System.Xml.Serialization;

namespace Velvenor.NetCim6.Setup.SetupConfiguration
{
    public abstract class AbstractComponentConfiguration
	{
		[XmlAttribute]
		public DesiredComponentState DesiredComponentState { get; set; }
	}
}
