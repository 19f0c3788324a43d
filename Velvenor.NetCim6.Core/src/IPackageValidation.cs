/*
 * Declares validation for package get and batch delete; package ids are strings.
 */
using System.Collections.Generic;

namespace Velvenor.NetCim6.Core
{
    internal interface IPackageValidation
    {
        void ValidateGetPackage(string id);
        void ValidateDeletePackages(IEnumerable<string> ids);
    }
}
