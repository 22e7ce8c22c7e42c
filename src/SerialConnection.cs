/*
 * Connects to the instrument over a serial port at 19200 baud with 8 data bits and one stop bit;
 * parity is left at SerialPort's default. Incoming bytes move one at a time from the port's
 * DataReceived event into the receiver, which decodes frames and queues packets. Outgoing frames
 * come through AbstractConnection.Send into SendBuffer, encoded with a two-byte length field. Open
 * always closes first, and Close always empties the receiver, so reopening starts with no stale
 * bytes or packets.
 */
using PellaRa.LineGene.Commons.Log;
using PellaRa.LineGene.Models;
using System;
using System.IO.Ports;
using System.Linq;

namespace PellaRa.LineGene.Communications
{
    public class SerialConnection : AbstractConnection, IConnection
    {
        #region Fields
        private SerialPort _serialPort;
        /// <summary>
        /// Logger for this class, also returned by GetLogger; the base class's _logger is a
        /// separate instance and is the one Send writes to.
        /// </summary>
        protected readonly ILogger logger = LogManager.GetCurrentClassLogger();

        public SerialConnection()
        {
            _serialPort = new SerialPort();
            _serialPort.BaudRate = 19200;
            _serialPort.DataBits = 8;
            _serialPort.StopBits = StopBits.One;
            // A threshold of 1 raises DataReceived as soon as any byte is waiting.
            _serialPort.ReceivedBytesThreshold = 1;
            _serialPort.ReadTimeout = 500;
            _serialPort.WriteTimeout = 3000;
            _serialPort.DataReceived += _serialPort_DataReceived;
            // This virtual call runs before any subclass constructor body, so an override cannot
            // rely on fields that such a body sets.
            Receiver = CreateDataReceiver();
            Encoder = new PacketEncoder(2);
        }

        public int ReadTimeoutMillseconds
        {
            set { _serialPort.ReadTimeout = value; }
            get { return _serialPort.ReadTimeout; }
        }
        public int WriteTimeMillseconds
        {
            set { _serialPort.WriteTimeout = value; }
            get { return _serialPort.WriteTimeout; }
        }

        protected virtual DataReceiver CreateDataReceiver()
        {
            return new SerialDataReceiver(this, logger);
        }

        /// <summary>
        /// SerialPort raises this on a secondary thread, so frame decoding and DataReceiver
        /// callbacks run there.
        /// </summary>
        private void _serialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            while (_serialPort.BytesToRead > 0)
                Receiver.Write(new byte[] { (byte)_serialPort.ReadByte() });
        }
        #endregion

        #region Methods
        public static string[] GetPortNames(string defaultPort)
        {
            //https://stackoverflow.com/questions/69482/how-to-get-available-serial-ports
            var names = SerialPort.GetPortNames();
            if (names.Length == 0)
                return names;
            // Moves defaultPort to the front when it is present; Distinct then keeps the first of
            // any duplicate names. For example, COM1, COM3 with default COM3 gives COM3, COM1.
            if (!string.IsNullOrEmpty(defaultPort) && Array.IndexOf(names, defaultPort) >= 0)
            {
                var nameList = new System.Collections.Generic.List<string>();
                nameList.AddRange(names);
                nameList.Remove(defaultPort);
                nameList.Insert(0, defaultPort);
                names = nameList.ToArray();
            }
            return names.Distinct().ToArray();
        }
        public virtual void Open(InstrumentAddress address)
        {
            // Closing first also clears the receiver, so bytes from an earlier port do not mix
            // into this one.
            Close();
            logger.Debug("open " + address.Address);
            _serialPort.PortName = address.Address;
            _serialPort.Open();
        }
        /// <summary>
        /// Empties only the port's own buffers; decoder bytes and queued packets stay.
        /// </summary>
        public void Reset()
        {
            _serialPort.DiscardInBuffer();
            _serialPort.DiscardOutBuffer();
        }
        public virtual void Close()
        {
            if (_serialPort.IsOpen)
            {
                _serialPort.Close();
            }
            // Runs even when the port was already closed.
            Receiver.Clear();
        }
        public bool IsOpen => _serialPort.IsOpen;
        protected override void SendBuffer(byte[] buffer)
        {
            _serialPort.Write(buffer, 0, buffer.Length);
            // The flush pushes the frame out of the stream before the send timestamp is taken.
            _serialPort.BaseStream.Flush();
        }

        public override ILogger GetLogger()
        {
            return logger;
        }
        #endregion
    }
}
