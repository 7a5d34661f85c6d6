/*
 * Provides the current NHibernate session, opened lazily from one shared, lazily built session
 * factory. The session is stored in HttpContext.Items during a web request, so it lasts one
 * request, and in a named thread data slot otherwise, so it lasts per thread. CloseCurrentSession
 * closes it and clears the slot, so the next access opens a fresh session; NHibernateModule calls
 * it at each request's end.
 */
using System;
using System.Threading;
using System.Web;
using NHibernate;
using NHibernate.Cfg;
using log4net;
using Common.Data.Hibernate;

namespace Common.Data.Hibernate {
    public class SessionHolder {
        public const String SESSION_KEY = "HibernateSession";

    	private static ISessionFactory _sessionFactory;
    	private static IInterceptor _interceptor;

		public static ISessionFactory SessionFactory {
			get {
				// The first access builds the factory from LoadDefaultConfiguration unless a
				// factory was assigned or configured beforehand.
				if (_sessionFactory == null) Configure();
				return _sessionFactory;
			}
			set { _sessionFactory = value; }
		}

    	/// <summary>
    	/// Applies only to sessions opened after it is set; an existing current session keeps the
    	/// interceptor it was opened with.
    	/// </summary>
    	public static IInterceptor Interceptor { get { return _interceptor; } set { _interceptor = value; } }

        private static void Configure() {
            Configure(NHibernateUtils.LoadDefaultConfiguration());
        }

        public static void Configure(Configuration configuration) {
			// Replaces the shared factory; sessions already held keep the factory that opened
			// them.
			_sessionFactory = configuration.BuildSessionFactory();
        }

        protected static ISession ClientSession {
            get {
                return (ISession)Thread.GetData(
                    Thread.GetNamedDataSlot(SESSION_KEY));
            }
            set {
                Thread.SetData(
                    Thread.GetNamedDataSlot(SESSION_KEY), value);
            }

        }

        protected static ISession WebSession {
            get {
                return (ISession)HttpContext.Current.
                    Items[SESSION_KEY];
            }
            set {
                HttpContext.Current.Items[SESSION_KEY] = value;
            }
        }

		/// <summary>
		/// Each access creates a new template bound to the current session, opening that session if
		/// needed.
		/// </summary>
		public static NHibernateTemplate Template { get { return CreateTemplate(); } }

		public static NHibernateTemplate CreateTemplate() {
			return new NHibernateTemplate(Current);
		}

		public static NHibernateTemplate<T> CreateTemplate<T>() {
			return new NHibernateTemplate<T>(Current);
		}

		public static ISession Current {
            get {
                // uses the default auto-create session functionality
                return GetCurrentSession(true);
            }
            private set {
                if (HttpContext.Current != null) {
                    WebSession = value;
                }
                else {
                    ClientSession = value;
                }
            }
        }

        public static ISession OpenSession() {
        	return Interceptor != null ? SessionFactory.OpenSession(Interceptor) : SessionFactory.OpenSession();
        }

        /// <summary>
        /// With autoCreate false, this only reports the stored session and may return null.
        /// </summary>
        public static ISession GetCurrentSession(bool autoCreate) {
            ISession session = null;
            if (HttpContext.Current != null) {
                session = WebSession;
                if (session == null && autoCreate) {
                    session = OpenSession();
                    WebSession = session;
                }
            }
            else {
                session = ClientSession;
                if (session == null && autoCreate) {
                    session = OpenSession();
                    ClientSession = session;
                }
            }
            return session;
        }

        public bool IsCurrentSessionOpen {
            get {
                ISession current = GetCurrentSession(false);
                if (current != null && current.IsOpen)
                    return true;
                return false;
            }
        }

        public static void CloseCurrentSession() {
            ISession session = GetCurrentSession(false);
            if (session != null) {
				session.Close();

                // Clearing the slot matters: a closed session left in place would be returned by
                // later calls.
                Current = null;
            }
        }
    }
}
