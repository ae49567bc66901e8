/*
 * Records an element that was not converted, keyed by its integer element id and its item kind,
 * with a name and status for display. Equals, the hash and both operators use only id and kind, so
 * two entries that differ only in Name or Status count as the same item.
 */
using Autodesk.Revit.DB;
using Newtonsoft.Json;

namespace LantaNix.PipeTypeChange.Data;

public class NonConvertedItemInfo
{
    public int Id { get; set; }


    /// <summary>
    /// Only Id is written to JSON; each read of ElId wraps it in a new ElementId.
    /// </summary>
    [JsonIgnore]
    public ElementId ElId { get => new ElementId(Id); }

    public NonCovertedItemType Type { get; set; }
    public string Name { get; set; }
    public string Status { get; set; }

    public NonConvertedItemInfo(NonCovertedItemType type, ElementId id, string name, string status)
    {
        Id = id.IntegerValue;
        Type = type;
        Name = name;
        Status = status;
    }

    public NonConvertedItemInfo(){}

    public override bool Equals(object obj)
    {
        return Equals(obj as NonConvertedItemInfo);
    }

    public bool Equals(NonConvertedItemInfo other)
    {
        return other != null &&
               other.ElId == ElId &&
               other.Type == Type;
    }

    public override int GetHashCode()
    {
        // For example, id 1000 with a kind whose value is 2 gives 1000 + 333 * 2 = 1666.
        return this.ElId.IntegerValue + 333 * (int)this.Type;
    }

    public static bool operator ==(NonConvertedItemInfo lhs, NonConvertedItemInfo rhs)
    {
        if (lhs is null)
        {
            if (rhs is null)
            {
                return true;
            }
            // Only the left side is null.
            return false;
        }
        // Equals handles case of null on right side.
        return lhs.Equals(rhs);
    }

    public static bool operator !=(NonConvertedItemInfo lhs, NonConvertedItemInfo rhs) => !(lhs == rhs);
}
