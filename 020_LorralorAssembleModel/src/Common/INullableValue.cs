/*
 * Contract for a value that may be absent: HasValue, and GetValue returning object.
 */
namespace Lorralor.Assemble.Model.Common;

public interface INullableValue
{
	bool HasValue { get; }

	object GetValue();
}
