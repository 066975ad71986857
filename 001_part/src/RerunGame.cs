using System.Net.Sockets;
using GameCommons;
using Network_Functions;
using Network_ObjectContainers;
using Network_Legacy;
using UnityEngine;
using UnityEngine.SceneManagement;

public class RerunGame
{
    public void Rerun()
    {
    }

}
