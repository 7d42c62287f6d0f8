/*
 * Property-grid editor that opens a ValueToPointCollectionWindow for a list of
 * ValueToPointCollection entries and writes the window's Values back when the dialog is confirmed.
 * A null or read-only property returns without showing anything.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Lorralor.Core.PropertyGrid;
using Lorralor.Core.PropertyGrid.ValueEditors;

namespace Lorralor.Assemble.View.Controls
{
    public class ValueToPointCollectionPropertyValueEditor : CustomDialogPropertyValueEditor
    {
        public ValueToPointCollectionPropertyValueEditor()
        {
        }
        /// <summary>
        /// Shows the dialog.
        /// </summary>
        /// <param name="propertyValue">The property value.</param>
        /// <param name="commandSource">The command source.</param>
        public override void ShowDialog(PropertyItemValue propertyValue, IInputElement commandSource)
        {
            bool okResult = true;
            if (propertyValue == null)
                return;
            if (propertyValue.ParentProperty.IsReadOnly)
                return;

            ValueToPointCollectionWindow inputWindow = new ValueToPointCollectionWindow();
            // A value that is not a List<ValueToPointCollection> is passed in as null through the
            // as cast.
            inputWindow.Initialize(propertyValue.Value as List<ValueToPointCollection>);
            var result = inputWindow.ShowDialog();

            // Only a true result writes back; false or null leaves the property unchanged.
            if (result == okResult && result != null && result.HasValue)
            {
                propertyValue.Value = inputWindow.Values;
            }
        }
    }
}
