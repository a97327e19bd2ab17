/*
 * Keeps users in one file shared by all static members: an 8-byte count at offset 0, the next ID
 * to hand out at offset 8, then 64-byte UserData records from offset 16. Awake must open the file
 * before any other call, and OnDestroy closes it. New records are appended after the last counted
 * one, and FindUser binary-searches them by ID, which works only while records are added in rising
 * ID order.
 */
using System;
using System.IO;
using UnityEngine;

public class UsersDatabase : MonoBehaviour
{
    public static FileStream DatabaseFile { get; private set; }

    void Awake()
    {
        if( File.Exists( "UsersDatabase.mdl" ) )
            DatabaseFile = new FileStream( "UsersDatabase.mdl", FileMode.Open );
        else
        {
            DatabaseFile = new FileStream( "UsersDatabase.mdl", FileMode.Create );
            // A new file starts with no users and with 1 as the first ID.
            Write( BitConverter.GetBytes( 0L ), 0 );
            Write( BitConverter.GetBytes( 1L ), 0 + 8 );
        }
    }

    void OnDestroy()
    { DatabaseFile.Close(); }

    public static void AddUser( UserData user )
    {
        long count = Count;
        // The record is written before the count is raised, so the count never covers a slot that
        // has not been written.
        Write( user.Serialize(), 0 + 8 + 8 + count * UserData.DataSize );
        Write( BitConverter.GetBytes( count + 1 ), 0 );
    }

    public static UserData FindUser( long id )
    {
        // With no users, j is -1, the loop is skipped and null is returned.
        long i = 0, j = Count - 1;

        while( i <= j )
        {
            long m = ( i + j ) / 2;
            UserData current = UserData.Deserialize( Read( 0 + 8 + 8 + m * UserData.DataSize, UserData.DataSize ) );

            if( id == current.ID )
                return current;
            else if( id < current.ID )
                j = m - 1;
            else
                i = m + 1;
        }

        return null;
    }

    #region Base:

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

    public static long Count
    {
        get
        {
            return BitConverter.ToInt64( Read( 0, 8 ), 0 );
        }
    }

    public static long GenerateID
    {
        get
        {
            long id = BitConverter.ToInt64( Read( 8, 8 ), 0 );
            // The raised value is written back at once, so IDs stay unique across reopens.
            Write( BitConverter.GetBytes( id + 1 ), 8 );
            return id;
        }
    }

    #endregion
}
