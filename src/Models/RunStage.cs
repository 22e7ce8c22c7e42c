/*
 * Describes a thermal program. A RunStage has an index, a cycle count, a run mode and an ordered
 * list of steps. Each step has a target temperature, ramp rate, hold time and scan flag, plus
 * optional settings. RunStage implements IRunStage01, and the example assigns one to
 * SendRunStageProtocol.RunStage.
 */
using System.Collections.Generic;
using PellaRa.LineGene.Communications.Protocols;

namespace PellaRa.LineGene.Models
{
    public enum RunMode
    {
        Normal = 0,
        Fast = 1,
        FastExtra = 2
    }

    public class RunStep
    {
        public double TargetTemp { get; set; }
        public double RampRate { get; set; }
        public bool IsScan { get; set; }
        public int HoldingSeconds { get; set; }
        public int tempNp { get; set; }
        public int timeNp { get; set; }
        public double? GradTemp { get; set; }
        public double? TempChange { get; set; }
        public double? TimeChange { get; set; }
        public double? StepTemp { get; set; }
        public double? TempCtlF { get; set; }
        public double? TempCtlR { get; set; }
        public int? ExtionBeginCycle { get; set; }
    }

    public class RunStepCollection : List<RunStep>
    {
    }

    public class RunStage : IRunStage01
    {
        public RunMode RunMode { get; set; }
        /// <summary>
        /// Steps starts empty, so steps can be added without assigning a list first.
        /// </summary>
        public RunStepCollection Steps { get; set; } = new RunStepCollection();
        public int CycleCount { get; set; }
        /// <summary>
        /// Being a byte, the index ranges from 0 to 255.
        /// </summary>
        public byte StageIndex { get; set; }
    }
}
