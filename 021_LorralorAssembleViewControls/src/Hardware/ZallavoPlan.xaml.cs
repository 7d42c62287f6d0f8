/*
 * Lays out a fixed grid of 49 pin slots, each with a colour, a text and an address, and prints it.
 * Load scans the schema's modules, reserves the top slots for relay NO/NC entries, and fills the
 * rest from the bottom with the remaining ports. getBackground picks each slot's colour from its
 * port type. The control is its own DataContext, so the XAML reads the three public arrays
 * directly. PrintClick hides the print button while the control is rendered to the printer.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Modules;
using Lorralor.Assemble.ViewModel.Ports;

namespace Lorralor.Assemble.View.Controls.Hardware
{
    /// <summary>
    /// ZallavoPlan.xaml 的交互逻辑
    /// </summary>
    public partial class ZallavoPlan : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Count of slots still open to ordinary ports. Load lowers it for each relay slot it
        /// reserves, and the constructor resets it to 49. Because it is static, all instances share
        /// the same value.
        /// </summary>
        private static int availablePins = 49;
        private string m_Title;
        /// <summary>
        /// Every slot starts out grey with an empty text and address, so unused pins still render.
        /// </summary>
        public ZallavoPlan()
        {
            InitializeComponent();
            availablePins = 49;
            for (var i = 0; i < availablePins; i++)
            {
                PinColor[i] = new SolidColorBrush(Color.FromArgb(255, 86, 89, 96));
                PinText[i] = string.Empty;
                PinAddress[i] = string.Empty;
            }
            DataContext = this;
        }

        public string Title
        {
            get => m_Title;
            set => m_Title = value;
        }

        /// <summary>
        /// The three arrays are parallel: one index is one pin slot, 0 through 48.
        /// </summary>
        public Brush[] PinColor { get; } = new Brush[49];

        public string[] PinText { get; } = new string[49];

        public string[] PinAddress { get; } = new string[49];

        /// <summary>
        /// Load expects the arrays to be in the state the constructor leaves them, because it only
        /// overwrites the slots it uses.
        /// </summary>
        public void Load(SchemaRss schema)
        {
            var pinIndex = 0;
            bool hasNormallyOpen, hasNormallyClosed;

            hasNormallyOpen = hasNormallyClosed = false;
            var usedPorts = new List<BasicPortBase>();
            // Ports whose type matches the NO or NC value only set a flag, since one shared slot
            // shows each. Every other pinned port is queued for the main layout.
            foreach (var module in HWSeriesManager.GetExistingModules(schema))
                for (var i = 0; i < module.Pins.Count; i++)
                    if (module.Pins[i].Port != null)
                        switch ((long)module.Pins[i].Port.GetAssignablePortType())
                        {
                            case 137438953472L://NO
                                hasNormallyOpen = true;
                                break;
                            case 68719476736L://NC
                                hasNormallyClosed = true;
                                break;
                            default:
                                usedPorts.Add(module.Pins[i].Port);
                                break;
                        }

            // Relays fill slots from the top. With both present, NO takes slot 48, NC takes 47,
            // and availablePins drops to 47, so ports can use slots 0 to 46.
            if (hasNormallyOpen)
            {
                PinAddress[availablePins - 1] = "NO";
                PinText[availablePins - 1] = "Relais Schlieﬂer";
                PinColor[availablePins - 1] =
                    getBackground((AssignablePortTypes)137438953472L);
                availablePins--;
            }

            if (hasNormallyClosed)
            {
                PinAddress[availablePins - 1] = "NC";
                PinText[availablePins - 1] = "Relais ﬂffner";
                PinColor[availablePins - 1] =
                    getBackground((AssignablePortTypes)68719476736L);
                availablePins--;
            }

            // Analog ports are placed first, then power ports, then the rest in their collected
            // order.
            foreach (var port in usedPorts.OrderByDescending(c => c is AnalogPort).ThenByDescending(c => c is PowerPort))
            {
                // Slots 0 to 11 are kept for ports of type 2048 or 512. The first port of any
                // other type jumps pinIndex to 12. For example, after three such ports fill 0 to
                // 2, the next other port lands at 12, and slots 3 to 11 stay blank.
                if (((long)port.GetAssignablePortType() != 2048
                     && (long)port.GetAssignablePortType() != 512
                     && pinIndex < 12))
                    pinIndex = 12;
                PinAddress[pinIndex] = port.Modul.GetTextAddress() + "-" + port.MAddress.ToString();
                PinText[pinIndex] = ((PortBase)port).DisplayCustomPortNameFB;
                PinColor[pinIndex] = getBackground(port.GetAssignablePortType());
                pinIndex++;
                // Once the last open slot is written, any remaining ports are dropped without
                // being shown.
                if (pinIndex >= availablePins)
                    return;
            }
        }

        /// <summary>
        /// Grouped type values share one colour. The 512/2048 group and any unlisted type both come
        /// out black.
        /// </summary>
        private Brush getBackground(AssignablePortTypes type)
        {
            switch ((ulong)type)
            {
                case 1u:
                case 2u:
                case 8192u:
                    return Brushes.YellowGreen;
                case 4u:
                case 8u:
                case 16u:
                    return Brushes.MediumOrchid;
                case 32u:
                case 64u:
                case 128u:
                    return Brushes.DodgerBlue;
                case 256u:
                case 4096u:
                case 1048576u:
                    return Brushes.Silver;
                case 512u:
                case 2048u:
                    return Brushes.Black;
                case 68719476736:
                case 137438953472:
                    return Brushes.DarkRed;
                default:
                    return Brushes.Black;
            }
        }

        #region Events

        /// <summary>
        /// The button is hidden first so it does not appear in the printed visual, and it is shown
        /// again at the end.
        /// </summary>
        private void PrintClick(object sender, RoutedEventArgs e)
        {
            printButton.Visibility = Visibility.Hidden;
            var printDialog = new PrintDialog();
            printDialog.PrintTicket.PageOrientation = PageOrientation.Landscape;
            var result = printDialog.ShowDialog();
            if (result != null && result.Value)
            {
                // Measuring against infinite space gives the control's natural size. That size is
                // compared with the printable width and then used for the arrange.
                Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                var sz = DesiredSize;
                // If the user declines, the exception leaves the handler before the print and
                // before the button is restored.
                if (sz.Width > printDialog.PrintableAreaWidth)
                    if (MessageBox.Show("Der Druckbereich ist kleiner als der zu druckende Plan. Die Skalierung kann Probleme verursachen. Fortfahren?",
                        "Printing",
                        MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                        throw new PrintDialogException("Anullierung durch den Benutzer");
                var location = new Point(10, 10);
                // The control is re-arranged at a 10-unit offset from the page corner just before
                // PrintVisual renders it, with Title as the job description.
                Arrange(new Rect(location, sz));
                printDialog.PrintVisual(this, Title);
            }

            printButton.Visibility = Visibility.Visible;
        }
        #endregion


        #region PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
