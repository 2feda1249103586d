/*
 * Holds a category's name and address plus its nested subcategories, forming a tree.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace AdsHelper
{
    public class CategoryStructure
    {
        public string Name { get; set; }     
        public string Url { get; set; }

        public List<CategoryStructure> SubCategories { get; set; }
    }
}
