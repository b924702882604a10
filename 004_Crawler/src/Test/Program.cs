/*
 * Builds a TestClient from the command-line arguments and starts it.
 */
namespace Test
{
    class Program
    {
        static void Main(string[] args)
        {
            new Crawler.TestClient(args).Start();
        }
    }
}
