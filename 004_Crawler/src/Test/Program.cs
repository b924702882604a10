namespace Test
{
    class Program
    {
        static void Main(string[] args)
        {
            // The version line, as the crawler client and the marshaller print it.
            Crawler.Logging.WriteInformational("Distributed Web Crawler Test Client/{0}",
                System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());
            // Invalid arguments, including the help switch, throw from the constructor before
            // Start runs.
            new Crawler.TestClient(args).Start();
        }
    }
}
