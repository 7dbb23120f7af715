using System;

namespace MideLix.Revit.Extentions.Common.Interfaces
{
    /// <summary>
    /// SetDefault returns a configuration to its defaults.
    /// </summary>
    public interface IDefaultConfigurationControler
    {
        event EventHandler ExternalEventHandler;

        void SetDefault();
    }
}
