/*
 * Holds the editable settings of one port connection as WPF dependency properties and keeps them
 * in step with the PortConnectionRss that the function block owns. The constructor or Refresh gets
 * that connection from FindOrCreateConnection and subscribes to value-type and mode changes. Each
 * change reloads the properties from PC.ModeProp. A user edit flows back through OnPropertyChanged
 * into PC.ModeProp and PC.ConvertValue. The isLoading flag keeps a reload from being written back
 * halfway through. Dispose and Refresh undo the subscriptions and release the connection through
 * the function block.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.ViewModel.Common;

namespace Lorralor.Assemble.View.LogicDesigner.Designer
{
    public class RssConnectionValues : DependencyObject, IDisposable
    {
        /// <summary>
        /// True while LoadValues copies values in. OnPropertyChanged skips its write-back during
        /// that time.
        /// </summary>
        private bool isLoading;

        public RssConnectionValues(FunctionBlockRss fb, PortConnector source, PortConnector sink)
        {
            functionBlock = fb;
            PortConnectionValues pcv = new PortConnectionValues();
            // The new value set is seeded with the defaults at this point: the null values,
            // DirectMove true and both checkboxes false. It goes to FindOrCreateConnection with
            // them.
            SaveValues(pcv);
            // PC must be set before the event subscriptions below and before TypeChanged, because
            // all of them read it.
            SetPortConnection(functionBlock.FindOrCreateConnection(this, source, sink, pcv));

            //At the start only
            PC.Source.ValueTypeChanged += OnValueTypeChanged;
            PC.Sink.ValueTypeChanged += OnValueTypeChanged;
            PC.ModeChanged += OnValueTypeChanged;

            //Load Current Values
            TypeChanged();
        }

        /// <summary>
        /// Each property is registered under a ResourceKeys name. OnPropertyChanged switches on
        /// e.Property.Name against the same keys, so a registration name and its case label must
        /// stay equal.
        /// </summary>
        public static readonly DependencyProperty EmptyValueProperty = DependencyProperty.Register(ResourceKeys.EmptyValue, typeof(DoubleN), typeof(RssConnectionValues), new UIPropertyMetadata(null));
        public static readonly DependencyProperty FromMinValueProperty = DependencyProperty.Register(ResourceKeys.FromMinValue, typeof(DoubleN), typeof(RssConnectionValues), new UIPropertyMetadata(null));
        public static readonly DependencyProperty FromMaxValueProperty = DependencyProperty.Register(ResourceKeys.FromMaxValue, typeof(DoubleN), typeof(RssConnectionValues), new UIPropertyMetadata(null));
        public static readonly DependencyProperty ToMaxValueProperty = DependencyProperty.Register(ResourceKeys.ToMaxValue, typeof(DoubleN), typeof(RssConnectionValues), new UIPropertyMetadata(null));
        public static readonly DependencyProperty ToMinValueProperty = DependencyProperty.Register(ResourceKeys.ToMinValue, typeof(DoubleN), typeof(RssConnectionValues), new UIPropertyMetadata(null));
        /// <summary>
        /// DirectMove is the only property that starts true. The two checkbox properties start
        /// false and the values start null.
        /// </summary>
        public static readonly DependencyProperty DirectMoveProperty = DependencyProperty.Register(ResourceKeys.DirectMove, typeof(bool), typeof(RssConnectionValues), new UIPropertyMetadata(true));
        public static readonly DependencyProperty CbOnSinkCheckedProperty = DependencyProperty.Register(ResourceKeys.CbOnSinkChecked, typeof(bool), typeof(RssConnectionValues), new UIPropertyMetadata(false));
        public static readonly DependencyProperty CbOffSinkCheckedProperty = DependencyProperty.Register(ResourceKeys.CbOffSinkChecked, typeof(bool), typeof(RssConnectionValues), new UIPropertyMetadata(false));

        public DoubleN EmptyValue
        {
            get { return (DoubleN)GetValue(EmptyValueProperty); }
            set { SetValue(EmptyValueProperty, value); }
        }

        public DoubleN FromMinValue
        {
            get { return (DoubleN)GetValue(FromMinValueProperty); }
            set { SetValue(FromMinValueProperty, value); }
        }

        public DoubleN FromMaxValue
        {
            get { return (DoubleN)GetValue(FromMaxValueProperty); }
            set { SetValue(FromMaxValueProperty, value); }
        }

        public DoubleN ToMaxValue
        {
            get { return (DoubleN)GetValue(ToMaxValueProperty); }
            set { SetValue(ToMaxValueProperty, value); }
        }

        public DoubleN ToMinValue
        {
            get { return (DoubleN)GetValue(ToMinValueProperty); }
            set { SetValue(ToMinValueProperty, value); }
        }

        public bool DirectMove
        {
            get { return (bool)GetValue(DirectMoveProperty); }
            set
            {
                // The event is raised only through this CLR setter. A binding or a direct SetValue
                // on DirectMoveProperty updates the value without raising DirectMoveChanged.
                SetValue(DirectMoveProperty, value);
                RaiseDirectMoveChanged();
            }
        }

        private RssEventHandler directMoveChanged;

        /// <summary>
        /// Explicit add and remove keep the handlers in the private field, so Dispose can drop
        /// every subscriber at once by clearing it.
        /// </summary>
        public event RssEventHandler DirectMoveChanged
        {
            add { directMoveChanged = (RssEventHandler)Delegate.Combine(directMoveChanged, value); }
            remove { directMoveChanged = (RssEventHandler)Delegate.Remove(directMoveChanged, value); }
        }
        private void RaiseDirectMoveChanged()
        {
            // Suppresses the event before a connection exists and while it is disposing. It is not
            // suppressed while loading, so LoadValues can raise it.
            if (PC == null || PC.IsDisposing)
            {
                return;
            }
            if (directMoveChanged != null)
            {
                directMoveChanged(this);
            }
        }

        public bool CbOnSinkChecked
        {
            get { return (bool)GetValue(CbOnSinkCheckedProperty); }
            set { SetValue(CbOnSinkCheckedProperty, value); }
        }

        public bool CbOffSinkChecked
        {
            get { return (bool)GetValue(CbOffSinkCheckedProperty); }
            set { SetValue(CbOffSinkCheckedProperty, value); }
        }

        PortConnectionRss portConnection;

        public PortConnectionRss PC
        {
            get
            {
                return portConnection;
            }
        }

        private void SetPortConnection(PortConnectionRss e)
        {
            portConnection = e;
        }

        /*
         * Recycled
         * */
        public void Refresh(FunctionBlockRss fb, PortConnector source, PortConnector sink)
        {
            // Releases the current connection the same way Dispose does, without disposing PC, and
            // then binds this object to a connection for the given function block and ports.
            PC.ModeChanged -= OnValueTypeChanged;
            functionBlock.DisposeConnection(this, PC);
            if (PC.Source != null)
            {
                PC.Source.ValueTypeChanged -= OnValueTypeChanged;
                PC.Source = null;
            }
            if (PC.Sink != null)
            {
                PC.Sink.ValueTypeChanged -= OnValueTypeChanged;
                PC.Sink = null;
            }
            functionBlock = fb;
            PortConnectionValues pcv = new PortConnectionValues();
            // Unlike the constructor, no current values are copied into this fresh value set
            // before it is handed to FindOrCreateConnection.
            SetPortConnection(functionBlock.FindOrCreateConnection(this, source, sink, pcv));

            //At the start only
            PC.Source.ValueTypeChanged += OnValueTypeChanged;
            PC.Sink.ValueTypeChanged += OnValueTypeChanged;
            PC.ModeChanged += OnValueTypeChanged;

            //Load Current Values
            TypeChanged();
        }

        private void OnValueTypeChanged(object e)
        {
            TypeChanged();
        }
        /// <summary>
        /// Events can arrive from other threads. Off the UI thread, the reload is queued
        /// asynchronously on this object's dispatcher, so it has not run yet when TypeChanged
        /// returns.
        /// </summary>
        public void TypeChanged()
        {
            if (this.Dispatcher.CheckAccess())
            {
                UpdateValues();
            }
            else
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(UpdateValues));
            }
        }
        private void UpdateValues()
        {
            // Skips the reload when there is no function block or schema, or the schema is
            // disposing.
            if (functionBlock == null || functionBlock.Schema == null || functionBlock.Schema.IsDisposing)
            {
                return;
            }

            LoadValues();
            // These assignments happen after isLoading is reset. When a value differs,
            // OnPropertyChanged runs and saves the whole set to PC.ModeProp again.
            SetValue(CbOnSinkCheckedProperty, PC.CbOnSinkCheckVal);
            SetValue(CbOffSinkCheckedProperty, PC.CbOffSinkCheckVal);
        }

        /*
         * Experimental, this is not perfect solution, it makes many values null
         * */
        public void SaveValues()
        {
            // Writes the current property values into the active mode's value set on PC.
            SaveValues(PC.ModeProp);
        }

        /// <summary>
        /// Copies all eight properties into the given value set, overwriting whatever it held,
        /// nulls included.
        /// </summary>
        public void SaveValues(PortConnectionValues pcv)
        {
            pcv.EmptyValue = EmptyValue;
            pcv.FromMinValue = FromMinValue;
            pcv.FromMaxValue = FromMaxValue;
            pcv.ToMaxValue = ToMaxValue;
            pcv.ToMinValue = ToMinValue;
            pcv.DirectMove = DirectMove;
            pcv.CbOnSinkChecked = CbOnSinkChecked;
            pcv.CbOffSinkChecked = CbOffSinkChecked;
        }
        public void LoadValues()
        {
            // Without this flag, setting EmptyValue would trigger SaveValues(PC.ModeProp). That
            // would overwrite ModeProp.FromMinValue and the rest with the old values before they
            // are read on the next lines.
            isLoading = true;
            try
            {
                EmptyValue = PC.ModeProp.EmptyValue;
                FromMinValue = PC.ModeProp.FromMinValue;
                FromMaxValue = PC.ModeProp.FromMaxValue;
                ToMaxValue = PC.ModeProp.ToMaxValue;
                ToMinValue = PC.ModeProp.ToMinValue;
                DirectMove = PC.ModeProp.DirectMove;
                CbOnSinkChecked = PC.ModeProp.CbOnSinkChecked;
                CbOffSinkChecked = PC.ModeProp.CbOffSinkChecked;
            }
            finally
            {
                // PC.ConvertValue runs even if a copy threw, after the flag is cleared.
                isLoading = false;
                //Repair Values and Type
                PC.ConvertValue();
            }
        }

        /// <summary>
        /// Loads an outside value set into the properties. The write-back is suppressed, so
        /// SaveValues at the end copies everything into PC.ModeProp in one step.
        /// </summary>
        public void LoadValues(PortConnectionValues pc)
        {
            isLoading = true;
            try
            {
                EmptyValue = pc.EmptyValue;
                FromMinValue = pc.FromMinValue;
                FromMaxValue = pc.FromMaxValue;
                ToMaxValue = pc.ToMaxValue;
                ToMinValue = pc.ToMinValue;
                DirectMove = pc.DirectMove;
                CbOnSinkChecked = pc.CbOnSinkChecked;
                CbOffSinkChecked = pc.CbOffSinkChecked;
                SaveValues();
            }
            finally
            {
                isLoading = false;
                //Repair Values and Type
                PC.ConvertValue();
            }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Changes made by LoadValues are not written back here.
            if (isLoading)
            {
                return;
            }


            //It occurs when before schema is set
            if (PC != null)
            {
                // Only the two checkbox properties also update fields on PC. Every property change
                // then saves the full set into ModeProp and calls PC.ConvertValue.
                switch (e.Property.Name)
                {
                    case ResourceKeys.CbOnSinkChecked:
                        PC.CbOnSinkCheckVal = Convert.ToBoolean(e.NewValue);
                        break;
                    case ResourceKeys.CbOffSinkChecked:
                        PC.CbOffSinkCheckVal = Convert.ToBoolean(e.NewValue);
                        break;
                }
                SaveValues(PC.ModeProp);
                PC.ConvertValue();
            }
        }
        /// <summary>
        /// The function block that created PC. DisposeConnection is called on it when the
        /// connection is released.
        /// </summary>
        FunctionBlockRss functionBlock;

        /// <summary>
        /// Clears DirectMoveChanged subscribers, unhooks this object, releases and disposes PC,
        /// then removes the type-change handlers from both ports and detaches them from PC.
        /// </summary>
        public void Dispose()
        {
            directMoveChanged = null;
            //ModeChanged not called if a property is the same....
            PC.ModeChanged -= OnValueTypeChanged;
            functionBlock.DisposeConnection(this, PC);
            PC.Dispose();
            if (PC.Source != null)
            {
                PC.Source.ValueTypeChanged -= OnValueTypeChanged;
                PC.Source = null;
            }
            if (PC.Sink != null)
            {
                PC.Sink.ValueTypeChanged -= OnValueTypeChanged;
                PC.Sink = null;
            }
        }
    }
}
