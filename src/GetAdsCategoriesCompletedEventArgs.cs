/*
 * Event arguments that carry a list of category trees to a handler.
 */
using System;
using System.Collections.Generic;

namespace AdsHelper
{
    public class GetAdsCategoriesCompletedEventArgs : EventArgs
    {
        public List<CategoryStructure> Categories { get; private set; }
        public GetAdsCategoriesCompletedEventArgs(List<CategoryStructure> categories)
        {
            Categories = categories;
        }       
    }
}
