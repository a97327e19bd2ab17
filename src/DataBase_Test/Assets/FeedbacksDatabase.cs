/*
 * Keeps feedback records in one file opened in Awake and held in a static stream until OnDestroy,
 * so every other call needs Awake to have run. The file starts with a 16-byte header, the record
 * count at offset 0 and the next ID to hand out at offset 8, followed by 280-byte records at 16 +
 * i*280. Lookups by ID binary-search the records, so they rely on records staying in ascending ID
 * order, which appending IDs from GenerateID keeps.
 */
using System;
using System.IO;
using UnityEngine;

public class FeedbacksDatabase : MonoBehaviour
{
    public static FileStream DatabaseFile { get; private set; }

    void Awake()
    {
        if( File.Exists( "FeedbacksDatabase.mdl" ) )
            DatabaseFile = new FileStream( "FeedbacksDatabase.mdl", FileMode.Open );
        else
        {
            DatabaseFile = new FileStream( "FeedbacksDatabase.mdl", FileMode.Create );
            // A new file starts with zero records and the first generated ID set to 1.
            Write( BitConverter.GetBytes( 0L ), 0 );
            Write( BitConverter.GetBytes( 1L ), 0 + 8 );
        }
    }

    void OnDestroy()
    { DatabaseFile.Close(); }

    public static void AddFeedback( FeedbackData feedback )
    {
        long count = Count;
        // Appends after the last record; the count is raised only after the record is written.
        Write( feedback.Serialize(), 0 + 8 + 8 + count * FeedbackData.DataSize );
        Write( BitConverter.GetBytes( count + 1 ), 0 );
    }

    public static void UpdateFeedback( FeedbackData feedback )
    {
        long index = GetFeedbackIndex( feedback.ID );
        if( index != -1 )
            Write( feedback.Serialize(), index );
    }

    public static void RemoveFeedback( long id )
    {
        long count = Count;
        long index = GetFeedbackIndex( id );
        if( index != -1 )
        {
            // Offset of the current last record, which is also where the file ends once later
            // records move down a slot; e.g. count 3 gives 16 + 2*280 = 576, and removing the
            // record at 16 copies 296 to 16 and 576 to 296, then truncates to 576.
            long last = 0 + 8 + 8 + ( count - 1 ) * FeedbackData.DataSize;
            while( index < last )
            {
                Write( Read( index + FeedbackData.DataSize, FeedbackData.DataSize ), index );
                index += FeedbackData.DataSize;
            }
            DatabaseFile.SetLength( last );
            Write( BitConverter.GetBytes( count - 1 ), 0 );
        }
    }

    public static FeedbackData FindFeedback( long id )
    {
        long index = GetFeedbackIndex( id );
        if( index != -1 )
            return FeedbackData.Deserialize( Read( index, FeedbackData.DataSize ) );
        return null;
    }

    public static FeedbackData GetFeedback( int i )
    {
        // i is a position, not an ID, and is not checked against Count.
        return FeedbackData.Deserialize( Read( 0 + 8 + 8 + i * FeedbackData.DataSize, FeedbackData.DataSize ) );
    }

    /// <summary>
    /// Returns the byte offset of the matching record, not its position, or -1 when the ID is
    /// absent; only the 8-byte ID of each probed record is read.
    /// </summary>
    public static long GetFeedbackIndex( long id )
    {
        long i = 0, j = Count - 1;

        while( i <= j )
        {
            long m = ( i + j ) / 2;
            long currentID = BitConverter.ToInt64( Read( 0 + 8 + 8 + m * FeedbackData.DataSize, 8 ), 0 );

            if( id == currentID )
                return 0 + 8 + 8 + m * FeedbackData.DataSize;
            else if( id < currentID )
                j = m - 1;
            else
                i = m + 1;
        }

        return -1;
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
            // Reads the counter at offset 8, stores it plus one and returns the old value, so each
            // call consumes an ID.
            long id = BitConverter.ToInt64( Read( 8, 8 ), 0 );
            Write( BitConverter.GetBytes( id + 1 ), 8 );
            return id;
        }
    }

    #endregion
}
