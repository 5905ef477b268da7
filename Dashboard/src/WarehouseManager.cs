/*
 * Queues packets and uploads them to a warehouse server from a thread started in the constructor.
 * Any thread may call SendPacket to add a packet. About every ten seconds the worker sends queued
 * packets oldest first, one HTTP POST each, stopping at the first failure. A failed packet stays
 * at the head of the queue and is retried in the next round. Each request carries an MD5 digest of
 * the packet hex joined to the auth code. StopThreadedSubmit clears the flag the loop polls, and
 * the read-only properties expose queue length, upload count and a status word.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Text;
using System.Security.Cryptography;
using System.Threading;

namespace Dashboard
{
    public class WarehouseManager
    {
        /// <summary>
        /// Result of the latest upload attempt, shown through SubmitOK.
        /// </summary>
        private bool submitok;
        /// <summary>
        /// Stays false until the first upload attempt, so SubmitOK reports "Ready" before then.
        /// </summary>
        private bool submitattempted;
        private int totalsubmitcount;
        private Thread warehousethread;
        /// <summary>
        /// The synchronized wrapper makes each single Add, RemoveAt or Count call thread-safe
        /// between SendPacket and the worker.
        /// </summary>
        private ArrayList packetstore = ArrayList.Synchronized(new ArrayList());
        private bool submitrunning;
        private DashboardViewModel parentdashboard;

        public WarehouseManager(DashboardViewModel parent)
        {
            try
            {
                parentdashboard = parent;
                submitrunning = true;
                // The thread is a foreground thread by default, so the process keeps running until
                // StopThreadedSubmit lets the loop end.
                warehousethread = new Thread(new ThreadStart(ThreadedSubmit));
                warehousethread.Start();
            }
            catch (Exception)
            {
            }
        }

        private void ThreadedSubmit()
        {
            while (submitrunning)
            {
                // Wait 10 seconds
                for (int i=0; i<20 && submitrunning; i++)
                {
                    // 20 sleeps of 500 ms make the ten seconds. The flag is checked between
                    // sleeps, so a stop during the wait takes effect within half a second.
                    Thread.Sleep(500);
                }

                // Check for packets to send
                int packetcount = packetstore.Count;

                // While streaming is off or settings are incomplete, packets keep piling up in the
                // queue and are never dropped.
                if ( Properties.Settings.Default.WarehouseStreamData && (SettingsValid == true) && (packetcount > 0))
                {
                    int wait = 0;

                    // Example with 3 queued: wait=0 sends #1 (ok, removed), ++wait=1<3 sends #2
                    // (fails), loop ends and #2 stays first.
                    do
                    {
                        submitok = SubmitPacket((Packet)packetstore[0]);
                        submitattempted = true;

                        if (submitok == true)
                        {
                            packetstore.RemoveAt(0);
                            totalsubmitcount++;

                            if (parentdashboard != null)
                            {
                                parentdashboard.NotifyPropertyChanged("UploadsText");
                            }
                        }

                    } while ((++wait < packetcount) && (submitok == true));
                }

                if (parentdashboard != null)
                {
                    // Notifies every round, even with nothing sent, so the status text follows
                    // setting changes.
                    parentdashboard.NotifyPropertyChanged("UploadsText");
                }
            }
        }

        public int SubmitWaitingCount
        {
            get
            {
                return packetstore.Count;
            }
        }

        public int TotalSubmitCount
        {
            get
            {
                return totalsubmitcount;
            }
        }

        public string SubmitOK
        {
            get
            {
                // Checked in this order; "Not running" can only appear after a failed attempt.
                if (!Properties.Settings.Default.WarehouseStreamData)
                    return "Disabled";

                if (SettingsValid == false)
                    return "Bad settings";

                if (submitattempted == false)
                    return "Ready";

                if (submitok)
                    return "OK";

                if (!submitrunning)
                    return "Not running";

                return "Error";
            }
        }

        public void StopThreadedSubmit()
        {
            submitrunning = false;
        }

        public void SendPacket(Packet packet)
        {
            packetstore.Add(packet);
        }

        public bool SubmitPacket(Packet packet)
        {
            string hexstring = packet.AsHex;
            string AuthCode = Dashboard.Properties.Settings.Default.WarehouseAuthCode.Trim();

            byte[] digest = CalculateDigest(hexstring,AuthCode);
            StringBuilder hexDigest = new StringBuilder();

            for (int i = 0; i < digest.Length; i++)
            {
                hexDigest.Append(digest[i].ToString("x2"));
            }

            // The digest is 16 MD5 bytes as 32 lowercase hex characters, e.g. byte 0x0A gives
            // "0a".
            String ServerURL = Dashboard.Properties.Settings.Default.JY1WarehouseUrl.Trim() + "/api/data/hex/" + Dashboard.Properties.Settings.Default.WarehouseSiteId.Trim() + "/?digest=" + hexDigest.ToString();
            String RequestData = "data=" + hexstring;

            try
            {
                HttpWebRequest wr = (HttpWebRequest)WebRequest.Create(ServerURL);
                wr.Method = "POST";

                UTF8Encoding encoding = new UTF8Encoding();
                // ContentLength must match the bytes written below, or the request fails.
                wr.ContentLength = encoding.GetByteCount(RequestData);
                wr.ContentType = "application/x-www-form-urlencoded";

                using (Stream requestStream = wr.GetRequestStream())
                {
                    requestStream.Write(encoding.GetBytes(RequestData), 0, encoding.GetByteCount(RequestData));
                }

                // GetResponse throws on 4xx and 5xx replies, which the catch turns into false.
                // Only a 200 counts as success; other 2xx codes also give false. No Timeout is
                // set, so HttpWebRequest's default of 100 seconds applies.
                using (HttpWebResponse response = (HttpWebResponse)wr.GetResponse())
                {
                    return (response.StatusCode.Equals(HttpStatusCode.OK));
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Asks the server named in the settings (JY1WarehouseUrl + "/api/revision/") for the
        /// newest program revision. Returns it trimmed, or null when the server cannot be asked
        /// or gives no revision.
        /// </summary>
        public string GetNewestRevision()
        {
            try
            {
                String ServerURL = Dashboard.Properties.Settings.Default.JY1WarehouseUrl.Trim() + "/api/revision/";

                HttpWebRequest wr = (HttpWebRequest)WebRequest.Create(ServerURL);
                wr.Method = "GET";
                wr.Timeout = 10000;

                using (HttpWebResponse response = (HttpWebResponse)wr.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    string revision = reader.ReadToEnd().Trim();
                    return (revision.Length > 0) ? revision : null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        private byte[] CalculateDigest(String HexString, String AuthCode)
        {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            // The ASCII bytes of the hex, a colon and the trimmed auth code are hashed together.
            return md5.ComputeHash(Encoding.ASCII.GetBytes(HexString + ":" + AuthCode));
        }

        public bool SettingsValid
        {
            get
            {
                // True only when all three settings are non-empty; whitespace-only values still
                // count as set.
                return (String.IsNullOrEmpty(Dashboard.Properties.Settings.Default.WarehouseAuthCode)
                        || String.IsNullOrEmpty(Dashboard.Properties.Settings.Default.WarehouseSiteId)
                        || String.IsNullOrEmpty(Dashboard.Properties.Settings.Default.JY1WarehouseUrl)) == false;
            }
        }
    }
}
