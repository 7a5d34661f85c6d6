/*
 * Event data classes carrying one entity. NHibernateEntityEventArgs lets handlers replace Entity,
 * which CreateNewInstance relies on for ObjectCreating. NHibernateEntityCancelEventArgs fixes
 * Entity at construction and adds the Cancel flag.
 */
using System;
using System.ComponentModel;

namespace Common.Web.CustomControls
{
	public class NHibernateEntityEventArgs : EventArgs
	{
		public NHibernateEntityEventArgs(object entity)
		{
			_entity = entity;
		}

		private object _entity;
		
		public object Entity
		{
			get { return _entity; }
			set { _entity = value; }
		}
	}

	public class NHibernateEntityCancelEventArgs : CancelEventArgs
	{
		public NHibernateEntityCancelEventArgs(object entity)
		{
			_entity = entity;
		}

		private object _entity;
		
		public object Entity
		{
			get { return _entity; }
		}
	}
}
