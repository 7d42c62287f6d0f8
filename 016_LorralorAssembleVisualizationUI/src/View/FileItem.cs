using System.Windows.Input;

namespace Lorralor.Assemble.Visualization.UI.View
{
    /// <summary>
    /// File item
    /// </summary>
    public class FileItem
    {
        #region Private Members

        /// <summary>
        /// All four fields may stay null; which ones get set depends on the constructor used.
        /// </summary>
        private string _FileName;
        private string _Folder;
        private string _ImageSource;
        private ICommand _Command;

        #endregion Private Members

        #region Public Properties

        /// <summary>
        /// Gets or sets the file name
        /// </summary>
        public string FileName
        {
            get { return _FileName; }
            set { _FileName = value; }
        }

        /// <summary>
        /// Gets or sets the folder name
        /// </summary>
        public string Folder
        {
            get { return _Folder; }
            set { _Folder = value; }
        }

        /// <summary>
        /// Gets or sets the img srouce
        /// </summary>
        public string ImageSource
        {
            get { return _ImageSource; }
            set { _ImageSource = value; }
        }

        /// <summary>
        /// The command raised when this item is chosen. It is null when a constructor without a
        /// command was used.
        /// </summary>
        public ICommand Command
        {
            get { return _Command; }
            set { _Command = value; }
        }

        #endregion Public Properties

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the FileItem class.
        /// </summary>
        public FileItem()
        {
        }

        /// <summary>
        /// Initializes a new instance of the FileItem class.
        /// </summary>
        public FileItem(string fileName, string folder)
        {
            _FileName = fileName;
            _Folder = folder;
        }

        /// <summary>
        /// Overload for items that show an image but raise no command.
        /// </summary>
        public FileItem(string fileName, string folder, string imageSource)
        {
            _FileName = fileName;
            _Folder = folder;
            _ImageSource = imageSource;
        }

        /// <summary>
        /// Overload used for help entries, which need text, an image and a command.
        /// </summary>
        public FileItem(string fileName, string folder, string imageSource, ICommand command)
        {
            _FileName = fileName;
            _Folder = folder;
            _ImageSource = imageSource;
            _Command = command;
        }

        /// <summary>
        /// Overload for items that raise a command but show no image.
        /// </summary>
        public FileItem(string fileName, string folder, ICommand command)
        {
            _FileName = fileName;
            _Folder = folder;
            _Command = command;
        }

        #endregion Public Constructors
    }
}
