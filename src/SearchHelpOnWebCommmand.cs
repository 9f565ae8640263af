/*
 * Searches the web for the text at the caret in the active editor window. Perform takes the
 * selected text, but when it has fewer than two non-blank characters it uses the nearest word
 * instead, found by briefly moving the selection left and then right. It then opens a new browser
 * window at SearchEngineUrl followed by the URL-encoded text. SearchEngineUrl starts empty and has
 * to be assigned before Perform.
 */
using System;
using EnvDTE;
using EnvDTE80;
using System.Web;
namespace Explorer
{
    public class SearchHelpOnWebCommmand : CommandBase
    {
        private string _searchEngineUrl = string.Empty;
        public string SearchEngineUrl
        {
            get
            {
                return _searchEngineUrl;
            }
            set
            {
                _searchEngineUrl = value;
            }
        }
        #region Constructors
        public SearchHelpOnWebCommmand(DTE2 application)
            : base(application, "NotDefinedCaption", "SearchHelpOnWebMenuTooltipText")
        {
        }
        #endregion
        #region Inherited methods
        public override void Perform()
        {
            _logger.Debug("Starting to perform 'SearchHelpOnWeb' command");
            // Get the selected text in the active window
            string unformattedSelectedText = GetSelectedText().Trim();
            // Nothing opens when neither the selection nor a nearby word is significant, because
            // GetNearestWord then returns an empty string.
            if(unformattedSelectedText.Length > 0)
            {
                OpenBrowser(unformattedSelectedText);
           }
            _logger.Debug("Finished to perform 'SearchHelpOnWeb' command");
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// Opens a browser with a specified url
        /// </summary>
        private void OpenBrowser(string selectedText)
        {
            // UrlEncode turns 'foo bar' into 'foo+bar', and the result is appended directly, so
            // the configured URL must end where the search term belongs.
            Application.DTE.ItemOperations.Navigate(SearchEngineUrl + HttpUtility.UrlEncode(selectedText),
                vsNavigateOptions.vsNavigateOptionsNewWindow);
        }
        /// <summary>
        /// Returns the word on line
        /// if the highlighted text is null or too small, else returns the highlighted text
        /// </summary>
        private string GetSelectedText()
        {
            TextSelection textSelection = (TextSelection)Application.DTE.ActiveWindow.Selection;
            if (IsSignificant(textSelection.Text))
            {
                return textSelection.Text;
            }
            else
            {
                return GetNearestWord(textSelection);
            }
        }
        private string GetNearestWord(TextSelection selection)
        {
            string word = GetWord(selection, true);
            // No significant word found on the left side, search on the right side
            if (!IsSignificant(word))
            {
                word = GetWord(selection, false);
                
                if(!IsSignificant(word))
                    word = string.Empty;
            }
            return word;
        }
        private string GetWord(TextSelection selection, bool searchOnLeftSide)
        {
            // The edit point remembers the caret so it can be restored once the word is read;
            // without it the caret would be left at the word's end.
            EditPoint point = selection.ActivePoint.CreateEditPoint();
            if (searchOnLeftSide)
            {
                // Moves to the start of the word on the left, then extends one word right to
                // select it; the other branch does the mirror image.
                selection.WordLeft(false, 1);
                selection.WordRight(true, 1);
            }
            else
            {
                selection.WordRight(false, 1);
                selection.WordLeft(true, 1);
            }
            string text = selection.Text.Trim();
            selection.MoveToPoint(point, false);
            return text;
        }
        private bool IsSignificant(string text)
        {
            // Trimmed length decides: 'a' or ' x ' is not significant, 'ab' is.
            if (text == null || text.Trim().Length < 2)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        #endregion
    }
}
