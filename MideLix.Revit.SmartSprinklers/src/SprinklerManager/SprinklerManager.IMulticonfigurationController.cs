using MideLix.Revit.Extentions.Common.Interfaces;

namespace MideLix.Revit.SmartSprinklers.SprinklerManager
{
    /// <summary>
    /// It is a multiconfiguration controller, so it must inherit <see cref="IMulticonfigurationController"/>.
    /// </summary>
    public partial class SprinklerManager : IMulticonfigurationController
    {
    }
}
