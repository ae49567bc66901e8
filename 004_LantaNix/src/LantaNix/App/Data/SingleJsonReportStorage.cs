/*
 * One named list of error items that stays free of duplicates and can be checked against the live
 * model. Items are made distinct by ErrorItemEqualityComparer after construction and again after
 * each join. Validate removes verifiable items whose element is missing, invalid, neither a family
 * instance nor a pipe, or no longer matches the stored name.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.DB.Plumbing;

namespace LantaNix.App.Data
{
    public class SingleJsonReportStorage
    {
        public string Name { get; set; }
        public List<ErrorItemInfo> ErrorItemInfos { get; set; } = new List<ErrorItemInfo>();
        private ErrorItemEqualityComparer eComparer = new ErrorItemEqualityComparer();

        public SingleJsonReportStorage(string name, List<ErrorItemInfo> errorItemInfos)
        {
            Name = name;
            ErrorItemInfos = errorItemInfos;

            // Pruning builds a new list, so later changes here do not reach the list the caller
            // passed in.
            PruneDuplicates();
        }

        public void Join(SingleJsonReportStorage reportStorage)
        {
           List<ErrorItemInfo> warnings = reportStorage.ErrorItemInfos;
           // The other report's items are appended and then pruned, so an item present in both
           // reports is kept once.
           ErrorItemInfos.AddRange(warnings);

            PruneDuplicates();
        }

        void PruneDuplicates()
        {
            ErrorItemInfos = ErrorItemInfos.Distinct(eComparer).ToList();
        }

        public void Validate(Document activeDoc)
        {
            Validate(activeDoc, ErrorItemInfos);
        }

        /// <summary>
        /// The parameter hides the property, so items are removed from the list that was passed in.
        /// </summary>
        public void Validate(Document activeDoc, List<ErrorItemInfo> ErrorItemInfos)
        {
            // The loop runs over a copy, which lets items be removed from the list during the
            // loop.
            foreach (var item in ErrorItemInfos.ToList())
            {
                try
                {
                    // Items that are not verifiable are always kept.
                    if (item.IsVerifiable)
                    {
                        Element el = activeDoc.GetElement(item.ElId);

                        // A missing element comes back as null, which is neither a FamilyInstance
                        // nor a Pipe. Such an item is removed before anything reads from it.
                        if (!(el is FamilyInstance || el is Pipe) || !el.IsValidObject)
                        {
                            ErrorItemInfos.Remove(item);
                            continue;
                        }
                        
                        if (el is FamilyInstance)
                        {
                            FamilyInstance fInstance = el as FamilyInstance;
                            // A family instance's item stays only while its Name still equals the
                            // instance's family name.
                            if (item.Name != fInstance.Symbol.FamilyName)
                            {
                                ErrorItemInfos.Remove(item);
                            }
                        }
                        else if(el is Pipe)
                        {
                            Pipe pipe = el as Pipe;
                            // A pipe's item stays only while its Name still equals the pipe's
                            // name.
                            if (item.Name != pipe.Name)
                            {
                                ErrorItemInfos.Remove(item);
                            }
                        }
                    }
                }
                catch (InvalidObjectException ex)
                {
                    // An element that becomes invalid while it is being read has its item removed.
                    ErrorItemInfos.Remove(item);
                }
                catch (InternalException ex)
                {
                    // ignore this issue
                }
            }
        }
    }
}
