/*
 * Pairs a thread that sends a command with the thread that delivers its reply. The sender gets a
 * CaliLock and a new command ID from CaliLockManagement, calls StartLock, then blocks in WaitOne
 * until CaliCmdThread_UnLock is called with that ID or the timeout passes. The replier stores its
 * result with ReplyManagement.UpdateReply, and the sender reads and removes it with GetReply,
 * passing WaitOne's timeout flag. CaliLock objects are pooled and reused once a wait ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace DorveMex.BLL
{
    public class CaliLock
    {
        /// <summary>
        /// Starts signaled, so StartLock must run before WaitOne or the wait returns at once.
        /// </summary>
        private ManualResetEvent _manualEvent = new ManualResetEvent(true);
        private bool _bFree = false;
        public bool IsFree
        { get { return _bFree; } set { _bFree = value; } }
        public void StartLock()
        {
            _bFree = false;
            _manualEvent.Reset();
        }
        public bool WaitOne(int millisecondsTimeout = 3000)
        {
            // Inverts the WaitHandle result: true means the timeout elapsed without ReleaseLock.
            bool bTimeout = !_manualEvent.WaitOne(millisecondsTimeout);
            // Marks the lock reusable whether the wait was signaled or timed out.
            _bFree = true;
            return bTimeout;
        }
        public void ReleaseLock()
        {
            _manualEvent.Set();
        }
    }
    public class CaliLockManagement
    {
        /// <summary>
        /// Incremented under the lock before use, so IDs start at 1.
        /// </summary>
        int _cmdID = 0;
        List<CaliLock> _listCaliLock = new List<CaliLock>();
        Dictionary<int, CaliLock> _dicCaliLock = new Dictionary<int, CaliLock>();

        public CaliLock GetCaliLock(out int cmdID)
        {
            CaliLock caliLock = null;
            lock (this)
            {
                _cmdID++;
                cmdID = _cmdID;
                // Lazy query; when free locks exist, the first one in insertion order is taken.
                var listCaliLock = _listCaliLock.Where(f => f.IsFree);
                if (listCaliLock.Count() < 1)
                {
                    caliLock = new CaliLock();
                    _listCaliLock.Add(caliLock);
                }
                else
                {
                    caliLock = listCaliLock.ToList()[0];
                }
                caliLock.IsFree = false;

                // The ID stays mapped to this lock until dicCaliLock_RemoveCmdID removes it.
                _dicCaliLock[cmdID] = caliLock;
            }
            return caliLock;
        }

        public void CaliCmdThread_UnLock(int cmdID)
        {
            lock (this)
            {
                if (_dicCaliLock.ContainsKey(cmdID))
                {
                    // Unknown IDs are ignored.
                    _dicCaliLock[cmdID].ReleaseLock();
                }
            }
        }
        public void dicCaliLock_RemoveCmdID(int cmdID)
        {
            lock (this)
            {
                if (_dicCaliLock.ContainsKey(cmdID))
                {
                    _dicCaliLock.Remove(cmdID);
                }
            }
        }

    }

    public class ReplyManagement
    {
        public class ReplyMessage
        {
            public Common.Cail.CailEnum.Reply reply { get; set; }
            public Common.Cail.CailMessage cailMessage { get; set; } = new Common.Cail.CailMessage();
        }
        Dictionary<int, ReplyMessage> _dicReply = new Dictionary<int, ReplyMessage>();

        public void UpdateReply(int cmdID, Common.Cail.CailEnum.Reply reply, Common.Cail.CailMessage cailMessage)
        {
            lock (this)
            {
                if (!_dicReply.ContainsKey(cmdID))
                {
                    _dicReply[cmdID] = new ReplyMessage();
                }
                _dicReply[cmdID].reply = reply;
                _dicReply[cmdID].cailMessage = cailMessage;
            }
        }

        /// <summary>
        /// On timeout the stored reply becomes Timeout, but any message from UpdateReply is kept.
        /// Without an entry and without timeout, it returns reply 0 and a null message. The entry
        /// is removed, so a second call for the same ID gets those defaults.
        /// </summary>
        public ReplyMessage GetReply(int cmdID, bool bTimeout)
        {
            ReplyMessage replyMessage = new ReplyMessage();
            lock (this)
            {
                Common.Cail.CailEnum.Reply reply = 0;
                Common.Cail.CailMessage cailMessage = null;
                if (bTimeout)
                {
                    if (!_dicReply.ContainsKey(cmdID))
                    {
                        _dicReply[cmdID] = new ReplyMessage();
                    }
                    _dicReply[cmdID].reply = Common.Cail.CailEnum.Reply.Timeout;
                }
                if (_dicReply.ContainsKey(cmdID))
                {
                    reply = _dicReply[cmdID].reply;
                    cailMessage = _dicReply[cmdID].cailMessage;
                }
                if (_dicReply.ContainsKey(cmdID))
                {
                    _dicReply.Remove(cmdID);
                }
                replyMessage.reply = reply;
                replyMessage.cailMessage = cailMessage;
            }
            return replyMessage;
        }

    }



}
