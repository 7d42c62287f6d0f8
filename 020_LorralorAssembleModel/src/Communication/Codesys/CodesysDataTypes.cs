/*
 * Codesys data types numbered from 1; Byte gets 2 implicitly after Bool, and String ends at 13.
 */
namespace Lorralor.Assemble.Model.Communication.Codesys;

public enum CodesysDataTypes
{
	Bool = 1,
	Byte,
	Word = 3,
	Dword = 4,
	Sint = 5,
	Usint = 6,
	Int = 7,
	Uint = 8,
	Dint = 9,
	Udint = 10,
	Real = 11,
	Lreal = 12,
	String = 13
}
