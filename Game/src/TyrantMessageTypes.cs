/*
 * Defines serializable message types: single chat lines, batches of chat lines, game events, and a
 * general envelope that tags its contents with a message type. Each typed GeneralNetworkingMessage
 * constructor sets the tag that fits the object it wraps. After loading, GameMessage and the
 * envelope pass PostLoadInit on to each payload they hold.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;

[Serializable]
[SerializeAll]
public class ChatMessages : TyrantMessage 
{
    [XmlArray("chatMessageList"), XmlArrayItem("chatMessage")]
    public List<ChatMessage> chatMessageList;

    public ChatMessages()
    {
        this.chatMessageList = new List<ChatMessage>();
    }

    /// <summary>
    /// Stores the given list itself, so later changes to that list show in the message.
    /// </summary>
    public ChatMessages(List<ChatMessage> chatMessageList) 
    {
        this.chatMessageList = chatMessageList;
    }

    public ChatMessages(ChatMessage cm)
    {
        this.chatMessageList = new List<ChatMessage>();
        this.chatMessageList.Add(cm);
    }
}

[Serializable]
[SerializeAll]
public class ChatMessage : TyrantMessage 
{
    public string timeStamp;
    public string name;
    public string message;
    public string channel;

    public ChatMessage()
    {
        // Records local time at construction in 12-hour form; 14:05:09 becomes "02:05:09 PM" in an
        // English culture.
        timeStamp = System.DateTime.Now.ToString("hh:mm:ss tt");
        name = "";
        message = "";
        channel = "";
    }

    /// <summary>
    /// Builds rich text from the time, the name in orange and the message in white, each followed
    /// by two spaces and left out when empty. The message is XML-escaped first, so "a&lt;b" appears
    /// as "a&amp;lt;b" in the markup.
    /// </summary>
    public string ToUIString()
    {
        string output = "";

        if (!String.IsNullOrEmpty(timeStamp))
        {
            output += timeStamp + "  ";
        }

        if (!String.IsNullOrEmpty(name))
        {
            output += "<color=\"orange\">" + name + "</color>" + "  ";
        }

        if (!String.IsNullOrEmpty(message))
        {
            output += "<color=\"white\">" + System.Security.SecurityElement.Escape(message) + "</color>" + "  ";
        }

        return output;
    }
}

[Serializable]
[SerializeAll]
public class GameMessage : TyrantMessage 
{
    public TyrantSerializable contents;
    public TyrantSerializable contents2;
	public BattleConstants.BATTLE_EVENTS battleEvent;
    public byte id;
    public string message;
    public int turnCounter;
    public float floatField;
    public int intField;

    public GameMessage ()
    {

    }

    /// <summary>
    /// Forwards to both payloads after the base step, skipping whichever is null.
    /// </summary>
    public override void PostLoadInit ()
    {
        base.PostLoadInit ();
        if (contents != null)
        {
            contents.PostLoadInit();
        }
        if (contents2 != null)
        {
            contents2.PostLoadInit();
        }
    }
}

[Serializable]
[SerializeAll]
public class GeneralNetworkingMessage : TyrantMessage 
{
    public NetworkingConstants.MESSAGE_TYPES messageType;
    
    public TyrantSerializable contents;

    /// <summary>
    /// messageType keeps the enum's default value and contents stays null.
    /// </summary>
    public GeneralNetworkingMessage ()
    {

    }
    
    public GeneralNetworkingMessage(ChatMessages cms) 
    {
        messageType = NetworkingConstants.MESSAGE_TYPES.ChatMessages;
        contents = cms;
    }

    public GeneralNetworkingMessage(ChatMessage cm) 
    {
        messageType = NetworkingConstants.MESSAGE_TYPES.ChatMessage;
        contents = cm;
    }

    public GeneralNetworkingMessage(LobbyMessage lm) 
    {
        messageType = NetworkingConstants.MESSAGE_TYPES.LobbyMessage;
        contents = lm;
    }

    public GeneralNetworkingMessage(GameMessage gm) 
    {
        messageType = NetworkingConstants.MESSAGE_TYPES.GameMessage;
        contents = gm;
    }

    public override void PostLoadInit ()
    {
        base.PostLoadInit ();
        if (contents != null)
        {
            contents.PostLoadInit();
        }
    }
}
