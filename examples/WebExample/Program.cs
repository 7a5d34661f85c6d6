// The host's part and no more: Debian's xsp4 crashes at start under this Mono, so this program creates the
// ASP.NET application over its folder in process and serves each request named on its command line.
using System;
using System.IO;
using System.Web;
using System.Web.Hosting;

namespace WebExample
{
	public class Program : MarshalByRefObject
	{
		// Arguments: page, then query string, for each request; the HTML is printed.
		public static void Main(string[] args)
		{
			string root = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/'));
			Program host = (Program)ApplicationHost.CreateApplicationHost(typeof(Program), "/", root);
			for (int i = 0; i < args.Length; i += 2)
				Console.WriteLine(host.Process(args[i], i + 1 < args.Length ? args[i + 1] : ""));
		}

		public string Process(string page, string query)
		{
			StringWriter output = new StringWriter();
			HttpRuntime.ProcessRequest(new SimpleWorkerRequest(page, query, output));
			return output.ToString();
		}
	}
}
