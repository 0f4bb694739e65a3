/*
 * Keeps the most recently woken chat in a static instance and announces it through
 * chatCreatedEvent; SendChatMessage sends an RPC to all clients, and on each client ChatMessageRPC
 * raises chatMessageEvent with the player id and text.
 */
using System;
using UnityEngine;

namespace ZenriRo.WarOfPlanes
{
    /// <summary>
    /// The match's quick chat, on the room's scene object "System/Chat/[system]QuickChat" (with a
    /// PhotonView): a message goes to every client, the sender included.
    /// </summary>
    public class QuickChat : MonoBehaviour
    {
        public static QuickChat instance { get; private set; }

        public static event Action<QuickChat> chatCreatedEvent;

        public event Action<int, string> chatMessageEvent;

        private PhotonView _photonView;

        void Awake()
        {
            instance = this;
            _photonView = GetComponent<PhotonView>();
            if (chatCreatedEvent != null)
            {
                chatCreatedEvent(this);
            }
        }

        void OnDestroy()
        {
            // Only a chat that is still the instance clears it, so a newer chat that woke in
            // between stays reachable.
            if (instance == this)
            {
                instance = null;
            }
        }

        public static void DestroyChat()
        {
            if (instance != null)
            {
                Destroy(instance.gameObject);
                // Cleared now because Destroy only takes effect later in the frame.
                instance = null;
            }
        }

        public void SendChatMessage(int playerId, string msg)
        {
            _photonView.RPC("ChatMessageRPC", PhotonTargets.All, playerId, msg);
        }

        [RPC]
        void ChatMessageRPC(int playerId, string msg)
        {
            if (chatMessageEvent != null)
            {
                chatMessageEvent(playerId, msg);
            }
        }
    }
}
