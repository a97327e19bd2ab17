// Plays Unity's part: creates the database components, sends them Awake,
// calls them as game code would, and sends OnDestroy on quit.
using System;

UsersDatabase users = new UsersDatabase();
FeedbacksDatabase feedbacks = new FeedbacksDatabase();
LeaderboardsDatabase leaderboards = new LeaderboardsDatabase();
// Awake has to run before any static call below, since each database works through the file its
// Awake opens.
users.SendMessage( "Awake" );
feedbacks.SendMessage( "Awake" );
leaderboards.SendMessage( "Awake" );

// GenerateID advances a counter kept in the file, so each run adds a new, higher ID, and adding in
// that order keeps user records sorted for FindUser's binary search.
long id = UsersDatabase.GenerateID;
UserData user = new UserData().Init( id, "Player" + id );
UsersDatabase.AddUser( user );
FeedbacksDatabase.AddFeedback( new FeedbackData().Init( FeedbacksDatabase.GenerateID, user.ID, 5, "Great game from " + user.Name ) );
LeaderboardsDatabase.AddRatting( user.ID, ( int ) user.ID * 10 );

Console.WriteLine( "All-time leaderboard:" );
foreach( Leaderboard.Node node in LeaderboardsDatabase.AllTimeLeaderboard )
    Console.WriteLine( "  {0}: {1}", UsersDatabase.FindUser( node.UserID ).Name, node.ratting );

Console.WriteLine( "Feedbacks:" );
for( int i = 0; i < FeedbacksDatabase.Count; i++ )
{
    FeedbackData feedback = FeedbacksDatabase.GetFeedback( i );
    Console.WriteLine( "  by {0}: {1}", feedback.User.Name, feedback );
}

// Sent after the last read; UsersDatabase's OnDestroy closes its file, so no static call may
// follow.
users.SendMessage( "OnDestroy" );
feedbacks.SendMessage( "OnDestroy" );
leaderboards.SendMessage( "OnDestroy" );
