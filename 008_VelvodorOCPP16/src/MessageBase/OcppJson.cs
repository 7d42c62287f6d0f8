using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System;
using System.Globalization;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using Velvodor.OCPP16.Enums;

namespace Velvodor.OCPP16.MessageBase {

  /// <summary>
  /// The OCPP-J payload rules: camelCase names, fields without a value left out, dates in UTC, the
  /// enums by their wire names, idTag/connectorId/transactionId as plain values. In a message a
  /// field of a non-nullable value type is required.
  /// </summary>
  internal static class OcppJson {
    internal static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings {
      ContractResolver = new Resolver(),
      NullValueHandling = NullValueHandling.Ignore,
      DateTimeZoneHandling = DateTimeZoneHandling.Utc,
      Converters = { new WireConverter() }
    });

    /// <summary>
    /// Reads a payload; null when it does not fit the type.
    /// </summary>
    internal static T Read<T>(JObject json) where T : class {
      try {
        return json?.ToObject<T>(Serializer);
      }
      catch (Exception ex) {
        LogOCPP.Debug("OCPP payload not read as " + typeof(T).Name + ": " + ex.Message);
        return null;
      }
    }

    /// <summary>
    /// The specification writes some enum values differently from their C# names, e.g.
    /// "Energy.Active.Import.Register", "Sample.Periodic", "L1-N", "W".
    /// </summary>
    internal static string WireName(Enum value) {
      string name = value.ToString();
      if (value is Phases)
        return name.Replace('_', '-');
      if (value is UnitsOfMeasure || value is ChargingRateUnits) {
        switch (name) {
          case "Watts": return "W";
          case "VoltAmpere": return "VA";
          case "Amperes": return "A";
          case "Voltage": return "V";
          case "Kelvin": return "K";
        }
      }
      if ((value is Measurands || value is ReadingContexts) && name != "SoC")
        return Regex.Replace(name, "(?<=[a-z])(?=[A-Z])", ".");
      return name;
    }

    private sealed class WireConverter : JsonConverter {
      public override bool CanConvert(Type objectType) {
        Type type = Nullable.GetUnderlyingType(objectType) ?? objectType;
        return type.IsEnum || type == typeof(IdToken) || type == typeof(Connector_Id) || type == typeof(Transaction_Id);
      }

      public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
        switch (value) {
          case Enum e: writer.WriteValue(WireName(e)); break;
          case Connector_Id c: writer.WriteValue(c.Value); break;
          case Transaction_Id t: writer.WriteValue(t.Value); break;
          default: writer.WriteValue(value.ToString()); break;
        }
      }

      public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
        if (reader.TokenType == JsonToken.Null && Nullable.GetUnderlyingType(objectType) != null)
          return null;
        Type type = Nullable.GetUnderlyingType(objectType) ?? objectType;
        string text = Convert.ToString(reader.Value, CultureInfo.InvariantCulture);
        if (type == typeof(IdToken))
          return IdToken.Parse(text);
        if (type == typeof(Connector_Id))
          return Connector_Id.Parse(int.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture));
        if (type == typeof(Transaction_Id))
          return new Transaction_Id(ulong.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture));
        foreach (Enum e in Enum.GetValues(type))
          if (WireName(e) == text)
            return e;
        throw new JsonSerializationException("'" + text + "' is not a value of " + type.Name);
      }
    }

    private sealed class Resolver : DefaultContractResolver {
      public Resolver() {
        NamingStrategy = new CamelCaseNamingStrategy();
      }

      private static bool IsMessage(Type type) => typeof(IRequest).IsAssignableFrom(type) || typeof(IResponse).IsAssignableFrom(type);

      protected override JsonObjectContract CreateObjectContract(Type objectType) {
        JsonObjectContract contract = base.CreateObjectContract(objectType);
        // A message is read into an empty object, whatever its constructors are.
        if (IsMessage(objectType) && !objectType.IsAbstract) {
          contract.DefaultCreator = () => FormatterServices.GetUninitializedObject(objectType);
          contract.DefaultCreatorNonPublic = false;
        }
        return contract;
      }

      protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization) {
        JsonProperty property = base.CreateProperty(member, memberSerialization);
        if (IsMessage(member.DeclaringType)) {
          if ((member as PropertyInfo)?.SetMethod != null)
            property.Writable = true;
          if (property.PropertyType.IsValueType && Nullable.GetUnderlyingType(property.PropertyType) == null && property.Required == Required.Default)
            property.Required = Required.Always;
        }
        return property;
      }
    }
  }
}
