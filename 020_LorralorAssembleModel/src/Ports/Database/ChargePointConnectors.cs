/*
 * One-byte connector numbers for a charge point port: Current 1 and Freigabe 2 as in the other
 * connector enums, then every number from 0x0D (13) to 0x2E (46) without a gap. The literals
 * switch from hex to decimal at MaxChargePower (32, after 0x1F = 31) and back at WishSOC (0x2A =
 * 42, after 41), but the sequence runs on. Each member's comment gives its value type.
 */
using System;

namespace Lorralor.Assemble.Model.Ports.Database
{
    /// <summary>
    /// A number belongs to its own enum: CardNumber is 0x11 here but 0x0E in CardCheckConnectors,
    /// and CheckType is 0x1D here but 0x11 there. ChargingStationConnectors reuses Name,
    /// ConnectorId, Meter, OcppStatus, OcppRemoteStartStop and CurrentPower with these same
    /// numbers.
    /// </summary>
    [Serializable]
    public enum ChargePointConnectors : byte
    {
        //PortConnectorValueTypes.Boolean
        Current = 1,
        //PortConnectorValueTypes.LinkOnly
        Freigabe = 2,
        //PortConnectorValueTypes.String
        Name = 0x0D,
        //PortConnectorValueTypes.String
        ConnectorId = 0x0E,
        //PortConnectorValueTypes.Boolean
        StartStop = 0x0F,
        //PortConnectorValueTypes.Boolean
        Meter = 0x10,
        //PortConnectorValueTypes.String
        CardNumber = 0x11,
        //PortConnectorValueTypes.Number
        PriceInclTaxes = 0x12,
        //PortConnectorValueTypes.Number
        UnitType = 0x13,
        //PortConnectorValueTypes.Number
        AlarmMinutes = 0x14,
        //PortConnectorValueTypes.Number
        DiscountAmount = 0x15,
        //PortConnectorValueTypes.Boolean
        ChargeRelease = 0x16,
        //PortConnectorValueTypes.Boolean
        CardCheckActive = 0x17,
        //PortConnectorValueTypes.Number
        ChargeDuration = 0x18,
        //PortConnectorValueTypes.Number
        ChargePrice = 0x19,
        //PortConnectorValueTypes.Boolean
        ChargeWithPriority = 0x1A,
        //PortConnectorValueTypes.Boolean
        ChargeImmediately = 0x1B,
        //PortConnectorValueTypes.String
        Status = 0x1C,
        //PortConnectorValueTypes.Number
        CheckType = 0x1D,
        //PortConnectorValueTypes.Number
        MaxChargeAmount = 0x1E,
        //PortConnectorValueTypes.Number
        MaxChargeDuration = 0x1F,
        //PortConnectorValueTypes.Number
        MaxChargePower = 32,
        //PortConnectorValueTypes.Boolean
        StopWithCard = 33,
        //PortConnectorValueTypes.Boolean
        OcppActive = 34,
        //PortConnectorValueTypes.String
        OcppStatus = 35,
        //PortConnectorValueTypes.Number
        OcppRemoteStartStop = 36,
        //PortConnectorValueTypes.Boolean
        AuthorizeRelease = 37,
        //PortConnectorValueTypes.Number
        CurrentPower = 38,
        //PortConnectorValueTypes.Number
        OptimizerId = 39,
        //PortConnectorValueTypes.Boolean
        OptimizerRelease = 40,
        //PortConnectorValueTypes.Number
        SOC = 41,
        //PortConnectorValueTypes.Number
        WishSOC = 0x2A,
        //PortConnectorValueTypes.String
        WishDepartureDate = 0x2B,
        //PortConnectorValueTypes.String
        WishDepartureTime = 0x2C,
        //PortConnectorValueTypes.Number
        ChargeAmount = 0x2D,
        //PortConnectorValueTypes.String
        OcppRemoteStartTag = 0x2E
    }
}
