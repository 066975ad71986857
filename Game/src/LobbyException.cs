/*
 * Exception for lobby errors, offering the three usual exception constructors.
 */
using System;

public class LobbyException : Exception
{

	public LobbyException ()
	{
	}

	public LobbyException (string message) : base (message)
	{
	}

	public LobbyException (string message, Exception inner) : base (message, inner)
	{
	}
}
