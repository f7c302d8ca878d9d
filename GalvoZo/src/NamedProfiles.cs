/*
 * Maps each profile name to its own named values, sorted by name.
 */
using System.Collections.Generic;

namespace GalvoZo
{
    public class NamedProfiles : SortedDictionary<string, NamedValues>
    {
    }
}
