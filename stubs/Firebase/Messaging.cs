// Stands in for Firebase Cloud Messaging: a generated registration token and messages handed to Deliver.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Firebase.Messaging {
    public class TokenReceivedEventArgs : EventArgs {
        public string Token { get; private set; }

        internal TokenReceivedEventArgs(string token) {
            Token = token;
        }
    }

    public class FirebaseNotification {
        public string Title { get; set; }
        public string Body { get; set; }
    }

    public class FirebaseMessage {
        public FirebaseNotification Notification { get; set; }
        public string From { get; set; } = "";
        public IDictionary<string, string> Data { get; set; } = new Dictionary<string, string>();
    }

    public class MessageReceivedEventArgs : EventArgs {
        public FirebaseMessage Message { get; private set; }

        internal MessageReceivedEventArgs(FirebaseMessage message) {
            Message = message;
        }
    }

    public static class FirebaseMessaging {
        // Stand-in settings: whether the device gets a token, and the token it gets.
        public static bool TokenAvailable = true;
        public static string Token = Guid.NewGuid().ToString("N").Substring(0, 11) + ":APA91b" + Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N");

        private static EventHandler<TokenReceivedEventArgs> tokenReceived;

        // A new handler gets the token (at the next frame) when there is one to give.
        public static event EventHandler<TokenReceivedEventArgs> TokenReceived {
            add {
                tokenReceived += value;
                if (TokenAvailable) {
                    TokenReceivedEventArgs args = new TokenReceivedEventArgs(Token);
                    EngineHost.Post(() => value(null, args));
                }
            }
            remove { tokenReceived -= value; }
        }

        public static event EventHandler<MessageReceivedEventArgs> MessageReceived;

        // Stand-in: a push message arrives; handlers run at the next frame.
        public static void Deliver(FirebaseMessage message) {
            EngineHost.Post(() => {
                EventHandler<MessageReceivedEventArgs> handlers = MessageReceived;
                if (handlers != null) handlers(null, new MessageReceivedEventArgs(message));
            });
        }
    }
}
