using Velvodor.OCPP16.Enums;

namespace Velvodor.OCPP16.MessageBase {

  /// <summary>
  /// Local outcome of building or reading a response; it is not sent on the wire.
  /// </summary>
  public class Result {
    public Result(ResultCodes resultCode, string description = null) {
      ResultCode = resultCode;
      Description = description;
    }

    public ResultCodes ResultCode { get; }
    public string Description { get; }

    public static Result OK(string description = null) => new Result(ResultCodes.OK, description);
    public static Result Server(string description = null) => new Result(ResultCodes.Server, description);
  }
}
