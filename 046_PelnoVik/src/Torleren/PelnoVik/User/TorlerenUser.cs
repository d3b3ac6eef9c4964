/*
 * Represents a user with a name, a short handle and, optionally, its own unmanaged copy of a
 * USERINFO_VAR. The second constructor allocates and fills that copy, and explicit disposal frees
 * it. Size returns a byte count built from the UTF-8 length of the name, the size of the copy and
 * fixed offsets.
 */
using System;
using System.Text;

using Torleren.Platform.Transport;

namespace Torleren.PelnoVik.User
{
    public unsafe partial class TorlerenUser : IUser, IDisposable
    {
        private string _userName;
        private bool _isWinUser;
        private short _hUser;

        private int _winUserInfoSize;
        /// <summary>
        /// Owned copy of the caller's USERINFO_VAR; only the second constructor allocates it, and
        /// users built by the first constructor keep it null.
        /// </summary>
        private USERINFO_VAR* _winUserInfo;

        public TorlerenUser(string userName, short hUser)
        {
            _userName = userName;
            _isWinUser = false;
            _hUser = hUser;
            _winUserInfoSize = 0;
            _winUserInfo = null;
        }

        public TorlerenUser(string userName, short hUser, USERINFO_VAR* winUserInfo)
        {
            _userName = userName;
            _isWinUser = true;
            _hUser = hUser;
            // The length of the copy comes from SysUtility.Size; the caller's structure is
            // duplicated, and the caller keeps its original.
            _winUserInfoSize = (int)SysUtility.Size(winUserInfo);
            _winUserInfo = (USERINFO_VAR*)Module1.AllocateMemory((uint)_winUserInfoSize);
            Mem.memcpy(_winUserInfo, winUserInfo, (uint)_winUserInfoSize);
        }

        private void deletePtrs()
        {
            // Frees only the copy made by the second constructor and sets the field to null, so a
            // second Dispose frees nothing.
            if (_isWinUser && _winUserInfo != null)
            {
                Mem.DeleteRaw(_winUserInfo);
                _winUserInfo = null;
            }
        }

        public virtual string UserName
        {
            get { return _userName; }
        }

        public virtual bool IsWinUser
        {
            get { return _isWinUser; }
        }

        /// <summary>
        /// Throws InvalidOperationException, rather than returning null, for users built without
        /// user info.
        /// </summary>
        public virtual USERINFO_VAR* WinUserInfo
        {
            get
            {
                if (_isWinUser)
                {
                    return _winUserInfo;
                }
                else
                {
                    throw new InvalidOperationException();
                }
            }
        }

        public virtual short UserHandle
        {
            get { return _hUser; }
        }

        /// <summary>
        /// The version argument is not used. Example: a plain user named "abc" gives 3 UTF-8 bytes
        /// + 3 = 6; with 40 bytes of user info the result is 40 + 3 + 7 = 50.
        /// </summary>
        public virtual int Size(MessageVersion version)
        {
            int size;
            if (_isWinUser)
            {
                size = _winUserInfoSize + SerializationHelper.GetByteCount(_userName, Encoding.UTF8) + 7;
            }
            else
            {
                size = SerializationHelper.GetByteCount(_userName, Encoding.UTF8) + 3;
            }
            return size;
        }
        #region IDisposable Members

        protected virtual void Dispose(bool disposing)
        {
            // The copy is freed only on explicit disposal; a call with false frees nothing.
            if (disposing)
            {
                this.deletePtrs();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
