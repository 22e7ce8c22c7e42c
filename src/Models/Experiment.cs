/*
 * Holds experiment settings. An Experiment holds a Calibration, which holds a GainCalibration with
 * one gain per channel and a gain type. Both eight-element arrays start zeroed or false and can be
 * replaced by arrays of another length. GainSetting is a separate set of integer gains.
 */
namespace PellaRa.LineGene.Models
{
    public enum GainType
    {
        Manual,
        Auto
    }

    public class GainCalibration
    {
        /// <summary>
        /// One gain for each of the 8 channels.
        /// </summary>
        public int[] Gains { get; set; } = new int[8];
        /// <summary>
        /// This defaults to Manual, the enum's first value.
        /// </summary>
        public GainType GainType { get; set; }
    }

    public class Calibration
    {
        public GainCalibration Gain { get; set; } = new GainCalibration();
    }

    public class Experiment
    {
        public Calibration Calibration { get; set; } = new Calibration();

        /// <summary>
        /// Whether each of the 8 channels is sampled; index 0 is channel 1.
        /// </summary>
        public bool[] SamplingChannels { get; set; } = new bool[8];
    }

    /// <summary>
    /// Every field starts at 0, and the example sends one exactly as constructed.
    /// </summary>
    public class GainSetting
    {
        public int BaselineStartCycleGain { get; set; }
        public int CrosstalkStartCycleGain { get; set; }
        public int AddGainValuePer3Cycle { get; set; }
        public int PMTVoltageGain1 { get; set; }
        public int PMTVoltageGain2 { get; set; }
        public int PMTVoltageGain3 { get; set; }
        public int PMTVoltageGain4 { get; set; }
        public int PMTVoltageGain5 { get; set; }
        public int PMTVoltageGain6 { get; set; }
        public int PMTVoltageGain7 { get; set; }
        public int PMTVoltageGain8 { get; set; }
    }
}
