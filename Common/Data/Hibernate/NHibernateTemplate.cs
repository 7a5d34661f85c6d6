/*
 * Wraps one NHibernate session with write helpers that each go through
 * NHibernateUtils.DoInTransaction. A write therefore joins a transaction already active on the
 * session, or else runs in its own transaction that is committed on success.
 */
using System;
using System.Collections;
using NHibernate;

namespace Common.Data.Hibernate {
    public class NHibernateTemplate {
    	private ISession _session;

        public NHibernateTemplate(ISession session)
        {
        	_session = session;
        }

		public virtual ISession Session { get { return _session; } set { _session = value; } }

    	public void DoInTransaction(Action<ISession> action) {
    		NHibernateUtils.DoInTransaction(Session, action);
    	}

    	public void Save(object o) {
    		DoInTransaction(session => session.Save(o));
    	}

    	public void Update(object o) {
    		DoInTransaction(session => session.Update(o));
    	}

    	public void SaveOrUpdate(object o) {
    		DoInTransaction(session => session.SaveOrUpdate(o));
    	}

    	public void Delete(object o) {
    		DoInTransaction(session => session.Delete(o));
    	}

    	/// <summary>
    	/// Runs outside any transaction; a criteria with no restrictions lists every persisted
    	/// instance of the given type.
    	/// </summary>
    	public IList LoadAll(Type type) {
    		return Session.CreateCriteria(type).List();
    	}
    }
}
