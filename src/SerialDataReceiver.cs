/*
 * Handles packets decoded from the serial link and sends the automatic acknowledgements that some
 * commands receive. Each packet goes first to the base DataReceiver. For the commands 'l', 'o',
 * 'v' and 'd', a short reply is then built and queued on the thread pool, where SendReply writes
 * it back through the same connection. Other commands, including 't', get no reply.
 */
using PellaRa.LineGene.Commons.Log;
using System;
using System.Threading;
using PellaRa.LineGene.Commons.Extensions;

namespace PellaRa.LineGene.Communications
{
    /// <summary>
    /// 从串口中读入数据
    /// </summary>
    public class SerialDataReceiver : DataReceiver
    {
        #region Fields
        private readonly IConnection _conn;
        private ILogger _logger;
        #endregion

        #region Constructor
        protected internal SerialDataReceiver(IConnection conn, ILogger logger) : base(logger, new PacketDecoder(logger, 2))
        {
            this._conn = conn;
            this._logger = logger;
        }
        #endregion

        protected override void OnPacketReceived(Packet packet)
        {
            // Body bytes of 'l' packets are logged as space-separated decimal values; for example,
            // a body {0, 2, 0} logs as "0 2 0 ".
            if(packet.Command == 'l')
            {
                this._logger.Info("R.Command={0}", packet.Command);
                string s = "";
                for (int i = 0; i < packet.Body.Length; i++)
                {
                    s += packet.Body[i].ToString() + " ";
                }
                this._logger.Info("R.Body={0}", s);
            }
            // The base handler runs before the reply is chosen, so the acknowledgement is queued
            // only after it returns.
            base.OnPacketReceived(packet);


            // 根据不同的命令包做应答处理。
            Packet reply = null;

            switch (packet.Command)
            {
                case 't':
                    break;
                // The reply echoes the third body byte, so 'l' packets need a body of at least
                // three bytes.
                case 'l':
                    // 4.a: PC <- 128 { 108 0 2 0 } （采集）
                    reply = new Packet(packet.Command, new byte[] { packet.Body[2] });

                    break;
                // 48 is the ASCII code for '0', so 'o' is answered with "0", and 'v' and 'd' below
                // with "00".
                case 'o':
                    // 各种操作 <- 128 { 111 0 } （设置中 热盖保护开关变化）
                    reply = new Packet(packet.Command, new byte[] { 48 });

                    break;
                case 'v':
                    // 各种操作 <- 128 { 118 0 } （设置中 平台保温开关变化）
                    reply = new Packet(packet.Command, new byte[] { 48, 48 });

                    break;
                case 'd':
                    // 8.a: PC <- 128 { 100 0 } （设置中 加样针清洗）
                    reply = new Packet(packet.Command, new byte[] { 48, 48 });

                    break;
                default:
                    // 不需要回复
                    break;
            }

            if (reply != null)
            {
                // Sending on a pool thread keeps the receive path from waiting on the write.
                ThreadPool.QueueUserWorkItem(SendReply, reply);


            }
        }
        private void SendReply(Object args)
        {
            // Exceptions are logged and swallowed, because an unhandled exception on a thread-pool
            // thread would end the process.
            try
            {
                // Without a connection the reply is dropped silently.
                if (_conn != null)
                {
                    Packet reply = (Packet)args;
                    _conn.Send(reply);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }
    }
}
