using System;

using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.CommandBars;
using Explorer;

namespace Explorer
{
    /// <summary>
    /// Writes the name of every command bar of the application to the debug log.
    /// </summary>
    public class LogCommandBarsCommand : CommandBase
    {
        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="application">The application object.</param>
        public LogCommandBarsCommand(DTE2 application) : base(application, "LogCommandBarsMenuCaption", "LogCommandBarsMenuTooltipText")
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Performs the command.
        /// </summary>
        public override void Perform()
        {
            _logger.Debug("Starting to perform 'LogCommandBarsCommand' command");
            foreach (CommandBar commandBar in (CommandBars)Application.CommandBars)
            {
                _logger.DebugFormat("CommandBar : {0}", commandBar.Name);
            }
            _logger.Debug("Finished to perform 'LogCommandBarsCommand' command");
        }

        #endregion
    }
}
