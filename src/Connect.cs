using System;
using System.Collections.Generic;
using System.Text;
using Extensibility;
using EnvDTE;
using EnvDTE80;

using Microsoft.VisualStudio.CommandBars;

using System.IO;
using System.Reflection;
using System.Configuration;
using System.Resources;
using log4net;
using log4net.Config;

namespace Explorer
{
	/// <summary>The object for implementing an Add-in.</summary>
	/// <seealso class='IDTExtensibility2' />
    public class Connect : IDTExtensibility2
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        // Connection
        private DTE2 _applicationObject;
		private AddIn _addInInstance;

        // The manager is instanciated on the first connection.
        private MenuManager _menuManager = null;

        // The resource manager
        private ResourceManager _rm = new ResourceManager("Explorer.Explorer", Assembly.GetExecutingAssembly());

        #region Constructors

		/// <summary>Implements the constructor for the Add-in object. Place your initialization code within this method.</summary>
		public Connect()
		{
		}

		#endregion

        #region IDTExtensibility

        /// <summary>Implements the OnAddInsUpdate method of the IDTExtensibility2 interface. Receives notification that the collection of Add-ins has changed.</summary>
        /// <param term='custom'>An array of context-specific arguments, which are defined by the host application.</param>
        /// <seealso class='IDTExtensibility2' />		
		public void OnAddInsUpdate(ref Array custom)
        {         
        }

		/// <summary>Implements the OnStartupComplete method of the IDTExtensibility2 interface. Receives notification that the host application has completed loading.</summary>
		/// <param term='custom'>An array of context-specific arguments, which are defined by the host application.</param>
		/// <seealso class='IDTExtensibility2' />
        public void OnStartupComplete(ref Array custom)
        {
        }
		
        /// <summary>Implements the OnBeginShutdown method of the IDTExtensibility2 interface. Receives notification that the host application is being unloaded.</summary>
        /// <param term='custom'>An array of context-specific arguments, which are defined by the host application.</param>
        /// <seealso class='IDTExtensibility2' />
        public void OnBeginShutdown(ref Array custom)
        {
        }
	
        /// <summary>Implements the OnDisconnection method of the IDTExtensibility2 interface. Called when the Add-in is unloaded from memory.</summary>
        /// <param term='disconnectMode'>Contains a value that identifies how the Add-in is being disconnected. Use this value to differentiate when the Add-in was unloaded because it was disabled via the Visual Studio add-in manager, or when it was unloaded via some other means.</param>
        /// <param term='custom'>An array of context-specific arguments, which are defined by the host application.</param>
        /// <seealso class='IDTExtensibility2' />
        public void OnDisconnection(ext_DisconnectMode disconnectMode, ref Array custom)
        {
        }

		/// <summary>Implements the OnConnection method of the IDTExtensibility2 interface. Receives notification that the Add-in is being loaded.</summary>
		/// <param term='application'>Root object of the host application.</param>
		/// <param term='connectMode'>Describes how the Add-in is being loaded.</param>
		/// <param term='addInInst'>Object representing this Add-in.</param>
		/// <param term='custom'>An array of context-specific arguments, which are defined by the host application.</param>
		/// <seealso class='IDTExtensibility2' />
        public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
		{
			// The host passes its root object and this add-in's own object, here cast to DTE2 and
			// AddIn.
			_applicationObject = (DTE2)application;
            _addInInstance = (AddIn)addInInst;

            // The menu manager is initialized now because the manager is using it.
            _menuManager = new MenuManager(_applicationObject);

            // Initializes Log4Net
            InitializeLog4Net();

            // Each command is created once and the same instance is shared by every popup that
            // lists it. OpenFolderCommand, for example, sits in five menus.
            Dictionary<string, CommandBase> staticCommands = CreateStaticCommands();

            // Solutions
            CommandBarPopup popupMenu = _menuManager.CreatePopupMenu("Solution", _rm.GetString("ExplorerMenuCaption"));
            // Positions are 1-based inside each popup. A null popup makes AddCommandMenu skip the
            // entry, so a missing command bar only loses its items.
            AddCommandMenu(popupMenu, staticCommands["OpenFolderCommand"], 1);
            AddCommandMenu(popupMenu, staticCommands["CollapseCommand"], 2);
            AddCommandMenu(popupMenu, staticCommands["LogCommandBarsCommand"], 3);
            AddCommandMenu(popupMenu, staticCommands["LogItemPropertiesCommand"], 4);

            // Projects
            popupMenu = _menuManager.CreatePopupMenu("Project", _rm.GetString("ExplorerMenuCaption"));
            AddCommandMenu(popupMenu, staticCommands["OpenFolderCommand"], 1);
            AddCommandMenu(popupMenu, staticCommands["CollapseCommand"], 2);
            AddCommandMenu(popupMenu, staticCommands["ExecuteCommand"], 3);

            // Folders
            popupMenu = _menuManager.CreatePopupMenu("Folder", _rm.GetString("ExplorerMenuCaption"));
            AddCommandMenu(popupMenu, staticCommands["OpenFolderCommand"], 1);

            // Web Projects
            popupMenu = _menuManager.CreatePopupMenu("Web Project Folder", _rm.GetString("ExplorerMenuCaption"));
            AddCommandMenu(popupMenu, staticCommands["OpenFolderCommand"], 1);

            // Web Folders
            popupMenu = _menuManager.CreatePopupMenu("Web Folder", _rm.GetString("ExplorerMenuCaption"));
            AddCommandMenu(popupMenu, staticCommands["OpenFolderCommand"], 1);

            // Code Window
            popupMenu = _menuManager.CreatePopupMenu("Code Window", _rm.GetString("ExplorerMenuCaption"));
            // Checked here because the nested popup below is created directly, not through the
            // null-tolerant AddCommandMenu.
            if (popupMenu != null)
            {
                CommandBarPopup subPopupMenu = _menuManager.CreatePopupMenu(popupMenu, _rm.GetString("SearchHelpOnWebMenuCaption"), 1);
                // The search engine file is read here, while connecting. If it is missing or
                // unreadable, an ExplorerException leaves OnConnection after all other menus are
                // already added.
                AddSearchHelpOnWebCommandMenus(_menuManager, subPopupMenu);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Initializes Log4Net.
        /// </summary>
        private void InitializeLog4Net()
        {
            System.Configuration.Configuration appConfig = System.Configuration.ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);
            // Reads the log4net settings from the add-in assembly's own .config file and reloads
            // them whenever that file changes.
            XmlConfigurator.ConfigureAndWatch(new FileInfo(appConfig.FilePath));
            _logger.Debug("Log4Net initialization done");
        }

        /// <summary>
        /// Creates all static commands.
        /// </summary>
        /// <returns>The static commands (key = command name, value = command object).</returns>
        private Dictionary<string, CommandBase> CreateStaticCommands()
        {
            // Keys must match the names CommandFactory accepts and those used to look commands up
            // in OnConnection. Add throws on a duplicate key.
            Dictionary<string, CommandBase> commands = new Dictionary<string, CommandBase>();
            commands.Add("OpenFolderCommand", CommandFactory.Create("OpenFolderCommand", _applicationObject));
            commands.Add("CollapseCommand", CommandFactory.Create("CollapseCommand", _applicationObject));
            commands.Add("ExecuteCommand", CommandFactory.Create("ExecuteCommand", _applicationObject));
            commands.Add("LogCommandBarsCommand", CommandFactory.Create("LogCommandBarsCommand", _applicationObject));
            commands.Add("LogItemPropertiesCommand", CommandFactory.Create("LogItemPropertiesCommand", _applicationObject));       
            return commands;        
        }

        /// <summary>
        /// Adds a command menu.
        /// If the menu is null, the command will not be added.
        /// </summary>
        /// <param name="popupMenu">The father menu.</param>
        /// <param name="command">The command.</param>
        /// <param name="position">The position of the command in the father menu.</param>
        private void AddCommandMenu(CommandBarPopup popupMenu, CommandBase command, int position)
        {
            // Popups come back null when their command bar isn't found, and this guard absorbs
            // that case.
            if (popupMenu != null)
            {
                _menuManager.AddCommandMenu(popupMenu, command, position);
            }
        }

        private void AddSearchHelpOnWebCommandMenus(MenuManager menuManager, CommandBarPopup subPopupMenu)
        {
            SearchEngineUrlsGetter searchEngineGetter = new SearchEngineUrlsGetter();
            // Entries are numbered 1, 2, 3 in file order, so the sub-menu follows the file's
            // order.
            int searchHelpOnWebCommmandPosition = 1;
            foreach (SearchEngineUrl searchEngineUrl in searchEngineGetter.GetSearchEngineUrls())
            {
                // One new command per engine. Captions and URLs therefore differ per entry, which
                // a shared instance could not hold. The cast throws if the factory returns another
                // type for this key.
                SearchHelpOnWebCommmand searchHelpOnWebCommmand = (SearchHelpOnWebCommmand)CommandFactory.Create("SearchHelpOnWebCommand", _applicationObject);
                searchHelpOnWebCommmand.Caption = searchEngineUrl.Name;
                searchHelpOnWebCommmand.SearchEngineUrl = searchEngineUrl.Url;
                menuManager.AddCommandMenu(subPopupMenu, searchHelpOnWebCommmand, searchHelpOnWebCommmandPosition);
                searchHelpOnWebCommmandPosition++;
            }
        }

        #endregion
	}
}
