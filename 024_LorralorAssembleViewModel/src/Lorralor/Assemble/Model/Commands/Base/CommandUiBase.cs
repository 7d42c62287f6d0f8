/*
 * Base for commands that run one exchange over an IComPortMfc. Execute reconnects, runs the
 * subclass's ExecComPort, logs any run slower than TimeLimit, and disconnects after a failed run.
 */
using System;
using System.Diagnostics;
using Lorralor.Core.Logging;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.ViewModel.Common;

namespace Lorralor.Assemble.Model.Commands.Base
{
    /// <summary>
    /// 1. 检查是否连接, 不连接则连接
    /// 2. 执行提交操作
    ///   - 异常则 Disconnect
    /// </summary>
    public abstract class CommandUiBase:ICommandMfc
    {
        /// <summary>
        /// Threshold in milliseconds above which Execute logs the run time; a slow command still
        /// completes.
        /// </summary>
        public int TimeLimit = 600; //单位ms
        public CommandUiBase(IComPortMfc pComPort)
        {
            ComPort = pComPort;
        }

        public void Execute(object parameter)
        {
            if (null == ComPort)
                return;

            bool ret = false;
            try
            {
                // When ReConnect reports MustStop, Execute returns before the failure branch, so
                // the port is not disconnected.
                if (ComPort.ReConnect().MustStop)
                    return;

                Stopwatch watch = Stopwatch.StartNew();
                ret = ExecComPort(ComPort);
                watch.Stop();
                if (watch.ElapsedMilliseconds > TimeLimit)
                {
                    Log.Debug(GetType().Name + "    运行用时：" + watch.ElapsedMilliseconds + "MS");
                }
            }
            catch (Exception ex)
            {
                // An exception leaves ret false, so it is handled like a false return: logged
                // here, then the port is disconnected below.
                Log.Debug("命令执行过程出現异常：",ex);
            }
            if (!ret)
            {
                ComPort.Disconnect();
                Log.Debug(Globals.GetResourceValue("Ports_IO_ToCardFailure") + "：" + GetType().Name);
            }

            return;
        }
        
        protected IComPortMfc ComPort; 
        public abstract bool ExecComPort(IComPortMfc ComPort);
	}
}
