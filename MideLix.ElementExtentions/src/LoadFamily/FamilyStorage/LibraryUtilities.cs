using System.IO;
using Autodesk.Revit.DB;

namespace MideLix.ElementExtentions.LoadFamily.FamilyStorage
{
    public static class LibraryUtilities
    {
        // The installed component's library, else the Library folder beside the MideLix assemblies.
        public static string GetInstalledLibraryLocation(string installedLocation)
        {
            return Path.GetFullPath(installedLocation ?? Path.Combine(Path.GetDirectoryName(typeof(LibraryUtilities).Assembly.Location), "Library"));
        }

        // The library's folder of the unit system's graphic standard (Metric or Imperial), or the library itself.
        public static string GetLibraryLocation(DisplayUnit displayUnit, string libraryLocation, bool withGraphicStandard)
        {
            string folder = withGraphicStandard ? Path.Combine(libraryLocation, displayUnit == DisplayUnit.IMPERIAL ? "Imperial" : "Metric") : libraryLocation;
            return folder + Path.DirectorySeparatorChar;
        }
    }
}
