/*
 * Turns a user into a fixed 64-byte record and back: an 8-byte ID, a 4-byte name length, then the
 * UTF-8 name padded with zeros to 52 bytes. Because every record has the same size, UsersDatabase
 * can find a record by its position alone.
 */
using System;
using System.Collections.Generic;
using System.Text;

public class UserData
{
    public static int DataSize { get { return 64; } }

    public long ID { get; set; }
    public string Name { get; set; }

    public UserData Init( long id, string name )
    {
        ID = id;
        Name = name;
        return this;
    }

    public static UserData Deserialize( byte[] buffer, int index = 0 )
    {
        UserData user = new UserData
        {
            ID = BitConverter.ToInt64( buffer, index + 0 )
        };
        int count = BitConverter.ToInt32( buffer, index + 8 );
        user.Name = Encoding.UTF8.GetString( buffer, 12 + index, count );
        return user;
    }

    public byte[] Serialize()
    {
        // This is what is left of 64 bytes after the 8-byte ID and the 4-byte length.
        const int Rest = 52;

        List<byte> buffer = new List<byte>( DataSize );
        buffer.AddRange( BitConverter.GetBytes( ID ) );
        byte[] bytes = Encoding.UTF8.GetBytes( Name );
        int length = Math.Min( bytes.Length, Rest );
        // Backs the cut up past UTF-8 continuation bytes so that no character is split: 20
        // three-byte characters give 60 bytes, byte 52 falls inside the eighteenth, so the name
        // keeps 51 bytes, or 17 characters.
        while( length < bytes.Length && ( bytes[ length ] & 0xC0 ) == 0x80 )
            length--;
        Array.Resize( ref bytes, length );
        buffer.AddRange( BitConverter.GetBytes( bytes.Length ) );
        buffer.AddRange( bytes );
        buffer.AddRange( new byte[ Rest - bytes.Length ] );

        return buffer.ToArray();
    }
}
