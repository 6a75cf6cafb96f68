/*
 * Sends HTTP requests to paths under one base address and turns the JSON text that comes back into
 * objects or numbers, for subclasses to build on. Both GetResponse overloads write any request
 * body in chunks of 4096 bytes and read the response in chunks of at most 4096 chars, raising an
 * init event and then per-chunk progress events for each direction. Between request chunks they
 * pump the Windows Forms message queue, so the public Canceled flag can stop the upload. HTTP
 * failures come back as plain exceptions carrying the response text and status. The Load and Post
 * helpers call the overload without a status code, serialize request objects with
 * DataContractJsonSerializer and parse the reply the same way.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;

namespace RestClient
{
    /// <summary>
    /// Wrapper class for consuming REST service
    /// </summary>
    public abstract class RestServiceClient
    {
        /// <summary>
        /// The Init events fire once before a transfer with Current 0 and Total set to the chunk
        /// count; the Changed events fire per chunk with the running count.
        /// </summary>
        public event EventHandler<CustomEventArgs> RequestProgressChanged;
        public event EventHandler<CustomEventArgs> RequestProgressInit;
        public event EventHandler<CustomEventArgs> ResponseProgressChanged;
        public event EventHandler<CustomEventArgs> ResponseProgressInit;
        /// <summary>
        /// Carries a chunk position and a chunk count, where one chunk is 4096 bytes on upload and
        /// up to 4096 chars on download.
        /// </summary>
        public class CustomEventArgs : EventArgs
        {
            private int current;
            private int total;

            public CustomEventArgs(int current, int total)
            {
                this.current = current;
                this.total = total;
            }

            public int Current
            {
                set { current = value; }
                get { return current; }
            }

            public int Total
            {
                set { total = value; }
                get { return total; }
            }


        }

        private string mBaseUri = string.Empty;
        /// <summary>
        /// Read before each request chunk is written; setting it to true from a handler stops
        /// further writes.
        /// </summary>
        public bool Canceled = false;

        public RestServiceClient(string strUri)
        {
            if (string.IsNullOrEmpty(strUri))
            {
                throw new Exception("Service URI is invalid.");
            }
            // The base gets a "{0}" placeholder so each call can drop its relative path in with
            // string.Format; for example "abc/" with "items" gives "abc/items".
            mBaseUri = strUri + "{0}";
        }

        /// <summary>
        /// Returns the stored base with its trailing "{0}" placeholder, not the exact string given
        /// to the constructor.
        /// </summary>
        public string GetBaseUri()
        {
            return mBaseUri;
        }

        /// <summary>
        /// Get Response
        /// </summary>
        /// <param name="strRelativeUri">REST API URI</param>
        /// <param name="method">REST API method</param>
        /// <param name="headers">REST API header parameters</param>
        /// <param name="body">REST API request body content</param>
        /// <returns></returns>
        protected string GetResponse(string strRelativeUri, out HttpStatusCode statusCode, int timeout = 6000, string method = "GET", Dictionary<string, string> headers = null, string body = null, string contentType = "application/json", byte[] postArray = null)
        {
            // The relative path is appended through the "{0}" placeholder added in the
            // constructor.
            HttpWebRequest request = WebRequest.Create(string.Format(mBaseUri, strRelativeUri)) as HttpWebRequest;

            request.Method = method;
            // Timeout is in milliseconds; the default of 6000 gives six seconds.
            request.Timeout = timeout;
            if (headers != null && headers.Any())
            {
                foreach (var pair in headers)
                {
                    // HttpWebRequest makes Headers.Add throw for headers that it exposes as
                    // properties, such as Content-Type, which is set through ContentType below.
                    request.Headers.Add(pair.Key, pair.Value);
                }
            }
            request.ContentType = contentType;
            int buffer = 4096;
            int contentlength = 0;
            int cstart = 0;
            byte[] data;
            // A non-empty body takes precedence over postArray, so the two are never
            // sent together.
            if (!string.IsNullOrEmpty(body))
                data = Encoding.UTF8.GetBytes(body);
            else
                data = postArray;

            // With no bytes to send, nothing is written and the request goes out with no body, as
            // a plain GET does.
            if (data != null && data.Length != 0)
            {
                request.ContentLength = data.Length;
                // With buffering off and ContentLength fixed, the bytes are streamed as they are
                // written, and the total written has to match ContentLength.
                request.AllowWriteStreamBuffering = false;
                request.Timeout = timeout;
                request.KeepAlive = false;
                Stream writer = request.GetRequestStream();
                contentlength = data.Length > buffer ? buffer : data.Length;
                EventHandler<CustomEventArgs> progressChanged = RequestProgressChanged;
                EventHandler<CustomEventArgs> progressInit = RequestProgressInit;
                // Chunk count is rounded up; a 10000-byte body gives 10000 / 4096 = 2.44, so total
                // is 3.
                double ceilingDouble = ((double)data.Length / buffer);
                ceilingDouble = Math.Ceiling(ceilingDouble);
                int total = Convert.ToInt32(ceilingDouble);
                int counter = 0;
                if (progressInit != null)
                {
                    progressInit(this, new CustomEventArgs(counter, total));
                    // Canceled is reset only when RequestProgressInit has subscribers; otherwise a
                    // true value left from an earlier call stops the loop before any chunk is
                    // written.
                    this.Canceled = false;
                }
                // Tracing 10000 bytes: the writes are 4096 at 0, 4096 at 4096 and 1808 at 8192;
                // cstart then reaches 12288, contentlength becomes -2288 and the loop ends.
                while (contentlength > 0 && !this.Canceled)
                {
                    counter++;
                    if (progressChanged != null && counter <= total)
                        progressChanged(this, new CustomEventArgs(counter, total));
                    // Lets queued Windows Forms messages run between chunks, so handlers,
                    // including any that set Canceled, get a chance to run during the upload.
                    Application.DoEvents();
                    writer.Write(data, cstart, contentlength);
                    // Advancing by the full buffer is correct because every write except the last
                    // is exactly 4096 bytes.
                    cstart += buffer;
                    contentlength = data.Length - cstart > buffer ? buffer : data.Length - cstart;
                    System.Diagnostics.Debug.Print(cstart.ToString());
                }
                writer.Close();
            }

            WebResponse response = null;
            try
            {
                response = request.GetResponse();
            }
            catch (WebException wex)
            {
                // A WebException without an HTTP response means no status line arrived, as with a
                // timeout or a name lookup failure.
                HttpWebResponse resp = wex.Response as HttpWebResponse;
                if (resp == null)
                {
                    // SeeOther stands for "no HTTP response" here, both in the out value and in
                    // the exception text.
                    statusCode = HttpStatusCode.SeeOther;
                    throw new Exception(string.Format("Failed to access service - {0}", HttpStatusCode.SeeOther));
                }
                else
                {
                    // For an HTTP error the server's body is read and thrown as the message in the
                    // form "body-status".
                    statusCode = resp.StatusCode;
                    using (StreamReader reader = new StreamReader(resp.GetResponseStream()))
                    {
                        string strResponseMessage = reader.ReadToEnd();
                        throw new Exception(string.Format("{0}-{1}", strResponseMessage, resp.StatusCode));
                    }
                }
            }
            // The status is taken from the successful response before its body is read.
            statusCode = response == null ? HttpStatusCode.NotFound : ((HttpWebResponse)response).StatusCode;
            EventHandler<CustomEventArgs> _progressChanged = ResponseProgressChanged;
            EventHandler<CustomEventArgs> _progressInit = ResponseProgressInit;
            Stream webStream = response.GetResponseStream();
            long webContentLength = response.ContentLength;
            // A missing length is reported as -1, which gives Math.Ceiling(-1/4096.0) = 0, so
            // webTotal is 0 in that case.
            double ceilingDoubled = (Convert.ToDouble(webContentLength) / buffer);
            ceilingDoubled = Math.Ceiling(ceilingDoubled);
            int webTotal = Convert.ToInt32(ceilingDoubled);
            cstart = 0;
            int webCounter = 0;
            if (_progressInit != null)
                _progressInit(this, new CustomEventArgs(webCounter, webTotal));

            StringBuilder sb = new StringBuilder();
            using (StreamReader reader = new StreamReader(webStream))
            {
                // A length of 0 or more is read in chunks with progress events; -1 means no
                // Content-Length, handled by the else branch.
                if (webContentLength > -1)
                {
                    // The first chunk is the whole length when it is 4096 or less; a length of 0
                    // gives an empty array, so the first Read returns 0 and an empty string is
                    // returned.
                    contentlength = Convert.ToInt32(((webContentLength - cstart) > buffer ? buffer : (webContentLength - cstart)));
                    char[] chArr = new char[contentlength];
                    int read;
                    // Only the chars read are appended, and the offset advances by them; the loop
                    // ends when the stream is done or the length is reached.
                    while ((read = reader.Read(chArr, 0, contentlength)) > 0)
                    {
                        webCounter++;
                        sb.Append(chArr, 0, read);
                        cstart += read;
                        contentlength = Convert.ToInt32(((webContentLength - cstart) > buffer ? buffer : (webContentLength - cstart)));
                        // The loop stops before raising the event for the final chunk; for 5000
                        // chars webTotal is 2, and ResponseProgressChanged fires once, with
                        // Current 1, after the first 4096.
                        if (contentlength <= 0) break;
                        chArr = new char[contentlength];
                        if (_progressChanged != null)
                            _progressChanged(this, new CustomEventArgs(webCounter, webTotal));
                    }
                    return sb.ToString();
                }
                else
                    return reader.ReadToEnd();
            }
        }
        /// <summary>
        /// Works like the overload above but reports no status code, and sets a 6000 ms timeout
        /// only when a body is sent; otherwise the HttpWebRequest default timeout applies.
        /// </summary>
        protected string GetResponse(string strRelativeUri, string method = "GET", Dictionary<string, string> headers = null, string body = null, string contentType = "application/json", byte[] postArray = null)
        {
            HttpWebRequest request = WebRequest.Create(string.Format(mBaseUri, strRelativeUri)) as HttpWebRequest;

            request.Method = method;
            if (headers != null && headers.Any())
            {
                foreach (var pair in headers)
                {
                    request.Headers.Add(pair.Key, pair.Value);
                }
            }
            request.ContentType = contentType;
            int buffer = 4096;
            int contentlength = 0;
            int cstart = 0;
            byte[] data;
            if (!string.IsNullOrEmpty(body))
                data = Encoding.UTF8.GetBytes(body);
            else
                data = postArray;

            if (data != null && data.Length != 0)
            {
                request.ContentLength = data.Length;
                request.AllowWriteStreamBuffering = false;
                // Fixed timeout of 6000 ms, applied only on this body-sending path.
                request.Timeout = 6000;
                request.KeepAlive = false;
                Stream writer = request.GetRequestStream();
                contentlength = data.Length > buffer ? buffer : data.Length;
                EventHandler<CustomEventArgs> progressChanged = RequestProgressChanged;
                EventHandler<CustomEventArgs> progressInit = RequestProgressInit;
                double ceilingDouble = ((double)data.Length / buffer);
                ceilingDouble = Math.Ceiling(ceilingDouble);
                int total = Convert.ToInt32(ceilingDouble);
                int counter = 0;
                if (progressInit != null)
                {
                    progressInit(this, new CustomEventArgs(counter, total));
                    this.Canceled = false;
                }
                while (contentlength > 0 && !this.Canceled)
                {
                    counter++;
                    if (progressChanged != null && counter <= total)
                        progressChanged(this, new CustomEventArgs(counter, total));
                    Application.DoEvents();
                    writer.Write(data, cstart, contentlength);
                    cstart += buffer;
                    contentlength = data.Length - cstart > buffer ? buffer : data.Length - cstart;
                    System.Diagnostics.Debug.Print(cstart.ToString());
                }
                writer.Close();
            }

            WebResponse response = null;
            try
            {
                response = request.GetResponse();
            }
            catch (WebException wex)
            {
                // Same error handling as the first overload, only without the out status.
                HttpWebResponse resp = wex.Response as HttpWebResponse;
                if (resp == null)
                {
                    throw new Exception(string.Format("Failed to access service - {0}", HttpStatusCode.SeeOther));
                }
                else
                {
                    using (StreamReader reader = new StreamReader(resp.GetResponseStream()))
                    {
                        string strResponseMessage = reader.ReadToEnd();
                        throw new Exception(string.Format("{0}-{1}", strResponseMessage, resp.StatusCode));
                    }
                }
            }
            EventHandler<CustomEventArgs> _progressChanged = ResponseProgressChanged;
            EventHandler<CustomEventArgs> _progressInit = ResponseProgressInit;
            Stream webStream = response.GetResponseStream();
            long webContentLength = response.ContentLength;
            double ceilingDoubled = (Convert.ToDouble(webContentLength) / buffer);
            ceilingDoubled = Math.Ceiling(ceilingDoubled);
            int webTotal = Convert.ToInt32(ceilingDoubled);
            cstart = 0;
            int webCounter = 0;
            if (_progressInit != null)
                _progressInit(this, new CustomEventArgs(webCounter, webTotal));

            StringBuilder sb = new StringBuilder();
            using (StreamReader reader = new StreamReader(webStream))
            {
                if (webContentLength > -1)
                {
                    // The offset advances by the chars read; the loop ends when the stream is done
                    // or the length is reached.
                    contentlength = Convert.ToInt32((webContentLength < cstart) ? webContentLength : (webContentLength - cstart) > buffer ? buffer : (webContentLength - cstart));
                    // A zero Content-Length gives no chunk to read, so whatever the stream holds
                    // is returned through ReadToEnd.
                    if (contentlength <= 0) return reader.ReadToEnd();
                    char[] chArr = new char[contentlength];
                    int read;
                    while ((read = reader.Read(chArr, 0, contentlength)) > 0)
                    {
                        webCounter++;
                        sb.Append(chArr, 0, read);
                        cstart += read;
                        contentlength = Convert.ToInt32((webContentLength < cstart) ? webContentLength : (webContentLength - cstart) > buffer ? buffer : (webContentLength - cstart));
                        if (contentlength <= 0) break;
                        chArr = new char[contentlength];
                        if (_progressChanged != null)
                            _progressChanged(this, new CustomEventArgs(webCounter, webTotal));
                    }
                    return sb.ToString();
                }
                else
                    return reader.ReadToEnd();
            }
        }
        /// <summary>
        /// Request Stream call back
        /// </summary>
        /// <param name="asynchronousResult"></param>
        private static void GetRequestStreamCallback(IAsyncResult asynchronousResult)
        {
            HttpWebRequest request = (HttpWebRequest)asynchronousResult.AsyncState;

            // End the operation.
            Stream postStream = request.EndGetRequestStream(asynchronousResult);

            // Convert the string into an array of bytes.
            Console.WriteLine("Please enter the input data to be posted:");
            string postData = Console.ReadLine();
            byte[] byteArray = Encoding.UTF8.GetBytes(postData);

            // Write to the request stream.
            postStream.Write(byteArray, 0, byteArray.Length);

            // Close the Stream object.
            postStream.Close();

            // Start the asynchronous operation to get the response.
            request.BeginGetResponse(new AsyncCallback(GetResponseCallback), request);

        }

        /// <summary>
        /// GetResponseCallback
        /// </summary>
        /// <param name="asynchronousResult"></param>
        private static void GetResponseCallback(IAsyncResult asynchronousResult)
        {
            HttpWebRequest request = (HttpWebRequest)asynchronousResult.AsyncState;

            HttpWebResponse response = (HttpWebResponse)request.EndGetResponse(asynchronousResult);

            // Get the stream containing content returned by the server.
            Stream dataStream = response.GetResponseStream();

            // Open the stream using a StreamReader for easy access.
            StreamReader reader = new StreamReader(dataStream);

            // Read the content.
            string responseFromServer = reader.ReadToEnd();

            // Display the content.
            Console.WriteLine(responseFromServer);

            // Clean up the streams.
            dataStream.Close();
            reader.Close();
            response.Close();
        }

        /// <summary>
        /// Parse response JSON to object.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="strJSON"></param>
        /// <returns></returns>
        protected T GetObjectFromJSON<T>(string strJSON)
            where T : class
        {
            // The text is read back as UTF-8, and the as-cast returns null instead of throwing
            // when the result is not a T.
            MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(strJSON));
            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(T));
            return ser.ReadObject(stream) as T;
        }

        /// <summary>
        /// Parse object to JSON string.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static string GetJSONFromObject(object obj)
        {
            // The serializer is built from the runtime type of obj, so a derived object is written
            // with its own members; a null obj throws at GetType.
            var serializer = new DataContractJsonSerializer(obj.GetType());
            using (var memStm = new MemoryStream())
            {
                serializer.WriteObject(memStm, obj);

                // DataContractJsonSerializer writes UTF-8 by default, so the bytes are decoded the
                // same way.
                var jsonDocument = Encoding.UTF8.GetString(memStm.ToArray());

                return jsonDocument;
            }
        }

        /// <summary>
        /// AcceptAllCertifications
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="certification"></param>
        /// <param name="chain"></param>
        /// <param name="sslPolicyErrors"></param>
        /// <returns></returns>
        public bool AcceptAllCertifications(object sender, X509Certificate certification, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            // Matches the RemoteCertificateValidationCallback signature and returns true only when
            // the certificate check found no SSL policy errors.
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }

        /// <summary>
        /// Parse response to number
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="strJSON"></param>
        /// <returns></returns>
        protected T GetNumberFromJSON<T>(string strJSON)
        {
            MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(strJSON));
            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(T));
            // A direct cast is used because T may be a value type; a result of another type throws
            // InvalidCastException.
            return (T)ser.ReadObject(stream);
        }

        /// <summary>
        /// Load single object from service.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="strRelativeUri"></param>
        /// <returns></returns>
        protected T LoadObject<T>(string strRelativeUri) where T : class
        {
            // Resolves to the GetResponse overload without an out status, so this sends a GET with
            // an application/json content type and no body.
            return GetObjectFromJSON<T>(GetResponse(strRelativeUri));
        }

        /// <summary>
        /// Load number from service.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="strRelativeUri"></param>
        /// <returns></returns>
        protected T LoadNumber<T>(string strRelativeUri)
        {
            return GetNumberFromJSON<T>(GetResponse(strRelativeUri));
        }

        /// <summary>
        /// Send object to service by POST method and return the result.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="strRelativeUri"></param>
        /// <param name="putObj"></param>
        /// <returns></returns>
        protected T PostAndReturnObject<T>(string strRelativeUri, object putObj) where T : class
        {
            // The object becomes the JSON body, which the GetResponse overload then sends in
            // 4096-byte chunks with request progress events.
            string strResponse = GetResponse(strRelativeUri, "POST", null, GetJSONFromObject(putObj));
            return GetObjectFromJSON<T>(strResponse);
        }

        /// <summary>
        /// Send object to service by POST method and return the result.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="sUri"></param>
        /// <param name="post"></param>
        /// <returns></returns>
        protected T PostAndReturnNumber<T>(string sUri, object post)
        {
            // Same as PostAndReturnObject, but the reply is parsed with a direct cast so that
            // value types such as int or long can be returned.
            string strResponse = GetResponse(sUri, "POST", null, GetJSONFromObject(post));
            return GetNumberFromJSON<T>(strResponse);
        }
    }
}
