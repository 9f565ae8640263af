// Stands in for Visual Studio: DevEnv.exe SOLUTION [MENU-PATH ITEM...] loads the add-in, opens the solution
// and, with a menu path, selects the items and clicks that menu.
using System;
using System.Linq;

namespace DevEnv
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0 || args.Length == 2)
            {
                Console.Error.WriteLine("usage: DevEnv.exe SOLUTION [MENU-PATH ITEM...]");
                return 2;
            }
            try
            {
                Host host = new Host(args[0]);
                host.LoadAddIn();
                if (args.Length == 1)
                {
                    host.PrintTree(Console.Out);
                    host.PrintMenus(Console.Out);
                    return 0;
                }
                foreach (string item in args.Skip(2))
                {
                    host.Select(item);
                }
                host.Click(args[1]);
                host.PrintTree(Console.Out);
                return 0;
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + e.Message);
                return 1;
            }
        }
    }
}
