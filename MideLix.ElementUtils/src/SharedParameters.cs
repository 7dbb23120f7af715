using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;

namespace MideLix.ElementUtils
{
    public class SharedParameters
    {
        public class Definition
        {
            public Definition(string name, ForgeTypeId specTypeId, CategorySet categories, ForgeTypeId groupTypeId)
            {
                Name = name;
                SpecTypeId = specTypeId;
                Categories = categories;
                GroupTypeId = groupTypeId;
            }

            public string Name { get; }

            public ForgeTypeId SpecTypeId { get; }

            public CategorySet Categories { get; }

            public ForgeTypeId GroupTypeId { get; }
        }

        public static void CreateSharedParametersNew(Document document, string sharedParametersFileName, string groupName,
            Dictionary<string, Definition> definitions, bool isTypeBinding, bool visible, bool userModifiable,
            bool hideWhenNoValue, bool varyByGroup, bool showDialog)
        {
            Application application = document.Application;
            string oldFile = application.SharedParametersFilename;
            string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MideLix", sharedParametersFileName + ".txt");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            if (!File.Exists(file))
            {
                File.WriteAllText(file, string.Empty);
            }

            try
            {
                application.SharedParametersFilename = file;
                DefinitionGroup group = application.OpenSharedParameterFile().Groups.get_Item(groupName) ?? application.OpenSharedParameterFile().Groups.Create(groupName);
                foreach (Definition item in definitions.Values)
                {
                    Autodesk.Revit.DB.Definition definition = group.Definitions.get_Item(item.Name) ?? group.Definitions.Create(
                        new ExternalDefinitionCreationOptions(item.Name, item.SpecTypeId) { Visible = visible, UserModifiable = userModifiable, HideWhenNoValue = hideWhenNoValue });
                    Binding binding = isTypeBinding ? application.Create.NewTypeBinding(item.Categories) : (Binding)application.Create.NewInstanceBinding(item.Categories);
                    document.ParameterBindings.Insert(definition, binding, item.GroupTypeId);
                }
            }
            finally
            {
                application.SharedParametersFilename = oldFile;
            }
        }
    }
}
