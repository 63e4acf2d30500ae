/*
 * Checks whether the network is reachable in two ways. isConnectionAvailable first checks that
 * some network interface is up, then pings a short list of hosts. ConnectionAvailable requests one
 * URL and looks at the HTTP status. Both methods are static, keep no state and block the calling
 * thread until they finish.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;

namespace PelveLor
{
    class HTTPConnectionCheck
    {
        public static Boolean isConnectionAvailable()
        {
            Boolean connectionAvailable = false;
            // With no interface up, no ping is tried and the result is false at once.
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                return connectionAvailable;
            }
            else 
            {
                // Hosts are tried in order, and the first successful reply ends the loop, so a
                // later host is pinged only when every earlier one failed or threw.
                string[] hostString = { "www.google.com", "www.yahoo.com" };
                using (Ping ping = new Ping())
                {
                    foreach (String host in hostString)
                    {
                        try
                        {
                            // Each ping waits at most 300 milliseconds; a timeout gives a
                            // non-success status and a thrown exception is swallowed, and either
                            // way the loop moves on to the next host.
                            PingReply reply = ping.Send(host, 300);
                            if (reply.Status == IPStatus.Success)
                            {
                                connectionAvailable = true;
                                break;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            return connectionAvailable;
        }
      
        /// <summary>
        /// Returns true only for status 200; any other status that comes back as a response gives
        /// false.
        /// </summary>
        public static bool ConnectionAvailable(string strServer)
         {
               try
                {
                    
                    //Creating the HttpWebRequest
                    HttpWebRequest request = WebRequest.Create(strServer) as HttpWebRequest;
                    //Getting the Web Response.
                    HttpWebResponse response = request.GetResponse() as HttpWebResponse;
                    //Returns TRUE if the Status code == 200
                    if (HttpStatusCode.OK == response.StatusCode)
                    {
                        response.Close();
                        return true;
                    }
                    else{
                        response.Close();
                        return false;
                    }
                }
                //Any exception will returns false.
                catch (WebException webException)
                {
                    // A status other than 200 throws with the response attached; closing it
                    // releases the connection.
                    if (webException.Response != null)
                    {
                        webException.Response.Close();
                    }
                    return false;
                }
         }
    }
}
