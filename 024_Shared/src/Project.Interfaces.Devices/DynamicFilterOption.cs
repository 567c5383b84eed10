/*
 * Describes one filter by name, its selectable values kept sorted by key, and its input mode.
 */
using System;
using System.Collections.Generic;

namespace Add.Interfaces
{
    [Serializable]
    public class DynamicFilterOptions
    {
        public string FilterName { get; set; }
        public SortedDictionary<string, string> AvailableValues { get; set; }
        public InputMode InputMode { get; set; }
    }
}
