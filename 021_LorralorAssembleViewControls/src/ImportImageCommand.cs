/*
 * A command that opens a file dialog and raises ImageLoaded once for each chosen file, with the
 * file's name and base64 content. While it runs it reports itself disabled through
 * CanExecuteChanged; afterwards it raises Executed and re-enables. The parameter chooses between
 * single and multiple selection.
 */
using System;
using System.Windows.Input;
using System.IO;
using Microsoft.Win32;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Core.Logging;

namespace Lorralor.Assemble.View.Controls
{
    public class ImportImageCommand : ICommand
    {
        public delegate void ImportImageEventHandler(object sender, ImportImageEventArgs args);

        private string imageFilter;
        private bool canExecute = true;

        public ImportImageCommand()
        {
            ImageFilter = Globals.GetResourceValue("ImageFilter");
        }

        public string ImageFilter { get => imageFilter; set => imageFilter = value; }

        public event EventHandler CanExecuteChanged;
        public event EventHandler Executed;
        public event ImportImageEventHandler ImageLoaded;

        public bool CanExecute(object parameter)
        {
            return canExecute;
        }

        public void Execute(object parameter)
        {
            // Disabling before the dialog opens blocks a second run while this one is in progress,
            // and lets bound controls grey out.
            canExecute = false;
            if (CanExecuteChanged != null)
            {
                CanExecuteChanged(this, new EventArgs());
            }

            try
            {
                OpenFileDialog dialog = new OpenFileDialog();
                dialog.Title = Globals.GetResourceValue("FormSelectImage");
                dialog.CheckFileExists = true;
                dialog.Filter = ImageFilter;
                dialog.FilterIndex = 1;
                // The parameter must be a boxed bool; null or any other type throws here. The
                // catch below logs that exception, and Executed is still raised.
                if ((bool)parameter)
                {
                    dialog.Multiselect = true;
                }
                else
                {
                    dialog.Multiselect = false;
                }
                dialog.ShowDialog();

                // A cancelled dialog yields an empty FileNames array, so nothing is raised.
                if (dialog.FileNames.Length != 0)
                {
                    foreach (string fileName in dialog.FileNames)
                    {
                        // Files are read only when something listens to ImageLoaded.
                        if (ImageLoaded != null)
                        {
                            // A file that fails to read ends the loop: earlier files have already
                            // been raised, and later ones are skipped.
                            ImportImageEventArgs args = new ImportImageEventArgs(fileName, Convert.ToBase64String(File.ReadAllBytes(fileName)));
                            ImageLoaded(this, args);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(Globals.GetResourceValue("MessageImportImageError") + " - " + ex.Message);
            }

            if (Executed != null)
            {
                Executed(this, null);
            }

            canExecute = true;
            if (CanExecuteChanged != null)
            {
                CanExecuteChanged(this, new EventArgs());
            }
        }
    }

    /// <summary>
    /// Read-only after construction: FileName has a private setter and ImageAsBase64 has only a
    /// getter.
    /// </summary>
    public  class ImportImageEventArgs:EventArgs
    {
        private string fileName;
        private string imageAsBase64;

        public ImportImageEventArgs(string filename, string base64Image)
        {
            FileName = filename;
            SetImageBase64(base64Image);
        }
        public string FileName { get => fileName; private set => fileName = value; }
        public string ImageAsBase64 { get => imageAsBase64; }

        private void SetImageBase64(string image)
        {
            imageAsBase64 = image;
        }
    }
}
