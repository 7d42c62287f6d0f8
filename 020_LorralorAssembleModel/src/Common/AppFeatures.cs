/*
 * Bit flags naming app features; each member is a distinct power of two, so one ulong mask can
 * hold any combination, with None as zero.
 */
using System;

namespace Lorralor.Assemble.Model.Common;

[Flags]
public enum AppFeatures : ulong
{
	None = 0uL,
	ControlSystems = 1uL,
	Messages = 2uL,
	Statistics = 4uL,
	Vehicles = 8uL,
	Chargers = 0x10uL,
	Cards = 0x20uL,
	Transactions = 0x40uL,
	Products = 0x80uL,
	News = 0x100uL,
	Surveys = 0x200uL,
	Tracking = 0x400uL,
	ContactForm = 0x800uL,
	InfoText = 0x1000uL,
	Zallavo = 0x2000uL,
	EnergyCommunity = 0x4000uL,
	Registration = 0x8000uL
}
