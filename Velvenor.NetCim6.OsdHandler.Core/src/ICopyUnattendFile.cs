/*
 * Contract for copying an unattend XML file to an OS volume, given a host name and a
 * string-to-string variable map.
 */
using System.Collections.Generic;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    public interface ICopyUnattendFile
    {        
        void CopyUnattendFile(string unattendXmlFilePath, string hostName, IDictionary<string, string> variables, string osVolumeRootPath);
    }
}
