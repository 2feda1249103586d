/*
 * Carries the filter dictionary, keyed by filter Id, to listeners when the list changes.
 */
using System;
using System.Collections.Generic;

namespace AdsHelper
{
    public class FilterListChangedEventArgs : EventArgs
    {
        public Dictionary<int, FilterStructure> Filters { get; private set; }
        public FilterListChangedEventArgs(Dictionary<int, FilterStructure> filters)
        {
            Filters = filters;
        }
    }
}
