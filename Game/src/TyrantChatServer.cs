/*
 * Chat server that relays each message to every client and keeps a trimmed history. SetPort reads
 * the port and history size from the server settings and starts an empty history. A client still
 * using the default name names itself with a SEND_NAME_CODE message, gets the history, and is
 * announced; anything else is broadcast under the client's name. The history is trimmed at the
 * start of each incoming message, so between messages it can hold more than the limit.
 */
using System;
using UnityEngine;
using System.Xml.Serialization;
using System.Xml.Schema;

public class TyrantChatServer : TyrantServer<ChatMessage, ChatMessages>
{
	private ChatMessages chatMessages;
	private int initialMessageCount;

	protected override void SetPort ()
	{
		chatMessages = new ChatMessages();
		port = serverSettings.chatServer.port;
		initialMessageCount = serverSettings.chatServer.initialMessageCount;

	}

	protected override void OnIncomingMessage(TyrantServerClient c, ChatMessage input)
	{
		HandleCachedChatMessages();
		
		Debug.Log("server received: " + input.ToXML());

		Debug.Log("c.clientName: " + c.clientName);
		// A client can set its name only once; later SEND_NAME_CODE messages fall to the else
		// branch and are broadcast as chat.
		if(input.networkingFunction == NetworkingConstants.NETWORK_FUNCTIONS.SEND_NAME_CODE && c.clientName.Equals(NetworkingConstants.DEFAULT_CLIENT_NAME)) {
			
			Debug.Log("attempting to set client name...");
			c.clientName = TextValidator.CleanUpServerText(input.name);

			ChatMessage serverMessage = new ChatMessage();
			serverMessage.message = c.clientName + " has connected";
			// The history goes to the new client before the connect notice is stored, so that
			// client gets the notice only through the broadcast.
			Broadcast(chatMessages, c);
			BroadcastToEveryone(new ChatMessages(serverMessage));
			chatMessages.chatMessageList.Add(serverMessage);
		}
		else {
			ChatMessage chatMessage = new ChatMessage();
			chatMessage.name = c.clientName;
			chatMessage.message = TextValidator.CleanUpServerText(input.message);
			BroadcastToEveryone(new ChatMessages(chatMessage));
			chatMessages.chatMessageList.Add(chatMessage);
		}
	}

	
	protected override void OnClientDisconnect(TyrantServerClient c)
	{
		base.OnClientDisconnect(c);
		ChatMessage serverMessage = new ChatMessage();
		serverMessage.message = c.clientName + " has disconnected";
		BroadcastToEveryone(new ChatMessages(serverMessage));
		chatMessages.chatMessageList.Add(serverMessage);

	}

	private void HandleCachedChatMessages(){
		// With a limit of 50 and 53 cached lines, the oldest 3 are removed.
		if(chatMessages.chatMessageList.Count > initialMessageCount) {

			int numberToRemove = chatMessages.chatMessageList.Count - initialMessageCount;
			chatMessages.chatMessageList.RemoveRange(0, numberToRemove);
		}
	}

}
