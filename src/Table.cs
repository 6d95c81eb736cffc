using System;
using Aspose.Email.Mapi;

namespace MsgViewer {
    /// <summary>
    /// One row of the message table: attachment flag, From, To, Subject, sent date, delivery time, size in KB,
    /// and the message itself for the details.
    /// </summary>
    public class Table
    {
        public Table (string firstColumn, string secondColumn, string thirdColumn, string forthColumn, string fifthColumn, string sixthColumn, string seventhColumn, MapiMessage eightColumn)
        {
            FirstColumn = firstColumn;
            SecondColumn = secondColumn;
            ThirdColumn = thirdColumn;
            ForthColumn = forthColumn;
            FifthColumn = fifthColumn;
            SixthColumn = sixthColumn;
            SeventhColumn = seventhColumn;
            EightColumn = eightColumn;
        }

        public string FirstColumn { get; }

        public string SecondColumn { get; }

        public string ThirdColumn { get; }

        public string ForthColumn { get; }

        public string FifthColumn { get; }

        public string SixthColumn { get; }

        public string SeventhColumn { get; }

        public MapiMessage EightColumn { get; }
    }
}
