// Stand-in for the CSLA framework types that the service and the other stand-ins use:
// SafeDataReader, DataPortalException and the principal base class of CSLA.Security.
using System;
using System.Data;
using System.Security.Principal;

namespace CSLA
{
    /// <summary>A failure of the data portal that the business objects load through.</summary>
    public class DataPortalException : Exception
    {
    }
}

namespace CSLA.Data
{
    /// <summary>Wraps a data reader and reads DBNull strings as empty ones.</summary>
    public class SafeDataReader : IDisposable
    {
        private readonly IDataReader mReader;

        public SafeDataReader(IDataReader reader)
        {
            mReader = reader;
        }

        public bool Read()
        {
            return mReader.Read();
        }

        public string GetString(int i)
        {
            return mReader.IsDBNull(i) ? string.Empty : mReader.GetString(i);
        }

        public void Close()
        {
            mReader.Close();
        }

        public void Dispose()
        {
            mReader.Dispose();
        }
    }
}

namespace CSLA.Security
{
    /// <summary>A principal that carries the identity it is made with.</summary>
    public class BusinessPrincipalBase : IPrincipal
    {
        protected BusinessPrincipalBase(IIdentity identity)
        {
            Identity = identity;
        }

        public IIdentity Identity { get; private set; }

        public virtual bool IsInRole(string role)
        {
            return false;
        }
    }
}
