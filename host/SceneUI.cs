// Builds the UI objects of the host's scenes and prefabs as the editor would: RectTransform objects with their
// components, and buttons wired to their handlers as persistent (inspector) listeners.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static class SceneUI
{
    // An empty UI object under parent (a root when parent is null).
    public static GameObject Node(Transform parent, string name)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    public static GameObject Canvas(Transform parent, string name)
    {
        GameObject go = Node(parent, name);
        go.AddComponent<Canvas>();
        return go;
    }

    public static Text Text(Transform parent, string name, string text)
    {
        Text label = Node(parent, name).AddComponent<Text>();
        label.text = text;
        return label;
    }

    // An input field with its "Text" child showing the text, as Unity's has.
    public static InputField Field(Transform parent, string name)
    {
        InputField field = Node(parent, name).AddComponent<InputField>();
        field.textComponent = Text(field.transform, "Text", "");
        return field;
    }

    // A button with its label; onClick (a component's method) is its inspector-wired listener.
    public static Button Button(Transform parent, string name, string label, UnityAction onClick)
    {
        Button button = Node(parent, name).AddComponent<Button>();
        Text(button.transform, "Text", label);
        if (onClick != null) button.onClick.AddPersistentListener(onClick);
        return button;
    }

    // A toggle with its label.
    public static Toggle Toggle(Transform parent, string name, string label)
    {
        Toggle toggle = Node(parent, name).AddComponent<Toggle>();
        Text(toggle.transform, "Label", label);
        return toggle;
    }

    // A dropdown with its caption ("Label"), which shows the chosen option.
    public static Dropdown Dropdown(Transform parent, string name)
    {
        Dropdown dropdown = Node(parent, name).AddComponent<Dropdown>();
        dropdown.captionText = Text(dropdown.transform, "Label", "");
        return dropdown;
    }

    // A scroll view's content, where a list's rows go: "Scroll View/Viewport/Content" under parent.
    public static GameObject ScrollContent(Transform parent)
    {
        return Node(Node(Node(parent, "Scroll View").transform, "Viewport").transform, "Content");
    }

    // A menu panel (MenuUIThing) in its own canvas, as the lobby's show and hide calls expect.
    public static GameObject Menu(Transform parent, string canvasName, string panelName, bool showMe = false)
    {
        GameObject panel = Node(Canvas(parent, canvasName).transform, panelName);
        panel.AddComponent<MenuUIThing>().showMe = showMe;
        return panel;
    }
}
