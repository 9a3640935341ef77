// Stand-in for the hosting of the game's web services: starts StandInServers from a settings file and runs until killed.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]

namespace WebServers
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string settingsPath = args.Length > 0 ? Path.GetFullPath(args[0]) : Path.Combine(AppContext.BaseDirectory, "settings.json");
            StandInServers servers = StandInServers.Start(settingsPath);
            Console.WriteLine("Stand-in web servers listening on http://127.0.0.1:" + servers.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
