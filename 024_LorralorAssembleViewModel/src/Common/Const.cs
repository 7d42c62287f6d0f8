namespace Lorralor.Assemble.ViewModel.Common
{
    /// <summary>
    /// Die Projekte des Assembles
    /// Diese werden im PrivateSettings serialisiert.
    /// Deshalb DING NICHT ANDERN!
    /// </summary>
    public enum Project : int
    {
        ViewModel = 0,
        Common = 1,
        Controls = 2,
        UI = 3,
        ModulManager = 4,
        SchemaManager = 5,
        LogicDesigner = 6,
        VisualDesigner = 7
    }

    /// <summary>
    /// Explicit values keep each design's number fixed if members are reordered.
    /// </summary>
    public enum CorporateDesign
    {
        Torvonix = 0,
        Oblerio = 1,
        Mec = 2
    }

    /// <summary>
    /// Diese werden im PrivateSettings serialisiert.
    /// Deshalb DING NICHT ANDERN!
    /// </summary>
    public enum ControllerTypes : byte
    {
        HyperionPlus = 0,
        Nereus = 1,
        Dione = 2,
        Rhea = 3,
        Bert = 4,
        BertMini = 5,
        Roomi = 6,
        ControllerIO = 7,
        /// <summary>
        /// Value 8 is skipped. The stored numbers must stay as they are, and any new member needs a
        /// free value from 0 to 255, since the enum is byte-backed.
        /// </summary>
        TorvonixController = 9,
        OA20 = 10,
        PFC100 = 100,
        PFC200 = 101,
        SRC = 102,
        AXC = 150
    }

    /// <summary>
    /// The Types of Constants
    /// </summary>
    public enum ConstantTypes
    {
        /// <summary>
        /// Constant
        /// </summary>
        Constant = 1,

        /// <summary>
        /// Time
        /// </summary>
        Time = 2,

        /// <summary>
        /// Input
        /// </summary>
        Input = 3,

        /// <summary>
        /// Outputs
        /// </summary>
        Output = 4,

        /// <summary>
        /// Numbering runs on without gaps from Constant = 1. default(ConstantTypes) is 0, which
        /// names no member.
        /// </summary>
        Message = 5,

        Summary = 6,

        Network = 7,

        Freigaben = 8,

        BusSlaves = 9,

        BacnetObjects = 10,

        StatisticIntervals = 11,

        SaveToFlash = 12,

        MultiChange = 13,
    }


    public static class Const
    {
        public const int ApplicationResourceDictionary = 0;

        public const int ApplicationStyleDictionary = 1;

        /// <summary>
        /// The schema file filter
        /// </summary>
        public const string SchemaFileFilter = "Template Files (*.vls)|*.vls";

        /// <summary>
        /// The functionblock file filter
        /// </summary>
        public const string FunctionblockFileFilter = "Functionblock Files (*.vlfb)|*.vlfb";

        /// <summary>
        /// CSS file filter
        /// </summary>
        public const string ControlSystemFileFilter = "Control System Files (*.vcss)|*.vcss";

        /// <summary>
        /// visualisation file filter
        /// </summary>
        public const string VisualizationFileFilter = "Visualization Files (*.vvs)|*.vvs|Multi Visualization Config (*.vmvc)|*.vmvc";

        /// <summary>
        /// Multi Visu File Extension
        /// </summary>
        public const string VisualizationMultiFileFilter = "Multi Visualization Config (*.vmvc)|*.vmvc";

        /// <summary>
        /// Filters use the FileDialog.Filter format: a label and a pattern joined by '|', with
        /// further pairs appended after another '|'. Both Dali filters match *.csv, so the
        /// extension alone does not tell the two formats apart.
        /// </summary>
        public const string OblerioDaliConfigFileFilter = "Oblerio Dali Konfig (*.csv)|*.csv";

        public const string DaliConfigFileFilter = "Lunatone Dali Konfig (*.csv)|*.csv";

        public const string Ets5KnxConfigFileFilter = "ETS Export XML (*.xml)|*.xml";

        public const string NetworkPortFileFilter = "Network-Port Export (*.csv)|*.csv";
        /// <summary>
        /// visualisation file extension
        /// </summary>
        public const string VisualizationFileExtension = ".vvs";

        /// <summary>
        /// Multivisualization File Extension
        /// </summary>
        public const string MultiVisualizationConfigFileExtension = ".vmvc";

        /// <summary>
        /// The pattern must stay in step with OverviewFileExtension below.
        /// </summary>
        public const string OverviewFileFilter = "Overview Files (*.vwos)|*.vwos";

        /// <summary>
        /// overview file extension
        /// </summary>
        public const string OverviewFileExtension = ".vwos";

        /// <summary>
        /// The schema file extension
        /// </summary>
        public const string SchemaFileExtension = ".vls";

        /// <summary>
        /// The control system file extension
        /// </summary>
        public const string ControlSystemFileExtension = ".vcss";

        /// <summary>
        /// The functionblock file extension
        /// </summary>
        public const string FunctionblockFileExtension = ".vlfb";

        /// <summary>
        /// File name for the Private-Config
        /// </summary>
        public const string PrivateConfigFileName = "\\Velvodor Solutions GmbH\\Assemble\\vapc.db";

        /// <summary>
        /// The leading backslash means these paths must be appended to a base folder by
        /// concatenation. Path.Combine treats them as rooted and would drop the base folder.
        /// </summary>
        public const string OblerioPrivateConfigFileName = "\\OBLERIO\\WAGObuilding\\vapc.db";

        public const string MecPrivateConfigFileName = "\\MEC\\mArchitect\\vapc.db";

        /// <summary>
        /// Part of the URL for the Velvodor-Service
        /// </summary>
        public const string VelvodorServiceUrl = @"https://velvodor.example/CustomerService/UploadService.svc";

        /// <summary>
        /// "Key" and "Value" are the property names of KeyValuePair, for use as SelectedValuePath
        /// and DisplayMemberPath.
        /// </summary>
        public const string ListValuePath = "Key";

        public const string ListDisplayMemberPath = "Value";

        public const string NoneValuePathString = "None";

        /// <summary>
        /// DO NOT USE AS SEPERATOR IN FIELDS OF THE MESSAGE-TEXT! IT WILL BREAK THE VISU!
        /// </summary>
        public const char MessageTextDelimiter = '^';

        public const string DefaultIP = "10.1.1.2";

        public const string RS485 = "RS485";

        /// <summary>
        /// TabSplit and TabSplitString must hold the same character.
        /// </summary>
        public const char TabSplit = ';';

        public const string TabSplitString = ";";

        public const string NullText = "-";
    }

}
