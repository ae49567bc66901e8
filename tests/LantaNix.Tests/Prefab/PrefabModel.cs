/*
 * Builds the shared fixture for the prefab tests. The constructor sets the command context, then
 * creates all elements directly, outside any transaction, and keeps their ids. Transact wraps a
 * change in a committed transaction and returns its result. CreateAssembly uses Transact to group
 * every element. Sorted returns a SelectionInfo that has been initialised and has then had its
 * schedule created. AddTemplates adds the sheet families and a 3D view template on request.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using LantaNix.Prefab;
using LantaNix.Tests.Core;

namespace LantaNix.Tests.Prefab
{
    /// <summary>
    /// A saved project with two fittings of one type, three pipes (two of one length), a conduit
    /// and a duct, behind the licence gate.
    /// </summary>
    internal class PrefabModel
    {
        /// <summary>
        /// A non-empty PathName is what makes the project count as saved; PrefabTests blanks it to
        /// test the unsaved case.
        /// </summary>
        public Document Doc { get; } = new Document { PathName = "prefab.rvt" };
        public ExternalCommandData CommandData { get; }
        public List<ElementId> Fittings { get; } = new();
        public List<ElementId> Pipes { get; } = new();
        public ElementId Conduit { get; }
        public ElementId Duct { get; }
        /// <summary>
        /// All is rebuilt on each read, in the order fittings, pipes, conduit, duct.
        /// </summary>
        public List<ElementId> All => Fittings.Concat(Pipes).Append(Conduit).Append(Duct).ToList();

        public PrefabModel()
        {
            // The context is set before any element exists, and it is tied to this document.
            CommandData = TestModel.SetCommandContext(Doc);
            var level = new Level(Doc, 0);
            var pipeType = new PipeType(Doc, "PP");
            var elbow = new FamilySymbol(new Family(Doc, "Elbow", BuiltInCategory.OST_PipeFitting), "Elbow 110");
            Fittings.Add(new FamilyInstance(elbow, new XYZ(0, 0, 0)).Id);
            Fittings.Add(new FamilyInstance(elbow, new XYZ(5, 0, 0)).Id);
            // Lengths of 2, 1 and 2 ft give two pipes of equal length and one shorter pipe. All
            // three start at the origin.
            foreach (var length in new[] { 2.0, 1.0, 2.0 })
                Pipes.Add(Pipe.Create(Doc, ElementId.InvalidElementId, pipeType.Id, level.Id, XYZ.Zero, new XYZ(length, 0, 0)).Id);
            Conduit = Autodesk.Revit.DB.Electrical.Conduit.Create(Doc, new ConduitType(Doc, "EMT").Id, XYZ.Zero, new XYZ(0, 1, 0), level.Id).Id;
            Duct = Autodesk.Revit.DB.Mechanical.Duct.Create(Doc, ElementId.InvalidElementId, new DuctType(Doc, "Round").Id, level.Id, XYZ.Zero, new XYZ(0, 0, 1)).Id;
        }

        public T Transact<T>(Func<T> change)
        {
            using var tr = new Transaction(Doc, "test");
            tr.Start();
            var result = change();
            tr.Commit();
            return result;
        }

        /// <summary>
        /// The assembly takes every element, and OST_PipeFitting is passed as its naming category.
        /// </summary>
        public AssemblyInstance CreateAssembly() => Transact(() => AssemblyInstance.Create(Doc, All, new ElementId(BuiltInCategory.OST_PipeFitting)));

        public SelectionInfo Sorted(AssemblyInstance assembly = null)
        {
            // With an assembly, its member ids are used; without one, All is used.
            var selInfo = new SelectionInfo(assembly?.GetMemberIds().ToList() ?? All, assembly);
            selInfo.Initialize();
            // The schedule is created only after Initialize has run on the selection.
            selInfo.CreateSchedule();
            return selInfo;
        }

        /// <summary>
        /// The families and view template the prefab sheets use, as if installed earlier.
        /// </summary>
        public void AddTemplates()
        {
            // Of these four families, only the Multicategory one gets the type "Pipe tag"; the
            // other three get "Belvodor A3".
            foreach (var (name, category) in new[] { ("M_View Title_2025", BuiltInCategory.OST_Views), ("Multicategory_tag_Belvodor_2025", BuiltInCategory.OST_Views),
                ("Belvodor_metric_2025", BuiltInCategory.OST_TitleBlocks), ("Belvodor_Prefab_Tag_2025", BuiltInCategory.OST_Views) })
                new FamilySymbol(new Family(Doc, name, category), name.StartsWith("Multi") ? "Pipe tag" : "Belvodor A3");
            // This view template is the one the presets test later expects to find by the name
            // "Belvodor 3D".
            new View(Doc, ViewType.ThreeD, "Belvodor 3D") { IsTemplate = true };
        }

    }
}
