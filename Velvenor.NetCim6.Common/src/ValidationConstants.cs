/*
 * Internal length limits and regex patterns; because they are consts, they can be used as
 * attribute arguments.
 */
namespace Velvenor.NetCim6.Common
{
    static class ValidationConstants
    {
        public const int TextLength255 = 255;
        public const int TextLength4000 = 4000;
        /// <summary>
        /// Anchored only at the start: 7 and 120 match, while 0 and 05 do not.
        /// </summary>
        public const string RegexGreaterThanZero = @"^[1-9]\d*";
        /// <summary>
        /// Allows 2 to 15 word characters or hyphens, with no underscore and no hyphen at either
        /// end. PC-01 matches; -PC, PC_1 and a do not.
        /// </summary>
        public const string RegexValidHostName = @"^((?!-)(((?!_)\w|-){2,15})(?<!-))$";
    }
}
