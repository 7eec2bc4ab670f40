// Plain stand-in for the licence server, started by hand:
//   dotnet run --project stubs/LicenseServer [port]   (default 48120; Enter stops it)
using System;

namespace LicenseServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : RefusingLicenseServer.DefaultPort;
            using (var server = new RefusingLicenseServer(port))
            {
                server.Start();
                Console.WriteLine("Licence-server stand-in (always refuses) on http://localhost:" + port + "/ - press Enter to stop.");
                Console.ReadLine();
            }
        }
    }
}
