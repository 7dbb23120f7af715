using System;
using System.IO;
using MideLix.Revit.Extentions.Common.Interfaces;
using MideLix.Revit.Extentions.Common.Serializations.RuleParameters;

namespace MideLix.Revit.Extentions.Common
{
    public class DefaultConfigurationControler : IDefaultConfigurationControler
    {
        private readonly IMulticonfigurationController _owner;
        private readonly string _folderName;

        public DefaultConfigurationControler(IMulticonfigurationController owner, string folderName)
        {
            _owner = owner;
            _folderName = folderName;
        }

        public event EventHandler ExternalEventHandler;

        public void SetDefault()
        {
            // The library's default configuration (<library>/<folder>/<serialization name>.xml), if it ships one, becomes the current one.
            string path = Path.Combine(_owner.GetLibraryLocation(), _folderName, _owner.GetSerializationName() + ".xml");
            // With no default file nothing changes and no event is raised.
            if (File.Exists(path))
            {
                RuleParameterSetSet.Deserialize(File.ReadAllText(path))?.Serialize(_owner.GetSerializationName());
                // The event fires whenever the file exists, even if it deserialized to nothing.
                ExternalEventHandler?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
