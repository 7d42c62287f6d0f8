/*
 * Maps the UserToMessageData entity. Its identity is the combination of six properties: user,
 * control system, result type, message, function block and FB address. Each setter for those key
 * parts skips the change notifications when the value is unchanged, while SendSms and SendEmail
 * report every assignment. The User property and UserReference resolve through the
 * RelationshipManager using FK_UserToMessageData_User, the association that User.UserToMessageData
 * exposes from the other side.
 */
using System;
using System.ComponentModel;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;
namespace Lorralor.Assemble.Model.Database
{
	[global::System.Serializable, global::System.Runtime.Serialization.DataContractAttribute(IsReference=true), global::System.Data.Objects.DataClasses.EdmEntityType(NamespaceName="Lorralor.Assemble.Model.Database", Name="UserToMessageData")]
	public class UserToMessageData : global::System.Data.Objects.DataClasses.EntityObject
	{
		/// <summary>
		/// First of six key fields, and identity is all six taken together. For example, two rows
		/// may share the same UserID and ControlSystemID as long as MessageID or another key part
		/// differs.
		/// </summary>
		private Guid _UserID;

		private Guid _ControlSystemID;

		private byte _ResultType;

		private int _MessageID;

		private Guid _FunctionBlockID;

		/// <summary>
		/// Key part held as a 16-bit signed value, so it ranges from -32768 to 32767.
		/// </summary>
		private short _FBAddress;

		private bool _SendSms;

		private bool _SendEmail;

		public UserToMessageData()
		{
		}

		/// <summary>
		/// Fills all eight scalar properties, the key parts included, since none of them is
		/// nullable. The relationships are left unset, so User reads null until the reference is
		/// assigned or loaded.
		/// </summary>
		public static UserToMessageData CreateUserToMessageData(Guid userID, Guid controlSystemID, byte resultType, int messageID, Guid functionBlockID, short fBAddress, bool sendSms, bool sendEmail)
		{
			UserToMessageData userToMessageData = new UserToMessageData
			{
				UserID = userID,
				ControlSystemID = controlSystemID,
				ResultType = resultType,
				MessageID = messageID,
				FunctionBlockID = functionBlockID,
				FBAddress = fBAddress,
				SendSms = sendSms,
				SendEmail = sendEmail
			};
			return userToMessageData;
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
				// Each key setter is guarded the same way, because reporting a change to a key on
				// a tracked entity is rejected by the context.
				if (this._UserID != value)
				{
					this.ReportPropertyChanging("UserID");
					this._UserID = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
					this.ReportPropertyChanged("UserID");
				}
			}
		}

		[global::System.Data.Objects.DataClasses.EdmScalarProperty(EntityKeyProperty=true, IsNullable=false), DataMember()]
		public Guid ControlSystemID
		{
			get
			{
				return this._ControlSystemID;
			}
			set
			{
				if (this._ControlSystemID != value)
				{
					this.ReportPropertyChanging("ControlSystemID");
					this._ControlSystemID = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
					this.ReportPropertyChanged("ControlSystemID");
				}
			}
		}

		[global::System.Data.Objects.DataClasses.EdmScalarProperty(EntityKeyProperty=true, IsNullable=false), DataMember()]
		public byte ResultType
		{
			get
			{
				return this._ResultType;
			}
			set
			{
				if (this._ResultType != value)
				{
					this.ReportPropertyChanging("ResultType");
					this._ResultType = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
					this.ReportPropertyChanged("ResultType");
				}
			}
		}

		[global::System.Data.Objects.DataClasses.EdmScalarProperty(EntityKeyProperty=true, IsNullable=false), DataMember()]
		public int MessageID
		{
			get
			{
				return this._MessageID;
			}
			set
			{
				if (this._MessageID != value)
				{
					this.ReportPropertyChanging("MessageID");
					this._MessageID = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
					this.ReportPropertyChanged("MessageID");
				}
			}
		}

		[global::System.Data.Objects.DataClasses.EdmScalarProperty(EntityKeyProperty=true, IsNullable=false), DataMember()]
		public Guid FunctionBlockID
		{
			get
			{
				return this._FunctionBlockID;
			}
			set
			{
				if (this._FunctionBlockID != value)
				{
					this.ReportPropertyChanging("FunctionBlockID");
					this._FunctionBlockID = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
					this.ReportPropertyChanged("FunctionBlockID");
				}
			}
		}

		[global::System.Data.Objects.DataClasses.EdmScalarProperty(EntityKeyProperty=true, IsNullable=false), DataMember()]
		public short FBAddress
		{
			get
			{
				return this._FBAddress;
			}
			set
			{
				if (this._FBAddress != value)
				{
					this.ReportPropertyChanging("FBAddress");
					this._FBAddress = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
					this.ReportPropertyChanged("FBAddress");
				}
			}
		}

		[global::System.Data.Objects.DataClasses.EdmScalarProperty(EntityKeyProperty=false, IsNullable=false), DataMember()]
		public bool SendSms
		{
			get
			{
				return this._SendSms;
			}
			set
			{
				// Not a key property, so it reports on every assignment, even one that does not
				// change the value.
				this.ReportPropertyChanging("SendSms");
				this._SendSms = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
				this.ReportPropertyChanged("SendSms");
			}
		}

		[global::System.Data.Objects.DataClasses.EdmScalarProperty(EntityKeyProperty=false, IsNullable=false), DataMember()]
		public bool SendEmail
		{
			get
			{
				return this._SendEmail;
			}
			set
			{
				this.ReportPropertyChanging("SendEmail");
				this._SendEmail = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
				this.ReportPropertyChanged("SendEmail");
			}
		}

		/// <summary>
		/// Assigning a User here creates the relationship, which also places this row in that
		/// user's UserToMessageData collection. Reading it gives null when no user is attached or
		/// loaded.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmRelationshipNavigationProperty("Lorralor.Assemble.Model.Database", "FK_UserToMessageData_User", "User"), DataMember(), SoapIgnore(), XmlIgnore()]
		public User User
		{
			get
			{
				return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<User>("Lorralor.Assemble.Model.Database.FK_UserToMessageData_User", "User").Value;
			}
			set
			{
				((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<User>("Lorralor.Assemble.Model.Database.FK_UserToMessageData_User", "User").Value = value;
			}
		}

		[BrowsableAttribute(false), DataMember()]
		public global::System.Data.Objects.DataClasses.EntityReference<User> UserReference
		{
			get
			{
				return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<User>("Lorralor.Assemble.Model.Database.FK_UserToMessageData_User", "User");
			}
			set
			{
				// Null is ignored; a non-null reference, for example one produced by DataContract
				// deserialization, is installed as this end of the association.
				if ((value != null))
				{
					((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<User>("Lorralor.Assemble.Model.Database.FK_UserToMessageData_User", "User", value);
				}
			}
		}
	}
}
