/*
 * Starts the executable built by the project selected in Solution Explorer. Perform passes each
 * selected project to GetAssemblyPath, which joins the project folder with the active
 * configuration's output path and output file name. ExecuteApplication then checks that the file
 * exists and ends in .exe, throwing an ExplorerException otherwise, sets the process current
 * directory to the file's folder and launches it.
 */
using System;

using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.CommandBars;
using Explorer;

using System.Diagnostics;
using System.IO;

namespace Explorer
{
    /// <summary>
    /// Executes an application.
    /// </summary>
    public class ExecuteCommand : CommandBase
    {
        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="application">The application object.</param>
        public ExecuteCommand(DTE2 application) : base(application, "ExecuteMenuCaption", "ExecuteMenuTooltipText")
        {

        }

        #endregion

        #region Methods

        /// <summary>
        /// Performs the command.
        /// </summary>
        public override void Perform()
        {
            _logger.Debug("Starting to perform 'ExecuteCommand' command");
            UIHierarchy solutionExplorer = Application.ToolWindows.SolutionExplorer;

            // Multiselect is not allowed so, we could not use While
            foreach (UIHierarchyItem item in (object[])solutionExplorer.SelectedItems)
            {
                // Items whose object is not a Project, such as the solution node, are skipped
                // without any message.
                if (item.Object is Project)
                {
                    //Only projects type can be run.
                    Project project = (Project)item.Object;
                    ExecuteApplication(GetAssemblyPath(project));
                }
            }
            _logger.Debug("Finished to perform 'ExecuteCommand' command");
        }

        private void ExecuteApplication(string assemblyPath)
        {
            _logger.DebugFormat("Starting to execute the following application : '{0}'", assemblyPath);

            // Check exists file
            if (!File.Exists(assemblyPath))
            {
                _logger.ErrorFormat("The following assembly hasn't been found : '{0}'", assemblyPath);
                throw new ExplorerException(ExplorerException.ExceptionType.AssemblyFileNotFound);
            }

            // Check is an exe
            FileInfo fileInfo = new FileInfo(assemblyPath);
            // The comparison ignores case, so App.EXE passes, while a class library's .dll fails
            // here with IncorrectOutputTypeProject.
            if (!fileInfo.Extension.Equals(".exe", StringComparison.OrdinalIgnoreCase))
            {
                _logger.Error("The extension of the assembly must be '.exe'");
                throw new ExplorerException(ExplorerException.ExceptionType.IncorrectOutputTypeProject);
            }

            // Sets current directory
            Directory.SetCurrentDirectory(GetFolderPath(assemblyPath));

            // Starts the process
            System.Diagnostics.Process.Start(assemblyPath);
            _logger.DebugFormat("Finished to execute the application");
        }

        private string GetAssemblyPath(Project project)
        {
            // OutputPath comes from the active build configuration, so switching between Debug and
            // Release changes which file is started.
            EnvDTE.Property outputPath = project.ConfigurationManager.ActiveConfiguration.Properties.Item("OutputPath");
            EnvDTE.Property outputFile = project.Properties.Item("OutputFileName");
            // The path is a plain concatenation, so it is right only when OutputPath ends with a
            // backslash: a project file in C:\Src\App with OutputPath bin\Debug\ and
            // OutputFileName App.exe gives C:\Src\App\bin\Debug\App.exe.
            return GetFolderPath(project.FullName) + @"\" + outputPath.Value + outputFile.Value;
        }

        private string GetFolderPath(string filePath)
        {
            FileInfo fileInfo = new FileInfo(filePath);
            // Returns the full path of the folder holding the file; it is used both for the
            // project file and for the executable.
            return fileInfo.Directory.FullName;
        }

        #endregion
    }
}
