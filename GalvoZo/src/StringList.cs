/*
 * A plain list of strings; ModelSwidMap.ModelNames fills one.
 */
using System.Collections.Generic;

namespace GalvoZo
{
    public class StringList : List<string>
    {
    }
}
