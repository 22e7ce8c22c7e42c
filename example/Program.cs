/*
 * Runs one session with the instrument over a serial port. It connects, reads the identity and
 * serial number, sends a one-stage program and the light settings, then starts the run. After that
 * it polls received packets every 50 ms for up to one minute. The plate type from the connect
 * reply goes into the connection's InstFeature, which the parsers in the loop are given.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PellaRa.LineGene.Communications;
using PellaRa.LineGene.Communications.Protocols;
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Example
{
    /// <summary>
    /// Connects to the instrument, sends a one-stage program, runs it and prints what comes back.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // The first argument names the serial port; with no argument an empty port is passed
            // on.
            var address = InstrumentAddress.CreateSerialAddress(args.Length > 0 ? args[0] : "");
            var conn = ConnectionFactory.Connect(address, null);
            Console.WriteLine($"Connected on {address.Address}");

            // This runs first because its reply supplies the plate type used for InstFeature and
            // for the light settings.
            var connect = conn.CreateProtocol<ConnectProtocol>();
            connect.Execute();
            Console.WriteLine($"Instrument version {connect.InstrumentVersion}, {connect.ChannelCount} channels, "
                + $"{connect.PlateType.WellCount} wells, firmware {connect.FirmwareVersion}");
            // The feature is built here from the connect reply, so it has to be set before any
            // runtime or fluorescence packet is parsed below.
            conn.InstFeature = new InstrumentFeature { PlateType = connect.PlateType };

            var serialNo = conn.CreateProtocol<ReadSerialNoProtocol>();
            serialNo.Execute();
            Console.WriteLine($"Serial number {serialNo.SerialNo}");

            // Stage 1 repeats its three steps for 2 cycles, and only the 60-degree step scans.
            // Each cycle holds 15 + 30 + 20 = 65 s, so the two cycles hold 130 s in all.
            var stage = new RunStage { StageIndex = 1, CycleCount = 2 };
            stage.Steps.Add(new RunStep { TargetTemp = 95, RampRate = 2.5, HoldingSeconds = 15 });
            stage.Steps.Add(new RunStep { TargetTemp = 60, RampRate = 2.5, HoldingSeconds = 30, IsScan = true });
            stage.Steps.Add(new RunStep { TargetTemp = 72, RampRate = 2.5, HoldingSeconds = 20 });
            var sendStage = conn.CreateProtocol<SendRunStageProtocol>();
            sendStage.RunStage = stage;
            sendStage.Execute();

            var experiment = new Experiment();
            experiment.Calibration.Gain.Gains = new[] { 10, 20, 30, 40, 50, 60, 70, 80 };
            // Indices 0 and 2 select channels 1 and 3.
            experiment.SamplingChannels[0] = true;
            experiment.SamplingChannels[2] = true;
            var light = conn.CreateProtocol<SendLightProtocol>();
            light.PlateType = connect.PlateType;
            light.Experiment = experiment;
            light.GainSetting = new GainSetting();
            light.Execute();

            // This is sent only after the stage and light settings.
            conn.CreateProtocol<StartRunProtocol>().Execute();
            Console.WriteLine("Run started");
            var watch = Stopwatch.StartNew();
            bool ended = false;
            // The loop ends on a run-end packet or after one minute, whichever comes first.
            while (!ended && watch.Elapsed < TimeSpan.FromMinutes(1))
            {
                foreach (var packet in conn.ReadReceivedPackets(x => "tlod".Contains(x.Command)))
                {
                    switch (packet.Command)
                    {
                        case 't':
                            var runtime = PacketParser.ParseRuntimeInfo(packet, conn.InstFeature);
                            Console.WriteLine($"Runtime: stage {runtime.RunStage} step {runtime.RunStep} cycle {runtime.RunCycle}/{runtime.CycleCount}, "
                                + $"block {runtime.LeftTemp} C, cover {runtime.CoverTemp} C, hold {runtime.RunStepLeaveSeconds} s, left {runtime.remainingTime} s");
                            break;
                        case 'l':
                            var flr = PacketParser.ParseFluorescence(packet, conn.InstFeature);
                            Console.WriteLine($"Fluorescence: stage {flr.Stage} cycle {flr.Cycle} channel {flr.Channel} gain {flr.Gain}, "
                                + $"well 1: {string.Join(" ", flr.Flrs[0])}");
                            break;
                        case 'o':
                            Console.WriteLine($"Fault: {PacketParser.ParseInstrumentFalt(packet)}");
                            break;
                        case 'd':
                            Console.WriteLine($"Run end: {PacketParser.ParseDryOrRunEnd(packet)}");
                            // This does not leave the foreach, so later packets in the same batch
                            // are still printed before the while test stops.
                            ended = true;
                            break;
                    }
                }
                System.Threading.Thread.Sleep(50);
            }
            conn.Close();
        }
    }
}
