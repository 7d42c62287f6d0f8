/*
 * Maps the VisualizationBlocks entity, keyed by ControlSystemID and VisualizationBlockID together,
 * with a required Name and a reference to its ControlSystem resolved through the
 * RelationshipManager. Alongside the mapped members it carries ExtendIsAssigned. That flag is a
 * DataMember with no EDM mapping, so it travels through DataContract serialization but is never
 * loaded from or saved to the store.
 */
using System;
using System.ComponentModel;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;
namespace Lorralor.Assemble.Model.Database
{
	[global::System.Serializable, global::System.Runtime.Serialization.DataContractAttribute(IsReference=true), global::System.Data.Objects.DataClasses.EdmEntityType(NamespaceName="Lorralor.Assemble.Model.Database", Name="VisualizationBlocks")]
	public class VisualizationBlocks : global::System.Data.Objects.DataClasses.EntityObject
	{
		/// <summary>
		/// This property has no EdmScalarProperty attribute and raises only OnPropertyChanged, so
		/// listeners see the change but the change tracker does not mark the entity modified. With
		/// no equality check, every assignment fires the event, even one that leaves the value the
		/// same.
		/// </summary>
		[DataMember()]
		public bool ExtendIsAssigned
		{
			get
			{
				return this.extendIsAssigned;
			}
			set
			{
				this.extendIsAssigned = value;
                this.OnPropertyChanged("ExtendIsAssigned");
            }
		}


		private bool extendIsAssigned;

		private Guid _ControlSystemID;

		private Guid _VisualizationBlockID;

		private string _Name;

		public VisualizationBlocks()
		{
		}

		/// <summary>
		/// Sets both key parts and Name; a null name throws a ConstraintException from the Name
		/// setter.
		/// </summary>
		public static VisualizationBlocks CreateVisualizationBlocks(Guid controlSystemID, Guid visualizationBlockID, string name)
		{
			VisualizationBlocks visualizationBlocks = new VisualizationBlocks
			{
				ControlSystemID = controlSystemID,
				VisualizationBlockID = visualizationBlockID,
				Name = name
			};
			return visualizationBlocks;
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
				// Key part, so the setter reports only a real change; VisualizationBlockID is
				// guarded the same way.
				if (this._ControlSystemID != value)
				{
					this.ReportPropertyChanging("ControlSystemID");
					this._ControlSystemID = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
					this.ReportPropertyChanged("ControlSystemID");
				}
			}
		}

		[global::System.Data.Objects.DataClasses.EdmScalarProperty(EntityKeyProperty=true, IsNullable=false), DataMember()]
		public Guid VisualizationBlockID
		{
			get
			{
				return this._VisualizationBlockID;
			}
			set
			{
				if (this._VisualizationBlockID != value)
				{
					this.ReportPropertyChanging("VisualizationBlockID");
					this._VisualizationBlockID = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
					this.ReportPropertyChanged("VisualizationBlockID");
				}
			}
		}

		[global::System.Data.Objects.DataClasses.EdmScalarProperty(EntityKeyProperty=false, IsNullable=false), DataMember()]
		public string Name
		{
			get
			{
				return this._Name;
			}
			set
			{
				this.ReportPropertyChanging("Name");
				// Passing false rejects a null name with a ConstraintException.
				this._Name = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false);
				this.ReportPropertyChanged("Name");
			}
		}

		[global::System.Data.Objects.DataClasses.EdmRelationshipNavigationProperty("Lorralor.Assemble.Model.Database", "FK_VisualizationBlocks_ControlSystem", "ControlSystem"), XmlIgnore(), SoapIgnore(), DataMember()]
		public ControlSystem ControlSystem
		{
			get
			{
				// Returns null when no ControlSystem is attached or loaded, and assigning null in
				// the setter removes the relationship.
				return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ControlSystem>("Lorralor.Assemble.Model.Database.FK_VisualizationBlocks_ControlSystem", "ControlSystem").Value;
			}
			set
			{
				((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ControlSystem>("Lorralor.Assemble.Model.Database.FK_VisualizationBlocks_ControlSystem", "ControlSystem").Value = value;
			}
		}

		[BrowsableAttribute(false), DataMember()]
		public global::System.Data.Objects.DataClasses.EntityReference<ControlSystem> ControlSystemReference
		{
			get
			{
				return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ControlSystem>("Lorralor.Assemble.Model.Database.FK_VisualizationBlocks_ControlSystem", "ControlSystem");
			}
			set
			{
				// Null is ignored; a non-null reference becomes this end of
				// FK_VisualizationBlocks_ControlSystem.
				if ((value != null))
				{
					((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<ControlSystem>("Lorralor.Assemble.Model.Database.FK_VisualizationBlocks_ControlSystem", "ControlSystem", value);
				}
			}
		}
	}
}
