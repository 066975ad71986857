/*
 * Rerun has an empty body, so calling it does nothing.
 */
using System.Net.Sockets;
using GameCommons;
using UnityEngine;
using UnityEngine.SceneManagement;

public class RerunGame
{
    public void Rerun()
    {
    }

}
