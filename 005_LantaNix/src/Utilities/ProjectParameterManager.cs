/*
 * Keeps a project's parameter bindings in step with a list of shared parameter definitions. The
 * constructor reads every entry of the document's parameter binding map into ExistingProjParams
 * once. It then tries to fill each entry's GUID from a parameter found on a real element, because
 * entries built from the map carry no GUID until then. SetUpParameters and SetUpParameter handle
 * each definition in one of three ways: they insert it when no existing entry has its GUID, leave
 * it alone when its categories, binding kind and group already match, and otherwise re-bind it to
 * the union of old and new categories. The work runs inside the caller's transaction when the
 * document is modifiable, and inside a transaction of its own otherwise.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LantaNix.Utilities
{
    public class ProjectParameterManager
    {
        /// <summary>
        /// Optional sink for progress messages; every call goes through ?.Invoke, so passing null
        /// turns logging off.
        /// </summary>
        private Action<string> LogAction;

        public Document Doc { get; private set; }
        public IList<SingleProjectParameterInfo> NeededProjectParams { get; set; }
        /// <summary>
        /// Snapshot filled only during construction; later inserts and re-inserts made by this
        /// class are not added to it, so every check compares against the bindings as they were
        /// when the manager was created.
        /// </summary>
        public IList<SingleProjectParameterInfo> ExistingProjParams { get; private set; } = new List<SingleProjectParameterInfo>();

        public ProjectParameterManager(Document doc, IList<SingleProjectParameterInfo> neededParameters, Action<string> logAction)
        {
            Doc = doc;
            NeededProjectParams = neededParameters;
            LogAction = logAction;
            // Doc and LogAction must be assigned first, because reading the existing parameters
            // uses both.
            ReadExistingParameters();
        }

        /// <summary>
        /// Processes every item even after a failure; the result is false if any item failed, and
        /// paramsChanged counts each item that returned true, including ones that already matched.
        /// Example: three items with the second failing give false and paramsChanged = 2.
        /// </summary>
        public bool SetUpParameters(IList<SingleProjectParameterInfo> parameters, out int paramsChanged)
        {
            paramsChanged = 0;
            bool result = true;

            foreach (var parInfo in parameters)
            {
                if (!SetUpParameter(parInfo.ExtDef, parInfo.Categories, parInfo.Group, parInfo.BoundToInstance))
                    result = false;
                else
                    paramsChanged++;
            }

            return result;
        }

        /// <summary>
        /// The definition must be an ExternalDefinition, because the GUID used to find an existing
        /// binding is taken from it.
        /// </summary>
        public bool SetUpParameter(ExternalDefinition eDef, CategorySet catset, ForgeTypeId bpGroup, bool instanceBinding)
        {
            var projectParameterInfo = new SingleProjectParameterInfo(eDef, catset, bpGroup, instanceBinding);
            return SetUpParameter(projectParameterInfo);
        }

        public bool SetUpParameter(SingleProjectParameterInfo parInfo)
        {
            // A modifiable document means a transaction is already open, so the change joins it
            // and the caller decides whether to commit or roll back.
            if (Doc.IsModifiable)
            {
                return TrySetUpParameter(parInfo);
            }

            bool result = false;
            using (var t = new Transaction(Doc, "setting up " + parInfo.Name))
            {
                t.Start();
                bool success = TrySetUpParameter(parInfo);
                result = success;

                // Rolling back on failure keeps a half-applied binding change out of the model.
                if (success)
                    t.Commit();
                else
                    t.RollBack();
            }

            return result;
        }

        private bool TrySetUpParameter(SingleProjectParameterInfo parInfo)
        {
            LogAction?.Invoke("setting up " + parInfo.Name + " parameter");

            // This binding serves the insert path; the re-bind path below builds a fresh one from
            // merged categories.
            Binding newBinding = CreateBinding(parInfo.BoundToInstance, parInfo.Categories);

            BindingMap bindingMap = Doc.ParameterBindings;

            // Existence is decided by GUID, which an existing entry only has if FindGuid read it
            // from a shared parameter on some element.
            if (!ProjectParameterExist(parInfo.GUID))
            {
                return bindingMap.Insert(parInfo.ExtDef, newBinding, parInfo.Group);
            }
            else
            {
                if (!ExistingProjParameterEquals(parInfo))
                {
                    var existingParameter = ExistingProjParams.Where(x => x.GUID == parInfo.GUID).First();
                    // Merging keeps categories the parameter is already bound to: existing {Walls}
                    // plus requested {Doors} re-binds to {Walls, Doors}, with binding kind and
                    // group taken from the request.
                    var newCategorySet = JoinCategories(parInfo.Categories, existingParameter.Categories);
                    newBinding = CreateBinding(parInfo.BoundToInstance, newCategorySet);

                    return bindingMap.ReInsert(parInfo.ExtDef, newBinding, parInfo.Group);
                }
                else
                    return true;
            }
        }

        /// <summary>
        /// Compares the two sets by category Id, ignoring order: {Walls, Doors} against {Doors,
        /// Walls} is true.
        /// </summary>
        public bool BindingCategoriesEqual(CategorySet cs1, CategorySet cs2)
        {
            var intList1 = cs1.Cast<Category>().Select(x => x.Id).ToList();
            var intList2 = cs2.Cast<Category>().Select(x => x.Id).ToList();

            // Both checks are needed: the containment test alone would accept {Walls} against
            // {Walls, Doors}, and the count check rejects it.
            return intList1.All(intList2.Contains) && intList1.Count == intList2.Count;
        }

        #region помощники
        /// <summary>
        /// True when any cached entry carries this GUID.
        /// </summary>
        public bool ProjectParameterExist(Guid guid)
        {
            return ExistingProjParams
                        .Where(x => x.GUID != null)
                        .Where(x => x.GUID == guid).Count() > 0;
        }

        /// <summary>
        /// Matches names with ordinal, case-sensitive string equality.
        /// </summary>
        public bool ProjectParameterExist(string name)
        {
            return ExistingProjParams
                        .Where(x => x.Name == name).Count() > 0;
        }

        /// <summary>
        /// Throws when no cached entry has the sample's GUID, so callers check
        /// ProjectParameterExist first, as TrySetUpParameter does. It returns true only when
        /// categories, instance/type binding and group all match.
        /// </summary>
        public bool ExistingProjParameterEquals(SingleProjectParameterInfo sampleParameter)
        {
            if (!ProjectParameterExist(sampleParameter.GUID))
                throw new NullReferenceException("There is no such project parameter in the current project");

            var checkedParameter = ExistingProjParams
                                        .Where(x => x.GUID == sampleParameter.GUID)
                                        .First();

            return BindingCategoriesEqual(sampleParameter.Categories, checkedParameter.Categories) &&
                        sampleParameter.BoundToInstance == checkedParameter.BoundToInstance &&
                        sampleParameter.Group == checkedParameter.Group;
        }

        #region read existing parameters

        private void ReadExistingParameters()
        {
            LogAction?.Invoke("Reading existing project parameters info");
            //reading parameters
            var mapIter = ((DefinitionBindingMap)Doc.ParameterBindings).ForwardIterator();
            // Reset puts the iterator before the first entry, so each MoveNext lands on a valid
            // pair.
            mapIter.Reset();

            while (mapIter.MoveNext())
            {
                // The binding is cast with as, so a binding that is not an ElementBinding arrives
                // as null.
                var binding = mapIter.Current as ElementBinding;
                var def = mapIter.Key;
                // Entries without a definition key are skipped and never reach the cache.
                if (def != null)
                    ExistingProjParams.Add(new SingleProjectParameterInfo(def, binding));
            }

            // GUID lookup runs only after the whole list is built, because it walks every cached
            // entry.
            SeekExistingParameters();
        }

        private void SeekExistingParameters()
        {
            //ищем гуиды параметров проекта
            foreach (var pinfo in ExistingProjParams)
            {
                FindGuid(pinfo);
            }
        }

        /// <summary>
        /// A GUID can be read only from a Parameter on a real element, so the first instance of each
        /// bound category, or its type, is tried; parameters on categories with no instances keep an
        /// empty GUID.
        /// </summary>
        private void FindGuid(SingleProjectParameterInfo pinfo)
        {
            foreach (Category cat in pinfo.Categories)
            {
                // Treats the category Id as a BuiltInCategory and takes the first non-type element
                // of that category, if any.
                var element = new FilteredElementCollector(Doc)
                    .OfCategory((BuiltInCategory)cat.Id.IntegerValue)
                    .WhereElementIsNotElementType()
                    .FirstOrDefault();

                if (element != null)
                {
                    var p = FindParameter(element, pinfo.Def);
                    if (p != null)
                    {
                        pinfo.FillGuid(p);
                        // The first parameter found settles the GUID, so the remaining categories
                        // are not searched.
                        return;
                    }
                }
            }
        }

        private Parameter FindParameter(Element el, Definition def)
        {
            if (el == null)
                return null;

            // Looks on the element itself first, then on its type element, since type-bound
            // parameters live on the type.
            Parameter result = el.get_Parameter(def);

            if (result == null)
            {
                var type = Doc.GetElement(el.GetTypeId());
                result = type?.get_Parameter(def);
            }

            return result;
        }

        private void SlowReadProjParamGuids()
        {
            var selectedElement = new FilteredElementCollector(Doc)
                .OfCategory(BuiltInCategory.OST_ProjectInformation)
                .FirstElement();
            var elementType = new FilteredElementCollector(Doc)
                .OfCategory(BuiltInCategory.OST_Walls)
                .WhereElementIsElementType()
                .FirstElement();
            CategorySet cats = null;
            Parameter parameter = null;
            using (Transaction t = new Transaction(Doc, "reading project parameter guids"))
            {
                foreach (var projParInfo in ExistingProjParams)
                {
                    cats = projParInfo.Categories;

                    if (!cats.Contains(selectedElement.Category))
                    {
                        t.Start();
                        if (AddProjectParameterBinding(projParInfo, selectedElement.Category))
                        {
                            parameter = selectedElement.get_Parameter(projParInfo.Def);
                            if (parameter == null)
                            {
                                if (!cats.Contains(elementType.Category))
                                {
                                    if (AddProjectParameterBinding(projParInfo, elementType.Category))
                                    {
                                        parameter = elementType.get_Parameter(projParInfo.Def);
                                    }
                                }
                                else
                                {
                                    parameter = elementType.get_Parameter(projParInfo.Def);
                                }

                                if (parameter != null)
                                {
                                    projParInfo.FillGuid(parameter);
                                }
                            }
                            else
                            {
                                projParInfo.FillGuid(parameter);
                            }
                        }
                        t.RollBack();
                    }
                    else
                    {
                        parameter = selectedElement.get_Parameter(projParInfo.Def);
                        if (parameter != null)
                        {
                            projParInfo.FillGuid(parameter);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adding category to the project parameter categories
        /// </summary>
        /// <param name="projParInfo"></param>
        /// <param name="category"></param>
        /// <returns></returns>
        private bool AddProjectParameterBinding(SingleProjectParameterInfo projParInfo, Category category)
        {
            bool SomeCategoriesAdded = false;

            //Get current categories
            CategorySet catSet = projParInfo.Categories;

            if (catSet.Contains(category))
            {
                string msg = string.Format("The project parameter '{0}' is already bound to " +
                "the '{1}' category.", projParInfo.Def.Name, category.Name);
                throw new Exception(msg);
            }

            //Insert new category in category set
            catSet.Insert(category);

            if (projParInfo.BoundToInstance)
            {
                //Re-bind updated category set with project parameter
                InstanceBinding instBin = Doc.Application.Create.NewInstanceBinding(catSet);

                if (Doc.ParameterBindings.ReInsert(projParInfo.Def, instBin))
                {
                    SomeCategoriesAdded = true;
                }
            }
            else
            {
                //Re-bind updated category set with project parameter
                TypeBinding typBin = Doc.Application.Create.NewTypeBinding(catSet);

                if (Doc.ParameterBindings.ReInsert(projParInfo.Def, typBin))
                {
                    SomeCategoriesAdded = true;
                }
            }

            return SomeCategoriesAdded;
        }
        #endregion read existing parameters

        #region Categories operations
        /// <summary>
        /// Builds a new CategorySet from the union of both inputs and leaves the input sets
        /// unchanged.
        /// </summary>
        private CategorySet JoinCategories(CategorySet cs1, CategorySet cs2)
        {
            var allCategories = cs1.Cast<Category>()
                .Union(cs2.Cast<Category>())
                .ToList();

            var joined = allCategories.Distinct();
            CategorySet catset = new CategorySet();

            foreach (var cat in joined)
                catset.Insert(cat);

            return catset;
        }
        #endregion Categories operations

        #region ParameterBindings
        /// <summary>
        /// Instance bindings put the parameter on each element of the categories; type bindings put
        /// it on their types.
        /// </summary>
        private Binding CreateBinding(bool boundToInstance, CategorySet categories)
        {
            if (boundToInstance)
                return Doc.Application.Create.NewInstanceBinding(categories);
            else
                return Doc.Application.Create.NewTypeBinding(categories);

        }
        #endregion ParameterBindings
        #endregion помощники
    }
}
