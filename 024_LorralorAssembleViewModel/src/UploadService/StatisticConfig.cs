using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Lorralor.Assemble.ViewModel.UploadService
{
	[Serializable()]
	[DebuggerStepThrough()]
	[GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
	[DataContract(Name="StatisticConfig", Namespace="http://schemas.datacontract.org/2004/07/Multiserver.Core.Domain.Futus")]
	public class StatisticConfig : BaseEntity
	{
		[OptionalField()]
		private byte ConIdField;

		[DataMember]
		public byte ConId
		{
			get
			{
				return this.ConIdField;
			}
			set
			{
				if ((this.ConIdField.Equals(value) != true))
				{
					this.ConIdField = value;
					this.RaisePropertyChanged(j.eq(-1740060249));
				}
			}
		}

		[OptionalField()]
		private System.Guid ControlSystemIDField;

		[DataMember()]
		public System.Guid ControlSystemID
		{
			get
			{
				return this.ControlSystemIDField;
			}
			set
			{
				if ((this.ControlSystemIDField.Equals(value) != true))
				{
					this.ControlSystemIDField = value;
					this.RaisePropertyChanged(j.eq(-1740010346));
				}
			}
		}

		[OptionalField()]
		private short FBAddressField;

		[DataMember()]
		public short FBAddress
		{
			get
			{
				return this.FBAddressField;
			}
			set
			{
				if ((this.FBAddressField.Equals(value) != true))
				{
					this.FBAddressField = value;
					this.RaisePropertyChanged(j.eq(-1740060172));
				}
			}
		}

		[OptionalField()]
		private FunctionBlock FunctionBlockField;

		[DataMember()]
		public FunctionBlock FunctionBlock
		{
			get
			{
				return this.FunctionBlockField;
			}
			set
			{
				if ((object.ReferenceEquals(this.FunctionBlockField, value) != true))
				{
					this.FunctionBlockField = value;
					this.RaisePropertyChanged(j.eq(-1740056521));
				}
			}
		}

		[OptionalField()]
		private System.Guid FunctionBlockIDField;

		[DataMember()]
		public System.Guid FunctionBlockID
		{
			get
			{
				return this.FunctionBlockIDField;
			}
			set
			{
				if ((this.FunctionBlockIDField.Equals(value) != true))
				{
					this.FunctionBlockIDField = value;
					this.RaisePropertyChanged(j.eq(-1740007733));
				}
			}
		}

		[OptionalField()]
		private Nullable<System.Double> HistoryIntervalField;

		[DataMember()]
		public Nullable<System.Double> HistoryInterval
		{
			get
			{
				return this.HistoryIntervalField;
			}
			set
			{
				if ((this.HistoryIntervalField.Equals(value) != true))
				{
					this.HistoryIntervalField = value;
					this.RaisePropertyChanged(j.eq(-1740002144));
				}
			}
		}

		[OptionalField()]
		private Nullable<DateTime> LastModifiedField;

		[DataMember()]
		public Nullable<DateTime> LastModified
		{
			get
			{
				return this.LastModifiedField;
			}
			set
			{
				if ((this.LastModifiedField.Equals(value) != true))
				{
					this.LastModifiedField = value;
					this.RaisePropertyChanged(j.eq(-1740006750));
				}
			}
		}

		[OptionalField()]
		private Nullable<System.Double> NewHistoryIntervalField;

		[DataMember()]
		public Nullable<System.Double> NewHistoryInterval
		{
			get
			{
				return this.NewHistoryIntervalField;
			}
			set
			{
				if ((this.NewHistoryIntervalField.Equals(value) != true))
				{
					this.NewHistoryIntervalField = value;
					this.RaisePropertyChanged(j.eq(-1740002122));
				}
			}
		}

		[OptionalField()]
		private bool SendToMfField;

		[DataMember()]
		public bool SendToMf
		{
			get
			{
				return this.SendToMfField;
			}
			set
			{
				if ((this.SendToMfField.Equals(value) != true))
				{
					this.SendToMfField = value;
					this.RaisePropertyChanged(j.eq(-1740006773));
				}
			}
		}
	}
}
