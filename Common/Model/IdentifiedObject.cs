/*
 * Base for entities keyed by an Id of type IDType. An object counts as persisted once its Id
 * differs from the type's default. Persisted objects compare and hash by Id, while unpersisted
 * ones fall back to reference identity.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Common.Model
{
	[Serializable]
	public class IdentifiedObject<IDType>
	{
		private IDType id;

		virtual public IDType Id
		{
			get { return id; }
			set { id = value; }
		}

		[Browsable(false)]
		public virtual bool IsPersisted
		{
			// For an int Id, 0 means not persisted; for a string or other reference Id, null does.
			get { return !EqualityComparer<IDType>.Default.Equals(id, default(IDType)); }
		}

		#region implicit comparer
		
		public override bool Equals(object obj)
		{
			// The same reference is always equal. Otherwise obj must be an instance of this
			// object's runtime type or a subclass of it, and this object must be persisted, so two
			// unsaved objects with the default Id are never equal.
			if (base.Equals(obj))
				return true;
			else if (obj != null && GetType().IsInstanceOfType(obj))
			{
				// Two persisted objects are equal if they have the same id and are of the same Type
				IdentifiedObject<IDType> that = (IdentifiedObject<IDType>)obj;
				return IsPersisted && EqualityComparer<IDType>.Default.Equals(this.Id, that.Id);
			}
			else
				return false;
		}

		public override int GetHashCode()
		{
			// Matches Equals: persisted objects with equal Ids hash alike. The hash changes when
			// an object first gets an Id, so it should not sit in a hash set while it is being
			// saved.
			return IsPersisted ? Id.GetHashCode() : base.GetHashCode();
		}
		#endregion
	}
}
