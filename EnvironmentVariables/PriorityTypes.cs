/*
 * Names Windows process priority classes and background modes, each labelled for display through
 * EnumPropertyDisplayName; the numbers equal the Win32 constants, so casting a member to int gives
 * the raw flag.
 */
using EnumClassesLib;

namespace EnvironmentVariables
{
    public enum PriorityTypes
    {
        [EnumPropertyDisplayName("Above normal", "")]
        ABOVE_NORMAL_PRIORITY_CLASS = 0x8000,

        [EnumPropertyDisplayName("Below normal", "")]
        BELOW_NORMAL_PRIORITY_CLASS = 0x4000,

        [EnumPropertyDisplayName("High", "")]
        HIGH_PRIORITY_CLASS = 0x80,

        [EnumPropertyDisplayName("Idle", "")]
        IDLE_PRIORITY_CLASS = 0x40,

        [EnumPropertyDisplayName("Normal", "")]
        NORMAL_PRIORITY_CLASS = 0x20,

        /// <summary>
        /// Unlike the other members, these two move the calling process into and out of background
        /// processing mode rather than set a priority class.
        /// </summary>
        [EnumPropertyDisplayName("Background Begin", "")]
        PROCESS_MODE_BACKGROUND_BEGIN = 0x100000,

        [EnumPropertyDisplayName("Background End", "")]
        PROCESS_MODE_BACKGROUND_END = 0x200000,

        [EnumPropertyDisplayName("Realtime", "")]
        REALTIME_PRIORITY_CLASS = 0x100

    }
}
