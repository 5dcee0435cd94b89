/*
 * Hands out unique IDs of the form "Socket" plus a millisecond timestamp and keeps them in a
 * shared list until RemoveID releases them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SocketServer
{
    class SocketUserID
    {
        private SocketUserID()
        {

        }
        private static readonly SocketUserID instance = new SocketUserID();
        private static ArrayList _userIDs = new ArrayList();
        public static SocketUserID GetInstance()
        {
            return instance;
        }
        /// <summary>
        /// While holding the lock, it regenerates the ID until the list does not contain it, so a
        /// second call in the same millisecond spins until the clock moves on. Any exception yields
        /// an empty string.
        /// </summary>
        public static string GetNewID()
        {
            string newID = string.Empty;
            try
            {
                lock(_userIDs)
                {
                    do
                    {
                        newID = "Socket" + DateTime.Now.ToString(@"yyyyMMddHHmmssfff");
                    } while (_userIDs.Contains(newID));

                    _userIDs.Add(newID);
                }
            }
            catch
            {
                newID = string.Empty;
            }
            return newID;
        }
        public static void RemoveID(string userID)
        {
            try
            {
                lock (_userIDs)
                {
                    _userIDs.Remove(userID);
                }
            }
            catch
            {
            }
        }
    }
}
