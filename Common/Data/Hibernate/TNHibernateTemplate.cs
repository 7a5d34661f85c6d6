/*
 * Typed template for one entity type T. It adds Load by id, LoadAll and criteria creation to the
 * base template's transactional writes.
 */
using System.Collections.Generic;
using NHibernate;

namespace Common.Data.Hibernate
{
	public class NHibernateTemplate<T> : NHibernateTemplate
	{
        public NHibernateTemplate(ISession session) : base(session) { }

		public T Load(object id) {
			return Session.Load<T>(id);
    	}

        public IList<T> LoadAll()
        {
			return Session.CreateCriteria(typeof(T)).List<T>();
        }

        public ICriteria CreateCriteria()
        {
			return Session.CreateCriteria(typeof(T));
        }

        /// <summary>
        /// The alias lets criteria restrictions refer to the root entity's properties as
        /// alias.Property.
        /// </summary>
        public ICriteria CreateCriteria(string alias)
        {
			return Session.CreateCriteria(typeof(T), alias);
        }

	}
}
