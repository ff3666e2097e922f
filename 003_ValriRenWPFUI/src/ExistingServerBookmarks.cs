/*
 * Keeps an in-memory cache of clip progress records and their bookmarks, loaded from an
 * IClipStatus WCF service at a given address. Reload clears both dictionaries and refills them,
 * raising BookmarkRetreivedFromSever as each item is fetched. The getters and Contains methods
 * read the cache, and Delete removes an ID both locally and on the server. Both dictionaries are
 * shared state guarded by _sync. The getters hand out new dictionaries, so callers can enumerate
 * them without holding the lock. Failures are reported through a false result or ErrorMessage, not
 * through exceptions.
 */
using System;
using System.Collections.Generic;

using ValriRen.Server.Divis;
using static ValriRen.Server.Divis.DivisHighLevelAPI;
using ValriRen.WCF.Utilities;

using VideoClipBuilder.Common;

namespace ValriRen.WPF.UI
{
    public class ExistingServerBookmarks
    {
        /// <summary>
        /// Set only when a load or delete fails and never cleared, so it may still hold a message
        /// from an earlier call.
        /// </summary>
        public string ErrorMessage { get; set; }

        private Dictionary<string, ProgressDetails> _existing_progress = new Dictionary<string, VideoClipBuilder.Common.ProgressDetails>();
        private Dictionary<string, BookmarkDetails> _existing_bookmarks = new Dictionary<string, VideoClipBuilder.Common.BookmarkDetails>();

        private object _sync = new object();

        public delegate void BookmarkRetreivedFromSeverDelegate(object sender, BookmarkRetreivedFromServerEventArgs e);
        public event BookmarkRetreivedFromSeverDelegate BookmarkRetreivedFromSever;

        /// <summary>
        /// Count and Total give the fetch position and Message names the stage. The parameterless
        /// form leaves Message null.
        /// </summary>
        public class BookmarkRetreivedFromServerEventArgs : EventArgs
        {
            private int _count;
            private int _total;
            private string _message;

            public int Count { get { return (_count); } set { _count = value; } }
            public int Total { get { return (_total); } set { _total = value; } }
            public string Message { get { return (_message);} set { _message = value; } }

            public BookmarkRetreivedFromServerEventArgs() 
            {
                Count = 0;
                Total = 0;
            }

            public BookmarkRetreivedFromServerEventArgs(int count, int total, string message)
            {
                Count = count;
                Total = total;
                Message = message;
            }
        }

        /// <summary>
        /// The clear and the refill take the lock separately, so a reader between them sees an
        /// empty cache. If loading fails partway, items added before the failure stay cached.
        /// </summary>
        public bool Reload(DivisHighLevelAPI.ConnectionParameters.VideoClipServerInfo server_info)
        {
            lock (_sync)
            {
                _existing_bookmarks.Clear();
                _existing_progress.Clear();
            }

            return (_GetExistingItems(server_info));
        }

        /// <summary>
        /// The copy is keyed by each record's own ID, not by the key it was stored under, and it
        /// holds the same record objects.
        /// </summary>
        public Dictionary<string, ProgressDetails> GetProgresses()
        {
            Dictionary<string, ProgressDetails> local_copy = new Dictionary<string, ProgressDetails>();

            lock (_sync)
            {
                foreach (ProgressDetails progress in _existing_progress.Values)
                {
                    local_copy[progress.ID] = progress;
                }
            }

            return (local_copy);
        }

        public Dictionary<string, BookmarkDetails> GetBookmarks()
        {
            Dictionary<string, BookmarkDetails> local_copy = new Dictionary<string, BookmarkDetails>();
            
            lock (_sync)
            {
                foreach (BookmarkDetails bookmark in _existing_bookmarks.Values)
                {
                    local_copy[bookmark.ID] = bookmark;
                }
            }

            return (local_copy);
        }

        /// <summary>
        /// A null or empty ID returns false without touching the dictionary.
        /// </summary>
        public bool ContainsBookmark(string id)
        {
            bool result = false;
            
            lock (_sync)
            {
                if (string.IsNullOrEmpty(id) == false) result = _existing_bookmarks.ContainsKey(id);
            }

            return (result);
        }

        public bool ContainsProgress(string id)
        {
            bool result = false;
            
            lock (_sync)
            {
                if (string.IsNullOrEmpty(id) == false) result = _existing_progress.ContainsKey(id);
            }

            return (result);   
        }

        /// <summary>
        /// Returns null when the ID is null, empty or not cached.
        /// </summary>
        public BookmarkDetails GetBookmark(string id)
        {
            BookmarkDetails bm = null;

            if (ContainsBookmark(id) == true)
            {
                lock (_sync)
                {
                    bm = _existing_bookmarks[id];
                }
            }

            return (bm);
        }

        public ProgressDetails GetProgress(string id)
        {
            ProgressDetails pro = null;
            
            if (ContainsProgress(id) == true)
            {
                lock (_sync)
                {
                    pro = _existing_progress[id];
                }
            }

            return (pro);
        }

        /// <summary>
        /// Returns false with ErrorMessage set when the service is not connected or any call
        /// throws. Once the client is connected, it is closed whether or not loading succeeds.
        /// </summary>
        private bool _GetExistingItems(DivisHighLevelAPI.ConnectionParameters.VideoClipServerInfo server_info)
        {
            bool result = false;

            WCFClientHelper<IClipStatus> wcc = new WCFClientHelper<IClipStatus>();

            wcc.IPAddress = server_info.IPAddress;
            wcc.Port = server_info.Port;
            wcc.ServiceName = server_info.ServiceName;

            if (wcc.IsConnected() == true)
            {
                List<VideoClipBuilder.Common.ProgressDetails> progress_details = new List<VideoClipBuilder.Common.ProgressDetails>();
                
                try
                {
                    // First fetches every status record, then fetches each record's bookmark in a
                    // second pass. The first pass reports zero-based counts and the second
                    // one-based: with three keys the notifications read 0, 1, 2 of 3, then 1, 2, 3
                    // of 3.
                    string[] keys = wcc.TheService.GetStatusList();

                    for (int key_count=0; key_count < keys.Length; key_count++)
                    {
                       _DoRetreivalProgressNotification(key_count, keys.Length, "Indexes");
                       progress_details.Add(wcc.TheService.GetStatus(keys[key_count]));
                    }

                    int valid_count, totals;
                    valid_count = totals = 0;
                    
                    foreach (ProgressDetails progress in progress_details)
                    {
                        totals++;
                        // Completed records are counted only for the message; incomplete ones are
                        // still cached if they have a bookmark.
                        if (progress.Completed == true) { valid_count++; }
                        _DoRetreivalProgressNotification(totals, progress_details.Count, "Bookmarks, valid : " + valid_count.ToString());

                        BookmarkDetails bookmark_detail = wcc.TheService.GetBookmark(progress.ID);
                        // A progress record whose bookmark comes back null is left out of both
                        // dictionaries, so the two stay matched.
                        if (bookmark_detail != null)
                        {
                            if (bookmark_detail.ConnectionInformation == null) bookmark_detail.ConnectionInformation = new ConnectionParameters();
                            // Bookmarks without server details are stamped with the address this
                            // load used, so later calls can reach the same server.
                            if (bookmark_detail.ConnectionInformation.VideoClipServer == null)
                            {
                                bookmark_detail.ConnectionInformation.VideoClipServer = new ConnectionParameters.VideoClipServerInfo();
                                bookmark_detail.ConnectionInformation.VideoClipServer.IPAddress = wcc.IPAddress;
                                bookmark_detail.ConnectionInformation.VideoClipServer.Port = wcc.Port;
                                bookmark_detail.ConnectionInformation.VideoClipServer.ServiceName = wcc.ServiceName;
                            }
                            // These writes are under _sync, and Add throws on a duplicate ID,
                            // which aborts the rest of the load.
                            lock (_sync)
                            {
                                _existing_bookmarks.Add(bookmark_detail.ID, bookmark_detail);
                                _existing_progress.Add(progress.ID, progress);
                            }
                        }
                    }

                    result = true;
                }
                catch (Exception ex)
                {
                    ErrorMessage = ex.Message;
                    result = false; 
                }
                finally
                {
                    wcc.Close();
                }                  
            }
            else ErrorMessage = wcc.ErrorMessage;

            return (result);
        }

        /// <summary>
        /// Handlers run synchronously on the loading thread, between service calls.
        /// </summary>
        private void _DoRetreivalProgressNotification(int count, int total, string message)
        {
            if (BookmarkRetreivedFromSever != null)
            {
                BookmarkRetreivedFromSever(this, new BookmarkRetreivedFromServerEventArgs(count, total, message));
            }
        }

        /// <summary>
        /// The cached entries are removed before the server is contacted, so they are gone even if
        /// the connection or the remote delete fails. Unlike the load, this uses Connect rather
        /// than IsConnected.
        /// </summary>
        public void Delete(string id, DivisHighLevelAPI.ConnectionParameters.VideoClipServerInfo server_info)
        {
            if (ContainsProgress(id) == true) { lock (_sync) { _existing_progress.Remove(id); } }
            if (ContainsBookmark(id) == true) { lock (_sync) { _existing_bookmarks.Remove(id); } }

            WCFClientHelper<IClipStatus> wcc = new WCFClientHelper<IClipStatus>();

            wcc.IPAddress = server_info.IPAddress;
            wcc.Port = server_info.Port;
            wcc.ServiceName = server_info.ServiceName;
            
            if (wcc.Connect() == true)
            {
                try
                {
                    wcc.TheService.DeleteBookmark(id);
                }
                catch (Exception ex)
                {
                    ErrorMessage = ex.Message;
                }
                finally
                {
                    wcc.Close();
                }
            }
            else ErrorMessage = wcc.ErrorMessage;
        }
    }
}
