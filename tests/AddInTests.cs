using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using DevEnv;

using Xunit;

namespace Explorer.Tests
{
    /// <summary>
    /// Loads the add-in through Connect on the Visual Studio stand-in, over a small solution made for each test,
    /// and clicks its menus as the host does.
    /// </summary>
    public class AddInTests : IDisposable
    {
        private static readonly string AddInFolder = Path.GetDirectoryName(typeof(Connect).Assembly.Location);
        private static readonly string ConfigPath = Path.Combine(AddInFolder, "Explorer.dll.config");
        private static readonly string UrlsPath = Path.Combine(AddInFolder, "SearchEngineUrls.xml");
        private static readonly string LogPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Explorer.log");

        /// <summary>
        /// xUnit builds a new instance for each test, so these are read once per test, and Dispose
        /// can put back whatever that test rewrote.
        /// </summary>
        private readonly string config = File.ReadAllText(ConfigPath);
        private readonly string urls = File.ReadAllText(UrlsPath);
        private readonly string currentDirectory = Environment.CurrentDirectory;
        /// <summary>
        /// A new folder per test, so the scripts, outputs and files that started programs write in
        /// one test never reach another.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "explorer-" + Guid.NewGuid().ToString("N"));
        private Host host;

        public AddInTests()
        {
            // Site's path ends in a separator and names no project file, so Host adds it as a
            // folder project whose items are its files; App and Lib are read as project files,
            // whose own .csproj, bin and obj are left out of the tree.
            Write("Sample.sln", "Project(\"{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}\") = \"App\", \"App\\App.csproj\", \"{1}\"\nEndProject\n"
                + "Project(\"{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}\") = \"Lib\", \"Lib\\Lib.csproj\", \"{2}\"\nEndProject\n"
                + "Project(\"{E24C65DC-7377-472B-9ABA-BC803B73C61A}\") = \"Site\", \"Site\\\", \"{3}\"\nEndProject\n");
            // With OutputType Exe and no OutputPath, Host makes App's output App.exe under
            // bin\Debug\net48\; Lib, with no OutputType, gets Lib.dll under the same kind of
            // folder.
            Write("App/App.csproj", "<Project><PropertyGroup><OutputType>Exe</OutputType><TargetFramework>net48</TargetFramework></PropertyGroup></Project>");
            Write("App/Util/Helper.cs", "class Helper\n{\n    void Run() { System.Console.WriteLine(value); }\n\n    int x;\n}\n");
            Write("Lib/Lib.csproj", "<Project><PropertyGroup><TargetFramework>net48</TargetFramework></PropertyGroup></Project>");
            Write("Site/Default.html", "<html></html>");
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = currentDirectory;
            // Restore leaves a file alone when the test didn't change it, so log4net sees no
            // change to its configuration.
            Restore(ConfigPath, config);
            Restore(UrlsPath, urls);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void LoadingAddsTheExplorerPopupsAndOneSearchEntryPerEngine()
        {
            // Only the log written while loading is searched, so lines from earlier tests in the
            // same log file can't satisfy the assertion.
            string log = LogOf(() => Load());
            StringWriter menus = new StringWriter();
            host.PrintMenus(menus);
            // Each engine of the real file is expected at depth 3, indented six spaces, under Code
            // Window, &Explorer, Search help on web; the non-empty check keeps the test from
            // passing on a file with no engines.
            string engines = string.Concat(XDocument.Load(UrlsPath).Descendants("SearchEngineUrl").Select(e => "      " + e.Attribute("Name").Value + "\n"));
            Assert.NotEqual("", engines);
            // The Item bar is missing because it stays empty and PrintMenus skips bars without
            // controls; popups end in " >" and each level adds two spaces.
            Assert.Equal("Solution\n  &Explorer >\n    Open folder\n    Collapse\n    Log CommandBars\n    Log item properties\n"
                + "Project\n  &Explorer >\n    Open folder\n    Collapse\n    Execute\n"
                + "Folder\n  &Explorer >\n    Open folder\n"
                + "Web Project Folder\n  &Explorer >\n    Open folder\n"
                + "Web Folder\n  &Explorer >\n    Open folder\n"
                + "Code Window\n  &Explorer >\n    Search help on web >\n" + engines, menus.ToString());
            Assert.Contains("Log4Net initialization done", log);
        }

        [Fact]
        public void LoadingReportsAMissingOrUnreadableSearchEngineFile()
        {
            // Dispose writes the file back from the text read in the constructor even though it no
            // longer exists.
            File.Delete(UrlsPath);
            Assert.Equal("SearchEngineUrls.xml file hasn't been found.", Assert.Throws<ExplorerException>(() => Load()).Message);

            // A file that declares a DTD must be refused; the message carries the
            // InvalidOperationException type name and mentions DTD.
            File.WriteAllText(UrlsPath, "<?xml version=\"1.0\"?>\n<!DOCTYPE SearchEngineUrlsFile [<!ENTITY e \"x\">]>\n<SearchEngineUrlsFile />");
            string message = Assert.Throws<ExplorerException>(() => Load()).Message;
            Assert.StartsWith("Unable to load SearchEngineUrls.xml file : System.InvalidOperationException", message);
            Assert.Contains("DTD", message);
        }

        [Fact]
        public void CommandFactoryRejectsAnUnknownName()
        {
            Assert.Throws<ArgumentException>(() => CommandFactory.Create("SearchHelpOnWebCommmand", null));
        }

        [Fact]
        public void OpenFolderStartsTheFileManagerWithTheParameterAndTheFolderOfEachSelectedItem()
        {
            string opened = Path.Combine(folder, "opened.txt");
            // The script appends its first argument to opened.txt; the expected lines show the
            // configured parameter and the folder arriving joined as that one argument.
            Configure(Executable("fm.sh", "#!/bin/sh\necho \"$1\" >> " + opened + "\n"), "--folder=");
            Click("Solution/Explorer/Open folder", "Sample.sln", "App/App.csproj", "Site", "App/Util", "App/Util/Helper.cs");
            // Sample.sln gives the solution folder, App.csproj its project folder, Site and
            // App/Util their own folders, and Helper.cs the folder it lies in, so App/Util comes
            // twice: one line per selected item, five in all.
            string[] folders = { "", "/App", "/Site", "/App/Util", "/App/Util" };
            // Each item starts its own process, so lines arrive in any order and both sides are
            // sorted before comparing.
            Assert.Equal(folders.Select(f => "--folder=" + folder + f).OrderBy(f => f), WaitForLines(opened, 5).OrderBy(f => f));
        }

        [Fact]
        public void OpenFolderReportsAMissingSettingOrFileManager()
        {
            string fileManager = Executable("fm.sh", "#!/bin/sh\n");
            // The three cases are no FileManagerPath key, a path with no
            // OpenFolderCommandParameter key, and a parameter with a path to no file.
            Assert.Equal("The file manager path key hasn't been found in the configuration.", OpenFolderError(null, ""));
            Assert.Equal("The OpenFolder command needs parameters and one of them must be a FileManagerPathKey.", OpenFolderError(fileManager, null));
            Assert.Equal("The file manager path hasn't been found on the operating system.", OpenFolderError(fileManager + ".missing", ""));
        }

        [Fact]
        public void CollapseCollapsesEveryNodeUnderTheSolution()
        {
            Click("Solution/Explorer/Collapse", "App/Util/Helper.cs");
            Node solution = host.Root.Item(1);
            Assert.True(solution.Selected);
            // Under the solution, App, App/Util and Site have children; Lib has none because its
            // only file, Lib.csproj, is left out of the tree, so exactly three nodes must end up
            // collapsed.
            Assert.Equal(3, solution.All().Count(node => node.Count > 0));
            Assert.All(solution.All().Where(node => node.Count > 0), node => Assert.False(node.Expanded));
        }

        [Fact]
        public void ExecuteStartsTheProjectOutputInItsFolder()
        {
            string started = Path.Combine(folder, "started.txt");
            // The script stands at the path Host derives for App's output and writes its working
            // directory, which must be that output folder.
            Executable("App/bin/Debug/net48/App.exe", "#!/bin/sh\npwd > " + started + "\n");
            Click("Project/Explorer/Execute", "App/App.csproj");
            Assert.Equal(Path.Combine(folder, "App/bin/Debug/net48"), WaitForLines(started, 1).Single());
        }

        [Fact]
        public void ExecuteReportsAMissingOutputAndALibrary()
        {
            // Before any output exists App.exe is missing; an empty Lib.dll at Lib's derived path
            // is then found but refused because it is no .exe.
            Assert.Equal("The assembly hasn't been found.", Assert.Throws<ExplorerException>(() => Click("Project/Explorer/Execute", "App/App.csproj")).Message);
            Write("Lib/bin/Debug/net48/Lib.dll", "");
            Assert.Equal("Incorrect output type project : assembly must be an executable (.exe).", Assert.Throws<ExplorerException>(() => Click("Project/Explorer/Execute", "Lib/Lib.csproj")).Message);
        }

        [Fact]
        public void LogCommandBarsWritesTheNameOfEachCommandBar()
        {
            string log = LogOf(() => Click("Solution/Explorer/Log CommandBars", "Sample.sln"));
            Assert.Contains("CommandBar : Solution", log);
            Assert.Contains("CommandBar : Web Project Folder", log);
            Assert.Contains("CommandBar : Code Window", log);
        }

        [Fact]
        public void LogItemPropertiesWritesEachPropertyOfEachSelectedItem()
        {
            string log = LogOf(() => Click("Solution/Explorer/Log item properties", "App/App.csproj", "App/Util/Helper.cs"));
            Assert.Contains("Name ; OutputFileName - Value : App.exe", log);
            Assert.Contains("Name ; FullPath - Value : " + Path.Combine(folder, "App/Util/Helper.cs"), log);
        }

        [Fact]
        public void LogItemPropertiesRejectsAnItemThatIsNoSolutionProjectOrProjectItem()
        {
            Load();
            // An element of kind Window can't be selected by path, so the node is added under the
            // solution and selected directly, then the menu is clicked without reloading the host.
            host.Root.Item(1).Add(new Element(typeof(EnvDTE.Window), "Output", "Name", "Output")).Selected = true;
            Assert.Equal("Can't execute neither a folder, a solution folder, nor a file : only projects can be executed",
                Assert.Throws<ExplorerException>(() => host.Click("Solution/Explorer/Log item properties")).Message);
        }

        [Fact]
        public void SearchHelpOnWebNavigatesToTheEngineWithTheSelectedText()
        {
            Assert.Equal(new[] { "Navigate https://www.bing.com/search?q=Run()+%7b+System" }, Navigated("Bing", "App/Util/Helper.cs:3:10:14"));
        }

        [Theory]
        [InlineData("3:32", "Console")] // the word on the left of the caret
        [InlineData("3:43", "value")] // a single character on the left, so the word on the right
        [InlineData("4:1", null)] // a blank line
        [InlineData("5:10", null)] // a one-character word
        public void SearchHelpOnWebTakesTheWordAtTheCaret(string caret, string word)
        {
            string[] navigated = Navigated("Google", "App/Util/Helper.cs:" + caret);
            Assert.Equal(word == null ? new string[0] : new[] { "Navigate https://www.google.com/search?q=" + word }, navigated);
        }

        private string Write(string path, string text)
        {
            string fullPath = Path.Combine(folder, path);
            Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
            File.WriteAllText(fullPath, text);
            return fullPath;
        }

        private string Executable(string path, string text)
        {
            string fullPath = Write(path, text);
            // chmod makes the shell script runnable, so these tests need a Unix system with sh and
            // chmod.
            Process.Start("chmod", "+x " + fullPath).WaitForExit();
            return fullPath;
        }

        private void Configure(string fileManagerPath, string parameter)
        {
            XDocument document = XDocument.Load(ConfigPath);
            XElement settings = document.Root.Element("appSettings");
            // Every setting is cleared first, so a null argument leaves its key out altogether,
            // while an empty string keeps the key with an empty value.
            settings.RemoveNodes();
            if (fileManagerPath != null)
            {
                settings.Add(new XElement("add", new XAttribute("key", "FileManagerPath"), new XAttribute("value", fileManagerPath)));
            }
            if (parameter != null)
            {
                settings.Add(new XElement("add", new XAttribute("key", "OpenFolderCommandParameter"), new XAttribute("value", parameter)));
            }
            Restore(ConfigPath, document.ToString());
        }

        // Writes the file unless it holds the text already. log4net watches Explorer.dll.config and reads it
        // again when it changes: waits while it does.
        private static void Restore(string path, string text)
        {
            if (File.Exists(path) && File.ReadAllText(path) == text)
            {
                return;
            }
            // The filter lets the IOException through once i reaches 50: up to 51 tries, 100 ms
            // apart, about five seconds in all.
            for (int i = 0; ; i++)
            {
                try
                {
                    File.WriteAllText(path, text);
                    return;
                }
                catch (IOException) when (i < 50)
                {
                    Thread.Sleep(100);
                }
            }
        }

        private void Load()
        {
            // Each call builds a new Host, so selections from an earlier load in the same test are
            // gone.
            host = new Host(Path.Combine(folder, "Sample.sln"));
            host.LoadAddIn();
        }

        private void Click(string menuPath, params string[] items)
        {
            Load();
            // Select only sets Selected and never clears other nodes, so every listed item stays
            // selected for the click.
            foreach (string item in items)
            {
                host.Select(item);
            }
            host.Click(menuPath);
        }

        private string OpenFolderError(string fileManagerPath, string parameter)
        {
            Configure(fileManagerPath, parameter);
            return Assert.Throws<ExplorerException>(() => Click("Solution/Explorer/Open folder", "Sample.sln")).Message;
        }

        private string[] Navigated(string engine, string item)
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                Click("Code Window/Explorer/Search help on web/" + engine, item);
            }
            finally
            {
                Console.SetOut(console);
            }
            // Splitting on \n with RemoveEmptyEntries turns no navigation into an empty array.
            return output.ToString().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private static string LogOf(Action action)
        {
            // The log's length before the action is where reading starts, so only what the action
            // appended comes back; with no log yet, reading starts at 0.
            long start = File.Exists(LogPath) ? new FileInfo(LogPath).Length : 0;
            action();
            // ReadWrite and Delete sharing let the file be opened while the logger may still hold
            // it open for writing.
            using (FileStream log = new FileStream(LogPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            {
                log.Seek(start, SeekOrigin.Begin);
                return new StreamReader(log).ReadToEnd();
            }
        }

        // The started programs run on their own: waits until they have written their lines.
        private static string[] WaitForLines(string path, int count)
        {
            // Polls up to 100 times, 100 ms apart, about ten seconds; after that the file is read
            // as it is, and a file never written throws FileNotFoundException.
            for (int i = 0; i < 100 && (!File.Exists(path) || File.ReadAllLines(path).Length < count); i++)
            {
                Thread.Sleep(100);
            }
            return File.ReadAllLines(path);
        }
    }
}
