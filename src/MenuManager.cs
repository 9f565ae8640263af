using System;
using System.Collections.Generic;
using System.Reflection;

using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.CommandBars;

using log4net;

namespace Explorer
{
    /// <summary>
    /// Adds the popup menus and the command menus of the add-in to the host's command bars.
    /// </summary>
    public class MenuManager
    {
        #region Attributes

        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        // The application object.
        private DTE2 application = null;

        // The click events of the command menus, kept referenced so that the host keeps raising them.
        private List<CommandBarEvents> commandBarEvents = new List<CommandBarEvents>();

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="application">The application object.</param>
        public MenuManager(DTE2 application)
        {
            this.application = application;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Creates a popup menu at the end of a command bar of the host.
        /// </summary>
        /// <param name="commandBarName">The name of the command bar.</param>
        /// <param name="caption">The caption of the popup menu.</param>
        /// <returns>The popup menu, or null when the host has no command bar of that name.</returns>
        public CommandBarPopup CreatePopupMenu(string commandBarName, string caption)
        {
            CommandBar commandBar;
            try
            {
                commandBar = ((CommandBars)application.CommandBars)[commandBarName];
            }
            catch (ArgumentException)
            {
                _logger.ErrorFormat("The '{0}' command bar hasn't been found.", commandBarName);
                return null;
            }
            return CreatePopupMenu(commandBar.Controls, caption, Type.Missing);
        }

        /// <summary>
        /// Creates a popup menu inside another popup menu.
        /// </summary>
        /// <param name="popupMenu">The father menu.</param>
        /// <param name="caption">The caption of the popup menu.</param>
        /// <param name="position">The 1-based position of the popup menu in the father menu.</param>
        /// <returns>The popup menu.</returns>
        public CommandBarPopup CreatePopupMenu(CommandBarPopup popupMenu, string caption, int position)
        {
            return CreatePopupMenu(popupMenu.Controls, caption, position);
        }

        /// <summary>
        /// Adds a command menu which performs the command when it is clicked.
        /// </summary>
        /// <param name="popupMenu">The father menu.</param>
        /// <param name="command">The command.</param>
        /// <param name="position">The 1-based position of the command in the father menu.</param>
        public void AddCommandMenu(CommandBarPopup popupMenu, CommandBase command, int position)
        {
            CommandBarControl control = popupMenu.Controls.Add(MsoControlType.msoControlButton, Type.Missing, Type.Missing, position, true);
            control.Caption = command.Caption;
            control.TooltipText = command.TooltipText;
            control.Tag = command.Id.ToString();

            CommandBarEvents events = (CommandBarEvents)application.Events.get_CommandBarEvents(control);
            events.Click += delegate(object commandBarControl, ref bool handled, ref bool cancelDefault)
            {
                command.Perform();
            };
            commandBarEvents.Add(events);
            _logger.DebugFormat("The '{0}' command menu has been added.", command.Caption);
        }

        private CommandBarPopup CreatePopupMenu(CommandBarControls controls, string caption, object position)
        {
            CommandBarPopup popupMenu = (CommandBarPopup)controls.Add(MsoControlType.msoControlPopup, Type.Missing, Type.Missing, position, true);
            popupMenu.Caption = caption;
            return popupMenu;
        }

        #endregion
    }
}
