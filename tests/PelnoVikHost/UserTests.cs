/*
 * Checks how TorlerenUser holds the kernel's user info. A Windows user copies the block when
 * built, so freeing the original leaves its copy intact, and its serialized size counts that
 * block. A plain user has no user info to read and serializes to 7 bytes.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Torleren.PelnoVik.User;
using Torleren.Platform.Transport;
using Xunit;
using static PelnoVikHost.Tests.Kernel;

namespace PelnoVikHost.Tests
{
    public unsafe class UserTests
    {
        [Fact]
        public void AWindowsUserKeepsItsOwnCopyOfTheKernelsUserInfo()
        {
            USERINFO_VAR* info = (USERINFO_VAR*)Bytes(8, 0, 0, 0, 1, 2, 3, 4);
            var user = new TorlerenUser("bob", 9, info);
            // Clearing the size and freeing the block before any read shows that the user keeps no
            // pointer into the caller's memory.
            info->size = 0;
            Marshal.FreeHGlobal((IntPtr)info);

            Assert.True(user.IsWinUser);
            Assert.Equal(new byte[] { 8, 0, 0, 0, 1, 2, 3, 4 }, Read(user.WinUserInfo, 8));
            // Name with its length byte, handle, flag, block size and block.
            Assert.Equal(4 + 2 + 1 + 4 + 8, user.Size(ProductVersion.VERSION_V830_REV_0));
            user.Dispose();

            var plain = new TorlerenUser("eve", 4);
            Assert.Throws<InvalidOperationException>(() => (IntPtr)plain.WinUserInfo);
            var stream = new MemoryStream();
            Assert.Equal(7, plain.Serialize(new BinaryWriter(stream), ProductVersion.VERSION_V830_REV_0));
            Assert.Equal(7, stream.Length);
        }
    }
}
