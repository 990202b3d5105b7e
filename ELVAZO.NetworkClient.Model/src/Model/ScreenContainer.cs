/*
 * A screen element that holds records, column definitions and a queue of record actions. The
 * constructor creates all three collections, and their setters are private, so they are never null
 * on a new instance and other code can only fill them in place. The queue hands out actions in the
 * order they were added.
 */
using System.Collections.Generic;
using ELVAZO.NetworkClient.Model.Actions;

namespace ELVAZO.NetworkClient.Model
{
    public class ScreenContainer : ScreenElement
    {
        #region Properties

        public List<ScreenRecord> Records { get; private set; }

        public List<ScreenColumn> Columns { get; private set; }

        public bool HasSubRecords { get; set; }

        public ScreenFunction DefaultPopup { get; set; }

        /// <summary>
        /// Actions for the current cycle
        /// </summary>
        public Queue<RecordAction> ScheduledRecordActions { get; private set; }

        public bool ReorderSequence { get; set; }

        #endregion Properties

        #region Constructors

        public ScreenContainer()
        {
            Records = new List<ScreenRecord>();
            Columns = new List<ScreenColumn>();
            HasSubRecords = false;
            ScheduledRecordActions = new Queue<RecordAction>();
        }

        #endregion Constructors
    }
}
