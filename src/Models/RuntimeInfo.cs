/*
 * Progress reported while a run goes on: temperatures, current stage, step and cycle, times and
 * cover state. The sensor is set only through the constructor, and DB is the only TempSensor
 * value.
 */
namespace PellaRa.LineGene.Models
{
    public enum TempSensor
    {
        DB
    }

    public enum CoverState
    {
        /// <summary>
        /// Closed is 0, so a new RuntimeInfo starts with the cover closed.
        /// </summary>
        Closed = 0,
        Open = 1
    }

    public class RuntimeInfo
    {
        public RuntimeInfo(TempSensor sensor)
        {
            Sensor = sensor;
        }

        public TempSensor Sensor { get; private set; }
        public double LeftTemp { get; set; }
        public double CoverTemp { get; set; }
        public double TargetTemp { get; set; }
        public int RunStage { get; set; }
        public int RunStep { get; set; }
        public int RunCycle { get; set; }
        public int RunStepLeaveSeconds { get; set; }
        public int CycleCount { get; set; }
        public int remainingTime { get; set; }
        public CoverState CoverState { get; set; }
    }
}
