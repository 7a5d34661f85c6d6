// Stub: a plain stand-in for NHibernate.Mapping.Attributes, which the package registry does not serve.
// It maps no class: HbmSerializer writes one empty <hibernate-mapping> carrying the Hbm* settings as its
// attributes, so that mappings come from .hbm.xml files while the library's attribute settings still apply.
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;

namespace NHibernate.Mapping.Attributes
{
	public enum Cascade
	{
		None,
		All,
		AllDeleteOrphan,
		SaveUpdate,
		Delete,
		DeleteOrphan
	}

	[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
	public class HibernateMappingAttribute : Attribute
	{
		private string _assembly;
		private bool _autoImport = true;
		private bool _autoImportSpecified;
		private string _defaultAccess;
		private Cascade _defaultCascade = Cascade.None;
		private bool _defaultLazy = true;
		private bool _defaultLazySpecified;
		private string _namespace;
		private string _schema;

		public string Assembly { get { return _assembly; } set { _assembly = value; } }

		public bool AutoImport { get { return _autoImport; } set { _autoImport = value; _autoImportSpecified = true; } }

		public bool AutoImportSpecified { get { return _autoImportSpecified; } set { _autoImportSpecified = value; } }

		public string DefaultAccess { get { return _defaultAccess; } set { _defaultAccess = value; } }

		public Cascade DefaultCascade { get { return _defaultCascade; } set { _defaultCascade = value; } }

		public bool DefaultLazy { get { return _defaultLazy; } set { _defaultLazy = value; _defaultLazySpecified = true; } }

		public bool DefaultLazySpecified { get { return _defaultLazySpecified; } set { _defaultLazySpecified = value; } }

		public string Namespace { get { return _namespace; } set { _namespace = value; } }

		public string Schema { get { return _schema; } set { _schema = value; } }
	}

	public class HbmSerializer
	{
		private static readonly HbmSerializer _default = new HbmSerializer();

		public static HbmSerializer Default { get { return _default; } }

		/// <summary>
		/// Validate is stored but never read, so no schema check runs; the real serializer checks
		/// its output against the NHibernate mapping schema when this is true.
		/// </summary>
		private bool _validate;
		private string _hbmAssembly;
		private bool? _hbmAutoImport;
		private string _hbmDefaultAccess;
		private Cascade _hbmDefaultCascade = Cascade.None;
		private bool? _hbmDefaultLazy;
		private string _hbmNamespace;
		private string _hbmSchema;

		public bool Validate { get { return _validate; } set { _validate = value; } }

		public string HbmAssembly { get { return _hbmAssembly; } set { _hbmAssembly = value; } }

		public bool HbmAutoImport { get { return _hbmAutoImport ?? true; } set { _hbmAutoImport = value; } }

		public string HbmDefaultAccess { get { return _hbmDefaultAccess; } set { _hbmDefaultAccess = value; } }

		public Cascade HbmDefaultCascade { get { return _hbmDefaultCascade; } set { _hbmDefaultCascade = value; } }

		public bool HbmDefaultLazy { get { return _hbmDefaultLazy ?? true; } set { _hbmDefaultLazy = value; } }

		public string HbmNamespace { get { return _hbmNamespace; } set { _hbmNamespace = value; } }

		public string HbmSchema { get { return _hbmSchema; } set { _hbmSchema = value; } }

		/// <summary>
		/// The assembly argument is ignored, unlike the real serializer, which writes a class
		/// mapping for each attributed type it finds there.
		/// </summary>
		public void Serialize(Stream stream, Assembly assembly)
		{
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.CloseOutput = false;
			using (XmlWriter writer = XmlWriter.Create(stream, settings))
			{
				writer.WriteStartElement("hibernate-mapping", "urn:nhibernate-mapping-2.2");
				Write(writer, "schema", _hbmSchema);
				Write(writer, "default-cascade", _hbmDefaultCascade == Cascade.None ? null
					: Regex.Replace(_hbmDefaultCascade.ToString(), "(?<=.)([A-Z])", "-$1").ToLowerInvariant());
				Write(writer, "default-access", _hbmDefaultAccess);
				Write(writer, "default-lazy", _hbmDefaultLazy.HasValue ? XmlConvert.ToString(_hbmDefaultLazy.Value) : null);
				Write(writer, "auto-import", _hbmAutoImport.HasValue ? XmlConvert.ToString(_hbmAutoImport.Value) : null);
				Write(writer, "assembly", _hbmAssembly);
				Write(writer, "namespace", _hbmNamespace);
				writer.WriteEndElement();
			}
		}

		private static void Write(XmlWriter writer, string name, string value)
		{
			if (value != null) writer.WriteAttributeString(name, value);
		}
	}
}
