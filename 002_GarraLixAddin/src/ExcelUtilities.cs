using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Text;

namespace GarraLix.Addin
{
    /// <summary>
    /// Parsed from a split string array: index 0 is the publication ID, 1 the row, 2 the column.
    /// Fewer than three entries throws; non-numeric text throws FormatException, and a null entry
    /// gives 0.
    /// </summary>
    internal struct PublicationParameters
    {
        public int PublicationID;
        public int RowIndex;
        public int ColumnIndex;

        public PublicationParameters(string[] parameters)
        {
            PublicationID = Convert.ToInt32(parameters[0]);
            RowIndex = Convert.ToInt32(parameters[1]);
            ColumnIndex = Convert.ToInt32(parameters[2]);

        }
    }



    /// <summary>
    /// This class collects basic utility methods useful for the GarraLix add-in.
    /// </summary>
    public sealed class ExcelUtilities
    {
        /// <summary>
        /// Packs the colour as red + green*256 + blue*65536, the order the spreadsheet expects.
        /// Pure red (255,0,0) gives 255 and pure blue (0,0,255) gives 16711680. Alpha is ignored.
        /// </summary>
        public static double ToExcelColor(Color color)
        {
            byte red = color.R;
            byte green = color.G;
            byte blue = color.B;

            double colorNumber = blue * 256 * 256 + green * 256 + red;

            return colorNumber;
        }

        #region Fields

        public static object MISSING_VALUE = Missing.Value;

        /// <summary>
        /// These limits match the older worksheet grid of 256 columns by 65536 rows.
        /// </summary>
        public static int MAX_COLUMNS_IN_WORKSHEET = 256;

        public static int MAX_ROWS_IN_WORKSHEET = 65536;
        #endregion

        /// <summary>
        /// Set, together with COMMENT_PREFIX, when the add-in starts (ClientApplication's
        /// constructor), before any comment helper runs; DeleteComment indexes the delimiter's
        /// first character.
        /// </summary>
        public static string COMMENT_DELIMITER
        {
            get { return _commentDelimiter; }
            set { _commentDelimiter = value; }
        }

        public static string COMMENT_PREFIX = null;

        #region Methods
     

        /// <summary>
        /// Gets the data for a given range
        /// </summary>
        /// <param name="range">Range whose data should be returned</param>
        /// <returns>The data for the given range</returns>
        public static GarraLixWebService.CellData[] GetDataForRange(Excel9.Interop.Range range)
        {
            GarraLixWebService.CellData[] cellDataArray = null;

            // special case: single cell:
            if ((range.Rows.Count == 1) && (range.Columns.Count == 1))
            {
                cellDataArray = new GarraLixWebService.CellData[1];
                cellDataArray[0] = new GarraLixWebService.CellData();
                cellDataArray[0].Row = 1;
                cellDataArray[0].Column = 1;

                if (range.Value != null)
                {
                    cellDataArray[0].Data = Convert.ToString(range.Value);
                }

                if (range.NumberFormat != null)
                {
                    cellDataArray[0].Format = Convert.ToString(range.NumberFormat);
                }
            }
            else
            {
                /* Array values for a row, column range are: [1,1; 2,1; 1,2; 2,2].
                 * For a range with more than four cells,  
                 * the rows and columns are accessed through the Array.GetLowerBound. */
                Array cellArray = (Array)range.Cells.Value;
                // Cell value arrays from the interop are usually 1-based. Adding the lower bound
                // turns loop counters into real array indices, and those indices are also reported
                // as the cell's row and column inside the range.
                int rowOffset = cellArray.GetLowerBound(0);
                int columnOffset = cellArray.GetLowerBound(1);
                int rows = cellArray.GetLength(0);
                int columns = cellArray.GetLength(1);

                // Sized from the range's cell count. This assumes the value array covers exactly
                // rows*columns cells, so a multi-area range can leave unused slots or overflow.
                cellDataArray = new GarraLixWebService.CellData[range.Cells.Count];
                int cellDataArrayCounter = 0;

                for (int i = 0; i < rows; i++)
                {
                    for (int j = 0; j < columns; j++)
                    {
                        GarraLixWebService.CellData cellData = new GarraLixWebService.CellData();
                        cellData.Row = rowOffset + i;
                        cellData.Column = columnOffset + j;


                        /* Convert the value of the cell to add it to the data arry, 
                         * because Field[row,column] yields only an Object type. */
                        object dataCell = cellArray.GetValue(cellData.Row, cellData.Column);
                        if (dataCell != null)
                        {
                            cellData.Data = Convert.ToString(dataCell);
                        }

                        // The number format is read one cell at a time because a multi-cell
                        // NumberFormat can be null when the cells differ. Each read is a separate
                        // interop call.
                        object nfCell = ((Excel9.Interop.Range)range.Cells[cellData.Row, cellData.Column]).NumberFormat;
                        if (nfCell != null)
                        {
                            cellData.Format = Convert.ToString(nfCell);
                        }

                        cellDataArray[cellDataArrayCounter++] = cellData;
                    }
                }
            }
            return cellDataArray;
        }

        /// <summary>
        /// Gets the data for a single cell.
        /// </summary>
        public static GarraLixWebService.CellData GetDataForCell(Excel9.Interop.Range range, int rowIndex, int columnIndex)
        {
            GarraLixWebService.CellData cellData = new GarraLixWebService.CellData();
            cellData.Row = rowIndex;
            cellData.Column = columnIndex;
            
            if (range.Value != null)
            {
                cellData.Data = Convert.ToString(range.Value);
            }

            if (range.NumberFormat != null)
            {
                cellData.Format = Convert.ToString(range.NumberFormat);
            }
            return cellData;
        }

      
        /// <summary>
        /// This method formats the given value according to the given numberFormat and returns the formatted value.
        /// E.g. if the value is equal to 12.1243 and the format is equal to '0.000' the returned value should be 12.124.
        /// </summary>
        public static object FormatValue(Excel9.Interop.Application excelApplication, string value, string numberFormat)
        {
            // Double quotes in the format are turned into single quotes so they cannot end the
            // quoted format argument in the Text() formula.
            numberFormat = numberFormat.Replace('"', '\'');
            // Doubling quotes keeps a value containing " from breaking the formula string. A null
            // value is concatenated as empty text.
            string escapedValue = value == null ? value : value.Replace("\"", "\"\"");
            object formattedValue = excelApplication.Evaluate("Text(\"" + escapedValue + "\", \"" + numberFormat + "\")");
            // This number is the code Evaluate returns when the formula fails. In that case the
            // raw value is returned unchanged.
            if (formattedValue.ToString().Equals("-2146826273"))
            {
                return value;
            }
            return formattedValue;
        }

        /// <summary>
        /// Adds the given description to a comment of the given range
        /// </summary>
        /// <param name="range">Range whose comment should be updated</param>
        /// <param name="comment">Description to be added</param>
        public static void AppendTextToComment(Excel9.Interop.Range range, string comment)
        {
            // Get the existing comment
            Excel9.Interop.Comment excelComment = range.Comment;
            // If there isn't an 'old' comment
            if (excelComment == null)
            {
                // Then add comment
                excelComment = range.AddComment(decorateComment(comment));
            }
            else
            {
                // Get comment information
                CommentInfo commentInfo = getCommentInfo(range);
                string oldComment = commentInfo.CommentText;

                // Append existing comment up to 'end' index
                StringBuilder newComment = new StringBuilder(oldComment.Substring(0, Math.Min(commentInfo.EndIndex + 1, oldComment.Length)));
                // Add the comment to the 'end' of the existing GarraLixComment

                if (commentInfo.ContainsApplicationComment)
                {
                    newComment.Append(comment + COMMENT_DELIMITER);
                }
                else
                {
                    newComment.Append(decorateComment(comment));
                }

                // Append the rest of the existing comment
                if (commentInfo.EndIndex < commentInfo.CommentText.Length - 1)
                {
                    newComment.Append(oldComment.Substring(commentInfo.EndIndex + 1));
                }

                excelComment.Text(newComment.ToString(), Type.Missing, Type.Missing);
            }
        }

        /// <summary>
        /// Sets the comment of the given range
        /// </summary>
        /// <param name="range">Range whose comment should be set</param>
        /// <param name="comment">String to set as the comment</param>
        public static void SetCommentText(Excel9.Interop.Range range, string comment)
        {
            CommentInfo commentInfo = getCommentInfo(range);
            // With no tagged block present, setting text behaves like appending, which also
            // creates the comment when none exists.
            if (commentInfo == null || commentInfo.StartIndex == commentInfo.CommentText.Length)
            {
                AppendTextToComment(range, comment);
                return;
            }

            string oldComment = commentInfo.CommentText;
            // Set the start of the old comment to the beginning of the GarraLixComment
            StringBuilder newComment = new StringBuilder(oldComment.Substring(0, commentInfo.StartIndex));
            // Add the comment to the end of the GarraLixComment
            newComment.Append(decorateComment(comment));
            // Add the end of the old comment
            if (commentInfo.EndIndex < commentInfo.CommentText.Length - 1)
            {
                newComment.Append(oldComment.Substring(commentInfo.EndIndex + 1));
            }

            range.Comment.Text(newComment.ToString(), Type.Missing, Type.Missing);
        }

        public static bool HasComment(Excel9.Interop.Range range)
        {
            return (getCommentInfo(range) != null);
        }

        public static void ReplaceDescriptionInComment(Excel9.Interop.Range range, string originalDescription, string updatedDescription)
        {
            CommentInfo commentInfo = getCommentInfo(range);
            // The search is limited to the tagged block, so user text outside it is never changed.
            // Only the first match is replaced.
            if (commentInfo != null && commentInfo.StartIndex < commentInfo.CommentText.Length)
            {
                // Block length runs from the delimiter+prefix start through the closing delimiter.
                // For example, StartIndex 5 and EndIndex 20 give 16 characters.
                string oldDescription = commentInfo.CommentText.Substring(commentInfo.StartIndex, commentInfo.EndIndex - commentInfo.StartIndex + 1);
                int descriptionStartIndex = oldDescription.IndexOf(originalDescription);

                // Check if the original description is part of the GarraLixComment in the range
                if (descriptionStartIndex >= 0) // originalDescription found
                {
                    descriptionStartIndex += commentInfo.StartIndex;
                    string newComment = commentInfo.CommentText.Substring(0, descriptionStartIndex) + updatedDescription + commentInfo.CommentText.Substring(descriptionStartIndex + originalDescription.Length);
                    range.Comment.Text(newComment, Type.Missing, Type.Missing);
                }
            }
        }

        public static void DeleteComment(Excel9.Interop.Range range, string description)
        {
            CommentInfo commentInfo = getCommentInfo(range);
            if (commentInfo != null && commentInfo.StartIndex != commentInfo.CommentText.Length)
            {
                string oldComment = commentInfo.CommentText;
                StringBuilder newcomment = new StringBuilder(oldComment.Substring(0, commentInfo.StartIndex));

                // A null description drops the whole tagged block and keeps the user text on
                // either side.
                if (description == null)
                {
                    newcomment.Append(string.Empty);
                }
                else
                {
                    string garraLixComment = oldComment.Substring(commentInfo.StartIndex, commentInfo.EndIndex - commentInfo.StartIndex + 1);

                    bool isFirst = true;
                    // Splits on the first character of the delimiter only, so a multi-character
                    // delimiter leaves its other characters in the items.
                    foreach (string item in garraLixComment.Split(COMMENT_DELIMITER.ToCharArray()[0]))
                    {
                        // An entry is removed when it contains the description anywhere, so a
                        // short description can remove several entries.
                        if (item.IndexOf(description) < 0 && !Utility.IsNullOrEmpty(item))
                        {
                            // The first surviving entry must restart the block with
                            // delimiter+prefix. If it already carries the prefix, only the leading
                            // delimiter is written back.
                            if (isFirst && (item.IndexOf(COMMENT_PREFIX) == -1))
                            {
                                newcomment.Append(decorateComment(item));
                            }
                            else
                            {
                                if (isFirst)
                                {
                                    newcomment.Append(COMMENT_DELIMITER);
                                }
                                newcomment.Append(item + COMMENT_DELIMITER);
                            }

                            isFirst = false;
                        }
                    }

                }
                // Add the second part of the original comment
                if (commentInfo.EndIndex < commentInfo.CommentText.Length - 1)
                {
                    newcomment.Append(oldComment.Substring(commentInfo.EndIndex + 1));
                }


                // The comment is deleted outright when nothing is left, rather than left empty.
                if (newcomment.Length == 0)
                {
                    range.Comment.Delete();
                }
                else
                {
                    range.Comment.Text(newcomment.ToString(), Type.Missing, Type.Missing);
                }
            }
        }

        /// <summary>
        /// Marks the tagged block inside a comment's text. StartIndex and EndIndex equal the text
        /// length when no block is found, which callers test for.
        /// </summary>
        private class CommentInfo
        {
            public int StartIndex;
            public int EndIndex;
            public string CommentText = null;
            public bool ContainsApplicationComment = false;

            public CommentInfo(string commentText)
            {
                CommentText = commentText;
                StartIndex = CommentText.Length;
                EndIndex = CommentText.Length;
            }
        }

        private static CommentInfo getCommentInfo(Excel9.Interop.Range range)
        {
            // Get the existing comment
            Excel9.Interop.Comment excelComment = range.Comment;
            if (excelComment == null)
            {
                return null;
            }

            // Get comment information
            string commentText = excelComment.Text(Type.Missing, Type.Missing, Type.Missing);
            CommentInfo commentInfo = new CommentInfo(commentText);

            // The block begins at the first delimiter immediately followed by the prefix.
            int index = commentText.IndexOf(COMMENT_DELIMITER + COMMENT_PREFIX);
            if (index != -1)
            {
                commentInfo.StartIndex = index;
                commentInfo.ContainsApplicationComment = true;
            }
            else
            {
                commentInfo.ContainsApplicationComment = false;
                return commentInfo;
            }

            // The block ends at the last delimiter anywhere in the text, so a delimiter in user
            // text after the block extends it.
            index = commentText.LastIndexOf(COMMENT_DELIMITER);
            if (index != -1)
            {
                commentInfo.EndIndex = index;
            }

            return commentInfo;
        }

        private static string decorateComment(string comment)
        {
            return COMMENT_DELIMITER + COMMENT_PREFIX + comment + COMMENT_DELIMITER;
        }

        /// <summary>
        /// Reading RefersToRange throws when the name no longer points to cells. The name is then
        /// deleted, so this check has a side effect.
        /// </summary>
        public static bool IsRangeNameValid(Excel9.Interop.Name rangeName)
        {
            bool result = true;
            try
            {
                Excel9.Interop.Range range = rangeName.RefersToRange;
            }
            catch (Exception)
            {
                rangeName.Delete();
                result = false;
            }
            return result;
        }

        private static string _commentDelimiter = null;
        #endregion
    }
}
