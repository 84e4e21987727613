/*
 * Keeps a list of timed notifications for a top bar. Static entry points add entries through the
 * single registered instance, and Update removes each entry ten seconds of real time after it was
 * made.
 */
using ProjectAutomata;
using System.Collections.Generic;
using UnityEngine;

namespace UI
{
    [LocalizedType]
    public class TopNotificationsBar : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake and cleared in OnDestroy. With several bars, the last one awakened receives
        /// entries, and destroying any of them clears the reference.
        /// </summary>
        static TopNotificationsBar instance;
        
        [HideInInspector]
        public List<TopNotificationData> notifications = new List<TopNotificationData>();
        public string auctionNoBiddersText = "Auction has ended without bidders";
        /// <summary>
        /// {0} and {1} are replaced by plain text substitution, not string.Format: winner P2 and
        /// auction Lot A give "P2 won 'Lot A'".
        /// </summary>
        public string auctionPlayerHasWonText = "{0} won '{1}'";
        
        /// <summary>
        /// Measured with Time.realtimeSinceStartup, so the lifetime runs out even when the game's
        /// time scale is zero.
        /// </summary>
        const float notificationLivetimeInSeconds = 10;

        public static void CreateSimpleNotification(string text, TopNotificationType type)
        {
            if (instance)
            {
                instance.CreateAndAddNotification(text, type);
            }
            else
            {
                Debug.LogWarning("No TopNotificationsBar instance");
            }
        }

        public static void CreateAuctionNotification(Auction auction)
        {
            // Unlike CreateSimpleNotification, a missing instance is ignored without a warning.
            if (auction == null || instance == null)
                return;

            // No bids gives the no-bidders message. Otherwise, an auction with an empty
            // description produces no notification.
            if (auction.bids.count == 0)
            {
                instance.CreateNoBiddersNotification();
            }
            else
            {
                var auctionName = auction.description;
                if (string.IsNullOrEmpty(auctionName))
                    return;

                var winnerName = string.Empty;
                var winnerColor = Color.white;

                // A highest bid without a bidder still produces a notification, with an empty name
                // and white color.
                if (auction.highestBid.bidder != null)
                {
                    winnerName = auction.highestBid.bidder.actorName;
                    winnerColor = auction.highestBid.bidder.color;
                }

                instance.CreateAuctionWinnerNotification(winnerName, auctionName, winnerColor);
            }
        }

        void CreateAuctionWinnerNotification(string winnerName, string auctionName, Color winnerColor)
        {
            var text = auctionPlayerHasWonText;
            text = text.Replace("{0}", winnerName);
            text = text.Replace("{1}", auctionName);
            // TopNotificationData is a struct, so customColor must be set on this copy before it
            // is added to the list.
            var data = CreateNotification(text, TopNotificationType.CustomColor);
            data.customColor = winnerColor;
            notifications.Add(data);
        }

        void CreateNoBiddersNotification()
        {
            CreateAndAddNotification(auctionNoBiddersText, TopNotificationType.Neutral);
        }

        void CreateAndAddNotification(string text, TopNotificationType type)
        {
            notifications.Add(CreateNotification(text, type));
        }

        TopNotificationData CreateNotification(string text, TopNotificationType type)
        {
            var data = new TopNotificationData
            {
                text = text,
                type = type,
                destructionTime = Time.realtimeSinceStartup + notificationLivetimeInSeconds
            };
            return data;
        }

        void Update()
        {
            // Iterates backwards so RemoveAt does not shift entries that are still to be checked.
            for (var i = notifications.Count - 1; i >= 0; i--)
            {
                if (Time.realtimeSinceStartup >= notifications[i].destructionTime)
                {
                    notifications.RemoveAt(i);
                }
            }
        }

        void Awake()
        {
            instance = this;
        }

        void OnDestroy()
        {
            instance = null;
        }
    }

    /// <summary>
    /// Value type; each is* property is derived only from type and is true for exactly one
    /// TopNotificationType value.
    /// </summary>
    public struct TopNotificationData
    {
        public string text;
        public TopNotificationType type;
        public Color customColor;
        public float destructionTime;

        public bool isGood { get { return type == TopNotificationType.Good; } }
        public bool isBad { get { return type == TopNotificationType.Bad; } }
        public bool isNeutral { get { return type == TopNotificationType.Neutral; } }
        public bool isCustom { get { return type == TopNotificationType.CustomColor; } }
    }
}
