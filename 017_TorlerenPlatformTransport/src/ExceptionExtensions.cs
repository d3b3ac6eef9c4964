using System;
using System.IO;
using System.Net.Sockets;
using System.Security.Authentication;

namespace Torleren.Platform.Transport
{
    internal static class ExceptionExtensions
    {
        /// <summary>
        /// Check for an authentication exception for IpcStream/Securestream I/O operations.
        /// </summary>
        /// <param name="ex">Exception</param>
        /// <returns><c>true</c> if this exception is an authentication error, otherwise <c>false</c>.</returns>
        public static bool IsAuthenticationException(this Exception ex)
        {
            // InvalidOperationException and PlatformNotSupportedException are counted as
            // authentication failures as well.
            return ex is AuthenticationException || ex is InvalidOperationException || ex is PlatformNotSupportedException;
        }

        /// <summary>
        /// Check for a socket exception considering this exception and our composite exception on the instance data for IpcStream/Securestream I/O operations.
        /// </summary>
        /// <param name="ex">Exception</param>
        /// <returns><c>true</c> if this exception is a sockets, otherwise <c>false</c>.</returns>
        public static bool IsSocketException(this Exception ex)
        {
            // AuthenticationException and OperationCanceledException are included, so failed
            // handshakes and cancellations are also handled by tearing the connection down instead
            // of being rethrown.
            return ex is SocketException || ex is IOException || ex is UnauthorizedAccessException || ex is ObjectDisposedException ||
                ex is OperationCanceledException || ex is AuthenticationException;
        }

        /// <summary>
        /// Check for a named pipe exception considering this exception and our composite exception on the instance data for IpcStream/Securestream I/O operations.
        /// </summary>
        /// <param name="ex">Exception</param>
        /// <returns><c>true</c> if this exception is a named pipe error or exception, otherwise <c>false</c>.</returns>
        public static bool IsPipeException(this Exception ex)
        {
            // Unlike IsSocketException, this also accepts NotSupportedException and
            // InvalidOperationException, but not SocketException or cancellation.
            return ex is IOException || ex is NotSupportedException || ex is ObjectDisposedException ||
                ex is InvalidOperationException;
        }
    }
}
