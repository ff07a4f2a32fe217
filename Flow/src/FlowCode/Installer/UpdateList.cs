/*
 * Holds a hard-coded list of UpdateItem entries, each built from four integers, and exposes that
 * list through one property. The constructor fills the list for every new instance, so each
 * UpdateList owns its own 52 entries.
 */
using System.Collections.Generic;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Flow.Common;
using MySql.Data.MySqlClient;

namespace Flow.FlowCode.Installer
{
    public class UpdateList
    {
        //this list MUST contain all released scripts, in the order of newest to oldest release
        private readonly List<UpdateItem> Updates = new List<UpdateItem>();

        /// <summary>
        /// Builds the list in memory only; it runs no query and does no I/O.
        /// </summary>
        public UpdateList()
        {
            // Entries are appended in strictly descending order when the four arguments are
            // compared left to right. For example, (9, 11, 2, 3) precedes (9, 8, 1, 4) because 11
            // > 8, and (9, 8, 1, 4) precedes (9, 8, 1, 3) on the last argument. No two entries
            // repeat.
            Updates.Add(new UpdateItem(9, 11, 2, 3));
            Updates.Add(new UpdateItem(9, 8, 1, 4));
            Updates.Add(new UpdateItem(9, 8, 1, 3));
            Updates.Add(new UpdateItem(9, 8, 1, 2));
            Updates.Add(new UpdateItem(9, 8, 1, 1));
            Updates.Add(new UpdateItem(9, 8, 1, 0));
            Updates.Add(new UpdateItem(9, 4, 1, 4));
            Updates.Add(new UpdateItem(9, 3, 5, 2));
            Updates.Add(new UpdateItem(9, 3, 2, 2));
            Updates.Add(new UpdateItem(9, 2, 5, 2));
            Updates.Add(new UpdateItem(9, 2, 4, 3));
            Updates.Add(new UpdateItem(8, 11, 4, 3));
            Updates.Add(new UpdateItem(8, 9, 4, 3));
            Updates.Add(new UpdateItem(8, 8, 5, 1));
            Updates.Add(new UpdateItem(8, 8, 4, 3));
            Updates.Add(new UpdateItem(8, 2, 2, 2));
            Updates.Add(new UpdateItem(7, 11, 4, 2));
            Updates.Add(new UpdateItem(7, 11, 1, 2));
            Updates.Add(new UpdateItem(7, 9, 4, 2));
            Updates.Add(new UpdateItem(7, 8, 4, 2));
            Updates.Add(new UpdateItem(7, 5, 4, 2));
            Updates.Add(new UpdateItem(7, 5, 1, 1));
            Updates.Add(new UpdateItem(6, 12, 4, 1));
            Updates.Add(new UpdateItem(6, 12, 3, 5));
            Updates.Add(new UpdateItem(6, 10, 4, 6));
            Updates.Add(new UpdateItem(6, 10, 2, 6));
            Updates.Add(new UpdateItem(6, 10, 2, 5));
            Updates.Add(new UpdateItem(6, 10, 2, 4));
            Updates.Add(new UpdateItem(6, 10, 2, 3));
            Updates.Add(new UpdateItem(6, 10, 2, 2));
            Updates.Add(new UpdateItem(6, 10, 2, 1));
            Updates.Add(new UpdateItem(6, 8, 5, 1));
            Updates.Add(new UpdateItem(6, 8, 4, 5));
            Updates.Add(new UpdateItem(6, 7, 5, 3));
            Updates.Add(new UpdateItem(6, 7, 3, 4));
            Updates.Add(new UpdateItem(6, 7, 3, 3));
            Updates.Add(new UpdateItem(6, 7, 2, 6));
            Updates.Add(new UpdateItem(6, 7, 2, 3));
            Updates.Add(new UpdateItem(6, 7, 1, 6));
            Updates.Add(new UpdateItem(6, 7, 1, 2));
            Updates.Add(new UpdateItem(6, 6, 4, 2));
            Updates.Add(new UpdateItem(6, 6, 3, 5));
            Updates.Add(new UpdateItem(6, 6, 3, 3));
            Updates.Add(new UpdateItem(6, 5, 5, 3));
            Updates.Add(new UpdateItem(6, 4, 5, 3));
            Updates.Add(new UpdateItem(6, 4, 4, 6));
            Updates.Add(new UpdateItem(6, 4, 3, 6));
            Updates.Add(new UpdateItem(6, 4, 3, 5));
            Updates.Add(new UpdateItem(6, 3, 5, 4));
            Updates.Add(new UpdateItem(6, 3, 4, 5));
            Updates.Add(new UpdateItem(6, 3, 3, 2));
            Updates.Add(new UpdateItem(6, 2, 2, 6));
        }

        /// <summary>
        /// Returns the internal list instance, not a copy. A caller that adds, removes or reorders
        /// entries therefore changes this object's list and can break the required order.
        /// </summary>
        public List<UpdateItem> ProductUpdateList
        {
            get { return Updates; }            
        }
    }
}
