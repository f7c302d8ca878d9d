/*
 * Name-sorted string pairs; PayloadQuery fills one with header fields.
 */
using System.Collections.Generic;

namespace GalvoZo
{
    public class NamedValues : SortedDictionary<string, string>
    {
    }
}
