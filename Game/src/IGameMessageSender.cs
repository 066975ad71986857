/// <summary>
/// Declares two ways to deliver a GeneralNetworkingMessage: broadcast to everyone, or send to one
/// TyrantServerClient.
/// </summary>
public interface IGameMessageSender
{
    void BroadcastToEveryone(GeneralNetworkingMessage message);
    void SendTo(GeneralNetworkingMessage message, TyrantServerClient client);
}
