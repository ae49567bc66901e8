/*
 * Treats pairs as unordered: (A,B) equals (B,A), and the XOR hash is symmetric, so both orders
 * hash alike.
 */
using Autodesk.Revit.DB;

namespace LantaNix.PipeTypeChange.Data;

internal class ConnectionPairComparer : IEqualityComparer<ConnectionPair>
{
    public bool Equals(ConnectionPair x, ConnectionPair y)
    {
        return (x.Id1 == y.Id1 && x.Id2 == y.Id2) || (x.Id1 == y.Id2 && x.Id2 == y.Id1);
    }

    public int GetHashCode(ConnectionPair obj)
    {
        return obj.Id1.GetHashCode() ^ obj.Id2.GetHashCode();
    }
}
