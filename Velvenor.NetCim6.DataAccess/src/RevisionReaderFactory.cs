/*
 * Hands out a new revision reader on each call.
 */
namespace Velvenor.NetCim6.DataAccess
{
    public class RevisionReaderFactory
    {
        public static IRevisionReader CreateRevisionReader()
        {
            return new RevisionReader();
        }
    }
}
