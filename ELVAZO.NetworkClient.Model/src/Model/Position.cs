/*
 * Converts between grid coordinates and the screen-description text format. In that format a
 * letter gives the zero-based column and a number gives the one-based row, so Column 0 and Row 0
 * read as "A1". A leading '*', '%', '&' or '#' instead marks a field attached to another one, and
 * the rest of the text is kept in ReferenzFeld; a bare '%' or '#' marks a window-sized element
 * anchored right or bottom. Parse builds instances from text, the PositionStart and PositionEnd
 * setters run Parse and copy its result into this instance, and their getters format the instance
 * back. A range such as "A1-C4" is split at the hyphen, and its second half sets Width and Height
 * through PositionEnd, which measures from the Row and Column already set.
 */
using System;
using System.Globalization;
using ELVAZO.NetworkClient.Model.Enums;
using System.Drawing;

namespace ELVAZO.NetworkClient.Model
{
    /// <summary>
    /// Represents a grid position, row and column are 0 based.
    /// </summary>
    public class Position
    {
        public FieldAttachmentBehaviour FieldAttachmentBehaviour { get; set; }
        public ScreenAnchor ScreenAnchor { get; set; }

        public int Row { get; set; }
        public int Column { get; set; }

        public int Width { get; set; }
        public int Height { get; set; }

        public string ReferenzFeld { get; set; }

        public bool WithoutBorders { get; set; }

        public Size ProposedContainerSize { get; set; }

        /// <summary>
        /// Converted SCREEN DESCRIPTION POSITION FORMAT "A0" to Position
        /// Die obere linke Ecke hat den Wert "A0", also X-Position A = 0 und Y-Position 0+1=1
        /// </summary>
        public string PositionStart
        {
            get
            {
                return GetFormattedPosition(this);
            }
            set
            {
                // Parse returns null for null or empty text, so the value must be non-empty. Only
                // the start fields are copied, so Width and Height keep their current values even
                // when the text holds a range.
                var copy = Parse(value);
                Row = copy.Row;
                Column = copy.Column;
                FieldAttachmentBehaviour = copy.FieldAttachmentBehaviour;
                ReferenzFeld = copy.ReferenzFeld;
                ScreenAnchor = copy.ScreenAnchor;
            }
        }

        public string PositionEnd
        {
            get { return GetFormattedEndPosition(this); }
            set
            {
                var copy = Position.Parse(value);

                // End texts with an attachment prefix leave the size unchanged, because they carry
                // no column or row to measure against.
                if (copy.FieldAttachmentBehaviour == FieldAttachmentBehaviour.Normal)
                {
                    // The size spans both corner cells inclusively and depends on Row and Column
                    // being set first. For example, start "A1" (Column 0, Row 0) and end "C4"
                    // (Column 2, Row 3) give Width 2-0+1=3 and Height 3-0+1=4.
                    this.Width = copy.Column - this.Column + 1;
                    this.Height = copy.Row - this.Row + 1;
                }
            }
        }

        private Position()
        {
            Width = 0;
            Height = 0;
        }

        public Position(string position) : this()
        {
            PositionStart = position;
        }

        public Position(string positionStart, string positionEnd)
            : this(positionStart)
        {
            // A null or empty end leaves Width and Height at 0, which ToString treats as a single
            // cell.
            if (!string.IsNullOrEmpty(positionEnd))
                PositionEnd = positionEnd;
        }

        public Position(int row, int column) : this()
        {
            FieldAttachmentBehaviour = FieldAttachmentBehaviour.Normal;
            Row = row;
            Column = column;
        }

        public Position(int row, int column, int width, int height)
        {
            FieldAttachmentBehaviour = FieldAttachmentBehaviour.Normal;
            Row = row;
            Column = column;
            Width = width;
            Height = height;
        }

        /// <summary>
        /// Formats as "%" for a right anchor or "#" for a bottom anchor, because ReferenzFeld stays
        /// null and string.Format writes null as empty text; Parse reads those bare symbols back as
        /// the same anchor.
        /// </summary>
        public Position(ScreenAnchor containerAnchor) : this()
        {
            FieldAttachmentBehaviour = FieldAttachmentBehaviour.WindowSized;
            ScreenAnchor = containerAnchor;
        }

        public Position(FieldAttachmentBehaviour fieldBehaviour, string referenzFeld) : this()
        {
            FieldAttachmentBehaviour = fieldBehaviour;
            ReferenzFeld = referenzFeld;
        }

        public bool IsBiggerThanOneField()
        {
            // A size of 0 and a size of 1 both count as a single field.
            if (Height > 1 || Width > 1)
                return true;
            else
                return false;
        }

        //Converted Position to SCREEN DESCRIPTION POSITION FORMAT "A0"
        //Die obere linke Ecke hat den Wert "A0", also X-Position A = 0 und Y-Position 0+1=1
        private static string GetFormattedPosition(Position position)
        {
            char x = ' ';
            // Each attachment behaviour maps to the prefix symbol Parse reads; Normal and any
            // behaviour not listed here fall back to the column letter, where adding 65 turns
            // Column 0 into 'A'.
            switch (position.FieldAttachmentBehaviour)
            {
                case FieldAttachmentBehaviour.RechtsOhneAbstand:
                    x = '*';
                    break;
                case FieldAttachmentBehaviour.RechtsMitAbstand:
                    x = '%';
                    break;
                case FieldAttachmentBehaviour.UntenMitTextwechselUeberschrift:
                    x = '&';
                    break;
                case FieldAttachmentBehaviour.UntenOhneTextwechselUeberschrift:
                    x = '#';
                    break;
                case FieldAttachmentBehaviour.WindowSized:
                    x = position.ScreenAnchor == ScreenAnchor.Right ? '%' : position.ScreenAnchor == ScreenAnchor.Bottom ? '#' : (char)(position.Column + 65);
                    break;
                default:
                    x = (char)(position.Column + 65);
                    break;
            }

            // Only Normal positions write a row number, one-based, so Row 2 in column 0 gives
            // "A3"; all others append ReferenzFeld after the symbol or letter.
            if (position.FieldAttachmentBehaviour == FieldAttachmentBehaviour.Normal)
                return string.Format(CultureInfo.InvariantCulture, "{0}{1}", x, position.Row + 1);
            else
                return string.Format(CultureInfo.InvariantCulture, "{0}{1}", x, position.ReferenzFeld);
        }

        //Converted Position.Width and Positon.Height to SCREEN DESCRIPTION POSITION FORMAT "A0"
        //Die obere linke Ecke hat den Wert "A0", also X-Position A = 0 und Y-Position 0+1=1
        private static string GetFormattedEndPosition(Position position)
        {
            // Non-normal positions have no size of their own, so their end text repeats the start
            // text.
            if (position.FieldAttachmentBehaviour == FieldAttachmentBehaviour.Normal)
            {
                // Gives the bottom-right cell: Column 1, Width 3, Row 0, Height 2 yields 'D'
                // (1+3-1+65=68) and row 0+2=2, so "D2".
                char x = (char)(position.Column + position.Width - 1 + 65);
                int y = position.Row + position.Height;
                return string.Format(CultureInfo.InvariantCulture, "{0}{1}", x, y);
            }
            else
                return position.PositionStart;
        }

        public override string ToString()
        {
            // Prints "start-end", such as "A1-C4", when the element covers more than one cell;
            // Parse accepts that form back.
            if (IsBiggerThanOneField())
                return string.Format(CultureInfo.InvariantCulture, "{0}-{1}", PositionStart, PositionEnd);
            else
                return PositionStart;
        }

        /// <summary>
        /// SCREEN DESCRIPTION POSITION FORMAT TO Position
        /// Convert a string which represents a position in the uis data field grid 
        /// Possible formats are: 
        ///  Cell: 'A0'
        ///  Items: 'A0-B1'
        /// </summary>
        /// <param name="position">Position Format</param>
        /// <returns>Returns the formatted string as a Position</returns>
        public static Position Parse(string position)
        {
            if (position != null && position.Length > 0)
            {
                //Check if there is a second position
                int i = position.IndexOf('-');
                // The text is split at its first hyphen, and only when that hyphen comes after at
                // least one character.
                if (i > 0)
                {
                    Position firstPosition = Position.Parse(position.Substring(0, i));
                    Position secondPosition = Position.Parse(position.Substring(i + 1));
                    // The second half is formatted again and passed through the PositionEnd
                    // setter, which sets Width and Height relative to the first half.
                    firstPosition.PositionEnd = secondPosition.PositionStart;
                    return firstPosition;
                }
                else
                {
                    var result = new Position();

                    switch (position[0])
                    {
                        case '*':
                            result.FieldAttachmentBehaviour = FieldAttachmentBehaviour.RechtsOhneAbstand;
                            break;
                        case '%':
                            // '%' followed by text attaches to the named field; '%' alone becomes
                            // a right-anchored window-sized element with an empty ReferenzFeld.
                            if (position.Substring(1).Length > 0)
                                result.FieldAttachmentBehaviour = FieldAttachmentBehaviour.RechtsMitAbstand;
                            else
                            {
                                result.FieldAttachmentBehaviour = FieldAttachmentBehaviour.WindowSized;
                                result.ScreenAnchor = ScreenAnchor.Right;
                            }
                            break;
                        case '&':
                            result.FieldAttachmentBehaviour = FieldAttachmentBehaviour.UntenMitTextwechselUeberschrift;
                            break;
                        case '#':
                            // Follows the same rule as '%': a trailing name gives
                            // UntenOhneTextwechselUeberschrift, and a bare '#' anchors the element
                            // to the bottom.
                            if (position.Substring(1).Length > 0)
                                result.FieldAttachmentBehaviour = FieldAttachmentBehaviour.UntenOhneTextwechselUeberschrift;
                            else
                            {
                                result.FieldAttachmentBehaviour = FieldAttachmentBehaviour.WindowSized;
                                result.ScreenAnchor = ScreenAnchor.Bottom;
                            }
                            break;
                        default:
                            result.FieldAttachmentBehaviour = FieldAttachmentBehaviour.Normal;
                            break;
                    }

                    if (result.FieldAttachmentBehaviour == FieldAttachmentBehaviour.Normal)
                    {
                        // Subtracting 65 turns 'A' into column 0; for "C4" the column is 2.
                        result.Column = position[0] - 65; //-> hier ist der erste buchstabe A und das entspricht 65 in der ascii code tafel
                        // The remainder is read as a one-based row and stored zero-based, so "C4"
                        // gives Row 3; Convert.ToInt32 throws FormatException when it is not a
                        // whole number.
                        result.Row = Convert.ToInt32(position.Substring(1), NumberFormatInfo.InvariantInfo) - 1;
                    }
                    else
                        result.ReferenzFeld = position.Substring(1);

                    return result;
                }
            }
            else
                return null;
        }
    }
}
