/*
 * The retrieval method a site's setting names, read with Enum.Parse.
 */
namespace BMS.Utils
{
    public enum DataRetrievalMethod
    {
        Mdws,
        Odbc
    }
}
