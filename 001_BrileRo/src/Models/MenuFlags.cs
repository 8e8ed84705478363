/*
 * Bit flags for menu item options, written as binary literals so that each member occupies its own
 * bit. The values are 1, 2, 4, 8 and 16.
 */
using System;

namespace BrileRo.Models {
	[Flags]
	public enum MenuFlags {
		OpenShortcutInNewWindow		= 0b00000000000000000000000000000001,
		GroupDividingHeader			= 0b00000000000000000000000000000010,
		LiveMenuHideWhenZero		= 0b00000000000000000000000000000100,
		LiveMenuShowCount			= 0b00000000000000000000000000001000,
		LiveMenuShowCountWhenZero	= 0b00000000000000000000000000010000
	}
}
