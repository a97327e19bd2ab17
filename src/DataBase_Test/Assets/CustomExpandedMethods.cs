/*
 * Extension methods converting between DateTime and whole seconds counted from 1970-01-01, held in
 * an int.
 */
using System;

public static class CustomExpandedMethods
{
    public static int TimeToUnix( this DateTime time )
    {
        return ( int ) ( time - new DateTime( 1970, 1, 1 ) ).TotalSeconds;
    }

    public static DateTime UnixToTime( this int unix )
    {
        return new DateTime( 1970, 1, 1 ) + new TimeSpan( 0, 0, unix );
    }
}
