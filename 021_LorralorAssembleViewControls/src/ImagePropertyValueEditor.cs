/*
 * Opens an image dialog for an editable property-grid value and writes the chosen image back.
 * Schemas at version 20 or above use the shared ImageManagement window; older ones use the local
 * ImageWindow, seeded with the current value.
 */
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Core.PropertyGrid;
using Lorralor.Core.PropertyGrid.ValueEditors;
using System.Windows;

namespace Lorralor.Assemble.View.Controls
{
    public class ImagePropertyValueEditor : CustomDialogPropertyValueEditor
    {
        public ImagePropertyValueEditor()
        {
            
        }

        public override void ShowDialog(PropertyItemValue propertyValue, IInputElement commandSource)
        {
            if (propertyValue == null) return;

            if (propertyValue.ParentProperty.IsReadOnly) return;

            if (Globals.CurrentSchema.CurrentVersion >= 20)
            {
               ImageManagement.CreateWindow();

                bool? result= ImageManagement.Window.ShowDialog();

                // Writes back only when the dialog returned true, the window set Continue and an
                // image was chosen. A false or null result leaves the value untouched.
                if (result.HasValue && result.Value && ImageManagement.Window.Continue && ImageManagement.Window.SelectedImage != null)
                {
                    propertyValue.Value = ImageManagement.Window.SelectedImage;
                }
            }
            else
            {
                ImageWindow wd = new ImageWindow(propertyValue.Value.ToString());
                wd.ShowDialog();
                // AcceptChanges comes only from OK, and HasNewImage comes from browsing or
                // clearing. Clearing and then pressing OK therefore stores an empty string.
                if(wd.HasNewImage && wd.AcceptChanges)
                {
                    propertyValue.Value = wd.Image;
                }
            }
        }
    }

  
}
