/*
 * Wraps one Connector so a time-range input can write a value into it. The constructor stores the
 * connector, and SetConnectorValue converts the entered weekday and times into the connector's
 * NewValue through ExtensionMethods.FromTimeRange.
 */
using Lorralor.Assemble.ViewModel;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Visualization;

namespace Lorralor.Assemble.Visualization.UI.ViewModel
{
    /// <summary>
    /// Datenkontext für die Eingabe eines Zeitbereichs
    /// </summary>
    public class TimeRangeViewModel : ViewModelBase
    {
        #region PrivateMembers

        private Connector _currentConnector;

        #endregion PrivateMembers

        #region Public Properties

        public Connector CurrentConnector
        {
            get { return _currentConnector; }
            set
            {
                _currentConnector = value;
                OnPropertyChanged("CurrentModeProperty");
            }
        }

        #endregion Public Properties

        #region Public Constructors

        public TimeRangeViewModel(Connector connector)
        {
            this.CurrentConnector = connector;
        }

        /// <summary>
        /// The weekday plus the start and end hour and minute are passed to FromTimeRange.
        /// CurrentConnector must be non-null, because the result is written straight into its
        /// NewValue.
        /// </summary>
        internal void SetConnectorValue(int wochentag, int fromHour, int fromMin, int fromSec, int toHour, int toMin, int toSec)
        {
            CurrentConnector.NewValue = ExtensionMethods.FromTimeRange(wochentag, fromHour, fromMin, toHour, toMin);
        }

        #endregion Public Constructors
    }
}
