/*
 * Holds the host and connection ids given at construction, plus a UserData property with a private
 * setter.
 */
using UnityEngine;
using UnityEngine.Networking;

public class Listener
{
    public int Connection { get; private set; }
    public int Host { get; private set; }
    public UserData UserData { get; private set; }

    public Listener( int host, int con )
    {
        Host = host;
        Connection = con;
    }
}
