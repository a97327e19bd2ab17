/*
 * Holds one feedback entry and converts it to and from a fixed 280-byte record: ID, UserID, Star,
 * a length-prefixed UTF-8 message padded to 252 bytes, then the date as int seconds since 1970.
 * FeedbacksDatabase stores these records back to back, so every serialized size must equal
 * DataSize.
 */
using System;
using System.Collections.Generic;
using System.Text;

public class FeedbackData
{
    /// <summary>
    /// Sum of the record fields, 8+8+4+4+252+4 = 280; the offsets in Deserialize and
    /// FeedbacksDatabase depend on it.
    /// </summary>
    public static int DataSize { get { return 280; } }

    public long ID { get; set; }
    public long UserID { get; set; }
    public UserData User { get { return UsersDatabase.FindUser( UserID ); } }
    public int Star { get; set; }
    public string Message { get; set; }
    public DateTime Date { get; set; }

    public FeedbackData Init( long id, long userID, int star, string message )
    {
        ID = id;
        UserID = userID;
        Star = star;
        Message = message;
        Date = DateTime.Now;
        return this;
    }

    public static FeedbackData Deserialize( byte[] buffer, int index = 0 )
    {
        FeedbackData feedback = new FeedbackData
        {
            ID = BitConverter.ToInt64( buffer, index + 0 ),
            UserID = BitConverter.ToInt64( buffer, index + 8 ),
            Star = BitConverter.ToInt32( buffer, index + 16 )
        };
        int count = BitConverter.ToInt32( buffer, index + 20 );
        feedback.Message = Encoding.UTF8.GetString( buffer, 24 + index, count );
        // The date sits after the whole 252-byte message area, at offset 276, whatever the message
        // length.
        feedback.Date = BitConverter.ToInt32( buffer, index + ( 24 + 252 ) ).UnixToTime();
        return feedback;
    }

    public byte[] Serialize()
    {
        const int Rest = 252;

        List<byte> buffer = new List<byte>( DataSize );
        buffer.AddRange( BitConverter.GetBytes( ID ) );
        buffer.AddRange( BitConverter.GetBytes( UserID ) );
        buffer.AddRange( BitConverter.GetBytes( Star ) );
        byte[] bytes = Encoding.UTF8.GetBytes( Message );
        int length = Math.Min( bytes.Length, Rest );
        // Steps the cut back while the byte just past it is a UTF-8 continuation byte, so no
        // character is split; e.g. if a two-byte character starts at byte 251, length drops from
        // 252 to 251.
        while( length < bytes.Length && ( bytes[ length ] & 0xC0 ) == 0x80 )
            length--;
        Array.Resize( ref bytes, length );
        buffer.AddRange( BitConverter.GetBytes( bytes.Length ) );
        buffer.AddRange( bytes );
        buffer.AddRange( new byte[ Rest - bytes.Length ] );
        // Only whole seconds are stored, so fractions of a second in Date are lost on the round
        // trip.
        buffer.AddRange( BitConverter.GetBytes( Date.TimeToUnix() ) );

        return buffer.ToArray();
    }

    public override string ToString()
    {
        return string.Format( "{{\"ID\":{0}, \"UserID\":\"{1}\", \"Star\":\"{2}\", \"Message\":\"{3}\", \"Date\": \"{4}\"}}", ID, UserID, Star, Message, Date );
    }
}
