/*
 * Contracts for EnOcean EEP value access: each reads or writes through an EnoceanPortConnector and
 * returns a ResultInfo with the AnswerPacket as out, while readers also report IsParsing.
 */
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication.EnOcean.common;
using Lorralor.Assemble.Model.Ports.Extensions;

namespace Lorralor.Assemble.Model.Communication.EnOcean.Core.EEP;

public interface IEnoceanGetValue
{
	bool IsParsing { get; }

	ResultInfo GetValue(EnoceanPortConnector connector, out AnswerPacket answer);
}
public interface IEnoceanSetValue
{
	ResultInfo SetValue(EnoceanPortConnector connector, out AnswerPacket answer);
}
