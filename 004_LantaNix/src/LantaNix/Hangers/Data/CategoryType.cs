/*
 * A checkable, named entry with a numeric id, used for both attachable categories and levels; only
 * IsChecked raises a change notification, and the copy constructor duplicates the name, id and
 * checked state.
 */
using LantaNix.Utilities.GUI;

namespace LantaNix.Hangers.Data;

internal class CategoryType(string name = "") : NotifyPropertyChangeBase
{
    public long Id { get; set; }
    public bool IsChecked { get => isChecked; set { isChecked = value; OnPropertyChanged(); } }
    public string Name { get; set; } = name;

    private bool isChecked = false;

    public CategoryType() : this("")
    {
    }

    public CategoryType(string name, long id, bool isChecked) : this(name)
    {
        Id = id;
        IsChecked = isChecked;
    }

    public CategoryType(CategoryType type) : this(type.Name, type.Id, type.IsChecked)
    {
    }
}
