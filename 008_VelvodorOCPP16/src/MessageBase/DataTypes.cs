using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using Velvodor.OCPP16.Enums;

namespace Velvodor.OCPP16.MessageBase {

  /// <summary>
  /// An identifier tag (idTag, CiString20); compared without regard to case. The default value is empty.
  /// </summary>
  public struct IdToken : IEquatable<IdToken> {
    private readonly string _value;

    private IdToken(string value) { _value = value; }

    public bool IsNullOrEmpty => string.IsNullOrEmpty(_value);

    public static IdToken Parse(string text) {
      if (TryParse(text, out IdToken idToken)) return idToken;
      throw new ArgumentException("Invalid idTag: '" + text + "'");
    }

    public static bool TryParse(string text, out IdToken idToken) {
      idToken = new IdToken(text?.Trim());
      return !idToken.IsNullOrEmpty;
    }

    public static bool operator ==(IdToken a, IdToken b) => string.Equals(a._value ?? "", b._value ?? "", StringComparison.OrdinalIgnoreCase);
    public static bool operator !=(IdToken a, IdToken b) => !(a == b);
    public bool Equals(IdToken other) => this == other;
    public override bool Equals(object obj) => obj is IdToken other && this == other;
    public override int GetHashCode() => (_value ?? "").ToUpperInvariant().GetHashCode();
    public override string ToString() => _value ?? string.Empty;
  }

  /// <summary>
  /// A connector number; 0 stands for the whole charge point. Converts to int.
  /// </summary>
  public struct Connector_Id {
    private Connector_Id(int value) { Value = value; }

    public int Value { get; }

    public static Connector_Id Parse(int value) => new Connector_Id(value);
    public static implicit operator int(Connector_Id connectorId) => connectorId.Value;
    public override string ToString() => Value.ToString();
  }

  /// <summary>
  /// A transaction number given by the central system; 0 (the default) means none.
  /// </summary>
  public struct Transaction_Id : IEquatable<Transaction_Id> {
    public Transaction_Id(ulong value) { Value = value; }

    public ulong Value { get; }

    public bool IsNullOrEmpty => Value == 0;

    public static bool operator ==(Transaction_Id a, Transaction_Id b) => a.Value == b.Value;
    public static bool operator !=(Transaction_Id a, Transaction_Id b) => a.Value != b.Value;
    public bool Equals(Transaction_Id other) => Value == other.Value;
    public override bool Equals(object obj) => obj is Transaction_Id other && Value == other.Value;
    public override int GetHashCode() => Value.GetHashCode();
    public override string ToString() => Value.ToString();
  }

  /// <summary>
  /// The central system's answer on an idTag. The default value has status Unknown.
  /// </summary>
  public struct IdTagInfo {
    [JsonConstructor]
    public IdTagInfo(AuthorizationStatus status, DateTime? expiryDate = null, IdToken? parentIdTag = null) {
      Status = status;
      ExpiryDate = expiryDate;
      ParentIdTag = parentIdTag;
    }

    public AuthorizationStatus Status { get; }
    public DateTime? ExpiryDate { get; }
    public IdToken? ParentIdTag { get; }

    public JObject ToJSON() => JObject.FromObject(this, OcppJson.Serializer);
    public static IdTagInfo Parse(string json) => JObject.Parse(json).ToObject<IdTagInfo>(OcppJson.Serializer);
  }

  /// <summary>
  /// Sampled values taken at one time.
  /// </summary>
  public class MeterValue {
    public MeterValue(DateTime timestamp, IEnumerable<SampledValue> sampledValue) {
      Timestamp = timestamp;
      SampledValues = sampledValue?.ToList() ?? new List<SampledValue>();
    }

    public DateTime Timestamp { get; }
    [JsonProperty("sampledValue")]
    public IEnumerable<SampledValue> SampledValues { get; }
  }

  /// <summary>
  /// One reading. A field left out takes the default of the specification: context Sample.Periodic,
  /// format Raw, measurand Energy.Active.Import.Register, location Outlet, unit Wh.
  /// </summary>
  public class SampledValue {
    public SampledValue(string value, ReadingContexts? context = null, ValueFormats? format = null, Measurands? measurand = null, Phases? phase = null, Locations? location = null, UnitsOfMeasure? unit = null) {
      Value = value;
      Context = context ?? ReadingContexts.SamplePeriodic;
      Format = format ?? ValueFormats.Raw;
      Measurand = measurand ?? Measurands.EnergyActiveImportRegister;
      Phase = phase;
      Location = location ?? Locations.Outlet;
      Unit = unit ?? UnitsOfMeasure.Wh;
    }

    public string Value { get; }
    public ReadingContexts Context { get; }
    public ValueFormats Format { get; }
    public Measurands Measurand { get; }
    public Phases? Phase { get; }
    public Locations Location { get; }
    public UnitsOfMeasure Unit { get; }
  }

  public class ConfigurationKey {
    public ConfigurationKey(string key, bool @readonly, string value) {
      Key = key;
      Readonly = @readonly;
      Value = value;
    }

    public string Key { get; }
    public bool Readonly { get; }
    public string Value { get; }
  }

  public class AuthorizationData {
    public IdToken IdTag { get; set; }
    public IdTagInfo? IdTagInfo { get; set; }
  }

  public class ChargingProfile {
    public int ChargingProfileId { get; set; }
    public Transaction_Id? TransactionId { get; set; }
    public int StackLevel { get; set; }
    public ChargingProfilePurposes ChargingProfilePurpose { get; set; }
    public ChargingProfileKinds ChargingProfileKind { get; set; }
    public RecurrencyKinds? RecurrencyKind { get; set; }
    public DateTime? ValidFrom { get; set; }
    public DateTime? ValidTo { get; set; }
    public ChargingSchedule ChargingSchedule { get; set; }
  }

  public class ChargingSchedule {
    public int? Duration { get; set; }
    public DateTime? StartSchedule { get; set; }
    public ChargingRateUnits ChargingRateUnit { get; set; }
    public List<ChargingSchedulePeriod> ChargingSchedulePeriod { get; set; }
    public decimal? MinChargingRate { get; set; }
  }

  public class ChargingSchedulePeriod {
    public int StartPeriod { get; set; }
    public decimal Limit { get; set; }
    public int? NumberPhases { get; set; }
  }
}
