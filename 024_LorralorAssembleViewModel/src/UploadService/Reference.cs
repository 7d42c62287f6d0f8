/*
 * Defines seven catalog data classes exchanged with a remote service: product attributes with
 * nested option sets and options, link records tying a product to a category, a manufacturer, a
 * picture or a specification option, and a tag holding only a name. Each class keeps its data in
 * private fields and exposes each field through a property. A setter writes the field and calls
 * RaisePropertyChanged with the property's name only when the new value differs, comparing
 * reference types by identity and value types by Equals. ProductAttribute,
 * ProductAttributeOptionsSet and ProductAttributeOption point at one another in both directions,
 * while the link classes carry only integer ids. Nothing here checks ranges or keeps paired
 * members consistent.
 */
namespace Lorralor.Assemble.ViewModel.UploadService {
    
    
    /// <summary>
    /// Top of the three-level attribute tree: an attribute owns a list of option sets, and each set
    /// owns options. The DataContract name and namespace are what the service matches on the wire,
    /// so renaming the class is harmless but changing either attribute argument breaks the
    /// exchange. DataContractSerializer reads and writes the DataMember properties through their
    /// accessors, so deserializing runs every setter and calls RaisePropertyChanged once per
    /// received member. DebuggerStepThrough makes the debugger step over these accessors instead of
    /// into them.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [global::System.SerializableAttribute()]
    [global::System.Runtime.Serialization.DataContractAttribute(Name="ProductAttribute", Namespace="http://schemas.datacontract.org/2004/07/Multiserver.Core.Domain.Catalog")]
    public class ProductAttribute : BaseEntity {
        
        /// <summary>
        /// OptionalField serves the formatter-based serialization enabled by Serializable, which
        /// works on fields rather than properties. A stream that lacks this field still
        /// deserializes and leaves it at its default, null for strings.
        /// </summary>
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private string AliasField;
        
        /// <summary>
        /// Defaults to false when never assigned or absent from a field-based stream.
        /// </summary>
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool AllowFilteringField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private string DescriptionField;
        
        /// <summary>
        /// No range check anywhere, so 0 (the default), negatives and duplicates across attributes
        /// are all stored as given; any sorting by this value happens elsewhere.
        /// </summary>
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private int DisplayOrderField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ExportMappingsField;
        
        /// <summary>
        /// Enum-typed; when unset it holds the enum's zero value, whatever member that is.
        /// </summary>
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private FacetTemplateHint FacetTemplateHintField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool IndexOptionNamesField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private string NameField;
        
        /// <summary>
        /// Stays null until a list is assigned, so callers must null-check before iterating or
        /// adding.
        /// </summary>
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Collections.Generic.List<ProductAttributeOptionsSet> ProductAttributeOptionsSetsField;
        
        /// <summary>
        /// The setter compares by reference, not by text. If the field holds one "Size" string and
        /// a separately built string with the same text is assigned, the field is replaced and
        /// "Alias" is reported; assigning the very same instance reports nothing.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string Alias {
            get {
                return this.AliasField;
            }
            set {
                if ((object.ReferenceEquals(this.AliasField, value) != true)) {
                    this.AliasField = value;
                    this.RaisePropertyChanged("Alias");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public bool AllowFiltering {
            get {
                return this.AllowFilteringField;
            }
            set {
                // Value comparison: setting true while already true leaves the field alone and
                // calls nothing, so repeated writes from a bound control produce no extra
                // notifications.
                if ((this.AllowFilteringField.Equals(value) != true)) {
                    this.AllowFilteringField = value;
                    this.RaisePropertyChanged("AllowFiltering");
                }
            }
        }
        
        /// <summary>
        /// Null is accepted; assigning null when the field is already null is the same reference
        /// and calls nothing.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string Description {
            get {
                return this.DescriptionField;
            }
            set {
                if ((object.ReferenceEquals(this.DescriptionField, value) != true)) {
                    this.DescriptionField = value;
                    this.RaisePropertyChanged("Description");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int DisplayOrder {
            get {
                return this.DisplayOrderField;
            }
            set {
                // Same value check as the other ints: writing 3 over 3 is a no-op, 3 over 4
                // reports "DisplayOrder".
                if ((this.DisplayOrderField.Equals(value) != true)) {
                    this.DisplayOrderField = value;
                    this.RaisePropertyChanged("DisplayOrder");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string ExportMappings {
            get {
                return this.ExportMappingsField;
            }
            set {
                if ((object.ReferenceEquals(this.ExportMappingsField, value) != true)) {
                    this.ExportMappingsField = value;
                    this.RaisePropertyChanged("ExportMappings");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public FacetTemplateHint FacetTemplateHint {
            get {
                return this.FacetTemplateHintField;
            }
            set {
                // Equals on the enum boxes the incoming value and compares members, so reassigning
                // the current member is silent.
                if ((this.FacetTemplateHintField.Equals(value) != true)) {
                    this.FacetTemplateHintField = value;
                    this.RaisePropertyChanged("FacetTemplateHint");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public bool IndexOptionNames {
            get {
                return this.IndexOptionNamesField;
            }
            set {
                if ((this.IndexOptionNamesField.Equals(value) != true)) {
                    this.IndexOptionNamesField = value;
                    this.RaisePropertyChanged("IndexOptionNames");
                }
            }
        }
        
        /// <summary>
        /// The string passed to RaisePropertyChanged must match the property name exactly; renaming
        /// the property without updating the literal leaves any name-keyed listener waiting for a
        /// name that no longer arrives.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string Name {
            get {
                return this.NameField;
            }
            set {
                if ((object.ReferenceEquals(this.NameField, value) != true)) {
                    this.NameField = value;
                    this.RaisePropertyChanged("Name");
                }
            }
        }
        
        /// <summary>
        /// The getter hands out the stored list instance itself. Adding or removing items on it
        /// changes this entity without going through the setter, so no
        /// "ProductAttributeOptionsSets" notification is raised; only assigning a different list
        /// instance reports a change, even if it holds identical items.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.Generic.List<ProductAttributeOptionsSet> ProductAttributeOptionsSets {
            get {
                return this.ProductAttributeOptionsSetsField;
            }
            set {
                if ((object.ReferenceEquals(this.ProductAttributeOptionsSetsField, value) != true)) {
                    this.ProductAttributeOptionsSetsField = value;
                    this.RaisePropertyChanged("ProductAttributeOptionsSets");
                }
            }
        }
    }
    
    /// <summary>
    /// One selectable value inside an options set. It carries both the owning set object and that
    /// set's id, plus adjustments and flags applied when the option is chosen; all of them are
    /// plain stored values with no derived logic.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [global::System.SerializableAttribute()]
    [global::System.Runtime.Serialization.DataContractAttribute(Name="ProductAttributeOption", Namespace="http://schemas.datacontract.org/2004/07/Multiserver.Core.Domain.Catalog")]
    public class ProductAttributeOption : BaseEntity {
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private string AliasField;
        
        /// <summary>
        /// Free-form string; nothing here checks its format.
        /// </summary>
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ColorField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private int DisplayOrderField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool IsPreSelectedField;
        
        /// <summary>
        /// Zero by default, which a reader cannot tell apart from an id that was deliberately set
        /// to 0.
        /// </summary>
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private int LinkedProductIdField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private string NameField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private int PictureIdField;
        
        /// <summary>
        /// Decimal keeps its scale, so 2.5 and 2.50 are stored differently even though they compare
        /// equal.
        /// </summary>
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private decimal PriceAdjustmentField;
        
        /// <summary>
        /// Back reference to the owning set; when the set's list also contains this option, the two
        /// objects form a cycle.
        /// </summary>
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private ProductAttributeOptionsSet ProductAttributeOptionsSetField;
        
        /// <summary>
        /// Stored separately from the set object above; see the ProductAttributeOptionsSet property
        /// for how the two can drift.
        /// </summary>
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private int ProductAttributeOptionsSetIdField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private int QuantityField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private ProductVariantAttributeValueType ValueTypeField;
        
        /// <summary>
        /// Integer companion of the ValueType enum field, kept as its own field with its own
        /// default of 0.
        /// </summary>
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private int ValueTypeIdField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private decimal WeightAdjustmentField;
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string Alias {
            get {
                return this.AliasField;
            }
            set {
                // Identity comparison as for every string property here: a new string with the
                // same text still replaces the field and reports "Alias".
                if ((object.ReferenceEquals(this.AliasField, value) != true)) {
                    this.AliasField = value;
                    this.RaisePropertyChanged("Alias");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string Color {
            get {
                return this.ColorField;
            }
            set {
                if ((object.ReferenceEquals(this.ColorField, value) != true)) {
                    this.ColorField = value;
                    this.RaisePropertyChanged("Color");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int DisplayOrder {
            get {
                return this.DisplayOrderField;
            }
            set {
                if ((this.DisplayOrderField.Equals(value) != true)) {
                    this.DisplayOrderField = value;
                    this.RaisePropertyChanged("DisplayOrder");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsPreSelected {
            get {
                return this.IsPreSelectedField;
            }
            set {
                // Unchanged value means no call to RaisePropertyChanged; toggling false to true
                // reports "IsPreSelected" once.
                if ((this.IsPreSelectedField.Equals(value) != true)) {
                    this.IsPreSelectedField = value;
                    this.RaisePropertyChanged("IsPreSelected");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int LinkedProductId {
            get {
                return this.LinkedProductIdField;
            }
            set {
                if ((this.LinkedProductIdField.Equals(value) != true)) {
                    this.LinkedProductIdField = value;
                    this.RaisePropertyChanged("LinkedProductId");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string Name {
            get {
                return this.NameField;
            }
            set {
                if ((object.ReferenceEquals(this.NameField, value) != true)) {
                    this.NameField = value;
                    this.RaisePropertyChanged("Name");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int PictureId {
            get {
                return this.PictureIdField;
            }
            set {
                if ((this.PictureIdField.Equals(value) != true)) {
                    this.PictureIdField = value;
                    this.RaisePropertyChanged("PictureId");
                }
            }
        }
        
        /// <summary>
        /// Decimal Equals ignores scale. With 2.50 stored, assigning 2.5 compares equal, so the
        /// field keeps 2.50 and nothing is reported; only a numerically different amount replaces
        /// it.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public decimal PriceAdjustment {
            get {
                return this.PriceAdjustmentField;
            }
            set {
                if ((this.PriceAdjustmentField.Equals(value) != true)) {
                    this.PriceAdjustmentField = value;
                    this.RaisePropertyChanged("PriceAdjustment");
                }
            }
        }
        
        /// <summary>
        /// Assigning a set here does not update ProductAttributeOptionsSetId and does not add this
        /// option to the set's ProductAttributeOptions list. Callers that want the object, the id
        /// and the list to agree must set all three themselves.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public ProductAttributeOptionsSet ProductAttributeOptionsSet {
            get {
                return this.ProductAttributeOptionsSetField;
            }
            set {
                if ((object.ReferenceEquals(this.ProductAttributeOptionsSetField, value) != true)) {
                    this.ProductAttributeOptionsSetField = value;
                    this.RaisePropertyChanged("ProductAttributeOptionsSet");
                }
            }
        }
        
        /// <summary>
        /// Changing this id does not clear or replace the ProductAttributeOptionsSet reference, so
        /// the two can name different sets until both are written.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int ProductAttributeOptionsSetId {
            get {
                return this.ProductAttributeOptionsSetIdField;
            }
            set {
                if ((this.ProductAttributeOptionsSetIdField.Equals(value) != true)) {
                    this.ProductAttributeOptionsSetIdField = value;
                    this.RaisePropertyChanged("ProductAttributeOptionsSetId");
                }
            }
        }
        
        /// <summary>
        /// Plain int with no lower bound; negative quantities and 0 are stored as given.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int Quantity {
            get {
                return this.QuantityField;
            }
            set {
                if ((this.QuantityField.Equals(value) != true)) {
                    this.QuantityField = value;
                    this.RaisePropertyChanged("Quantity");
                }
            }
        }
        
        /// <summary>
        /// Setting ValueType leaves ValueTypeId unchanged and the reverse holds too. For example,
        /// assigning a new ValueType while ValueTypeId still holds 0 leaves a reader of ValueTypeId
        /// seeing 0; each property raises only its own name.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public ProductVariantAttributeValueType ValueType {
            get {
                return this.ValueTypeField;
            }
            set {
                if ((this.ValueTypeField.Equals(value) != true)) {
                    this.ValueTypeField = value;
                    this.RaisePropertyChanged("ValueType");
                }
            }
        }
        
        /// <summary>
        /// Independent of ValueType above; nothing converts between the int and the enum in this
        /// class.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int ValueTypeId {
            get {
                return this.ValueTypeIdField;
            }
            set {
                if ((this.ValueTypeIdField.Equals(value) != true)) {
                    this.ValueTypeIdField = value;
                    this.RaisePropertyChanged("ValueTypeId");
                }
            }
        }
        
        /// <summary>
        /// Same decimal rule as PriceAdjustment: a value equal in amount but different in scale is
        /// silently ignored.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public decimal WeightAdjustment {
            get {
                return this.WeightAdjustmentField;
            }
            set {
                if ((this.WeightAdjustmentField.Equals(value) != true)) {
                    this.WeightAdjustmentField = value;
                    this.RaisePropertyChanged("WeightAdjustment");
                }
            }
        }
    }
    
    /// <summary>
    /// Middle level of the attribute tree: a named group of options belonging to one attribute. It
    /// holds the parent attribute both as an object and as an id, and the child options as a list,
    /// so a fully filled tree has references running both up and down.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [global::System.SerializableAttribute()]
    [global::System.Runtime.Serialization.DataContractAttribute(Name="ProductAttributeOptionsSet", Namespace="http://schemas.datacontract.org/2004/07/Multiserver.Core.Domain.Catalog")]
    public class ProductAttributeOptionsSet : BaseEntity {
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private string NameField;
        
        /// <summary>
        /// Parent object; together with the parent's list of sets this forms a cycle when both
        /// sides are filled.
        /// </summary>
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private ProductAttribute ProductAttributeField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private int ProductAttributeIdField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Collections.Generic.List<ProductAttributeOption> ProductAttributeOptionsField;
        
        /// <summary>
        /// Reference comparison means a freshly built string with unchanged text still counts as a
        /// change and reports "Name".
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string Name {
            get {
                return this.NameField;
            }
            set {
                if ((object.ReferenceEquals(this.NameField, value) != true)) {
                    this.NameField = value;
                    this.RaisePropertyChanged("Name");
                }
            }
        }
        
        /// <summary>
        /// Writing the parent object leaves ProductAttributeId as it was, and writing the id leaves
        /// this reference alone; keeping them matched is the caller's job.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public ProductAttribute ProductAttribute {
            get {
                return this.ProductAttributeField;
            }
            set {
                if ((object.ReferenceEquals(this.ProductAttributeField, value) != true)) {
                    this.ProductAttributeField = value;
                    this.RaisePropertyChanged("ProductAttribute");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int ProductAttributeId {
            get {
                return this.ProductAttributeIdField;
            }
            set {
                if ((this.ProductAttributeIdField.Equals(value) != true)) {
                    this.ProductAttributeIdField = value;
                    this.RaisePropertyChanged("ProductAttributeId");
                }
            }
        }
        
        /// <summary>
        /// Returns the stored list, which starts null. In-place edits bypass the setter and raise
        /// nothing; a new list instance reports "ProductAttributeOptions" even with identical
        /// contents.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.Generic.List<ProductAttributeOption> ProductAttributeOptions {
            get {
                return this.ProductAttributeOptionsField;
            }
            set {
                if ((object.ReferenceEquals(this.ProductAttributeOptionsField, value) != true)) {
                    this.ProductAttributeOptionsField = value;
                    this.RaisePropertyChanged("ProductAttributeOptions");
                }
            }
        }
    }
    
    /// <summary>
    /// Link record joining a product to a category purely by ids, with an order and a featured
    /// flag. It holds no object references, so it never takes part in a cycle.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [global::System.SerializableAttribute()]
    [global::System.Runtime.Serialization.DataContractAttribute(Name="ProductCategory", Namespace="http://schemas.datacontract.org/2004/07/Multiserver.Core.Domain.Catalog")]
    public class ProductCategory : BaseEntity {
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private int CategoryIdField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private int DisplayOrderField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool IsFeaturedProductField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private int ProductIdField;
        
        /// <summary>
        /// Defaults to 0; no check ties the value to an existing category.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int CategoryId {
            get {
                return this.CategoryIdField;
            }
            set {
                if ((this.CategoryIdField.Equals(value) != true)) {
                    this.CategoryIdField = value;
                    this.RaisePropertyChanged("CategoryId");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int DisplayOrder {
            get {
                return this.DisplayOrderField;
            }
            set {
                if ((this.DisplayOrderField.Equals(value) != true)) {
                    this.DisplayOrderField = value;
                    this.RaisePropertyChanged("DisplayOrder");
                }
            }
        }
        
        /// <summary>
        /// Reassigning the current flag value is a no-op.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsFeaturedProduct {
            get {
                return this.IsFeaturedProductField;
            }
            set {
                if ((this.IsFeaturedProductField.Equals(value) != true)) {
                    this.IsFeaturedProductField = value;
                    this.RaisePropertyChanged("IsFeaturedProduct");
                }
            }
        }
        
        /// <summary>
        /// Product side of the link; duplicate pairs of ProductId and CategoryId are not prevented
        /// here.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int ProductId {
            get {
                return this.ProductIdField;
            }
            set {
                if ((this.ProductIdField.Equals(value) != true)) {
                    this.ProductIdField = value;
                    this.RaisePropertyChanged("ProductId");
                }
            }
        }
    }
    
    /// <summary>
    /// Same shape as ProductCategory but joining a product to a manufacturer by id, with its own
    /// order and featured flag.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [global::System.SerializableAttribute()]
    [global::System.Runtime.Serialization.DataContractAttribute(Name="ProductManufacturer", Namespace="http://schemas.datacontract.org/2004/07/Multiserver.Core.Domain.Catalog")]
    public class ProductManufacturer : BaseEntity {
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private int DisplayOrderField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool IsFeaturedProductField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private int ManufacturerIdField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private int ProductIdField;
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int DisplayOrder {
            get {
                return this.DisplayOrderField;
            }
            set {
                if ((this.DisplayOrderField.Equals(value) != true)) {
                    this.DisplayOrderField = value;
                    this.RaisePropertyChanged("DisplayOrder");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsFeaturedProduct {
            get {
                return this.IsFeaturedProductField;
            }
            set {
                if ((this.IsFeaturedProductField.Equals(value) != true)) {
                    this.IsFeaturedProductField = value;
                    this.RaisePropertyChanged("IsFeaturedProduct");
                }
            }
        }
        
        /// <summary>
        /// Defaults to 0 and is not checked against any manufacturer list.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int ManufacturerId {
            get {
                return this.ManufacturerIdField;
            }
            set {
                if ((this.ManufacturerIdField.Equals(value) != true)) {
                    this.ManufacturerIdField = value;
                    this.RaisePropertyChanged("ManufacturerId");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int ProductId {
            get {
                return this.ProductIdField;
            }
            set {
                if ((this.ProductIdField.Equals(value) != true)) {
                    this.ProductIdField = value;
                    this.RaisePropertyChanged("ProductId");
                }
            }
        }
    }
    
    /// <summary>
    /// Link record associating a picture id with a product id and a position; the picture data
    /// itself is not part of this class.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [global::System.SerializableAttribute()]
    [global::System.Runtime.Serialization.DataContractAttribute(Name="ProductPicture", Namespace="http://schemas.datacontract.org/2004/07/Multiserver.Core.Domain.Catalog")]
    public class ProductPicture : BaseEntity {
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private int DisplayOrderField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private int PictureIdField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private int ProductIdField;
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int DisplayOrder {
            get {
                return this.DisplayOrderField;
            }
            set {
                if ((this.DisplayOrderField.Equals(value) != true)) {
                    this.DisplayOrderField = value;
                    this.RaisePropertyChanged("DisplayOrder");
                }
            }
        }
        
        /// <summary>
        /// Only the id is kept; setting it reports "PictureId" when the number differs.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int PictureId {
            get {
                return this.PictureIdField;
            }
            set {
                if ((this.PictureIdField.Equals(value) != true)) {
                    this.PictureIdField = value;
                    this.RaisePropertyChanged("PictureId");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int ProductId {
            get {
                return this.ProductIdField;
            }
            set {
                if ((this.ProductIdField.Equals(value) != true)) {
                    this.ProductIdField = value;
                    this.RaisePropertyChanged("ProductId");
                }
            }
        }
    }
    
    /// <summary>
    /// Link from a product to one specification option. Unlike ProductAttribute, its two flags are
    /// nullable, so "not set" is a third state next to true and false.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [global::System.SerializableAttribute()]
    [global::System.Runtime.Serialization.DataContractAttribute(Name="ProductSpecificationAttribute", Namespace="http://schemas.datacontract.org/2004/07/Multiserver.Core.Domain.Catalog")]
    public class ProductSpecificationAttribute : BaseEntity {
        
        /// <summary>
        /// Three states: null, false, true; null is the default and survives when the field is
        /// absent from a field-based stream.
        /// </summary>
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<bool> AllowFilteringField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private int DisplayOrderField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private int ProductIdField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<bool> ShowOnProductPageField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private int SpecificationAttributeOptionIdField;
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<bool> AllowFiltering {
            get {
                return this.AllowFilteringField;
            }
            set {
                // Equals on a nullable compares the boxed value: null over null is equal and
                // silent, while null to false or false to null counts as a change and reports
                // "AllowFiltering".
                if ((this.AllowFilteringField.Equals(value) != true)) {
                    this.AllowFilteringField = value;
                    this.RaisePropertyChanged("AllowFiltering");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int DisplayOrder {
            get {
                return this.DisplayOrderField;
            }
            set {
                if ((this.DisplayOrderField.Equals(value) != true)) {
                    this.DisplayOrderField = value;
                    this.RaisePropertyChanged("DisplayOrder");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int ProductId {
            get {
                return this.ProductIdField;
            }
            set {
                if ((this.ProductIdField.Equals(value) != true)) {
                    this.ProductIdField = value;
                    this.RaisePropertyChanged("ProductId");
                }
            }
        }
        
        /// <summary>
        /// Follows the same nullable rules as AllowFiltering: switching between null and false is a
        /// change that is reported.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<bool> ShowOnProductPage {
            get {
                return this.ShowOnProductPageField;
            }
            set {
                if ((this.ShowOnProductPageField.Equals(value) != true)) {
                    this.ShowOnProductPageField = value;
                    this.RaisePropertyChanged("ShowOnProductPage");
                }
            }
        }
        
        /// <summary>
        /// Identifies the chosen option by id only; defaults to 0 and is not validated.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int SpecificationAttributeOptionId {
            get {
                return this.SpecificationAttributeOptionIdField;
            }
            set {
                if ((this.SpecificationAttributeOptionIdField.Equals(value) != true)) {
                    this.SpecificationAttributeOptionIdField = value;
                    this.RaisePropertyChanged("SpecificationAttributeOptionId");
                }
            }
        }
    }
    
    /// <summary>
    /// Holds only a tag name; any id or links come from BaseEntity or other classes.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [global::System.SerializableAttribute()]
    [global::System.Runtime.Serialization.DataContractAttribute(Name="ProductTag", Namespace="http://schemas.datacontract.org/2004/07/Multiserver.Core.Domain.Catalog")]
    public class ProductTag : BaseEntity {
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private string NameField;
        
        /// <summary>
        /// Identity comparison again: a separately built string with the same text replaces the
        /// field and reports "Name", and null is accepted.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string Name {
            get {
                return this.NameField;
            }
            set {
                if ((object.ReferenceEquals(this.NameField, value) != true)) {
                    this.NameField = value;
                    this.RaisePropertyChanged("Name");
                }
            }
        }
    }
}
