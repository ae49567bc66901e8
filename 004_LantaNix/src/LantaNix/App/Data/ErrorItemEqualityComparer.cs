/*
 * Treats two ErrorItemInfo values as equal when Id, Name, Status and ErrorType all match.
 * SingleJsonReportStorage uses it to drop duplicate items from its lists.
 */
using System;
using System.Collections.Generic;

namespace LantaNix.App.Data
{
    class ErrorItemEqualityComparer : IEqualityComparer<ErrorItemInfo>
    {
        public bool Equals(ErrorItemInfo b1, ErrorItemInfo b2)
        {
            // The same instance, including two nulls, counts as equal before any field is
            // compared.
            if (object.ReferenceEquals(b1, b2))
            {
                return true;
            }
            else if (b2 is null || b1 is null)
            {
                return false;
            }
            else
            {
                if (b1.Id.Equals(b2.Id))
                {
                    if (b1.Name.Equals(b2.Name))
                    {
                        if (b1.Status.Equals(b2.Status))
                        {
                            if (b1.ErrorType.Equals(b2.ErrorType))
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        public int GetHashCode(ErrorItemInfo obj)
        {
            // Equal items always give equal hashes. ErrorType.Warning casts to 0, so every warning
            // hashes to 0 and is told apart only by Equals.
            return (int)obj.Id * obj.Name.GetHashCode() * obj.Status.GetHashCode() * (int)obj.ErrorType;
        }
    }
}
