/*
 * Holds a list of arbitrary objects together with a group name.
 */
using System.Collections.Generic;

namespace MineTra.ViewModels
{
    public class GroupedList : List<object>
    {
        public string Name { get; set; }
    }
}
