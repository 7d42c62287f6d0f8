using System;

namespace Lorralor.Assemble.Model.Common;

/// <summary>
/// The result of a bus or command operation. Results are chained through SubInfo; CanContinue,
/// MustStop and IsERROR look at the whole chain, while ResultType, MessageID, Info and Exception
/// belong to the single item (MessagePack turns each item into its own message).
/// </summary>
public class ResultInfo
{
	/// <summary>
	/// The shared success result; callers compare it by reference.
	/// </summary>
	public static readonly ResultInfo OK = new ResultInfo(SystemMessageId.None);

	private readonly bool _mustStop;

	public SystemMessageId MessageID { get; }

	public string[] Info { get; }

	public Exception Exception { get; }

	public ResultTypes ResultType { get; }

	public ResultInfo SubInfo { get; private set; }

	public ResultInfo(SystemMessageId messageId)
		: this(null, messageId, new string[0], false)
	{
	}

	public ResultInfo(SystemMessageId messageId, bool stop)
		: this(null, messageId, new string[0], stop)
	{
	}

	public ResultInfo(SystemMessageId messageId, string info)
		: this(null, messageId, new[] { info }, false)
	{
	}

	public ResultInfo(SystemMessageId messageId, string info, bool stop)
		: this(null, messageId, new[] { info }, stop)
	{
	}

	public ResultInfo(SystemMessageId messageId, string[] info)
		: this(null, messageId, info, false)
	{
	}

	public ResultInfo(SystemMessageId messageId, string[] info, bool stop)
		: this(null, messageId, info, stop)
	{
	}

	public ResultInfo(Exception exception)
		: this(exception, new string[0])
	{
	}

	public ResultInfo(Exception exception, string info)
		: this(exception, new[] { info })
	{
	}

	public ResultInfo(Exception exception, string[] info)
		: this(exception, GetMessageIDForResultType(ResultTypes.ERROR), info, false)
	{
	}

	public ResultInfo(Exception exception, string info, ResultTypes resultType)
		: this(exception, GetMessageIDForResultType(resultType), new[] { info }, false)
	{
		ResultType = resultType;
	}

	public ResultInfo(Exception exception, SystemMessageId messageId, string[] info, bool stop)
	{
		Exception = exception;
		MessageID = messageId;
		Info = info ?? new string[0];
		_mustStop = stop;
		ResultType = exception != null ? ResultTypes.ERROR : GetResultTypeForMessageID(messageId);
	}

	/// <summary>
	/// True when no item of the chain is an error and none asks to stop.
	/// </summary>
	public bool CanContinue => !MustStop && !IsERROR();

	/// <summary>
	/// True when any item of the chain was created with stop.
	/// </summary>
	public bool MustStop
	{
		get
		{
			for (ResultInfo ri = this; ri != null; ri = ri.SubInfo)
			{
				if (ri._mustStop) return true;
			}
			return false;
		}
	}

	/// <summary>
	/// True when any item of the chain carries an exception or an error or alarm type.
	/// </summary>
	public bool IsERROR()
	{
		for (ResultInfo ri = this; ri != null; ri = ri.SubInfo)
		{
			if (ri.Exception != null || (ri.ResultType & (ResultTypes.ERROR | ResultTypes.ALARM)) != 0) return true;
		}
		return false;
	}

	/// <summary>
	/// Combines two results: OK or null on either side gives the other one; otherwise b is hung at
	/// the end of a's chain, so the combined result keeps the worse state and a MustStop of either.
	/// </summary>
	public static ResultInfo Add(ResultInfo a, ResultInfo b)
	{
		if (b == null || ReferenceEquals(b, OK)) return a ?? OK;
		if (a == null || ReferenceEquals(a, OK)) return b;
		ResultInfo last = a;
		while (true)
		{
			if (ReferenceEquals(last, b)) return a;
			if (last.SubInfo == null) break;
			last = last.SubInfo;
		}
		for (ResultInfo ri = b; ri != null; ri = ri.SubInfo)
		{
			if (ReferenceEquals(ri, a)) return b;
		}
		last.SubInfo = b;
		return a;
	}

	/// <summary>
	/// The message id used for an exception result of the given type.
	/// </summary>
	public static SystemMessageId GetMessageIDForResultType(ResultTypes resultType)
	{
		switch (resultType)
		{
			case ResultTypes.TRACE:
				return SystemMessageId.Trace;
			case ResultTypes.INFO:
			case ResultTypes.WARNING:
			case ResultTypes.PORTMESSAGE:
				return SystemMessageId.None;
			default:
				return SystemMessageId.UnkownError;
		}
	}

	/// <summary>
	/// Ids fall into ranges by thousand: x001 informs, x301 warns, x501 and above are errors.
	/// </summary>
	private static ResultTypes GetResultTypeForMessageID(SystemMessageId messageId)
	{
		int id = (int)messageId;
		if (messageId == SystemMessageId.Trace) return ResultTypes.TRACE;
		if (id < 1000) return ResultTypes.INFO;
		int inRange = id % 1000;
		if (inRange >= 500) return ResultTypes.ERROR;
		if (inRange >= 300) return ResultTypes.WARNING;
		return ResultTypes.INFO;
	}

	/// <summary>
	/// Type, message id, info texts and exception of each item of the chain, for the log.
	/// </summary>
	public override string ToString()
	{
		string text = ResultType + " " + MessageID + " " + string.Join(" ", Info) + (Exception != null ? " " + Exception : string.Empty);
		return SubInfo != null ? text + "; " + SubInfo : text;
	}
}
