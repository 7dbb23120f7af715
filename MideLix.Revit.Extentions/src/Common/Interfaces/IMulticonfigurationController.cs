using MideLix.ElementExtentions;

namespace MideLix.Revit.Extentions.Common.Interfaces
{
    public interface IMulticonfigurationController
    {
        DocumentContainer DocH { get; set; }

        IDefaultConfigurationControler DefaultConfiguration { get; set; }

        /// <summary>
        /// Returning false refuses the name, and Save As... then writes no file.
        /// </summary>
        bool ChangeConfigurationName(string newName);

        string GetConfigurationName();

        string GetLibraryLocation();

        string GetSerializationName();
    }
}
