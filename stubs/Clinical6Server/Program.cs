/*
 * The study API stand-in: starts the server (dotnet run -- --urls http://127.0.0.1:5080) and runs
 * it until it is stopped.
 */
namespace Clinical6Server
{
    static class Program
    {
        public static async Task Main(string[] args)
        {
            await StudyServer.Create(args).RunAsync();
        }
    }
}
