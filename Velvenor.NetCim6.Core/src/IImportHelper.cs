using System.IO;

namespace Velvenor.NetCim6.Core
{
    /// <summary>
    /// Defines the contract for a abstraction on top of changing frameworks.
    /// </summary>
    internal interface IImportHelper
    {
        /// <summary>
        /// Create a template for import and provide as a stream.
        /// </summary>
        /// <param name="templateInfo">Info for the template.</param>
        /// <returns>A stream.</returns>
        Stream CreateImportTemplate(ImportTemplateInfo templateInfo);
        /// <summary>
        /// Reads all of the contents of the first worksheet of excel seeet.
        /// </summary>
        /// <param name="stream">A stream of an excel workbook.</param>
        /// <returns>2-dimensional array</returns>
        string[,] ReadFirstWorksheet(Stream stream);
    }
}
