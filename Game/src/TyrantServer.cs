using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using System.Net.Sockets;
using System;
using GameCommons;
using System.Collections.Concurrent;
using System.Net;
using System.IO;


public abstract class TyrantServer<I,O>: MonoBehaviour
    where I : TyrantMessage,new()
    where O: TyrantMessage, new()
{
    protected  int port;
    public List<TyrantServerClient> clients;
    /// <summary>
    /// Clients found closed or sending a bad length during a frame; emptied at the end of that
    /// frame's FixedUpdate.
    /// </summary>
    public List<TyrantServerClient> disconnectList;
    public TcpListener server;
    public ServerSettings serverSettings;

    private bool serverStarted;
    /// <summary>
    /// Filled by the accept callback on a pool thread and drained by FixedUpdate; every access
    /// locks the list.
    /// </summary>
    public List<TyrantServerClient> clientsToConnect;
    private AsyncCallback callbackRead;
    private AsyncCallback callbackWrite;

    List<byte> byteList;
    /// <summary>
    /// Complete packets paired with their sender, enqueued from read callbacks and dequeued on the
    /// main thread, hence the concurrent queue.
    /// </summary>
    ConcurrentQueue<Tuple<TyrantServerClient, byte[]>> byteArrayQueue;
    /// <summary>
    /// FixedUpdate count, reset to 0 when it overflows; here it appears only in log lines.
    /// </summary>
    public int frame;

    /// <summary>
    /// Queue length after the last enqueue, kept for inspection.
    /// </summary>
    public int countQueued;
    protected MasterServerSettings masterServerSettings;
    protected abstract void SetPort();
    protected abstract void OnIncomingMessage(TyrantServerClient c, I message);
    protected EventLog networkingLog;
    void Awake()
    {
       GameTypeLibrary.UseDisk = false;
       this.frame = 0;
       // Caps rendering at 60 frames per second; it does not change the FixedUpdate rate that
       // drives the networking.
       Application.targetFrameRate = 60;
       this.clients = new List<TyrantServerClient>();
       this.disconnectList = new List<TyrantServerClient>();
       this.clientsToConnect = new List<TyrantServerClient>();
       if (this.byteArrayQueue == null)
       {
           this.byteArrayQueue = new ConcurrentQueue<Tuple<TyrantServerClient, byte[]>>();
       }
    }

    void Start()
    {

        // Requires an object named Settings with a MasterServerSettings component; without it this
        // throws before the listener is created and the server never starts.
        this.masterServerSettings = GameObject.Find("Settings").GetComponent<MasterServerSettings>();
        this.serverSettings = masterServerSettings.serverSettings;
        // The subclass sets port here, after settings are loaded and before the listener binds.
        this.SetPort();

        try
        {
            // Listens on every local interface; if binding fails the error is only logged and
            // serverStarted stays false, so FixedUpdate returns at once on every frame.
            this.server = new TcpListener(IPAddress.Any, this.port);
            this.server.Start();


            this.StartListening();

            this.serverStarted = true;
        }
        catch (Exception e)
        {
            Debug.Log("Socket error: " + e.Message);
        }
    }

    protected virtual void OnClientDisconnect(TyrantServerClient c)
    {
        
    }

    /// <summary>
    /// FixedUpdate does not check this return value and adds every accepted client.
    /// </summary>
    protected virtual bool  OnClientConnect(TyrantServerClient c)
    {
        return true;
    }

    protected void StartListening()
    {
        // Accepts one connection; AcceptTcpClient calls this again to wait for the next.
        this.server.BeginAcceptTcpClient(AcceptTcpClient, this.server);
    }

    protected void Broadcast(O message, TyrantServerClient client)
    {
        // Wraps a single client so both overloads share the same write path.
        List<TyrantServerClient> list = new List<TyrantServerClient>();
        list.Add(client);
       
        this.Broadcast(message, list);
    }
    private void WriteString( O message, BinaryWriter writer)
    {
        writer.Write(message.ToXML());
    }
    private void WriteBytes(O message, BinaryWriter writer, TyrantServerClient client)
    {
        // Each message is stamped with the client's counter, which then rises by one; being a
        // byte, it wraps from 255 to 0, so the message after the one stamped 255 is stamped 0.
        message.serverMessageCounter = client.serverMessageCounter;
        client.serverMessageCounter++;
        if (client.serverMessageCounter <= 0)
        {
            client.serverMessageCounter = 0;
        }
        byte[] bytesToSend = message.ToByteArray();
        // Frame layout: four length bytes in BitConverter's byte order, which is the machine's,
        // then the payload; a 300-byte message goes out as 304 bytes, the layout BeginRead
        // expects.
        writer.Write(BitConverter.GetBytes(bytesToSend.Length));
        writer.Write(bytesToSend);
    }
    protected void Broadcast(O message, List<TyrantServerClient> clients)
    {
        foreach (TyrantServerClient c in clients)
        {
            // Clients without a socket are skipped.
            if (c.tcp != null)
            {
                // The writer is flushed but never disposed, since disposing a BinaryWriter closes
                // the client's network stream.
                BinaryWriter writer = new BinaryWriter(c.tcp.GetStream());
                try
                {

                    if (this.serverSettings.stringMessages)
                    {
                        WriteString(message,writer);
                    }else
                    {
                        WriteBytes(message,writer,c);
                       
                    }
                }
                catch (Exception e)
                {
                    Debug.Log("PROBLEM");
                    // A write failure is logged and the loop goes on to the next client; the
                    // client is not disconnected here.
                    Debug.Log("Write error - e:" + e.Message + " " + e.StackTrace + " to client " + c.clientName);
                }
                finally
                {
                    writer.Flush();
                }
            }
        }
    }
    public void SendTo(O message,TyrantServerClient client)
    {
       
        // Only these two public senders log; the protected Broadcast overloads send without
        // logging.
        this.LogNetworking("<send>", message, "</send>");
        Broadcast(message, client);
    }
    public void BroadcastToEveryone(O  message)
    {
       
        this.LogNetworking("<send>", message, "</send>");
        Broadcast(message, this.clients);
    }

    private void LogNetworking(string open, TyrantMessage message, string close)
    {
        // Logs only when a log has been set and networking logging is enabled in the settings.
        if (this.networkingLog != null&&this.masterServerSettings.serverSettings.networkingLogEnabled)
        {
            this.networkingLog.Log(open +message.ToXML()+close);
        }
    }
    protected void AcceptTcpClient(IAsyncResult ar)
    {
        // Runs on a thread-pool thread, so the new client is only queued; it joins clients on the
        // next FixedUpdate.
        TyrantServerClient client = new TyrantServerClient(((TcpListener)ar.AsyncState).EndAcceptTcpClient(ar));
        Debug.Log("adding tsc to clientsToConnect "+client.tcp);
        lock (clientsToConnect)
        {
            clientsToConnect.Add(client);
        }
        // Restarted after each accept so the listener keeps taking one connection after another.
        this.StartListening();
    }
    private I ReadBytes(BinaryReader reader)
    {
        int byteCount = BitConverter.ToInt32(reader.ReadBytes(4), 0);
        byte[] bytesRead = reader.ReadBytes(byteCount);
        return (I)new I().LoadFromByteArray(bytesRead);
    }
    private I ReadString(BinaryReader reader)
    {
        string fromReader = reader.ReadString();
        return (I)new I().LoadFromXML(fromReader);
    }

    private void BeginRead(TyrantServerClient tsc)
    {
        // The length prefix is read at once, so it waits until all four bytes are there.
        if (tsc.tcp.Available < 4) return;
        // Set before reading so FixedUpdate leaves this client to the read until the whole packet
        // has been queued.
        tsc.streamBeingReadFrom = true;
        // The four length bytes are read synchronously on the main thread; the payload is read
        // asynchronously.
        int packetLength = BitConverter.ToInt32(new BinaryReader(tsc.tcp.GetStream()).ReadBytes(4), 0);
        // A zero or negative length cannot be framed, so the client is scheduled for disconnect at
        // the end of this frame.
        if (packetLength <= 0)
        {
            Debug.Log("invalid packet length " + packetLength.ToString() + " from client " + tsc.clientName);
            if (!disconnectList.Contains(tsc))
            {
                disconnectList.Add(tsc);
            }
            return;
        }
        Debug.Log("begin read of " + packetLength.ToString() + " size packet");
        // The first read asks for at most 512 bytes, or the whole packet if it is shorter.
        StateObject state = new StateObject(packetLength);
        state.tsc = tsc;
        state.tsc.tcp.GetStream().BeginRead(state.buffer, 0, state.bufferSize, OnReadComplete, state);

    }


    /// <summary>
    /// Runs on an I/O callback thread; it touches only this read's state, the client's flag and the
    /// concurrent queue.
    /// </summary>
    private void OnReadComplete(IAsyncResult ar)
    {
        Debug.Log("read complete");
      try
      {
        StateObject state = (StateObject)ar.AsyncState;
          // EndRead returns 0 when the peer has closed the stream.
          int bytesRead = state.tsc.tcp.GetStream().EndRead(ar);          

          if (bytesRead > 0)
          {
              for (int i = 0; i < bytesRead; i++)
              {
                  state.receivedBytes.Add(state.buffer[i]);
              }
              Debug.Log(state.receivedBytes.Count.ToString()+" / "+state.fullPacketLength.ToString());
          }

          // No read asks for more than the bytes still missing, so the count reaches the packet
          // length exactly.
          bool read_is_complete = state.receivedBytes.Count >= state.fullPacketLength;
          Debug.Log("testing if statement "+read_is_complete.ToString()+" "+state.receivedBytes.Count.ToString()+ " / "+state.fullPacketLength.ToString());
          if (read_is_complete)
          {
              Debug.Log("fullMessage toArray");
              byte[] fullMessage = state.receivedBytes.ToArray();
              Debug.Log("adding to byte array queue");
              Tuple<TyrantServerClient, byte[]> messageTuple = Tuple.Create(state.tsc, fullMessage);
              if (messageTuple == null)
                  Debug.Log("messageTuple null");
              // The main thread picks this up in the processing step of FixedUpdate and decodes it
              // there.
              byteArrayQueue.Enqueue(messageTuple);
              // Clearing the flag lets FixedUpdate start reading this client's next packet.
              state.tsc.streamBeingReadFrom = false;
              Debug.Log("added to byte array queue count: "+byteArrayQueue.Count.ToString()+" on frame "+frame.ToString());
              this.countQueued = byteArrayQueue.Count;
          }
          else if (bytesRead == 0)
          {
              // The client closed the connection partway through the packet: the read ends here,
              // and FixedUpdate sees the closed connection.
              state.tsc.streamBeingReadFrom = false;
          }
          else
          {
              // Next chunk: for a 1200-byte packet the reads ask for 512, 512, then 176 bytes.
              int remainingBytes = state.fullPacketLength - state.receivedBytes.Count;
              int newBufferSize = state.bufferSize;
              if (remainingBytes < newBufferSize)
              {
                  newBufferSize = remainingBytes;
              }
              Debug.Log("buffersize:"+newBufferSize.ToString());
              state.buffer = new byte[newBufferSize];
              state.tsc.tcp.GetStream().BeginRead(state.buffer, 0, newBufferSize, OnReadComplete, state);
          }
      }catch (System.Exception e)
      {
          Debug.Log("PROBLEM 2");
          Debug.Log(e.ToString());
      }
        
    }

   



    

    public virtual void FixedUpdate()
    {
        // The counter turns negative on overflow and is reset to 0.
        this.frame++;
        if (this.frame < 0)
        {
            this.frame = 0;
        }
        if(!serverStarted)
        {
            Debug.Log("server isn't started...returning");
            return;
        }

        //CONNECT CLIENTS:
        lock (clientsToConnect)
        {
            // Runs under the same lock as the accept callback; each pending client gets
            // OnClientConnect, joins clients and leaves the pending list.
            for (var i = clientsToConnect.Count-1; i >=0 ; i--)
            {
                var c = clientsToConnect[i];
                if(c == null)
                {
                    Debug.Log("c is null 1");
                    break;
                }  
                this.OnClientConnect(c);
                clients.Add(c);
                clientsToConnect.RemoveAt(i);
            }
        }
        //try to read from network
        for (var i = clients.Count - 1; i >= 0; i--)
        {
            // Walks backward over clients; depending on its state each one is skipped, marked
            // disconnected, read, or left alone when no data is waiting.
            var c = clients[i];

            if (c ==null)
            {
                Debug.Log("c is null 2");
                break;
            }

            // A message still being read is left to its read: peeking at the socket now races that read
            // for the bytes and can block the loop until the client sends again.
            if (c.streamBeingReadFrom) continue;
            // A closed connection is queued for removal at the end of this frame.
            if (!IsConnected(c.tcp))
            {
                disconnectList.Add(c);
            }
            else if (c.tcp.GetStream().DataAvailable && !c.streamBeingReadFrom)
            {
                if (this.serverSettings.stringMessages)
                {
                    // A string message carries its own length, as BinaryWriter writes it, and is
                    // read whole.
                    I message = this.ReadString(new BinaryReader(c.tcp.GetStream()));
                    LogNetworking("<process>", message, "</process>");
                    OnIncomingMessage(c, message);
                }
                else
                {
                    // Only starts the read; the message reaches OnIncomingMessage through the
                    // queue, in this or a later FixedUpdate.
                    this.BeginRead(c);
                }
            }
        }
        //try to process messages
        if (byteArrayQueue.Count > 0)
        {
            
            // Drains the whole queue this frame, handling messages in arrival order, including
            // ones whose sender has since disconnected.
            while (byteArrayQueue.TryDequeue(out Tuple<TyrantServerClient, byte[]> messageTuple))
            {
                Debug.Log("byte array dequeued "+byteArrayQueue.Count.ToString());
                byte[] fullMessage = messageTuple.Item2;
                TyrantServerClient tsc = messageTuple.Item1;
               
                
                I message =new I();
                // Always decoded as bytes, since only the byte framing uses this queue.
                message = (I)message.LoadFromByteArray(fullMessage);
                   
                LogNetworking("<process>", message, "</process>");
                
               
                OnIncomingMessage(tsc,message);
                    
                
                
            }
        }
        //remove disconnected:
        for (var i = disconnectList.Count - 1; i >= 0; i--)
        {
            var c = disconnectList[i];
            // The socket is closed and the client removed before OnClientDisconnect runs.
            c.tcp.Close();
            this.clients.Remove(this.disconnectList[i]);
            this.disconnectList.RemoveAt(i);
            OnClientDisconnect(c);
        }
    }

    


    protected bool IsConnected(TcpClient c)
    {
        try
        {
            // Connected only reflects the last socket operation, so a readable poll is checked as
            // well.
            if (c != null && c.Client != null && c.Client.Connected)
            {
                // A socket polls as readable when it has data or the peer has closed it; peeking
                // one byte tells these apart without consuming data, and 0 bytes means closed.
                if (c.Client.Poll(0, SelectMode.SelectRead))
                {
                    return (c.Client.Receive(new byte[1], SocketFlags.Peek) != 0);
                }

                return true;
            }
            return false;
        }
        catch
        {
            // Any socket error counts as disconnected.
            return false;
        }
    }
}

/// <summary>
/// Per-connection state; tcp is excluded from serialization, and the read flag and message counter
/// serve the server's read and write paths.
/// </summary>
[Serializable]
public class TyrantServerClient : TyrantSerializable
{
   
    public bool streamBeingReadFrom;
    public bool isLobby;
    public string clientName;
    public int playerId;
    [NonSerialized]
    public TcpClient tcp;
    /// <summary>
    /// Stamps outgoing byte-framed messages and wraps after 255.
    /// </summary>
    public byte serverMessageCounter;
    public TyrantServerClient(TcpClient clientSocket)
    {
        clientName = NetworkingConstants.DEFAULT_CLIENT_NAME;
        this.streamBeingReadFrom = false;
        tcp = clientSocket;
    }

   
}
public class StateObject
{
    public TyrantServerClient tsc;
    /// <summary>
    /// Largest chunk that one read requests.
    /// </summary>
    public const int BufferSize = 512;
    public int bufferSize;
    public int fullPacketLength;
    public byte[] buffer = new byte[BufferSize];
    public List<byte> receivedBytes = new List<byte>();
    public StringBuilder sb = new StringBuilder();
 

    /// <summary>
    /// A 100-byte packet gets a 100-byte buffer; a 1200-byte one keeps the 512-byte buffer and is
    /// read in chunks.
    /// </summary>
    public StateObject(int packetLength)
    {
        this.fullPacketLength = packetLength;
        this.bufferSize = BufferSize;
        if (packetLength < BufferSize)
        {
            bufferSize = packetLength;
            buffer = new byte[packetLength];
        }
    }
}
