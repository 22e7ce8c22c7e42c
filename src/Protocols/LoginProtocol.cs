/*
 * Logs a user in and synchronises the user table with the device in one exchange.
 * CreateRequestPacket sends the login name, the edition and plate-type bytes and the user count.
 * It then sends every user's fields grouped column by column: all names, then all passwords,
 * flags, types and permissions. callBack reads the reply, which uses the same column layout, into
 * syncUserList. LoginUserName and allUsers must be set before Execute, because no ValidateInput
 * override checks them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Communications.Protocols
{
    /// <summary>
    /// 登录并同步用户
    /// </summary>
    public class LoginProtocol : BaseProtocol
    {
        #region Proeprties
        public string LoginUserName { get; set; }
        public Byte IsProfessionalVersion { get; set; }
        public Byte PlateType { get; set; }
        public List<AppUser> allUsers { get; set; }

        public List<AppUser> syncUserList { get; set; }
        public int LoginResult { get; set; }
        #endregion

        #region Constructor
        public LoginProtocol() : base(ProtocolTypes.LoginProtocol)
        {
        }
        #endregion

        #region Methods override
        /// <summary>
        /// 协议逻辑
        /// </summary>
        protected override void ExecuteLogic()
        {
            var p = this.CreateRequestPacket();
            var resp = this.Connection.SendThenWaitReply(p, 3);
            this.callBack(resp);

        }

        private Packet CreateRequestPacket()
        {
            var ps = new PacketSerializer();
            
            // The name goes into a fixed 20-byte field, the same width used for each user name
            // below.
            ps.WriteBytes(Encoding.UTF8.GetBytes(this.LoginUserName), 20, 0);
            ps.WriteByte(this.IsProfessionalVersion);
            ps.WriteByte(this.PlateType);
            // The count is cast to a byte, which keeps only its low 8 bits, so a list of 256 users
            // would be sent as 0.
            ps.WriteByte((Byte)allUsers.Count);
            // Fields are written column by column, so for N users the body is 23 + 45N bytes. That
            // is 20 + 1 + 1 + 1 header bytes, then 20 + 20 + 1 + 1 + 1 + 2 bytes per user; N = 2
            // gives 113.
            for (int i = 0;i< allUsers.Count; i++)
            {
                ps.WriteBytes(Encoding.UTF8.GetBytes(allUsers[i].UserName), 20, 0);
            }
            for (int i = 0; i < allUsers.Count; i++)
            {
                ps.WriteString(allUsers[i].PassWord, 20);
            }
            for (int i = 0; i < allUsers.Count; i++)
            {
                ps.WriteByte(allUsers[i].IsDisabled == true ? (byte)1 : (byte)0);
            }
            for (int i = 0; i < allUsers.Count; i++)
            {
                ps.WriteByte(allUsers[i].IsRemembered == true ? (byte)1 : (byte)0);
            }
            for (int i = 0; i < allUsers.Count; i++)
            {
                ps.WriteByte((byte)allUsers[i].UserType);
            }
            for (int i = 0; i < allUsers.Count; i++)
            {
                ps.WriteString(allUsers[i].Permission, 2);
            }
            return this.CreatePacket(ps.GetSerializedData());
        }
        public void callBack(Packet packet)
        {

            // A new list is created on every reply, so users from an earlier call are not kept.
            syncUserList = new List<AppUser>();
            var ps = new PacketDeserializer(packet.Body);

            // The reply header is four bytes: the login result, two ignored bytes, then the user
            // count.
            LoginResult = ps.ReadByte();
            ps.ReadByte();
            ps.ReadByte();
            Byte allUserCount =  ps.ReadByte();
            // Every column position is computed from this offset, so the reading order inside the
            // loop does not depend on where the previous read stopped.
            int CurrentOffset = ps.Offset;
            for(int i=0;i< allUserCount; i++)
            {
                AppUser reSyncUser = new AppUser();
                // Each field is reached by seeking to start + column base + index × width. With 3
                // users and columns starting at 4, user 1 has its name at 24, password at 84,
                // disabled flag at 125, remembered flag at 128, type at 131 and permission at 135.
                ps.Seek(CurrentOffset + i * 20); 
                reSyncUser.UserName = ps.ReadU8Bytes(20);
                ps.Seek(CurrentOffset + 20 * allUserCount + i * 20);
                reSyncUser.PassWord = ps.ReadString(20);
                ps.Seek(CurrentOffset + 40 * allUserCount + i);
                // Only a byte equal to 1 counts as true, and any other value reads as false; the
                // same rule holds for the remembered flag.
                reSyncUser.IsDisabled = ps.ReadByte() == 1 ? true : false;
                ps.Seek(CurrentOffset + 40 * allUserCount + allUserCount + i);
                reSyncUser.IsRemembered= ps.ReadByte() == 1 ? true : false;
                ps.Seek(CurrentOffset + 40 * allUserCount + 2 * allUserCount + i);
                reSyncUser.UserType = ps.ReadByte();
                ps.Seek(CurrentOffset + 40 * allUserCount+ 3 * allUserCount + i*2);
                reSyncUser.Permission = ps.ReadString(2);
                syncUserList.Add(reSyncUser);
            }
        }
        #endregion
    }
}
