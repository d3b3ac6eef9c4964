using System.IO;
using System.Runtime.InteropServices;
using Torleren.Platform.Transport;

namespace Torleren.PelnoVik.User
{
    /// <summary>
    /// On the wire: the name, the handle, whether it is a Windows user, and for one the size and
    /// the bytes of its user info block.
    /// </summary>
    public unsafe partial class TorlerenUser
    {
        public virtual int Serialize(BinaryWriter bw, MessageVersion version)
        {
            bw.Write(_userName);
            bw.Write(_hUser);
            bw.Write(_isWinUser);
            if (_isWinUser)
            {
                byte[] info = new byte[_winUserInfoSize];
                Marshal.Copy((System.IntPtr)_winUserInfo, info, 0, _winUserInfoSize);
                bw.Write(_winUserInfoSize);
                bw.Write(info);
            }
            return Size(version);
        }

        /// <summary>
        /// A Windows user gets its own native copy of the block, released on dispose.
        /// </summary>
        public virtual int Deserialize(BinaryReader br, MessageVersion version)
        {
            _userName = br.ReadString();
            _hUser = br.ReadInt16();
            _isWinUser = br.ReadBoolean();
            _winUserInfoSize = 0;
            _winUserInfo = null;
            if (_isWinUser)
            {
                _winUserInfoSize = br.ReadInt32();
                byte[] info = br.ReadBytes(_winUserInfoSize);
                _winUserInfo = (USERINFO_VAR*)Module1.AllocateMemory((uint)_winUserInfoSize);
                Marshal.Copy(info, 0, (System.IntPtr)_winUserInfo, _winUserInfoSize);
            }
            return Size(version);
        }
    }
}
