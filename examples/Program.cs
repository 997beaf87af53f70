using System;
using TransLib;

namespace Example
{
	/// <summary>
	/// The host program's part: distributes a project and exports its tender file.
	/// Usage: Example.exe project-database project-id tender-file
	/// </summary>
	class Program
	{
		static int Main(string[] args)
		{
			if (args.Length != 3)
			{
				Console.WriteLine("usage: Example.exe <project database> <project id> <tender file>");
				return 2;
			}
			int prjid = int.Parse(args[1]);
			IDistributeProject pd = new ProjectDistribution();
			pd.MDBFileName = args[0];
			bool distributed = pd.DistributeProject(prjid);
			Console.WriteLine("distributed: " + distributed);
			bool exported = distributed && pd.ExportFile(prjid, args[2]);
			Console.WriteLine("exported: " + exported);
			return exported ? 0 : 1;
		}
	}
}
