/*
 * Contract for readers that parse an import file into section contents keyed by name.
 */
using System.Collections.Generic;

namespace ELVAZO.NetworkClient.GalsaVan
{
    internal interface ISourceFileReader
    {
        #region Methods

        Dictionary<string, SourceContent> ParseFile (string sourceFileName, ElvazoPlusLayoutConfiguration configuration);

        #endregion
    }
}
