/*
 * Wraps one PortConnector for a port's connector list, holding its position, whether it is exposed
 * as a free input or output of the owning function block, and two flags that hide its input or
 * output side. Setting either free-connector flag to a new value tells the port's function block
 * to add or remove the connector as a free connector, then raises a change notification for the
 * matching brush. The brushes are computed on each read from the connector's virtual connection
 * group and those flags. DeSerialize restores the flags through the same setters, so function
 * block notifications fire while loading. Dispose clears the flags before it drops `port` and
 * `conn`, because the setters need both.
 */
namespace Lorralor.Assemble.Model.Connect
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Windows;
    using System.Windows.Media;
    using Lorralor.Assemble.Model.Ports;
    using Lorralor.Assemble.Model.Serializer;

    public class PortConnectorEntry : ISerializeMfc, INotifyPropertyChanged, IDisposable
    {
        //-------------------------------------------------------------------------
        // Member
        //-------------------------------------------------------------------------
        #region member
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion member

        //-------------------------------------------------------------------------
        // Protected
        //-------------------------------------------------------------------------
        #region protected
        protected virtual void OnPropertyChanged(String propertyName)
        {
            // The event is raised only when at least one handler is attached.
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion protected

        //-------------------------------------------------------------------------
        // User Interface
        //-------------------------------------------------------------------------
		#region User Interface
		public Brush InputConnectorBrush
		{
			get
			{
                return CreateConnectorBrush(true);
			}
        }
        public Brush OutputConnectorBrush
        {
            get
            {
                return CreateConnectorBrush(false);
            }
        }
        /// <summary>
        /// Computes a fresh choice on every read, so a flag change only shows up after a matching
        /// PropertyChanged notification makes a bound view read the brush again.
        /// </summary>
        private Brush CreateConnectorBrush(bool isInput)
        {
            if (!isInput)
            {
                // Output priority: virtual group plus free output gives DarkViolet, virtual group
                // alone gives Blue, free output alone gives Red, otherwise the schema's shared
                // output brush is used.
                if (!String.IsNullOrEmpty(Connector.VirtualConnectionGroup) && IsFBOutput)
                    return Brushes.DarkViolet;
                else if (!String.IsNullOrEmpty(Connector.VirtualConnectionGroup))
                    return Brushes.Blue;
                else if (IsFBOutput)
                    return Brushes.Red;
                else if (port.FunctionBlock.Schema.ConnectorOutputBrush == null)
                    port.FunctionBlock.Schema.ConnectorOutputBrush = new SolidColorBrush(Colors.Gray);
                // Reached for plain outputs and after the lazy creation above; the gray brush is
                // stored on the schema, so later calls for any output of that schema return the
                // same instance until the schema's brush is replaced.
                return port.FunctionBlock.Schema.ConnectorOutputBrush;
            }
            else
            {
                // Input priority mirrors the output side: DarkViolet, then Blue, then Green for a
                // free input, and White for a plain input.
                if (!String.IsNullOrEmpty(Connector.VirtualConnectionGroup) && IsFBInput)
                    return Brushes.DarkViolet;
                else if (!String.IsNullOrEmpty(Connector.VirtualConnectionGroup))
                    return Brushes.Blue;
                else if (IsFBInput)
                    return Brushes.Green;
                else
                    return Brushes.White;
            }
        }

		public UIElement ConnectorToolTip
		{
            // The cast is needed because the value is held as `object`; the setter raises
            // ConnectorToolTip so bindings refresh.
            get { return (UIElement)connToolTip; }
            set
            {
                connToolTip = value;
                OnPropertyChanged("ConnectorToolTip");
            }
        }
		#endregion User Interface

		//-------------------------------------------------------------------------
		// Member
		//-------------------------------------------------------------------------
		byte order;
		PortConnector conn;
		// Held as object, so the runtime loads this class where WPF is missing (Mono).
		object connToolTip;
		public byte Order { get { return order; } }
		public PortConnector Connector { get { return conn; } }

		/// <summary>
		/// True when this connector is exposed on the function block as a free input or free
		/// output; CreateFBArray and Remove in the list read these flags.
		/// </summary>
		bool isFBInput, isFBOutput;
		public bool IsFBInput
		{
			get { return isFBInput; }
			set
			{
				// Acts only on a real change, so setting the same value twice never registers or
				// unregisters the connector twice; it requires `port` and its FunctionBlock to be
				// non-null.
				if( isFBInput != value )
				{
					isFBInput = value;
					if( isFBInput )
						port.FunctionBlock.OnFreeConnectorAdded( conn );
					else 
						port.FunctionBlock.OnFreeConnectorRemoved( new PortConnector[] { conn } );
                    OnPropertyChanged("InputConnectorBrush");
                }
			}
		}
		public bool IsFBOutput
		{
			get { return isFBOutput; }
			set
			{
				if( isFBOutput != value )
				{
					isFBOutput = value;
					if( isFBOutput )
						port.FunctionBlock.OnFreeConnectorAdded( conn );
					else
						port.FunctionBlock.OnFreeConnectorRemoved( new PortConnector[] { conn } );
                    OnPropertyChanged("OutputConnectorBrush");
                }
			}
		}

		PortBaseMfc port;
		PortBaseMfc fbPort;
		public PortBaseMfc FbPort
		{
			get { return fbPort; }
			set { fbPort = value; }
		}

		public bool UseParameter
		{
			// A parameter connector is usable only when neither side is hidden; either hide flag
			// suppresses it.
			get { return conn.IsParameter && !hideInput && !hideOutput; }
		}
		public bool UseInput
		{
			get { return conn.IsInput && !hideInput; }
		}
		bool hideInput;
		public bool UseOutput
		{
			get { return conn.IsOutput && !hideOutput; }
		}
		bool hideOutput;

		/// <summary>
		/// Written first by Serialize; DeSerialize accepts only this exact value and throws for any
		/// other.
		/// </summary>
		private byte m_iSerVersion = 2;

		public PortConnectorEntry( PortBaseMfc port, byte order, PortConnector connector, bool hideInput, bool hideOutput )
		{
			this.port = port;
			this.order = order;
			this.conn = connector;
			// Both flags already start false, so these setter calls make no change and never reach
			// the function block during construction.
			this.IsFBInput = false;
			this.IsFBOutput = false;
			this.hideInput = hideInput;
			this.hideOutput = hideOutput;
		}

		//-------------------------------------------------------------------------
		// ISerializeMfc Implementation
		//-------------------------------------------------------------------------
		public void Serialize( SerializeMfc serializer, Stream stream )
		{
			// Stream layout is five bytes: version, free input, free output, hide input, hide
			// output; DeSerialize reads them in the same order.
			stream.WriteByte( m_iSerVersion );
			stream.WriteByte( serializer.SerializeBoolToByte( IsFBInput ) );
			stream.WriteByte( serializer.SerializeBoolToByte( IsFBOutput ) );
			stream.WriteByte( serializer.SerializeBoolToByte( this.hideInput ) );
			stream.WriteByte( serializer.SerializeBoolToByte( this.hideOutput ) );
		}
		public void DeSerialize( SerializeMfc serializer, Stream stream )
		{
			byte iVersion = (byte)stream.ReadByte();
			if( iVersion == m_iSerVersion )
			{
				// Restored through the property setters, so a flag read as true registers the
				// connector with the function block.
				IsFBInput = serializer.DeSerializeBool( stream );
				IsFBOutput = serializer.DeSerializeBool( stream );
				this.hideInput = serializer.DeSerializeBool( stream );
				this.hideOutput = serializer.DeSerializeBool( stream );
			}
			else
				throw new NotSupportedException( "Unbekannte Version für PortConnectorEntry.DeSerialize:" + iVersion.ToString() );
		}

		public void Dispose()
		{
			// Resetting the flags first unregisters a free connector from the function block while
			// `port` and `conn` are still set.
			IsFBInput = false;
			IsFBOutput= false;
			port = null;
			FbPort = null;
			if( conn != null )
			{
				conn = null;
			}
		}


        //*********************************************************************
        // Refresh brushes after connection status change
        //*********************************************************************
        public void RefreshConnectorBrush()
        {
            // Parameter connectors use the input brush, so a connector that is both input and
            // parameter raises InputConnectorBrush twice.
            if (Connector.IsInput)
                OnPropertyChanged("InputConnectorBrush");
            if (Connector.IsOutput)
                OnPropertyChanged("OutputConnectorBrush");
            if (Connector.IsParameter)
                OnPropertyChanged("InputConnectorBrush");
        }
    }
}
