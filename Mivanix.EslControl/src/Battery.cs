namespace Mivanix.EslControl
{
    /// <summary>
    /// Turns a battery reading (percent, or a label's voltage and battery type) into a level.
    /// </summary>
    public static class Battery
    {
        public static BatteryLevels? GetBatteryStatus(int percent)
        {
            if (percent < 0 || percent > 100)
                return BatteryLevels.Unknown;
            return percent >= 80 ? BatteryLevels.Full : percent >= 50 ? BatteryLevels.Good : percent >= 25 ? BatteryLevels.Low
                : percent >= 10 ? BatteryLevels.Critical : BatteryLevels.Empty;
        }

        /// <summary>Li-ion cells run from 4.2 V down to 3.3 V, the other cells from 3.0 V down to 2.2 V.</summary>
        internal static BatteryLevels? GetBatteryStatus(RfEslLabel esl)
        {
            float? volt = esl.BatteryVoltage;
            if (volt == null)
                return null;
            bool liIon = esl.Variant.BatteryType == BatteryTypes.LiIon;
            float full = liIon ? 4.2f : 3.0f, empty = liIon ? 3.3f : 2.2f;
            return GetBatteryStatus((int)Math.Clamp((volt.Value - empty) * 100 / (full - empty), 0, 100));
        }
    }
}
