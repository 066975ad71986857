// The chat prefabs that MainLobbyManager loads from Resources: a channel's panel, a chat line and a channel's tab
// button, with the children and components the lobby and the chat clients look up.
using UnityEngine;
using UnityEngine.UI;

public static class ChatPrefabs
{
    public static void Register()
    {
        // A channel: the lines go into "chat scroll view/Viewport/chat messages"; the scroll view's scrollbar is
        // moved to the bottom when lines come in.
        GameObject canvas = SceneUI.Node(null, "ChatCanvas");
        ScrollRect scrollView = SceneUI.Node(canvas.transform, "chat scroll view").AddComponent<ScrollRect>();
        GameObject viewport = SceneUI.Node(scrollView.transform, "Viewport");
        scrollView.content = (RectTransform)SceneUI.Node(viewport.transform, "chat messages").transform;
        scrollView.verticalScrollbar = SceneUI.Node(scrollView.transform, "Scrollbar Vertical").AddComponent<Scrollbar>();
        Resources.Register("Prefab/ChatCanvas", canvas);

        // A line: a field that holds the line's text.
        GameObject message = SceneUI.Node(null, "chat message");
        SceneUI.Field(message.transform, "InputField");
        Resources.Register("Prefab/chat message", message);

        // A channel's tab: the lobby sets its label and its click.
        GameObject channelButton = SceneUI.Button(null, "game channel button", "", null).gameObject;
        Resources.Register("Prefab/game channel button", channelButton);
    }
}
