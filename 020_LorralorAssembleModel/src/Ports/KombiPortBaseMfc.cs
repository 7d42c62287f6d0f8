/*
 * Lets two ports of the same module be paired in the Only1Of2 kombi mode, where each port holds a
 * reference to the other and the partner's module address, and 0xffff means no partner. Setting
 * CurrentPortMode or CurrentKombiMAddress runs AdjustKombiMode, which drops an old pairing and
 * links the new partner on both sides. SetPortKombiMode sends the mode to the device, optionally
 * reading back both ports, and OnInitializePort sends it first, running base initialization only
 * if that succeeds. Serialization stores the mode and partner address, and deserializing restores
 * the pairing.
 */
using System;
using System.Linq;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Commands;
using Lorralor.Assemble.Model.Communication;
using System.IO;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports
{
    public abstract class KombiPortBaseMfc : BasicPortBaseMfc,ISerializeMfc
    {
        /// <summary>
        /// Stays false for ports on a CPU module (see SetModul); while false, all kombi commands
        /// return false without contacting the device.
        /// </summary>
        private bool _canChangeKombiMode;
        private KombiPortBaseMfc _kombiPort;

        #region Constructors

        public KombiPortBaseMfc(Connect.FunctionBlockMfc fb, ushort iFBAddress, PortTypes portType) : 
            base(fb, iFBAddress, portType) { }

        public KombiPortBaseMfc(Modules.AnyModulMfc parent, ushort iMAddress, PortTypes portType) : 
            base(parent, iMAddress, portType) { }
        #endregion

        #region KombiPort

        public bool CanChangeKombiMode
        {
            get { return _canChangeKombiMode; }
            protected set { _canChangeKombiMode = value; }
        }

        public KombiPortBaseMfc KombiPort
        {
            get { return _kombiPort; }
            protected set { _kombiPort = value; }
        }

        #endregion

        #region public
        /// <summary>
        /// Partner module address; 0xffff stands for no partner, which is why CurrentKombiMAddress
        /// reports 0xffff outside Only1Of2.
        /// </summary>
        private ushort _iKombiModeMAddress = 0xffff;
        /// <summary>
        /// Format version written first by Serialize; DeSerialize accepts only 1.
        /// </summary>
        private byte _ser = 1;

        public KombiPortModes CurrentPortMode
        {
            get { return (KombiPortModes)GetCurrentPortMode(); }
            set { SetCurrentPortMode((byte)value); }
        }

        /// <summary>
        /// The base mode change and the re-pairing run inside one monitor section, so no other
        /// caller sees the new mode with the old partner still linked.
        /// </summary>
        public override void SetCurrentPortMode(byte bMode)
        {
            PortMonitorEnter();
            try
            {
                base.SetCurrentPortMode(bMode);
                AdjustKombiMode();
            }
            finally
            {
                PortMonitorExit();
            }
        }

        # endregion

        protected bool GetKombiPortValue()
        {
            // With no partner there is nothing to read, so the result counts as success.
            return KombiPort == null || KombiPort.GetPortValue();
        }

        public KombiPortBaseMfc FindKombiPortByMAddress(int iKombiMAddress)
        {
            if(Modul == null)
                return null;
            // The cast assumes the address on this module belongs to a kombi-capable port.
            return (KombiPortBaseMfc)Modul.FindMAddress(iKombiMAddress);
        }
        
        public ushort CurrentKombiMAddress
        {
            get
            {
                // The stored address is kept in other modes but hidden, so callers and
                // AdjustKombiMode only see a partner address in Only1Of2.
                if(CurrentPortMode == KombiPortModes.Only1Of2)
                    return _iKombiModeMAddress;                      
                return 0xffff;
            }
            set
            {
                if(value != _iKombiModeMAddress)
                {
                    _iKombiModeMAddress = value;
                    // Outside Only1Of2 the new address is only stored; it takes effect when the
                    // mode is next set to Only1Of2.
                    if(CurrentPortMode == KombiPortModes.Only1Of2)
                        AdjustKombiMode();
                }
            }
        }
        public override void SetModul(Modules.AnyModulMfc modul, ushort newMAddress)
        {
            base.SetModul(modul, newMAddress);
            if(Modul != null)
                if(Modul.ModulType == (byte)ModulTypeIndex.CPU)
                    CanChangeKombiMode = false;
        }      

        public override void OnInitializePort()
        {
            if (Modul != null && CanChangeKombiMode )
            {
                // The mode is sent without the read-back of both ports; a failed send skips base
                // initialization and only logs.
                if (SetPortKombiMode(false))
                {
                    if (!FunctionBlock.Schema.IgnoreLogging)
                    {
                        if (Trace || !FunctionBlock.Schema.IsRunning)
                            MsgMfc.SendMessage(this, SystemMessageId.InitializePort, GetModulInfo());
                    }

                    base.OnInitializePort();
                }                                   
                else
                {
                    if (!FunctionBlock.Schema.IgnoreLogging)
                    {
                        // FreigabeEIC decides whether the failure is logged as an uninitialized
                        // port or as an initialization error.
                        if (!FreigabeEIC)
                            MsgMfc.SendMessage(this, SystemMessageId.UnInitializePort,
                                GetModulInfo() + " KombiPort " + CurrentPortMode.ToString() + " " +
                                CurrentKombiMAddress.ToString());
                        else
                            MsgMfc.SendMessage(this, SystemMessageId.InitializePortError,
                                GetModulInfo() + " KombiPort " + CurrentPortMode.ToString() + " " +
                                CurrentKombiMAddress.ToString(), true);
                    }
                }
            }
            else
            {
                base.OnInitializePort();
            }
        }

        public override bool SetPortValue() 
        {
            DoubleN currentValue = Current.Value;
            // An unset value is written as the lower limit, e.g. Min 0 sends 0.
            if (!currentValue.HasValue)
                currentValue = (DoubleN)Current.Min;

            // Skips the device write when the pin already holds the value, unless
            // read-before-write or IgnoreSameValue forces it.
            if (currentValue == Current.PinValue && !ReadBeforeWrite && !IgnoreSameValue)
                return true;        

            bool bSetValue = base.SetPortValue();
            // After a successful write of a non-minimum value the partner's value is read back,
            // since in Only1Of2 the device may have changed it; the read result does not affect
            // the return value.
            if(bSetValue)
                if (currentValue != (DoubleN)Current.Min)
                    GetKombiPortValue();
            return bSetValue;
        }

        public bool GetPortKombiMode()
        {
            PortMonitorEnter();
            try
            {
                if (!CanChangeKombiMode)
                    return false;
                // The flag makes SetPortKombiMode return false while this read command is running.
                _isReading = true;
                ResultInfo resultInfo = new GetKombiModeCommand(this).Execute();
                CheckResult(resultInfo);
                _isReading = false;
                return resultInfo.CanContinue;
            }
            finally
            {
                PortMonitorExit();
            }
        }

        public bool SetPortKombiMode()
        {
            PortMonitorEnter();
            try
            {
                return SetPortKombiMode(true);
            }
            finally
            {
                PortMonitorExit();
            }
        }
        /// <summary>
        /// setzt den Port im entsprechenden Kombi-Modus
        /// </summary>
        /// <param name="bGetValue">gibt an, ob nach dem ändern der Portkonfiguration
        /// auf den KombiModePort und den aktuellen Port ein getvalue() abgesetzt werden soll</param>
        /// <returns></returns>
        public bool SetPortKombiMode(bool bGetValue)
        {
            PortMonitorEnter();
            try
            {
                if (!_isReading)
                {
                    if (!CanChangeKombiMode)
                        return false;
                    // Only1Of2 with no partner address has nothing to send and counts as success.
                    if (CurrentPortMode == KombiPortModes.Only1Of2 && _iKombiModeMAddress == 0xffff)
                        return true;
                    ResultInfo resultInfo = new SetKombiModeCommand(this).Execute();
                    if (resultInfo.CanContinue && bGetValue && Modul.ComPort != null)
                    {   
                        // The read results of this port and its partner are merged into one
                        // ResultInfo, so CanContinue reflects the mode command and both reads.
                        resultInfo = ResultInfo.Add(resultInfo, Modul.ComPort.GetPortValue(this));
                        if(KombiPort != null)
                            resultInfo = ResultInfo.Add(resultInfo, Modul.ComPort.GetPortValue(KombiPort));                                                    
                    }
                    CheckResult(resultInfo);
                    return resultInfo.CanContinue;
                }
                return false;
            }
            finally
            {
                PortMonitorExit();
            }
        }

        /// <summary>
        /// Keeps both sides of a pairing consistent: nothing changes if the current partner already
        /// matches; otherwise the old partner is unlinked and cleared, then the port at the stored
        /// address becomes the new partner.
        /// </summary>
        private void AdjustKombiMode()
        {
            if (KombiPort != null)
            {
                if (CurrentPortMode == KombiPortModes.Only1Of2 && KombiPort.MAddress == _iKombiModeMAddress)
                    return;
                else
                {
                    if ((byte)KombiPort.CurrentPortMode != (byte)KombiPortModes.Clear)
                    {
                        KombiPortBaseMfc oldKombiPort = KombiPort;
                        // Both links are cut before the old partner is set to Clear, so the
                        // AdjustKombiMode run by that assignment finds no partner and does not
                        // come back to this port.
                        _kombiPort = null;
                        oldKombiPort.KombiPort = null;                        
                        oldKombiPort.CurrentPortMode = KombiPortModes.Clear;
                    }
                }
            }
            if (CurrentPortMode == KombiPortModes.Only1Of2 && CurrentKombiMAddress != 0xffff)
            {                
                KombiPortBaseMfc kombiMAddressPort = FindKombiPortByMAddress(CurrentKombiMAddress);
                if (kombiMAddressPort != null)
                {
                    // Each assignment is guarded by a check, so the AdjustKombiMode run by the
                    // partner's mode change finds this port already matching and stops instead of
                    // recursing without end.
                    if (kombiMAddressPort.CurrentKombiMAddress != MAddress)
                        kombiMAddressPort.CurrentKombiMAddress = MAddress;
                    if (kombiMAddressPort.CurrentPortMode != KombiPortModes.Only1Of2)
                        kombiMAddressPort.CurrentPortMode = KombiPortModes.Only1Of2;
                    _kombiPort = kombiMAddressPort;
                    kombiMAddressPort.KombiPort = this;
                }   
            }
        }
        
        #region Serializer

        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(this._ser);
            base.Serialize(serializer, stream);
            // In copy mode only the version and base data are written, so the copy starts without
            // kombi mode or partner.
            if(!serializer.COPYMODE)
            {
                stream.WriteByte((byte)CurrentPortMode);
                serializer.SerializeCount(stream, this._iKombiModeMAddress);
            }
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte bver = (byte)stream.ReadByte();
            if (bver == 1)
            {
                base.DeSerialize(serializer, stream);
                if (!serializer.COPYMODE)
                {
                    KombiPortModes mode = (KombiPortModes)stream.ReadByte();
                    _iKombiModeMAddress = (ushort)serializer.DeSerializeCount(stream);
                    if(mode == KombiPortModes.Only1Of2)
                    {
                        // The link is set up before the mode is assigned, so AdjustKombiMode finds
                        // the partner already matching and keeps it.
                        KombiPort = this.FindKombiPortByMAddress(_iKombiModeMAddress);
                        if (KombiPort != null)
                            KombiPort.KombiPort = this;
                    }
                    // Assigning through the property runs SetCurrentPortMode, so the restored mode
                    // also goes through AdjustKombiMode.
                    CurrentPortMode = mode;                    
                }
            }
            else
                throw new NotSupportedException("NO VERSION ERROR---------> " + bver.ToString());
        }
        #endregion
    }
}
