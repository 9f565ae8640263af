// Stands in for Visual Studio: its root object (DTE2, ToolWindows, Events, ItemOperations and the Solution
// Explorer's UIHierarchy), the opened solution and the context menus, and the loading of the add-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using EnvDTE;
using EnvDTE80;
using Extensibility;
using Microsoft.VisualStudio.CommandBars;

namespace DevEnv
{
    public class Host
    {
        private static readonly string[] BarNames = { "Solution", "Project", "Folder", "Item", "Web Project Folder", "Web Folder", "Code Window" };

        private readonly BarList bars = new BarList(BarNames.Select(name => new Bar { Name = name }));

        public Host(string solutionPath)
        {
            Root = new Node(this, null);
            string path = Path.GetFullPath(solutionPath);
            Node solution = Root.Add(new Element(typeof(Solution), path, "Name", Path.GetFileNameWithoutExtension(path), "Path", path));
            string folder = Path.GetDirectoryName(path);
            foreach (Match project in Regex.Matches(File.ReadAllText(path), "^Project\\(\"[^\"]*\"\\)\\s*=\\s*\"([^\"]*)\",\\s*\"([^\"]*)\"", RegexOptions.Multiline))
            {
                string name = project.Groups[1].Value;
                string projectPath = Path.GetFullPath(Path.Combine(folder, project.Groups[2].Value.Replace('\\', Path.DirectorySeparatorChar)));
                if (File.Exists(projectPath))
                {
                    AddItems(solution.Add(OpenProject(name, projectPath)), Path.GetDirectoryName(projectPath), projectPath);
                }
                else if (Directory.Exists(projectPath))
                {
                    string fullPath = projectPath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                    AddItems(solution.Add(new Element(typeof(Project), fullPath, "Name", name, "FullPath", fullPath, "OpenedURL", fullPath)), fullPath, null);
                }
            }
        }

        #region What the add-in calls

        public object CommandBars
        {
            // Holds only the seven bars named in BarNames, each empty until the add-in adds to it,
            // unlike Visual Studio, whose command bars are many more and already hold their own
            // controls.
            get { return StandIn.Of<CommandBars>(bars); }
        }

        public Host DTE { get { return this; } }
        public Host ToolWindows { get { return this; } }
        public Host SolutionExplorer { get { return this; } }
        public Host Events { get { return this; } }
        public Host ItemOperations { get { return this; } }
        public Editor ActiveWindow { get; private set; }
        public bool SuppressUI { get; set; }
        public Node Root { get; private set; }

        public Node UIHierarchyItems
        {
            get { return Root; }
        }

        public object SelectedItems
        {
            get { return Root.All().Where(node => node.Selected).Select(node => StandIn.Of<UIHierarchyItem>(node)).ToArray<object>(); }
        }

        /// <summary>
        /// Only toggles the expansion of selected nodes that have children, unlike Visual Studio,
        /// where the default action on a selected file also opens it.
        /// </summary>
        public void DoDefaultAction()
        {
            foreach (Node node in Root.All().Where(node => node.Selected && node.Count > 0))
            {
                node.Expanded = !node.Expanded;
            }
        }

        public object get_CommandBarEvents(Bar control)
        {
            return StandIn.Of<CommandBarEvents>(control);
        }

        /// <summary>
        /// Only writes the URL to the console and returns null, unlike Visual Studio, which opens
        /// the URL in a browser window and returns that Window; the tests read this console line to
        /// see where the add-in navigated.
        /// </summary>
        public Window Navigate(string url, vsNavigateOptions options)
        {
            Console.WriteLine("Navigate " + url);
            return null;
        }

        #endregion

        #region What the user does

        /// <summary>Loads the add-in that Explorer.AddIn beside this program names, as Visual Studio does at startup.</summary>
        public IDTExtensibility2 LoadAddIn()
        {
            string folder = Path.GetDirectoryName(typeof(Host).Assembly.Location);
            XDocument addIn = XDocument.Load(Path.Combine(folder, "Explorer.AddIn"));
            Func<string, string> value = name => addIn.Descendants().First(element => element.Name.LocalName == name).Value;
            IDTExtensibility2 connect = (IDTExtensibility2)Assembly.LoadFrom(Path.Combine(folder, value("Assembly"))).CreateInstance(value("FullClassName"));
            Array custom = new object[0];
            connect.OnConnection(StandIn.Of<DTE2>(this), ext_ConnectMode.ext_cm_Startup, StandIn.Of<AddIn>(addIn), ref custom);
            connect.OnStartupComplete(ref custom);
            return connect;
        }

        /// <summary>Selects a solution, project or item by its path; FILE:LINE:COLUMN[:LENGTH] also opens FILE in the code window.</summary>
        public void Select(string item)
        {
            Match position = Regex.Match(item, "^(.*?):(\\d+):(\\d+)(?::(\\d+))?$");
            string path = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Root.Item(1).Element.FullName), position.Success ? position.Groups[1].Value : item));
            if (position.Success)
            {
                int length = position.Groups[4].Success ? int.Parse(position.Groups[4].Value) : 0;
                ActiveWindow = new Editor(path, int.Parse(position.Groups[2].Value), int.Parse(position.Groups[3].Value), length);
            }
            Node node = Root.All().FirstOrDefault(n => n.Element.FullName.TrimEnd(Path.DirectorySeparatorChar) == path.TrimEnd(Path.DirectorySeparatorChar));
            if (node != null)
            {
                node.Selected = true;
            }
            else if (!position.Success)
            {
                throw new ArgumentException("No item of the solution is " + path);
            }
        }

        /// <summary>Clicks the control at the end of a path such as "Project/Explorer/Open folder".</summary>
        public void Click(string menuPath)
        {
            string[] captions = menuPath.Split('/');
            Bar control = bars[captions[0]];
            foreach (string caption in captions.Skip(1))
            {
                control = control.Items.FirstOrDefault(c => c.Caption.Replace("&", "") == caption.Replace("&", ""));
                if (control == null)
                {
                    throw new ArgumentException("No menu " + menuPath);
                }
            }
            control.RaiseClick();
        }

        public void PrintTree(TextWriter output)
        {
            Root.Print(output, -1);
        }

        public void PrintMenus(TextWriter output)
        {
            foreach (Bar bar in bars.Items.Where(bar => bar.Items.Count > 0))
            {
                output.WriteLine(bar.Name);
                bar.Print(output, 1);
            }
        }

        #endregion

        private Element OpenProject(string name, string path)
        {
            XElement project = XElement.Load(path);
            Func<string, string> value = property => project.Descendants().Where(e => e.Name.LocalName == property).Select(e => e.Value).FirstOrDefault();
            string outputType = value("OutputType");
            string outputFileName = (value("AssemblyName") ?? Path.GetFileNameWithoutExtension(path)) + (outputType == "Exe" || outputType == "WinExe" ? ".exe" : ".dll");
            string targetFramework = value("TargetFramework");
            string outputPath = value("OutputPath") ?? @"bin\Debug\" + (targetFramework == null ? "" : targetFramework + @"\");
            string folder = Path.GetDirectoryName(path) + Path.DirectorySeparatorChar;
            Element element = new Element(typeof(Project), path, "Name", name, "FullPath", folder, "FileName", Path.GetFileName(path), "OutputFileName", outputFileName);
            element.ConfigurationManager = new Configuration(new PropertyList("OutputPath", outputPath));
            return element;
        }

        private void AddItems(Node parent, string folder, string projectFile)
        {
            foreach (string directory in Directory.GetDirectories(folder).OrderBy(d => d).Where(d => projectFile == null || (Path.GetFileName(d) != "bin" && Path.GetFileName(d) != "obj")))
            {
                string fullPath = directory + Path.DirectorySeparatorChar;
                AddItems(parent.Add(new Element(typeof(ProjectItem), fullPath, "Name", Path.GetFileName(directory), "FullPath", fullPath)), directory, null);
            }
            foreach (string file in Directory.GetFiles(folder).OrderBy(f => f).Where(f => f != projectFile))
            {
                parent.Add(new Element(typeof(ProjectItem), file, "Name", Path.GetFileName(file), "FullPath", file));
            }
        }
    }
}
