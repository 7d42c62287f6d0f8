/*
 * Opens ValueToSizeWindow from the property grid to edit a ValueToSize property and writes the
 * result back only when the dialog is confirmed.
 */
using DevComponents.WpfEditors;
using System.Windows;
using System.Windows.Controls;
using Lorralor.Assemble.Model;
using Lorralor.Core.PropertyGrid;
using Lorralor.Core.PropertyGrid.ValueEditors;

namespace Lorralor.Assemble.View.Controls
{
    public class ValueToSizePropertyValueEditor : CustomDialogPropertyValueEditor
    {

        public ValueToSizePropertyValueEditor()
        { }

        /// <summary>
        /// A null value or a read-only property returns without showing the dialog; cancelling
        /// leaves the property unchanged because Values is assigned only on a true result.
        /// </summary>
        public override void ShowDialog(PropertyItemValue propertyValue, IInputElement commandSource)
        {
            if (propertyValue == null)
                return;

            if (propertyValue.ParentProperty.IsReadOnly)
                return;

            var wd = new ValueToSizeWindow();
            wd.Initialize(propertyValue.Value as ValueToSize);
            if (wd.ShowDialog() == true)
            {
                propertyValue.Value = wd.Values;
            }

        }
    }



}
