/*
 * Turns a command name into a new command object bound to the given DTE2 application, and logs
 * each creation. The switch compares the name exactly, case included, against six fixed strings,
 * and every call builds a fresh instance. An unrecognised name is logged as an error and rejected
 * with an ArgumentException.
 */
using System;
using System.Reflection;
using EnvDTE;
using EnvDTE80;
using log4net;

namespace Explorer
{
    /// <summary>
    /// Creates a command based on its name, with the applications as a parameter.
    /// </summary>
    public class CommandFactory
    {
        /// <summary>
        /// Logger named after CommandFactory itself, found through reflection on the current
        /// method's declaring type.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        #region Public methods
        public static CommandBase Create(string name, DTE2 application)
        {
            switch (name)
            {
                case "OpenFolderCommand":
                    _logger.Debug("OpenFolder command created");
                    return new OpenFolderCommand(application);
                case "ExecuteCommand":
                    _logger.Debug("Execute command created");
                    return new ExecuteCommand(application);
                case "CollapseCommand":
                    _logger.Debug("Collapse command created");
                    return new CollapseCommand(application);
                case "SearchHelpOnWebCommand":
                    _logger.Debug("SearchHelpOnWeb command created");
                    return new SearchHelpOnWebCommmand(application);
                case "LogCommandBarsCommand":
                    _logger.Debug("LogCommandBars command created");
                    return new LogCommandBarsCommand(application);
                case "LogItemPropertiesCommand":
                    _logger.Debug("LogItemProperties command created");
                    return new LogItemPropertiesCommand(application);
                default:
                    // Unknown names, including null or empty strings, fall through to here; the
                    // message quotes the name so a misspelt entry can be spotted.
                    _logger.ErrorFormat("Error when creating a command. No command has been found with the following name : '{0}'", name);
                    throw new ArgumentException(string.Format("No command has been found with the following name : '{0}'", name));
            }
        }
        #endregion

    }
}
