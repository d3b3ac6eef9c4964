/*
 * Declares a callback delegate that receives its arguments as an object array.
 */
using System.Security.Permissions;
using System.Runtime.CompilerServices;

namespace Torleren.Vellelia.Common.ManagedThreadPoolSystem
{
    public delegate void TaskCallback(object[] args );
}
