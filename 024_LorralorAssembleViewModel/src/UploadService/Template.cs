using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Windows.Media;

namespace Lorralor.Assemble.ViewModel.UploadService
{
	[Serializable()]
	[DebuggerStepThrough()]
	[GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
	[DataContract(Name="Template", Namespace="http://schemas.datacontract.org/2004/07/Lorralor.Assemble.Model.Database", IsReference=true)]
	public class Template : BaseEntity
	{
		[OptionalField()]
		private string DescriptionField;

		[DataMember()]
		public string Description
		{
			get
			{
				return this.DescriptionField;
			}
			set
			{
				if ((object.ReferenceEquals(this.DescriptionField, value) != true))
				{
					this.DescriptionField = value;
					this.RaisePropertyChanged(j.eq(-1740056824));
				}
			}
		}

		[OptionalField()]
		private string DescriptionImageField;

		[DataMember()]
		public string DescriptionImage
		{
			get
			{
				return this.DescriptionImageField;
			}
			set
			{
				if ((object.ReferenceEquals(this.DescriptionImageField, value) != true))
				{
					this.DescriptionImageField = value;
					this.RaisePropertyChanged(j.eq(-1740002177));
				}
			}
		}

		[OptionalField()]
		private ImageSource ImageSourceField;

		[DataMember()]
		public ImageSource ImageSource
		{
			get
			{
				return this.ImageSourceField;
			}
			set
			{
				if ((object.ReferenceEquals(this.ImageSourceField, value) != true))
				{
					this.ImageSourceField = value;
					this.RaisePropertyChanged(j.eq(-1740057523));
				}
			}
		}

		[OptionalField()]
		private System.DateTime LastChangeField;

		[DataMember()]
		public System.DateTime LastChange
		{
			get
			{
				return this.LastChangeField;
			}
			set
			{
				if ((this.LastChangeField.Equals(value) != true))
				{
					this.LastChangeField = value;
					this.RaisePropertyChanged(j.eq(-1740002218));
				}
			}
		}

		[OptionalField()]
		private int LastChangeUserField;

		[DataMember()]
		public int LastChangeUser
		{
			get
			{
				return this.LastChangeUserField;
			}
			set
			{
				if ((this.LastChangeUserField.Equals(value) != true))
				{
					this.LastChangeUserField = value;
					this.RaisePropertyChanged(j.eq(-1740002265));
				}
			}
		}

		[OptionalField()]
		private string NameField;

		[DataMember()]
		public string Name
		{
			get
			{
				return this.NameField;
			}
			set
			{
				if ((object.ReferenceEquals(this.NameField, value) != true))
				{
					this.NameField = value;
					this.RaisePropertyChanged(j.eq(-1740058632));
				}
			}
		}

		[OptionalField()]
		private System.Guid TemplateIDField;

		[DataMember()]
		public System.Guid TemplateID
		{
			get
			{
				return this.TemplateIDField;
			}
			set
			{
				if ((this.TemplateIDField.Equals(value) != true))
				{
					this.TemplateIDField = value;
					this.RaisePropertyChanged(j.eq(-1740002244));
				}
			}
		}
	}
}
