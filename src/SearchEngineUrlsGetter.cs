using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

using System.Reflection;

using log4net;
using System.Collections.Generic;

namespace Explorer
{
    /// <summary>
    /// Gets the search engine urls contained by the search engine file.
    /// </summary>
    public class SearchEngineUrlsGetter
    {
        /// <summary>
        /// The log system.
        /// </summary>
        protected static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Gets the search engine urls contained by the search engine file.
        /// </summary>
        /// <returns>The list of search engine urls.</returns>
        public List<SearchEngineUrl> GetSearchEngineUrls()
        {
            // Checked before parsing, so a missing file is reported apart from a file that fails
            // to load.
            if (!File.Exists(GetSearchEngineUrlsFilePath()))
            {
                throw new ExplorerException(ExplorerException.ExceptionType.SearchEngineUrlsFileNotFound);
            }

            List<SearchEngineUrl> searchEngineUrls = new List<SearchEngineUrl>();

            try
            {
                SearchEngineUrlsFile searchEngineUrlFile = new SearchEngineUrlsFile();
                XmlSerializer serializer = new XmlSerializer(searchEngineUrlFile.GetType());
                // Closed by the using block, also when the file fails to load.
                using (TextReader reader = new StreamReader(GetSearchEngineUrlsFilePath()))
                {
                    XmlReaderSettings settings = new XmlReaderSettings();
                    // A file holding a DOCTYPE is rejected, with no resolver for external content, and
                    // surfaces as UnableToLoadSearchEngineUrls.
                    settings.DtdProcessing = DtdProcessing.Prohibit;
                    settings.XmlResolver = null;
                    XmlReader xmlReader = XmlReader.Create(reader, settings);
                    searchEngineUrlFile = (SearchEngineUrlsFile)serializer.Deserialize(xmlReader);
                }
                searchEngineUrls = searchEngineUrlFile.SearchEngineUrls;
            }
            catch (Exception ex)
            {
                // Any I/O, XML or wrong-root failure is wrapped. Its text ends up in the exception
                // message.
                throw new ExplorerException(ExplorerException.ExceptionType.UnableToLoadSearchEngineUrls, ex);
            }

            // A file with no entries gives an empty list, leaving the search sub-menu empty.
            return searchEngineUrls;
        }

        private string GetSearchEngineUrlsFilePath()
        {
            string addInPath = Assembly.GetExecutingAssembly().Location;
            // For example, C:\AddIns\Explorer.dll gives C:\AddIns\SearchEngineUrls.xml. Replace is
            // case-sensitive and changes every occurrence, so the assembly must be named exactly
            // Explorer.dll.
            return addInPath.Replace("Explorer.dll", "SearchEngineUrls.xml");
        }
    }
}
