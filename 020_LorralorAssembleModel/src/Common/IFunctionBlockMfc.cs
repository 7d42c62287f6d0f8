/*
 * Contract exposing a function block's Modus as a readable, writable byte.
 */
namespace Lorralor.Assemble.Model.Common;

public interface IFunctionBlockMfc
{
	byte Modus { get; set; }
}
