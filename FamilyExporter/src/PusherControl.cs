/*
 * Logs in to a GlassHouse server, subscribes to a Pusher channel named by the returned user info,
 * and turns "SelectEntries" and "IsolateEntries" events into highlight or isolate requests for
 * Revit. Each listener reads the event's entry_guids array, refills the shared
 * ApplicationSharedInfo value list, sets the tagged parameter name and the action type, and then
 * raises the shared event so its handler can act on that state. All instances share one static
 * Pusher client, and DisconnectPusher tears it down. OpenWebView is the entry point that starts
 * the subscription.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Forms;
using PusherClient;
using GlassHouseClient;
using CALVIRA;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace FamilyExporter
{
    public class PusherControl
    {
        /// <summary>
        /// When true, each listener also shows one message box for every GUID it received.
        /// </summary>
        public bool is_filterapp = false;    
        /// <summary>
        /// Built once, when the type is initialized, from the key and cluster constants.
        /// </summary>
        public static Pusher pusher = new Pusher(pusher_key, new PusherOptions() { Cluster = pusher_cluster });

        private const string pusher_app_id = "YOUR_PUSHER_APP_ID",
      pusher_key = "YOUR_PUSHER_KEY",
      pusher_secret = "YOUR_PUSHER_SECRET",
      pusher_cluster = "eu",
      pusher_app_id_m = "YOUR_PUSHER_APP_ID_M",
      pusher_key_m = "YOUR_PUSHER_KEY_M",
      pusher_secret_m = "YOUR_PUSHER_SECRET_M",
      pusher_cluster_m = "eu";
        /// <summary>
        /// The listeners store this as the parameter name whose values are matched against the
        /// received GUIDs.
        /// </summary>
        public const string taggedColumnName = "GlassHouseJournalGUID";
        private string projectID;
        /// <summary>
        /// As async void, this returns at the first await. Callers cannot wait for the subscription;
        /// a failed connect or subscription is shown in a message.
        /// </summary>
        public async void Subscribe(string pusher_channel_name)
        {
            pusher.Error += ErrorHandler;

            try
            {
                // Because of ConfigureAwait(false), the subscribe and bind steps continue on a
                // thread-pool thread rather than the calling UI thread.
                await pusher.ConnectAsync().ConfigureAwait(false);
                Channel channel = await pusher.SubscribeAsync(pusher_channel_name).ConfigureAwait(false);
                // The event names must match exactly what the server sends, or the listeners never
                // fire.
                channel.Bind("SelectEntries", Select_ChannelListener);
                channel.Bind("IsolateEntries", Isolate_ChannelListener);
            }
            catch(Exception ex)
            {
                MessageBox.Show("Error msg: " + ex?.ToString());
            }
        }

        public  void Select_ChannelListener(PusherEvent eventData)
        {
            // The parameter name, value list and action type are all set before Raise, because the
            // raised handler reads this shared state.
            ApplicationSharedInfo.parameterName = PusherControl.taggedColumnName;

            var guids = EntryGuids(eventData);
            // Clearing prevents GUIDs from a previous event from lingering; an empty payload
            // leaves the list empty, shows a message and raises nothing.
            ApplicationSharedInfo.parameterValueList.Clear();
            for (var i = 0; i < guids.Count; i++)
            {
                ApplicationSharedInfo.parameterValueList.Add(guids[i]);
            }
            
            if (ApplicationSharedInfo.parameterValueList.Count > 0)
            {
                ApplicationSharedInfo.actiontype = ActionType.HighlightObject;
                ApplicationSharedInfo.s_exEvent.Raise();
            }
            else
            {
                MessageBox.Show("Parameter Value list is null! Can't show the objects!");
            }            
            if (is_filterapp)
            {
                for (int i = 0; i < ApplicationSharedInfo.parameterValueList.Count; i++)
                {
                    MessageBox.Show((i+1).ToString() + ". Selected objects guid: " + ApplicationSharedInfo.parameterValueList[i].ToString());
                }
            }
        }

        /// <summary>
        /// Works the same way as Select_ChannelListener, except that it requests
        /// ActionType.IsolateObjects.
        /// </summary>
        public void Isolate_ChannelListener(PusherEvent eventData)
        {
            
            ApplicationSharedInfo.parameterName = PusherControl.taggedColumnName;
            

            var guids = EntryGuids(eventData);
            ApplicationSharedInfo.parameterValueList.Clear();
            for (var i = 0; i < guids.Count; i++)
            {
                ApplicationSharedInfo.parameterValueList.Add(guids[i]);
            }

            if (ApplicationSharedInfo.parameterValueList.Count > 0)
            {
                ApplicationSharedInfo.actiontype = ActionType.IsolateObjects;
                ApplicationSharedInfo.s_exEvent.Raise();
            }
            else
            {
                MessageBox.Show("Parameter Value list is null! Can't show the objects!");
            }
            if (is_filterapp)
            {
                for (int i = 0; i < ApplicationSharedInfo.parameterValueList.Count; i++)
                {
                    MessageBox.Show((i + 1).ToString() + ". Selected objects guid: " + ApplicationSharedInfo.parameterValueList[i].ToString());
                }
            }
        }


        /// <summary>
        /// For example, Data {"entry_guids":["a1","b2"]} yields ["a1","b2"]; null data, a missing
        /// key or a value that is not an array yields an empty list, and malformed JSON throws from
        /// DeserializeObject.
        /// </summary>
        private  List<string> EntryGuids(PusherEvent eventData)
        {
            List<string> guids = new List<string>();
            if (eventData?.Data != null)
            {
                JObject data = JsonConvert.DeserializeObject<JObject>(eventData.Data);
                if (data.TryGetValue("entry_guids", out var entryGuids) && entryGuids is JArray guidsArray)
                {
                    foreach (var entryGuid in guidsArray)
                    {
                        guids.Add(entryGuid.ToString());
                    }
                }
            }

            return guids;
        }

        /// <summary>
        /// As async void, this returns at its first await, and any failure is reported only through
        /// a message box.
        /// </summary>
        public static async void DisconnectPusher()
        {
            try
            {
                for (int i = 0; i < pusher.GetAllChannels().Count; i++)
                {
                    await pusher.GetAllChannels()[i].UnsubscribeAsync();
                }

                await pusher.UnsubscribeAllAsync().ConfigureAwait(false); // unsubscribe all channels

                // Disconnect
                await pusher.DisconnectAsync().ConfigureAwait(false);

                pusher.GetAllChannels().Clear();

                // This is shown only after the disconnect has completed without an exception.
                System.Windows.Forms.MessageBox.Show("Pusher is now Disconnected!");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error msg: " + ex?.ToString());
            }
        }

        /// <summary>
        /// Attached to the shared client's Error event by Subscribe.
        /// </summary>
        void ErrorHandler(object sender, PusherException error)
        {
            if ((int)error.PusherCode >= 5000)
            {
                if (error is ChannelUnauthorizedException || error is ChannelAuthorizationFailureException || error is OperationTimeoutException || error is ChannelDecryptionException)
                {
                }
            }
        }

        /// <summary>
        /// Returns true as soon as Subscribe has been started, not when the subscription succeeds,
        /// because Subscribe cannot be awaited.
        /// </summary>
        public bool OpenWebView()
        {
            var docSettings = GHSettings.Instance.CurrentDocSetting;
            projectID = docSettings.ProjectInfo.id;

            GlassHouseClientManager GHClient = new GlassHouseClientManager("https://bim-server.example/api/v1/");
                try
                {
                    string serverUrl = GHSettings.Instance?.Server ?? "bim-server.example";
                    string apiBase = $"https://{serverUrl}/api/v1/";
                    if (GHClient.Login(apiBase, GHSettings.Instance.GetDecodedUserName(), GHSettings.Instance.GetDecodedPassWord()))
                    {
                        // The user info returned by the server is used directly as the channel
                        // name.
                        Subscribe(GHClient.GetUserInfo());
                return true;

                    }
                    else
                    {
                        MessageBox.Show("There was an error on creating a live connecting to Glasshouse.\n" +
                       "Please try \"Logout\" and \"Login\" in this Revit plug-in, and try connecting again.");
                        return false;
                    }
                }
                catch (Exception)
                {
                    // Any exception from login or user lookup ends here with the same message;
                    // subscription errors never arrive here, because Subscribe catches its own.
                    MessageBox.Show("There was an error on creating a live connecting to Glasshouse.\n" +
                        "Please try \"Logout\" and \"Login\" in this Revit plug-in, and try connecting again.");
                return false;

            }             
            
        }

    }
}
