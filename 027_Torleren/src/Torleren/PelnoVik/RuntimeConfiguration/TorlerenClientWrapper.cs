/*
 * Wraps a native TorlerenClient pointer as a component wrapper by casting it to TorlerenComponent*
 * for the base constructor; it adds no state, and its Dispose only defers to the base class,
 * inside a finally when disposing.
 */
using Torleren.Runtime.Configuration;
using System.Runtime.ExceptionServices;

namespace Torleren.PelnoVik.RuntimeConfiguration
{
    public class TorlerenClientWrapper : TorlerenComponentWrapper
    {
        unsafe public TorlerenClientWrapper(TorlerenClient* pClient) :
            base((TorlerenComponent*)pClient)
        {
        }
        void Finalize()
        {
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    ;
                }
                finally
                {
                    base.Dispose(disposing);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
    }
}
