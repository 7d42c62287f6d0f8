namespace Lorralor.Assemble.ViewModel.UploadService
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// The upload service's data contracts that it shares with the portal database
    /// (Lorralor.Assemble.Model.Database): a control system as GetSystems lists it, the portal's
    /// design for a host and who gets which message of a system. Names and namespace are the
    /// service's, so its replies map onto these classes.
    /// </summary>
    [Serializable]
    [DataContract(Name = "ControlSystem", Namespace = ServiceData.Namespace, IsReference = true)]
    public class ControlSystemInfos
    {
        [DataMember] public Guid ControlSystemID { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public bool IsActive { get; set; }
        [DataMember] public DateTime? SchemaChanged { get; set; }
        [DataMember] public string TimeZone { get; set; }
        [DataMember] public int? SchemaVersion { get; set; }
        [DataMember] public bool IsOnline { get; set; }
        [DataMember] public int? DataPoints { get; set; }
    }

    [Serializable]
    [DataContract(Name = "CustomDesign", Namespace = ServiceData.Namespace, IsReference = true)]
    public class CustomDesign
    {
        [DataMember] public string Url { get; set; }
        [DataMember] public string Version { get; set; }
        [DataMember] public string Hash { get; set; }
        [DataMember] public string ApplicationName { get; set; }
        [DataMember] public string FavIcon { get; set; }
        [DataMember] public string LoginImage { get; set; }
        [DataMember] public string MainColor { get; set; }
        [DataMember] public string Logo { get; set; }
        [DataMember] public string HeaderColor { get; set; }
    }

    [Serializable]
    [DataContract(Name = "UserToMessageData", Namespace = ServiceData.Namespace, IsReference = true)]
    public class UserToMessageData
    {
        [DataMember] public Guid UserID { get; set; }
        [DataMember] public Guid ControlSystemID { get; set; }
        [DataMember] public byte ResultType { get; set; }
        [DataMember] public int MessageID { get; set; }
        [DataMember] public Guid FunctionBlockID { get; set; }
        [DataMember] public short FBAddress { get; set; }
        [DataMember] public bool SendSms { get; set; }
        [DataMember] public bool SendEmail { get; set; }
        [DataMember] public bool SendAlarm { get; set; }
        [DataMember] public bool SendPush { get; set; }
    }

    internal static class ServiceData
    {
        public const string Namespace = "http://schemas.datacontract.org/2004/07/Lorralor.Assemble.Model.Database";
    }
}
