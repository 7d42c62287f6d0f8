using System.Collections.Generic;
using System.Data.Entity.Core.Mapping;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Objects.DataClasses;
using System.Linq;
using System.Reflection;
using System.Xml;
using Lorralor.Assemble.Model.Database;
using Xunit;

namespace Lorralor.Tests.Database
{
    public class DatabaseModelTests
    {
        /// <summary>
        /// The framework's EF4 does not run under Mono, so EF6 reads the resources that
        /// DataConnection.SystemEFConnection names and builds the mapping views from them.
        /// </summary>
        [Fact]
        public void ModelResourcesMapToTheStoreAndMatchTheEntityClasses()
        {
            var assembly = typeof(Entities).Assembly;
            XmlReader Resource(string extension) => XmlReader.Create(assembly.GetManifestResourceStream("Database.DatabaseModel." + extension));
            var model = new EdmItemCollection(new[] { Resource("csdl") });
            var mapping = new StorageMappingItemCollection(model, new StoreItemCollection(new[] { Resource("ssdl") }), new[] { Resource("msl") });
            var errors = new List<EdmSchemaError>();
            mapping.GenerateViews(errors);
            Assert.Empty(errors);

            foreach (var type in assembly.GetTypes().Where(t => t.GetCustomAttribute<EdmEntityTypeAttribute>() != null))
            {
                var entity = model.GetItem<EntityType>("Lorralor.Assemble.Model.Database." + type.Name);
                foreach (var property in type.GetProperties())
                {
                    var scalar = property.GetCustomAttribute<EdmScalarPropertyAttribute>();
                    if (scalar != null)
                        Assert.Equal(scalar.IsNullable, entity.Properties[property.Name].Nullable);
                    var navigation = property.GetCustomAttribute<EdmRelationshipNavigationPropertyAttribute>();
                    if (navigation != null)
                        Assert.Equal(navigation.RelationshipName, entity.NavigationProperties[property.Name].RelationshipType.Name);
                }
            }
            var relationships = assembly.GetCustomAttributes<EdmRelationshipAttribute>().ToList();
            Assert.Equal(model.GetItems<AssociationType>().Select(a => a.Name).OrderBy(n => n), relationships.Select(r => r.RelationshipName).OrderBy(n => n));
            foreach (var relationship in relationships)
            {
                var association = model.GetItem<AssociationType>("Lorralor.Assemble.Model.Database." + relationship.RelationshipName);
                Assert.Equal(relationship.IsForeignKey, association.IsForeignKey);
                Assert.Equal(relationship.Role1Multiplicity + " " + relationship.Role2Multiplicity,
                             association.AssociationEndMembers[relationship.Role1Name].RelationshipMultiplicity + " " + association.AssociationEndMembers[relationship.Role2Name].RelationshipMultiplicity);
            }
        }
    }
}
