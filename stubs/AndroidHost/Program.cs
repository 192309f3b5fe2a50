// Starts the phone with the app and reads its commands, one a line, from standard input.
using System;
using System.Text;

namespace AndroidHost
{
    static class Program
    {
        static int Main(string[] args)
        {
            string dataDir = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--data" && i + 1 < args.Length)
                    dataDir = args[++i];
                else if (args[i].StartsWith("--data="))
                    dataDir = args[i].Substring("--data=".Length);
                else
                {
                    Console.Error.WriteLine("usage: AndroidHost [--data DIR]");
                    return 2;
                }
            }
            Console.InputEncoding = Encoding.UTF8;
            Console.OutputEncoding = Encoding.UTF8;
            using (var phone = new Phone())
            {
                Console.Write(phone.Start(dataDir));
                string line;
                while (!phone.Finished && (line = Console.ReadLine()) != null)
                {
                    if (Console.IsInputRedirected)
                        Console.WriteLine("> " + line);
                    Console.Write(phone.Run(line));
                }
            }
            return 0;
        }
    }
}
