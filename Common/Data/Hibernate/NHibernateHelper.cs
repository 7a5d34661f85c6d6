/*
 * Static helper, marked obsolete, that keeps no state of its own and forwards every call to
 * SessionHolder. Session, Load, Get and Find work on SessionHolder.Current, while LoadAll, Save,
 * SaveOrUpdate, Update and Delete go through SessionHolder.Template.
 */
using System;
using System.Web;
using System.Collections;
using NHibernate;
using NHibernate.Type;
using NHibernate.Cfg;
using System.Reflection;
using log4net;

namespace Common.Data.Hibernate
{
	[Obsolete("Use SessionHolder instead")]
	public class NHibernateHelper
	{
		private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public static ISession Session
		{
			get { return SessionHolder.Current; }
		}

		public static void CloseSession()
		{
			SessionHolder.CloseCurrentSession();
		}

		public static ISessionFactory SessionFactory
		{
			get
			{
				return SessionHolder.SessionFactory;
			}
		}

		/// <summary>
		/// NHibernate's Load may hand back an uninitialized proxy for the id, whereas Get below
		/// returns null when no row matches.
		/// </summary>
		public static object Load(Type type, object id)
		{
			return SessionHolder.Current.Load(type, id);
		}

		public static IList LoadAll(Type type)
		{
			return SessionHolder.Template.LoadAll(type);
		}

		public static object Get(Type type, object id)
		{
			return SessionHolder.Current.Get(type, id);
		}

		public static void Save(object item)
		{
			SessionHolder.Template.Save(item);
		}

		public static void SaveOrUpdate(object item)
		{
			SessionHolder.Template.SaveOrUpdate(item);
		}

		public static void Update(object item)
		{
			SessionHolder.Template.Update(item);
		}

		public static void Delete(object item)
		{
			SessionHolder.Template.Delete(item);
		}
		
		/// <summary>
		/// Builds the HQL query on the current session and binds values by position, so values[i]
		/// fills the i-th placeholder with types[i]; types must hold at least as many entries as
		/// values. Example: values {5} with types {NHibernateUtil.Int32} binds 5 to the first
		/// placeholder.
		/// </summary>
		public static IList Find(string query, object[] values, IType[] types)
		{
			IQuery q = SessionHolder.Current.CreateQuery(query);
			for (int i = 0; i < values.Length; i++)
				q.SetParameter(i, values[i], types[i]);
			return q.List();
		}

		public static IList Find(string query, object value1, IType type)
		{
			return Find(query, new object[] { value1 }, new IType[] { type });
		}

		public static IList Find(string query)
		{
			// The empty arrays make the loop bind nothing, so the query text must contain no
			// placeholders.
			return Find(query, new object[0], new IType[0]);
		}
	}

	
}
