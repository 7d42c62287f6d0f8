/*
 * Opens ValueToSvgWindow from the property grid to edit a list of ValueToText entries and stores
 * the new list only when the dialog returns true.
 */
using System.Collections.Generic;
using System.Windows;
using Lorralor.Assemble.Model;
using Lorralor.Core.PropertyGrid;
using Lorralor.Core.PropertyGrid.ValueEditors;

namespace Lorralor.Assemble.View.Controls
{

    public class ValueToSvgPropertyValueEditor : CustomDialogPropertyValueEditor
    {

        public ValueToSvgPropertyValueEditor()
        { }

        /// <summary>
        /// Returns early for a null value or a read-only property; a cancelled dialog leaves the
        /// property as it was.
        /// </summary>
        public override void ShowDialog(PropertyItemValue propertyValue, IInputElement commandSource)
        {
            if (propertyValue == null)
                return;

            if (propertyValue.ParentProperty.IsReadOnly)
                return;

            var wd = new ValueToSvgWindow();
            wd.Initialize(propertyValue.Value as List<ValueToText>);
            if (wd.ShowDialog() == true)
            {
                propertyValue.Value = wd.Values;
            }

        }
    }



}
