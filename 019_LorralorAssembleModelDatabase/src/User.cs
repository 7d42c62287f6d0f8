/*
 * Defines the User entity for an Entity Framework object context. Each scalar property keeps its
 * value in a private backing field and wraps every assignment in ReportPropertyChanging and
 * ReportPropertyChanged, so the change tracker and any PropertyChanged listeners see it.
 * CreateUser builds a new instance with every non-nullable property filled in and leaves the
 * nullable ones null. The relationship properties hold no fields of their own; each call goes to
 * the RelationshipManager by association name, so ControlSystem, StatisticUserViews,
 * UserToMessageData and Customer reflect whatever the context has loaded or attached. As a
 * DataContract with IsReference=true, a User and its UserToMessageData rows can point at each
 * other and still serialize once each.
 */
using System;
using System.ComponentModel;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;
namespace Lorralor.Assemble.Model.Database
{
	/// <summary>
	/// The EdmEntityType namespace and name bind this class to the conceptual model type, and the
	/// association strings used by the navigation properties below are qualified with the same
	/// namespace.
	/// </summary>
	[global::System.Serializable, global::System.Data.Objects.DataClasses.EdmEntityType(NamespaceName="Lorralor.Assemble.Model.Database", Name="User")]
	[global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
	public class User : global::System.Data.Objects.DataClasses.EntityObject
	{
		/// <summary>
		/// Backing field for the only key property of User, so this Guid alone is the identity the
		/// context uses to track and attach the instance.
		/// </summary>
		private Guid _UserID;

		/// <summary>
		/// Nullable Guids like this one stay null unless assigned, because CreateUser never sets
		/// them.
		/// </summary>
		private global::System.Nullable<Guid> _AssembleID;

		private string _Username;

		private string _Password;

		private bool _IsActive;

		private string _Email;

		private global::System.Nullable<Guid> _ParentUserID;

		private int _UserTypeID;

		private string _Firstname;

		private string _Lastname;

		private string _Phone;

		private string _Mobile;

		private int _RoleID;

		private string _Company;

		/// <summary>
		/// Stored as a byte, so the value is limited to the range 0 to 255.
		/// </summary>
		private byte _WrongLoginCount;

		private bool _AllowUpload;

		private global::System.Nullable<Guid> _OverviewID;

		private string _OverviewTabs;

		private global::System.Nullable<bool> _OverviewSeeAll;

		private byte _Language;

		private global::System.Nullable<Guid> _ImageID;

		public User()
		{
		}

		/// <summary>
		/// Assigns the ten non-nullable properties through their setters, so the change
		/// notifications fire and a null username, password or email throws exactly as a direct
		/// assignment would. AssembleID, ParentUserID, Firstname, Lastname, Phone, Mobile, Company
		/// and the Overview and Image members stay null.
		/// </summary>
		public static User CreateUser(Guid userID, string username, string password, bool isActive, string email, int userTypeID, int roleID, byte wrongLoginCount, bool allowUpload, byte language)
		{
			User user = new User
			{
				UserID = userID,
				Username = username,
				Password = password,
				IsActive = isActive,
				Email = email,
				UserTypeID = userTypeID,
				RoleID = roleID,
				WrongLoginCount = wrongLoginCount,
				AllowUpload = allowUpload,
				Language = language
			};
			return user;
		}


		[global::System.Data.Objects.DataClasses.EdmScalarProperty(EntityKeyProperty=true, IsNullable=false), DataMember()]
		public Guid UserID
		{
			get
			{
				return this._UserID;
			}
			set
			{
				// The key setter reports only a real change, because the context rejects a
				// reported change to the key of a tracked entity; assigning the Guid it already
				// holds therefore does nothing and stays harmless.
				if (this._UserID != value)
				{
					this.ReportPropertyChanging("UserID");
					this._UserID = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
					this.ReportPropertyChanged("UserID");
				}
			}
		}

		[global::System.Data.Objects.DataClasses.EdmScalarProperty(EntityKeyProperty=false, IsNullable=true), DataMember()]
		public global::System.Nullable<Guid> AssembleID
		{
			get
			{
				return this._AssembleID;
			}
			set
			{
				// Non-key setters report without comparing, so assigning the current value still
				// passes through both change notifications.
				this.ReportPropertyChanging("AssembleID");
				this._AssembleID = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
				this.ReportPropertyChanged("AssembleID");
			}
		}

		[global::System.Data.Objects.DataClasses.EdmScalarProperty(EntityKeyProperty=false, IsNullable=false), DataMember()]
		public string Username
		{
			get
			{
				return this._Username;
			}
			set
			{
				this.ReportPropertyChanging("Username");
				// Passing false makes SetValidValue throw a ConstraintException on null, which
				// matches IsNullable=false on the attribute; Password and Email use the same
				// check.
				this._Username = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false);
				this.ReportPropertyChanged("Username");
			}
		}

		[global::System.Data.Objects.DataClasses.EdmScalarProperty(EntityKeyProperty=false, IsNullable=false), DataMember()]
		public string Password
		{
			get
			{
				return this._Password;
			}
			set
			{
				this.ReportPropertyChanging("Password");
				this._Password = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false);
				this.ReportPropertyChanged("Password");
			}
		}

		[global::System.Data.Objects.DataClasses.EdmScalarProperty(EntityKeyProperty=false, IsNullable=false), DataMember()]
		public bool IsActive
		{
			get
			{
				return this._IsActive;
			}
			set
			{
				this.ReportPropertyChanging("IsActive");
				this._IsActive = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
				this.ReportPropertyChanged("IsActive");
			}
		}

		[global::System.Data.Objects.DataClasses.EdmScalarProperty(EntityKeyProperty=false, IsNullable=false), DataMember()]
		public string Email
		{
			get
			{
				return this._Email;
			}
			set
			{
				this.ReportPropertyChanging("Email");
				this._Email = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false);
				this.ReportPropertyChanged("Email");
			}
		}

		[global::System.Data.Objects.DataClasses.EdmScalarProperty(EntityKeyProperty=false, IsNullable=true), DataMember()]
		public global::System.Nullable<Guid> ParentUserID
		{
			get
			{
				return this._ParentUserID;
			}
			set
			{
				this.ReportPropertyChanging("ParentUserID");
				this._ParentUserID = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
				this.ReportPropertyChanged("ParentUserID");
			}
		}

		[global::System.Data.Objects.DataClasses.EdmScalarProperty(EntityKeyProperty=false, IsNullable=false), DataMember()]
		public int UserTypeID
		{
			get
			{
				return this._UserTypeID;
			}
			set
			{
				this.ReportPropertyChanging("UserTypeID");
				this._UserTypeID = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
				this.ReportPropertyChanged("UserTypeID");
			}
		}

		[global::System.Data.Objects.DataClasses.EdmScalarProperty(EntityKeyProperty=false, IsNullable=true), DataMember()]
		public string Firstname
		{
			get
			{
				return this._Firstname;
			}
			set
			{
				this.ReportPropertyChanging("Firstname");
				// Passing true lets null through, matching the nullable column; Lastname, Phone,
				// Mobile, Company and OverviewTabs do the same.
				this._Firstname = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
				this.ReportPropertyChanged("Firstname");
			}
		}

		[global::System.Data.Objects.DataClasses.EdmScalarProperty(EntityKeyProperty=false, IsNullable=true), DataMember()]
		public string Lastname
		{
			get
			{
				return this._Lastname;
			}
			set
			{
				this.ReportPropertyChanging("Lastname");
				this._Lastname = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
				this.ReportPropertyChanged("Lastname");
			}
		}

		[global::System.Data.Objects.DataClasses.EdmScalarProperty(EntityKeyProperty=false, IsNullable=true), DataMember()]
		public string Phone
		{
			get
			{
				return this._Phone;
			}
			set
			{
				this.ReportPropertyChanging("Phone");
				this._Phone = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
				this.ReportPropertyChanged("Phone");
			}
		}

		[global::System.Data.Objects.DataClasses.EdmScalarProperty(EntityKeyProperty=false, IsNullable=true), DataMember()]
		public string Mobile
		{
			get
			{
				return this._Mobile;
			}
			set
			{
				this.ReportPropertyChanging("Mobile");
				this._Mobile = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
				this.ReportPropertyChanged("Mobile");
			}
		}

		[global::System.Data.Objects.DataClasses.EdmScalarProperty(EntityKeyProperty=false, IsNullable=false), DataMember()]
		public int RoleID
		{
			get
			{
				return this._RoleID;
			}
			set
			{
				this.ReportPropertyChanging("RoleID");
				this._RoleID = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
				this.ReportPropertyChanged("RoleID");
			}
		}

		[global::System.Data.Objects.DataClasses.EdmScalarProperty(EntityKeyProperty=false, IsNullable=true), DataMember()]
		public string Company
		{
			get
			{
				return this._Company;
			}
			set
			{
				this.ReportPropertyChanging("Company");
				this._Company = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
				this.ReportPropertyChanged("Company");
			}
		}

		[global::System.Data.Objects.DataClasses.EdmScalarProperty(EntityKeyProperty=false, IsNullable=false), DataMember()]
		public byte WrongLoginCount
		{
			get
			{
				return this._WrongLoginCount;
			}
			set
			{
				this.ReportPropertyChanging("WrongLoginCount");
				this._WrongLoginCount = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
				this.ReportPropertyChanged("WrongLoginCount");
			}
		}

		[global::System.Data.Objects.DataClasses.EdmScalarProperty(EntityKeyProperty=false, IsNullable=false), DataMember()]
		public bool AllowUpload
		{
			get
			{
				return this._AllowUpload;
			}
			set
			{
				this.ReportPropertyChanging("AllowUpload");
				this._AllowUpload = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
				this.ReportPropertyChanged("AllowUpload");
			}
		}

		[global::System.Data.Objects.DataClasses.EdmScalarProperty(EntityKeyProperty=false, IsNullable=true), DataMember()]
		public global::System.Nullable<Guid> OverviewID
		{
			get
			{
				return this._OverviewID;
			}
			set
			{
				this.ReportPropertyChanging("OverviewID");
				this._OverviewID = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
				this.ReportPropertyChanged("OverviewID");
			}
		}

		[global::System.Data.Objects.DataClasses.EdmScalarProperty(EntityKeyProperty=false, IsNullable=true), DataMember()]
		public string OverviewTabs
		{
			get
			{
				return this._OverviewTabs;
			}
			set
			{
				this.ReportPropertyChanging("OverviewTabs");
				this._OverviewTabs = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
				this.ReportPropertyChanged("OverviewTabs");
			}
		}

		[global::System.Data.Objects.DataClasses.EdmScalarProperty(EntityKeyProperty=false, IsNullable=true), DataMember()]
		public global::System.Nullable<bool> OverviewSeeAll
		{
			get
			{
				return this._OverviewSeeAll;
			}
			set
			{
				this.ReportPropertyChanging("OverviewSeeAll");
				this._OverviewSeeAll = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
				this.ReportPropertyChanged("OverviewSeeAll");
			}
		}

		[global::System.Data.Objects.DataClasses.EdmScalarProperty(EntityKeyProperty=false, IsNullable=false), DataMember()]
		public byte Language
		{
			get
			{
				return this._Language;
			}
			set
			{
				this.ReportPropertyChanging("Language");
				this._Language = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
				this.ReportPropertyChanged("Language");
			}
		}

		[global::System.Data.Objects.DataClasses.EdmScalarProperty(EntityKeyProperty=false, IsNullable=true), DataMember()]
		public global::System.Nullable<Guid> ImageID
		{
			get
			{
				return this._ImageID;
			}
			set
			{
				this.ReportPropertyChanging("ImageID");
				this._ImageID = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
				this.ReportPropertyChanged("ImageID");
			}
		}

		/// <summary>
		/// The getter returns the related collection kept by the RelationshipManager for this
		/// association end, so its contents depend on what has been loaded or added. XmlIgnore and
		/// SoapIgnore keep it out of XML and SOAP output, while DataMember still includes it in
		/// DataContract serialization.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmRelationshipNavigationProperty("Lorralor.Assemble.Model.Database", "ControlSystemToUser", "ControlSystem"), XmlIgnore(), DataMember(), SoapIgnore()]
		public EntityCollection<ControlSystem> ControlSystem
		{
			get
			{
				return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<ControlSystem>("Lorralor.Assemble.Model.Database.ControlSystemToUser", "ControlSystem");
			}
			set
			{
				// A null assignment is ignored. A non-null collection, such as one built by
				// DataContract deserialization, is handed to InitializeRelatedCollection and
				// becomes this end of the association.
				if ((value != null))
				{
					((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<ControlSystem>("Lorralor.Assemble.Model.Database.ControlSystemToUser", "ControlSystem", value);
				}
			}
		}

		/// <summary>
		/// Same pattern as ControlSystem, for the FK_StatisticUserViews_User1 association.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmRelationshipNavigationProperty("Lorralor.Assemble.Model.Database", "FK_StatisticUserViews_User1", "StatisticUserViews"), XmlIgnore(), DataMember(), SoapIgnore()]
		public EntityCollection<StatisticUserViews> StatisticUserViews
		{
			get
			{
				return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<StatisticUserViews>("Lorralor.Assemble.Model.Database.FK_StatisticUserViews_User1", "StatisticUserViews");
			}
			set
			{
				if ((value != null))
				{
					((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<StatisticUserViews>("Lorralor.Assemble.Model.Database.FK_StatisticUserViews_User1", "StatisticUserViews", value);
				}
			}
		}

		/// <summary>
		/// The other end of UserToMessageData.User, so adding a row here and setting that row's
		/// User both describe the same relationship.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmRelationshipNavigationProperty("Lorralor.Assemble.Model.Database", "FK_UserToMessageData_User", "UserToMessageData"), XmlIgnore(), DataMember(), SoapIgnore()]
		public EntityCollection<UserToMessageData> UserToMessageData
		{
			get
			{
				return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<UserToMessageData>("Lorralor.Assemble.Model.Database.FK_UserToMessageData_User", "UserToMessageData");
			}
			set
			{
				if ((value != null))
				{
					((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<UserToMessageData>("Lorralor.Assemble.Model.Database.FK_UserToMessageData_User", "UserToMessageData", value);
				}
			}
		}

		[global::System.Data.Objects.DataClasses.EdmRelationshipNavigationProperty("Lorralor.Assemble.Model.Database", "FK_User_Customer", "Customer")]
        [XmlIgnore(), SoapIgnore(), DataMember()]
		public Customer Customer
		{
			get
			{
				// Reads the Value of the EntityReference, which is null when no Customer is
				// attached or loaded.
				return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Customer>("Lorralor.Assemble.Model.Database.FK_User_Customer", "Customer").Value;
			}
			// Writing Value changes the relationship itself, and assigning null removes it.
			set
			{
				((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Customer>("Lorralor.Assemble.Model.Database.FK_User_Customer", "Customer").Value = value;
			}
		}

		/// <summary>
		/// Exposes the EntityReference object itself rather than the Customer, for callers that
		/// need the reference. Browsable(false) hides it from designers.
		/// </summary>
		[BrowsableAttribute(false), DataMember()]
		public global::System.Data.Objects.DataClasses.EntityReference<Customer> CustomerReference
		{
			get
			{
				return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Customer>("Lorralor.Assemble.Model.Database.FK_User_Customer", "Customer");
			}
			set
			{
				// As with the collection setters, null is ignored and a non-null reference
				// replaces the relationship's reference end.
				if ((value != null))
				{
					((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Customer>("Lorralor.Assemble.Model.Database.FK_User_Customer", "Customer", value);
				}
			}
		}
	}
}
