using System;

namespace PDB
{
    public class Program
    {
        // Dumps the PDB file named on the command line to standard output.
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("Usage: PDB <file.pdb>");
                return 1;
            }

            PDBFile pdbFile = new PDBFile(args[0]);
            Exception error = null;
            try
            {
                pdbFile.Read();
            }
            catch (Exception e)
            {
                error = e;
            }

            // The lines logged before a failure are shown too, followed by its reason.
            foreach (string line in pdbFile.DebugLog)
            {
                Console.WriteLine(line);
            }
            if (error != null)
            {
                Console.WriteLine(error.Message);
                return 1;
            }
            return 0;
        }
    }
}
