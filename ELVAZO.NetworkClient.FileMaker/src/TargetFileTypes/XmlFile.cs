/*
 * Writes tabular data as a windows-1252 XML file that carries its own inline DTD. Init opens the
 * file and stores the root element name and layout text. WriteHeader must follow, writing the
 * declaration, the DTD, the opening root tag, LAYOUT and HEADER. WriteRecord then appends one
 * RECORD per row, and WriteEndOfFile closes the root element and the writer. Element names come
 * from column positions (TITLEnn, COLUMNnn), not from the titles themselves, so header and rows
 * line up by index.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;

namespace ELVAZO.NetworkClient.FileMaker.TargetFileTypes
{
    public class XmlFile : ITargetFile
    {
        /// <summary>
        /// Created in Init; every Write method dereferences it, so Init must be called first.
        /// </summary>
        private TextWriter _writer = null;
        private string rootName = string.Empty;
        private string layout = string.Empty;

        public void Init( string targetFile, string programmName, string listenvariante )
        {
            this.rootName = programmName;
            this.layout = listenvariante;
            // Overwrites any existing file; code page 1252 matches the encoding named in the XML
            // declaration.
            _writer = new StreamWriter( targetFile, false, Encoding.GetEncoding( 1252 ) );
        }

        public void WriteHeader( List<HeaderInfo> lstColumnNames )
        {
            string stringLine;
            string COLUMN = null;

            _writer.WriteLine( "<?xml version=\"1.0\" encoding=\"windows-1252\"?>" );

            // The root name goes into the DTD and the tags unescaped, so it has to be a valid XML
            // name.
            _writer.WriteLine( "<!DOCTYPE " + this.rootName + " [" );

            _writer.WriteLine( "<!ELEMENT " + this.rootName + " (LAYOUT, HEADER, RECORD*)>" );
            _writer.WriteLine( "<!ELEMENT LAYOUT (#PCDATA)>" );

            //-------------------------------------------------------
            // Dynamisch das Header ELEMENT ermitteln
            //-------------------------------------------------------
            stringLine = "<!ELEMENT HEADER (";
            for ( int index = 0; index < lstColumnNames.Count; index++ )
            {
                // Numbers are padded to two digits: index 0 gives TITLE01 and index 11 gives
                // TITLE12; from the hundredth column on they grow to three digits.
                COLUMN = "TITLE" + ( index + 1 ).ToString().PadLeft( 2, '0' ) + "";
                if ( index == 0 )
                {
                    stringLine += COLUMN;
                }
                else
                {
                    stringLine += ", " + COLUMN;
                }
            }
            stringLine += ")>";
            _writer.WriteLine( stringLine );

            // build TITLE01, TITLE02, TITLE37 to the corresponding header length
            for ( int index = 0; index < lstColumnNames.Count; index++ )
            {
                // "TITLE01 (#PCDATA)>"
                COLUMN = "TITLE" + ( index + 1 ).ToString().PadLeft( 2, '0' );
                _writer.WriteLine( "<!ELEMENT " + COLUMN + " (#PCDATA)>" );
            }

            //-------------------------------------------------------
            // Dynamisch das RECORD ELEMENT ermitteln
            //-------------------------------------------------------
            stringLine = "<!ELEMENT RECORD (";
            for ( int index = 0; index < lstColumnNames.Count; index++ )
            {
                // The trailing ? makes each column optional, which matches WriteRecord leaving
                // blank cells out.
                COLUMN = "COLUMN" + ( index + 1 ).ToString().PadLeft( 2, '0' ) + "?";
                if ( index == 0 )
                {
                    stringLine += COLUMN;
                }
                else
                {
                    stringLine += ", " + COLUMN;
                }
            }
            stringLine += ")>";
            _writer.WriteLine( stringLine );
            // build COLUMN01, COLUMN02, COLUMN37 to the corresponding header length
            for ( int index = 0; index < lstColumnNames.Count; index++ )
            {
                // "COLUMN01 (#PCDATA)>"
                COLUMN = "COLUMN" + ( index + 1 ).ToString().PadLeft( 2, '0' );
                _writer.WriteLine( "<!ELEMENT " + COLUMN + " (#PCDATA)>" );
            }

            _writer.WriteLine( "]>" );

            _writer.WriteLine( "<" + this.rootName + ">" );

            // The layout is escaped by the framework, while titles and cells go through
            // ReplaceCharacters.
            _writer.WriteLine( "<LAYOUT>" + System.Security.SecurityElement.Escape( this.layout ) + "</LAYOUT>" );

            _writer.WriteLine( "<HEADER>" );
            for ( int index = 0; index < lstColumnNames.Count; index++ )
            {
                string value = ReplaceCharacters( lstColumnNames[ index ].Title );
                _writer.WriteLine( "<TITLE" + ( index + 1 ).ToString().PadLeft( 2, '0' ) + ">" + value + "</TITLE" + ( index + 1 ).ToString().PadLeft( 2, '0' ) + ">" );
            }
            _writer.WriteLine( "</HEADER>" );
        }


        public void WriteRecord( int recnum, List<string> lstRowData )
        {
            string column = null;

            int colNo = 1;

            _writer.WriteLine( "<RECORD>" );
            for ( int index = 0; index < lstRowData.Count; index++ )
            {
                colNo = ( index + 1 );
                column = ReplaceCharacters( lstRowData[ index ] );
                // Cells that are blank after trimming are omitted but keep their position number:
                // the row a, empty, c yields only COLUMN01 and COLUMN03.
                if ( column.Trim() != "" )
                {
                    column = "<COLUMN" + colNo.ToString().PadLeft( 2, '0' ) + ">" + column + "</COLUMN" + colNo.ToString().PadLeft( 2, '0' ) + ">";
                    _writer.WriteLine( column );
                }
            }
            _writer.WriteLine( "</RECORD>" );
        }

        private string ReplaceCharacters( string value )
        {
            // Ampersands are replaced first so the entities added by the later replacements are
            // not escaped a second time; a null cell or title throws here.
            value = value.Replace( "&", "&amp;" );
            value = value.Replace( "<", "&lt;" );
            value = value.Replace( ">", "&gt;" );
            value = value.Replace( "\"", "&quot;" );
            value = value.TrimStart();
            value = value.TrimEnd();
            return value;
        }


        public void WriteEndOfFile()
        {
            // After this the writer is closed, so no further record can be written.
            _writer.WriteLine( "</" + rootName + ">" );

            _writer.Flush();

            _writer.Close();
        }
        public void Dispose()
        {
            Dispose( true );
            GC.SuppressFinalize( this );
        }

        public void Dispose( bool disposing )
        {
            if ( disposing )
            {
                // Setting the field to null afterwards makes a second Dispose a no-op; with
                // disposing false nothing is released.
                if ( _writer != null )
                {
                    _writer.Dispose();
                    _writer = null;
                }
            }
        }
    }
}
