/*
 * Plain value holders with no behaviour: GPU clock limits as ints, and a set of decimal CPU tuning
 * values such as per-core ratios, voltages with their modes, power limits, current limits and
 * offsets. Being structs, they are copied on assignment, and every field defaults to zero.
 */
namespace ThrottleGearXMLHelper
{
    public struct GPULimitInformation
    {
        public int ProcessClockUpperLimit;
        public int ProcessClockLowerLimit;
        public int MemoryClockUpperLimit;
        public int MemoryClockLowerLimit;
    }

    public struct TurboGearManualItem
    {
        public decimal Core1;
        public decimal Core2;
        public decimal Core3;
        public decimal Core4;
        public decimal Core5;
        public decimal Core6;
        public decimal CacheRatio;

        public decimal CoreVoltage;
        public decimal CoreVoltageMode;
        
        public decimal TurboBoostShortPowerMax;

        public decimal TurboBoostPowerMax;
        public decimal TurboBoostPowerTime;

        public decimal CacheVoltage;
        public decimal CacheVoltageMode;

        public decimal CacheIccMax;

        public decimal CoreIccMax;

        public decimal CoreVoltageOffset;
        public decimal CacheVoltageOffset;

        public decimal ProcessorCoreIccMax;
    }
}
