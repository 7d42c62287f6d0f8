using System;

namespace Lorralor.Assemble.Model.Connect
{
    /// <summary>
    /// Schema Serialisierung Versionsabhängig.
    /// </summary>
    [Serializable]
    public enum SerializeVersion
    {
        /// <summary>
        /// The order matters because the values are implicit; new versions must only be appended,
        /// never inserted.
        /// </summary>
        V312,
        V32x,
        V33x,
        V400,
        V410,
        V420,
        V500,
        V501,
        V502,
        V510,
        V511,
        V520,
        V521,
        V530,
        V531,
        V532,
        V533,
        V534,
        V540,
        V503,
        V504,

        /// <summary>
        /// Names the ports compare by: the 2.x formats come before V312, and V3 is the last 3.x
        /// format. They take numbers of their own so the values above stay as they are.
        /// </summary>
        V200 = -3,
        V211 = -2,
        V220 = -1,
        V3 = V33x,

        /// <summary>
        /// The designer's names for the same formats. VERSION_xx is the release a project is
        /// converted to (SchemaRss.UpdateSchema), SERIALIZE_vNN the project file version NN that
        /// stands for it (SchemaRss.SerializeVersion).
        /// </summary>
        VERSION_20 = V32x, VERSION_21 = V33x, VERSION_30 = V400, VERSION_31 = V410, VERSION_32 = V420,
        VERSION_33 = V500, VERSION_40 = V501, VERSION_41 = V502, VERSION_42 = V510, VERSION_50 = V511,
        VERSION_501 = V520, VERSION_502 = V521, VERSION_510 = V530, VERSION_511 = V531, VERSION_520 = V532,
        VERSION_521 = V533, VERSION_530 = V534, VERSION_531 = V540,
        SERIALIZE_v8 = V312, SERIALIZE_v16 = V32x, SERIALIZE_v17 = V33x, SERIALIZE_v20 = V400, SERIALIZE_v21 = V410,
        SERIALIZE_v22 = V420, SERIALIZE_v24 = V500, SERIALIZE_v25 = V501, SERIALIZE_v26 = V502, SERIALIZE_v27 = V510,
        SERIALIZE_v28 = V511, SERIALIZE_v29 = V520, SERIALIZE_v30 = V521, SERIALIZE_v31 = V530, SERIALIZE_v32 = V531,
        SERIALIZE_v33 = V532, SERIALIZE_v34 = V533, SERIALIZE_v35 = V534, SERIALIZE_v36 = V540,

        /// <summary>
        /// The release whose features a port's version hooks (PortBase) add or strip, and the
        /// visualization formats (Visualization.Schema): each name stands for the release above.
        /// </summary>
        InitialVersion = V33x, ChooseTypeWithRightClick = V400, Version2 = V400, WeekendCalendar = V410, v5 = V410,
        PortComfortImprovement = V420, v06 = V420, ParameterRequestNeedsVisualization = V500, v07 = V500,
        Shrt501 = V501, Version8 = V501, Version9 = V501, OwmNeedsWhenAutoResetAfterPowerOn = V502, Version10 = V502,
        VersionPreBig51 = V502, VersionBig51 = V510, EncyptedSidplestatusSupport = V510, TestDrive = V511,
        Version5119 = V511, Version_VL_10 = V520, CognosLvl1 = V521, ApacheLvl1 = V530, v15 = V530,
        CurrentGrp4 = V531, CurrentGrp4MQTT = V531, CurrentGrp4Nayax = V531, VIONIC_SCCP = V534,
        Production1_42_38 = V534, CurrentVersion = V540,
        // The text port offers its event kinds from this release on (TextPort); taken as the same release as 1.42.38.
        Production1_42_28 = V534,
        DormeRel1003 = V312, DormeRel1007 = V32x, DormeRel1008 = V33x, DormeRel1010 = V400, Norvorio2009 = V410,
        Norvorio2010 = V420, Norvorio2011 = V500, Norvorio2012 = V501, Norvorio2013 = V502, Norvorio2015 = V510,
        Norvorio2016 = V511, Norvorio2017 = V520,

        /// <summary>
        /// The sixteenth version by number.
        /// </summary>
        Version16 = 16
    }
}
