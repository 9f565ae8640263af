using System;
using System.Text;
using System.Reflection;

using EnvDTE80;
using System.Resources;
using System.Globalization;
using System.Threading;

using System.Configuration;

using log4net;

namespace Explorer
{
    /// <summary>
    /// Base of every menu command. Subclasses pass two resource keys for caption and tooltip and
    /// implement Perform.
    /// </summary>
    public abstract class CommandBase
    {
        #region Attributes

        /// <summary>
        /// The log system.
        /// </summary>
        protected static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        // The id of the command
        private System.Guid id = Guid.NewGuid();

        // The application object.
        private DTE2 application = null;

        // The configuration system.
        protected Configuration appConfig = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);

        // The resource manager.
        protected static ResourceManager rm = new ResourceManager("Explorer.Explorer", Assembly.GetExecutingAssembly());

        // The culture info.
        protected static CultureInfo ci = Thread.CurrentThread.CurrentUICulture;

        // The caption displayed in the menu.
        private string caption = null;

        // The tooltip text of the command.
        private string tooltipText = null;

        #endregion

        #region Methods

        /// <summary>
        /// Method that performs the action.
        /// </summary>
        public abstract void Perform();

        #endregion

        #region Properties

        /// <summary>
        /// Gets the Application object.
        /// </summary>
        public DTE2 Application
        {
            get { return application; }
        }

        /// <summary>
        /// Gets the identifier of the command.
        /// </summary>
        public Guid Id
        {
            // A new Guid per instance, so two instances of the same command type never share an
            // id.
            get { return id; }
        }

        /// <summary>
        /// Gets the type name of the command.
        /// </summary>
        public string Name
        {
            // The runtime type name, so an ExecuteCommand instance returns "ExecuteCommand", not
            // "CommandBase".
            get { return GetType().Name; }
        }

        /// <summary>
        /// Gets/sets the caption of the menu displayed in the application.
        /// </summary>
        public string Caption
        {
            get { return caption; }
            // Callers may replace the resource caption after construction, as the search commands
            // do with each engine's name.
            set { caption = value; }
        }

        /// <summary>
        /// Gets/sets the tooltip text of the command.
        /// </summary>
        public string TooltipText
        {
            get { return tooltipText; }
            set { tooltipText = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="application">The application object.</param>
        /// <param name="captionCode">The code of the caption of the command.
        /// It must refer to a key which exists in the resource manager.</param>
        /// <param name="tooltipTextCode">The code of the tooltip text of the command.
        /// It must refer to a key which exists in the resource manager.</param>
        public CommandBase(DTE2 application, string captionCode, string tooltipTextCode)
        {
            this.application = application;
            // Caption and tooltip are looked up once, here, with the UI culture captured when the
            // class was first used, since ci is static. A key missing from the resources gives
            // null.
            caption = CommandBase.rm.GetString(captionCode, ci);
            tooltipText = CommandBase.rm.GetString(tooltipTextCode, ci);
        }

        #endregion
    }
}
