/*
 * Wraps another ISessionFactory and caches one VistaSessionFactory per retrieval method, Mdws and
 * Odbc. Both are built once in the constructor, so the wrapped factory must handle both methods.
 */
using System;
using BMS.Utils;
using BMS.VistaIntegration.VistA;

namespace BMS.VistaIntegration.ShareSessions
{
    public class SessionFactory : ISessionFactory
    {
        public VistaSessionFactory MdwsSessionFactory { get; private set; }
        public VistaSessionFactory OdbcSessionFactory { get; private set; }

        public SessionFactory(ISessionFactory concreteSessionFactory)
        {
            MdwsSessionFactory = new VistaSessionFactory(concreteSessionFactory.MakeSession(DataRetrievalMethod.Mdws));
            OdbcSessionFactory = new VistaSessionFactory(concreteSessionFactory.MakeSession(DataRetrievalMethod.Odbc));
        }

        /// <summary>
        /// Returns the same cached instance on every call for a given method, not a new factory.
        /// Any value other than Mdws or Odbc throws InvalidOperationException.
        /// </summary>
        public IVistASessionFactory MakeSession(DataRetrievalMethod dataRetrivalMethod)
        {
            switch (dataRetrivalMethod)
            {
                case DataRetrievalMethod.Mdws:
                    return MdwsSessionFactory;
                case DataRetrievalMethod.Odbc:
                    return OdbcSessionFactory;
                default:
                    throw new InvalidOperationException("Unknown vista session factory for " + dataRetrivalMethod.ToString());
            }
        }
    }
}
