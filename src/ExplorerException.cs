/*
 * Exception for the add-in's own failures, carrying a type code instead of a message text. Message
 * looks the text up in the Explorer resources under a key chosen by the type, in the UI culture of
 * the thread that created the exception. For UnableToLoadSearchEngineUrls the text of the wrapped
 * exception is formatted into that resource string.
 */
using System;
using System.Text;

using System.Reflection;
using System.Resources;
using System.Threading;
using System.Globalization;

namespace Explorer
{
    /// <summary>
    /// Handles the Explorer exceptions.
    /// </summary>
    public class ExplorerException : Exception
    {
        #region Enums

        /// <summary>
        /// The different types of exceptions.
        /// </summary>
        public enum ExceptionType
        {
            AssemblyFileNotFound,
            IncorrectOutputTypeProject,
            FileManagerPathKeyNotFound,
            FileManagerPathNotFoundOnOperatingSystem,
            OpenFolderCommandParameterKeyNotFound,
            UnknownSelectedItemType,
            SearchEngineUrlsFileNotFound,
            UnableToLoadSearchEngineUrls
        };

        #endregion

        #region Attributes

        protected string message = null;
        /// <summary>
        /// Set by both constructors and read only by Message to choose the resource key.
        /// </summary>
        protected ExceptionType type;
        /// <summary>
        /// Filled only by the two-argument constructor and used only for
        /// UnableToLoadSearchEngineUrls; for other types it stays null and is ignored.
        /// </summary>
        protected string innerExceptionMessage;
        protected ResourceManager rm = new ResourceManager("Explorer.Explorer", Assembly.GetExecutingAssembly());
        /// <summary>
        /// Captured when the exception is constructed, so a Message read later on another thread
        /// still uses the creating thread's culture.
        /// </summary>
        protected CultureInfo ci = Thread.CurrentThread.CurrentUICulture;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="type">The type of the exception.</param>
        public ExplorerException(ExceptionType type)
        {
            this.type = type;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="type">The type of the exception.</param>
        /// <param name="innerException">The inner exception.</param>
        public ExplorerException(ExceptionType type, Exception innerException)
        {
            this.type = type;
            // Only the ToString text of the inner exception is kept, which includes its stack
            // trace; a null innerException throws a NullReferenceException here.
            innerExceptionMessage = innerException.ToString();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Overrides '<see cref="Exception.Message"/>'.
        /// </summary>
        public override string Message
        {
            get
            {
                switch (type)
                {
                    case ExceptionType.AssemblyFileNotFound:
                        return rm.GetString("AssemblyFileNotFoundException", ci);
                    case ExceptionType.IncorrectOutputTypeProject:
                        return rm.GetString("IncorrectOutputTypeProjectException", ci);
                    case ExceptionType.FileManagerPathKeyNotFound:
                        return rm.GetString("FileManagerPathKeyNotFoundException", ci);
                    case ExceptionType.FileManagerPathNotFoundOnOperatingSystem:
                        return rm.GetString("FileManagerPathNotFoundOnOperatingSystemException", ci);
                    case ExceptionType.OpenFolderCommandParameterKeyNotFound:
                        return rm.GetString("OpenFolderCommandParameterKeyNotFoundException", ci);
                    case ExceptionType.UnknownSelectedItemType:
                        return rm.GetString("UnknownSelectedItemTypeException", ci);
                    case ExceptionType.SearchEngineUrlsFileNotFound:
                        return String.Format(rm.GetString("SearchEngineUrlsFileNotFoundException", ci));
                    case ExceptionType.UnableToLoadSearchEngineUrls:
                        // The wrapped exception text fills placeholder {0} of the resource string;
                        // if the string has no placeholder, that text is left out.
                        return String.Format(rm.GetString("UnableToLoadSearchEngineUrlsException", ci), innerExceptionMessage);
                    default:
                        // Reached only for a type value outside the enum, such as a cast integer,
                        // and then gives the default Exception message.
                        return base.Message;
                }
            }
        }

        #endregion

    }
}
