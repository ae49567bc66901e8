/*
 * Splits a list of unconverted items into two observable collections for binding: one holds pipes
 * and the other holds every other kind. The constructor turns on each visibility flag when its
 * collection has entries, and nothing else here changes those flags. UpdateCollections brings both
 * collections in line with a new list by using the items' id-and-kind equality. IgnoreItem drops a
 * single entry.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ComponentModel;

using PipeInfo = LantaNix.PipeTypeChange.Data.NonConvertedItemInfo;


namespace LantaNix.PipeTypeChange.ViewModel;

public class ErrorWindowViewModel : INotifyPropertyChanged
{
    public ObservableCollection<PipeInfo> NonConvertedFamiliesInfos { get; set; }

    public ObservableCollection<PipeInfo> NonConvertedPipesInfos { get; set; }

    public string PipeInfoContents { get; set; } = "";

    private bool pipeInfoVisible = false;
    public bool PipeInfoVisible
    {
        get => pipeInfoVisible;
        set
        {
            // PropertyChanged is raised only when the value actually changes.
            if (pipeInfoVisible != value)
            {
                pipeInfoVisible = value;
                OnPropertyChanged();
            }
        }
    }

    private bool familyInfoVisible = false;
    public bool FamilyInfoVisible
    {
        get => familyInfoVisible;
        set
        {
            if (familyInfoVisible != value)
            {
                familyInfoVisible = value;
                OnPropertyChanged();
            }
        }
    }

    public ErrorWindowViewModel(List<PipeInfo> nonConvertedItemInfos)
    {
        // Any kind other than Pipe, including values added to the enum later, goes into the
        // families list.
        NonConvertedFamiliesInfos = new ObservableCollection<PipeInfo>
            (nonConvertedItemInfos.Where(x => x.Type != Data.NonCovertedItemType.Pipe));
        NonConvertedPipesInfos = new ObservableCollection<PipeInfo>
            (nonConvertedItemInfos.Where(x => x.Type == Data.NonCovertedItemType.Pipe));

        if (NonConvertedFamiliesInfos.Count > 0) FamilyInfoVisible = true;
        if (NonConvertedPipesInfos.Count > 0) PipeInfoVisible = true;
    }

    public void UpdateCollections(List<PipeInfo> nonConvertedItemInfos)
    {
        //Adding the missing ones
        foreach (var pipe in nonConvertedItemInfos.Except(NonConvertedPipesInfos).Except(NonConvertedFamiliesInfos).ToList())
        {
            // Except relies on the items' Equals and hash, so an existing entry whose Name or
            // Status has changed is kept as it is. Except also yields distinct items, so
            // duplicates in the incoming list are added only once.
            if (pipe.Type == LantaNix.PipeTypeChange.Data.NonCovertedItemType.Pipe) NonConvertedPipesInfos.Add(pipe);
            else NonConvertedFamiliesInfos.Add(pipe);
        }

        //Removing nonexistent ones
        foreach (var family in NonConvertedFamiliesInfos.Except(nonConvertedItemInfos).ToList())
        {
            // The ToList above takes a snapshot of the difference; enumerating the lazy Except
            // while removing from the collection would throw.
            NonConvertedFamiliesInfos.Remove(family);
        }
        foreach (var pipe in NonConvertedPipesInfos.Except(nonConvertedItemInfos).ToList())
        {
            NonConvertedPipesInfos.Remove(pipe);
        }
    }
    
    public void IgnoreItem(PipeInfo nonConvertedItemInfo)
    {
        if (nonConvertedItemInfo is not null)
        {
            // Remove matches by Equals, so any instance with the same id and kind removes the
            // stored entry.
            if (nonConvertedItemInfo.Type == LantaNix.PipeTypeChange.Data.NonCovertedItemType.Pipe) NonConvertedPipesInfos.Remove(nonConvertedItemInfo);
            else NonConvertedFamiliesInfos.Remove(nonConvertedItemInfo);
        }
    }

    private void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
    
    public event PropertyChangedEventHandler? PropertyChanged;
}
