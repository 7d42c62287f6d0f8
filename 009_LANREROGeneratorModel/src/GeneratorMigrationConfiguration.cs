/*
 * Sets up Entity Framework migrations for the AnlagenGenerator context, applying schema changes
 * automatically and seeding no data.
 */
using System.Data.Entity.Migrations;
using LANRERO.Generator.Model.Entities;

internal sealed class GeneratorMigrationConfiguration : DbMigrationsConfiguration<AnlagenGenerator> {
   public GeneratorMigrationConfiguration() {
      base.AutomaticMigrationsEnabled = true;
      // Migration history rows are matched by this key, so changing it orphans existing history.
      base.ContextKey = StringResourceLoader.GetString(-1901579468);
   }
   protected override void Seed(AnlagenGenerator context) { }
}
