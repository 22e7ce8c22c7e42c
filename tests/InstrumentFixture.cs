using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PellaRa.LineGene.Communications.Protocols;
using PellaRa.LineGene.Models;
using Xunit;

namespace PellaRa.LineGene.Communications.Tests
{
    /// <summary>
    /// One connection to the instrument stand-in (under stubs/with-instrument.sh), shared by the
    /// job tests, and what they need to run a program and follow the instrument's packets.
    /// </summary>
    public class InstrumentFixture : IDisposable
    {
        public InstrumentAddress Address { get; } = InstrumentAddress.CreateSerialAddress("");
        public IConnection Connection { get; }
        public List<Packet> Received { get; } = new List<Packet>();
        private int _checked;

        public InstrumentFixture()
        {
            // The library answers fluorescence packets from the thread pool; the test host's blocked
            // threads would otherwise starve it past the stand-in's 2 s wait.
            ThreadPool.SetMinThreads(16, 16);
            Connection = ConnectionFactory.Connect(Address, null);
            Connection.InstFeature = new InstrumentFeature { PlateType = Execute<ConnectProtocol>().PlateType };
        }

        public T Execute<T>(Action<T> setup = null) where T : IProtocol
        {
            var protocol = Connection.CreateProtocol<T>();
            setup?.Invoke(protocol);
            protocol.Execute();
            return protocol;
        }

        public static RunStage Stage(byte index, int cycles, params RunStep[] steps)
        {
            var stage = new RunStage { StageIndex = index, CycleCount = cycles };
            stage.Steps.AddRange(steps);
            return stage;
        }

        public static RunStep Step(double temp, int seconds, bool isScan = false)
        {
            return new RunStep { TargetTemp = temp, RampRate = 2.5, HoldingSeconds = seconds, IsScan = isScan };
        }

        public void SendLight(params int[] channels)
        {
            var experiment = new Experiment();
            experiment.Calibration.Gain.Gains = new[] { 11, 12, 13, 14, 15, 16, 17, 18 };
            foreach (var channel in channels)
                experiment.SamplingChannels[channel - 1] = true;
            Execute<SendLightProtocol>(x =>
            {
                x.Experiment = experiment;
                x.GainSetting = new GainSetting();
            });
        }

        /// <summary>
        /// Forgets earlier packets, sends the stages and starts the run.
        /// </summary>
        public void StartRun(params RunStage[] stages)
        {
            Connection.ReadReceivedPackets(x => true);
            Received.Clear();
            _checked = 0;
            foreach (var stage in stages)
                Execute<SendRunStageProtocol>(x => x.RunStage = stage);
            Execute<StartRunProtocol>();
        }

        /// <summary>
        /// Collects the instrument's own packets until one after the last match fits.
        /// </summary>
        public Packet WaitFor(Func<Packet, bool> match)
        {
            var watch = Stopwatch.StartNew();
            while (true)
            {
                Received.AddRange(Connection.ReadReceivedPackets(x => "tlovd".Contains(x.Command)));
                while (_checked < Received.Count)
                {
                    var packet = Received[_checked++];
                    if (match(packet))
                        return packet;
                }
                if (watch.ElapsedMilliseconds > 20000)
                    throw new TimeoutException("No matching packet from the instrument.");
                Thread.Sleep(20);
            }
        }

        public IEnumerable<RuntimeInfo> Runtimes()
        {
            return Received.Where(x => x.Command == 't').Select(x => PacketParser.ParseRuntimeInfo(x, Connection.InstFeature));
        }

        public IEnumerable<FluorescenceInfo> Fluorescences()
        {
            return Received.Where(x => x.Command == 'l').Select(x => PacketParser.ParseFluorescence(x, Connection.InstFeature));
        }

        public void Dispose()
        {
            Connection.Close();
        }
    }

    [CollectionDefinition("Instrument")]
    public class InstrumentCollection : ICollectionFixture<InstrumentFixture>
    {
    }

    /// <summary>
    /// A serial connection whose line the test answers: each frame sent is counted and answered
    /// with Reply, if one is set.
    /// </summary>
    public class ScriptedConnection : SerialConnection
    {
        public int SendCount;
        public Packet Reply;

        protected override void SendBuffer(byte[] buffer)
        {
            SendCount++;
            if (Reply != null)
            {
                foreach (var b in new PacketEncoder(2).Encode(Reply))
                    Receiver.Write(new[] { b });
            }
        }
    }
}
