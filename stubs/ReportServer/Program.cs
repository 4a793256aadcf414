// Stand-in for the Reporting Services 2005 web service (it can't run here): starts ReportServer
// on 127.0.0.1. Usage: mono ReportServerStandIn.exe --port N --root FOLDER
using System;
using System.Threading;

namespace ReportServerStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 0;
            string root = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                else if (args[i] == "--root") root = args[i + 1];
            }
            if (root == null)
            {
                Console.Error.WriteLine("usage: ReportServerStandIn --port N --root FOLDER");
                return 2;
            }
            ReportServer server = new ReportServer(port, root);
            server.Start();
            Console.WriteLine("Reporting Services stand-in at " + server.Url);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
