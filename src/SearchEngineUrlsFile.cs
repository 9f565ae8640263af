/*
 * Root type XmlSerializer reads from the search engine URL file; its list starts empty until the
 * file fills it.
 */
using System;
using System.Collections.Generic;

namespace Explorer
{
    [Serializable]
    public class SearchEngineUrlsFile
    {
        public List<SearchEngineUrl> SearchEngineUrls
        {
            get { return urls; }
            set { urls = value; }
        }
        private List<SearchEngineUrl> urls = new List<SearchEngineUrl>();
    }
}
