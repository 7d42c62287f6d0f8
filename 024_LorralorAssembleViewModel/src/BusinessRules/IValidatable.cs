namespace Lorralor.Assemble.ViewModel.BusinessRules
{
	public interface IValidatable
	{
		/// <summary>
		/// Settable, so a validator can be attached after construction.
		/// </summary>
		ValidatorBase Validator { get; set; }
	}
}
