/*
 * One manifest row: string values keyed by field name, such as group.
 */
using System.Collections.Generic;

namespace GalvoZo
{
    public class ManifestRecord : Dictionary<string, string>
    {
    }
}
