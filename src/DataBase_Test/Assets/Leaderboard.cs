/*
 * Tracks a rating per user and enumerates users from highest rating to lowest. Each Node lives in
 * two structures at once: a List kept sorted by UserID for binary-search lookup and insertion, and
 * a doubly linked list kept in ascending rating order. AddRatting finds or creates the node, adds
 * to its rating, then calls SortWhere to move only that node to its new place, so both structures
 * share the same Node objects and must stay in step.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Leaderboard : IEnumerable<Leaderboard.Node>
{
    public class Node
    {
        public long UserID { get; }
        public int ratting;

        public Node( long userid )
        { UserID = userid; }

        public override string ToString()
        { return string.Format( "{0}-{1}", UserID, ratting ); }
    }
    /// <summary>
    /// Doubly linked list ordered from the lowest rating at First to the highest at Last; its
    /// enumerator walks backwards from Last.
    /// </summary>
    class LinkedList : IEnumerable<Leaderboard.Node>
    {
        public class Node
        {
            public Node previous;
            public Leaderboard.Node value;
            public Node next;

            public Node( Leaderboard.Node value, Node previous, Node next )
            {
                this.value = value;
                this.previous = previous;
                this.next = next;
            }

            public override string ToString()
            { return value?.ToString(); }
        }

        class Enumerator : IEnumerator<Leaderboard.Node>
        {
            Node _last; 
            Node _current;
            bool atBegin;

            public Enumerator( Node last )
            {
                _last = last;
                _current = null;
                atBegin = true;
            }
            
            public void Dispose() { }

            /// <summary>
            /// The first call starts at Last; each later call steps to previous, ending after
            /// First.
            /// </summary>
            public bool MoveNext()
            {
                if( atBegin )
                {
                    atBegin = false;
                    _current = _last;
                }
                else
                    _current = _current.previous;

                return _current != null;
            }

            public void Reset()
            {
                atBegin = true;
                _current = null;
            }

            public Leaderboard.Node Current
            { get { return _current.value; } }

            object IEnumerator.Current
            { get { return Current; } }
        }

        public Node First { get; private set; }
        public Node Last { get; private set; }
        public int Count { get; private set; }

        public Node Add( Leaderboard.Node value )
        {
            // Count is incremented before the check, so a value of 1 means the list was empty.
            if( ( ++Count ).Equals( 1 ) )
                return First = Last = new Node( value, null, null );
            else
            {
                Node newNode = new Node( value, Last, null );
                Last.next = newNode;
                Last = newNode;
                return newNode;
            }
        }

        /// <summary>
        /// Unlinks the node and fixes First and Last but leaves Count and the node's own links as
        /// they were, since SortWhere reinserts it straight away and overwrites them.
        /// </summary>
        public Node Remove( Node node )
        {
            if( !Equals( node.previous, null ) )
                node.previous.next = node.next;
            else
            {
                First = node.next;
                if( !Equals( node.next, null ) )
                    node.next.previous = null;
            }

            if( !Equals( node.next, null ) )
                node.next.previous = node.previous;
            else
            {
                Last = node.previous;
                if( !Equals( node.previous, null ) )
                    node.previous.next = null;
            }

            return node;
        }

        public void SortWhere( long userid )
        {
            if( Count < 2 ) return;

            Node target = FindByUserID( userid ); if( Equals( target, null ) ) return;
            Remove( target );

            // Walks up from the lowest rating to the first node whose rating is at least the
            // target's and inserts the target just before it, so ties land below existing equal
            // ratings; e.g. ratings 2,5,9 and target 5 stop at 5, step back to 2, and the target
            // goes between 2 and 5.
            Node current = First;
            while( true )
            {
                if( current.value.ratting >= target.value.ratting )
                {
                    // With no node before the stop point the target becomes the new First.
                    if( Equals( current = current.previous, null ) )
                    {
                        target.next = First;
                        target.previous = null;
                        First.previous = target;
                        First = target;
                        return;
                    }
                    break;
                }

                // No rating reached the target's, so it goes after Last as the new highest.
                if( Equals( current = current.next, null ) )
                {
                    current = Last;
                    break;
                }
            }

            target.next = current.next;
            target.previous = current;
            if( Equals( current.next, null ) )
                Last = target;
            else
                current.next.previous = target;
            current.next = target;
        }

        Node FindByUserID( long userid )
        {
            for( Node current = First; current != null; current = current.next )
                if( current.value.UserID == userid )
                    return current;

            return null;
        }

        public void Clear()
        { First = Last = null; Count = 0; }

        public IEnumerator GetEnumerator()
        { return new Enumerator( Last ); }

        IEnumerator<Leaderboard.Node> IEnumerable<Leaderboard.Node>.GetEnumerator()
        { return new Enumerator( Last ); }
    }

    List<Node> listSortedByUserIDs;
    LinkedList listSortedByRatting;

    public int Count
    { get { return listSortedByRatting.Count; } }

    public Leaderboard()
    {
        listSortedByUserIDs = new List<Node>();
        listSortedByRatting = new LinkedList();
    }

    Node Add( long userid )
    {
        Node node = new Node( userid );
        listSortedByUserIDs.Insert( GetIndexForSortedAdding( userid ), node );
        listSortedByRatting.Add( node );
        return node;
    }

    public void AddRatting( long userid, int value )
    {
        // Unknown users are created at rating 0 before the value is added.
        Node node = FindByUserID( userid ) ?? Add( userid );
        node.ratting += value;
        listSortedByRatting.SortWhere( userid );
    }

    public int GetRatting( long userid )
    {
        // Unknown users report 0.
        return FindByUserID( userid )?.ratting ?? 0;
    }

    public void Clear()
    {
        listSortedByUserIDs.Clear();
        listSortedByRatting.Clear();
    }

    Node FindByUserID( long userid )
    {
        int i = 0, j = listSortedByUserIDs.Count - 1;

        while( i <= j )
        {
            int m = ( i + j ) / 2;

            if( userid == listSortedByUserIDs[ m ].UserID )
                return listSortedByUserIDs[ m ];
            else if( userid < listSortedByUserIDs[ m ].UserID )
                j = m - 1;
            else
                i = m + 1;
        }

        return null;
    }

    int GetIndexForSortedAdding( long userid )
    {
        int i = 0, j = listSortedByUserIDs.Count - 1;

        // An empty list or an ID below the first entry inserts at the front; otherwise the search
        // below can't push j under 0.
        if( listSortedByUserIDs.Count >= 1 && listSortedByUserIDs[ 0 ].UserID <= userid )
        {
            while( i <= j )
            {
                int m = ( i + j ) / 2;

                if( userid == listSortedByUserIDs[ m ].UserID )
                    return m;
                else if( userid < listSortedByUserIDs[ m ].UserID )
                    j = m - 1;
                else
                    i = m + 1;
            }

            // After a miss i = j + 1, so this equals i, the insertion point; e.g. IDs 3,7,9 and
            // userid 8 end with i=2, j=1, giving 3/2+1 = 2.
            return ( i + j ) / 2 + 1;
        }

        return 0;
    }

    /// <summary>
    /// Both enumerators come from the linked list, so iteration yields the highest rating first.
    /// </summary>
    IEnumerator<Node> IEnumerable<Node>.GetEnumerator()
    { return ( (IEnumerable<Node>) listSortedByRatting ).GetEnumerator(); }

    public IEnumerator GetEnumerator()
    { return listSortedByRatting.GetEnumerator(); }
}
