/*
 * Holds one reported item for a Revit element, serialized with Newtonsoft.Json by its numeric Id
 * while the Revit ElementId is rebuilt on demand. Two items count as equal, and hash alike, when
 * element and item type match, so Name, Status and flags don't affect set or dictionary lookups.
 */
using Autodesk.Revit.DB;
using Newtonsoft.Json;
using System;

namespace LantaNix.App.Data
{
    public class ErrorItemInfo
    {
        public long Id { get; set; }

        /// <summary>
        /// Excluded from JSON so only Id is written; each read builds a new ElementId from Id.
        /// </summary>
        [JsonIgnore]
        public Autodesk.Revit.DB.ElementId ElId => new(Id);

        public ErrorItemType Type { get; set; }

        public string Name { get; set; }

        public string Status { get; set; }

        public bool IsVerifiable { get; set; }

        public ErrorType ErrorType { get; set; }

        public ErrorItemInfo(ErrorItemType type, Autodesk.Revit.DB.ElementId id, string name, string status, bool isVerifiable = true, ErrorType errorType = ErrorType.Error)
        {
            Id = id.Value;
            Type = type;
            Name = name;
            Status = status;
            IsVerifiable = isVerifiable;
            ErrorType = errorType;
        }

        /// <summary>
        /// Lets Newtonsoft.Json construct an instance and fill the properties through their
        /// setters.
        /// </summary>
        public ErrorItemInfo()
        {
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ErrorItemInfo);
        }

        public bool Equals(ErrorItemInfo other)
        {
            // If parameter is null, return false.
            if (other is null)
            {
                return false;
            }

            // Optimization for a common success case.
            if (Object.ReferenceEquals(this, other))
            {
                return true;
            }

            // Return true if the fields match.
            return (other.ElId == ElId) && (other.Type == Type);
        }

        public override int GetHashCode()
        {
            // The long Id is cast down to int first; for example, Id 10 with a Type whose
            // underlying value is 2 gives 10 + 666 = 676.
            return (int)ElId.Value + 333 * (int)Type;
        }

        public static bool operator ==(ErrorItemInfo lhs, ErrorItemInfo rhs)
        {
            // Check for null on left side.
            if (lhs is null)
            {
                if (rhs is null)
                {
                    // null == null = true.
                    return true;
                }

                // Only the left side is null.
                return false;
            }
            // Equals handles case of null on right side.
            return lhs.Equals(rhs);
        }

        public static bool operator !=(ErrorItemInfo lhs, ErrorItemInfo rhs)
        {
            // Reuses == so the null handling stays in one place.
            return !(lhs == rhs);
        }
    }
}
