/*
 * Holds a width and height for one item Type, together with three brushes labelled on, off and no.
 * Width and height stay 0 until they are set.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;


namespace Lorralor.Assemble.View.VisualDesigner.Designer
{
    public class ItemSizes 
    {


        private Type itemType;
        private double width;
        private double height;
        private SolidColorBrush onColor;
        private SolidColorBrush offColor;
        private SolidColorBrush noColor;

        /// <summary>
        /// Each instance builds its own default brushes: a green shade for on, red for off and
        /// white for no. Callers may replace them afterwards through the setters.
        /// </summary>
        public ItemSizes()
        {
            OnColor = new SolidColorBrush(Color.FromRgb(0x12, 0xcc, 0x12));
            OffColor = new SolidColorBrush(Colors.Red);
            NoColor = new SolidColorBrush(Colors.White);
        }

        public Type ItemType { get { return itemType; } set { itemType = value; } }

        public double Width { get { return width; } set { width = value; } }

        public double Height { get { return height; } set { height = value; } }

        public SolidColorBrush OnColor { get { return onColor; } set { onColor = value; } }

        public SolidColorBrush OffColor { get { return offColor; } set { offColor = value; } }

        public SolidColorBrush NoColor { get { return noColor; } set { noColor = value; } }
    }
}
