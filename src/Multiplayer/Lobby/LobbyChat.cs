/*
 * Keeps a lobby text chat in sync through Mirror. Pressing Return opens an input field; pressing
 * it again on a client sends the text and player name to the server. The server drops empty text,
 * derives a color from the sender, stores the message and broadcasts it to every client, which
 * adds a prefab line under the chat panel. Each received message shows the canvas and restarts a
 * ten-second hide timer.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using UnityEngine.UI;

namespace Multiplayer.Lobby
{
    public class LobbyChat : NetworkBehaviour
    {

        [SerializeField] GameObject chatPanel, messagePrefab;
        [SerializeField] GameObject canvas;
        [SerializeField] InputField inputField;
        Coroutine canvasCoroutine;



        /// <summary>
        /// Set in Awake, so the most recently awakened LobbyChat is the one exposed.
        /// </summary>
        public static LobbyChat instance { get; private set; }
        public static bool chatOpen { get; private set; }

        public class Message
        {
            public string text;
            public string sender;
            public Color color;

            public System.DateTime timestamp;


            public Message()
            {
                timestamp = System.DateTime.Now;
            }

            public Message(string text, string sender, Color color)
            {
                timestamp = System.DateTime.Now;
                this.text = text;
                this.sender = sender;
                this.color = color;
            }

            public Message(string text)
            {
                timestamp = System.DateTime.Now;
                this.text = text;
                this.sender = "[User]";
                this.color = new Color(0.5f, 0.5f, 0.5f);
            }

            public override string ToString()
            {
                return JSON.stringify(this);
            }
        }

        private void Awake()
        {
            instance = this;
        }

        /// <summary>
        /// Update removes only one message per frame, so the list can briefly exceed this after a
        /// burst.
        /// </summary>
        int maxMessages = 25; // maximum number of messages kept
        List<Message> messages = new List<Message>(); // global list of messages
        /// <summary>
        /// On clients this parallels messages: index 0 in both is the oldest line, which Update
        /// relies on when removing them together.
        /// </summary>
        List<GameObject> messagesObjects = new List<GameObject>(); // global list of message objects



        // this function is executed on all clients
        [ClientRpc]
        void RpcReceiveMessage(Message msg)
        {
            Debug.Log(msg);


            // create message object with message data
            GameObject chatObj = Instantiate(messagePrefab, chatPanel.transform);
            Text chatText = chatObj.GetComponent<Text>();
            chatText.text = msg.sender + ": " + msg.text;
            chatText.color = msg.color;

            // add message to global list (the server, a host too, added it already)
            if (!isServer) messages.Add(msg);
            messagesObjects.Add(chatObj);

            // display chat
            canvas.SetActive(true);
            // Stops the previous hide timer so only the newest one runs; any exception from that
            // call is ignored.
            try
            {
                Networking.instance.StopCoroutine(canvasCoroutine);
            }
            catch (System.Exception e) { }
            canvasCoroutine = HelperFunction.Wait(10f, delegate
            {
                // Clearing the handle lets the close branch in Update tell whether a hide is still
                // pending.
                canvasCoroutine = null;
                if (chatOpen) return; // closing the chat hides it
                canvas.SetActive(false);
                inputField.text = "";
            });
        }

        // function to get a color based on the sender's name hash
        Color GetColor(int hash)
        {
            // Uses the low 24 bits of the hash as RGB. For example, 0x12345678 gives r 52, g 86, b
            // 120, about (0.20, 0.34, 0.47). The masks keep each channel within 0 to 255 even for
            // a negative hash.
            int r = (hash & 0xFF0000) >> 16;
            int g = (hash & 0x00FF00) >> 8;
            int b = (hash & 0x0000FF);

            return new Color(r / 255f, g / 255f, b / 255f);
        }

        // example command that clients can execute
        [Command(requiresAuthority = false)]
        public void CmdSendMessage(string text, string sender)
        {
            // Any client may call this, since no authority is needed. The color is computed here
            // on the server and carried in the message, so every client shows the same color for a
            // sender.
            if (text.Length > 0)
            {
                // create message object from parameters
                Message msg = new Message();
                msg.text = text;
                msg.sender = sender;
                msg.color = GetColor(sender.GetHashCode());

                messages.Add(msg); // add to messages list
                RpcReceiveMessage(msg);
            }
        }

        // example server-only message
        [Server]
        public void ServerMessage(Message msg)
        {
            messages.Add(msg);
            RpcReceiveMessage(msg);
        }

        [Server]
        public void ServerMessage(string text)
        {
            ServerMessage(text, new Color(0.7f, 0.7f, 0.7f, 1f));
        }

        [Server]
        public void ServerMessage(string text, Color color)
        {
            Message msg = new Message();
            msg.text = text;
            msg.color = color;
            msg.sender = "[Server]";

            ServerMessage(msg);
        }

        // example client-only message
        [Command(requiresAuthority = false)]
        public void ClientMessage(Message msg)
        {
            // Relays the client-built message as it is, including its sender and color.
            ServerMessage(msg);
        }


        void Update()
        {
            // Remove the first message when the limit is reached
            if (messages.Count > maxMessages)
            {
                // Remove game object on client
                if (isClient)
                {
                    Destroy(messagesObjects[0]);
                    messagesObjects.RemoveAt(0);
                }
                messages.RemoveAt(0);
            }

            // Open the chat when the Return key is pressed
            if (!chatOpen && Input.GetKeyDown(KeyCode.Return))
            {
                Debug.Log("Chat open");
                chatOpen = true;

                canvas.SetActive(true);

                inputField.gameObject.SetActive(true);
                inputField.Select();

                inputField.ActivateInputField();
            }
            else if (isClient && chatOpen && Input.GetKeyDown(KeyCode.Return))
            {
                Debug.Log("Chat close");
                chatOpen = false;

                // If the timer fired while the chat was open, it returned early, so the canvas is
                // hidden here instead; a pending timer is left to hide it.
                if (canvasCoroutine == null)
                    canvas.SetActive(false);

                inputField.DeactivateInputField();
                inputField.gameObject.SetActive(false);

                string messageText = inputField.text;
                string senderName = LobbyClient.playerNameStatic;
                // Without a stored name, the sender becomes Player plus a number from 0 to 99,
                // drawn again for each message.
                if (string.IsNullOrEmpty(senderName))
                    senderName = "Player" + Random.Range(0, 100);
                // Sent even when the text is empty; the server drops it.
                CmdSendMessage(messageText, senderName);

                inputField.text = "";
            }
        }
    }

}
