/*
 * Builds a trial licence from the two command-line arguments, serializes it with the password,
 * reads it back and prints its fields, then edits MaxInstalls in the XML text and expects the read
 * to throw TransferObjectException. The exit code is 2 for wrong usage, 1 if the altered licence
 * was accepted and 0 if it was refused.
 */
using System;

using CYVIVEX.Licensing.Common;

namespace CYVIVEX.Licensing.Example
{
	/// <summary>
	/// Issues a 30 day trial licence for a customer, reads it back, then shows that an altered copy is refused.
	/// </summary>
	public class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length != 2)
			{
				Console.Error.WriteLine("usage: dotnet run --project example -- \"<customer name>\" \"<password>\"");
				return 2;
			}

			Surety surety = new Surety();
			surety.InstallGuid = Guid.NewGuid();
			surety.MaxInstalls = 1;
			// The machine name is the only install identifier recorded here.
			surety.InstallIdentifiers.Add(new InstallIdentifier("MachineName", Environment.MachineName));
			surety.CustomerName = args[0];
			surety.IsTrial = true;
			surety.TrialExpires = DateTime.Now.AddDays(30);
			surety.PropertyBag.Add("Edition", "Standard");

			string xml = Surety.SerializeSurety(surety, args[1]);
			Console.WriteLine(xml);

			Surety read = Surety.DeserializeSurety(xml, args[1]);
			Console.WriteLine("Customer: " + read.CustomerName);
			Console.WriteLine("Trial ends: " + read.TrialExpires);
			foreach (InstallIdentifier identifier in read.InstallIdentifiers)
				Console.WriteLine("Identifier: " + identifier.Name + " = " + identifier.Value);

			// If the XML does not hold exactly this element, altered stays equal to xml, the read
			// succeeds and the program returns 1.
			string altered = xml.Replace("<MaxInstalls>1</MaxInstalls>", "<MaxInstalls>100</MaxInstalls>");
			try
			{
				Surety.DeserializeSurety(altered, args[1]);
				Console.WriteLine("The altered licence was accepted");
				return 1;
			}
			catch (TransferObjectException ex)
			{
				Console.WriteLine("Altered MaxInstalls: " + ex.Message);
			}

			return 0;
		}
	}
}
