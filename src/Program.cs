/*
 * Reads an audio file picked by command-line arguments from a per-radio folder, uploads its raw
 * bytes by HTTP POST to an ingest endpoint and prints the trimmed response. The fifth argument
 * picks the target: PROD and PRODDEBUG post to port 8003 on the given IP, and any other value
 * posts to a fixed host. DEV and PRODDEBUG also print numbered progress lines and wait for a key
 * before exiting. Errors are caught and printed between separator lines.
 */
using System;
using System.IO;
using System.Net;

namespace TELNETRA
{
    class Program
    {
        static void Main(string[] args)
        {
            string ip = "";
            string id = "";
            string type = "";
            string name = "";
            // Set to empty here so the finally block can read env even when the argument-count
            // check throws before assignment; in that case no pause happens.
            string env = "";
            try
            {
                if (args.Length != 5) throw new Exception("Il manque un ou plusieurs paramètres. (IP, ID Radio, Type, Nom du fichier, environnement)");

                ip = args[0];
                id = args[1];
                type = args[2];
                name = args[3];
                env = args[4];

                if (env == "DEV" || env == "PRODDEBUG") Console.WriteLine(string.Format(@"1) Recherche du fichier C:\Audio Research\Open Radio\VELVAZO_TELVOVIA\{0}\{1}", id, name));

                byte[] bytes = File.ReadAllBytes(string.Format(@"C:\Audio Research\Open Radio\VELVAZO_TELVOVIA\{0}\{1}", id, name));

                if (env == "DEV" || env == "PRODDEBUG") Console.WriteLine("2) Récupération du fichier : " + bytes.Length + " bytes");

                string url = "";

                // Only name is escaped; id and type go into the query string unchanged.
                if (env == "PROD" || env == "PRODDEBUG")
                    url = "http://" + ip + ":8003/local-ingest/live.jsp?radio=" + id + "&type=" + type + "&name=" + Uri.EscapeDataString(name);
                else
                    url = "http://wr-ingest.ingest-service.example/wr-ingest/franchised.jsp?radio=" + id + "&type=" + type + "&name=" + Uri.EscapeDataString(name);


                if (env == "DEV" || env == "PRODDEBUG") Console.WriteLine("3) Envoie vers " + url);

                string result = HttpPost(url, bytes);


                if (env == "DEV" || env == "PRODDEBUG") Console.WriteLine("4) OK");
                Console.WriteLine(result);
            }
            catch (Exception ex)
            {
                Console.WriteLine("=============================");
                Console.WriteLine("ERROR : " + ex.Message);
                Console.WriteLine("=============================");
            }
            finally
            {
                // In debug modes this keeps the console open after success or error until a key is
                // read.
                if (env == "DEV" || env == "PRODDEBUG") Console.Read();
            }
        }

        private static string HttpPost(string URI, byte[] bytes)
        {
            WebRequest req = WebRequest.Create(URI);
            req.Method = "POST";
            // ContentLength has to be set before GetRequestStream, because the body length is
            // fixed once writing starts.
            req.ContentLength = bytes.Length;


            Stream os = req.GetRequestStream();
            os.Write(bytes, 0, bytes.Length);
            // The request stream is closed before GetResponse so the uploaded body is complete.
            os.Close();

            using WebResponse resp = req.GetResponse();

            if (resp == null) return null;

            using StreamReader sr = new StreamReader(resp.GetResponseStream());
            return sr.ReadToEnd().Trim();
        }
    }
}
