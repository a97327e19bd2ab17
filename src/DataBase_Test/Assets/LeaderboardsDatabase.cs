/*
 * Loads four leaderboards from one file in Awake and writes them all back in OnDestroy, holding
 * them in static properties in between. Each is stored as an int32 entry count followed by 12-byte
 * entries of int64 UserID and int32 rating, so one leaderboard's end offset is the next one's
 * start. Read and Write use the static DatabaseFile, open only during that load and save.
 */
using System;
using System.IO;
using UnityEngine;

public class LeaderboardsDatabase : MonoBehaviour
{
    public static FileStream DatabaseFile { get; private set; }

    public static Leaderboard DailyLeaderboard { get; private set; }
    public static Leaderboard WeeklyLeaderboard { get; private set; }
    public static Leaderboard SeasonlyLeaderboard { get; private set; }
    public static Leaderboard AllTimeLeaderboard { get; private set; }

    void Awake()
    {
        if( File.Exists( "LeaderboardsDatabase.mdl" ) )
        {
            DatabaseFile = new FileStream( "LeaderboardsDatabase.mdl", FileMode.Open );

            // This order must match the write order in OnDestroy.
            long offset = ReadLeaderboard( 0, out Leaderboard lb );
            DailyLeaderboard = lb;

            offset = ReadLeaderboard( offset, out lb );
            WeeklyLeaderboard = lb;

            offset = ReadLeaderboard( offset, out lb );
            SeasonlyLeaderboard = lb;

            offset = ReadLeaderboard( offset, out lb );
            AllTimeLeaderboard = lb;

            DatabaseFile.Close();
        }
        else
        {
            DailyLeaderboard = new Leaderboard();
            WeeklyLeaderboard = new Leaderboard();
            SeasonlyLeaderboard = new Leaderboard();
            AllTimeLeaderboard = new Leaderboard();
        }
    }

    public static void AddRatting( long userid, int value )
    {
        // Non-positive values are ignored; every accepted value goes to all four boards.
        if( value <= 0 ) return;

        DailyLeaderboard.AddRatting( userid, value );
        WeeklyLeaderboard.AddRatting( userid, value );
        SeasonlyLeaderboard.AddRatting( userid, value );
        AllTimeLeaderboard.AddRatting( userid, value );
    }

    void OnDestroy()
    {
        // FileMode.Create empties any existing file, so the whole state is rewritten each time.
        DatabaseFile = new FileStream( "LeaderboardsDatabase.mdl", FileMode.Create );

        long offset = WriteLeaderboard( 0, DailyLeaderboard );
        offset = WriteLeaderboard( offset, WeeklyLeaderboard );
        offset = WriteLeaderboard( offset, SeasonlyLeaderboard );
        offset = WriteLeaderboard( offset, AllTimeLeaderboard );

        DatabaseFile.Close();
    }

    public static long WriteLeaderboard( long offset, Leaderboard leaderboard )
    {
        // Count is an int, giving the 4-byte prefix ReadLeaderboard expects; e.g. two entries
        // occupy 4 + 2*12 = 28 bytes.
        Write( BitConverter.GetBytes( leaderboard.Count ), offset );
        offset += 4;

        // Entries are written highest rating first, the leaderboard's enumeration order.
        foreach( Leaderboard.Node node in leaderboard )
        {
            Write( BitConverter.GetBytes( node.UserID ), offset );
            offset += 8;

            Write( BitConverter.GetBytes( node.ratting ), offset );
            offset += 4;
        }

        return offset;
    }

    public static long ReadLeaderboard( long offset, out Leaderboard leaderboard )
    {
        leaderboard = new Leaderboard();

        int count = BitConverter.ToInt32( Read( offset, 4 ), 0 );
        offset += 4;

        for( int i = 0; i < count; i++ )
        {
            long userid = BitConverter.ToInt64( Read( offset, 8 ), 0 );
            offset += 8;

            int ratting = BitConverter.ToInt32( Read( offset, 4 ), 0 );
            offset += 4;

            // Adds each stored rating to a new node at 0, calling Leaderboard.AddRatting directly,
            // so the positive-only check of the static AddRatting does not apply. Equal ratings
            // read later are placed below earlier ones, which keeps their saved order.
            leaderboard.AddRatting( userid, ratting );
        }

        return offset;
    }

    public static void Write( byte[] buffer, long offset )
    {
        DatabaseFile.Seek( offset, SeekOrigin.Begin );
        DatabaseFile.Write( buffer, 0, buffer.Length );
    }

    public static byte[] Read( long offset, int count )
    {
        byte[] result = new byte[ count ];
        DatabaseFile.Seek( offset, SeekOrigin.Begin );
        DatabaseFile.Read( result, 0, count );
        return result;
    }
}
