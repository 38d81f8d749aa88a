/*
 * Checks the rules the jobs depend on, one at a time: editing GarraLix text inside cell comments,
 * reading a range into CellData, formatting values, matching a selection to a whole publication,
 * parsing subscription names, mapping service result codes to exceptions, dialogs that stay open
 * after a refused entry, message box rendering and config lookup. xUnit creates a new class
 * instance for each test, so every test gets its own Session from the field initializer. Private
 * members of DataStore are reached through reflection.
 */
using System;
using System.Collections;
using System.Reflection;
using GarraLix.Addin;
using GarraLix.Addin.Exceptions;
using GarraLix.Addin.GarraLixWebService;
using GarraLix.Excel9.Interop;
using Xunit;

namespace GarraLix.Tests
{
    /// <summary>The rules the jobs rest on.</summary>
    public class RuleTests
    {
        private readonly Session _session = new Session();

        private Range cell(string reference)
        {
            return _session.Range(reference);
        }

        [Fact]
        public void Comments_KeepTheUsersTextAroundTheGarraLixBlock()
        {
            Range a1 = cell("A1");
            a1.AddComment("my note");
            ExcelUtilities.AppendTextToComment(a1, "Publication: P, row=1, column=1");
            ExcelUtilities.AppendTextToComment(a1, "Publication: Q, row=1, column=1");
            // The first append adds a "GarraLix: " prefix after the user's own text. Later appends
            // add plain lines to the same block, and every line ends with a newline.
            Assert.Equal("my note\nGarraLix: Publication: P, row=1, column=1\nPublication: Q, row=1, column=1\n", Session.CommentOf(a1));

            // Only the description of the matching line changes; the row and column stay.
            ExcelUtilities.ReplaceDescriptionInComment(a1, "Q", "R");
            Assert.Contains("Publication: R, row=1", Session.CommentOf(a1));

            // Deleting by text removes the matching line, and the prefix moves to the line that
            // remains.
            ExcelUtilities.DeleteComment(a1, "Publication: P");
            Assert.Equal("my note\nGarraLix: Publication: R, row=1, column=1\n", Session.CommentOf(a1));

            // SetCommentText replaces the whole GarraLix block but keeps the user's note in front
            // of it.
            ExcelUtilities.SetCommentText(a1, "Subscription: S, row=1, column=1");
            Assert.Equal("my note\nGarraLix: Subscription: S, row=1, column=1\n", Session.CommentOf(a1));

            // Passing null removes the block entirely, leaving the note with no trailing newline.
            ExcelUtilities.DeleteComment(a1, null);
            Assert.Equal("my note", Session.CommentOf(a1));
        }

        [Fact]
        public void Comments_AGarraLixOnlyCommentIsDeletedWhole()
        {
            Range b1 = cell("B1");
            ExcelUtilities.SetCommentText(b1, "Subscription: S, row=1, column=1");
            Assert.True(ExcelUtilities.HasComment(b1));
            // With no user text left, the comment itself is removed, so Comment becomes null.
            ExcelUtilities.DeleteComment(b1, null);
            Assert.Null(b1.Comment);
        }

        [Fact]
        public void GetDataForRange_GivesEachCellsPositionValueAndFormat()
        {
            Range range = cell("B2:C3");
            range.Value = new object[,] { { 1.5, "x" }, { null, 4.0 } };
            ((Range)range.Cells[2, 2]).NumberFormat = "0.00";

            // Cells are expected in row-major order. data[1] is C2, at row 1, column 2, holding
            // "x" with the default General format. data[2] is the empty B3. data[3] is C3, at 2,2,
            // where 4.0 becomes "4" under 0.00.
            CellData[] data = ExcelUtilities.GetDataForRange(range);

            Assert.Equal(4, data.Length);
            Assert.Equal(new object[] { 1, 2, "x", "General" }, new object[] { data[1].Row, data[1].Column, data[1].Data, data[1].Format });
            Assert.Null(data[2].Data);
            Assert.Equal(new object[] { 2, 2, "4", "0.00" }, new object[] { data[3].Row, data[3].Column, data[3].Data, data[3].Format });
        }

        [Fact]
        public void FormatValue_FormatsNumbersAndLeavesTextAlone()
        {
            // The number 12.5 under 0.00 becomes "12.50", while text that is not a number comes
            // back unchanged.
            Assert.Equal("12.50", ExcelUtilities.FormatValue(_session.Excel, "12.5", "0.00"));
            Assert.Equal("north", ExcelUtilities.FormatValue(_session.Excel, "north", "0.00"));
        }

        [Fact]
        public void RangeContainsEntirePublication_OnlyForExactlyOnePublication()
        {
            DataStore dataStore = _session.LogIn("Pat");
            // Assigning one value to a range fills every cell of it.
            cell("A1:B2").Value = 1.0;
            int id = dataStore.AddPublication(cell("A1:B2"), "Whole", new ArrayList());

            Assert.Equal(id, dataStore.RangeContainsEntirePublication(cell("A1:B2")).PublicationID);
            // A second workbook name over the same cells must not stop the match.
            _session.Excel.ActiveWorkbook.Names.Add("Table1", cell("A1:B2"), true, null, null, null, null, null, null, null, null);
            Assert.Equal(id, dataStore.RangeContainsEntirePublication(cell("A1:B2")).PublicationID);
            // The expected result is null for a part of the publication, a larger range, a range
            // elsewhere and a union with an extra cell. Only a range covering exactly one
            // publication matches.
            Assert.Null(dataStore.RangeContainsEntirePublication(cell("A1:B1")));
            Assert.Null(dataStore.RangeContainsEntirePublication(cell("A1:C2")));
            Assert.Null(dataStore.RangeContainsEntirePublication(cell("D4:E5")));
            // Union takes thirty range arguments, and the unused ones are passed as null.
            Assert.Null(dataStore.RangeContainsEntirePublication(_session.Excel.Union(cell("A1:B2"), cell("D4"),
                null, null, null, null, null, null, null, null, null, null, null, null, null, null,
                null, null, null, null, null, null, null, null, null, null, null, null, null, null)));
        }

        [Fact]
        public void SubscriptionNames_AreReadPastTheGuid()
        {
            DataStore dataStore = _session.LogIn("Quinn");
            // The guid sits between the prefix and the numbers. Format "N" gives 32 hex digits
            // with no hyphens or underscores, and the parser must still read 42, 3 and 5 after it.
            Name name = _session.Excel.ActiveWorkbook.Names.Add("LIVE_CELL_SUBSCRIPTION_" + Guid.NewGuid().ToString("N") + "_42_3_5", cell("A1"),
                true, null, null, null, null, null, null, null, null);
            object parameters = typeof(DataStore).GetMethod("getParametersFromRangeName", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dataStore, new object[] { name });

            Assert.Equal(42, field(parameters, "PublicationID"));
            Assert.Equal(3, field(parameters, "RowIndex"));
            Assert.Equal(5, field(parameters, "ColumnIndex"));
        }

        private static object field(object target, string name)
        {
            // The field is looked up as a public instance field on the parameter object's own
            // type.
            return target.GetType().GetField(name).GetValue(target);
        }

        [Fact]
        public void PublicationResults_MapToTheirExceptions()
        {
            // The overload is chosen by its exact parameter types, a PublicationResult and an
            // ArrayList.
            MethodInfo map = typeof(DataStore).GetMethod("throwExceptionFromResult", BindingFlags.NonPublic | BindingFlags.Static, null,
                new Type[] { typeof(PublicationResult), typeof(ArrayList) }, null);
            Func<PublicationResultCode, Exception> thrown = delegate(PublicationResultCode code)
            {
                PublicationResult result = new PublicationResult();
                result.ResultCode = code;
                result.ErrorMessage = "message";
                // Invoke wraps whatever the method throws in TargetInvocationException, so the
                // inner exception is returned. Null means nothing was thrown.
                try { map.Invoke(null, new object[] { result, new ArrayList() }); return null; }
                catch (TargetInvocationException e) { return e.InnerException; }
            };

            Assert.Null(thrown(PublicationResultCode.Success));
            Assert.Equal(PublicationResultCode.NotPublicationOwner, ((PublicationResultException)thrown(PublicationResultCode.NotPublicationOwner)).Result);
            Assert.IsType<PublicationResultException>(thrown(PublicationResultCode.PublicationDoesNotExist));
            Assert.IsType<PublicationDeletedException>(thrown(PublicationResultCode.PublicationDeleted));
            // The value 99 is not a named code and is expected to give
            // ArgumentOutOfRangeException.
            Assert.IsType<ArgumentOutOfRangeException>(thrown((PublicationResultCode)99));
        }

        [Fact]
        public void PublishAndEditDialogs_StayOpenAfterARefusedEntry()
        {
            _session.LogIn("Rae");
            cell("A1").Value = 1.0;
            _session.Select("A1");
            // The windows come in this order. First, Publish is pressed with an empty description.
            // Second, the refusal (seen[1]) is closed with OK. Third, the dialog is filled with
            // "Kept". Fourth, a question is answered No. Fifth, seen[4] shows the Publish dialog
            // back again, where Publish and then Yes complete it.
            System.Collections.Generic.List<string> seen = _session.Click("Publish", Ui.Press("Publish"), Ui.Press("OK"),
                Ui.Fill("Publish", "_txtDescription", "Kept"), Ui.Press("No"), Ui.Press("Publish"), Ui.Press("Yes"));
            Assert.Contains("Please enter a description", seen[1]);
            Assert.StartsWith("PublishDialog", seen[4]);
            Assert.Contains("Publication: Kept, row=1", Session.CommentOf(cell("A1")));

            _session.Click("Edit / Delete Publications", delegate(System.Windows.Forms.Form list)
            {
                Ui.Find<System.Windows.Forms.ListView>(list, "_listviewPublications").Items[0].Selected = true;
                Ui.Press("Edit")(list);
            }, Ui.Fill("OK", "_textDescription", ""), Ui.Press("OK"), Ui.Fill("OK", "_textDescription", "Renamed"), Ui.Press("Yes"), Ui.Press("Close"));
            Assert.Contains("Publication: Renamed, row=1", Session.CommentOf(cell("A1")));
        }

        [Fact]
        public void RichMessageBox_RendersRichTextAndShowsPlainTextAsIs()
        {
            // describe adds each label or rich text box after " | ", so rich text is expected to
            // show only its words. Plain text containing braces is expected to stay as written.
            Assert.EndsWith("| Service down today", Ui.Run(delegate { RichMessageBox.Show(@"{\rtf1 Service {\b down} today}"); })[0]);
            Assert.EndsWith("| Plain {text}", Ui.Run(delegate { RichMessageBox.Show("Plain {text}"); })[0]);
        }

        [Fact]
        public void ConfigFile_IsFoundBesideTheAssembly()
        {
            Assert.Equal("", DataStore.CheckWebServiceStatus().Message);
            // Finds the "Config file: " line among the diagnostics lines and checks that the path
            // after the label exists. The line is passed as the failure message.
            string line = Array.Find(DataStore.GetDiagnosticsString().Split('\n'), delegate(string l) { return l.StartsWith("Config file: "); });
            Assert.True(System.IO.File.Exists(line.Substring("Config file: ".Length)), line);
        }
    }
}
