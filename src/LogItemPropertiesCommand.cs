/*
 * Writes every property name and value of the selected Solution Explorer node to the debug log.
 * Perform hands each selected item to GetProperties, which picks the Properties collection by the
 * node's object type, and DisplayProperties logs each entry of that collection.
 */
using System;

using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.CommandBars;
using Explorer;

namespace Explorer
{
    public class LogItemPropertiesCommand : CommandBase
    {
        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="application">The application object.</param>
        public LogItemPropertiesCommand(DTE2 application) : base(application, "LogItemPropertiesMenuCaption", "LogItemPropertiesMenuTooltipText")
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Performs the command.
        /// </summary>
        public override void Perform()
        {
            _logger.Debug("Starting to perform 'LogItemPropertiesCommand' command");
            UIHierarchy solutionExplorer = Application.ToolWindows.SolutionExplorer;

            // Multiselect is not allowed so, we could not use While
            foreach (UIHierarchyItem item in (object[])solutionExplorer.SelectedItems)
            {
                // An ExplorerException from GetProperties ends the loop and leaves Perform before
                // the closing log line is written.
                DisplayProperties(GetProperties(item));
            }
            _logger.Debug("Finished to perform 'LogItemPropertiesCommand' command");
        }

        private EnvDTE.Properties GetProperties(UIHierarchyItem item)
        {           
            if (item.Object is Solution)
            {
                Solution solution = (Solution)item.Object;
                return solution.Properties;
            }
            else if (item.Object is Project)
            {
                Project project = (Project)item.Object;
                return project.Properties;
            }
            else if (item.Object is ProjectItem)
            {
                ProjectItem projectItem = (ProjectItem)item.Object;
                return projectItem.Properties;
            }
            else
            {
                // Nodes whose object is neither a Solution, a Project nor a ProjectItem get no
                // Properties collection here, so the command fails with UnknownSelectedItemType.
                throw new ExplorerException(ExplorerException.ExceptionType.UnknownSelectedItemType);
            }
        }

        private void DisplayProperties(EnvDTE.Properties properties)
        {
            foreach (EnvDTE.Property property in properties)
            {
                // Reading a value can throw for some properties, so each read is guarded and the
                // loop goes on to the next property after logging a placeholder text.
                try
                {
                    // A null value is logged as the text null rather than as an empty string, so
                    // it stays distinct from a property holding an empty value.
                    string propertyValue = "null";
                    if (property.Value != null)
                    {
                        propertyValue = property.Value.ToString();
                    }
                    _logger.DebugFormat("Name ; {0} - Value : {1}", property.Name, propertyValue);
                }
                catch (Exception)
                {
                    _logger.DebugFormat("Name ; {0} - Value : {1}", property.Name, "Unable to retrieve it");
                }
            }
        }

        #endregion
    }
}
