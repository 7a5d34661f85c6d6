/*
 * Static NHibernate helpers. They build a Configuration from app settings plus attribute-generated
 * mappings, and create the database schema from it. They resolve NHibernate types from a dotted
 * property path or a TypeCode, and run an action inside a transaction. LoadDefaultConfiguration
 * drives the mapping steps: it reads the assembly list, and each assembly is serialized to mapping
 * XML through the shared HbmSerializer.Default and fed back into the same configuration.
 */
using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Text;
using System.Web;
using log4net;
using NHibernate;
using NHibernate.Cfg;
using NHibernate.Mapping.Attributes;
using NHibernate.Metadata;
using NHibernate.Tool.hbm2ddl;
using NHibernate.Type;
using Configuration = NHibernate.Cfg.Configuration;

namespace Common.Data.Hibernate
{
    public class NHibernateUtils
    {
		private static readonly ILog _log = LogManager.GetLogger(MethodBase
			.GetCurrentMethod().DeclaringType);

    	/// <summary>
    	/// Uses the file named by the nhibernate.config app setting, or NHibernate's default
    	/// configuration source when that setting is absent. Attribute mappings are added in either
    	/// case.
    	/// </summary>
    	public static Configuration LoadDefaultConfiguration() {
            var configuration = new Configuration();

            String configFile = ConfigurationSettings.AppSettings["nhibernate.config"];
            if (configFile != null) {
            	// During a web request the setting is treated as a virtual path and mapped to a
            	// physical file; outside a request it is used as written.
            	if (HttpContext.Current != null) {
	                configFile = HttpContext.Current.Request.MapPath(configFile);
            	}

                configuration.Configure(configFile);
            }
            else {
                configuration.Configure();
            }

            ConfigureAttributeMappings(configuration);

			return configuration;
    	}

		/// <summary>
		/// The setting is split on commas only, so any spaces around a name stay part of the
		/// assembly name. A missing or empty setting adds no mappings.
		/// </summary>
		private static void ConfigureAttributeMappings(Configuration configuration) {
            string mappings = ConfigurationSettings.AppSettings["nhibernate.mapping.attributes.assemblies"];
        	if (!String.IsNullOrEmpty(mappings)) {
				string[] assemblyNames = mappings.Split(',');
				
				foreach (String assemblyName in assemblyNames)
					ProcessAttributeMappings(configuration, Assembly.LoadWithPartialName(assemblyName));
			}
		}

		private static void ProcessAttributeMappings(Configuration configuration, Assembly asm) {
			_log.Info("Process mappings in assembly: " + asm.FullName);

			MemoryStream mappingStream = new MemoryStream();
			// HbmSerializer.Default is process-wide state. Nothing here resets the values copied
			// onto it below, so an assembly without its own attribute is serialized with whatever
			// an earlier assembly set.
			HbmSerializer.Default.Validate = true;

			// Only the first assembly-level HibernateMappingAttribute is read. Each of its values
			// replaces the serializer default only when the attribute actually specifies it.
			object[] attributes = asm.GetCustomAttributes(typeof(HibernateMappingAttribute), false);

        	if (attributes.Length > 0) {
				HibernateMappingAttribute hma = (HibernateMappingAttribute)attributes[0];
				if (hma.Assembly != null)
					HbmSerializer.Default.HbmAssembly = hma.Assembly;
				if (hma.AutoImportSpecified)
					HbmSerializer.Default.HbmAutoImport = hma.AutoImport;
				if (hma.DefaultAccess != null)
					HbmSerializer.Default.HbmDefaultAccess = hma.DefaultAccess;
				if (hma.DefaultCascade != Cascade.None)
					HbmSerializer.Default.HbmDefaultCascade = hma.DefaultCascade;
				if (hma.DefaultLazySpecified)
					HbmSerializer.Default.HbmDefaultLazy = hma.DefaultLazy;
				if (hma.Namespace != null)
					HbmSerializer.Default.HbmNamespace = hma.Namespace;
				if (hma.Schema != null)
					HbmSerializer.Default.HbmSchema = hma.Schema;
			}

			HbmSerializer.Default.Serialize(mappingStream, asm);

			// Rewinds after writing; otherwise the configuration would read from the end of the
			// stream and find no mappings.
			mappingStream.Position = 0;

			try {
				configuration.AddInputStream(mappingStream);
			}
			catch (Exception ex) {
				// Puts the generated mapping XML in the message and keeps the original error as
				// the inner exception, so the rejected mapping can be inspected.
				throw new Exception(new UTF8Encoding().GetString(mappingStream.ToArray()), ex);
			}

			mappingStream.Close();
		}

		/// <summary>
		/// Resolves a dotted path one segment at a time. Example: for "Customer.Address" on Order,
		/// the type of Order.Customer is found first. Then Customer's metadata is used to find the
		/// Address type.
		/// </summary>
		public static IType GetPropertyType(ISessionFactory sessionFactory, Type classType, string propertyName)
        {
            string[] propertyNames = propertyName.Split('.');

            IClassMetadata classMetadata = sessionFactory.GetClassMetadata(classType);
            IType type = null;

            foreach (string pName in propertyNames)
            {
                if (classMetadata == null)
                {
                    // Reached from the second segment on: it loads metadata for the class returned
                    // by the previous segment's type.
                    classMetadata = sessionFactory.GetClassMetadata(type.ReturnedClass);
                }
                // The literal segment "id" selects the identifier type, whatever the identifier
                // property is actually called.
                if ("id".Equals(pName))
                {
                    type = classMetadata.IdentifierType;
                }
                else
                {
                    type = classMetadata.GetPropertyType(pName);
                }
                classMetadata = null;
            }

            return type;
        }

        /// <summary>
        /// Maps the primitive TypeCodes and String to NHibernate types. Empty, Object, DBNull and
        /// any other code give null.
        /// </summary>
        public static IType GetType(TypeCode typeCode)
        {
            switch (typeCode)
            {
                case TypeCode.Boolean:
                    return NHibernateUtil.Boolean;

                case TypeCode.Byte:
                    return NHibernateUtil.Byte;

                case TypeCode.Char:
                    return NHibernateUtil.Character;

                case TypeCode.DateTime:
                    return NHibernateUtil.DateTime;

                case TypeCode.Decimal:
                    return NHibernateUtil.Decimal;

                case TypeCode.Double:
                    return NHibernateUtil.Double;

                case TypeCode.Int16:
                    return NHibernateUtil.Int16;

                case TypeCode.Int32:
                    return NHibernateUtil.Int32;

                case TypeCode.Int64:
                    return NHibernateUtil.Int64;

                case TypeCode.SByte:
                    return NHibernateUtil.SByte;

                case TypeCode.Single:
                    return NHibernateUtil.Single;

                case TypeCode.String:
                    return NHibernateUtil.String;

                case TypeCode.UInt16:
                    return NHibernateUtil.UInt16;

                case TypeCode.UInt32:
                    return NHibernateUtil.UInt32;

                case TypeCode.UInt64:
                    return NHibernateUtil.UInt64;

                default:
                    return null;
            }
        }

        public static void CreateDatabase(Configuration configuration)
        {
            var export = new SchemaExport(configuration);
            // With both flags true, the generated DDL is written out as a script and also executed
            // against the configured database.
            export.Create(true, true);
        }

        public static void DoInTransaction(ISession session, Action<ISession> action) {
    		// When a transaction is already active, the action simply joins it; commit and
    		// rollback are left to whoever began it.
    		if (session.Transaction != null && session.Transaction.IsActive) {
    			action.Invoke(session);
    		}
    		else {
    			var tx = session.BeginTransaction();
				try {
					action.Invoke(session);
	    			tx.Commit();
				}
				catch (Exception) {
					// Rolls back on any exception, then rethrows with the original stack trace
					// intact.
					tx.Rollback();
					throw;
				}
    		}
    	} 
    }
}
