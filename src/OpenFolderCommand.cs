/*
 * Opens the folder that holds each item selected in Solution Explorer, using a configured file
 * manager. Perform walks the selection. GetFilePath turns each DTE object (solution, project,
 * nested project or project item) into a path, GetFolderPath reduces that path to its directory,
 * and OpenFolder starts the file manager process with a configured argument prefix. Both settings
 * are read from appConfig on every open, so a missing key or a missing executable raises an
 * ExplorerException before any process starts.
 */
using System;
using System.IO;
using EnvDTE;
using EnvDTE80;
using System.Diagnostics;
using System.Configuration;
using System.Windows.Forms;

namespace Explorer
{
    /// <summary>
    /// Handles the "OpenFolder" command
    /// </summary>
    public class OpenFolderCommand : CommandBase
    {
        public OpenFolderCommand(DTE2 application)
            : base(application, "OpenFolderMenuCaption", "OpenFolderMenuTooltipText")
        {
        }
        #region Inherited methods
        public override void Perform()
        {
            _logger.Debug("Starting to perform 'OpenFolderCommand' command");
            UIHierarchy uih = Application.ToolWindows.SolutionExplorer;
            // Every selected item opens its own file manager window; an exception on one item
            // stops the items after it.
            foreach (UIHierarchyItem item in (Array)uih.SelectedItems)
            {
                OpenFolder(GetFolderPath(item));
            }
            _logger.Debug("Finished to perform 'OpenFolderCommand' command");
        }
        #endregion
        #region Private methods
        private void OpenFolder(string folderPath)
        {
            _logger.DebugFormat("Starting to open the following folder : '{0}'", folderPath);
            // The parameter is joined to the path with no separator, so any space or switch the
            // file manager needs must be part of the configured value.
            System.Diagnostics.Process.Start(GetFileManagerPath(appConfig), GetParameter(appConfig) + folderPath);
            _logger.Debug("Finished to open the folder");
        }
        private string GetFileManagerPath(System.Configuration.Configuration appConfig)
        {
            if (appConfig.AppSettings.Settings["FileManagerPath"] == null)
            {
                _logger.Error("The 'FileManagerPath' key hasn't been found in app.config file.");
                throw new ExplorerException(ExplorerException.ExceptionType.FileManagerPathKeyNotFound);
            }
            string ret = appConfig.AppSettings.Settings["FileManagerPath"].Value;
            // Only explorer.exe, compared after trimming and lowercasing, skips the existence
            // check; any other value must be an existing file, and the untrimmed value is what
            // gets returned.
            if (!ret.Trim().ToLower().Equals("explorer.exe"))
            {
                if (!File.Exists(ret))
                {
                    _logger.Error("The file manager specified on app.config hasn't been found on your operating system.");
                    throw new ExplorerException(ExplorerException.ExceptionType.FileManagerPathNotFoundOnOperatingSystem);
                }
            }
            return ret;
        }
        private string GetParameter(System.Configuration.Configuration appConfig)
        {
            if (appConfig.AppSettings.Settings["OpenFolderCommandParameter"] == null)
            {
                _logger.Error("The 'OpenFolderCommandParameter' key hasn't been found in app.config file.");
                throw new ExplorerException(ExplorerException.ExceptionType.OpenFolderCommandParameterKeyNotFound);
            }
            return appConfig.AppSettings.Settings["OpenFolderCommandParameter"].Value;
        }
        private string GetFolderPath(UIHierarchyItem item)
        {
            FileInfo fileInfo = new FileInfo(GetFilePath(item.Object));
            // Taking the Directory drops the file name, so a solution at C:\Src\App.sln gives
            // C:\Src.
            return fileInfo.Directory.FullName;
        }
        private string GetFilePath(object o)
        {
            if (o is Solution)
            {
                Solution solution = (Solution)o;
                _logger.DebugFormat("The selected item is the '{0}' solution.", solution.FullName);
                return solution.FullName;
            }
            else if (o is Project)
            {
                Project project = (Project)o;
                _logger.DebugFormat("The selected item is the '{0}'project.", project.FullName);
                // Web projects doesn't have a ProjectPath
                if (IsWebProject(project))
                {
                    // The trailing backslash makes FileInfo treat the whole path as the directory:
                    // C:\Site becomes C:\Site\, whose Directory is C:\Site rather than C:\.
                    return project.Properties.Item("FullPath").Value.ToString() + @"\";
                }
                return project.FullName;
            }
            else if (o is ProjectItem)
            {
                ProjectItem projectItem = (ProjectItem)o;
                if (projectItem.SubProject != null)
                {
                    // A project item that wraps a project is resolved through the Project branch
                    // above.
                    return GetFilePath(projectItem.SubProject);
                }
                _logger.DebugFormat("The selected item is a '{0}' folder or a file : ", projectItem.get_FileNames(0));
                return projectItem.get_FileNames(0);
            }
            else
            {
                // Any selected object that is not a solution, project or project item ends the
                // whole command with this exception.
                throw new NullReferenceException("Full path not found for the selected item");
            }
        }
        private bool IsWebProject(Project project)
        {
            // A project counts as a web project as soon as any property is named OpenedURL;
            // otherwise it returns false after scanning every property.
            foreach (Property property in project.Properties)
            {
                if (property.Name == "OpenedURL")
                {
                    return true;
                }
            }
            return false;
        }
        #endregion
    }
}
