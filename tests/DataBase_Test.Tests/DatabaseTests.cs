/*
 * Checks that the databases keep their records across a close and reopen, and that Leaderboard
 * orders summed ratings. The constructor deletes every .mdl file so that each test starts empty.
 * Parallel runs are off because all tests share the static file handles and the same file names.
 * Rewake sends OnDestroy and then a fresh Awake, so asserts after it check what survives a reopen.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior( DisableTestParallelization = true )]

// The databases are static and use fixed file names in the working folder:
// each test starts from no .mdl files and joins the scripts as the example does.
public class DatabaseTests
{
    public DatabaseTests()
    {
        foreach( string file in Directory.GetFiles( ".", "*.mdl" ) )
            File.Delete( file );
    }

    static T Wake<T>() where T : MonoBehaviour, new()
    {
        T component = new T();
        component.SendMessage( "Awake" );
        return component;
    }

    static T Rewake<T>( T component ) where T : MonoBehaviour, new()
    {
        component.SendMessage( "OnDestroy" );
        return Wake<T>();
    }

    static string[] Ranks( Leaderboard board )
    {
        // Each node prints as the user ID, a dash, and the summed rating, as in "5-35".
        return board.Cast<Leaderboard.Node>().Select( node => node.ToString() ).ToArray();
    }

    [Fact]
    public void FeedbacksAreAddedFoundUpdatedRemovedAndKept()
    {
        FeedbacksDatabase database = Wake<FeedbacksDatabase>();
        for( int i = 0; i < 4; i++ )
            FeedbacksDatabase.AddFeedback( new FeedbackData().Init( FeedbacksDatabase.GenerateID, 10 + i, i + 1, "message " + i ) );
        // GenerateID hands out 1 to 4 here, so the feedback with ID 3 is the one from i = 2, and
        // index 3 holds ID 4.
        Assert.Equal( "message 2", FeedbacksDatabase.FindFeedback( 3 ).Message );
        Assert.Equal( 4, FeedbacksDatabase.GetFeedback( 3 ).ID );

        FeedbackData changed = FeedbacksDatabase.FindFeedback( 3 );
        changed.Star = 5;
        changed.Message = "changed";
        FeedbacksDatabase.UpdateFeedback( changed );
        // Removing or updating the unknown ID 99 changes nothing, and the count of 3 after Rewake
        // confirms this.
        FeedbacksDatabase.RemoveFeedback( 2 );
        FeedbacksDatabase.RemoveFeedback( 99 );
        FeedbacksDatabase.UpdateFeedback( new FeedbackData().Init( 99, 1, 1, "unknown" ) );
        Assert.Null( FeedbacksDatabase.FindFeedback( 99 ) );

        database = Rewake( database );
        Assert.Equal( 3, FeedbacksDatabase.Count );
        Assert.Equal( new[] { "1 1 message 0", "3 5 changed", "4 4 message 3" },
            Enumerable.Range( 0, 3 ).Select( i => FeedbacksDatabase.GetFeedback( i ) ).Select( f => f.ID + " " + f.Star + " " + f.Message ) );
        // ID 4 came from i = 3, so its user ID is 10 + 3; the next ID of 5 shows the counter
        // survived the reopen.
        Assert.Equal( 13, FeedbacksDatabase.FindFeedback( 4 ).UserID );
        Assert.Equal( 5, FeedbacksDatabase.GenerateID );
        database.SendMessage( "OnDestroy" );
    }

    [Fact]
    public void FeedbackRecordIsReadBackFromAnOffset()
    {
        FeedbackData feedback = new FeedbackData().Init( 7, 3, 4, "héllo" );
        byte[] record = feedback.Serialize();
        Assert.Equal( FeedbackData.DataSize, record.Length );
        byte[] buffer = new byte[ 10 + record.Length ];
        record.CopyTo( buffer, 10 );

        FeedbackData read = FeedbackData.Deserialize( buffer, 10 );
        Assert.Equal( ( 7L, 3L, 4, "héllo" ), ( read.ID, read.UserID, read.Star, read.Message ) );
        // The date read back equals the original cut down to whole seconds.
        Assert.Equal( feedback.Date.AddTicks( -( feedback.Date.Ticks % TimeSpan.TicksPerSecond ) ), read.Date );
        Assert.StartsWith( "{\"ID\":7, \"UserID\":\"3\", \"Star\":\"4\", \"Message\":\"héllo\"", read.ToString() );

        string longMessage = new string( 'é', 200 );
        // 200 two-byte characters make 400 bytes; the message read back keeps the first 126
        // characters, 252 bytes, without splitting one.
        Assert.Equal( longMessage.Substring( 0, 126 ), FeedbackData.Deserialize( new FeedbackData().Init( 8, 3, 4, longMessage ).Serialize() ).Message );
    }

    [Fact]
    public void FeedbacksFindTheirAuthorsAfterANewWake()
    {
        UsersDatabase users = Wake<UsersDatabase>();
        FeedbacksDatabase feedbacks = Wake<FeedbacksDatabase>();
        // Users get IDs 1 to 4 in this order, so Ann is 1 and Cy is 3.
        foreach( string name in new[] { "Ann", "Bob", "Cy", new string( '名', 20 ) } )
            UsersDatabase.AddUser( new UserData().Init( UsersDatabase.GenerateID, name ) );
        foreach( long userID in new[] { 3L, 1L, 42L } )
            FeedbacksDatabase.AddFeedback( new FeedbackData().Init( FeedbacksDatabase.GenerateID, userID, 5, "hi" ) );

        users = Rewake( users );
        feedbacks = Rewake( feedbacks );
        Assert.Equal( ( 3L, "Cy" ), ( FeedbacksDatabase.GetFeedback( 0 ).User.ID, FeedbacksDatabase.GetFeedback( 0 ).User.Name ) );
        Assert.Equal( ( 1L, "Ann" ), ( FeedbacksDatabase.GetFeedback( 1 ).User.ID, FeedbacksDatabase.GetFeedback( 1 ).User.Name ) );
        // No user has ID 42, so this feedback finds no author.
        Assert.Null( FeedbacksDatabase.GetFeedback( 2 ).User );
        // Twenty three-byte characters make 60 bytes, cut to 51 so that none is split, which
        // leaves 17 characters.
        Assert.Equal( new string( '名', 17 ), UsersDatabase.FindUser( 4 ).Name );
        users.SendMessage( "OnDestroy" );
        feedbacks.SendMessage( "OnDestroy" );
    }

    [Fact]
    public void LeaderboardRanksSummedRatingsHighestFirst()
    {
        Leaderboard board = new Leaderboard();
        board.AddRatting( 5, 10 );
        board.AddRatting( 2, 30 );
        board.AddRatting( 9, 20 );
        board.AddRatting( 1, 5 );
        // User 5 is rated twice, so its entry sums to 35 and ranks first.
        board.AddRatting( 5, 25 );

        Assert.Equal( new[] { "5-35", "2-30", "9-20", "1-5" }, Ranks( board ) );
        Assert.All( board.Cast<Leaderboard.Node>(), node => Assert.Equal( node.ratting, board.GetRatting( node.UserID ) ) );
        Assert.Equal( 4, board.Count );
        // A user who was never rated reads as 0.
        Assert.Equal( 0, board.GetRatting( 7 ) );

        board.Clear();
        Assert.Equal( 0, board.Count );
        Assert.Empty( Ranks( board ) );
    }

    [Fact]
    public void PositiveRatingsReachAllBoardsAndAreKept()
    {
        LeaderboardsDatabase database = Wake<LeaderboardsDatabase>();
        LeaderboardsDatabase.AddRatting( 1, 10 );
        LeaderboardsDatabase.AddRatting( 2, 20 );
        // A zero rating and a negative rating leave every board unchanged.
        LeaderboardsDatabase.AddRatting( 1, 0 );
        LeaderboardsDatabase.AddRatting( 2, -5 );

        // After reopening, all four boards hold the same two entries, highest first.
        database = Rewake( database );
        foreach( Leaderboard board in new[] { LeaderboardsDatabase.DailyLeaderboard, LeaderboardsDatabase.WeeklyLeaderboard,
            LeaderboardsDatabase.SeasonlyLeaderboard, LeaderboardsDatabase.AllTimeLeaderboard } )
            Assert.Equal( new[] { "2-20", "1-10" }, Ranks( board ) );
        database.SendMessage( "OnDestroy" );
    }
}
