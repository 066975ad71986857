/*
 * Chat client built on TyrantClient that connects to the configured chat endpoint and announces
 * the player's name on connect. It adds a UI row for each received message, but only in the
 * SALTMasterRoom scene, and sends typed text from the input field. SetPortAndIP also looks up the
 * chat UI objects, so it must run before any message is shown or sent. Auto-scrolling to the
 * bottom is flagged when data arrives and carried out in the next FixedUpdate.
 */
using GameCommons;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections.Generic;

public class TyrantChatClient : TyrantClient<ChatMessages, ChatMessage>{

    private GameObject messageContainer;
    public List<GameObject> messages;
    private float lastScrollRectVertPosition;
    private InputField chatInputField;
    private ScrollRect scrollRect;
    public string clientName;
    private bool evaluateScrollbar;

    public override void SetPortAndIP()
    {
        port = masterSettings.clientSettings.chatClient.port;
        ip = masterSettings.clientSettings.chatClient.ip;
        // GameObject.Find returns null when a path doesn't exist, so GetComponent would then
        // throw; these paths must match the scene hierarchy.
        scrollRect = GameObject.Find("main canvas/main panel/left panel/chat panel/General/chat scroll view").GetComponent<ScrollRect>();
        chatInputField = GameObject.Find("main canvas/main panel/left panel/chat panel/chat input field").GetComponent<InputField>();
        messageContainer = GameObject.Find("main canvas/main panel/left panel/chat panel/General/chat scroll view/Viewport/chat messages");       
        messages = new List<GameObject>(); 
    }
    protected override void OnConnect()
    {
        base.OnConnect();
        SendName();
    }
    public override void OnIncomingData(ChatMessages input)
    {
        // Messages that arrive outside the lobby scene are discarded, not queued.
        if (!SceneManager.GetActiveScene().name.Equals("SALTMasterRoom"))
            return;
        foreach (ChatMessage message in input.chatMessageList)
        {
            GameObject newMessage = GameObject.Instantiate(MainLobbyManager._instance.messagePrefab, messageContainer.transform);
            InputField newMessageInput = newMessage.GetComponentInChildren<InputField>();
            message.message = TextValidator.CleanUpText(message.message);
            newMessageInput.text = message.ToUIString();
            messages.Add(newMessage);
            lastScrollRectVertPosition = scrollRect.verticalNormalizedPosition;
            // A normalized position of 0 is the bottom, so this scrolls when the view is already
            // near the bottom or a batch of more than ten messages arrives.
            if ((lastScrollRectVertPosition <= 0.1) || (input.chatMessageList.Count > 10))
                evaluateScrollbar = true;
        }
    }

    public override void FixedUpdate()
    {
        base.FixedUpdate();
        if (evaluateScrollbar)
        {
            evaluateScrollbar = false;
            // The canvas is rebuilt first so the new rows are laid out before jumping to the
            // bottom, then again so the new position takes effect.
            Canvas.ForceUpdateCanvases();
            scrollRect.verticalScrollbar.value = 0;
            scrollRect.verticalNormalizedPosition = 0f;
            Canvas.ForceUpdateCanvases();
        }
    }

    public void SendButton()
    {
        string message = chatInputField.text;
        // Whitespace-only input is not sent, but any other text is sent untrimmed.
        if(string.IsNullOrEmpty(message.Trim()))
        {
            return;
        }
        ChatMessage cMessage = new ChatMessage();
        cMessage.message = message;
        cMessage.name = masterSettings.userSettings.playerName;
        Send(cMessage);
        chatInputField.text = "";
    }

    private void SendName()
    {
        // Throwing here aborts OnConnect after the base connect has already run, so the name must
        // be set before connecting.
        if (!masterSettings.userSettings.isInitialized)
            throw new System.Exception("user has not entered his name yet");
        ChatMessage nMessage = new ChatMessage();
        nMessage.name = masterSettings.userSettings.playerName;
        nMessage.networkingFunction = NetworkingConstants.NETWORK_FUNCTIONS.SEND_NAME_CODE;
        Send(nMessage);
    }
}
