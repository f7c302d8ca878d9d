/*
 * Adds checks to Newtonsoft's JsonTextReader that read the next token and test its type or
 * property name. Each check consumes that token even when it fails.
 */
using System.IO;
using Newtonsoft.Json;

namespace GalvoZo
{
    public class JsonParser : JsonTextReader
    {
        public JsonParser(TextReader reader) : base(reader)
        {
        }

        public bool PropertyRead(string expectedPropertyName)
        {
            return (TokenRead(JsonToken.PropertyName) && this.Value.ToString() == expectedPropertyName);
        }

        public bool TokenRead(JsonToken expectedType)
        {
            return (this.Read() && this.TokenType == expectedType);
        }
    }
}
