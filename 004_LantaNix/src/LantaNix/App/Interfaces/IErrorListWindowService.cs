/*
 * A contract for showing one error list window for a document and a report. It can refresh the
 * window's items, close it, and tell whether it is open.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;
using LantaNix.App.Data;
using LantaNix.ErrorManagement;

namespace LantaNix.App.Interfaces
{
    public interface IErrorListWindowService
    {
        void ShowErrorListWindow(Document ActiveDoc, string windowName, JsonReportStorage storage, List<ErrorItemInfo> Warnings, InMemoryLog logger);
        void Close();
        void UpdateList(List<ErrorItemInfo> warnings);
        bool Shown { get; }
    }
}
