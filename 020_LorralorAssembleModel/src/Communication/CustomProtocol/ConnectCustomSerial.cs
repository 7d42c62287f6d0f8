/*
 * Drives an SMS modem over a serial port with AT commands: it sends the text held by an SmsPortMfc
 * to that port's phone numbers, and it turns incoming messages into named numeric values on the
 * port. SmsModemInitialize probes the modem and records in _modemState which of two sending and
 * listing styles works. CallSmsSendMessage and CallSmsReadMessage dispatch on that state; on
 * failure they reset it to 0 and disconnect, so the next initialisation runs the probe again. Each
 * of these three methods talks to the modem while holding the interface's LockObject through
 * MonitorExt.Enter2/Exit2. Every command goes through SmsModemCommand, which writes one line,
 * waits, and then collects bytes until a final reply or a timeout.
 */
using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Text;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Ports.Extensions;

namespace Lorralor.Assemble.Model.Communication.CustomProtocol
{
    public class ConnectCustomSerial : ConnectCustomBase
    {
        /// <summary>
        /// What the SMS steps return on success; any other text says what failed.
        /// </summary>
        private const string Ok = "OK";
        /// <summary>
        /// The character set messages are listed and deleted under: the UCS2 set that
        /// SmsModemInitialize selects.
        /// </summary>
        private const string SmsModeFlag = "UCS2";
        /// <summary>
        /// Wait in milliseconds for most commands: the sleep before reading and then the per-byte
        /// read limit. The CMGL listing with numeric flag in state 1 uses _writeTimeoutMil instead,
        /// and so does the message body in both send states.
        /// </summary>
        private int _readTimeoutMil = 300;
        private int _writeTimeoutMil = 6000;
        /// <summary>
        /// 0 means not initialised, 1 means AT+CMGF=1 succeeded, and 2 means the AT^USMSC=1 /
        /// AT+CMMS=1 path succeeded. SmsSend and SmsRead pick their command style from it, and
        /// failures reset it to 0.
        /// </summary>
        private int _modemState;
        private bool _isCpmsPresent;
        /// <summary>
        /// Set when the ATE0 reply contains "+CPMS". When set, initialisation skips the CSCS and
        /// CNMI block, and SmsRead and SmsDelete skip switching the character set before they list
        /// or delete.
        /// </summary>
        private bool _isUcs;
        /// <summary>
        /// Skips text up to "+CMGL:" and captures the storage index (group 1) and a second number
        /// (group 2). Two optional fields follow, each either quoted (groups 3 and 5) or unquoted
        /// (groups 4 and 6), then an optional quoted value (group 7). SmsRead uses groups 1, 3, 5
        /// and 6.
        /// </summary>
        Regex _regexSms = new Regex(@"[^\+]*\+CMGL:\s*(\d+),(\d+),(?:,)?(?:("".*"")|([^,]*))?,?(?:("".*"")|([^,]*))?,(?:""([^""]*)"")?");
        private readonly SerialPortProtocolConnector _serialPort;
        private readonly CommunicationInterface _interfaceInfo;
        public ConnectCustomSerial(CommunicationInterface connectInfo)
        {
            _interfaceInfo = connectInfo;
            string comPort = connectInfo.GetStringSetting(InterfaceSettingIndex.COM);
            int baudRate = connectInfo.GetIntSetting(InterfaceSettingIndex.BaudRate, int.MinValue);
            Parity parity =
            (Parity)Enum.Parse(typeof(Parity), connectInfo.GetStringSetting(InterfaceSettingIndex.Parity));
            StopBits stopBits =
                (StopBits)Enum.Parse(typeof(StopBits), connectInfo.GetStringSetting(InterfaceSettingIndex.StopBits));
            int dataBits = connectInfo.GetIntSetting(InterfaceSettingIndex.DataBits, int.MinValue);
            this.WaitAfterWriteTimeout = connectInfo.GetIntSetting(InterfaceSettingIndex.SleepTime, int.MinValue);
            // The prefix wait reuses the sleep-time setting, with NZ turning 0 into -1.
            this.WaitForPrefixTimeout = NZ(WaitAfterWriteTimeout);
            WriteTimeout = NZ(connectInfo.GetIntSetting(InterfaceSettingIndex.SendTimeout, int.MinValue));
            ReadTimeout = NZ(connectInfo.GetIntSetting(InterfaceSettingIndex.ReceiveTimeout, int.MinValue));
            this._modemState = 0;
            _serialPort = new SerialPortProtocolConnector(comPort, baudRate, parity, stopBits, dataBits);
            // SmsModemReadString overwrites ReadTimeout on every read, so this value only holds
            // until the first command.
            _serialPort.GetPort().ReadTimeout = ReadTimeout;
            _serialPort.GetPort().WriteTimeout = WriteTimeout;
            _connector = _serialPort;
            LogMfc.Debug("创建短信猫串口连接，COM:" + comPort + ",WaitAfterWriteTimeout:" + WaitAfterWriteTimeout + ",WaitForPrefixTimeout:" + WaitForPrefixTimeout + ",WriteTimeout:" + WriteTimeout + ",ReadTimeout:" + ReadTimeout);
        }
        /// <summary>
        /// Maps a zero timeout to -1, which SerialPort treats as an infinite timeout. For example,
        /// NZ(0) returns -1 and NZ(500) returns 500. Other values pass through unchanged, including
        /// the int.MinValue default the setting getters are given.
        /// </summary>
        private static int NZ(int timeoutMil)
        {
            return timeoutMil != 0 ? timeoutMil : -1;
        }
        public ResultInfo SmsModemInitialize(SmsPortMfc customPort)
        {
            // Returns before taking the lock once a mode is known. Only a later reset of
            // _modemState to 0 makes the probe run again.
            if (_modemState > 0)
            {
                return ResultInfo.OK;
            }
            MonitorExt.Enter2(_interfaceInfo.LockObject, customPort);
            StringBuilder trace = new StringBuilder();
            try
            {
                _serialPort.GetPort().DtrEnable = true;
                _serialPort.GetPort().RtsEnable = true;
                _serialPort.GetPort().Encoding = Encoding.ASCII;
                // Both flags are reset before every probe, so their values come only from this
                // run's replies.
                this._isUcs = false;
                this._isCpmsPresent = true;
                AppendTrace(customPort, trace, "+++分析短信猫状态...");
                string response;
                if (SmsModemCommand("ATE0", _readTimeoutMil, out response))
                {
                    string r2 = response.ToUpper();
                    // A reply mentioning +CPMS sets _isUcs and clears _isCpmsPresent, so both the
                    // CPMS step and the CSCS/CNMI block are skipped below.
                    if (r2.Contains("+CPMS"))
                    {
                        _isUcs = true;
                        _isCpmsPresent = false;
                        AppendTrace(customPort, trace, "命令支持CPMS");
                    }
                    else if (r2.Contains("OK"))
                    {
                        AppendTrace(customPort, trace, "命令不支持CPMS");
                        AppendTrace(customPort, trace, "切换到IRA模式...");
                        // Tries the IRA set first and falls back to UCS2 only if IRA gets no
                        // complete reply. The !_isUcs block below sets UCS2 again either way.
                        if (!SmsModemCommand("AT+CSCS=\"IRA\"", _readTimeoutMil, out response))
                        {
                            AppendTrace(customPort, trace, "失败，切换到UCS2模式...");
                            SmsModemCommand("AT+CSCS=\"UCS2\"", _readTimeoutMil, out response);
                            // Rewrites CR and LF as visible marks so the reply stays on one trace
                            // line.
                            AppendTrace(customPort, trace, "返回：" + response.Replace("\r", "∥").Replace("\n", "↵"));
                        }
                    }
                    // AppendTrace only collects text when customPort.Trace is set, so the base
                    // Trace flag alone adds nothing here.
                    if (Trace || customPort.Trace)
                    {
                        AppendTrace(customPort, trace, "返回：" + response);
                    }
                }
                else
                {
                    AppendTrace(customPort, trace, "接收失败");
                }
                if (_isCpmsPresent)
                {
                    AppendTrace(customPort, trace, "选择存储区域...");
                    // On failure only _isCpmsPresent is cleared; initialisation goes on to the
                    // next step.
                    if (!SmsModemCommand("AT+CPMS=\"ME\",\"ME\",\"ME\"", _readTimeoutMil, out response))
                    {
                        _isCpmsPresent = false;
                        AppendTrace(customPort, trace, "失败");
                    }
                    AppendTrace(customPort, trace, response);
                }
                AppendTrace(customPort, trace, "设置短信息文本模式参数...");
                // The outcome of this step and the next two only affects the trace; none of them
                // stops initialisation.
                if (!SmsModemCommand("AT+CSMP=49,167,0,0", _readTimeoutMil, out response))
                {
                    AppendTrace(customPort, trace, "失败");
                }
                AppendTrace(customPort, trace, response);
                if (!_isUcs)
                {
                    AppendTrace(customPort, trace, "设置字符集...");
                    if (!SmsModemCommand("AT+CSCS=\"UCS2\"", _readTimeoutMil, out response))
                    {
                        AppendTrace(customPort, trace, "失败");
                    }
                    AppendTrace(customPort, trace, response);
                    AppendTrace(customPort, trace, "设置新短信提示输出...");
                    if (!SmsModemCommand("AT+CNMI=2,2,0,0,0", _readTimeoutMil, out response))
                    {
                        AppendTrace(customPort, trace, "失败");
                    }
                    AppendTrace(customPort, trace, response);
                }
                AppendTrace(customPort, trace, "测试短信状态...");
                // Success here fixes state 1, which SmsSend uses to build a SmsStruct PDU and
                // SmsRead uses with a numeric CMGL flag.
                if (SmsModemCommand("AT+CMGF=1", _readTimeoutMil, out response))
                {
                    _modemState = 1;
                    AppendTrace(customPort, trace, response);
                    AppendTrace(customPort, trace, "结束,文本模式");
                }
                else
                {
                    bool ucsEnabled = false;
                    if (!_isUcs)
                    {
                        AppendTrace(customPort, trace, "失败，开启UCS2模式...");
                        ucsEnabled = SmsModemCommand("AT^USMSC=1", _readTimeoutMil, out response);
                        AppendTrace(customPort, trace, response);
                        if (ucsEnabled)
                        {
                            AppendTrace(customPort, trace, "开启UCS2模式成功，测试短信状态...");
                            // If AT+CMMS=1 fails after USMSC succeeded, ucsEnabled stays true. The
                            // method then skips the failure return and returns OK with _modemState
                            // still 0, and the next call runs the whole probe again.
                            if (SmsModemCommand("AT+CMMS=1", _readTimeoutMil, out response))
                            {
                                _modemState = 2;
                                AppendTrace(customPort, trace, response);
                                AppendTrace(customPort, trace, "结束,PDU模式");
                            }
                            else
                            {
                                AppendTrace(customPort, trace, response);
                                AppendTrace(customPort, trace, "命令测试失败,等待退出UCS2模式...");
                                SmsModemCommand("AT^USMSC=0", _readTimeoutMil, out response);
                                AppendTrace(customPort, trace, response);
                            }
                        }
                        else
                        {
                            // Reached when AT^USMSC=1 fails. ucsEnabled stays false, so the
                            // failure result below is returned after disconnecting.
                            _connector.Disconnect();
                        }
                    }
                    else
                    {
                        _connector.Disconnect();
                        AppendTrace(customPort, trace, response);
                    }
                    if (!ucsEnabled)
                    {
                        if (customPort.Trace)
                        {
                            string traceMessage = trace.ToString();
                            LogMfc.Debug(traceMessage);
                            MsgMfc.SendMessage(customPort, SystemMessageId.ComPortDisconnected, traceMessage);
                        }
                        // The trace is sent with ComPortDisconnected here, while the success path
                        // sends it with ComPortConnected.
                        return new ResultInfo(SystemMessageId.PortSetValueFailed, new[] { "初始化短信猫", "无法为短信猫设置初始化参数，断开成功！" }, true);
                    }
                }
                if (customPort.Trace)
                {
                    string traceMessage = trace.ToString();
                    LogMfc.Debug(traceMessage);
                    MsgMfc.SendMessage(customPort, SystemMessageId.ComPortConnected, traceMessage);
                }
                return ResultInfo.OK;
            }
            catch (Exception e)
            {
                if (customPort.Trace)
                {
                    string traceMessage = trace.ToString();
                    LogMfc.Debug(traceMessage);
                    MsgMfc.SendMessage(customPort, SystemMessageId.ComPortDisconnected, traceMessage);
                }
                LogMfc.DebugExc("初始化短信猫", e);
                return new ResultInfo(SystemMessageId.PortSetValueFailed, new[] { "初始化短信猫发生异常：" + e.Message }, true);
            }
            finally
            {
                MonitorExt.Exit2(_interfaceInfo.LockObject, customPort);
            }
        }
        /// <summary>
        /// Collects trace lines only for ports with Trace enabled, so callers can call it without
        /// checking the flag.
        /// </summary>
        private static void AppendTrace(SmsPortMfc customPort, StringBuilder trace, string message)
        {
            if (customPort.Trace)
            {
                trace.AppendLine(message);
            }
        }
        /// <summary>
        /// parm must be an object[] whose first element is the SmsPortMfc. The same message is sent
        /// to each of its PhoneNumbers in turn.
        /// </summary>
        public void CallSmsSendMessage(object parm)
        {
            SmsPortMfc customPort = (SmsPortMfc)((object[])parm)[0];
            if (Trace)
            {
                LogMfc.Debug("发送短信前锁住Interface对象.");
            }
            MonitorExt.Enter2(_interfaceInfo.LockObject, customPort);
            StringBuilder res = new StringBuilder();
            try
            {
                if (Trace)
                {
                    LogMfc.Debug("锁住接口对象完成,开始发送短信到 " + customPort.PhoneNumbers.Length + " 个号码");
                }
                int i;
                string message = customPort.SmsOutput;
                // The output is cleared before any send, so a failed message is dropped rather
                // than retried on the next call.
                customPort.SmsOutput = string.Empty; //一次性
                bool hasOk = false;
                for (i = 0; i < customPort.PhoneNumbers.Length; i++)
                {
                    string r = SmsSend(customPort.PhoneNumbers[i], message);
                    // Despite its name, hasOk is set when any number's result is not Ok.
                    if (r != Ok)
                    {
                        hasOk = true;
                    }
                    if (i > 0)
                    {
                        res.Append(';');
                    }
                    // Results are joined with ';' in number order. For two numbers with one
                    // failure this gives, for example, "OK;ERROR:<reply>".
                    res.Append(r);
                }
                if (hasOk)
                {
                    // Resetting the state and disconnecting forces SmsModemInitialize to probe
                    // again before the next exchange. With no numbers, or when every result is Ok,
                    // the connection is kept.
                    _modemState = 0;
                    _connector.Disconnect(); //避免死机
                    LogMfc.Debug("短信发送完毕[" + res + "]至" + customPort.PhoneNumber.Value + "：" + message);
                    MsgMfc.SendMessage(customPort, SystemMessageId.PortSetValueFailed, res.ToString(), message, customPort.PhoneNumber.Value.ToString());
                }
                else if (Trace)
                {
                    LogMfc.Debug("消息无需发送至" + customPort.PhoneNumber.Value + "：" + message);
                }
            }
            catch (Exception e)
            {
                LogMfc.DebugExc($"发送短信失败", e);
                // res holds the results gathered before the exception, so the report shows how far
                // sending got.
                MsgMfc.SendMessage(customPort, SystemMessageId.PortSetValueFailed, e.Message, res.ToString(), customPort.PhoneNumber.Value.ToString());
            }
            finally
            {
                MonitorExt.Exit2(_interfaceInfo.LockObject, customPort);
                if (Trace)
                {
                    LogMfc.Debug("解锁接口对象");
                }
            }
        }
        /// <summary>
        /// parm must be an object[] whose first element is the SmsPortMfc. Both listings go into
        /// one list, which is then filtered against the port's last-received time and phone
        /// numbers.
        /// </summary>
        public void CallSmsReadMessage(object parm)
        {
            SmsPortMfc customPort = (SmsPortMfc)((object[])parm)[0];
            if (Trace)
            {
                LogMfc.Debug("接收短信前锁住Interface对象.");
            }
            MonitorExt.Enter2(_interfaceInfo.LockObject, customPort);
            SmsReceivedMessage message;
            string response = string.Empty;
            try
            {
                if (Trace)
                {
                    LogMfc.Debug("锁住接口对象完成");
                }
                List<SmsReceivedMessage> messages = new List<SmsReceivedMessage>();
                response = SmsRead(messages, SmsStorageFlag.ReceivedRead);
                if (response == Ok)
                {
                    // Unread messages are only listed when the read listing succeeded. A failure
                    // ends with the error handling below, but messages already collected are still
                    // processed.
                    response = SmsRead(messages, SmsStorageFlag.ReceivedUnread);
                }
                // Ticks are 100 ns each, so 6,000,000,000 ticks is 600 s. Anything created before
                // that cutoff is deleted from the modem.
                long maxTicks = DateTime.Now.Ticks - 6000000000;//offsetTicks=600S
                long latestInTicks = customPort.LastMessageReceivedTicks;
                long newTicks = latestInTicks;
                for (int i = 0; i < messages.Count; i++)
                {
                    message = messages[i];
                    if (message.CreatedTime.Ticks < maxTicks)
                    {
                        string r = SmsDelete(message);
                        if (r == Ok)
                        {
                            if (Trace)
                            {
                                LogMfc.Debug("丢弃：由于接收短信过期" + message.ToString());
                            }
                        }
                        else
                        {
                            LogMfc.Debug("丢弃：删除过期出错[" + r + "]" + message.ToString());
                        }
                    }
                    else if (message.CreatedTime.Ticks > latestInTicks)
                    {
                        bool acceptNumber = false;
                        // PartialNumber must equal one of the port's numbers exactly. Messages
                        // from other numbers stay stored until they expire.
                        for (int j = 0; j < customPort.PhoneNumbers.Length; j++)
                        {
                            if (message.PhoneNumber.PartialNumber == customPort.PhoneNumbers[j])
                            {
                                acceptNumber = true;
                            }
                        }
                        if (acceptNumber)
                        {
                            // The content is upper-cased, split into groups, and each group is
                            // split into a name and a value. Only groups with exactly two parts
                            // and a parsable number are applied; for example, a group splitting
                            // into "A" and "1.5" sets A to 1.5 with the message's creation time.
                            foreach (string group in message.Content.ToUpper().Split(SmsPortMfc.SplitCommandChars))
                            {
                                string[] node = @group.Split(SmsPortMfc.SplitValueChars);
                                if (node.Length == 2 && ConvertMfc.TryParseAnyDouble(node[1], out double value))
                                {
                                    customPort.SetValue(node[0], value, message.CreatedTime.Ticks);
                                }
                            }
                            // newTicks tracks the newest accepted message, so the next call only
                            // accepts messages created after it.
                            if (message.CreatedTime.Ticks > newTicks)
                            {
                                newTicks = message.CreatedTime.Ticks;
                            }
                        }
                        else if (Trace)
                        {
                            LogMfc.Debug("丢弃不匹配号码的非过期短信：" + message.ToString());
                        }
                    }
                    else if (Trace)
                    {
                        LogMfc.Debug("丢弃：由于短信已过时 " + message.ToString());
                    }
                }
                // The last-received time is saved even when a listing failed, because messages
                // gathered before the failure were already applied.
                customPort.LastMessageReceivedTicks = newTicks;
                if (response == Ok)
                {
                    if (Trace)
                    {
                        LogMfc.Debug("读取设备端短信，清空短信完成,返回对应端口成功" + customPort.Name);
                    }
                    // SetValueOkTicks is only updated when both listings succeeded.
                    customPort.SetValueOkTicks = DateTime.Now.Ticks;
                }
                else
                {
                    _modemState = 0;
                    _connector.Disconnect(); //避免死机
                    LogMfc.Debug("发生错误(" + response + ")，已断开连接" + customPort.Name);
                    MsgMfc.SendMessage(customPort, SystemMessageId.PortGetValueFailed, response);
                }
            }
            catch (Exception e)
            {
                LogMfc.DebugExc("读取设备端短信失败", e);
                MsgMfc.SendMessage(customPort, SystemMessageId.PortGetValueFailed, e.Message, response);
            }
            finally
            {
                MonitorExt.Exit2(_interfaceInfo.LockObject, customPort);
                if (Trace)
                {
                    LogMfc.Debug("解锁接口对象");
                }
            }
        }
        /// <summary>
        /// Returns Ok, or text that names the failure, for one number. The command form depends on
        /// _modemState: state 2 sends hex-encoded number and text, state 1 sends a SmsStruct PDU,
        /// and any other state returns an error string without touching the port.
        /// </summary>
        string SmsSend(string phoneNumber, string message)
        {
            string response;
            if (_modemState == 2)
            {
                // The number is prefixed with +86 and hex-encoded. SmsModemCommand appends a
                // second carriage return after the one added here.
                string command = "AT+CMGS=" + ConvertMfc.UnicodeStr2HexStr("+86" + phoneNumber) + "\r";
                bool result = SmsModemCommand(command, _readTimeoutMil, out response);
                LogMfc.Debug("发送CMGS命令超时" + _readTimeoutMil + "，发送:" + command + (result ? ",成功" : ",失败") + "，接收:" + response);
                if (!result)
                {
                    return "CMGS命令发送失败";
                }
                // Character 26 (Ctrl-Z) ends the message body. The longer write timeout is used
                // because the modem answers only after sending.
                command = ConvertMfc.UnicodeStr2HexStr(message) + Char.ConvertFromUtf32(26) + "\r";
                result = SmsModemCommand(command, this._writeTimeoutMil, out response);
                LogMfc.Debug("发送短信超时" + this._writeTimeoutMil + "，发送:" + command + (result ? ",成功" : ",失败") + "，接收:" + response);
                if (!result)
                {
                    return "发送短信失败";
                }
                if (response.EndsWith("OK"))
                {
                    return Ok;
                }
                return "ERROR:" + response;
            }
            if (_modemState == 1)
            {
                SmsStruct pdu = new SmsStruct(new SmsPhoneNumber(phoneNumber), message.Trim());
                // The length is the PDU's octet count without its first octet: two hex characters
                // per octet, minus two characters. For example, a 50-character PduCommand gives
                // AT+CMGS=24. The header, the PDU and Ctrl-Z go out in one write.
                string command = "AT+CMGS=" + ((pdu.PduCommand.Length - 2) / 2) + "\r" + pdu.PduCommand + Char.ConvertFromUtf32(26);
                bool result = SmsModemCommand(command, _writeTimeoutMil, out response);
                LogMfc.Debug("发送超时" + _writeTimeoutMil + "，发送:" + command + (result ? ",成功" : ",失败") + "，接收:" + response);
                // Only the reply ending decides the result here; the return value of
                // SmsModemCommand is just logged.
                if (response.EndsWith("OK"))
                {
                    return Ok;
                }
                else if (response.EndsWith(">"))
                {
                    // A reply ending in ">" means the exchange is still open, so a second read
                    // waits for the final reply.
                    response = SmsModemReadString(_writeTimeoutMil);
                    if (response.EndsWith("OK"))
                    {
                        return Ok;
                    }
                }
                return "ERROR:" + response;
            }
            else
            {
                return "未知模式";
            }
        }
        /// <summary>
        /// Appends the listed messages to messages and returns Ok, or a text naming the failure.
        /// Entries that cannot be parsed are logged and skipped, not treated as failures. Split
        /// messages are merged at the end, across the whole list, including entries from earlier
        /// calls.
        /// </summary>
        string SmsRead(List<SmsReceivedMessage> messages, SmsStorageFlag flag)
        {
            if (_modemState == 0)
            {
                return "未知基本状态";
            }
            string response = string.Empty;
            // Switches to the character set that StoredMessage records, so SmsDelete can select
            // the same set before deleting.
            if (!_isUcs && !SmsModemCommand("AT+CSCS=\"" + SmsModeFlag + "\"", _writeTimeoutMil, out response))
            {
                return "设置字符模式失败:" + SmsModeFlag;
            }
            if (_modemState == 1)
            {
                // State 1 lists by the numeric value of the flag.
                if (!SmsModemCommand("AT+CMGL=" + ((int)flag), _writeTimeoutMil, out response))
                {
                    return "读取失败:" + flag;
                }
                string[] ls = response.Split('\r');
                // Stops two lines before the end so that ls[i + 1] always exists. The final lines
                // hold the closing status reply.
                for (int i = 0; i < ls.Length - 2; i++)
                {
                    try
                    {
                        int start = ls[i].ToUpper().IndexOf("+CMGL:", StringComparison.Ordinal);
                        if (start >= 0)
                        {
                            // The storage index is the text between "+CMGL:" and the first comma.
                            string[] localInfo = ls[i].Substring(start + 6).Split(',');
                            if (int.TryParse(localInfo[0], out int storedIndex))
                            {
                                string receivedLine = ls[i + 1];
                                // Strips every leading character below '0'. This removes the '\n'
                                // left by splitting on '\r', and also spaces and characters such
                                // as '+' or '-'.
                                while (receivedLine.Length > 0 && receivedLine[0] < '0')
                                {
                                    receivedLine = receivedLine.Substring(1);
                                }
                                messages.Add(new SmsReceivedMessage(receivedLine, new StoredMessage(SmsModeFlag, storedIndex)));
                            }
                            else
                            {
                                LogMfc.Debug("转换储存位置失败：" + localInfo[0]);
                            }
                            // Skips the body line that was just consumed, so it is not searched
                            // for a header.
                            i++;
                        }
                    }
                    catch (Exception e)
                    {
                        _ = e.Message;
                        LogMfc.DebugExc($"收取消息发生异常(Text)", e);
                    }
                }
            }
            else
            {
                // State 2 lists by quoted status names. ReceivedUnread, and any flag not named
                // here, maps to "REC UNREAD".
                string mode;
                switch (flag)
                {
                    case SmsStorageFlag.All:
                        mode = "ALL";
                        break;
                    case SmsStorageFlag.ReceivedRead:
                        mode = "REC READ";
                        break;
                    case SmsStorageFlag.StoredSent:
                        mode = "STO SENT";
                        break;
                    case SmsStorageFlag.StoredUnsent:
                        mode = "STO UNSENT";
                        break;
                    default:
                        mode = "REC UNREAD";
                        break;
                }
                if (!SmsModemCommand("AT+CMGL=\"" + mode + "\"", _readTimeoutMil, out response))
                {
                    return "读取失败:" + flag;
                }
                try
                {
                    for (Match match = _regexSms.Match(response); match.Success; match = match.NextMatch())
                    {
                        try
                        {
                            // Group 5 is the timestamp. An entry whose time or index does not
                            // parse is logged and left out of the list.
                            if (!DateTimeExtMfc.TryParseSmsDateTime(match.Groups[5].Value, out DateTime createdTime))
                            {
                                LogMfc.Debug("转换短信接收时间失败：" + match.Groups[5].Value);
                            }
                            else if (int.TryParse(match.Groups[1].Value, out int storedIndex))
                            {
                                // Groups 3 and 6 are hex-encoded and decoded before the message is
                                // built. The StoredMessage keeps the index for later deletion.
                                messages.Add(new SmsReceivedMessage(ConvertMfc.HexStr2UnicodeStr(match.Groups[3].Value), createdTime, ConvertMfc.HexStr2UnicodeStr(match.Groups[6].Value), new StoredMessage(SmsModeFlag, storedIndex)));
                            }
                            else
                            {
                                LogMfc.Debug("转换保存位置失败：" + match.Groups[1].Value);
                            }
                        }
                        catch (Exception e)
                        {
                            _ = e.Message;
                            LogMfc.DebugExc($"收取消息发生异常(Pdu)", e);
                        }
                    }
                }
                catch (Exception e)
                {
                    _ = e.Message;
                    LogMfc.DebugExc($"收取消息发生异常(Pdu)", e);
                }
            }

            CombineSplitMessages(messages);
            return Ok;
        }
        /// <summary>
        /// Merges each first part (PartIndex 1) with its later parts in order. A later part must
        /// share the first part's Tag and PartialNumber and be created within 24 hours of it. Parts
        /// that find no head stay as separate entries.
        /// </summary>
        private void CombineSplitMessages(List<SmsReceivedMessage> messages)
        {
            for (int i = 0; i < messages.Count; i++)
            {
                if (messages[i].Combinable && messages[i].PartIndex == 1)
                {
                    // A missing part number is simply skipped. The head then joins the parts that
                    // do exist and stays Combinable, because the last part was never reached.
                    for (int seq = 2; seq <= messages[i].PartCount; seq++)
                    {
                        for (int j = 0; j < messages.Count; j++)
                        {
                            if (!messages[j].Combinable || messages[j].PartIndex != seq || messages[j].Tag != messages[i].Tag || messages[j].PhoneNumber.PartialNumber != messages[i].PhoneNumber.PartialNumber)
                            {
                                continue;
                            }
                            if (Math.Abs((messages[j].CreatedTime - messages[i].CreatedTime).TotalHours) >= 24)
                            {
                                continue;
                            }
                            messages[i].Content += messages[j].Content;
                            // The head takes over the part's storage locations, so SmsDelete
                            // removes every stored part of a merged message.
                            messages[i].StoredLocations.AddRange(messages[j].StoredLocations);
                            messages.RemoveAt(j);
                            // Removing an entry before the head shifts the head down by one, and
                            // this keeps i pointing at it. For example, with the head at index 3
                            // and its part at index 1, the head moves to index 2 and i becomes 2.
                            if (j < i)
                            {
                                i--;
                            }
                            if (seq == messages[i].PartCount)
                            {
                                messages[i].Combinable = false;
                            }
                            // Only the first match is taken for each part number; the search then
                            // moves on to the next number.
                            break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Deletes every storage location of the message. It keeps going after a failure and
        /// returns the last error text, or Ok only if every location was deleted.
        /// </summary>
        private string SmsDelete(SmsReceivedMessage message)
        {
            string result = Ok;
            for (int i = 0; i < message.StoredLocations.Count; i++)
            {
                // Without the UCS flag, the location's saved character set is selected first. If
                // that fails, its delete is skipped.
                if (_isUcs || SmsModemCommand("AT+CSCS=\"" + message.StoredLocations[i].ModeFlag + "\"", _readTimeoutMil, out _))
                {
                    if (!SmsModemCommand("AT+CMGD=" + message.StoredLocations[i].StoredIndex, _readTimeoutMil, out _))
                    {
                        result = "删除消息出错：" + message.StoredLocations[i].StoredIndex;
                    }
                }
                else
                {
                    result = "设置字符模式失败：" + message.StoredLocations[i].ModeFlag;
                }
            }
            return result;
        }
        /// <summary>
        /// Returns true when a non-empty reply ends in OK or ERROR, so an ERROR reply also counts
        /// as true. Callers that need success check for OK themselves.
        /// </summary>
        bool SmsModemCommand(string command, int timeout, out string response)
        {
            // The command is written only if the buffer was discarded. Otherwise the method still
            // sleeps and reads, and may pick up older data.
            if (_serialPort.DiscardBuffer()) // clear request
            {
                // ASCII encoding replaces any non-ASCII character with '?', so send paths
                // hex-encode their text before it gets here.
                byte[] bytes = Encoding.ASCII.GetBytes(command + "\r");
                _serialPort.GetPort().BaseStream.Write(bytes, 0, bytes.Length);
            }
            if (timeout > 0)
            {
                // The full timeout passes before the first read, and the read may then wait up to
                // the same timeout per byte. A 300 ms command can therefore take well over 600 ms.
                Thread.Sleep(timeout);
            }
            response = SmsModemReadString(timeout);
            return response.Length != 0 && (response.EndsWith("OK") || response.EndsWith("ERROR"));
        }
        /// <summary>
        /// Reads byte by byte until the reply ends in OK, ERROR or "&gt; ", or until no byte
        /// arrives within the timeout. It returns whatever was collected in either case.
        /// </summary>
        string SmsModemReadString(int timeout)
        {
            StringBuilder sb = new StringBuilder();
            // The port timeout is changed on each read and stays at this value for later port
            // operations.
            _serialPort.GetPort().ReadTimeout = timeout;
            string s = string.Empty;
            do
            {
                try
                {
                    int r = -1;
                    // Polls every 10 ms until a byte arrives or the timeout runs out; for example,
                    // 300 ms allows 30 polls. With a timeout of 0 or less no poll happens and the
                    // method returns at once.
                    for (int t = timeout; r == -1 && t > 0; t -= 10)
                    {
                        r = _serialPort.ReadByte();
                        Thread.Sleep(10);
                    }
                    if (r != -1)
                    {
                        // Each byte is taken as one char, so multi-byte replies arrive as separate
                        // characters.
                        char c = (char)r;
                        sb.Append(c);
                        s += c;
                    }
                    // Only the last 10 characters are kept for matching the endings, so matching
                    // cost stays constant however long the reply is.
                    if (s.Length > 10)
                    {
                        s = s.Substring(s.Length - 10, 10);
                    }
                    if (r == -1)
                    {
                        LogMfc.Debug("超时" + sb);
                        if (Trace)
                        {
                            LogMfc.Debug("返回值" + sb);
                        }
                        return sb.ToString();
                    }
                }
                catch (TimeoutException)
                {
                    LogMfc.Debug("超时" + sb);
                    if (Trace)
                    {
                        LogMfc.Debug("返回值" + sb);
                    }
                    return sb.ToString();
                }
            } while (!s.EndsWith("OK") && !s.EndsWith("ERROR") && !s.EndsWith("> "));
            if (Trace)
            {
                LogMfc.Debug("返回值" + sb);
            }
            return sb.ToString();
        }
    }
}
