/*
 * Keeps a TCP connection to a server and turns its traffic into typed messages that are handled in
 * server order. ConnectToServer opens the socket and wraps its stream in a reader and a writer.
 * FixedUpdate then polls on each physics step, reading either a whole string message or a
 * four-byte length followed by a body gathered by chained asynchronous reads. Finished bodies
 * cross to the update loop through a concurrent queue, are decoded and buffered, and
 * CheckProcessingQueue hands them to OnIncomingData one counter step at a time. Send writes in
 * whichever format the settings choose.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Net.Sockets;
using UnityEngine;
using System.Collections.Concurrent;
using Ionic.Zip;
using System.IO.Compression;

public abstract class TyrantClient<I, O> : MonoBehaviour
    where I : TyrantMessage, new()
    where O : TyrantMessage, new()
{
   
    public TcpClient socket;

    /// <summary>
    /// Set true only after the stream, writer and reader exist; Send, FixedUpdate and CloseSocket
    /// all check it before touching them.
    /// </summary>
    protected bool socketReady = false;

    protected NetworkStream stream;
    protected BinaryWriter writer;
    protected BinaryReader reader;

    public string ip;
    public int port;

    /// <summary>
    /// True from BeginRead until a packet completes or the server closes, so FixedUpdate cannot
    /// start a second read that would interleave bytes from two packets.
    /// </summary>
    protected bool streamBeingReadFrom;

    public bool hasStartedServerCounting = false;
    /// <summary>
    /// Counter of the last message passed to OnIncomingData; the next accepted message must
    /// normally carry this plus one.
    /// </summary>
    public int lastServerAction;

    protected MasterSettings masterSettings;

    protected bool isInitialized = false;

    AsyncCallback callbackRead;
    AsyncCallback callbackWrite;

    List<byte> byteList;
    /// <summary>
    /// Filled by the read callback and drained in FixedUpdate, so it must tolerate access from two
    /// threads.
    /// </summary>
    ConcurrentQueue<byte[]> byteArrayQueue;

    public List<I> messagesToProcess;

    public bool dontInitOrUpdate = false;

    public abstract void SetPortAndIP();
    public abstract void OnIncomingData(I input);

    public virtual bool ConnectToServer()
    {
        // These are created before the early returns because FixedUpdate still walks
        // messagesToProcess even when no connection was made.
        callbackRead = new AsyncCallback(OnReadComplete);
        callbackWrite = new AsyncCallback(OnWriteComplete);
        byteList = new List<byte>();
        byteArrayQueue = new ConcurrentQueue<byte[]>();
        messagesToProcess = new List<I>();
        if (dontInitOrUpdate)
        {
            return false;
        }
        if (socketReady)
        {
            return false;
        }

        // Needs a GameObject named "Settings"; this lookup sits outside the try, so its absence is
        // not caught here.
        masterSettings = GameObject.Find("Settings").GetComponent<MasterSettings>();
        SetPortAndIP();
        Debug.Log(this.GetType().ToString()+" attempting to connect to " + ip + ":" + port);

        try
        {
            // This constructor connects synchronously, so the frame waits for it; a refused or
            // unresolved host lands in the catch and the method returns false.
            socket = new TcpClient(ip, port);
            stream = socket.GetStream();
            writer = new BinaryWriter(stream);
            reader = new BinaryReader(stream);
            socketReady = true;
            OnConnect();
            Debug.Log(this.GetType().ToString()+" connection successful");
            return true;
        }
        catch (Exception e)
        {
            Debug.Log("Socket error : " + e.Message);
        }
        return false;
    }

    protected virtual void OnConnect() {

    }

    //Read messages from the server
    ////////////////////////////////
    I ReadString()
    {
        string recievedString = reader.ReadString();
        I reconstructedMessage = new I();
        // The fresh instance only serves to call LoadFromXML, whose result replaces it.
        reconstructedMessage = (I)reconstructedMessage.LoadFromXML(recievedString);
        return reconstructedMessage;
    }

    void OnReadComplete(IAsyncResult ar)
    {
        try
        {
            StateObject stateObject = (StateObject)ar.AsyncState;
            int bytesRead = stream.EndRead(ar);
            if (bytesRead > 0)
            {
                for (int i = 0; i < bytesRead; i++)
                {
                    stateObject.receivedBytes.Add(stateObject.buffer[i]);
                }
            }
            // The packet is done once the collected bytes reach the length prefix; the bytes go to
            // the queue instead of being decoded on this callback thread.
            if (stateObject.receivedBytes.Count >= stateObject.fullPacketLength)
            {
                byte[] fullPacketBytes = stateObject.receivedBytes.ToArray();
                byteArrayQueue.Enqueue(fullPacketBytes);
                streamBeingReadFrom = false;
            }
            else if (bytesRead == 0)
            {
                // The server closed the connection partway through the packet: the read ends here.
                streamBeingReadFrom = false;
            }
            else
            {
                int dataLeftValue = stateObject.fullPacketLength - stateObject.receivedBytes.Count;

                //Necessary for handling the last burst of data from the server
                int bufferSize = stateObject.bufferSize;
                // Trims the last read so it cannot consume the next packet's length prefix: with a
                // prefix of 10 and 6 bytes collected, at most 4 more are requested.
                if (dataLeftValue < bufferSize)
                {
                    bufferSize = dataLeftValue;
                }

                stateObject.buffer = new Byte[bufferSize];
                stream.BeginRead(stateObject.buffer, 0, bufferSize, OnReadComplete, stateObject);
            }
        } catch (Exception err)
        {
            Debug.Log(err.ToString());
        }
        
    }

    void OnWriteComplete(IAsyncResult ar)
    {

    }

    void BeginRead()
    {
        // The length prefix is read at once, so it waits until all four bytes are there.
        if (socket.Available < 4) return;
        streamBeingReadFrom = true;
        byte[] intBytes = reader.ReadBytes(4);
        // BitConverter uses this machine's byte order, so the sender must write the prefix in the
        // same order, as WriteBytes does.
        int toRead = BitConverter.ToInt32(intBytes, 0);
        
        StateObject stateObject = new StateObject(toRead);
        stream.BeginRead(stateObject.buffer, 0, stateObject.bufferSize, OnReadComplete, stateObject);
    }
    

    I ReadBytes()
    {
        int numBytes = BitConverter.ToInt32(reader.ReadBytes(4), 0);
        byte[] byteBuffer = reader.ReadBytes(numBytes);
        I reconstructedMessage = new I();
        reconstructedMessage = (I)reconstructedMessage.LoadFromByteArray(byteBuffer);
        return reconstructedMessage;
    }

    public virtual void FixedUpdate()
    {

        if (dontInitOrUpdate)
        {
            return;
        }
        if (socketReady)
        {
            // A new read starts only when bytes are waiting and no packet is still being
            // collected.
            if (stream.DataAvailable && !streamBeingReadFrom)
            {
                // A string message carries its own length, as BinaryWriter writes it, and is read
                // whole.
                if (masterSettings.clientSettings.stringMessages)
                {
                    // A string message is decoded inline and skips the byte queue.
                    messagesToProcess.Add(ReadString());
                }
                else
                {
                    BeginRead();
                }
            }

            while (byteArrayQueue.TryDequeue(out byte[] queueByteResult))
            {
                I bytereceived = new I();
                bytereceived = (I)bytereceived.LoadFromByteArray(queueByteResult);
                // The networking log is written only while a battle manager exists and the user
                // has logging enabled.
                if (BattleManager._instance != null && masterSettings.userSettings.networkingLogEnabled)
                {
                    BattleManager._instance.networkingLog.Log("<process>" + bytereceived.ToXML() + "</process>");
                }
                messagesToProcess.Add(bytereceived);
            }
        }

        I nextMessage;
        // Repeats until no buffered message qualifies, so several in-order messages can be
        // delivered in one step while later ones wait.
        while((nextMessage = CheckProcessingQueue()) != null)
        {
            messagesToProcess.Remove(nextMessage);
        }
    }

    public I CheckProcessingQueue()
    {
        for (int i = 0; i < messagesToProcess.Count; i++)
        {
            I curMessage = messagesToProcess[i];
            // Accepts the next counter, any message before counting starts, or a counter of 0.
            // Example: last is 4 and the list holds 6 then 5; 6 is skipped, 5 is delivered, and
            // the next call delivers 6.
            if (curMessage.serverMessageCounter == (lastServerAction + 1) || !hasStartedServerCounting || curMessage.serverMessageCounter == 0)
            {
                hasStartedServerCounting = true;
                lastServerAction = curMessage.serverMessageCounter;
                OnIncomingData(curMessage);
                return curMessage;
            }
        }
        // Null for this reference type, which ends the loop in FixedUpdate.
        return default(I);
    }
    //Sending Messages
    ////////////////////////////////

    void WriteString(O output)
    {
        // BinaryWriter prefixes the string with its length, which is what ReadString on the other
        // side relies on.
        writer.Write(output.ToXML());
    }

    void WriteBytes(O output)
    {
        byte [] outputBytes = output.ToByteArray();
        // Four-byte length in machine byte order, then the body, matching the framing that
        // BeginRead expects.
        writer.Write(BitConverter.GetBytes(outputBytes.Length));
        writer.Write(outputBytes);
    }

    public virtual void Send(O output)
    {
        if (!socketReady)
        {
            return;
        }

        if (BattleManager._instance != null && masterSettings.userSettings.networkingLogEnabled)
        {
            BattleManager._instance.networkingLog.Log("<send>"+output.ToXML()+"</send>");
        }
        try
        {
            if (masterSettings.clientSettings.stringMessages)
            {
                WriteString(output);
            }
            else
            {
                WriteBytes(output);
            }
        }
        catch (SocketException)
        {
            MainLobbyManager.ShowErrorCanvas("Client cannot communicate");
        }
        catch (IOException)
        {
            MainLobbyManager.ShowErrorCanvas("Client cannot communicate");
        }
        finally
        {
            // Runs even after a failed write, pushing out anything the writer still buffers.
            writer.Flush();
        }
    }

    public virtual void CloseSocket()
    {
        if (!socketReady)
        {
            return;
        }
        writer.Close();
        reader.Close();
        socket.Close();
        // Clearing both flags lets ConnectToServer run again later.
        socketReady = false;
        streamBeingReadFrom = false;
    }

    void OnApplicationQuit()
    {
        CloseSocket();
    }

    /// <summary>
    /// Both shutdown hooks call CloseSocket; its socketReady guard makes the second call do
    /// nothing.
    /// </summary>
    void OnDisable()
    {
        CloseSocket();
    }
}
