/*
 * Declares validation for boot image operations, including making one image the default by id;
 * deletion is checked over a collection of ids rather than a single one.
 */
using System.Collections.Generic;
using Velvenor.NetCim6.Common.BootImageManagement;

namespace Velvenor.NetCim6.Core
{
    internal interface IBootImageValidation
    {
        void ValidateGetBootImage(int id);
        void ValidateAddBootImage(BootImageAttributes attributes);
        void ValidateSetBootImageAsDefault(int id);
        void ValidateUpdateBootImage(int id, BootImageAttributes attributes);
        void ValidateDeleteBootImage(IEnumerable<int> ids);
    }
}
