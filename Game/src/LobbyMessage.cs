/*
 * Message type used by the lobby, carrying up to two serializable payloads plus text fields.
 */
using System;

[Serializable()]
[SerializeAll]
public class LobbyMessage : TyrantMessage
{
    public TyrantSerializable contents;
    public TyrantSerializable contents2;
    public string message;
    public string secret;
    public string name;

    /// <summary>
    /// Finishes loading both payloads too, skipping whichever is null.
    /// </summary>
    public override void PostLoadInit()
    {
        base.PostLoadInit();
        if(contents != null) {
            contents.PostLoadInit();
        }
        if(contents2 != null) {
            contents2.PostLoadInit();
        }
    }
}
