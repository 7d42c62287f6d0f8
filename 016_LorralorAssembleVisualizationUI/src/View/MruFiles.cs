using System.Collections.ObjectModel;

namespace Lorralor.Assemble.Visualization.UI.View
{
    /// <summary>
    /// Gets or sets the list of FileItem's
    /// </summary>
    public class MruFiles : ObservableCollection<FileItem>
    {
        #region Public Constructors

        /// <summary>
        /// Starts empty; entries are added by the code that tracks recently used files.
        /// </summary>
        public MruFiles()
        {
        }

        #endregion Public Constructors
    }
}
