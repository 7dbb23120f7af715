using Autodesk.Revit.UI;
using MideLix.Revit.SmartSprinklers.Menu;

namespace MideLix.Revit.SmartSprinklers
{
    public class App : IExternalApplication
    {
        public Result OnStartup(UIControlledApplication application)
        {
            // The flag is set before Create runs, so anything Create reads sees the start-up
            // origin.
            CreateMenu.InitializedFromRevitStartUp = true;
            CreateMenu.Create(application);
            return Result.Succeeded;
        }

        /// <summary>
        /// Nothing is released here, and the space-area updater stays registered.
        /// </summary>
        public Result OnShutdown(UIControlledApplication application)
        {
            return Result.Succeeded;
        }
    }
}
