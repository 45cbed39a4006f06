/*
 * Holds a unit's display name, which can be changed after construction.
 */
using MineTra.Utilities;

namespace MineTra.Utilities
{
    public class Unit
    {
        public string DisplayName { get; set; }

        public Unit(string name)
        {
            DisplayName = name;
        }
    }
}
