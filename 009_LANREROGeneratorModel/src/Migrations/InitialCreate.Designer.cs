namespace LANRERO.Generator.Model.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed class InitialCreate : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(InitialCreate));
        
        public InitialCreate()
        {
        }
        
        public override void Up()
        {
            CreateTable(
                "dbo.PriceTableGeneralEntity",
                c =>
                    new
                        {
                            Id = c.Int(nullable: false, identity: true),
                            Type = c.Int(nullable: false),
                            PriceType = c.Int(nullable: false),
                            PriceNormal = c.Double(nullable: false),
                            PriceCoupler = c.Double(nullable: false),
                            PricePerDataPoint = c.Double(nullable: false),
                            PriceCasingMain = c.Double(nullable: false),
                            PriceCasingSub = c.Double(nullable: false),
                            PriceTouchDisplay7Inch = c.Double(nullable: false),
                            PriceVisualizationSchemaPerDataPoint = c.Double(nullable: false),
                            PriceVisualizationCorporateDesign = c.Double(nullable: false),
                        })
                .PrimaryKey(t => t.Id);
            
            CreateTable(
                "dbo.PriceTableDeviceEntity",
                c =>
                    new
                        {
                            Id = c.Int(nullable: false, identity: true),
                            PriceTableEntityId = c.Int(nullable: false),
                            PriceType = c.Int(nullable: false),
                            Type = c.Int(nullable: false),
                        })
                .PrimaryKey(t => t.Id);
            
        }
        
        public override void Down()
        {
            DropTable("dbo.PriceTableDeviceEntity");
            DropTable("dbo.PriceTableGeneralEntity");
        }
        
        string IMigrationMetadata.Id
        {
            get { return "202202071253289_InitialCreate"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
    }
}
