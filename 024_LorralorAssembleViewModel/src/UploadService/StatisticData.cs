using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Lorralor.Assemble.ViewModel.UploadService
{
	[Serializable()]
	[DebuggerStepThrough()]
	[GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
	[DataContract(Name="StatisticData", Namespace="http://schemas.datacontract.org/2004/07/Multiserver.Core.Domain.Futus")]
	public class StatisticData : BaseEntity
	{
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
		private byte[] DataField;

		[DataMember()]
		public byte[] Data
		{
			get
			{
				return this.DataField;
			}
			set
			{
				if ((object.ReferenceEquals(this.DataField, value) != true))
				{
					this.DataField = value;
					this.RaisePropertyChanged(j.eq(-1740002161));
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
		private DateTime LastChangeDateField;

		[DataMember()]
		public DateTime LastChangeDate
		{
			get
			{
				return this.LastChangeDateField;
			}
			set
			{
				if ((this.LastChangeDateField.Equals(value) != true))
				{
					this.LastChangeDateField = value;
					this.RaisePropertyChanged(j.eq(-1740002150));
				}
			}
		}

		[OptionalField()]
		private DateTime TimestampField;

		[DataMember()]
		public DateTime Timestamp
		{
			get
			{
				return this.TimestampField;
			}
			set
			{
				if ((this.TimestampField.Equals(value) != true))
				{
					this.TimestampField = value;
					this.RaisePropertyChanged(j.eq(-1740002193));
				}
			}
		}
	}
}
