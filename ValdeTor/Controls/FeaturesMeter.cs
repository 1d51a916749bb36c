namespace ValdeTor.Controls
{
    /// <summary>
    /// The feature a PersonalInfoPanel is set up for; the wizard pages pass 0 (none).
    /// </summary>
    public class FeaturesMeter
    {
        public enum MeterFeature
        {
            None = 0,
            PersonalInfo,
            UsageData
        }
    }
}
