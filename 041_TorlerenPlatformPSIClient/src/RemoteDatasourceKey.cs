/*
 * Identifies a datasource number on one particular SessionProxy so the pair can serve as a key in
 * equality-based collections. Two keys are equal only when they hold the very same session
 * instance and the same datasource number, and the hash code combines both parts.
 */
using Torleren.Platform.Instrumentation;
using Torleren.Platform.Logging;
using Torleren.Platform.PSI.Messages.V1;
using Torleren.Platform.Tasks;
using Torleren.Platform.Transport;
using System;
namespace Torleren.Platform.PSI.Client
{
    internal sealed class RemoteDatasourceKey : IEquatable<RemoteDatasourceKey>
    {
        private SessionProxy session;
        private int datasource;
        public RemoteDatasourceKey(SessionProxy session, int datasource)
        {
            this.session = session;
            this.datasource = datasource;
        }
        public SessionProxy Session { get { return session; } }
        public int Datasource { get { return datasource; } }
        public bool Equals(RemoteDatasourceKey other)
        {
            // The session is compared by reference, so two different SessionProxy objects never
            // match, even with equal datasource numbers.
            return !Object.ReferenceEquals(other, null) && Object.ReferenceEquals(session, other.Session) && datasource == other.datasource;
        }
        public override bool Equals(object obj)
        {
            // A null or foreign-typed obj fails the type test, so this returns false.
            return obj is RemoteDatasourceKey && Equals((RemoteDatasourceKey)obj);
        }
        public override int GetHashCode()
        {
            int hc = datasource;
            // A null session is allowed; it is mixed in as a fixed constant instead of calling
            // GetHashCode on null.
            if (session == null)
                hc ^= 0x61E04917;
            else
                hc ^= session.GetHashCode();
            return hc;
        }
        public override string ToString()
        {
            return string.Format("{0}-{1}", session, datasource);
        }
    }
}
