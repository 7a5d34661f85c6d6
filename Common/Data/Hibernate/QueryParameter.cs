/*
 * Holds the name, value and optional NHibernate type of one query parameter. A null Type makes
 * NamedQueryParameterCollection.Apply let NHibernate infer the type from the value.
 */
using NHibernate;
using NHibernate.Type;

namespace Common.Data.Hibernate
{
    public class QueryParameter
    {
        private string _name;
        private object _value;
        private IType _type;

        public QueryParameter(string name, object value, IType type)
        {
            Name = name;
            Value = value;
            Type = type;
        }

        public virtual string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public virtual object Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public virtual IType Type
        {
            get { return _type; }
            set { _type = value; }
        }
    }
} 
