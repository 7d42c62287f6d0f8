namespace Lorralor.Assemble.ViewModel.BusinessRules
{
	public interface IValidatable
	{
		/// <summary>
		/// Settable, so a validator can be attached after construction.
		/// </summary>
		ValidatorBase Validator { get; set; }
	}

	/// <summary>
	/// What an IValidatable carries; nothing in the designer attaches a validator yet.
	/// </summary>
	public abstract class ValidatorBase
	{
	}
}
