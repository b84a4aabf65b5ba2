using System.Collections.Generic;
using System.Text;

/// <summary>
/// Provides functionality for converting raw, formatted strings into nested tokens that serve the purpose of textual subsitution.
/// </summary>
public partial class I18nTable
{
    internal class Token
    {
        /// <summary>
        /// Raw, formatted string.
        /// </summary>
        protected readonly string data;

        /// <summary>
        /// Creates a new single token from the textual data to be tokenized.
        /// </summary>
        public Token(string data)
        {
            // Stored as given, null included; no parsing happens here.
            this.data = data;
        }

        /// <summary>
        /// Returns built or transformed data.
        /// </summary>
        /// <param name="table">The localization table that contains the substitution parameters.</param>
        /// <param name="param">Substitution parameters.</param>
        public virtual string Build(StringBuilder builder, I18nTable table, Dictionary<string, string> param)
        {
            // The base token ignores builder, table and param and returns its stored text
            // unchanged; derived tokens override Build to insert parameter values.
            return data;
        }
    }
}
