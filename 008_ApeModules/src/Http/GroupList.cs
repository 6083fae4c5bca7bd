/*
 * An ordered list of regex groups passed to substitution. The Match constructor copies every group
 * of a match, starting with group 0, the whole match. AddGroup appends further groups. Indexing
 * follows insertion order, and an index out of range throws ArgumentOutOfRangeException.
 */
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace Http {
    internal class GroupList {
        public GroupList() {
        }

        public GroupList(Match arg) {
            AddMatchGroups(arg);
        }

        public void AddMatchGroups(Match arg) {
            GroupCollection matchCollection = arg.Groups;
            for(int i = 0; i < matchCollection.Count; ++i) {
                AddGroup(matchCollection[i]);
            }
        }

        public void AddGroup(Group arg) {
            mActualRegexMatchCollection.Add(arg);
        }

        public int GetGroupCount() {
            return mActualRegexMatchCollection.Count;
        }

        public Group this[int index] {
            get {
                return mActualRegexMatchCollection[index];
            }
        }

        private readonly List<Group> mActualRegexMatchCollection = new List<Group>();

        public static GroupList Empty = new GroupList();
    }
}
