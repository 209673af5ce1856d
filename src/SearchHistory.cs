/*
 * Serializable holder for a list of search strings. The list constructor keeps the caller's list
 * reference, and the parameterless constructor leaves it null.
 */
using System;
using System.Collections.Generic;

namespace PlayInternetAudiobook
{
    [Serializable()]
    public class SearchHistory
    {
        private List<string> _searchHistoryList;

        public SearchHistory()
        {

        }
        public SearchHistory(List<string> list)
        {
            _searchHistoryList = list;
        }
        public List<string> SearchHistoryList
        {
            get { return _searchHistoryList; }
            set { _searchHistoryList = value; }
        }
   
    }
}
