/*
 * Holds the text of a grid cell as separate lines, plus an optional effect and image. The params
 * constructor strips carriage returns and splits each string on '\n', so ("a\r\nb", "c") gives the
 * lines "a", "b" and "c". Text joins the lines back with Environment.NewLine, while ToString
 * returns one "X" line per content line rather than the text itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELVAZO.NetworkClient.Model.Enums;
using System.Text;

namespace ELVAZO.NetworkClient.Model
{
    public class ScreenCell
    {
        public List<string> Content { get; private set; }

        public ScreenCellEffect Effect { get; set; }
        public ResourceMultiSizeImage Image { get; set; }

        public ScreenCell()
        {
            Content = new List<string>();
        }

        public ScreenCell(params string[] content)
        {
            Content = new List<string>();
            Content.AddRange(content.SelectMany(x => (x.Replace("\r", "")).Split('\n')));
        }

        public string FirstLine
        {
            get
            {
                // An empty cell yields "" instead of throwing on index 0.
                if (Content.Count > 0)
                    return Content[0];
                else
                    return "";
            }
        }

        public bool HasMultilines
        {
            get { return Content.Count > 1; }
        }

        #region Methodes
        public override string ToString()
        {
            return GetStrippedContent();
        }

        private string GetStrippedContent()
        {
            StringBuilder result = new StringBuilder();
            for (int i = 0; i < Content.Count; i++)
            {
                result.AppendLine("X");
            }
            return result.ToString();
        }

        public string Text
        {
            get
            {
                return String.Join(Environment.NewLine, Content);
            }
        }
        #endregion
    }
}
