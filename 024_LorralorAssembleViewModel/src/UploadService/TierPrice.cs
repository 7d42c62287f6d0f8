using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Lorralor.Assemble.ViewModel.UploadService
{
	[Serializable()]
	[DebuggerStepThrough()]
	[GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
	[DataContract(Name="TierPrice", Namespace="http://schemas.datacontract.org/2004/07/Multiserver.Core.Domain.Catalog")]
	public class TierPrice : BaseEntity
	{
		[OptionalField()]
		private TierPriceCalculationMethod CalculationMethodField;

		[DataMember()]
		public TierPriceCalculationMethod CalculationMethod
		{
			get
			{
				return this.CalculationMethodField;
			}
			set
			{
				if ((this.CalculationMethodField.Equals(value) != true))
				{
					this.CalculationMethodField = value;
					this.RaisePropertyChanged(j.eq(-1740002291));
				}
			}
		}

		[OptionalField()]
		private Nullable<int> CustomerRoleIdField;

		[DataMember()]
		public Nullable<int> CustomerRoleId
		{
			get
			{
				return this.CustomerRoleIdField;
			}
			set
			{
				if ((this.CustomerRoleIdField.Equals(value) != true))
				{
					this.CustomerRoleIdField = value;
					this.RaisePropertyChanged(j.eq(-1740000283));
				}
			}
		}

		[OptionalField()]
		private decimal PriceField;

		[DataMember()]
		public decimal Price
		{
			get
			{
				return this.PriceField;
			}
			set
			{
				if ((this.PriceField.Equals(value) != true))
				{
					this.PriceField = value;
					this.RaisePropertyChanged(j.eq(-1740004156));
				}
			}
		}

		[OptionalField()]
		private int ProductIdField;

		[DataMember()]
		public int ProductId
		{
			get
			{
				return this.ProductIdField;
			}
			set
			{
				if ((this.ProductIdField.Equals(value) != true))
				{
					this.ProductIdField = value;
					this.RaisePropertyChanged(j.eq(-1740006356));
				}
			}
		}

		[OptionalField()]
		private int QuantityField;

		[DataMember()]
		public int Quantity
		{
			get
			{
				return this.QuantityField;
			}
			set
			{
				if ((this.QuantityField.Equals(value) != true))
				{
					this.QuantityField = value;
					this.RaisePropertyChanged(j.eq(-1740088816));
				}
			}
		}

		[OptionalField()]
		private int StoreIdField;

		[DataMember()]
		public int StoreId
		{
			get
			{
				return this.StoreIdField;
			}
			set
			{
				if ((this.StoreIdField.Equals(value) != true))
				{
					this.StoreIdField = value;
					this.RaisePropertyChanged(j.eq(-1740008241));
				}
			}
		}
	}
}
