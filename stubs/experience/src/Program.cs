// Stand-in for the launch-tracking helper experience.exe that WelteTra starts hidden at every
// launch with the tracking URL (appSettings "launch_url") as its only argument: it sends one GET
// to that URL and ends; any failure is ignored, as tracking must never disturb the program.
using System;
using System.Net.Http;

namespace Experience
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length == 0 || !Uri.TryCreate(args[0], UriKind.Absolute, out Uri url))
                return 1;
            try
            {
                using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) })
                using (var response = client.GetAsync(url).Result)
                    return response.IsSuccessStatusCode ? 0 : 2;
            }
            catch (Exception)
            {
                return 3;
            }
        }
    }
}
