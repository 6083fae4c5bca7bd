/*
 * Collects regex Group objects into an indexable list. The Match constructor and Add(Match) append
 * every group of a match in order, and Add(Group) appends a single group after those already held.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Talvotra.Ape.Common
{
	/// <summary>
	/// Summary description for TalvotraGroupCollection.
	/// </summary>
	class TalvotraGroupCollection
	{
        public TalvotraGroupCollection(Match match)
        {
            Add(match);
        }

        public TalvotraGroupCollection()
        {}

        public void Add(Match match)
        {
            GroupCollection groupCollection = match.Groups;
            // Groups[0] is the whole match, so one match adds the pattern's group count plus one.
            for (int i = 0; i < groupCollection.Count; i++)
                Add(groupCollection[i]);
        }
        private readonly List<Group> _gr = new List<Group>();

        public void Add(Group x)
        {
            _gr.Add(x);
        }
        
        public int Size()
        {
            return _gr.Count;
        }

        public Group this[int v]
        {
            get { return _gr[v]; }
        }

        static public TalvotraGroupCollection Empty = new TalvotraGroupCollection();
	}
}
