using System;

/// <summary>
/// One logged battle message: a request this client sent, or a message received, on a frame.
/// </summary>
[Serializable]
public class DebugAction
{
    public enum DebugActionType
    {
        CLIENTREQUEST = 0,
        SERVERMESSAGE = 1,
    }

    public ulong frame;
    public DebugActionType debugActionType;
    public GameMessage gm;
}
