/*
 * Contract for writers that turn a header row and numbered data rows into one target file,
 * finished by a closing call.
 */
using System;
using System.Collections.Generic;

namespace ELVAZO.NetworkClient.FileMaker
{
    public interface ITargetFile : IDisposable
    {
        void Init( string targetFile, string programmName, string listenvariante );
        void WriteHeader( List<HeaderInfo> lstColumnNames );
        void WriteRecord( int recnum, List<string> lstRowData );
        void WriteEndOfFile();
    }
}
