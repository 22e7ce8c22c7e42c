/*
 * Provides the shared run sequence for the request–reply protocols. Execute calls the overridable
 * input check and then the subclass logic, so bad input throws before anything is sent. Subclasses
 * build a body and frame it with CreatePacket, which stamps the protocol type as the packet
 * command. They then send it through Connection and check the reply size with ValidatePacket.
 * Connection must be assigned before Execute, because subclass logic uses it directly.
 */
namespace PellaRa.LineGene.Communications.Protocols
{
    /// <summary>
    /// 协议基类
    /// </summary>
    public abstract class BaseProtocol : IProtocol
    {
        #region Properties
        /// <summary>
        /// 获取或设置当前的连接对象
        /// </summary>
        public IConnection Connection { get; set; }

        /// <summary>
        /// 获取当前协议类型
        /// </summary>
        public ProtocolTypes ProtocolType { get; private set; }
        #endregion

        #region Constructor
        public BaseProtocol(ProtocolTypes protocolType)
        {
            this.ProtocolType = protocolType;
        }
        #endregion

        #region Public Method、
        /// <summary>
        /// 执行协议
        /// </summary>
        public void Execute()
        {
            ValidateInput();
            ExecuteLogic();
        }
        #endregion

        /// <summary>
        /// 验证输入的数据
        /// </summary>
        protected virtual void ValidateInput() { }
        /// <summary>
        /// 执行协议逻辑
        /// </summary>
        protected abstract void ExecuteLogic();

        #region Protected Methods
        /// <summary>
        /// 为当前协议创建数据报
        /// </summary>
        /// <param name="data">数据报</param>
        /// <returns>创建好的数据报</returns>
        protected Packet CreatePacket(byte[] data)
        {
            // The numeric value of the ProtocolType enum, cast to char, becomes the packet's
            // command code, so each subclass's type decides which command the device sees.
            return new Packet((char)this.ProtocolType, data);
        }
        /// <summary>
        /// 为当前协议创建数据报
        /// </summary>
        /// <param name="data">数据报</param>
        /// <returns>创建好的数据报</returns>
        protected Packet CreatePacket(string data)
        {
            var ps = new PacketSerializer();
            // The string is written with its own length as the field length, so "00" gives a
            // two-character body, which is then framed like a byte body.
            ps.WriteString(data, data.Length);
            return this.CreatePacket(ps.GetSerializedData());
        }
        protected void ValidatePacket(Packet packet, int bodyLength)
        {
            // Only an exact match passes. A reply shorter or longer than bodyLength raises
            // CommWrongResponseException, and the caller reads no fields.
            if (packet.Body.Length != bodyLength)
            {
                throw new CommWrongResponseException(string.Format("Data length is incorrect. expected:{0}, actual:{1}", bodyLength, packet.Body.Length));
            }
        }
        #endregion
    }
}
