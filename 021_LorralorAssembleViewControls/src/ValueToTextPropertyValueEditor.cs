/*
 * Opens the ValueToTextWindow dialog from a property grid editor to edit a property that holds a
 * list of ValueToText pairs, and writes the dialog's new list back only when the user confirms.
 * ValueToText is a plain holder of one double Value and its Text.
 */
using Lorralor.Core.PropertyGrid;
using Lorralor.Core.PropertyGrid.ValueEditors;
using System.Collections.Generic;
using System.Windows;

namespace Lorralor.Assemble.View.Controls
{
    public class ValueToText
    {
        public ValueToText()
        { }

        private double _Value = 0;
        public double Value
        {
            get { return _Value; }
            set
            {
                _Value = value;
            }
        }

        private string _Text;
        public string Text
        {
            get { return _Text; }
            set
            {
                _Text = value;
            }
        }
    }
    public class ValueToTextPropertyValueEditor : CustomDialogPropertyValueEditor
    {
        public ValueToTextPropertyValueEditor()
            : base()
        {
        }

        /// <summary>
        /// Does nothing for a null value or a read-only parent property. A value that is not a
        /// List&lt;ValueToText&gt; reaches the window as null, so the window opens with all rows
        /// empty.
        /// </summary>
        public override void ShowDialog(PropertyItemValue propertyValue, IInputElement commandSource)
        {
            bool dialogResult = true;

            if (propertyValue == null)
            {
                return;
            }
            if (propertyValue.ParentProperty.IsReadOnly)
            {
                return;
            }

            var propertyItemValueDialog = new ValueToTextWindow();
            propertyItemValueDialog.Initialize(propertyValue.Value as List<ValueToText>);
            if (propertyItemValueDialog.ShowDialog() == dialogResult)
            {
                propertyValue.Value = propertyItemValueDialog.Values;
            }
        }
    }
}
