// Stand-in for the real-time PCR instrument, not its firmware: it opens the instrument's end of a
// serial line and answers every command of src/Protocols from its own state, runs the kept
// program as a short simulation and sends the instrument's own packets, so that the library's
// jobs can run without the device.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using PellaRa.LineGene.Commons.Log;
using PellaRa.LineGene.Communications;
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Instrument
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = new SerialPort(args[0], 19200, Parity.None, 8, StopBits.One);
            port.Open();
            var instrument = new InstrumentStandIn(port);
            Console.WriteLine("ready");
            instrument.ReadForever();
        }
    }

    /// <summary>
    /// A stage as the instrument keeps it: what a run needs of SendRunStageProtocol's body.
    /// </summary>
    internal class KeptStage
    {
        public byte Index;
        public int CycleCount;
        public ushort[] TargetTemps;
        public int[] HoldSeconds;
        public bool[] IsScan;

        public int TotalHold => HoldSeconds.Sum();
    }

    /// <summary>
    /// A file sent in numbered 512-byte packets (firmware or experiment).
    /// </summary>
    internal class FileTransfer
    {
        public const int MaxLength = 1024 * 1024;
        private byte[] _data = new byte[0];

        public bool Accept(int length)
        {
            if (length < 0 || length > MaxLength)
                return false;
            _data = new byte[length];
            return true;
        }

        public void Store(int packetNo, byte[] content)
        {
            int offset = packetNo * 512;
            int count = Math.Min(content.Length, _data.Length - offset);
            if (offset >= 0 && count > 0)
                Array.Copy(content, 0, _data, offset, count);
        }

        public byte Sum()
        {
            int sum = 0;
            foreach (var b in _data)
                sum += b;
            return (byte)sum;
        }
    }

    internal class InstrumentStandIn
    {
        private const int StepMilliseconds = 100;
        private const int FluorescenceReplyMilliseconds = 2000;

        private readonly SerialPort _port;
        private readonly PacketEncoder _encoder = new PacketEncoder(2);
        private readonly PacketDecoder _decoder;
        private readonly object _lock = new object();

        private readonly List<AppUser> _users = new List<AppUser>
        {
            new AppUser { UserName = "admin", PassWord = "admin", Permission = "AA", UserType = 1 }
        };
        private readonly SortedDictionary<byte, KeptStage> _stages = new SortedDictionary<byte, KeptStage>();
        private byte[] _gains = new byte[8];
        private byte[] _sampledChannels = new byte[0];
        private int _coverTemp = 105;
        private string _serialNo = "SN0000000000";
        private string _pmtSerial = "";
        private int _pmtSensitivity;
        private byte[] _proportions = new byte[0];
        private ushort[] _currents = new ushort[0];
        private byte[] _innerStations = new byte[0];
        private byte[] _hotLid = new byte[5];
        private long _runSeconds;
        private readonly FileTransfer _update = new FileTransfer();
        private readonly FileTransfer _experiment = new FileTransfer();

        // Run state, shared by the reading thread and the run thread under _lock.
        private bool _running;
        private bool _coverOpen;
        private bool _stop;
        private bool _skipStage;
        private List<KeptStage> _runStages;
        private KeptStage _currentStage;
        private readonly BlockingCollection<byte> _fluorescenceReplies = new BlockingCollection<byte>();

        public InstrumentStandIn(SerialPort port)
        {
            _port = port;
            _decoder = new PacketDecoder(LogManager.GetCurrentClassLogger(), 2);
            _decoder.SetPacketReceivedAction(OnPacket);
        }

        public void ReadForever()
        {
            var buffer = new byte[4096];
            while (true)
            {
                int count = _port.Read(buffer, 0, buffer.Length);
                // The decoder takes at most one packet per write, so bytes go in one at a time.
                for (int i = 0; i < count; i++)
                    _decoder.Write(new[] { buffer[i] });
            }
        }

        private void Send(char command, byte[] body)
        {
            var frame = _encoder.Encode(new Packet(command, body));
            lock (_port)
                _port.Write(frame, 0, frame.Length);
        }

        private static void Print(string name, string values)
        {
            Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {name} {values}");
        }

        private static string Hex(byte[] bytes)
        {
            return string.Join(" ", bytes.Select(x => x.ToString("X2")));
        }

        private static int ReadInt32(PacketDeserializer d)
        {
            return (d.ReadUInt16() << 16) | d.ReadUInt16();
        }

        private void OnPacket(Packet packet)
        {
            try
            {
                Handle(packet);
            }
            catch (Exception ex)
            {
                Print(((ProtocolTypes)packet.Command).ToString(), "refused: " + ex.Message + " body " + Hex(packet.Body));
            }
        }

        private void Handle(Packet packet)
        {
            var d = new PacketDeserializer(packet.Body);
            var reply = new PacketSerializer();
            string name = ((ProtocolTypes)packet.Command).ToString();
            string values;
            // What the instrument sends after its reply, if anything.
            Action then = null;
            switch ((ProtocolTypes)packet.Command)
            {
                case ProtocolTypes.Connect:
                    values = "request " + d.ReadString(packet.Body.Length);
                    reply.WriteBytes(new byte[] { 1, 0, 0, 8, 2, 0 });
                    reply.WriteString("FW-1.00", 8);
                    break;
                case ProtocolTypes.LoginProtocol:
                    values = Login(d, reply);
                    break;
                case ProtocolTypes.SendRunStage:
                    values = KeepStage(d);
                    reply.WriteBytes(new byte[2]);
                    break;
                case ProtocolTypes.SendLight:
                    _gains = packet.Body.Take(8).ToArray();
                    // The two masks follow the 8 gains, the manual flag and two 8-byte blocks.
                    int masks = packet.Body[25] | (packet.Body[26] << 4);
                    _sampledChannels = Enumerable.Range(1, 8).Where(x => (masks & (1 << (x - 1))) != 0).Select(x => (byte)x).ToArray();
                    values = $"gains={string.Join(",", _gains)} manual={packet.Body[8]} channels={string.Join(",", _sampledChannels)} length={packet.Body.Length}";
                    reply.WriteBytes(new byte[2]);
                    break;
                case ProtocolTypes.SendBaseline:
                    values = $"rows={packet.Body.Length / 16} first={d.ReadUInt16()}";
                    reply.WriteBytes(new byte[2]);
                    break;
                case ProtocolTypes.SetAlarmMode:
                    values = $"enabled={d.ReadByte()} seconds={d.ReadByte()}";
                    reply.WriteBytes(new byte[2]);
                    break;
                case ProtocolTypes.SendRemainingTime:
                    values = $"remaining={d.ReadByte()}h{d.ReadByte()}m{d.ReadByte()}s";
                    reply.WriteBytes(new byte[2]);
                    break;
                case ProtocolTypes.AdjustYAxis:
                    values = "body " + Hex(packet.Body);
                    reply.WriteByte(0);
                    break;
                case ProtocolTypes.SetCoverTempOrTubeVolume:
                    _coverTemp = d.ReadUInt16();
                    values = $"coverTemp={_coverTemp} coverEnabled={d.ReadByte()} tubeVolume={d.ReadUInt16()} runMode={d.ReadByte()}";
                    reply.WriteBytes(new byte[2]);
                    break;
                case ProtocolTypes.SetChannelGain:
                    _gains = packet.Body.ToArray();
                    values = "gains=" + string.Join(",", _gains);
                    reply.WriteBytes(new byte[2]);
                    break;
                case ProtocolTypes.StartRun:
                    then = StartRun(reply, out values);
                    break;
                case ProtocolTypes.StopRun:
                case ProtocolTypes.SkipCurrentRunStage:
                case ProtocolTypes.PlusAndMinusCycle:
                    values = ControlRun((ProtocolTypes)packet.Command, packet.Body);
                    reply.WriteBytes(new byte[2]);
                    break;
                case ProtocolTypes.OpenCover:
                    bool wasRunning;
                    lock (_lock)
                    {
                        _coverOpen = true;
                        wasRunning = _running;
                        _stop |= _running;
                    }
                    values = "cover open" + (wasRunning ? ", run ends" : "");
                    reply.WriteBytes(new byte[2]);
                    if (wasRunning)
                        then = () => SendFault(InstrumentFaltType.CoverOpenedDuringRun);
                    break;
                case ProtocolTypes.AdjustXAxis:
                    int selected = packet.Body[0] | (packet.Body[1] << 4);
                    values = "channels mask " + selected;
                    reply.WriteBytes(new byte[2]);
                    then = () => SendOrigin(selected);
                    break;
                case ProtocolTypes.SetSerialNo:
                    _serialNo = d.ReadString(12);
                    values = "serialNo=" + _serialNo;
                    reply.WriteBytes(new byte[2]);
                    break;
                case ProtocolTypes.ReadSerialNo:
                    values = "serialNo=" + _serialNo;
                    reply.WriteString(_serialNo, 12);
                    break;
                case ProtocolTypes.SetPMTInfo:
                    int pmtCount = packet.Body.Length / 11;
                    _pmtSerial = d.ReadString(8);
                    d.Seek(pmtCount * 8);
                    _pmtSensitivity = d.ReadByte() * 65536 + d.ReadUInt16();
                    values = $"count={pmtCount} serial={_pmtSerial} sensitivity={_pmtSensitivity}";
                    reply.WriteBytes(new byte[2]);
                    break;
                case ProtocolTypes.ReadPMTInfo:
                    values = $"serial={_pmtSerial} sensitivity={_pmtSensitivity}";
                    reply.WriteString(_pmtSerial, 8);
                    reply.WriteUInt24(_pmtSensitivity);
                    break;
                case ProtocolTypes.SetProportion:
                    _proportions = packet.Body.ToArray();
                    values = "proportions=" + string.Join(",", _proportions);
                    reply.WriteBytes(new byte[2]);
                    break;
                case ProtocolTypes.ReadPRTInfo:
                    values = "proportions=" + string.Join(",", _proportions);
                    reply.WriteBytes(_proportions, 20);
                    break;
                case ProtocolTypes.SetCurrent:
                    _currents = Enumerable.Range(0, packet.Body.Length / 2).Select(x => d.ReadUInt16()).ToArray();
                    values = "currents=" + string.Join(",", _currents);
                    reply.WriteBytes(new byte[2]);
                    break;
                case ProtocolTypes.ReadCurrent:
                    values = "currents=" + string.Join(",", _currents);
                    reply.WriteUInt16s(_currents, 5);
                    break;
                case ProtocolTypes.SetInnerStation:
                    _innerStations = packet.Body.ToArray();
                    values = "stations=" + string.Join(",", _innerStations);
                    reply.WriteBytes(new byte[2]);
                    break;
                case ProtocolTypes.ReadInnerStation:
                    values = "stations=" + string.Join(",", _innerStations);
                    reply.WriteBytes(_innerStations, 5);
                    break;
                case ProtocolTypes.SetControlHotLid:
                    _hotLid = packet.Body.ToArray();
                    values = $"inControl={d.ReadByte()} temp={d.ReadUInt16()} closedTemp={d.ReadUInt16()}";
                    reply.WriteBytes(_hotLid, 5);
                    break;
                case ProtocolTypes.ReadControlHotLid:
                    values = "hotLid " + Hex(_hotLid);
                    reply.WriteBytes(_hotLid, 5);
                    break;
                case ProtocolTypes.ReadRunTime:
                    long minutes;
                    lock (_lock)
                        minutes = _runSeconds / 60;
                    values = $"minutes={minutes}";
                    reply.WriteUInt16((ushort)(minutes / 1440));
                    reply.WriteByte((byte)(minutes / 60 % 24));
                    reply.WriteByte((byte)(minutes % 60));
                    break;
                case ProtocolTypes.ClearRunTime:
                    lock (_lock)
                        _runSeconds = 0;
                    values = "run time cleared";
                    reply.WriteBytes(new byte[2]);
                    break;
                case ProtocolTypes.HardUpdateL:
                case ProtocolTypes.SendExperimnetL:
                    int length = ReadInt32(d);
                    bool accepted = FileFor(packet.Command).Accept(length);
                    values = $"length={length} accepted={accepted}";
                    reply.WriteByte((byte)(accepted ? 1 : 0));
                    break;
                case ProtocolTypes.HardUpdateJ:
                case ProtocolTypes.SendExperimnetJ:
                    int packetNo = ReadInt32(d);
                    // An experiment chunk carries the file length before its content.
                    if (packet.Command == (char)ProtocolTypes.SendExperimnetJ)
                        ReadInt32(d);
                    var content = packet.Body.Skip(d.Offset).ToArray();
                    FileFor(packet.Command).Store(packetNo, content);
                    values = $"packetNo={packetNo} bytes={content.Length}";
                    reply.WriteBytes(packet.Body, 4);
                    break;
                case ProtocolTypes.HardUpdateI:
                case ProtocolTypes.SendExperimnetI:
                    byte sum = FileFor(packet.Command).Sum();
                    values = $"pcSum={d.ReadByte()} sum={sum}";
                    reply.WriteByte(sum);
                    break;
                case ProtocolTypes.ReceivedFluorescence:
                    _fluorescenceReplies.Add(packet.Body[0]);
                    Print("reply to " + name, "channel=" + packet.Body[0]);
                    return;
                case ProtocolTypes.ReceivedFalt:
                case ProtocolTypes.ReceivedOrigin:
                case ProtocolTypes.ReceivedDryOrRunEnd:
                    Print("reply to " + name, Hex(packet.Body));
                    return;
                default:
                    Print("unknown command " + packet.Command, Hex(packet.Body));
                    return;
            }
            Print(name, values);
            Send(packet.Command, reply.GetSerializedData());
            then?.Invoke();
        }

        private FileTransfer FileFor(char command)
        {
            return command == 'L' || command == 'J' || command == 'I' ? _update : _experiment;
        }

        private string Login(PacketDeserializer d, PacketSerializer reply)
        {
            string loginName = d.ReadU8Bytes(20);
            d.ReadByte();
            d.ReadByte();
            int count = d.ReadByte();
            int start = d.Offset;
            for (int i = 0; i < count; i++)
            {
                var user = new AppUser();
                d.Seek(start + i * 20);
                user.UserName = d.ReadU8Bytes(20);
                d.Seek(start + 20 * count + i * 20);
                user.PassWord = d.ReadString(20);
                d.Seek(start + 40 * count + i);
                user.IsDisabled = d.ReadByte() == 1;
                d.Seek(start + 41 * count + i);
                user.IsRemembered = d.ReadByte() == 1;
                d.Seek(start + 42 * count + i);
                user.UserType = d.ReadByte();
                d.Seek(start + 43 * count + i * 2);
                user.Permission = d.ReadString(2);
                _users.RemoveAll(x => x.UserName == user.UserName);
                _users.Add(user);
            }
            bool result = _users.Any(x => x.UserName == loginName && !x.IsDisabled);
            reply.WriteBytes(new byte[] { (byte)(result ? 1 : 0), 0, 0, (byte)_users.Count });
            _users.ForEach(x => reply.WriteBytes(Encoding.UTF8.GetBytes(x.UserName), 20));
            _users.ForEach(x => reply.WriteString(x.PassWord, 20));
            _users.ForEach(x => reply.WriteByte((byte)(x.IsDisabled ? 1 : 0)));
            _users.ForEach(x => reply.WriteByte((byte)(x.IsRemembered ? 1 : 0)));
            _users.ForEach(x => reply.WriteByte((byte)x.UserType));
            _users.ForEach(x => reply.WriteString(x.Permission, 2));
            return $"login={loginName} sent={count} users={string.Join(",", _users.Select(x => x.UserName))} result={(result ? 1 : 0)}";
        }

        private string KeepStage(PacketDeserializer d)
        {
            // The layout of SendRunStageProtocol: index, cycles, step count, mode, 20 temperatures,
            // 20 gradient bytes, 20 ramp bytes, 20 hold times as h/m/s, then the rest up to the
            // 20 scan flags at offset 304.
            var stage = new KeptStage { Index = d.ReadByte(), CycleCount = d.ReadByte() };
            int count = d.ReadByte();
            int mode = d.ReadByte();
            stage.TargetTemps = Enumerable.Range(0, 20).Select(x => d.ReadUInt16()).Take(count).ToArray();
            d.Seek(84);
            stage.HoldSeconds = Enumerable.Range(0, 20).Select(x => d.ReadByte() * 3600 + d.ReadByte() * 60 + d.ReadByte()).Take(count).ToArray();
            d.Seek(304);
            stage.IsScan = Enumerable.Range(0, 20).Select(x => d.ReadByte() == 1).Take(count).ToArray();
            lock (_lock)
                _stages[stage.Index] = stage;
            var steps = Enumerable.Range(0, count).Select(i => $"{stage.TargetTemps[i] / 10.0}C/{stage.HoldSeconds[i]}s{(stage.IsScan[i] ? "/scan" : "")}");
            return $"stage={stage.Index} cycles={stage.CycleCount} mode={mode} steps={string.Join(" ", steps)}";
        }

        /// <summary>
        /// Writes 1 when the run starts, else 0; returns what follows the reply: the run, or the
        /// fault for a start with no stage kept.
        /// </summary>
        private Action StartRun(PacketSerializer reply, out string values)
        {
            lock (_lock)
            {
                if (_running)
                {
                    values = "not started: a run goes on";
                    reply.WriteByte(0);
                    return null;
                }
                if (_stages.Count == 0)
                {
                    values = "not started: no stage kept";
                    reply.WriteByte(0);
                    return () => SendFault(InstrumentFaltType.NoRunStage);
                }
                // The program is used up by the run: the PC sends it again before the next one.
                _runStages = _stages.Values.ToList();
                _stages.Clear();
                _running = true;
                _stop = false;
                _coverOpen = false;
                values = $"run of stages {string.Join(",", _runStages.Select(x => x.Index))}";
                reply.WriteByte(1);
                return () => new Thread(Run) { IsBackground = true }.Start();
            }
        }

        private string ControlRun(ProtocolTypes command, byte[] body)
        {
            lock (_lock)
            {
                if (!_running)
                    return "no run";
                if (command == ProtocolTypes.StopRun)
                {
                    _stop = true;
                    return "run ends";
                }
                if (command == ProtocolTypes.SkipCurrentRunStage)
                {
                    _skipStage = true;
                    return $"stage {_currentStage.Index} skipped";
                }
                bool plus = body.Length > 1 && body[1] == 1;
                _currentStage.CycleCount = Math.Max(1, _currentStage.CycleCount + (plus ? 1 : -1));
                return $"stage {_currentStage.Index} cycles={_currentStage.CycleCount}";
            }
        }

        private void Run()
        {
            var stages = _runStages;
            for (int s = 0; s < stages.Count && !IsStopped(); s++)
            {
                var stage = stages[s];
                lock (_lock)
                {
                    _currentStage = stage;
                    _skipStage = false;
                }
                for (int cycle = 1; !IsStopped() && !IsSkipped(); cycle++)
                {
                    lock (_lock)
                    {
                        if (cycle > stage.CycleCount)
                            break;
                    }
                    for (int step = 0; step < stage.TargetTemps.Length && !IsStopped() && !IsSkipped(); step++)
                    {
                        int left = stage.HoldSeconds.Skip(step).Sum() + (stage.CycleCount - cycle) * stage.TotalHold
                            + stages.Skip(s + 1).Sum(x => x.CycleCount * x.TotalHold);
                        SendRuntime(stage, step, cycle, left);
                        if (stage.IsScan[step] && !ScanChannels(stage, cycle, step))
                            break;
                        Thread.Sleep(StepMilliseconds);
                    }
                }
            }
            lock (_lock)
            {
                _running = false;
                _currentStage = null;
            }
            Print("RunEnd", "run ended");
            Send((char)ProtocolTypes.ReceivedDryOrRunEnd, new byte[] { 0, (byte)'E' });
        }

        private bool IsStopped()
        {
            lock (_lock)
                return _stop;
        }

        private bool IsSkipped()
        {
            lock (_lock)
                return _skipStage;
        }

        private void SendRuntime(KeptStage stage, int step, int cycle, int left)
        {
            var ser = new PacketSerializer();
            int hold = stage.HoldSeconds[step];
            lock (_lock)
            {
                _runSeconds += hold;
                ser.WriteUInt16(stage.TargetTemps[step]);
                ser.WriteUInt16((ushort)_coverTemp);
                ser.WriteBytes(new[] { stage.Index, (byte)(step + 1), (byte)cycle });
                ser.WriteBytes(new[] { (byte)(hold / 3600), (byte)(hold % 3600 / 60), (byte)(hold % 60) });
                ser.WriteUInt16(stage.TargetTemps[step]);
                ser.WriteBytes(new[] { (byte)(_coverOpen ? 1 : 0), (byte)stage.CycleCount });
                ser.WriteBytes(new[] { (byte)(left / 3600), (byte)(left % 3600 / 60), (byte)(left % 60) });
            }
            Print("Runtime", $"stage={stage.Index} step={step + 1} cycle={cycle}/{stage.CycleCount} target={stage.TargetTemps[step] / 10.0} cover={_coverTemp} left={left}s");
            Send((char)ProtocolTypes.ReceivedRuntime, ser.GetSerializedData());
        }

        /// <summary>
        /// Sends a fluorescence packet for each sampled channel and waits for the PC's reply
        /// naming that channel; without it, a fault ends the run.
        /// </summary>
        private bool ScanChannels(KeptStage stage, int cycle, int step)
        {
            foreach (var channel in _sampledChannels)
            {
                while (_fluorescenceReplies.TryTake(out _)) { }
                var ser = new PacketSerializer();
                ser.WriteBytes(new[] { stage.Index, (byte)cycle, channel });
                ser.WriteUInt16(stage.TargetTemps[step]);
                for (int well = 0; well < 16; well++)
                {
                    for (int j = 0; j < AppConsts.RawFlrCount; j++)
                        ser.WriteUInt16((ushort)(1000 * channel + 100 * cycle + 10 * well + j));
                }
                ser.WriteBytes(new[] { _gains[channel - 1], (byte)0, (byte)0 });
                Print("Fluorescence", $"stage={stage.Index} cycle={cycle} channel={channel} gain={_gains[channel - 1]}");
                Send((char)ProtocolTypes.ReceivedFluorescence, ser.GetSerializedData());
                if (!_fluorescenceReplies.TryTake(out byte replied, FluorescenceReplyMilliseconds) || replied != channel)
                {
                    lock (_lock)
                        _stop = true;
                    SendFault(InstrumentFaltType.NoFluorescenceReply);
                    return false;
                }
            }
            return true;
        }

        private void SendFault(InstrumentFaltType fault)
        {
            Print("Fault", fault.ToString());
            Send((char)ProtocolTypes.ReceivedFalt, new[] { (byte)fault });
        }

        private void SendOrigin(int selected)
        {
            var ser = new PacketSerializer();
            for (int i = 0; i < 8; i++)
            {
                bool isSelected = (selected & (1 << i)) != 0;
                ser.WriteByte((byte)(isSelected ? 1 : 0));
                ser.WriteUInt16((ushort)(100 + 250 * i));
                ser.WriteByte((byte)(i + 1));
                ser.WriteUInt16((ushort)(50 + 20 * i));
            }
            Print("Origin", "selected mask " + selected);
            Send((char)ProtocolTypes.ReceivedOrigin, ser.GetSerializedData());
        }
    }
}
