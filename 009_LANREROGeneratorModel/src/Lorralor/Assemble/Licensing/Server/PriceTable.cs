/*
 * Holds the price data for pricing. Two GeneralPrices sets, standard and industrial, carry flat
 * per-item amounts, and two lists hold prices keyed by module type and by communication interface
 * type. GetPriceTable reads the table from the app configuration through AppConfigBL. If that read
 * throws, it logs the error and returns a table built by the constructor instead. The constructor
 * fills both GeneralPrices sets with built-in amounts and leaves both typed lists empty, so a
 * default table has no type-specific prices. Every type here is a plain mutable holder, and only
 * GeneralPrices offers a copy, through Clone.
 */
using LANRERO.Generator.Model.BusinessLogic;
using System;
using System.Collections.Generic;
using Lorralor.Core.Logging;

namespace Lorralor.Assemble.Licensing.Server
{
    /// <summary>
    /// One price entry keyed by a module type; nothing stops two entries in PriceTable.DevicePrices
    /// from sharing a Type.
    /// </summary>
    public class DevicePrices
    {
        Lorralor.Assemble.Model.Modules.ModulTypes type;

        public Lorralor.Assemble.Model.Modules.ModulTypes Type
        {
            get { return type; }
            set { type = value; }
        }
        double price;

        public double Price
        {
            get { return price; }
            set { price = value; }
        }

    }
    public class GeneralPrices : ICloneable
    {
        /// <summary>
        /// Copies all eight amounts into a new instance; since they are doubles, later changes to
        /// the copy never reach the original.
        /// </summary>
        public object Clone()
        {
            return new GeneralPrices() { PriceController = this.PriceController, PriceCoupler = this.PriceCoupler, PricePerDataPoint = this.PricePerDataPoint, PriceCasingMain = this.PriceCasingMain, PriceCasingSub = this.PriceCasingSub, PriceTouchDisplay7Inch = this.PriceTouchDisplay7Inch, PriceVisualizationSchemaPerDataPoint = this.PriceVisualizationSchemaPerDataPoint, PriceVisualizationCorporateDesign = this.PriceVisualizationCorporateDesign };
        }

        double priceController;

        public double PriceController
        {
            get { return priceController; }
            set { priceController = value; }
        }
        double priceCoupler;

        public double PriceCoupler
        {
            get { return priceCoupler; }
            set { priceCoupler = value; }
        }
        double pricePerDataPoint;

        public double PricePerDataPoint
        {
            get { return pricePerDataPoint; }
            set { pricePerDataPoint = value; }
        }
        double priceCasingMain;

        public double PriceCasingMain
        {
            get { return priceCasingMain; }
            set { priceCasingMain = value; }
        }
        double priceCasingSub;

        public double PriceCasingSub
        {
            get { return priceCasingSub; }
            set { priceCasingSub = value; }
        }
        double priceTouchDisplay7Inch;

        public double PriceTouchDisplay7Inch
        {
            get { return priceTouchDisplay7Inch; }
            set { priceTouchDisplay7Inch = value; }
        }
        double priceVisualizationSchemaPerDataPoint;

        public double PriceVisualizationSchemaPerDataPoint
        {
            get { return priceVisualizationSchemaPerDataPoint; }
            set { priceVisualizationSchemaPerDataPoint = value; }
        }

        double priceVisualizationCorporateDesign;

        public double PriceVisualizationCorporateDesign
        {
            get { return priceVisualizationCorporateDesign; }
            set { priceVisualizationCorporateDesign = value; }
        }

    }
    /// <summary>
    /// Price entry keyed by a communication interface type, stored in PriceTable.InterfacePrices.
    /// </summary>
    public class InterfacePrices
    {
        Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes type;

        public Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes Type
        {
            get { return type; }
            set { type = value; }
        }
        double price;

        public double Price
        {
            get { return price; }
            set { price = value; }
        }
    }

    public class PriceTable
    {

        public static PriceTable GetPriceTable()
        {
            // Built before the load so that a failed config read still returns the constructor's
            // default prices.
            PriceTable table = new PriceTable();
            try
            {
                // On success the default table is discarded and the configured one is returned as
                // is.
                table = AppConfigBL.OpenAppConfig().PriceTable;
            }
            catch (Exception ex)
            {
                // The exception is only logged, not rethrown, so a caller cannot tell loaded
                // prices from defaults.
                Log.Error("Loading Price Table...", ex);
            }
            return table;
        }

        /// <summary>
        /// Seeds defaults. The industrial set differs from the standard one only in controller,
        /// coupler, per-data-point and touch-display amounts, for example controller 670 against
        /// 385. Casing and visualization amounts are equal in both sets, for example main casing
        /// 450.
        /// </summary>
        public PriceTable()
        {
            //Standart P
            StandardPrices = new GeneralPrices();
            StandardPrices.PriceController = 385;
            StandardPrices.PriceCoupler = 180;

            StandardPrices.PricePerDataPoint = 30;
            StandardPrices.PriceCasingMain = 450;
            StandardPrices.PriceCasingSub = 390;
            StandardPrices.PriceTouchDisplay7Inch = 590;
            StandardPrices.PriceVisualizationCorporateDesign = 120;
            StandardPrices.PriceVisualizationSchemaPerDataPoint = 7;

            //Industrial P
            IndustrialPrices = new GeneralPrices();
            IndustrialPrices.PriceController = 670;
            IndustrialPrices.PriceCoupler = 320;

            IndustrialPrices.PricePerDataPoint = 60;
            IndustrialPrices.PriceCasingMain = 450;
            IndustrialPrices.PriceCasingSub = 390;
            IndustrialPrices.PriceTouchDisplay7Inch = 890;
            IndustrialPrices.PriceVisualizationCorporateDesign = 120;
            IndustrialPrices.PriceVisualizationSchemaPerDataPoint = 7;

            //Device P
            this.DevicePrices = new List<DevicePrices>();

            //Interface P

            this.InterfacePrices = new List<InterfacePrices>();
        }
        GeneralPrices standard;

        public GeneralPrices StandardPrices
        {
            get { return standard; }
            set { standard = value; }
        }
        GeneralPrices industrial;

        public GeneralPrices IndustrialPrices
        {
            get { return industrial; }
            set { industrial = value; }
        }


        /// <summary>
        /// The constructor sets this to an empty list rather than null, so readers of a default
        /// table can iterate it at once.
        /// </summary>
        List<DevicePrices> deviceList;

        public List<DevicePrices> DevicePrices
        {
            get { return deviceList; }
            set { deviceList = value; }
        }

        /// <summary>
        /// Starts empty like the device list; entries come only from a caller or from the loaded
        /// configuration.
        /// </summary>
        List<InterfacePrices> interfaceList;

        public List<InterfacePrices> InterfacePrices
        {
            get { return interfaceList; }
            set { interfaceList = value; }
        }



    }
}
