using System;

namespace DorriFen.Driver.Helpers
{
    /// <summary>
    /// Local file reader; replies go to the connector given to SetDelegate (held weakly, as
    /// RestServices holds its delegate).
    /// </summary>
    public class FileReader : IFileReader
    {
        WeakReference<IFileConnector> _connector;

        public IFileConnector Connector => _connector != null && _connector.TryGetTarget(out IFileConnector c) ? c : null;

        public void SetDelegate(IFileConnector connector)
        {
            _connector = new WeakReference<IFileConnector>(connector);
        }
    }
}
