/*
 * Sends fixed-format commands to modules over an IConnectRS485 link and stores schema,
 * configuration, visualization and firmware data in the directories named by FlashMfc. Every
 * module command fills a fresh reply buffer through SendAndReceive and decodes reply bytes only
 * when the result's CanContinue is true. The PID methods route PID1 to one set of command codes
 * and any other value to a second set. Schema and configuration are written by WriteFileDouble as
 * two identical files of 508-byte blocks, each followed by a 4-byte big-endian CRC32.
 * ReadFileDouble checks each block and switches to the other copy on a mismatch, and configuration
 * loading falls back to the older plain files if both CRC copies fail. The write helpers,
 * ReadFileDouble and the old-configuration read do their stream work between
 * ThreadManager.EnterPhysIO and ExitPhysIO, and release it in a finally block.
 */
using System;
using Lorralor.Assemble.Model.Compatibility;
using System.IO.Ports;
using System.Threading;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Serializer;

using System.IO;
namespace Lorralor.Assemble.Model.Communication.Torvonix
{
    /// <summary>
    /// Holds only static members. The path fields below are computed once, when the type is
    /// initialized, so later changes to FlashMfc's directory values do not reach them.
    /// </summary>
    public static class ModulIO
    {
        #region consts
        /// <summary>
        /// Schemadateiname, der im FAT32 Linux-System benutzt wird.
        /// </summary>
        public const string SchemaFileNameOld = "user.vccs";

        /// <summary>
        /// Dateiname für Konfigurationsdaten, der im FAT32 Linux-System benutzt wird
        /// </summary>
        public const string ConfigFileNameOld = "user1.config";
        
        /// <summary>
        /// Schemadateiname, der im FAT32 Linux-System benutzt wird.
        /// </summary>
        public const string SchemaFileNameCrc = "user_crc.vccs";

        /// <summary>
        /// Dateiname für Konfigurationsdaten, der im FAT32 Linux-System benutzt wird
        /// </summary>
        public const string ConfigFileNameCrc = "user1_crc.config";

        /// <summary>
        /// These three names have no CRC variant: the visualization and RSS schema files are
        /// written as plain bytes by WriteFile.
        /// </summary>
        public const string SchemaRSSFileName = "system_zip.vccs";
        public const string VisualizationFileName = "visualization.vvs";
        public const string VisualizationFileNameTemp = "visualization_temp.vvs";

        /// <summary>
        /// Normaler Timeout
        /// </summary>
        public static int NormalTimeout = 200;

        #endregion

        #region declarations
        /// <summary>
        /// Letzte Visualisierungs-Änderung 
        /// </summary>

        static DateTime mTimeLastVisualizationChange = DateTime.MinValue;
        #endregion

        #region Schema

        /// <summary>
        /// Each path is the directory string joined directly to a file name, with no separator
        /// inserted, so the directory values must end with one. The Old paths are read as plain
        /// bytes without CRC blocks. LoadSchema and LoadConfigPack delete them after a CRC load
        /// succeeds.
        /// </summary>
        private static string mSchemaDirFileNameOld = FlashMfc.SchemaDirectoryName + ModulIO.SchemaFileNameOld;

        private static string mSchemaBackupDirFileNameOld = FlashMfc.BackupDirectoryName + ModulIO.SchemaFileNameOld;

        private static string mConfigDirFileNameOld = FlashMfc.ConfigDirectoryName + ModulIO.ConfigFileNameOld;

        private static string mConfigBackupDirFileNameOld = FlashMfc.BackupDirectoryName + ModulIO.ConfigFileNameOld;

        /// <summary>
        /// Public and writable: assigning it redirects SaveSchema, LoadSchema and IsSameSchema for
        /// the main copy, while the backup path stays fixed.
        /// </summary>
        public static string SchemaDirFileNameCrc = FlashMfc.SchemaDirectoryName + ModulIO.SchemaFileNameCrc;

        private static string mSchemaBackupDirFileNameCrc = FlashMfc.BackupDirectoryName + ModulIO.SchemaFileNameCrc;


        /// <summary>
        /// Public and writable like the schema path. SaveConfigPack and LoadConfigPack use it for
        /// the main configuration copy.
        /// </summary>
        public static string ConfigDirFileNameCrc = FlashMfc.ConfigDirectoryName + ModulIO.ConfigFileNameCrc;

        private static string mConfigBackupDirFileNameCrc = FlashMfc.BackupDirectoryName + ModulIO.ConfigFileNameCrc;

        private static string mRssSchemaDirFileName = FlashMfc.SchemaDirectoryName + ModulIO.SchemaRSSFileName;

        private static string mRssSchemaBackupDirFileName = FlashMfc.BackupDirectoryName + ModulIO.SchemaRSSFileName;

        private static string mVisualizationDirFileName = FlashMfc.VisualizationDirectoryName + ModulIO.VisualizationFileName;

        private static string mVisualizationTempDirFileName = FlashMfc.VisualizationDirectoryName + ModulIO.VisualizationFileNameTemp;

        /// <summary>
        /// The firmware directory joined to the same file name used for the CRC schema.
        /// SaveFirmware and LoadFirmware treat it as plain bytes without CRC blocks.
        /// </summary>
        public static string FirmwareFileName = FlashMfc.FirmwareDirectoryName + ModulIO.SchemaFileNameCrc;
        #endregion





        /// <summary>
        /// The dispatchers below test only for PID1, so every other value, including values cast
        /// from bytes other than 1 and 2, takes the second controller's command codes.
        /// </summary>
        public enum PidID : byte
        {
            PID1 = 1,
            PID2 = 2
        }

        /// <summary>
        /// The byte value is passed to SendAndReceive unchanged, as the first value after the
        /// command code in SetPidPar and GetPidPar.
        /// </summary>
        public enum PidPar : byte
        {
            P = 1,
            I = 2,
            D = 3,
            Runtime = 4,
            Interval = 5,
            Mindestdrehzahl = 6
        }

        #region simple commands
        /// <summary>
        /// Returns reply byte 3 of a 6-byte reply as the type. If the result cannot continue, type
        /// stays 0.
        /// </summary>
        public static ResultInfo AskType(IConnectRS485 rs485Instance, ulong modulnummer, out int type, int iTimeout)
        {
            type = 0;
            // Address 65535 is refused here with ComPortMissing before anything is sent.
            // SearchModul sends to that address itself.
            if (modulnummer == 65535)
            {
                return new ResultInfo(SystemMessageId.ComPortMissing);
            }
            byte[] bReadmessage = new byte[6];
            // The caller's timeout is passed for both of the last two arguments.
            ResultInfo rs = rs485Instance.SendAndReceive(null, false, modulnummer, 64, 0, 0, bReadmessage, 6, iTimeout, iTimeout);
            if (rs.CanContinue)
            {
                type = (int)bReadmessage[3];
            }
            return rs;
        }
        /// <summary>
        /// Builds a display string from the private overload: a fixed prefix chosen by the type
        /// byte, then the firmware string and the interface byte, separated by " ; ". For example,
        /// type 22 with firmware F and interface 3 gives "AI8C  ; F ; 3". There are two spaces
        /// because every prefix already ends with one.
        /// </summary>
        public static ResultInfo AskFirmware(IConnectRS485 rs485Instance, ulong modulnummer, out string firmware, out string fullFirmware, int timeout)
        {
            fullFirmware = string.Empty;
            byte firmwareTyp;
            byte firmwareInterface;
            ResultInfo rs = AskFirmware(rs485Instance, modulnummer, out firmware, out firmwareTyp, out firmwareInterface, timeout);
            if (rs.CanContinue)
            {
                switch (firmwareTyp)
                {
                    case 20:
                        fullFirmware = "XR8L ";
                        break;
                    case 21:
                        fullFirmware = "XR8H ";
                        break;
                    case 22:
                        fullFirmware = "AI8C ";
                        break;
                    case 23:
                        fullFirmware = "RS2B ";
                        break;
                    case 26:
                        fullFirmware = "LK25 ";
                        break;
                    case 25:
                        fullFirmware = "TWOS ";
                        break;
                    case 30:
                        fullFirmware = "DALNETIA_LK25 ";
                        break;
                    case 31:
                        fullFirmware = "DALNETIA_ACdimmer ";
                        break;
                    case 24:
                        fullFirmware = "CPU ";
                        break;
                    // An unlisted type byte leaves the prefix empty, so the result then starts
                    // with " ; ".
                    default:
                        break;
                }
                // This is appended even when no prefix matched, so fullFirmware stays empty only
                // when the request itself failed.
                fullFirmware += " ; " + firmware + " ; " + firmwareInterface.ToString();
            }
            return rs;
        }
        /// <summary>
        /// Decodes a 10-byte reply: byte 3 is the type, byte 7 the interface, and bytes 4 to 6 form
        /// the firmware string. All outputs keep their defaults when the result cannot continue.
        /// </summary>
        private static ResultInfo AskFirmware(IConnectRS485 rs485Instance, ulong modulnummer, out string firmware, out byte firmwareTyp, out byte firmwareInterface, int timeout)
        {
            firmware = string.Empty;
            firmwareTyp = 0;
            firmwareInterface = 0;
            if (modulnummer == 65535)
            {
                return new ResultInfo(SystemMessageId.ComPortMissing);
            }
            byte[] bReadmessage = new byte[10];
            // The reply is 10 bytes, and the caller's timeout fills both of the last two argument
            // slots.
            ResultInfo rs = rs485Instance.SendAndReceive(null, false, modulnummer, 66, 0, 0, bReadmessage, 10, timeout, timeout);
            if (rs.CanContinue)
            {
                firmwareTyp = bReadmessage[3];
                firmwareInterface = bReadmessage[7];
                // Byte 4 is an offset added to 2000, so it always yields four digits, from 2000 to
                // 2255.
                int jahr = 2000 + (int)bReadmessage[4];
                string monat = bReadmessage[5].ToString();
                // Values below 10 are zero-padded to two digits so each part has a fixed width.
                // Values of 100 or more keep three digits.
                if (bReadmessage[5] < 10) monat = "0" + bReadmessage[5].ToString();
                string tag = bReadmessage[6].ToString();
                if (bReadmessage[6] < 10) tag = "0" + bReadmessage[6].ToString();

                // The parts are joined as the year, then the byte 6 part, then the byte 5 part.
                // This gives eight characters when both bytes are below 100.
                firmware = jahr.ToString() + tag + monat;
            }
            return rs;
        }

        /// <summary>
        /// Sends to address 65535 and takes the responding module's address from reply bytes 1 and
        /// 2 and its type from byte 3. Both outputs stay 0 when the result cannot continue.
        /// </summary>
        public static ResultInfo SearchModul(IConnectRS485 rs485Instance, out ulong adresse, out int type, int iTimeout)
        {
            adresse = 0;
            type = 0;
            byte[] bReadmessage = new byte[6];
            ResultInfo rs = rs485Instance.SendAndReceive(null, false, 65535, 251, 0, 0, bReadmessage, 6, iTimeout, iTimeout);
            if (rs.CanContinue)
            {
                // The high byte comes first: bytes 0x01 and 0x2C give 1*256+44 = 300. The ushort
                // cast keeps the value within 0 to 65535.
                adresse = (ushort)(bReadmessage[1] * 256 + bReadmessage[2]);
                type = bReadmessage[3];
            }
            return rs;
        }

        /// <summary>
        /// Sends the new address, split into high and low parts, to the module at oldAddress. The
        /// reply buffer is not read, and 50 is passed in both of the last two slots.
        /// </summary>
        public static ResultInfo ChangeAddress(IConnectRS485 rs485Instance, ulong oldAddress, ulong newAddress)
        {
            // Only 10 to 255 are accepted; any other value returns AddressOutOfRange without
            // sending. In this range the high part is always 0: for example, 200 gives h = 0 and l
            // = 200.
            if (newAddress >= 10 && newAddress <= 255)
            {
                int h = (int)(newAddress / 256);
                int l = (int)(newAddress % 256);
                byte[] bReadmessage = new byte[6];

                return rs485Instance.SendAndReceive(null, false, oldAddress, 65, h, l, bReadmessage, 6, 50, 50);
            }
            return new ResultInfo(SystemMessageId.AddressOutOfRange);
        }

        /// <summary>
        /// Refuses 65535 like AskType. It passes 2000 in both of the last two slots, forty times
        /// the 50 used by most commands here.
        /// </summary>
        public static ResultInfo ResetModul(IConnectRS485 rs485Instance, ulong modulnummer)
        {
            if (modulnummer == 65535)
            {
                return new ResultInfo(SystemMessageId.ComPortMissing);
            }
            byte[] bReadmessage = new byte[6];
            return rs485Instance.SendAndReceive(null, false, modulnummer, 250, 0, 0, bReadmessage, 6, 2000, 2000);
        }
        #endregion
        #region PID

        /// <summary>
        /// Dispatches to the PID1 or the second-controller variant. The two differ only in command
        /// code (200 or 205), and pidMode is sent before targetTemperature after the code.
        /// </summary>
        public static ResultInfo StartPID(IConnectRS485 rs485Instance, ulong modulnummer, PidID pid, int targetTemperature, int pidMode, bool trace)
        {
            if (pid == PidID.PID1)
            {
                return startPID1(rs485Instance, modulnummer, targetTemperature, pidMode, trace);
            }
            else
            {
                return startPID2(rs485Instance, modulnummer, targetTemperature, pidMode, trace);
            }
        }
        private static ResultInfo startPID1(IConnectRS485 rs485Instance, ulong modulnummer, int targetTemperature, int pidMode, bool trace)
        {
            byte[] bReadmessage = new byte[6];
            return rs485Instance.SendAndReceive(null, trace, modulnummer, 200, pidMode, targetTemperature, bReadmessage, 6, 50, 50);
        }
        private static ResultInfo startPID2(IConnectRS485 rs485Instance, ulong modulnummer, int targetTemperature, int pidMode, bool trace)
        {
            byte[] bReadmessage = new byte[6];
            return rs485Instance.SendAndReceive(null, trace, modulnummer, 205, pidMode, targetTemperature, bReadmessage, 6, 50, 50);
        }
        /// <summary>
        /// Follows the StartPID pattern with codes 201 and 206 and no payload values.
        /// </summary>
        public static ResultInfo StopPid(IConnectRS485 rs485Instance, ulong modulnummer, PidID pid, bool trace)
        {
            if (pid == PidID.PID1)
            {
                return stopPid1(rs485Instance, modulnummer, trace);
            }
            else
            {
                return stopPid2(rs485Instance, modulnummer, trace);
            }
        }

        private static ResultInfo stopPid1(IConnectRS485 rs485Instance, ulong modulnummer, bool trace)
        {
            byte[] bReadmessage = new byte[6];
            return rs485Instance.SendAndReceive(null, trace, modulnummer, 201, 0, 0, bReadmessage, 6, 50, 50);
        }
        private static ResultInfo stopPid2(IConnectRS485 rs485Instance, ulong modulnummer, bool trace)
        {
            byte[] bReadmessage = new byte[6];
            return rs485Instance.SendAndReceive(null, trace, modulnummer, 206, 0, 0, bReadmessage, 6, 50, 50);
        }

        /// <summary>
        /// Sends the parameter selector and the value through code 203 or 208. The value is handed
        /// over as an int; how it is packed is left to SendAndReceive.
        /// </summary>
        public static ResultInfo SetPidPar(IConnectRS485 rs485Instance, ulong modulnummer, PidID pid, PidPar par, int value, bool trace)
        {
            if (pid == PidID.PID1)
            {
                return setPidPar1(rs485Instance, modulnummer, (byte)par, value, trace);
            }
            else
            {
                return setPidPar2(rs485Instance, modulnummer, (byte)par, value, trace);
            }
        }

        private static ResultInfo setPidPar1(IConnectRS485 rs485Instance, ulong modulnummer, int par, int value, bool trace)
        {
            byte[] bReadmessage = new byte[6];
            return rs485Instance.SendAndReceive(null, trace, modulnummer, 203, par, value, bReadmessage, 6, 50, 50);
        }
        private static ResultInfo setPidPar2(IConnectRS485 rs485Instance, ulong modulnummer, int par, int value, bool trace)
        {
            byte[] bReadmessage = new byte[6];
            return rs485Instance.SendAndReceive(null, trace, modulnummer, 208, par, value, bReadmessage, 6, 50, 50);
        }


        /// <summary>
        /// Mode writes use codes 210 and 211 and pass NormalTimeout and 90 in the last two slots,
        /// so changing the public NormalTimeout affects them.
        /// </summary>
        public static ResultInfo SetPidMode(IConnectRS485 rs485Instance, ulong modulnummer, PidID pid, int value, bool trace)
        {
            if (pid == PidID.PID1)
            {
                return setPidMode1(rs485Instance, modulnummer, value, trace);
            }
            else
            {
                return setPidMode2(rs485Instance, modulnummer, value, trace);
            }
        }
        private static ResultInfo setPidMode1(IConnectRS485 rs485Instance, ulong modulnummer, int value, bool trace)
        {
            byte[] bReadmessage = new byte[6];
            return rs485Instance.SendAndReceive(null, trace, modulnummer, 210, value, 0, bReadmessage, 6, NormalTimeout, 90);
        }
        private static ResultInfo setPidMode2(IConnectRS485 rs485Instance, ulong modulnummer, int value, bool trace)
        {
            byte[] bReadmessage = new byte[6];
            return rs485Instance.SendAndReceive(null, trace, modulnummer, 211, value, 0, bReadmessage, 6, NormalTimeout, 90);
        }

        /// <summary>
        /// The flag is sent as 100 for true and 0 for false through code 214 or 215. GetPidFreigabe
        /// reads any non-zero reply byte back as true.
        /// </summary>
        public static ResultInfo SetPidFreigabe(IConnectRS485 rs485Instance, ulong modulnummer, PidID pid, bool bvalue, bool trace)
        {
            int value = 0;
            if (bvalue) value = 100;
            if (pid == PidID.PID1)
            {
                return setPidFreigabe1(rs485Instance, modulnummer, value, trace);
            }
            else
            {
                return setPidFreigabe2(rs485Instance, modulnummer, value, trace);
            }
        }
        private static ResultInfo setPidFreigabe1(IConnectRS485 rs485Instance, ulong modulnummer, int value, bool trace)
        {
            byte[] bReadmessage = new byte[6];
            return rs485Instance.SendAndReceive(null, trace, modulnummer, 214, value, 0, bReadmessage, 6, NormalTimeout, 90);
        }
        private static ResultInfo setPidFreigabe2(IConnectRS485 rs485Instance, ulong modulnummer, int value, bool trace)
        {
            byte[] bReadmessage = new byte[6];
            return rs485Instance.SendAndReceive(null, trace, modulnummer, 215, value, 0, bReadmessage, 6, NormalTimeout, 90);
        }

        public static ResultInfo GetPidPar(IConnectRS485 rs485Instance, ulong modulnummer, PidID pid, PidPar par, out int value, bool trace)
        {
            if (pid == PidID.PID1)
            {
                // The enum is cast to byte and then to int, so the selector arrives as a plain
                // number: 1 to 6 for the declared members.
                return getPidPar1(rs485Instance, modulnummer, (int)(byte)par, out value, trace);
            }
            else
            {
                return getPidPar2(rs485Instance, modulnummer, (int)(byte)par, out value, trace);
            }
        }

        private static ResultInfo getPidPar1(IConnectRS485 rs485Instance, ulong modulnummer, int par, out int value, bool trace)
        {
            value = 0;
            byte[] bReadmessage = new byte[8];
            ResultInfo rs = rs485Instance.SendAndReceive(null, trace, modulnummer, 204, par, 0, bReadmessage, 8, 50, 50);
            if (rs.CanContinue)
            {
                // Only reply byte 4 of the 8-byte reply is used, so a parameter read here falls
                // within 0 to 255 even though SetPidPar sends an int.
                value = (int)bReadmessage[4];
            }
            return rs;
        }
        private static ResultInfo getPidPar2(IConnectRS485 rs485Instance, ulong modulnummer, int par, out int value, bool trace)
        {
            value = 0;
            byte[] bReadmessage = new byte[8];
            ResultInfo rs = rs485Instance.SendAndReceive(null, trace, modulnummer, 209, par, 0, bReadmessage, 8, 50, 50);
            if (rs.CanContinue)
            {
                value = (int)bReadmessage[4];
            }
            return rs;
        }

        /// <summary>
        /// Reads the mode through code 212 or 213, with the same NormalTimeout and 90 as
        /// SetPidMode. The value is reply byte 4 and stays 0 on failure.
        /// </summary>
        public static ResultInfo GetPidMode(IConnectRS485 rs485Instance, ulong modulnummer, PidID pid, out int value, bool trace)
        {
            if (pid == PidID.PID1)
            {
                return getPidMode1(rs485Instance, modulnummer, out value, trace);
            }
            else
            {
                return getPidMode2(rs485Instance, modulnummer, out value, trace);
            }
        }
        private static ResultInfo getPidMode1(IConnectRS485 rs485Instance, ulong modulnummer, out int value, bool trace)
        {
            value = 0;
            byte[] bReadmessage = new byte[8];
            ResultInfo rs = rs485Instance.SendAndReceive(null, trace, modulnummer, 212, 0, 0, bReadmessage, 8, NormalTimeout, 90);
            if (rs.CanContinue)
            {
                value = (int)bReadmessage[4];
            }
            return rs;
        }

        private static ResultInfo getPidMode2(IConnectRS485 rs485Instance, ulong modulnummer, out int value, bool trace)
        {
            value = 0;
            byte[] bReadmessage = new byte[8];
            ResultInfo rs = rs485Instance.SendAndReceive(null, trace, modulnummer, 213, 0, 0, bReadmessage, 8, NormalTimeout, 90);
            if (rs.CanContinue)
            {
                value = (int)bReadmessage[4];
            }
            return rs;
        }

        /// <summary>
        /// Reads state through code 202 or 207 from an 8-byte reply: byte 3 gives the activity
        /// flag, byte 4 the config and byte 5 the target temperature. All three keep their defaults
        /// when the result cannot continue.
        /// </summary>
        public static ResultInfo GetPidState(IConnectRS485 rs485Instance, ulong modulnummer, PidID pid, out bool isActive, out byte config, out int targetTemperature, bool trace)
        {
            if (pid == PidID.PID1)
            {
                return getPidState1(rs485Instance, modulnummer, out isActive, out config, out targetTemperature, trace);
            }
            else
            {
                return getPidState2(rs485Instance, modulnummer, out isActive, out config, out targetTemperature, trace);
            }
        }
        private static ResultInfo getPidState1(IConnectRS485 rs485Instance, ulong modulnummer, out bool isActive, out byte config, out int targetTemperature, bool trace)
        {
            isActive = false;
            targetTemperature = 0;
            config = 0;
            byte[] bReadmessage = new byte[8];
            ResultInfo rs = rs485Instance.SendAndReceive(null, trace, modulnummer, 202, 0, 0, bReadmessage, 8, 50, 50);
            if (rs.CanContinue)
            {
                // Byte 3 is compared with the start and stop codes of both controllers: 200 or 205
                // means active, and 201 or 206 inactive. Any other value leaves isActive false,
                // while config and targetTemperature are still taken.
                if (bReadmessage[3] == 201 || bReadmessage[3] == 206) { isActive = false; }
                else if (bReadmessage[3] == 200 || bReadmessage[3] == 205) { isActive = true; }
                config = bReadmessage[4];
                targetTemperature = bReadmessage[5];
            }
            return rs;
        }

        private static ResultInfo getPidState2(IConnectRS485 rs485Instance, ulong modulnummer, out bool isActive, out byte config, out int targetTemperature, bool trace)
        {
            isActive = false;
            targetTemperature = 0;
            config = 0;
            byte[] bReadmessage = new byte[8];
            ResultInfo rs = rs485Instance.SendAndReceive(null, trace, modulnummer, 207, 0, 0, bReadmessage, 8, 50, 50);
            if (rs.CanContinue)
            {
                if (bReadmessage[3] == 201 || bReadmessage[3] == 206) { isActive = false; }
                else if (bReadmessage[3] == 200 || bReadmessage[3] == 205) { isActive = true; }
                config = bReadmessage[4];
                targetTemperature = bReadmessage[5];
            }
            return rs;
        }
        /// <summary>
        /// Reads the enable flag through code 216 or 217. Reply byte 4 equal to 0 gives false and
        /// any other value true; a failed request also gives false.
        /// </summary>
        public static ResultInfo GetPidFreigabe(IConnectRS485 rs485Instance, ulong modulnummer, PidID pid, out bool isActive, bool trace)
        {
            if (pid == PidID.PID1)
            {
                return getPidFreigabe1(rs485Instance, modulnummer, out isActive, trace);
            }
            else
            {
                return getPidFreigabe2(rs485Instance, modulnummer, out isActive, trace);
            }
        }
        private static ResultInfo getPidFreigabe1(IConnectRS485 rs485Instance, ulong modulnummer, out bool isActive, bool trace)
        {
            isActive = false;
            byte[] bReadmessage = new byte[8];
            ResultInfo rs = rs485Instance.SendAndReceive(null, trace, modulnummer, 216, 0, 0, bReadmessage, 8, 50, 50);
            if (rs.CanContinue)
            {
                if (bReadmessage[4] == 0) { isActive = false; return rs; }
                else { isActive = true; }
            }
            return rs;
        }

        private static ResultInfo getPidFreigabe2(IConnectRS485 rs485Instance, ulong modulnummer, out bool isActive, bool trace)
        {
            isActive = false;
            byte[] bReadmessage = new byte[8];
            ResultInfo rs = rs485Instance.SendAndReceive(null, trace, modulnummer, 217, 0, 0, bReadmessage, 8, 50, 50);
            if (rs.CanContinue)
            {
                if (bReadmessage[4] == 0) { isActive = false; return rs; }
                else { isActive = true; }
            }
            return rs;
        }
        #endregion


        /// <summary>
        /// Sends frequence divided by 100 with integer division, so 4550 goes out as 45 and any
        /// part below 100 is dropped. 90 is passed in both of the last two slots.
        /// </summary>
        public static ResultInfo SetFrequence(IConnectRS485 rs485Instance, ulong modulnummer, int frequence, bool trace)
        {
            byte[] bReadmessage = new byte[6];
            return rs485Instance.SendAndReceive(null, trace, modulnummer, 57, frequence / 100, 0, bReadmessage, 6, 90, 90);
        }

        #region Load and save
        /// <summary>
        /// Returns the local last-write time of the visualization file. It returns
        /// DateTime.MinValue when the file is missing or the lookup throws; the error is only
        /// logged.
        /// </summary>
        public static DateTime GetVisualizationDate()
        {
            try
            {
                if (System.IO.File.Exists(mVisualizationDirFileName))
                {
                    System.IO.FileInfo fileInfo = new System.IO.FileInfo(mVisualizationDirFileName);
                    return fileInfo.LastWriteTime;
                }
            }
            catch (Exception ex)
            {
                LogMfc.Debug("GetVisualizationDate " + ex.Message);
            }

            return DateTime.MinValue;
        }

        /// <summary>
        /// Writes the firmware bytes as one plain file. An exception is logged, and the result is
        /// OK in every case.
        /// </summary>
        public static ResultInfo SaveFirmware(byte[] firmware)
        {
            ResultInfo resourceId = ResultInfo.OK;
            try
            {
                WriteFile(firmware, FirmwareFileName);
            }
            catch (Exception ex)
            {
                LogMfc.Debug("SaveFirmware Error " + ex.Message);
            }
            return resourceId;
        }
       
        /// <summary>
        /// Writes the visualization with no CRC blocks and no backup. An exception is logged and
        /// merged into the OK result with ResultInfo.Add.
        /// </summary>
        public static ResultInfo SaveVisualization(byte[] visu)
        {
            ResultInfo rs = ResultInfo.OK;
            try
            {
                WriteFile(visu, ModulIO.mVisualizationDirFileName);
            }
            catch (Exception ex)
            {
                ResultInfo tmp = new ResultInfo(ex);
                rs = ResultInfo.Add(rs, tmp);
                LogMfc.Debug("SaveVisualization " + ex.Message);
            }
            return rs;
        }

        /// <summary>
        /// Writes the same bytes to the main and then the backup RSS path, so if the first write
        /// throws the backup is left untouched. LoadRssSchema reads the backup when the main file
        /// is missing or empty.
        /// </summary>
        public static ResultInfo SaveRssSchema(byte[] schema)
        {
            ResultInfo rs = ResultInfo.OK;
            try
            {
                WriteFile(schema, ModulIO.mRssSchemaDirFileName);
                WriteFile(schema, ModulIO.mRssSchemaBackupDirFileName);
            }
            catch (Exception ex)
            {
                ResultInfo tmp = new ResultInfo(ex);
                rs = ResultInfo.Add(rs, tmp);
                LogMfc.Debug("SaveRssSchema " + ex.Message);
            }
            return rs;
        }

      
        /// <summary>
        /// Stores the schema as two CRC-block copies and returns WriteFileDouble's result. Only an
        /// exception escaping that call is turned into an error result here.
        /// </summary>
        public static ResultInfo SaveSchema(byte[] schema)
        {
            ResultInfo rs = ResultInfo.OK;
            try
            {
                rs = WriteFileDouble(schema, SchemaDirFileNameCrc, ModulIO.mSchemaBackupDirFileNameCrc);
            }
            catch (Exception ex)
            {
                rs = new ResultInfo(ex);
                LogMfc.Debug("SaveSchema " + ex.Message);
            }
            return rs;
        }

        /// <summary>
        /// Copies the old-format backup schema over the old-format main file, overwriting it.
        /// Nothing happens when the backup is missing, and errors are only logged.
        /// </summary>
        public static void RestoreSchemaBackupOld()
        {
            try
            {
                if (System.IO.File.Exists(ModulIO.mSchemaBackupDirFileNameOld))
                {
                    System.IO.File.Copy(ModulIO.mSchemaBackupDirFileNameOld, ModulIO.mSchemaDirFileNameOld, true);
                }

            }
            catch (Exception ex)
            {
                LogMfc.Debug("RestoreSchemaBackupOld:" + ex.Message);
            }
        }
      
        /// <summary>
        /// Returns the firmware file's bytes, or an empty array when the file is missing or reading
        /// throws. Callers must treat length 0 as no firmware.
        /// </summary>
        public static byte[] LoadFirmware()
        {
            byte[] buffer;
            try
            {
                if (System.IO.File.Exists(FirmwareFileName))
                {
                    buffer = FileMfc.ReadAllBytes(FirmwareFileName);
                }

                else
                {
                    buffer = new byte[0];
                }
            }
            catch (Exception ex)
            {
                buffer = new byte[0];
                LogMfc.Debug("LoadVisualization:" + ex.Message);
            }
            return buffer;
        }
       

        /// <summary>
        /// Liest das RSS Schema, bei Fehler aus der Backup-Datei.
        /// </summary>
        /// <returns>Bytestrom des RSS Schemas</returns>
        public static byte[] LoadRssSchema()
        {
            // filename starts empty, so the check after this block also sends a failure that
            // occurs before assignment to the backup.
            byte[] buffer;
            string filename = string.Empty;
            try
            {
                filename = mRssSchemaDirFileName;
                if (!filename.IsNullOrEmpty() && System.IO.File.Exists(filename))
                {
                    buffer = FileMfc.ReadAllBytes(filename);
                }
                else
                {
                    buffer = new byte[0];
                }
            }
            catch (Exception ex)
            {
                buffer = new byte[0];
                LogMfc.Debug("LoadRssSchema:" + ex.Message);
            }
            // An existing but zero-length main file also sends the read to the backup. If both
            // fail, an empty array is returned.
            if (buffer.Length == 0 || filename.IsNullOrEmpty())
            {
                try
                {
                    filename = ModulIO.mRssSchemaBackupDirFileName;
                    if (!filename.IsNullOrEmpty() && System.IO.File.Exists(filename))
                    {
                        buffer = FileMfc.ReadAllBytes(filename);
                    }
                    else
                    {
                        buffer = new byte[0];
                    }
                }
                catch (Exception ex)
                {
                    buffer = new byte[0];
                    LogMfc.Debug("LoadRssSchemaBackup " + ex.Message);
                }
            }
            return buffer;
        }

        /// <summary>
        /// Liest die Visualisisierung aus dem Dateisystem.
        /// 
        /// Wenn die Visualisierungsdatei nicht 
        /// existiert, dann wird ein leeres Array zurückgegeben.
        /// </summary>
        /// <returns>Bytestrom des gelesenen Visualisierungsschemas</returns>
        public static byte[] LoadVisualization()
        {
            byte[] buffer;
            string filename = string.Empty;
            try
            {
                // Unlike the RSS schema, there is no backup to fall back to. A missing file is
                // logged and an empty array returned.
                filename = mVisualizationDirFileName;
                if (!filename.IsNullOrEmpty() && System.IO.File.Exists(filename))
                {
                    buffer = FileMfc.ReadAllBytes(filename);
                }
                else
                {
                    buffer = new byte[0];
                    LogMfc.Debug("LoadVisualization failed: No such file:" + filename + " ");

                }
            }
            catch (Exception ex)
            {
                buffer = new byte[0];
                LogMfc.Debug("LoadVisualization " + ex.Message);
            }
            return buffer;
        }

       
        /// <summary>
        /// Loads the CRC schema from the main and backup copies. On success, schema receives the
        /// bytes and lSaveTime the main file's write time. Damaged copies are rewritten and the
        /// old-format files deleted. On any failure it still returns OK, with schema set to an
        /// empty array and lSaveTime to DateTime.MinValue ticks, so callers detect a missing schema
        /// by the empty array.
        /// </summary>
        public static ResultInfo LoadSchema(ref byte[] schema, ref long lSaveTime, out bool isBuggy)
        {
            isBuggy = false;
            ResultInfo rs = ResultInfo.OK;
            try
            {
                using (MemoryStream msResult = new MemoryStream())
                {
                    // ReadFileDouble writes only blocks whose CRC matched, switching copies at a
                    // bad block. It sets isBuggy when it switched or when the two files differ in
                    // length.
                    rs = ReadFileDouble(SchemaDirFileNameCrc, mSchemaBackupDirFileNameCrc, msResult, out isBuggy);
                    if (rs.CanContinue)
                    {
                        schema = msResult.ToArray();
                        // Rewrites both files from the verified bytes so the next load finds
                        // matching copies. The result of this write is not checked.
                        if (isBuggy)
                        {
                            WriteFileDouble(schema, SchemaDirFileNameCrc, mSchemaBackupDirFileNameCrc);
                        }
                        // The save time is taken from the main file path, even when the data came
                        // from the backup.
                        System.IO.FileInfo fileInfo = new System.IO.FileInfo(SchemaDirFileNameCrc);
                        lSaveTime = fileInfo.LastWriteTime.Ticks;
                        LogMfc.Debug("LoadSchema: Neues Schema wurde erfolgreich gelesen");
                        // The two deletes run in separate try blocks, so a failure on the first
                        // does not stop the second. Both failures are only logged.
                        try
                        {
                            if (System.IO.File.Exists(ModulIO.mSchemaDirFileNameOld))
                            {
                                System.IO.File.Delete(ModulIO.mSchemaDirFileNameOld);
                            }
                        }
                        catch (Exception ex)
                        {
                            LogMfc.Debug("LoadSchema: Failed to delete " + ModulIO.mSchemaDirFileNameOld +": "+ ex.Message);
                        }
                        try
                        {
                            if (System.IO.File.Exists(ModulIO.mSchemaBackupDirFileNameOld))
                            {
                                System.IO.File.Delete(ModulIO.mSchemaBackupDirFileNameOld);
                            }
                        }
                        catch (Exception ex)
                        {
                            LogMfc.Debug("LoadSchema: Failed to delete " + ModulIO.mSchemaBackupDirFileNameOld + ": " + ex.Message);
                        }
                        return rs;
                    }
                    else if (rs.Exception == null)
                    {
                        LogMfc.Debug("LoadSchema: Keine Oldschema-Datei gefunden.");
                    }
                    else
                    {
                        LogMfc.Debug("LoadSchema: Oldschema-Datei gefunden, aber defekt. " + rs.Exception.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                LogMfc.Debug("LoadSchema: Oldschema-Datei gefunden, aber defekt. " + ex.Message);
            }
            // Reached after any failure, including an exception thrown out of ReadFileDouble. The
            // error has only been logged, and the method reports OK.
            rs = ResultInfo.OK;
            try
            {
                schema = new byte[0];
                lSaveTime = DateTime.MinValue.Ticks;
            }
            catch (Exception ex)
            {
                LogMfc.Debug("LoadSchema " + ex.Message);
            }
            return rs;
        }

        /// <summary>
        /// Reads the old-format backup schema and its write time; a missing file yields an empty
        /// array and DateTime.MinValue ticks. If reading throws, the ref arguments keep whatever
        /// they held before the exception, and OK is still returned.
        /// </summary>
        public static ResultInfo LoadSchemaBackupOld(ref byte[] schema, ref long lSaveTime)
        {
            ResultInfo rs = ResultInfo.OK;
            try
            {
                if (System.IO.File.Exists(ModulIO.mSchemaBackupDirFileNameOld))
                {
                    schema = FileMfc.ReadAllBytes(ModulIO.mSchemaBackupDirFileNameOld);
                    System.IO.FileInfo fileInfo = new System.IO.FileInfo(ModulIO.mSchemaBackupDirFileNameOld);
                    lSaveTime = fileInfo.LastWriteTime.Ticks;
                }
                else
                {
                    schema = new byte[0];
                    lSaveTime = DateTime.MinValue.Ticks;
                }
            }
            catch (Exception ex)
            {
                LogMfc.Debug("LoadSchemaBackupOld " + ex.Message);
            }
            return rs;
        }


        /// <summary>
        /// Returns true only when both CRC schema copies exist and have the same length. Contents
        /// are not compared, and any exception gives false.
        /// </summary>
        public static bool IsSameSchema()
        {
            bool ret = false;
            try
            {
                byte[] d1, d2 = null;
                if (System.IO.File.Exists(SchemaDirFileNameCrc) && System.IO.File.Exists(mSchemaBackupDirFileNameCrc))
                {
                    d1 = FileMfc.ReadAllBytes(SchemaDirFileNameCrc);
                    d2 = FileMfc.ReadAllBytes(mSchemaBackupDirFileNameCrc);
                    if (d1.Length == d2.Length)
                    {
                        ret = true;
                    }
                }    }
            catch (Exception)
            {
            }
            return ret;
        }
        

        /// <summary>
        /// Serializes the pack into a MemoryTributary, using a SerializeMfc created with true, then
        /// writes the bytes as two CRC-block copies. Exceptions from either step are logged.
        /// </summary>
        public static ResultInfo SaveConfigPack(ConfigPack pack)
        {
            ResultInfo rs = ResultInfo.OK;
            try
            {
                byte[] buffer;
                SerializeMfc sW = new SerializeMfc(true);
                using (MemoryTributary ms = new MemoryTributary())
                {
                    pack.Serialize(sW, ms);
                    buffer = ms.ToArray();
                }
                WriteFileDouble(buffer, ModulIO.ConfigDirFileNameCrc, ModulIO.mConfigBackupDirFileNameCrc);
            }
            catch (Exception ex)
            {
                LogMfc.Debug("SaveConfigPack " + ex.Message);
            }

            return rs;

        }

        /// <summary>
        /// Fills the given pack in two stages. First it tries the CRC copies through
        /// ReadFileDouble, repairing them and sending DataRepairedByCRC when a copy was bad. If
        /// that fails, it tries the old plain file, then its backup. Every path returns OK, and
        /// when no file is deserialized the pack is left as passed in.
        /// </summary>
        public static ResultInfo LoadConfigPack(ConfigPack pack)
        {
            ResultInfo rs;
            byte[] buffer;
            SerializeMfc sR = new SerializeMfc(true);

            rs = ResultInfo.OK;
            try
            {
                using (MemoryStream msResult = new MemoryStream())
                {
                    bool isBuggy = false;
                    rs = ReadFileDouble(ConfigDirFileNameCrc, mConfigBackupDirFileNameCrc, msResult, out isBuggy);
                    if (rs.CanContinue)
                    {
                        // A repaired load rewrites both copies from the verified bytes before the
                        // pack is filled.
                        if (isBuggy)
                        {
                            WriteFileDouble(msResult.ToArray(), ConfigDirFileNameCrc, mConfigBackupDirFileNameCrc);
                            MsgMfc.SendMessage(GlobalsMfc.Schema, SystemMessageId.DataRepairedByCRC);
                        }
                        // The rewind is needed because ReadFileDouble leaves the stream positioned
                        // at its end after writing to it.
                        msResult.Position = 0;
                        pack.DeSerialize(sR, msResult);
                        LogMfc.Debug("LoadConfigPack: Neue Konfiguration wurde erfolgreich gelesen");
                        // After the CRC configuration loads, the old-format files are deleted, so
                        // the fallback below finds nothing to read on later calls.
                        try
                        {
                            if (System.IO.File.Exists(mConfigDirFileNameOld))
                            {
                                System.IO.File.Delete(mConfigDirFileNameOld);
                            }
                        }
                        catch (Exception ex)
                        {
                            LogMfc.Debug("LoadSchema: Failed to delete " + mConfigDirFileNameOld + ": " + ex.Message);
                        }
                        try
                        {
                            if (System.IO.File.Exists(mConfigBackupDirFileNameOld))
                            {
                                System.IO.File.Delete(mConfigBackupDirFileNameOld);
                            }
                        }
                        catch (Exception ex)
                        {
                            LogMfc.Debug("LoadSchema: Failed to delete " + mConfigBackupDirFileNameOld + ": " + ex.Message);
                        }
                        return rs;
                    }
                    else if (rs.Exception == null)
                    {
                        LogMfc.Debug("LoadConfigPack: Keine Oldschema-Datei gefunden.");
                    }
                    else
                    {
                        LogMfc.Debug("LoadConfigPack: Beide Konfigurationsdateien sind defekt: " + rs.Exception.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                LogMfc.Debug("LoadConfigPack: Beide Konfigurationsdateien sind defekt: " + ex.Message);
            }
            //Ein Fehler ist aufgetreten, dann sollte originale Pack Config verwendet werden.
            //keine Fehlermeldung mehr ausgeben wie unter WM3
            rs = ResultInfo.OK;
            // In the old-format fallback, only the read of the old main file sits between
            // EnterPhysIO and ExitPhysIO; deserialization happens outside that section.
            try
            {
                buffer = new byte[0];
                if (System.IO.File.Exists(mConfigDirFileNameOld))
                {
                    ThreadManager.EnterPhysIO();
                    try
                    {
                        buffer = FileMfc.ReadAllBytes(mConfigDirFileNameOld);
                    }
                    finally
                    {
                        ThreadManager.ExitPhysIO();
                    }
                }
                // An empty or missing old main file skips deserialization and leaves the pack
                // unchanged.
                if (buffer.Length != 0)
                {
                    try
                    {
                        using (MemoryStream msReadOld = new MemoryStream(buffer))
                        {
                            pack.DeSerialize(sR, msReadOld);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Fehler dann sollte die Backup-Datei verwendet werden.
                        LogMfc.Debug(ex.Message);
                        // If the old main file fails to deserialize, the old backup is read and
                        // deserialized instead. When the backup buffer is non-empty, it is then
                        // copied over the old main file so the next fallback reads the working
                        // data.
                        if (System.IO.File.Exists(ModulIO.mConfigBackupDirFileNameOld))
                            buffer = FileMfc.ReadAllBytes(ModulIO.mConfigBackupDirFileNameOld);
                        if (buffer.Length != 0)
                        {
                            using (MemoryStream msReadBackupOld = new MemoryStream(buffer))
                            {
                                pack.DeSerialize(sR, msReadBackupOld);
                            }
                            // die alte Datei mit den funktionierenden Werten überschreiben
                            System.IO.File.Copy(ModulIO.mConfigBackupDirFileNameOld,mConfigDirFileNameOld, true);
                        }
                    }
                    // Reached only when no exception escaped the inner catch; otherwise the outer
                    // catch logs the error.
                    LogMfc.Debug("Alte Konfiguration wurde erfolgreich gelesen");
                }
            }
            catch (Exception ex)
            {
                LogMfc.Debug("LoadConfigPack " + ex.Message);
            }
                return rs;
        }
        #endregion
        #region File

        public static void CheckFat32Linux()
        {
            return;
        }


        public static void SyncFat32Linux()
        {
            return;
        }
        /// <summary>
        /// Schreibt lediglich einen Datenstrom in eine Datei
        /// </summary>
        /// <param name="data"></param>
        /// <param name="fileName"></param>
        public static void WriteFile(byte[] data, string fileName)
        {
            // An empty file name returns without writing or throwing. A null name reaches
            // File.Open, which throws.
            if (fileName == string.Empty) { return; }
            CheckFat32Linux();
            // FileMode.Create truncates an existing file, so a write that fails midway leaves the
            // file shorter than the data.
            using (FileStream fsData = System.IO.File.Open(fileName, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.Write))
            {
                // The PhysIO section is entered after the file is open. It covers the write and
                // flush and is released in finally, even when writing throws.
                ThreadManager.EnterPhysIO();
                try
                {
                    writeFile(data, fsData);
                    fsData.Flush();
                    fsData.Close();
                }
                finally
                {
                    ThreadManager.ExitPhysIO();
                }
            }
            SyncFat32Linux();
        }

        /// <summary>
        /// Writes the array in 512-byte pieces. For 1000 bytes, i = 0 gives j = 488 and a full
        /// 512-byte piece; i = 512 gives j = -24, so 512 - 24 = 488 bytes. When the length is a
        /// multiple of 512 the last j is 0 and a full piece is written. An empty array writes
        /// nothing.
        /// </summary>
        private static void writeFile(byte[] data, System.IO.FileStream fsData)
        {
            for (int i = 0; i < data.Length; i += 512)
            {
                int j = data.Length - i - 512;
                if (j > 0)
                {
                    fsData.Write(data, i, 512);
                }
                else
                {
                    fsData.Write(data, i, 512 + j);
                }
            }
        }

        /// <summary>
        /// Writes one file in the block format that ReadFileDouble reads: up to 508 data bytes per
        /// block, followed by the CRC32 of those bytes as 4 big-endian bytes. Failures to open,
        /// write or close are logged and returned as a ResultInfo built from the exception.
        /// </summary>
        public static ResultInfo WriteFileCrc(byte[] data, string fileName)
        {

            int i;
            FileStream fsData;
            int l;

            ResultInfo rs = ResultInfo.OK;

            try
            {
                CheckFat32Linux();
                fsData = System.IO.File.Open(fileName, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.Write);
            }
            catch (Exception ex)
            {
                LogMfc.Debug("StartProduction 20" + ex.Message);
                return new ResultInfo(ex);
            }
            // The file is opened before EnterPhysIO, so an open failure returns without entering
            // the section.
            ThreadManager.EnterPhysIO();
            try
            {
                // l is the data length per block, 512 minus the 4 CRC bytes. j turns negative only
                // on the last block, so l is reduced at most once. For 1000 bytes the blocks hold
                // 508 and 492 bytes, and the file length is 508+4+492+4 = 1008. Empty data gives
                // an empty file.
                l = 512 - 4;
                byte[] bCheck = new byte[4];
                for (i = 0; i < data.Length; i += 512 - 4)
                {
                    int j = data.Length - i - 512 + 4;
                    if (j < 0) { l += j; }
                    // The CRC covers only this block's data bytes, so each block can be verified
                    // on its own when read back.
                    System.UInt32 crc = Lorralor.Assemble.Model.Common.ArrayExt.ComputeCrc32(data, i, l);
                    WriteInt323(crc, ref bCheck);
                    fsData.Write(data, i, l);
                    fsData.Write(bCheck, 0, 4);
                }
            }
            catch (Exception ex)
            {
                LogMfc.Debug("WriteFileCrc: " + ex.Message + "\r\n" + ex.StackTrace);
                rs = new ResultInfo(ex);

            }
            finally
            {
                try
                {
                    fsData.Flush();
                    fsData.Close();
                    fsData.Dispose();
                }
                catch (Exception ex)
                {
                    LogMfc.Debug("WriteFileCrc01 " + ex.Message);
                    rs = new ResultInfo(ex);
                }
                ThreadManager.ExitPhysIO();
            }//finally
            SyncFat32Linux();
            return rs;
        }

        /// <summary>
        /// Writes the same CRC block stream to fileName and backupName, block by block, so both
        /// files end up byte-identical when no write fails. If the second file cannot be opened,
        /// the first is disposed and the exception returned. A close failure on the main copy
        /// replaces the result; one on the backup is merged into it.
        /// </summary>
        public static ResultInfo WriteFileDouble(byte[] data, string fileName, string backupName)
        {

            int i;
            FileStream fsData = null;
            FileStream fsDataBackup = null;
            int l;

            ResultInfo rs = ResultInfo.OK;
            CheckFat32Linux();
            try
            {
                fsData = System.IO.File.Open(fileName, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.Write);
                fsDataBackup = System.IO.File.Open(backupName, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.Write);
            }
            catch (Exception ex)
            {
                LogMfc.Debug("WriteFileDouble: " + ex.Message);
                // Only fsData can be open at this point: an exception from the first open leaves
                // it null, and one from the second leaves the backup null.
                if (fsData != null)
                {
                    fsData.Dispose();
                }
                return new ResultInfo(ex);
            }
            ThreadManager.EnterPhysIO();
            try
            {
                l = 512 - 4;
                byte[] bCheck = new byte[4];
                // Same block layout and arithmetic as WriteFileCrc, with l shrinking only for the
                // final short block.
                for (i = 0; i < data.Length; i += 512 - 4)
                {
                    int j = data.Length - i - 512 + 4;
                    if (j < 0) { l += j; }
                    System.UInt32 crc = Lorralor.Assemble.Model.Common.ArrayExt.ComputeCrc32(data, i, l);

                    WriteInt323(crc, ref bCheck);
                    fsData.Write(data, i, l);
                    fsData.Write(bCheck, 0, 4);
                    // Both files receive the current block before the next CRC is computed.
                    fsDataBackup.Write(data, i, l);
                    fsDataBackup.Write(bCheck, 0, 4);
                }
            }
            catch (Exception ex)
            {
                LogMfc.Debug("WriteFileDouble: " + ex.Message + "\r\n" + ex.StackTrace);
                rs = new ResultInfo(ex);
            }
            finally
            {
                // Both streams are non-null here, because the method returned earlier if either
                // open failed.
                try
                {
                    fsData.Flush();
                    fsData.Close();
                    fsData.Dispose();
                }
                catch (Exception ex)
                {
                    LogMfc.Debug("WriteFileCrc01 " + ex.Message);
                    rs = new ResultInfo(ex);
                }
                try
                {
                    fsDataBackup.Flush();
                    fsDataBackup.Close();
                    fsDataBackup.Dispose();
                }
                catch (Exception ex)
                {
                    LogMfc.Debug("WriteFileCrc02 " + ex.Message);
                    rs = ResultInfo.Add(rs, new ResultInfo(ex, string.Empty, ResultTypes.Undefined));
                }
                ThreadManager.ExitPhysIO();
            }//finally
            SyncFat32Linux();
            return rs;

        }
        /// <summary>
        /// Reads a CRC block file pair into msResult, checking each block's CRC. Reading starts on
        /// the main copy; at a bad block it moves to the other copy at the same offset and
        /// continues there, and it can move back if that copy goes bad later. isBuggy reports a
        /// switch or unequal file lengths, telling callers to rewrite both copies. A block that is
        /// bad in both copies, or bad when only one copy exists, ends with a LoadError.
        /// </summary>
        public static ResultInfo ReadFileDouble(string FileNameData, string FileNameBackup, MemoryStream msResult, out bool isBuggy)
        {
            FileStream fsData, fsBackup;
            ResultInfo rs = ResultInfo.OK;
            isBuggy = false;
            byte[] crcValueData, crcValueCalculatedFromFile, buffer;
            FileStream infectedFile;
            string s;
            int l = 512 - 4;
            crcValueCalculatedFromFile = new byte[4];
            crcValueData = new byte[4];
            string sBackup;
            buffer = new byte[512 - 4];
            fsData = null;
            fsBackup = null;
            infectedFile = null;
            s = "msData crc wrong";
            sBackup = "msBackup crc wrong";

            // A file that exists but cannot be opened is recorded in rs and then treated like a
            // missing copy.
            if (System.IO.File.Exists(FileNameData))
            {
                try
                {
                    fsData = System.IO.File.OpenRead(FileNameData);
                }
                catch (Exception ex)
                {
                    rs = new ResultInfo(ex, string.Empty, ResultTypes.Undefined);
                    LogMfc.Debug("ReadFileDouble 01: Datei " + FileNameData + " kann nicht geöffnet werden:" + ex.Message);
                }
            }
            if (System.IO.File.Exists(FileNameBackup))
            {
                try
                {
                    fsBackup = System.IO.File.OpenRead(FileNameBackup);
                }
                catch (Exception ex)
                {
                    rs = ResultInfo.Add(rs, new ResultInfo(ex, string.Empty, ResultTypes.Undefined));
                    LogMfc.Debug("ReadFileDouble: Datei " + FileNameBackup + " kann nicht geöffnet werden:" + ex.Message);
                    fsBackup = null;
                }
            }


            // With neither copy open, the method returns a LoadError merged with any open errors.
            if (fsBackup == null && fsData == null)
            {
                return ResultInfo.Add(rs, new ResultInfo(SystemMessageId.LoadError, new string[] { "keine Eingangsdaten" }));
            }
            // With one copy missing, both variables point to the same stream. The fsData ==
            // fsBackup tests below then rule out switching and make the first bad block fatal.
            if (fsBackup == null)
            {
                fsBackup = fsData;
            }
            else if (fsData == null)
            {
                // When only the backup exists it becomes the reading copy, and the log label
                // changes to match.
                fsData = fsBackup;
                s = sBackup;
            }



            ThreadManager.EnterPhysIO();
            try
            {
                // Loops until the end of the copy currently being read. After a switch, Length
                // refers to the newly active copy.
                while (fsData.Position < fsData.Length)
                {

                    long posbefore, posafter;
                    // rest measures how far the remaining data, excluding the trailing 4 CRC
                    // bytes, exceeds a full 508-byte block; a negative rest shortens l for the
                    // final block. For a 1008-byte file, position 0 gives rest 496 and l 508;
                    // position 512 gives rest -16 and l 492.
                    long rest = fsData.Length - 4 - fsData.Position - (long)(512 - 4);
                    l = 512 - 4;
                    if (rest < 0) { l += (int)rest; }

                    posbefore = fsData.Position;
                    // Data and CRC are read separately. posbefore is kept to reposition after a
                    // switch, and both positions appear in the log.
                    long iBytesReadData = fsData.Read(buffer, 0, l);
                    posafter = fsData.Position;
                    long iBytesReadCrc = fsData.Read(crcValueData, 0, 4);
                    // The CRC is recomputed over the l bytes in buffer, in the same big-endian
                    // layout the write methods use, so a plain byte compare is enough.
                    WriteInt323(ArrayExt.ComputeCrc32(buffer, 0, l), ref crcValueCalculatedFromFile);
                    // A block counts as good only when both reads return their full counts and the
                    // CRC bytes match. Only good blocks reach msResult.
                    if (iBytesReadData == l && iBytesReadCrc == 4 && ArrayPartialCompare(crcValueCalculatedFromFile, crcValueData))
                    {
                        // Clearing infectedFile after a good block allows a later switch back to
                        // the copy that failed earlier.
                        infectedFile = null;
                        msResult.Write(buffer, 0, l);
                    }
                    else if (fsData != fsBackup && infectedFile == null && fsBackup.Length > posbefore)
                    {
                        // Switching requires two distinct copies, no switch since the last good
                        // block, and another copy long enough to contain this block's start.
                        isBuggy = true;
                        LogMfc.Debug(s + ": Calculated " + crcValueCalculatedFromFile[0].ToString() + " " + crcValueCalculatedFromFile[1].ToString() + " " + crcValueCalculatedFromFile[2].ToString() + " " + crcValueCalculatedFromFile[3].ToString() + ", Read " + crcValueData[0].ToString() + " " + crcValueData[1].ToString() + " " + crcValueData[2].ToString() + " " + crcValueData[3].ToString() + ", wrong crc at position after reading block" + posbefore.ToString() + " to " + posafter.ToString() + " swap to backup data " + sBackup);
                        // The streams and their log labels are swapped, and the new reading copy
                        // is moved to posbefore so the same block is read again from it.
                        infectedFile = fsData;
                        string stemp = s;
                        fsData = fsBackup;
                        s = sBackup;
                        fsBackup = infectedFile;
                        sBackup = stemp;
                        fsData.Position = posbefore;
                    }
                    else if (infectedFile != null || fsData == fsBackup)
                    {
                        // Reached when this block is also bad in the copy switched to, or when
                        // only one copy exists. The blocks read so far stay in msResult, but a
                        // LoadError is returned.
                        LogMfc.Debug(s + ": Calculated " + crcValueCalculatedFromFile[0].ToString() + " " + crcValueCalculatedFromFile[1].ToString() + " " + crcValueCalculatedFromFile[2].ToString() + " " + crcValueCalculatedFromFile[3].ToString() + ", Read " + crcValueData[0].ToString() + " " + crcValueData[1].ToString() + " " + crcValueData[2].ToString() + " " + crcValueData[3].ToString() + ", wrong crc at position after reading block" + posbefore.ToString() + " to " + posafter.ToString() + ".");
                        rs = ResultInfo.Add(rs, new ResultInfo(SystemMessageId.LoadError, new string[] { "crc falsch" }));
                        return rs;
                    }
                    else
                    {
                        // The remaining case: two copies and no switch since the last good block,
                        // but the other copy is too short to contain this block, so there is
                        // nothing to switch to.
                        LogMfc.Debug(s + ": " + posbefore.ToString() + " is out of Length " + fsBackup.Length.ToString() + ".");
                        rs = ResultInfo.Add(rs, new ResultInfo(SystemMessageId.LoadError, new string[] { "position falsch" }));
                        return rs;
                    }
                }//while
                // Different lengths are flagged even when every block passed, so callers rewrite
                // both copies.
                if (fsData != fsBackup && fsData.Length != fsBackup.Length)
                {
                    isBuggy = true;
                }
            }//try 
            finally
            {
                // The PhysIO section is released before the streams are closed, and close errors
                // are merged into rs.
                ThreadManager.ExitPhysIO();

                try
                {
                    fsData.Close();
                    fsData.Dispose();
                }
                catch (Exception ex)
                {
                    rs = ResultInfo.Add(rs, new ResultInfo(ex, string.Empty, ResultTypes.Undefined));
                }
                // When both variables point to the same stream, it is closed only once.
                if (fsBackup != fsData)
                {
                    try
                    {
                        fsBackup.Close();
                        fsBackup.Dispose();
                    }
                    catch (Exception ex)
                    {
                        rs = ResultInfo.Add(rs, new ResultInfo(ex, string.Empty, ResultTypes.Undefined));

                    }
                }
                infectedFile = null;
                fsBackup = null;
                fsData = null;
            }//finally
            return rs;
        }

        /// <summary>
        /// Writes the specified Unsigned Int32 to array
        /// </summary>
        /// <param name="b">Unsigned Int32 to write</param>
        /// <param name="r">Array in which the value should be written</param>
        private static void WriteInt323(UInt32 b, ref byte[] r)
        {
            // Stores the value big-endian: 0x11223344 becomes 0x11, 0x22, 0x33, 0x44 at indexes 0
            // to 3. r must have at least four elements.
            int j = 3;
            r[j] = (byte)b; j--;
            r[j] = (byte)(b >> 8); j--;
            r[j] = (byte)(b >> 16); j--;
            r[j] = (byte)(b >> 24);
        }
        /// <summary>
        /// Compares only the first four bytes, the CRC length, so both arrays need at least four
        /// elements.
        /// </summary>
        private static bool ArrayPartialCompare(byte[] aip_v1, byte[] aip_v2)
        {
            for (int i = 0; i < 4; i++)
                if (aip_v1[i] != aip_v2[i]) return false;
            return true;
        }
        #endregion
    }
}
