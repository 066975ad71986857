/*
 * Keeps battle messages two ways: a serialized list in the order they were added, and an
 * unserialized index that groups them by frame in ascending order. Add updates both, and
 * PostLoadInit rebuilds the index from the list after loading.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// The battle messages of a game by frame, in ascending frame order; saved as `frame-actions.log`
/// (XML of the actions in the order they were added).
/// </summary>
[Serializable]
public class DebugActions : TyrantSerializable
{
    [XmlArray("actions"), XmlArrayItem("action")]
    public List<DebugAction> actions = new List<DebugAction>();

    [XmlIgnore]
    public SortedDictionary<ulong, List<DebugAction>> gameSteps = new SortedDictionary<ulong, List<DebugAction>>();

    public void Add(ulong frame, DebugAction action)
    {
        // The frame is stamped on the action so the index can later be rebuilt from the list
        // alone.
        action.frame = frame;
        actions.Add(action);
        AddStep(frame, action);
    }

    void AddStep(ulong frame, DebugAction action)
    {
        List<DebugAction> step;
        // Actions sharing a frame go into one list, in the order they were added.
        if (!gameSteps.TryGetValue(frame, out step))
        {
            step = new List<DebugAction>();
            gameSteps.Add(frame, step);
        }
        step.Add(action);
    }

    public override void PostLoadInit()
    {
        base.PostLoadInit();
        // A fresh index keeps a repeated PostLoadInit from adding each action twice.
        gameSteps = new SortedDictionary<ulong, List<DebugAction>>();
        foreach (DebugAction action in actions)
        {
            if (action.gm != null)
            {
                action.gm.PostLoadInit();
            }
            AddStep(action.frame, action);
        }
    }

    public static DebugActions Load(string path)
    {
        return (DebugActions)new DebugActions().LoadFromFile(path);
    }
}
