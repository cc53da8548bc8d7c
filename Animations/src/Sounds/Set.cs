/*
 * Names sound sets as single-bit values that can be combined, with Any as zero.
 */
namespace Sounds
{
    public enum Set
	{
		Any = 0,
		Set01 = 0x1,
		Set02 = 0x2,
        Set03 = 0x4,
		Set04 = 0x8
	}
}
