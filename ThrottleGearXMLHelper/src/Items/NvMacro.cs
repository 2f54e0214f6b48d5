/*
 * Named constants for two NVIDIA driver settings: their display strings, their numeric setting
 * IDs, and the allowed values of each setting as uint enums. Some members share a value with
 * another member: MIN with ADAPTIVE, MAX and DEFAULT with OPTIMAL_POWER, and the quality DEFAULT
 * with QUALITY. Converting such a value back to a name with Enum.ToString may therefore give
 * either name.
 */
namespace ThrottleGearXMLHelper.Items
{
    public class NvMacro
    {
        public const string PREFERRED_PSTATE_STRING = "Power management mode";
        public const string QUALITY_ENHANCEMENTS_STRING = "Texture filtering - Quality";
    }

    public enum NvESetting : uint
    {
        PREFERRED_PSTATE_ID = 0x1057EB71,
        QUALITY_ENHANCEMENTS_ID = 0x00ce2691,
    };

    public enum NvEValuePreferredPstate : uint
    {
        PREFERRED_PSTATE_ADAPTIVE = 0,

        PREFERRED_PSTATE_PREFER_MAX = 1,

        PREFERRED_PSTATE_DRIVER_CONTROLLED = 2,

        PREFERRED_PSTATE_PREFER_CONSISTENT_PERFORMANCE = 3,

        PREFERRED_PSTATE_PREFER_MIN = 4,

        PREFERRED_PSTATE_OPTIMAL_POWER = 5,

        PREFERRED_PSTATE_MIN = 0,
        PREFERRED_PSTATE_MAX = PREFERRED_PSTATE_OPTIMAL_POWER,

        PREFERRED_PSTATE_NUM_VALUES = 8,
        PREFERRED_PSTATE_DEFAULT = PREFERRED_PSTATE_OPTIMAL_POWER,
    };

    public enum NvEValueQualityEnhancements : uint
    {
        QUALITY_ENHANCEMENTS_HIGHQUALITY = 0xFFFFFFF6,
        QUALITY_ENHANCEMENTS_QUALITY = 0,
        QUALITY_ENHANCEMENTS_PERFORMANCE = 0xa,
        QUALITY_ENHANCEMENTS_HIGHPERFORMANCE = 0x14,
        QUALITY_ENHANCEMENTS_NUM_VALUES = 4,
        QUALITY_ENHANCEMENTS_DEFAULT = QUALITY_ENHANCEMENTS_QUALITY,
    };
}
