/*
 * Keeps an observable list of sheet rows, each pairing a text with an element id, and answers
 * lookups in either direction by linear search. Lookups return the first matching row. A miss
 * yields the text "Error" or InvalidElementId rather than throwing.
 */
using Autodesk.Revit.DB;
using System.Collections.ObjectModel;

namespace LantaNix.Prefab;

public class SheetRow
{
    public string Text { get; set; }
    public ElementId Id { get; set; }
}

public class PrefabSheets
{
    public int Count
    {
        get
        {
            return Rows.Count;
        }
    }

    public ObservableCollection<SheetRow> Rows { get; set; }
        = new ObservableCollection<SheetRow>();

    /// <summary>
    /// Matches on Text only, using case-sensitive ordinal string equality.
    /// </summary>
    public bool ContainsKey(string assyName)
    {
        foreach (SheetRow sheet in this.Rows)
        {
            if (sheet.Text == assyName)
                return true;
        }
        return false;
    }

    public bool Contains(ElementId id)
    {
        foreach (SheetRow sheet in this.Rows)
        {
            if (sheet.Id == id)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Returns true if every record of the other PrefabSheets has a record
    /// with the same id and text in this PrefabSheets (order is not checked).
    /// </summary>
    public bool Contains(PrefabSheets sheets)
    {
        // An empty argument returns true. The inner loop keeps scanning after a match, which does
        // not change the result.
        foreach (SheetRow newSheet in sheets.Rows)
        {
            bool sheetMatch = false;
            foreach (SheetRow existingSheet in Rows)
            {
                if (existingSheet.Id == newSheet.Id
                    && existingSheet.Text == newSheet.Text)
                {
                    sheetMatch = true;
                }
            }
            if (!sheetMatch)
            {
                return false;
            }
        }

        return true;
    }

    public void Add(string name, ElementId id)
    {
        Rows.Add(new SheetRow { Text = name, Id = id});
    }

    public string GetText(ElementId id)
    {
        foreach (SheetRow sheet in Rows)
        {
            if (sheet.Id == id)
                return sheet.Text;
        }
        // Sentinel text for an id that is not in the list, so callers can't tell it apart from a
        // row whose text is literally Error.
        return "Error";
    }

    public ElementId GetId(string text)
    {
        foreach (SheetRow sheet in Rows)
        {
            if (sheet.Text == text)
                return sheet.Id;
        }
        return ElementId.InvalidElementId;
    }
}
