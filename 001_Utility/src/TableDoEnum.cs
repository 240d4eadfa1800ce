/*
 * Names table operations, Query through All, with fixed integer values 0 to 5.
 */
using System.Data.SqlClient;

namespace Utility
{
    public enum TableDoEnum
    {
        Query=0,
        Insert = 1,
        Update = 2,
        Delete = 3,
        Search = 4,
        All = 5
    }
}
