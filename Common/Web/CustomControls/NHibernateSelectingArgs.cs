/*
 * Cancelable event data for Selecting. It carries the HQL text, its named parameters, the select
 * arguments, and whether the call is a count query.
 */
using System.ComponentModel;
using System.Web.UI;
using Common.Data.Hibernate;

namespace Common.Web.CustomControls
{
	public class NHibernateSelectingArgs : CancelEventArgs
	{
		public NHibernateSelectingArgs(string query, NamedQueryParameterCollection parameters, DataSourceSelectArguments arguments, bool executingSelectCount)
		{
			_query = query;
			_parameters = parameters;
			_arguments = arguments;
			_executingSelectCount = executingSelectCount;
		}

		DataSourceSelectArguments _arguments;

		public DataSourceSelectArguments Arguments
		{
			get { return _arguments; }
		}

		bool _executingSelectCount;

		public bool ExecutingSelectCount
		{
			get { return _executingSelectCount; }
		}

		string _query;

		/// <summary>
		/// Query is the only member with a setter, so a handler can replace the HQL text before it
		/// is used, while the other values stay as constructed.
		/// </summary>
		public string Query
		{
			get { return _query; }
			set { _query = value; }
		}

		
		NamedQueryParameterCollection _parameters;

		public NamedQueryParameterCollection Parameters
		{
			get { return _parameters; }
		}
	}
}
