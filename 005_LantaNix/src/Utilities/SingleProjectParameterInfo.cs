/*
 * Holds one project parameter's definition, name, categories, group and binding kind. It is built
 * either from an existing binding-map entry or from a shared definition that is waiting to be
 * bound.
 */
using Autodesk.Revit.DB;
using System;

namespace LantaNix.Utilities
{
    public class SingleProjectParameterInfo
    {
        public ExternalDefinition ExtDef { get; private set; }
        public Definition Def { get; private set; }
        public string Name { get; private set; }
        public Guid GUID { get; private set; }
        public CategorySet Categories { get; private set; }
        public ForgeTypeId Group { get; private set; }
        public bool BoundToInstance { get; private set; }

        /// <summary>
        /// Built from a binding-map entry: ExtDef stays null and GUID stays unset until FillGuid
        /// runs.
        /// </summary>
        public SingleProjectParameterInfo(Definition def, ElementBinding ebinding)
        {
            Def = def;
            Name = def.Name;
            Categories = ebinding.Categories;
            Group = def.GetGroupTypeId();
            BoundToInstance = ebinding is InstanceBinding ? true : false;
        }

        public SingleProjectParameterInfo(ExternalDefinition eDef, CategorySet categories, ForgeTypeId group, bool instanceBinding)
        {
            ExtDef = eDef;
            Def = eDef;
            GUID = eDef.GUID;
            Name = Def.Name;
            Categories = categories;
            Group = group;
            BoundToInstance = instanceBinding;
        }

        /// <summary>
        /// Takes the GUID only from a shared parameter; otherwise GUID keeps its current value.
        /// </summary>
        public void FillGuid(Parameter parameter)
        {
            if (parameter.IsShared)
                GUID = parameter.GUID;
        }
    }
}
