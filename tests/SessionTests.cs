/*
 * Checks where SessionHolder keeps its current session: per thread, or in the request's items when
 * an HttpContext exists. It also checks how sessions are opened with an interceptor and closed.
 */
using System;
using System.IO;
using System.Threading;
using System.Web;
using Common.Data.Hibernate;
using Common.Web.CustomControls;
using Common.Web.Module;
using NHibernate;
using Xunit;

namespace Tests
{
	public class SessionTests : DatabaseTest
	{
		[Fact]
		public void KeepsOneSessionPerThreadUntilClosed()
		{
			ISession session = SessionHolder.Current;
			Assert.Same(session, SessionHolder.Current);
			Assert.Equal(4, session.CreateQuery("from Product").List().Count);

			ISession other = null;
			// The other thread gets a session of its own and closes it before it ends.
			Thread thread = new Thread(() => { other = SessionHolder.Current; SessionHolder.CloseCurrentSession(); });
			thread.Start();
			thread.Join();
			Assert.NotSame(session, other);

			SessionHolder.CloseCurrentSession();
			Assert.False(session.IsOpen);
			// Passing false only looks up the session and does not open a new one.
			Assert.Null(SessionHolder.GetCurrentSession(false));
		}

		[Fact]
		public void KeepsOneSessionPerRequestClosedByTheModuleAtEndRequest()
		{
			ISession threadSession = SessionHolder.Current;
			HttpContext.Current = new HttpContext(new HttpRequest("Default.aspx", "http://localhost/Default.aspx", ""), new HttpResponse(new StringWriter()));
			try
			{
				ISession requestSession = SessionHolder.Current;
				Assert.NotSame(threadSession, requestSession);
				// With a context present, the session lives in the request's items under
				// SESSION_KEY, separate from the thread's session.
				Assert.Same(requestSession, HttpContext.Current.Items[SessionHolder.SESSION_KEY]);

				// EndRequest closes the request session but leaves the thread's session open.
				new NHibernateModule().EndRequest(null, EventArgs.Empty);

				Assert.False(requestSession.IsOpen);
				Assert.True(threadSession.IsOpen);
			}
			finally
			{
				HttpContext.Current = null;
			}
		}

		[Fact]
		public void OpensSessionsWithTheInterceptor()
		{
			IInterceptor interceptor = new EmptyInterceptor();
			SessionHolder.Interceptor = interceptor;
			try
			{
				using (ISession session = SessionHolder.OpenSession())
					Assert.Same(interceptor, session.GetSessionImplementation().Interceptor);
			}
			finally
			{
				// Interceptor is static state, so it is reset here and later sessions open without
				// it.
				SessionHolder.Interceptor = null;
			}
		}

		[Fact]
		public void DataSourceTakesTheSessionHandedInAtCreatingSession()
		{
			using (ISession other = SessionHolder.OpenSession())
			{
				NHibernateDataSource source = new NHibernateDataSource();
				// Reading Session raises CreatingSession, and the session the handler assigns is
				// the one returned.
				source.CreatingSession += delegate { source.Session = other; };
				Assert.Same(other, source.Session);
			}
		}
	}
}
