/*
 * Runs each library job against the instrument behind the shared InstrumentFixture connection.
 * Because they are in the "Instrument" collection, xUnit gives all these tests one fixture and
 * runs them one after another. Tests build and run protocols through Execute, start programs
 * through StartRun, which first drains old packets, and poll for 't', 'l', 'o', 'v' and 'd'
 * packets through WaitFor. Since the instrument keeps its state between tests, each test sets or
 * clears a value before reading it back.
 */
using System.Collections.Generic;
using System.Linq;
using PellaRa.LineGene.Communications.Protocols;
using PellaRa.LineGene.Models;
using Xunit;
using static PellaRa.LineGene.Communications.Tests.InstrumentFixture;

namespace PellaRa.LineGene.Communications.Tests
{
    /// <summary>
    /// One test for each job of the library, against the instrument stand-in.
    /// </summary>
    [Collection("Instrument")]
    public class JobTests
    {
        /// <summary>
        /// The same fixture object is injected into every test in the collection.
        /// </summary>
        private readonly InstrumentFixture _inst;

        public JobTests(InstrumentFixture inst)
        {
            _inst = inst;
        }

        /// <summary>
        /// Most significant byte first. For example, 1300 (0x514) becomes 00 00 05 14.
        /// </summary>
        private static byte[] BigEndian(int value)
        {
            return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }

        /// <summary>
        /// 1300 bytes split into 512-byte chunks of 512, 512 and 276. The cast wraps each value
        /// modulo 256, and the seed makes the two transfer files differ.
        /// </summary>
        private static byte[] TestFile(int seed)
        {
            return Enumerable.Range(0, 1300).Select(x => (byte)(x * seed + 7)).ToArray();
        }

        private static byte ByteSum(byte[] file)
        {
            // The int sum is cast to byte, so only the sum modulo 256 is kept.
            return (byte)file.Sum(x => x);
        }

        [Fact]
        public void Connect()
        {
            // The fixture created its address from an empty string; this checks which port that
            // ended up as.
            Assert.Equal("/dev/ttyS0", _inst.Address.Address);
            var connect = _inst.Execute<ConnectProtocol>();
            Assert.True(connect.PlateType.AreEqual(PlateType.Pt16));
            Assert.Equal(8, connect.ChannelCount);
            Assert.Equal("FW-1.00", connect.FirmwareVersion);
            // A port name the test expects not to exist must fail with CommunicationException.
            Assert.Throws<CommunicationException>(() => ConnectionFactory.Connect(InstrumentAddress.CreateSerialAddress("/dev/ttyNone"), null));
        }

        [Fact]
        public void LogInAndSyncUsers()
        {
            // The two users differ in every field, so a field that is swapped or dropped in the
            // sync shows up in the comparison below.
            var users = new List<AppUser>
            {
                new AppUser { UserName = "alice", PassWord = "secret1", Permission = "AB", IsRemembered = true, UserType = 2 },
                new AppUser { UserName = "bob", PassWord = "secret2", Permission = "CD", IsDisabled = true, UserType = 3 }
            };
            var login = _inst.Execute<LoginProtocol>(x =>
            {
                x.LoginUserName = "alice";
                x.PlateType = 2;
                x.allUsers = users;
            });
            Assert.Equal(1, login.LoginResult);
            // "admin" was not in the list sent, yet it must appear in the list that comes back.
            Assert.Contains(login.syncUserList, x => x.UserName == "admin");
            foreach (var user in users)
            {
                var synced = Assert.Single(login.syncUserList, x => x.UserName == user.UserName);
                // The five fields are compared as one tuple, so a failure reports all of them
                // together.
                Assert.Equal((user.PassWord, user.Permission, user.IsDisabled, user.IsRemembered, user.UserType),
                    (synced.PassWord, synced.Permission, synced.IsDisabled, synced.IsRemembered, synced.UserType));
            }
            // PlateType is left unset here. An unknown name must give LoginResult 0.
            var unknown = _inst.Execute<LoginProtocol>(x =>
            {
                x.LoginUserName = "nobody";
                x.allUsers = new List<AppUser>();
            });
            Assert.Equal(0, unknown.LoginResult);
        }

        [Fact]
        public void RunAProgramAndFollowIt()
        {
            // SendLight marks SamplingChannels[n-1], so channels 2 and 5 are sampled.
            _inst.SendLight(2, 5);
            // One stage runs two cycles of three steps, and only the 60° step scans. That gives
            // six runtime packets, and 2 cycles × 2 channels = 4 fluorescence packets ordered by
            // cycle then channel. RunCycle counts from 0.
            _inst.StartRun(Stage(1, 2, Step(95, 10), Step(60, 20, true), Step(72, 10)));
            var end = _inst.WaitFor(x => x.Command == 'd');

            var runtimes = _inst.Runtimes().ToList();
            Assert.Equal(new[] { 95.0, 60, 72, 95, 60, 72 }, runtimes.Select(x => x.TargetTemp));
            Assert.Equal(new[] { 0, 0, 0, 1, 1, 1 }, runtimes.Select(x => x.RunCycle));
            Assert.All(runtimes, x => Assert.Equal(2, x.CycleCount));
            Assert.Equal(new[] { (0, 2), (0, 5), (1, 2), (1, 5) }, _inst.Fluorescences().Select(x => (x.Cycle, x.Channel)));
            Assert.Equal('E', PacketParser.ParseDryOrRunEnd(end));
        }

        [Fact]
        public void ControlARun()
        {
            // Thirty cycles keep the run going long enough to control it. The first 't' packet
            // shows the run has started before any command is sent.
            _inst.StartRun(Stage(1, 30, Step(95, 5), Step(60, 5)), Stage(2, 30, Step(50, 5)));
            _inst.WaitFor(x => x.Command == 't');
            _inst.Execute<PlusAndMinusCycleProtocol>(x => x.IsPlusCycle = true);
            // Adding one cycle raises CycleCount from 30 to 31.
            _inst.WaitFor(x => x.Command == 't' && PacketParser.ParseRuntimeInfo(x, null).CycleCount == 31);
            _inst.Execute<SkipCurrentRunStageProtocol>();
            _inst.WaitFor(x => x.Command == 't' && PacketParser.ParseRuntimeInfo(x, null).RunStage == 2);
            _inst.Execute<OpenCoverProtocol>();
            var fault = _inst.WaitFor(x => x.Command == 'o');
            Assert.Equal(InstrumentFaltType.CoverOpenedDuringRun, PacketParser.ParseInstrumentFalt(fault));
            // Waiting for 'd' lets the interrupted run end before the second StartRun.
            _inst.WaitFor(x => x.Command == 'd');

            _inst.StartRun(Stage(1, 30, Step(95, 5)));
            _inst.WaitFor(x => x.Command == 't');
            _inst.Execute<StopRunProtocol>();
            var end = _inst.WaitFor(x => x.Command == 'd');
            // Stopping after the first runtime packet must leave fewer than the 30 that a full
            // single-step run would report.
            Assert.True(_inst.Runtimes().Count() < 30);
            Assert.Equal('E', PacketParser.ParseDryOrRunEnd(end));
        }

        [Fact]
        public void InstrumentSettings()
        {
            _inst.Execute<SetSerialNoProtocol>(x => x.SerialNo = "AB1234567890");
            Assert.Equal("AB1234567890", _inst.Execute<ReadSerialNoProtocol>().SerialNo);

            _inst.Execute<SetPMTInfoProtocol>(x => x.PMTInfo = new PMTInfoCollection { new PMTInfo { SerialNo = "PMT00042", Sensitivity = 12.34 } });
            var pmt = Assert.Single(_inst.Execute<ReadPMTInfoProtocol>().PMTInfo);
            Assert.Equal(("PMT00042", 12.34), (pmt.SerialNo, pmt.Sensitivity));

            _inst.Execute<SetProportionInfoProtocol>(x => x.PptInfoList = new ProportionCollection { new ProportionSet(1, 2, 3, 4), new ProportionSet(5, 6, 7, 8) });
            var sets = _inst.Execute<ReadPRTInfoProtocol>().PRTInfo.Select(x => new[] { x.P1, x.P2, x.P3, x.P4 });
            // Two sets (eight values) were sent, but the read returns twenty values, that is five
            // sets, with the last three all zero.
            Assert.Equal(new[] { 1.0, 2, 3, 4, 5, 6, 7, 8 }.Concat(new double[12]), sets.SelectMany(x => x));

            var currents = new CurrentCollection();
            currents.AddRange(new[] { 300, 410, 520, 630, 1000 }.Select(x => new CurrentInfo { CurrentValue = x }));
            _inst.Execute<SetCurrentProtocol>(x => x.CurrentInfo = currents);
            Assert.Equal(new[] { 300, 410, 520, 630, 1000 }, _inst.Execute<ReadCurrentProtocol>().CurrentInfo.Select(x => x.CurrentValue));

            var stations = new InnerStationCollection();
            stations.AddRange(new[] { 5, 4, 3, 2, 1 }.Select(x => new InnerStationInfo { CurrentValue = x }));
            _inst.Execute<SetInnerStationProtocol>(x => x.InnerStationInfos = stations);
            Assert.Equal(new[] { 5, 4, 3, 2, 1 }, _inst.Execute<ReadInnerStationProtocol>().InnerStationInfos.Select(x => x.CurrentValue));

            _inst.Execute<SetControlHotLidProtocol>(x =>
            {
                x.IsInControl = true;
                x.HotLidTemp = 105;
                x.HotLidClosedTemp = 40;
            });
            var hotLid = _inst.Execute<ReadControlHotLidProtocol>();
            Assert.Equal((true, 105, 40), (hotLid.IsInControl, hotLid.HotLidTemp, hotLid.HotLidClosedTemp));

            // The cover temperature and channel gain are seen only during a run. Channel 3 is
            // sampled, and its gain sits at index 2, which is why 33 appears there.
            _inst.SendLight(3);
            _inst.Execute<SetChannelGainProtocol>(x => x.Gains = new byte[] { 1, 2, 33, 4, 5, 6, 7, 8 });
            _inst.Execute<SetCoverTempOrTubeVolumeProtocol>(x =>
            {
                x.CoverTemp = 98;
                x.IsCoverEnabled = true;
                x.TubeVolume = 20;
            });
            // One stage, one cycle and one scanning step give exactly one runtime packet and one
            // fluorescence packet, which the Assert.Single calls rely on.
            _inst.StartRun(Stage(1, 1, Step(60, 5, true)));
            _inst.WaitFor(x => x.Command == 'd');
            Assert.Equal(98, Assert.Single(_inst.Runtimes()).CoverTemp);
            Assert.Equal(33, Assert.Single(_inst.Fluorescences()).Gain);
        }

        [Fact]
        public void Maintenance()
        {
            // StartRun is not called first here, so the connection's queue is drained by hand.
            // Older 'v' packets therefore cannot satisfy WaitFor.
            _inst.Connection.ReadReceivedPackets(x => true);
            var selected = new[] { true, false, true, false, false, true, false, false };
            _inst.Execute<AdjustXAxisProtocol>(x => x.ChannelSelected = selected);
            var origins = PacketParser.ParseOriginInfo(_inst.WaitFor(x => x.Command == 'v'));
            // Column 0 of the origin table must be 1 for each selected channel and 0 for the
            // others.
            Assert.Equal(selected.Select(x => x ? 1 : 0), Enumerable.Range(0, 8).Select(i => origins[i, 0]));

            _inst.Execute<ClearRunTimeProtocol>();
            _inst.StartRun(Stage(1, 2, Step(95, 90), Step(60, 60)));
            _inst.WaitFor(x => x.Command == 'd');
            // The hold times sum to 2 × (90 + 60) = 300 s, which is 5 minutes.
            Assert.Equal(5, _inst.Execute<ReadRunTimeProtocol>().RunMinutes);
            _inst.Execute<ClearRunTimeProtocol>();
            Assert.Equal(0, _inst.Execute<ReadRunTimeProtocol>().RunMinutes);
        }

        [Fact]
        public void FirmwareUpdate()
        {
            var file = TestFile(3);
            // The 1300-byte length is announced as four big-endian bytes. A callbackResult of 1
            // means the request was accepted.
            Assert.Equal(1, _inst.Execute<HardUpdateProtocol>(x => x.fileLenth = BigEndian(file.Length)).callbackResult);
            // no runs through 0, 1 and 2: 2 × 512 = 1024 is still under 1300, but 3 × 512 = 1536
            // is not.
            for (int no = 0; no * 512 < file.Length; no++)
            {
                var chunk = file.Skip(no * 512).Take(512).ToArray();
                var sent = _inst.Execute<SendUpdateDataProtocol>(x =>
                {
                    x.packetNo = BigEndian(no);
                    x.fileContent = chunk;
                });
                // Each chunk is answered with its own packet number.
                Assert.Equal(BigEndian(no), sent.packetNoCallBack);
            }
            // The whole transfer is confirmed by the byte sum modulo 256 that the instrument
            // echoes back.
            var verify = _inst.Execute<HardUpdateVerifyProtocol>(x => x.sum = ByteSum(file));
            Assert.Equal(ByteSum(file), verify.sumCallback);
        }

        [Fact]
        public void ExperimentFileTransfer()
        {
            var file = TestFile(5);
            Assert.Equal(1, _inst.Execute<SendExperimentRequestProtocol>(x => x.fileLenth = BigEndian(file.Length)).callbackResult);
            for (int no = 0; no * 512 < file.Length; no++)
            {
                var chunk = file.Skip(no * 512).Take(512).ToArray();
                var sent = _inst.Execute<SendExperimentProtocol>(x =>
                {
                    x.packetNo = BigEndian(no);
                    // Unlike the firmware transfer, each experiment chunk also carries the total
                    // file length.
                    x.fileLenth = BigEndian(file.Length);
                    x.fileContent = chunk;
                });
                Assert.Equal(BigEndian(no), sent.packetNoCallBack);
            }
            var verify = _inst.Execute<SendExperimentVerifyProtocol>(x => x.sum = ByteSum(file));
            Assert.Equal(ByteSum(file), verify.sumCallback);
        }
    }
}
