using System;
using System.Linq;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.PHOENIX;
using Lorralor.Assemble.Model.Compatibility;

namespace Lorralor.Assemble.ZENVOTRO3V32
{
    /// <summary>
    /// Routinen zur Einstellung von AXL-Booteinstellen
    /// </summary>
    static class DriverRoutines
    {
        /// <summary>
        /// Indexed in parallel with _phoenixAXLFMAMBUS_NoOfBytes: the FRS-UNI branch walks both
        /// arrays with this array's length, so the two must keep the same number of entries. The
        /// position found here goes into the config string, not the baud value itself; 9600 sits at
        /// index 7.
        /// </summary>
        static int[] _phoenixAXLFMAMBUS_Baud = new int[] { 110, 300, 600, 1200, 1800, 2400, 4800, 9600, 15625, 19200, 38400, 57600, 115200, 230400, 250000 };
        /// <summary>
        /// Each entry is data bits, parity letter and stop bits concatenated, such as "8E2". Its
        /// position is the second index byte of the FRS-UNI config.
        /// </summary>
        static string[] _phoenixAXLFMAMBUS_NoOfBytes = new string[] { "111110", "111101", "101111", "101110", "101100", "101010", "101101", "101011", "101001", "011111", "011011", "011010", "011110", "011100", "011111" };
        /// <summary>
        /// Arrary aller Baudraten laut der Dokumentation
        /// </summary>
        static int[] phoenixAXLFRSUNI_Baud = new int[] { 1200, 2400, 4800, 9600, 15625, 19200, 38400, 57600, 115200, 230400 };
        /// <summary>
        /// Baud rates accepted for the M-Bus module. Any other value falls back to 2400.
        /// </summary>
        static int[] phoenixAXLFMAMBUSBaudr = new int[] { 300, 600, 1200, 2400, 4800, 9600, 19200, 38400 };

        #region FRS-UNI
        /// <summary>
        /// Prüft dise Schnittstellenkonfiguration auf zulässige Wert
        /// </summary>
        /// <param name="configtext"></param>
        /// <param name="baud"></param>
        /// <param name="bits"></param>
        /// <param name="parity"></param>
        /// <param name="stopbits"></param>
        /// <returns></returns>
        public static bool PhoenixDeviceFrsUniConfigParser(string configtext, out int baud, out int bits, out int parity, out int stopbits)
        {
            #region FRS-Vars
            // Defaults are returned only up to the first failing check. A failed TryParse also
            // overwrites its out value with 0, so callers must ignore all outputs when the result
            // is false.
            baud = 9600; bits = 8; stopbits = 1; parity = 2;
            #endregion

            // Expects exactly "baud,bits,parity,stopbits", for example "9600,8,E,1".
            var settings = configtext.Split(',');
            // Prüfung der vier Werte in String 
            if (settings.Length != 4)
                return false;

            // Baudrate prüfen
            if (!int.TryParse(settings[0], out baud))
                return false;
            else
                if (!phoenixAXLFRSUNI_Baud.Contains(baud))
                return false;


            // Bits prüfen
            if (!int.TryParse(settings[1], out bits))
                return false;
            else
                if (bits < 7 || bits > 8)
                return false;

            // Parity prüfen..
            parity = "MEOSN".IndexOf(settings[2].ToUpper()[0]);
            // Only the first character counts and it is upper-cased, so "even" is accepted as E.
            // The result is the position in "MEOSN": M=0, E=1, O=2, S=3, N=4.
            if (parity < 0)
                return false;

            // Stopbits prüfen
            if (!int.TryParse(settings[3], out stopbits))
                return false;
            else
                if (stopbits < 1 || stopbits > 2)
                return false;

            // Every field passed its range check: baud from the FRS-UNI table, 7 or 8 data bits, 1
            // or 2 stop bits.
            return true;
        }
        #endregion

        #region Konfigurationen

        /// <summary>
        /// Erzeugt den Konfigurationtext für einen AXL Buskoppler
        /// </summary>
        /// <param name="busOnlyDevice">Reference auf den Buscoppler</param>
        /// <returns></returns>
        internal static string GetPhoenixDeviceBusconfig(AnyModulMfc busOnlyDevice, bool bDebugInformationIsOn)
        {
            #region Debug
            // This logs all settings before any parsing, so a missing or malformed key can be
            // traced from the log.
            if (bDebugInformationIsOn)
            {
                LogMfc.Debug("Modul " + ((ModulTypes)busOnlyDevice.ModulType).ToString() + ", Settings " + busOnlyDevice.Settings.Count.ToString() + " gefunden!");
                foreach (var settingkvp in busOnlyDevice.Settings)
                {
                    LogMfc.Debug("Parameter " + settingkvp.Key.ToString() + ", Wert = <" + settingkvp.Value?.ToString());
                }
            }
            #endregion
            var configstr = new System.Text.StringBuilder();
            // Module types without a case leave this empty, so the method returns an empty string
            // for them.
            string[] configtext = new string[0];
            switch ((ModulTypes)busOnlyDevice.ModulType)
            {
                // The result is the eleven fragments concatenated in order. Slot 0 becomes "2F",
                // slot 1 holds the two table indices, and slots 5 to 7 hold the packed default
                // communication word. The remaining slots keep their fixed values.
                case ModulTypes.PhoenixAXLFRSUNI:
                    #region Konfigurationsrichtwerte und -strings
                    #region Konfig als Richtwert
                    /*
0x20	Interface Configuration 0	STRING	0	NO
0x2F	Interface Configuration 1	STRING	0	NO
0x40	Interface Default Configuration	UINT	455648 = 0b00 00110111 11000000 01100000	NO
			
0b00 00110111 11000000 0		11x = 8 data bits (always)		Control byte for No-FAULT-EXTD
0b00 00110111 11000000 01		00x = Stop bits		Control byte for No-FAULT-EXTD
0b00 00110111 11000000 01		01x = Parity even		Control byte for No-FAULT-EXTD
0b00 00110111 11000000 01100	0011	0x = 115200		Default baud rate of the buscoupler
0b00 00110111 11000000 01100000		x.. Odd par. bit? .... 	Default communication = Install INLINE ET AH		
00 00110111 11000000 01100000	0001 1x = 19200		Default baud rate of the buscoupler		
00 00110111 11000000 01100000	0000 0x 9600 		Default baud rate of the buscoupler		
0b00 000100 11000000 01100000	0010 00 = NO parity		Control byte for FAULT-EXTD		
00 000001 11000000 01100000	0011 11 = 2 stop bits		Control byte for FAULT-EXTD		
00 000000 11000000 01100000	0100 00 = 7 data bits (fault extd)		Control byte for FAULT-EXTD		
			0 01 0010011 11000000 01100000	9600/1/n/7/1	Default communication = INLINE MODE ECO		
 */
                    #endregion
                    #region Konfig Code als string
                    configtext = new[]
                    {"00",  //0x20/32
                    "00", //0x2f
                    "00", //0x41
                    "00", //0x42
                    "00",  //0x43
                    "00", //0x44
                    "036F0060", //0x54
                    "036F0060", //0x58
                    "036F0060", // 0x5C
                    "036F0060", // 0x60
                    "00",};     //0x40/64
                    #endregion
                    configtext[0x0] = "2F";
                    var bSettingIsOk = false;
                    #region Baudrate
                    // Index 7 matches 9600 in _phoenixAXLFMAMBUS_Baud and is used when no baud
                    // setting exists.
                    int nBaudIndex = 7; // Boudrate 9600
                    var baudrate = 9600;
                    if (busOnlyDevice.Settings.ContainsKey(CustomSettingsType.AXLFRS485_BAUDRATE))
                    {
                        // int.Parse throws on a non-numeric setting. There is no fallback here,
                        // unlike the M-Bus branch.
                        baudrate = int.Parse((string)busOnlyDevice.Settings[CustomSettingsType.AXLFRS485_BAUDRATE]);
                        nBaudIndex = 0;
                        for (; nBaudIndex < _phoenixAXLFMAMBUS_Baud.Length; nBaudIndex++)
                        {
                            if (baudrate == _phoenixAXLFMAMBUS_Baud[nBaudIndex])
                            {
                                bSettingIsOk = true;
                                break;
                            }
                        }
                        if (!bSettingIsOk)
                        {
                            // 15 is one past the last table entry and marks a rate that is not in
                            // the table. The raw rate is still packed into the control word below.
                            nBaudIndex = 15;
                        }

                    }
                    #endregion
                    #region FRS parity setting
                    string p_s = busOnlyDevice.Settings.ContainsKey(CustomSettingsType.AXLFRS485_BITLENGTH) ? (string)busOnlyDevice.Settings[CustomSettingsType.AXLFRS485_BITLENGTH] : "8";
                    string p_par = busOnlyDevice.Settings.ContainsKey(CustomSettingsType.AXLFRS485_PARITY) ? (string)busOnlyDevice.Settings[CustomSettingsType.AXLFRS485_PARITY] : "E";
                    string p_stop = busOnlyDevice.Settings.ContainsKey(CustomSettingsType.AXLFRS485_STOPBITS) ? (string)busOnlyDevice.Settings[CustomSettingsType.AXLFRS485_STOPBITS] : "2";
                    // With the defaults this gives "8E2", which is looked up in
                    // _phoenixAXLFMAMBUS_NoOfBytes.
                    var uniconfig = $"{p_s}{p_par}{p_stop}";

                    if(bDebugInformationIsOn)
                        LogMfc.Debug("(debug) Baudrate: " + baudrate.ToString() + " , Konfig: " + p_s + p_par + p_stop);

                    bSettingIsOk = false;
                    int p_par_Index = 0;
                    // The loop bound comes from the baud table while the index reads the NoOfBytes
                    // table, so both tables must stay the same length.
                    for (; p_par_Index < _phoenixAXLFMAMBUS_Baud.Length; p_par_Index++)
                    {
                        if (uniconfig == _phoenixAXLFMAMBUS_NoOfBytes[p_par_Index])
                        {
                            bSettingIsOk = true;
                            break;
                        }
                    }
                    if (!bSettingIsOk)
                    {
                        // 15 marks a combination that is not in the table.
                        p_par_Index = 15;
                    }
                    #endregion
                    // The result is two hex bytes, baud index then format index. For example
                    // 9600/8E2 gives "07" followed by the index of "8E2".
                    configtext[1] = nBaudIndex.ToString("X2") + p_par_Index.ToString("X2"); // Index der Baudrate bzw. Konfig Bits
                    // The baud rate fills the low 18 bits of the control word, so it is clamped to
                    // 0x3FFFF and cannot spill into the format bits.
                    if (baudrate > 0x3ffff)  // 262143
                        baudrate = 0x3ffff;
                    int addvalue = 0;
                    #region parity
                    // No parity leaves the parity field at 0, so parity contributes nothing to the
                    // word.
                    if (p_par != "N")
                    {
                        var parityIdx = "MEOSN".IndexOf(p_par);
                        if (parityIdx >= 0)
                        {
                            // The parity field is an enable bit plus the "MEOSN" position. E gives
                            // (1<<1)+1 = 3.
                            addvalue = (parityIdx << 1) + 1;
                        }
                    }
                    addvalue <<= 1;
                    #endregion
                    #region Stop Bits
                    if (p_stop == "2")
                        addvalue++;
                    addvalue <<= 2;
                    #endregion

                    // The data-bit field stores bits minus 5: 8 gives 3 and 7 gives 2.
                    addvalue += int.Parse(p_s) - 5;

                    // Worked example for 9600/8E2: ((3<<1 | 1 stop flag)=7, <<2 = 28, +3 = 31).
                    // Then 31<<18 = 0x7C0000, and adding 9600 (0x2580) gives 0x7C2580.
                    addvalue <<= 18;
                    addvalue += baudrate;

                    // The word is written low byte first into slots 7, 6, 5. For 0x7C2580 that
                    // gives slot 7 = "80", slot 6 = "25", slot 5 = "7C".
                    configtext[7] = ((addvalue & 0xff).ToString("X2")); // Control-Word (default communicatiion) erste Wort im FRS-Kontrollwort
                    addvalue >>= 8;
                    configtext[6] = ((addvalue & 0xff).ToString("X2"));
                    addvalue >>= 8;
                    configtext[5] = ((addvalue & 0xff).ToString("X2"));
                    break;
                #endregion

                #region AXLFRSS485
                case ModulTypes.PhoenixAXLSERS485:
                    #region Konfigurationsrichtwerte und -strings
                    #region Konfig als Richtwert
                    // 0b00 00 111  01 111 10		SER RS-485		Parameter control byte. Parameter(s) in the process data output byte. See page 96.
                    // 0b0001 1110
                    // 00 000100  11111101		19200 bps, even parity, 7 data bits,  1 stop bit 
                    // 00 001001  10000000		38400 bps, no parity, 8 data bits, 1 stop bit		// baudrate of 56700 bps. Select 115200 bps. 
                    // 00 01 0100  11111110		57600 bps, 7 data bits, 1 stop bit		// irrelevant parity of 00 (binary) and the 
                    // 11 		1 stop must be selected.		11 = 2 stop bits (values 00, 01 and 10 = 1 stop bit)
                    /*
			 
			
0x20	Interface Configuration 0	STRING	0	NO
0x2F	Interface Configuration 1	STRING	0	NO
0x40	Interface Default Configuration	UINT	453120 = 0b00 00110111 11110010 10000000	NO
0b00 00110 11110010 1000000000		11x = 8 data bits (always)		interface default Configuration
0b00 0000 11110010 1000000000		00x = 1 Stop bit		interface default Configuration
0b00 0000 11110010 1000000000		10x = No parity bit 		interface default Configuration
0b00 0000 11110010 1000000000	1001	= 38400		interface default Configuration>>Byte 0x41
0b00 0000 11110010 10000000		11x = 8 data bits (always)		interface default Configuration
0b00 0000 11110010 10000000		00x = 1 stop bit		interface default Configuration
0b00 0000 11110010 10000000		01x = Parity even		interface default Configuration
0b00 0000 11110010 10000000	0100	= 57600		interface default Configuration
0b00 0000 11110010 10000000 	11111110	interface default Configuration	0x42
0b00 0000 11110010 1000000	Communication = Inline Mode	interface default Configuration>> Byte 0x41
 */
                    #endregion
                    #region Konfig Code als string
                    configtext = new[]{
                        $"{(busOnlyDevice.Settings.ContainsKey(CustomSettingsType.AXLFRS485_BAUDRATE) ? (string)busOnlyDevice.Settings[CustomSettingsType.AXLFRS485_BAUDRATE] : "9600")}" +
                        $",{(busOnlyDevice.Settings.ContainsKey(CustomSettingsType.AXLFRS485_BITLENGTH) ? (string)busOnlyDevice.Settings[CustomSettingsType.AXLFRS485_BITLENGTH] : "8")}" +
                        $",{(busOnlyDevice.Settings.ContainsKey(CustomSettingsType.AXLFRS485_PARITY) ? (string)busOnlyDevice.Settings[CustomSettingsType.AXLFRS485_PARITY] : "E")}" +
                        $",{(busOnlyDevice.Settings.ContainsKey(CustomSettingsType.AXLFRS485_STOPBITS) ? (string)busOnlyDevice.Settings[CustomSettingsType.AXLFRS485_STOPBITS] : "2")}"
                    };
                    #endregion
                    // configtext is an array here, so this logs the array's type name rather than
                    // its contents.
                    if (bDebugInformationIsOn)
                        LogMfc.Debug("Resultierender FRS Konfigstring ist: " + configtext?.ToString());
                    #endregion
                    break;
                #endregion
                #region MBUS
                case ModulTypes.PhoenixAXLFMAMBUS:
                    {
                        // A missing or non-numeric setting falls back to 2400, so this branch
                        // never throws on bad input.
                        if (!int.TryParse(busOnlyDevice.Settings.ContainsKey(CustomSettingsType.AXLFRS485_BAUDRATE) ? (string)busOnlyDevice.Settings[CustomSettingsType.AXLFRS485_BAUDRATE] : "2400", out int baudr))
                        {
                            baudr = 2400;
                        }
                        if (!phoenixAXLFMAMBUSBaudr.Contains(baudr))
                        {
                            baudr = 2400;
                        }
                        if (bDebugInformationIsOn)
                            LogMfc.Debug("Resultierender MBUS Konfigstring ist: " + baudr.ToString());
                        // This returns directly instead of joining fragments. "X2" sets a minimum
                        // width only, so 2400 becomes "960" and 38400 becomes "9600".
                        return baudr.ToString("X2");
                        #region AXL FMA MBUS
/*
0x0020	Number of Data Bits	UINT	11 11 10 00 b.sm 0= Szenario 0	
if baudrate>300 < 9600"100
0x0021	Number of Data Bits	UINT	0 still same numbeer of data bits
0x0050	MBUS master: Baud rate	UINT	9600		For MBUS master (ADI3-TXD3= 0V)
			will be overwritten with baudrate @Default		only if no balance value is given set default value of 9600
			allowed values 300-9600
0x0051	Baud rate of MBUS master	UINT	9600		Fixed baud rate determined by MBUS master
	Chooice of Baud rates		300, 600, 1200, 2400, 4800, 9600, 19200, 38400
		max rate of 38400 only in SCA!		Max value 38400
			300#600#1200#2400#4800#9600#19200#38400	<Variant InP-I>	Only Variant InP-I
			300#600#1200#2400#4800#9600	<Variant InP-II>	Only Variant InP-II
0x0230	Number of Data Input Bytes	UINT	-51 Szenario 0!!	2 Input bytes default	Apparent number of data input bytes
0x0231	Number of Data Input Bits	UINT	-415	13 Input Bits default	Apparent number of data input bits
0x0232	Number of Data Output Bytes	UINT	10 Szenario 1!!	1 output byte default	Apparent number of data output bytes
0x0233	Number of Data Output Bits	UINT	5	5 Output Bits default	Apparent number of data output bits */
#endregion
                    }
                #endregion
                #region AXL FAI2_AO2
                case ModulTypes.PhoenixAXLFAI2AO2:
                    {
                        #region Konfig als Richtwert
                        /*
			0x0100	Parameter Channel 0	UINT	3		Channel 1 Channel 0 = Current Input
			0x0101	Parameter Channel 1	UINT	3		Channel 2	Channel 1 = Voltage Output
			0x0102	Parameter Channel 2	UINT	3 
			0x0103	Parameter Channel 3	UINT	3 
			*/
                        #endregion
                        configtext = new string[4] { "0x00", "0x00", "0x00", "0x00" }; // Default = Nicht verwendet

                        // MAddress is 1-based: port 1 maps to slot 0. Addresses beyond the slot
                        // count are ignored.
                        foreach (BasicPortBaseMfc port in busOnlyDevice.PortListMfc.Values)
                        {
                            // Ports of type 3 or 8 switch their channel to current input. All
                            // other channels keep "0x00".
                            if ((port.ConfigType == 3) || (port.ConfigType == 8))
                            {
                                var numchan = port.MAddress - 1;
                                if (numchan < configtext.Length)
                                    configtext[numchan] = "03";  // Hex für 03 = Strom-IN
                            }
                        }
                        break;
                    }
                #endregion
                #region AXLFAI8
                case ModulTypes.PhoenixAXLFAI8:
                    {
                        #region Konfig als Richtwert
                        /*
			0x0100	Parameter Channel 0	UINT	3		Channel 1 Channel 0 = Current Input
			0x0101	Parameter Channel 1	UINT	3		Channel 2	Channel 1 = Voltage Output
			0x0102	Parameter Channel 2	UINT	3 
			0x0103	Parameter Channel 3	UINT	3 
			*/
                        #endregion
                        configtext = new string[8] { "0x00", "0x00", "0x00", "0x00", "0x00", "0x00", "0x00", "0x00" }; // Default = Nicht verwendet

                        foreach (BasicPortBaseMfc port in busOnlyDevice.PortListMfc.Values)
                        {
                            // Only type 3 enables a channel here. Unlike the AI2/AO2 case, type 8
                            // is not accepted.
                            if (port.ConfigType == 3)
                            {
                                var numchan = port.MAddress - 1;
                                if (numchan < configtext.Length)
                                    configtext[numchan] = "03";  // Hex für 03 = Strom-IN
                            }
                        }
                        break;
                    }
                #endregion
                #region FRTD41H
                case ModulTypes.PhoenixAXLFRTD41H:
                    {
                        // Four channel slots and two trailing slots. The parser writes only the
                        // channel slots, so the last two keep "0x00".
                        configtext = new string[6] { "0x8d", "0x8d", "0x8d", "0x8d", "0x00", "0x00" }; // Default = Nicht verwendet

                        PlcNextBusConfigParser(busOnlyDevice, ref configtext);
                        break;
                    }
                #endregion
                #region FRTD81F
                case ModulTypes.PhoenixAXLFRTD81F:
                    {
                        // Eight channel slots and two trailing slots, following the same layout as
                        // the FRTD41H case.
                        configtext = new string[10] { "0x8d", "0x8d", "0x8d", "0x8d", "0x8d", "0x8d", "0x8d", "0x8d", "0x00", "0x00" }; // Default = Nicht verwendet

                        PlcNextBusConfigParser(busOnlyDevice, ref configtext);
                        break;
                    }
                    #endregion
            }

            for (int i = 0; i < configtext.Length; i++)
                configstr.Append(configtext[i]);

            return configstr.ToString();
        }

        private static void PlcNextBusConfigParser(AnyModulMfc busOnlyDevice, ref string[] configtext)
        {
            // The last two slots are excluded from channel writes, so ports beyond the channel
            // count never touch them.
            var configLength = configtext.Length - 2;
            PLCNextSensortyp sensortyp = PLCNextSensortyp.Inaktiv;
            PLCNextR0 r0 = PLCNextR0.R100;
            PLCNextAuflösung res = PLCNextAuflösung.GradC1;
            PLCNextLeiter leit = PLCNextLeiter.ZweiLeiter;
            PLCNextFilter filt = PLCNextFilter.MS120;
            // Wiring and filter apply to all channels of the module. Unknown values are logged and
            // the defaults are kept.
            if (busOnlyDevice.Settings.ContainsKey(CustomSettingsType.AXLFRTD_LEITER))
            {
                string leiter = (string)busOnlyDevice.Settings[CustomSettingsType.AXLFRTD_LEITER];
                switch (leiter)
                {
                    case "2":
                        leit = PLCNextLeiter.ZweiLeiter;
                        break;
                    case "3":
                        leit = PLCNextLeiter.DreiLeiter;
                        break;
                    case "4":
                        leit = PLCNextLeiter.VierLeiter;
                        break;
                    default:
                        {
                            LogMfc.Debug("busOnlyDevice.Address " + busOnlyDevice.Address + ", Eingang_=" + leiter + ", unbekannter LeiterWert");
                            break;
                        }
                }
            }
            if (busOnlyDevice.Settings.ContainsKey(CustomSettingsType.AXLFRTD_FILTER))
            {
                string filter = (string)busOnlyDevice.Settings[CustomSettingsType.AXLFRTD_FILTER];
                switch (filter)
                {
                    case "40ms":
                        filt = PLCNextFilter.MS40;
                        break;
                    case "60ms":
                        filt = PLCNextFilter.MS60;
                        break;
                    case "100ms":
                        filt = PLCNextFilter.MS100;
                        break;
                    case "120ms":
                        filt = PLCNextFilter.MS120;
                        break;
                    default:
                        {
                            LogMfc.Debug("busOnlyDevice.Address " + busOnlyDevice.Address + ", Eingang_=" + filter + ", unbekannter FilterWert");
                            break;
                        }
                }
            }
            LogMfc.Debug("busOnlyDevice.Address " + busOnlyDevice.Address + ", PortsCount=" + busOnlyDevice.PortListMfc.Values.Length.ToString());
            for (int index = 0; index < busOnlyDevice.PortListMfc.Values.Length; index++)    // Kanäle durchlaufen
            {
                BasicPortBaseMfc port = (BasicPortBaseMfc)busOnlyDevice.PortListMfc.Values[index];

                // These are reset for every port, so one channel's sensor settings never carry
                // over to the next.
                sensortyp = PLCNextSensortyp.Inaktiv;
                res = PLCNextAuflösung.GradC1;
                r0 = PLCNextR0.R100;
                var PortNr = port.MAddress - 1;
                bool somethingwasfound = false;

                LogMfc.Debug("busOnlyDevice.Address " + busOnlyDevice.Address + ", Port#=" + PortNr + ", Configlength/total ports=" + configLength + ", Port.ConfigType=" + port.ConfigType);

                // A port whose 1-based address exceeds the channel count is skipped and leaves its
                // slot at the default.
                if (PortNr < configLength)
                {
                    switch (port.ConfigType)
                    {
                        case 1:
                            {
                                sensortyp = PLCNextSensortyp.Kty81_110;
                                r0 = PLCNextR0.R10;
                                somethingwasfound = true;
                                break;
                            }
                        case 50:
                            {
                                sensortyp = PLCNextSensortyp.NiDIN;
                                r0 = PLCNextR0.R100;
                                somethingwasfound = true;
                                break;
                            }
                        case 51:
                            {
                                sensortyp = PLCNextSensortyp.NiDIN;
                                r0 = PLCNextR0.R120;
                                somethingwasfound = true;
                                break;
                            }
                        case 52:
                        case 53:
                        case 54:
                        case 55:
                            {
                                sensortyp = PLCNextSensortyp.NiDIN;
                                r0 = PLCNextR0.R1000;
                                somethingwasfound = true;
                                break;
                            }
                        case 56:
                            {
                                sensortyp = PLCNextSensortyp.PtDIN;
                                r0 = PLCNextR0.R100;
                                somethingwasfound = true;
                                break;
                            }
                        case 2:
                        case 59:
                            {
                                sensortyp = PLCNextSensortyp.PtDIN;
                                r0 = PLCNextR0.R1000;
                                somethingwasfound = true;
                                break;
                            }
                        case 57:
                            {
                                sensortyp = PLCNextSensortyp.PtDIN;
                                r0 = PLCNextR0.R200;
                                somethingwasfound = true;
                                break;
                            }
                        case 58:
                            {
                                sensortyp = PLCNextSensortyp.PtDIN;
                                r0 = PLCNextR0.R500;
                                somethingwasfound = true;
                                break;
                            }
                        // Type 6 is the only one that changes the resolution; every other type
                        // keeps GradC1.
                        case 6:
                            {
                                sensortyp = PLCNextSensortyp.Linear0_5;
                                res = PLCNextAuflösung.GradC2;
                                r0 = PLCNextR0.R100;
                                somethingwasfound = true;
                                break;
                            }
                    }
                }

                if (somethingwasfound)
                {
                    // Bit layout: wiring from bit 14, filter at bits 12-13, R0 at bits 8-11,
                    // resolution at bits 6-7, sensor type in the low bits. "X2" then yields four
                    // hex digits whenever the upper fields are non-zero.
                    var finalsensorparam = (((byte)leit) << 14) + (((byte)filt) << 12) + (((byte)r0) << 8) + (((byte)res) << 6) + ((byte)sensortyp);
                    configtext[PortNr] = finalsensorparam.ToString("X2");
                    LogMfc.Debug("Port." + port.Name + ", Wert = <" + configtext[PortNr]);
                }
                else
                    LogMfc.Debug("Port." + port.Name + ",Idx " + PortNr + " ConfigType " + port.ConfigType);
            }
        }
        #endregion
    }
}
