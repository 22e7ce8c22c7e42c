/*
 * Serializes one run stage into a fixed-layout request and hands the reply to ValidatePacket with
 * 2. The body opens with stage index, cycle count, step count and run mode, then per-step fields,
 * each written with MaxNumOfSteps01 (20) as its slot count: target temperatures, gradient values,
 * ramp rates, hold times, temperature and time changes, step temperatures, extension begin cycles,
 * scan flags and a control difference. The connection's InstFeature and the run mode choose some
 * encodings, and preTemp fills the first temperature-change slot in FastExtra mode.
 */
using System;
using System.Linq;
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Communications.Protocols
{
    public class SendRunStageProtocol : BaseProtocol
    {
        public IRunStage01 RunStage { get; set; }
        public bool IsFastMode { get; set; }
        public bool IsTubeMode { get; set; }
        public short preTemp { get; set; }

        public SendRunStageProtocol() : base(ProtocolTypes.SendRunStage)
        {
        }

        /// <summary>
        /// Only RunStage is checked; its steps, counts and values are used as given.
        /// </summary>
        protected override void ValidateInput()
        {
            if (RunStage == null)
            {
                throw new ArgumentNullException(nameof(RunStage));
            }
        }

        protected override void ExecuteLogic()
        {
            var packetToSend = CreateRequestPacket();
            var received = Connection.SendThenWaitReply(packetToSend);
            ValidatePacket(received, 2);
        }

        private Packet CreateRequestPacket()
        {
            var ser = new PacketSerializer();
            ser.WriteByte(RunStage.StageIndex);
            // CycleCount and the step count are cast to byte, so values above 255 keep only their
            // low 8 bits.
            ser.WriteByte((byte)RunStage.CycleCount);
            ser.WriteByte((byte)RunStage.Steps.Count);
            ser.WriteByte((byte)RunStage.RunMode);

            const int MaxNumOfSteps01 = 20;
            // Target temperatures go out in tenths as unsigned 16-bit values: 95.5 becomes 955.
            ser.WriteUInt16s(RunStage.Steps.Select(x => (ushort)(x.TargetTemp * 10)).ToArray(), MaxNumOfSteps01);

            // When InstFeature reports Is2014MachineType with a Pt48 plate, every gradient byte is
            // 0; otherwise each step's GradTemp, or 0 when null, is cast to a byte.
            if (Connection.InstFeature.Is2014MachineType() && Connection.InstFeature.PlateType.AreEqual(PlateType.Pt48))
            {
                ser.WriteBytes(RunStage.Steps.Select(x => (byte)0).ToArray(), MaxNumOfSteps01);
            }
            else
            {
                ser.WriteBytes(RunStage.Steps.Select(x => (byte)x.GradTemp.GetValueOrDefault()).ToArray(), MaxNumOfSteps01);
            }

            // Ramp rates go out in tenths, except scan steps in FastExtra mode, which use
            // hundredths: a rate of 1.5 is 15, or 150 on a FastExtra scan step.
            if (RunStage.RunMode == RunMode.Fast)
            {
                ser.WriteBytes(RunStage.Steps.Select(x => (byte)(x.RampRate * 10)).ToArray(), MaxNumOfSteps01);
            }
            else if (RunStage.RunMode == RunMode.FastExtra)
            {
                ser.WriteBytes(RunStage.Steps.Select(x => x.IsScan ? (byte)(x.RampRate * 100) : (byte)(x.RampRate * 10)).ToArray(), MaxNumOfSteps01);
            }
            else
            {
                ser.WriteBytes(RunStage.Steps.Select(x => (byte)(x.RampRate * 10)).ToArray(), MaxNumOfSteps01);
            }

            // Each hold time is split into hours, minutes and seconds packed as h*65536 + m*256 +
            // s. Example: 3725 s is 1 h 2 min 5 s, giving 65536 + 512 + 5 = 66053.
            var holdingSeconds = RunStage.Steps.Select(x => x.HoldingSeconds / 3600 * 65536 +
                                                            x.HoldingSeconds % 3600 / 60 * 256 +
                                                            x.HoldingSeconds % 60).ToArray();
            ser.WriteUInt24s(holdingSeconds, MaxNumOfSteps01);

            // Changes are in tenths, and a tempNp of 1 negates the value: a TempChange of 0.5 goes
            // out as 5, or -5 when tempNp is 1.
            var tempNumPu = RunStage.Steps.Select(x => x.tempNp).ToArray();
            var tempChange = RunStage.Steps.Select(x => (short)(x.TempChange.GetValueOrDefault() * 10)).ToArray();

            for (int i = 0; i < MaxNumOfSteps01; i++)
            {
                short temp = 0;
                // In FastExtra mode slot 0 carries preTemp, so step 0's own temperature change is
                // not sent.
                if (RunStage.RunMode == RunMode.FastExtra && i == 0)
                {
                    ser.WriteInt16(preTemp);
                    continue;
                }
                if (i < tempNumPu.Length)
                {
                    if (tempNumPu[i] == 1)
                    {
                        temp = (short)(tempChange[i] * (-1));
                    }
                    else
                    {
                        temp = tempChange[i];
                    }
                    ser.WriteInt16(temp);
                }
                else
                {
                    ser.WriteBytes(new byte[3], 3);
                }

            }

            // Time changes use the same sign rule with timeNp on whole-number TimeChange: 10 with
            // timeNp 1 goes out as -10.
            var timeNumPu = RunStage.Steps.Select(x => x.timeNp).ToArray();
            var timeChange = RunStage.Steps.Select(x => (int)x.TimeChange.GetValueOrDefault()).ToArray();
            for (int i = 0; i < MaxNumOfSteps01; i++)
            {
                short temp = 0;
                if (i < timeNumPu.Length)
                {
                    if (timeNumPu[i] == 1)
                    {
                        temp = (short)(timeChange[i] * (-1));
                    }
                    else
                    {
                        temp = (short)timeChange[i];
                    }
                    ser.WriteInt16(temp);
                }
                else
                {
                    ser.WriteBytes(new byte[3], 3);
                }
            }

            // One byte per step each for StepTemp in tenths, the extension begin cycle and the
            // scan flag (1 or 0).
            ser.WriteBytes(RunStage.Steps.Select(x => (byte)(x.StepTemp.GetValueOrDefault() * 10)).ToArray(), MaxNumOfSteps01);
            ser.WriteBytes(RunStage.Steps.Select(x => (byte)x.ExtionBeginCycle.GetValueOrDefault()).ToArray(), MaxNumOfSteps01);
            ser.WriteBytes(RunStage.Steps.Select(x => (byte)(x.IsScan ? 1 : 0)).ToArray(), MaxNumOfSteps01);

            // The last field holds TempCtlR minus TempCtlF in tenths per step: 2.0 and 1.5 give 20
            // - 15 = 5.
            var tempCtlF = RunStage.Steps.Select(x => (short)(x.TempCtlF.GetValueOrDefault() * 10)).ToArray();
            var tempCtlR = RunStage.Steps.Select(x => (short)(x.TempCtlR.GetValueOrDefault() * 10)).ToArray();

            for (int i = 0; i < MaxNumOfSteps01; i++)
            {
                short temp = 0;
                if (i < tempCtlF.Length)
                {
                    temp = (short)(tempCtlR[i] - tempCtlF[i]);
                    ser.WriteInt8(temp);
                }
                else
                {
                    ser.WriteBytes(new byte[2], 2);
                }
            }

            return CreatePacket(ser.GetSerializedData());
        }
    }
}
