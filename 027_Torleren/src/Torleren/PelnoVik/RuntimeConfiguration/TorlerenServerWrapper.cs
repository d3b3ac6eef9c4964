/*
 * Wraps a native TorlerenServer pointer as a component wrapper and also keeps a list of network
 * point wrappers, which the constructor fills through copyNetworkPointList. GetNetworkPointList
 * returns that list itself, and Dispose adds nothing of its own beyond passing on to the base
 * class.
 */
using System.Collections.Generic;
using Torleren.Runtime.Configuration;
using System.Runtime.ExceptionServices;

namespace Torleren.PelnoVik.RuntimeConfiguration
{
    public partial class TorlerenServerWrapper : TorlerenComponentWrapper
    {
        List<NetworkPointWrapper> m_pNetworkPointList;
        unsafe public TorlerenServerWrapper(TorlerenServer* pServer) :
            base((TorlerenComponent*)pServer)
        {
            bool bSuccess = false;
            try
            {
                m_pNetworkPointList = new List<NetworkPointWrapper>();
                copyNetworkPointList();
                bSuccess = true;
            }
            finally
            {
                // If creating or filling the list throws, bSuccess stays false and the base object
                // is disposed before the exception leaves the constructor, because the caller
                // never receives the half-built object to dispose.
                if (!bSuccess)
                {
                    base.Dispose(true);
                }
            }
        }
        void Finalize()
        {
        }

        public List<NetworkPointWrapper> GetNetworkPointList()
        {
            return m_pNetworkPointList;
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
