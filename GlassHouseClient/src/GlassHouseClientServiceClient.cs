/*
 * Wraps a model-hosting web API for a desktop client. It covers login, listing projects,
 * disciplines, models, views and journal entries, uploading and updating model files, tagging
 * journal entries, and downloading creation-task CSVs and shared-parameter files. Most calls build
 * a relative path, add an access-token header through GetHeaderDict, send it with the inherited
 * GetResponse against the base URI set in the constructor, and parse the JSON reply with
 * GetObjectFromJSON. Model uploads go one of two ways. The first is a direct multipart POST or
 * PUT. The second is the S3 chain: QueryPresignedRequestInfo, then UploadFile2S3 (which calls
 * UploadFileSync), then CreateModel_Glasshouse or UpdateModel_Glasshouse, which sends the returned
 * S3 key. The creation-task, journal and S3 methods instead use WebClient or WebRequest with
 * absolute URLs.
 */
using GlassHouseClient.Token;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

using RestClient;

namespace GlassHouseClient
{
    /// <summary>
    /// The only mutable state across calls is creationTasks and error_msg. Concurrent calls on one
    /// instance therefore overwrite each other's values in those fields.
    /// </summary>
    public class GlassHouseClientServiceClient : RestServiceClient
    {
        /// <summary>
        /// Set once by the constructor. The private setter keeps it fixed for the life of the
        /// client, matching the base URI that was derived from it.
        /// </summary>
        public ServiceParam Param { get; private set; }

        /// <summary>
        /// Cleared and refilled by getCreationTasks. The download methods take a CreationTask
        /// argument instead of reading this list, so callers pick an entry from it themselves.
        /// </summary>
        public List<CreationTask> creationTasks;

        /// <summary>
        /// Model_Containers is used as a URL path segment. Model_Container is the form-field
        /// prefix, so a field of type name is sent as model_container[name].
        /// </summary>
        public const string Model_Containers = "model_containers";
        public const string Model_Container = "model_container";

        public const string ContentType_Json = "application/Json";
        public const string ContentType_Xml = "text/xml";
        public const string ContentType_Form = "application/x-www-form-urlencoded";
        /// <summary>
        /// GetContentType_Multipart replaces {0} with the boundary. That same boundary must also
        /// delimit the body parts, or the server cannot split the form.
        /// </summary>
        public const string ContentType_Multipart_Pattern = "multipart/form-data; boundary={0}";

        /// <summary>
        /// Written only by downloadSharedParametersFile when it fails, and never reset on success.
        /// The S3 methods declare a local variable with the same name, so they leave this field
        /// untouched.
        /// </summary>
        public string error_msg;

        /// <summary>
        /// glhUrl ends in a slash, so the project id is appended directly, e.g. id 12 followed by
        /// "/bim_objects/creation_tasks.json". The {0} in glPresignedPostUrl is filled with the
        /// project id by QueryPresignedRequestInfo.
        /// </summary>
        public string glhUrl = "https://app.modelhub.example/api/v1/projects/";
        public string glPresignedPostUrl = "https://app.modelhub.example/api/v1/projects/{0}/presigned_posts";

        /// <summary>
        /// The base URI is computed before Param is stored, so GetBaseUri works from the argument
        /// alone. Passing withProject false drops the trailing /projects segment. Relative paths
        /// such as /users/sign_in.json are then appended to whichever base was chosen here.
        /// </summary>
        public GlassHouseClientServiceClient(ServiceParam param, bool withProject = true)
            : base(GetBaseUri(param, withProject))
        {
            Param = param;
            creationTasks = new List<CreationTask>();
        }

        #region Basic Methods

        public void Index()
        {

        }

        #endregion

        #region APIs
        
        /// <summary> 
        /// Get user information when login 
        /// </summary>
        /// <param name="email"></param>
        /// <param name="password"></param>
        public LoginUserProfile_Json GetUserInfoByLogin(string email, string password)
        {
            // Encoding both values keeps characters like & and = from splitting the form body. For
            // example, a password "a&b" is sent as "a%26b" rather than starting a new field.
            email = WebUtility.UrlEncode(email);
            password = WebUtility.UrlEncode(password);

            string body = string.Format("email={0}&password={1}", email, password);

            // This is a form-encoded POST, not JSON. The reply text is handed straight to the JSON
            // parser below.
            var result = GetResponse("/users/sign_in.json", "POST", body: body, contentType: "application/x-www-form-urlencoded");
            return GetObjectFromJSON<LoginUserProfile_Json>(result);
        }

        /// <summary> 
        /// Get user product information 
        /// </summary>
        /// <param name="email"></param>
        /// <param name="product"></param>
        public UserProduct_Json GetUserProductInfoByEmailProduct(AccessToken accessToken, string email, string product)
        {
            string uri = string.Format("/products_info/version_check.json?email={0}&product={1}", email, product);
            // ProjectToken and ModelToken are also passed to GetHeaderDict elsewhere, so all three
            // token types convert to AccessToken for the header.
            var header = GetHeaderDict(accessToken);

            var result = GetResponse(uri, "GET", headers: header, contentType: "application/json");
            var userProduct = GetObjectFromJSON<UserProduct_Json>(result);

            return userProduct;

        }

        /// <summary>
        /// Posts a multipart form to /{projectId}/model_containers.json. A string body is enough
        /// for text files. When any file param names a .ghzip file, the body is built as raw bytes
        /// and passed as postArray with body null, because zip content cannot survive being read as
        /// UTF-8 text.
        /// </summary>
        public CreateModelResponse CreateModel(ProjectToken projectToken, List<ModelFormParam> formParamList)
        {
            string uri = string.Format("/{0}/{1}.json", projectToken.ProjectId, Model_Containers);

            // A fresh boundary is made per request and used in both the Content-Type header and
            // the body. Reusing a stale one could collide with file content.
            var strBoundary = NewBoundary();
            var contentType = GetContentType_Multipart(strBoundary);

            var header = GetHeaderDict(projectToken);

            string result;
            // The string route goes through GetRequestBody, which throws "No file param" when the
            // list has no file entry. So this route requires at least one file param.
            if (!ParamsContainZipFile(formParamList))
            {
                var body = GetRequestBody(formParamList, strBoundary);
                result = GetResponse(uri, "POST", headers: header, body: body, contentType: contentType);
            }
            else
            {
                var bodyBytes = GetBytesFromParams(formParamList, strBoundary);                
                result = GetResponse(uri, "POST", headers: header, body: null, contentType: contentType, postArray: bodyBytes);
            }

            // If the reply is not valid JSON, for example an HTML error page, the raw reply text
            // is returned as ErrorMessage instead of an exception reaching the caller.
            try
            {
                var response = GetObjectFromJSON<CreateModelResponse>(result);
                return response;
            }
            catch (Exception ex)
            {
                return new CreateModelResponse() { ErrorMessage = result };
            }
        }

        /// <summary>
        /// Uploads by first asking for a presigned S3 post, then sending the file straight to S3,
        /// then registering the model with the returned S3 key. Each stage's failure produces a
        /// response carrying only ErrorMessage. The progress handlers are passed through to
        /// UploadFileSync.
        /// </summary>
        public CreateModelResponse CreateModel_S3(ProjectToken projectToken, List<ModelFormParam> formParamList, EventHandler<CustomEventArgs> progressInit = null, EventHandler<CustomEventArgs> progressChanged = null)
        {
            string error_msg = null;

            // Only the first file param is uploaded. With no file entry, FirstOrDefault yields
            // null and the Value access throws NullReferenceException, which is not caught here.
            string filePath = formParamList.Where(para => para.Type == ModelFormType.file).FirstOrDefault().Value.ToString();
           
            var presignInfo = QueryPresignedRequestInfo(projectToken, filePath);
            // "succeeded" is the marker set by QueryPresignedRequestInfo. Any other value is the
            // exception message from that call, and it is copied into the error text below.
            if (presignInfo.result == "succeeded")
            {
                // UploadFile2S3 returns the Key element from the S3 XML reply, or null on any
                // failure, including a cancelled upload.
                var key_val = UploadFile2S3(presignInfo.presignedRequest, filePath, progressInit, progressChanged);
                if (key_val != null)
                {
                    // CreateModel_Glasshouse turns exceptions into a response with ErrorMessage
                    // set. So the null branch is reached only when JSON parsing yields null.
                    CreateModelResponse response = CreateModel_Glasshouse(projectToken, formParamList, key_val);
                    if (response != null)
                        return response;
                    else
                        error_msg = "Importing model to Glasshouse server failed.";
                }
                else
                {
                    error_msg = string.Format("Uploading model to S3 server failed: {0}", "s3 key is null");
                }
            }
            else
                error_msg = string.Format("QueryPresignedRequestInfo failed: {0}", presignInfo.result);
          
            return new CreateModelResponse() { ErrorMessage = error_msg};

        }

        /// <summary>
        /// Builds the multipart body as bytes so binary file content is copied unchanged. Non-file
        /// fields are written first, then files, then the closing delimiter. For boundary B and one
        /// field name=x, the result is CRLF--B CRLF, then the Content-Disposition line for
        /// model_container[name], a blank line, x, and finally CRLF--B-- CRLF.
        /// </summary>
        private byte[] GetBytesFromParams(List<ModelFormParam> paramList, string strBoundary)
        {
            using (MemoryStream bodyStream = new MemoryStream())
            {
                var formItemDeliminator = String.Format("\r\n--{0}\r\n", strBoundary);
                var formItemLast = String.Format("\r\n--{0}--\r\n", strBoundary);

                var parasWithoutFiles = paramList.Where(o => o.Type != ModelFormType.file).ToList();
                var parasWithFiles = paramList.Where(o => o.Type == ModelFormType.file).ToList();

                foreach (var para in parasWithoutFiles)
                {
                    var strBody = formItemDeliminator;
                    // discipline_ids gets an extra [] so the server reads it as an array field,
                    // model_container[discipline_ids][].
                    if (para.Type == ModelFormType.discipline_ids)
                    {
                        strBody += string.Format("Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}",
                                                 string.Format("{0}[{1}][]", Model_Container, para.Type),
                                                 para.Value);
                    }
                    else
                    {
                        strBody += string.Format("Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}",
                                                 string.Format("{0}[{1}]", Model_Container, para.Type),
                                                 para.Value);
                    }

                    var bodyPart1 = Encoding.UTF8.GetBytes(strBody);
                    bodyStream.Write(bodyPart1, 0, bodyPart1.Length);
                }

                foreach (var paraFileItem in parasWithFiles)
                {
                    var strBody2 = new StringBuilder();
                    string fileName = Path.GetFileName(paraFileItem.Value);
                    string strFileType = null;
                    // The extension is the text after the last dot, compared case-sensitively.
                    // "a.xml" gets text/xml and "a.ghzip" gets application/zip. Any other
                    // extension, including "A.XML", leaves strFileType null.
                    if (fileName.Substring(fileName.LastIndexOf('.') + 1) == "xml")
                        strFileType = string.Format("Content-Type: {0}\r\n\r\n", ContentType_Xml);
                    else if (fileName.Substring(fileName.LastIndexOf('.') + 1) == "ghzip")
                        strFileType = string.Format("Content-Type: {0}\r\n\r\n", "application/zip");

                    // File params whose extension matched neither case are left out of the body
                    // entirely: no delimiter, header or content is written for them.
                    if (!string.IsNullOrEmpty(strFileType))
                    {
                        strBody2.Append(formItemDeliminator);
                        strBody2.AppendFormat("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\n" + strFileType,
                                              string.Format("{0}[{1}]", Model_Container, paraFileItem.Type),
                                              fileName);
                        var bodyPart2 = Encoding.UTF8.GetBytes(strBody2.ToString());
                        // The whole file is read into memory and written right after its part
                        // header. The next delimiter's leading CRLF terminates the content.
                        var bodyPart3 = File.ReadAllBytes(paraFileItem.Value);
                        bodyStream.Write(bodyPart2, 0, bodyPart2.Length);
                        bodyStream.Write(bodyPart3, 0, bodyPart3.Length);
                    }
                }

                //Append End
                byte[] formEndBytes = Encoding.UTF8.GetBytes(formItemLast);
                bodyStream.Write(formEndBytes, 0, formEndBytes.Length);

                return bodyStream.ToArray();
            }
        }

        /// <summary>
        /// True if any file param's name contains ".ghzip" anywhere, not only as a suffix; e.g.
        /// "m.ghzip.xml" also counts. The callers use this result to choose between the string body
        /// and the byte body.
        /// </summary>
        private bool ParamsContainZipFile(List<ModelFormParam> paramList)
        {
            bool isZipFile = false;

            var parasWithFiles = paramList.Where(o => o.Type == ModelFormType.file).ToList();
            if (parasWithFiles.Count() > 0)
            {
                foreach (var paraFileItem in parasWithFiles)
                {
                    string fileName = Path.GetFileName(paraFileItem.Value);
                    if (fileName.Contains(".ghzip"))
                    {
                        isZipFile = true;
                        break;
                    }
                }
            }
        
            return isZipFile;
        }

        /// <summary>
        /// Sends a form-encoded PUT to the v2 model_containers/{modelId}.json endpoint. It carries
        /// every non-file param plus model_container[s3_file_key] set to the uploaded S3 key, so
        /// the server fetches the file from S3 instead of receiving it. Any exception is logged and
        /// returned as ErrorMessage.
        /// </summary>
        private CreateModelResponse UpdateModel_Glasshouse(ModelToken modelToken, List<ModelFormParam> formParamList, string keyValue)
        {
            string upload_url =  string.Format("https://app.modelhub.example/api/v2/projects/{0}/model_containers/{1}.json",
                    modelToken.ProjectId, modelToken.ModelId);

            try
            {
                NameValueCollection parameters = new NameValueCollection();

                using (WebClient webClient = new WebClient())
                {
                    webClient.Headers.Add("access-token", modelToken.Token);
                    webClient.Encoding = System.Text.Encoding.UTF8;
                    // ServicePointManager.SecurityProtocol is process-wide. This assignment
                    // affects every later connection in the process, not just this WebClient.
                    System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                    foreach (var formParam in formParamList)
                    {
                        if (formParam.Type != ModelFormType.file)
                        {
                            // Value is converted with ToString. A null Value throws here and ends
                            // in the catch below with that exception's message.
                            parameters.Add(string.Format("model_container[{0}]", formParam.Type), formParam.Value.ToString());
                        }
                    }

                    //For uploading file to S3
                    parameters.Add(string.Format("model_container[{0}]", ModelFormType.s3_file_key), keyValue);

                    //send to server
                    byte[] postResult = webClient.UploadValues(upload_url, "PUT", parameters);

                    //return the result
                    string responseResult = Encoding.UTF8.GetString(postResult);
                    var response = GetObjectFromJSON<CreateModelResponse>(responseResult);

                    return response;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Toolkit.Logging.GHLogUtil.WriteLog(string.Format("Update model Glasshouse, Post failed on {0}", upload_url));
                Toolkit.Logging.GHLogUtil.WriteLog(string.Format("Exception Msg: {0}", ex.Message));
                return new CreateModelResponse() { ErrorMessage = ex.Message };
            }

        }

        /// <summary>
        /// Same body choice as CreateModel, but sent as a PUT to
        /// /{projectId}/model_containers/{modelId}.json. The method returns nothing, so callers get
        /// no parsed reply.
        /// </summary>
        public void UpdateModel(ModelToken modelToken, List<ModelFormParam> formParamList)
        {
            string uri = String.Format("/{0}/{1}/{2}.json", modelToken.ProjectId, Model_Containers, modelToken.ModelId);

            var strBoundary = NewBoundary();
            var contentType = GetContentType_Multipart(strBoundary);

            var header = GetHeaderDict(modelToken);

            string result;
            if (!ParamsContainZipFile(formParamList))
            {
                var body = GetRequestBody(formParamList, strBoundary);
                result = GetResponse(uri, "PUT", headers: header, body: body, contentType: contentType);
            }
            else
            {
                var bodyBytes = GetBytesFromParams(formParamList, strBoundary);
                result = GetResponse(uri, "PUT", headers: header, body: null, contentType: contentType, postArray: bodyBytes);
            }
        }

        /// <summary>
        /// Mirrors CreateModel_S3 but finishes with UpdateModel_Glasshouse. It needs at least one
        /// file param for the same reason: a missing one throws at the FirstOrDefault line.
        /// </summary>
        public CreateModelResponse UpdateModel_S3(ModelToken modelToken, List<ModelFormParam> formParamList, EventHandler<CustomEventArgs> progressInit = null, EventHandler<CustomEventArgs> progressChanged = null)
        {

            string error_msg = null;

            string filePath = formParamList.Where(para => para.Type == ModelFormType.file).FirstOrDefault().Value.ToString(); 

            // QueryPresignedRequestInfo takes a ProjectToken, so one is built from the model
            // token's token and project id.
            ProjectToken projectToken = new ProjectToken() { Token = modelToken.Token, ProjectId = modelToken.ProjectId };
            var presignInfo = QueryPresignedRequestInfo(projectToken, filePath);
            if (presignInfo.result == "succeeded") {
                var key_val = UploadFile2S3(presignInfo.presignedRequest, filePath, progressInit, progressChanged);
                if (key_val != null ) {
                    CreateModelResponse response = UpdateModel_Glasshouse(modelToken, formParamList, key_val);
                    if (response != null)
                    {
                        return response;
                    }
                    else
                        error_msg = "Importing model to Glasshouse server failed.";
                }
                else {
                    error_msg = string.Format("Uploading model to S3 server failed: {0}", "s3 key is null");
                }
            }
            else
                error_msg = string.Format("QueryPresignedRequestInfo failed: {0}", presignInfo.result);

            return new CreateModelResponse() { ErrorMessage = error_msg };
        }

        public void ReloadModel()
        {

        }

        /// <summary>
        /// Joins owned and invited projects into one sorted list. The relative path ".json"
        /// appended to the projects base gives projects.json, so this call expects a client built
        /// with withProject true.
        /// </summary>
        public List<ProjectInfo> GetProjectInfos(AccessToken accessToken)
        {
            List<ProjectInfo> projectInfos = new List<ProjectInfo>();

            string uri = ".json";

            var header = GetHeaderDict(accessToken);

            var result = GetResponse(uri, "GET", headers: header, contentType: "application/json");
            var projectInfoObject = GetObjectFromJSON<ProjectInfos_Json>(result);

            // The empty list from above is replaced by the parsed list itself, so AddRange grows
            // that object's projects list. A null invited_projects makes AddRange throw
            // ArgumentNullException.
            projectInfos = projectInfoObject.projects;
            projectInfos.AddRange(projectInfoObject.invited_projects);
            // List.Sort with the default comparer needs ProjectInfo to be comparable and throws
            // InvalidOperationException otherwise. The same holds for DisciplineInfo below.
            projectInfos.Sort();

            return projectInfos;
        }

        public List<DisciplineInfo> GetDisciplineInfos(ProjectToken projectToken)
        {
            List<DisciplineInfo> disciplineInfos = new List<DisciplineInfo>();
            string uri = String.Format("/{0}/disciplines.json", projectToken.ProjectId);

            var header = GetHeaderDict(projectToken);

            var result = GetResponse(uri, "GET", headers: header, contentType: "application/json");
            var disciplineInfoObject = GetObjectFromJSON<DisciplineInfo_Json>(result);

            disciplineInfos = disciplineInfoObject.disciplines;
            disciplineInfos.Sort();

            return disciplineInfos;

        }

        /// <summary>
        /// Unlike projects and disciplines, model containers are returned in server order without
        /// sorting.
        /// </summary>
        public List<ModelInfo> GetModelInfos(ProjectToken projectToken)
        {
            string uri = String.Format("/{0}/model_containers.json", projectToken.ProjectId);

            var header = GetHeaderDict(projectToken);
            var result = GetResponse(uri, "GET", headers: header, contentType: "application/json");
            var modelInfoObject = GetObjectFromJSON<ModelInfos_Json>(result);

            return modelInfoObject.model_containers;
        }

        public List<EntryViewInfo_Json> GetViewInfos(ProjectToken projectToken)
        {
            string uri = String.Format("/{0}/new_journal/entries/views.json", projectToken.ProjectId);

            var header = GetHeaderDict(projectToken);
            var result = GetResponse(uri, "GET", headers: header, contentType: "application/json");

            var viewInfoObject = GetObjectFromJSON<EntryViewInfos_Json>(result);

            return viewInfoObject.views;
        }

        /// <summary>
        /// The reply is CSV text and is returned unparsed. The JSON content type only labels the
        /// request.
        /// </summary>
        public string GetEntryInfos(ProjectToken projectToken)
        {
            string uri = String.Format("/{0}/journal/entries.csv", projectToken.ProjectId);

            var header = GetHeaderDict(projectToken);
            var result = GetResponse(uri, "GET", headers: header, contentType: "application/json");

            return result;
        }

        /// <summary>
        /// newFormat picks the new_journal or journal path. extraParams are appended as
        /// &amp;key=value without encoding. For project 7 with default view and pair (page, 2), the
        /// path becomes /7/new_journal/entries.csv?view=building_elements&amp;page=2.
        /// </summary>
        public string GetEntryInfos_ByView(ProjectToken projectToken, string viewName = "building_elements", bool newFormat = true, List<KeyValuePair<string, string>> extraParams = null)
        {
            string journal = "new_journal";
            if (!newFormat)
            {
                journal = "journal";
            }

            string uri = $"/{projectToken.ProjectId}/{journal}/entries.csv?view={viewName}";

            if(extraParams != null)
            {
                StringBuilder sb = new StringBuilder();
                foreach(var pair in extraParams)
                {
                    sb.Append($"&{pair.Key}={pair.Value}");
                }

                uri += sb.ToString();
            }


            var header = GetHeaderDict(projectToken);
            var result = GetResponse(uri, "GET", headers: header, contentType: "application/json");

            return result;
        }

        /// <summary>
        /// The false argument makes use of this method a compiler warning, not an error. It returns
        /// the raw JSON that GetPropertySetsObject parses.
        /// </summary>
        [Obsolete("GetPropertySets is deprecated, please use GetPropertySetsObject instead.", false)]
        public string GetPropertySets(ProjectToken projectToken)
        {
            string uri = String.Format("/{0}/property_sets.json", projectToken.ProjectId);

            var header = GetHeaderDict(projectToken);
            var result = GetResponse(uri, "GET", headers: header, contentType: "application/json");
            
            return result;
        }

        public Property_setsWrapper GetPropertySetsObject(ProjectToken projectToken)
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            string uri = String.Format("/{0}/property_sets.json", projectToken.ProjectId);

            var header = GetHeaderDict(projectToken);
            var result = GetResponse(uri, "GET", headers: header, contentType: "application/json");
            var propertySets = GetObjectFromJSON<Property_setsWrapper>(result); 

            return propertySets;
        }

        /// <summary> 
        /// Get changes for project after the specified datetime (format should be "yyyy-MM-dd hh:mm:ss"). 
        /// </summary>
        public string GetProjectChanges(ProjectToken projectToken, string dateTimeFrom = "", string dateTimeTo = "")
        {
            // With no start time, the plain path is requested and dateTimeTo is ignored. With a
            // start time, both bounds are sent with a " UTC" suffix. A missing end defaults to the
            // current UTC time in 24-hour yyyy-MM-dd HH:mm:ss form. Spaces in the query are left
            // unencoded here.
            string uri = $"/audit_log/bim_object_changes/{projectToken.ProjectId}";
            var strFrom = string.Empty;
            var strTo = string.Empty;

            if (!string.IsNullOrEmpty(dateTimeFrom))
            {
                strFrom = $"from={dateTimeFrom} UTC";
                if (!string.IsNullOrEmpty(dateTimeTo))
                    strTo = $"to={dateTimeTo} UTC";
                else
                    strTo = $"to={DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss")} UTC";

                uri = $"/audit_log/bim_object_changes/{projectToken.ProjectId}?{strFrom}&{strTo}";
            }
            
            var header = GetHeaderDict(projectToken);
            return GetResponse(uri, "GET", headers: header, contentType: "application/json");
        }

        /// <summary>
        /// Get all the existing BIM Objects links 
        /// </summary>
        public string GetBimObjectLinks(ProjectToken projectToken, out HttpStatusCode statuscode, int timeout = 6000, ModelToken modelToken = null,  bool excludeEntrieswithoutObjects = false)
        {
            // Both query arguments are always present, possibly empty, e.g.
            // model-containing=&exclude_entries_without_objects= when no model and no exclusion
            // are given.
            string modelContainingArg = modelToken?.ModelId != null ? modelToken?.ModelId : "";
            string exclude_entries_without_objects_arg = excludeEntrieswithoutObjects ? "true" : "";
            string uri = $"/{projectToken.ProjectId}/new_journal/entries/connected_bimobjects?model-containing={modelContainingArg}&exclude_entries_without_objects={exclude_entries_without_objects_arg}";

            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            var header = GetHeaderDict(projectToken);
            // This GetResponse overload also takes a timeout and reports the HTTP status through
            // the out parameter.
            return GetResponse(uri, out statuscode, timeout, "GET", headers: header, contentType: "application/json");
        }

        public string GetModel(ModelToken modelToken)
        {
            // Asks for the model as XML export; the raw text is returned unparsed.
            string uri = String.Format("/{0}/{1}/{2}/export.xml", modelToken.ProjectId, Model_Containers, modelToken.ModelId);

            var header = GetHeaderDict(modelToken);
            var result = GetResponse(uri, "GET", headers: header, contentType: "application/json");

            return result;
        }

        #endregion


        #region HTTP Util Methods

        /// <summary>
        /// Builds the single access-token header used by every GetResponse call here. A null token
        /// value is stored as is.
        /// </summary>
        private Dictionary<String, String> GetHeaderDict(AccessToken token)
        {
            Dictionary<String, String> headerDict = new Dictionary<String, String>();
            headerDict.Add("access-token", token.Token);

            return headerDict;
        }

        /// <summary>
        /// Produces a form-encoded string with unencoded values and the leading &amp; trimmed off.
        /// For params (name, A) and (x, B), the result is
        /// model_container[name]=A&amp;model_container[x]=B.
        /// </summary>
        protected String GetRequestBody(List<ModelFormParam> paramList)
        {
            StringBuilder bodyStr = new StringBuilder();
            foreach (ModelFormParam item in paramList)
            {
                bodyStr.AppendFormat("&{0}[{1}]={2}", Model_Container, item.Type, item.Value);
            }

            return bodyStr.ToString().TrimStart('&');
        }

        /// <summary>
        /// String form of the multipart body. Every file is labelled text/xml and read as UTF-8
        /// text regardless of its extension, which suits XML files only. Unlike GetBytesFromParams
        /// there is no extension filter. It throws when no file param is present.
        /// </summary>
        protected String GetRequestBody(List<ModelFormParam> paramList, string strBoundary)
        {
            StringBuilder bodyStream = new StringBuilder();

            var parasWithoutFiles = paramList.Where(o => o.Type != ModelFormType.file).ToList();
            var parasWithFiles = paramList.Where(o => o.Type == ModelFormType.file).ToList();

            if (!parasWithFiles.Any())
            {
                throw new Exception("No file param");
            }

            var formItemDeliminator = string.Format("\r\n--{0}\r\n", strBoundary);
            var formItemLast = string.Format("\r\n--{0}--\r\n", strBoundary);

            foreach (var para in parasWithoutFiles)
            {
                bodyStream.Append(formItemDeliminator);
                if (para.Type == ModelFormType.discipline_ids)
                {
                    bodyStream.AppendFormat("Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}",
                                            string.Format("{0}[{1}][]", Model_Container, para.Type),
                                            para.Value);
                }
                else
                {
                    bodyStream.AppendFormat("Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}",
                                            string.Format("{0}[{1}]", Model_Container, para.Type),
                                            para.Value);
                }
            }

            foreach (var paraFileItem in parasWithFiles)
            {
                bodyStream.Append(formItemDeliminator);
                bodyStream.AppendFormat("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: text/xml\r\n\r\n",
                                        string.Format("{0}[{1}]", Model_Container, paraFileItem.Type),
                                        Path.GetFileName(paraFileItem.Value));
                bodyStream.Append(File.ReadAllText(paraFileItem.Value, Encoding.UTF8));
            }

            bodyStream.Append(formItemLast);

            var postData = bodyStream.ToString();

            return postData;
        }

        /// <summary>
        /// Builds the https scheme, then the server name, /api/, the version and, when withProjects
        /// is true, /projects. The first assignment is replaced in that case.
        /// </summary>
        private static string GetBaseUri(ServiceParam param, bool withProjects = true)
        {
            string strBaseUri = string.Format("https://{0}/api/{1}", param.ServerName, param.ApiVersion);

            if (withProjects)
            {
                strBaseUri = string.Format("https://{0}/api/{1}/projects", param.ServerName, param.ApiVersion);
            }
            return strBaseUri;
        }
        #endregion

        #region MultiPart Helper Methods
        private string NewBoundary()
        {
            // The "N" format gives 32 hex digits with no hyphens. A new GUID per request makes a
            // collision with form content unlikely.
            var strBoundary = string.Format("---------------------------{0}", Guid.NewGuid().ToString("N"));
            return strBoundary;
        }

        private string GetContentType_Multipart(string boundary)
        {
            return string.Format(ContentType_Multipart_Pattern, boundary);
        }

        #endregion

        #region GLASSHOUSE SPECIFIC METHODS

        /// <summary>
        /// Downloads one CSV per version of the task, where a version is a list of Prop entries.
        /// Each Prop adds psets[]=name or psets[]=name[lang], and the name parts form the file
        /// name. For props A and B with lang en, the query is psets[]=A&amp;psets[]=B[en], and the
        /// file is "base---{id}_A-B_en.csv". Exceptions are not caught and reach the caller.
        /// </summary>
        public List<String> downloadCsvByCreationTask(CreationTask ct, string folderName, string baseFileName, ProjectToken pToken)
        {
            string urlString = glhUrl + ct.projectId + "/" + "bim_objects/creation_tasks/" + ct.id + "/products.json?";

            WebClient webClient = new WebClient();
            webClient.Headers.Add("access-token", pToken.Token);

            List<String> csvs = new List<string>();
            foreach (List<Prop> ps in ct.versions)
            {
                string csv_url = urlString;
                string appendix = null;
                foreach (Prop p in ps)
                {
                    csv_url += "psets[]=" + p.name;
                    if (!string.IsNullOrEmpty(p.lang))
                    {
                        csv_url += "[" + p.lang + "]";
                        appendix += p.name + "_" + p.lang + "-";
                    }
                    else
                    {
                        appendix += p.name + "-";
                    }
                    csv_url += "&";
                }
                // Both trims drop the final separator: the trailing - and &. CreationTaskRawToTask
                // gives every version at least one Prop, so appendix is not null here.
                appendix = appendix.Substring(0, appendix.Length- 1);
                csv_url = csv_url.Substring(0, csv_url.Length - 1);
                webClient.Encoding = System.Text.Encoding.UTF8;
                string csv = webClient.DownloadString(csv_url);
                string csvName = Path.Combine(folderName, String.Format("{0}---{1}_{2}{3}", baseFileName, ct.id, appendix, ".csv"));
                File.WriteAllText(csvName, csv, Encoding.Unicode);
                webClient.DownloadFile(csv_url, csvName);
                csvs.Add(csvName);
            }

            return csvs;
        }

        /// <summary>
        /// Returns the number of tasks loaded, or -1 on any exception. The list is cleared first,
        /// so after a failure it holds only the tasks added before the error.
        /// </summary>
        public int getCreationTasks(ProjectToken projToken){

            try
            {
                creationTasks.Clear();
                String urlString = glhUrl + projToken.ProjectId + "/" + "bim_objects/creation_tasks.json";

                WebClient webClient = new WebClient();
                webClient.Headers.Add("access-token", projToken.Token);
                webClient.Encoding = System.Text.Encoding.UTF8;
                string result = webClient.DownloadString(urlString);
                var tasksRaw = GetObjectFromJSON<CreationTasksRaw>(result);

                foreach (var taskRaw in tasksRaw.creation_tasks)
                {
                    CreationTask task = CreationTaskRawToTask(taskRaw);

                    creationTasks.Add(task);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("getCreationTasks failed - " + e.Message);

                return -1;
            }

            return creationTasks.Count;
        }

        /// <summary>
        /// Fetches one shared-parameter file per version, using the same pset query scheme as
        /// downloadCsvByCreationTask. Each is saved as
        /// "{id}_{appendix}_revit_shared_parameters.txt" in UTF-16. A failure stops the loop, and
        /// the paths written so far are returned.
        /// </summary>
        public List<String> downloadSharedParametersFileByCreationTask(CreationTask ct, string folderName, ProjectToken projToken)
        {
            String spFileName = "revit_shared_parameters.txt";
            List<String> spFiles = new List<string>();
            try {
                // The ? is added to the file name here so the first psets[] entry follows it
                // directly.
                string spFileUrl = string.Format("{0}{1}/{2}/{3}", glhUrl, projToken.ProjectId, "metadata", spFileName + "?");
                WebClient webClient = new WebClient();
                webClient.Headers.Add("access-token", projToken.Token);
                foreach (List<Prop> ps in ct.versions)
                {
                    string tmpUrl = spFileUrl;
                    string appendix = null;
                    foreach (Prop p in ps)
                    {
                        tmpUrl += "psets[]=" + p.name;
                        if (!string.IsNullOrEmpty(p.lang))
                        {
                            tmpUrl += "[" + p.lang + "]";
                            appendix += p.name + "_" + p.lang + "-";
                        }
                        else
                        {
                            appendix += p.name + "-";
                        }
                        tmpUrl += "&";
                    }
                    appendix = appendix.Substring(0, appendix.Length - 1);
                    tmpUrl = tmpUrl.Substring(0, tmpUrl.Length - 1);
                    webClient.Encoding = System.Text.Encoding.UTF8;
                    string spFileContent = webClient.DownloadString(tmpUrl);
                    string spFilePath = Path.Combine(folderName, String.Format("{0}_{1}_{2}", ct.id, appendix, spFileName));
                    File.WriteAllText(spFilePath, spFileContent, Encoding.Unicode);
                    spFiles.Add(spFilePath);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("downloadSharedParametersFile failed - " + e.Message);
            }

            return spFiles;
        }

        /// <summary>
        /// Fetches the project-wide file without a pset filter. It saves it under spFileName, or
        /// the default name when that is empty, and returns the path. On failure it returns null
        /// and leaves the message in error_msg.
        /// </summary>
        public string downloadSharedParametersFile(string path, ProjectToken projToken, string spFileName = null)
        {
            String defaultSpFileName = "revit_shared_parameters.txt";
            string result = null;
            try
            {
                string urlString = string.Format("{0}{1}/{2}/{3}", glhUrl, projToken.ProjectId, "metadata", defaultSpFileName);
                WebClient webClient = new WebClient();
                webClient.Headers.Add("access-token", projToken.Token);
                webClient.Encoding = System.Text.Encoding.UTF8;
                string spFileContent = webClient.DownloadString(urlString);
                string spFilePath = Path.Combine(path,
                    string.IsNullOrEmpty(spFileName) ? defaultSpFileName : spFileName);
                File.WriteAllText(spFilePath, spFileContent, Encoding.Unicode);

                result = spFilePath;
            }
            catch (Exception e)
            {
                error_msg = e.Message;
                Console.WriteLine("downloadSharedParametersFile failed - " + e.Message);
            }

            return result;
        }

        /// <summary>
        /// Converts the raw task. versions is split on CRLF into versions, each on ; into props,
        /// and each prop "name[lang]" into name and lang. For example, "A;B[en]\r\nC" becomes [[A,
        /// B/en], [C]]. Blank lines are skipped, and text using LF alone stays a single version.
        /// </summary>
        public CreationTask CreationTaskRawToTask(CreationTaskRaw ctRaw){
            CreationTask ct = new CreationTask();
            int tmpInt;
            // A non-numeric id leaves ct.id at whatever value CreationTask gives it by default.
            if (int.TryParse(ctRaw.id, out tmpInt))
                ct.id = tmpInt;
            ct.projectId = ctRaw.project_id;
            ct.name = ctRaw.name;

            // A null versions string throws here. String.Split returns at least one element, so
            // every non-empty line yields at least one Prop.
            string[] strSplit = ctRaw.versions.Split(new string[] { "\r\n" }, StringSplitOptions.None);
            var versions = new List< List<Prop> >();
            foreach (string str in strSplit)
            {
                if (!string.IsNullOrEmpty(str))
                {
                    List<Prop> props = new List<Prop>();

                    string[] psetStrings = str.Split(';');
                    foreach (string str2 in psetStrings)
                    {
                        Prop prop = new Prop();
                        var index1 = str2.IndexOf('[');
                        var index2 = str2.IndexOf(']');
                        // The first [ and first ] are used, so "B[en]x" gives name B and lang en,
                        // and the text after ] is dropped.
                        if (index1 != -1 && index2 != -1)
                        {
                            prop.name = str2.Substring(0, index1);
                            prop.lang = str2.Substring(index1 + 1, index2 - index1 - 1);
                        }
                        else
                            prop.name = str2;

                        props.Add(prop);
                    }

                    versions.Add(props);
                }
            }

            ct.outputLocation = ctRaw.output_location;
            ct.typeCatalogueLimit = ctRaw.type_catalogue_limit;
            ct.typeCatalogueName = ctRaw.type_catalogue_text_name;
            ct.typeCatalogueValue = ctRaw.type_catalogue_text_value;
            ct.input_location = ctRaw.input_location;
            ct.material_file_location = ctRaw.material_file_location;
            // Convert.ToDateTime parses with the current culture. A null string yields
            // DateTime.MinValue, and an unparseable one throws FormatException, which propagates
            // to getCreationTasks' catch.
            ct.createdAt = Convert.ToDateTime(ctRaw.created_at);
            ct.updateAt = Convert.ToDateTime(ctRaw.updated_at);
            ct.versions = versions;

            return ct;
        }

        /// <summary>
        /// Posts the file's raw bytes and passes the file name in a fileName header. It returns the
        /// literal "failed" on any exception, so callers must compare the text to detect errors.
        /// </summary>
        public string CreateJournalEntries(string filePath, ProjectToken pToken)
        {
            string urlString = string.Format("https://app.modelhub.example/api/v1/projects/{0}/new_journal/entries/csv_import", pToken.ProjectId);

            byte[] responseArray;
            try {
                Uri url = new Uri(urlString);
                WebClient webClient = new WebClient();
                webClient.Headers.Add("access-token", pToken.Token);
                webClient.Encoding = System.Text.Encoding.UTF8;
                webClient.Headers.Add("fileName", Path.GetFileName(filePath));

                byte[] jsonBytes = File.ReadAllBytes(filePath);
                responseArray = webClient.UploadData(url, "POST", jsonBytes);
            }
            catch(Exception e){
                Console.WriteLine("TestUploadFile failed - " + e.Message);

                return "failed";
            }

            // Encoding.Default is the system ANSI code page on .NET Framework and UTF-8 on .NET
            // Core. The decoded text therefore depends on the runtime.
            string result = Encoding.Default.GetString(responseArray);
            return result;
        }

        /// <summary>
        /// Sends a form-style body with
        /// entry_guid=...&amp;software=...&amp;object_guids[]=g1&amp;object_guids[]=g2, with values
        /// unencoded. It returns the server reply, or "failed" on any exception.
        /// </summary>
        public string PostJournalTaggingInfo(ProjectToken pToken, JournalTaggingInfo taggingInfo)
        {
            var _url = $"https://app.modelhub.example/api/v1/projects/{pToken.ProjectId}/bim_objects/journal_links";

            byte[] responseArray;
            try
            {
                Uri url = new Uri(_url);
                WebClient webClient = new WebClient();
                webClient.Headers.Add("access-token", pToken.Token);
                webClient.Encoding = System.Text.Encoding.UTF8;

                string method = "POST";

                StringBuilder builder = new StringBuilder();
                builder.AppendFormat("{0}={1}&", "entry_guid", taggingInfo.entry_guid);
                builder.AppendFormat("{0}={1}&", "software", taggingInfo.software);

                // A count-down marks the last GUID so no & follows it. With an empty object_guids,
                // the body ends with the & after software.
                var count = taggingInfo.object_guids.Count();
                foreach (string str in taggingInfo.object_guids)
                {
                    count--;
                    var formatString = (count == 0)? "{0}={1}" : "{0}={1}&";
                    builder.AppendFormat(formatString, "object_guids[]", str);
                }

                var requestString = builder.ToString();
                // ASCII encoding turns any non-ASCII character in the values into ?.
                var requestBytes = Encoding.ASCII.GetBytes(requestString);
                responseArray = webClient.UploadData(_url, method, requestBytes);
            }
            catch (Exception e)
            {
                Console.WriteLine("TestUploadFile failed - " + e.Message);

                return "failed";
            }

            string result = Encoding.UTF8.GetString(responseArray);
            return result;
        }

        /// <summary>
        /// Returns the status reply text, or a fixed failure message that callers must recognise by
        /// its text.
        /// </summary>
        public string QueryPostJournalTaggingInfoStatus(ProjectToken pToken, string requestId)
        {
            var _url = $"https://app.modelhub.example/api/v1/projects/{pToken.ProjectId}/bim_objects/journal_links/{requestId}/status";

            try
            {
                WebClient webClient = new WebClient();
                webClient.Headers.Add("access-token", pToken.Token);
                webClient.Encoding = System.Text.Encoding.UTF8;

                byte[] data = webClient.DownloadData(_url);
                return Encoding.UTF8.GetString(data);
            }
            catch (Exception e)
            {
                Console.WriteLine("QueryPostJournalTaggingInfoStatus - " + e.Message);

                return "QueryPostJournalTaggingInfoStatus, failed";
            }
        }

        /// <summary>
        /// Posts only the file name, with no directory, as the filename field. On success
        /// presignedRequest is set and result is "succeeded". On failure result holds the exception
        /// message and presignedRequest keeps its default.
        /// </summary>
        public PresignedRequest_Result QueryPresignedRequestInfo(ProjectToken pToken, string fileName)
        {
            PresignedRequest_Result result = new PresignedRequest_Result();
            string url = string.Format(glPresignedPostUrl, pToken.ProjectId);
            try
            {
                NameValueCollection parameters = new NameValueCollection();
                parameters.Add("filename", Path.GetFileName(fileName));

                using (WebClient webClient = new WebClient())
                {
                    webClient.Headers.Add("access-token", pToken.Token);
                    webClient.Encoding = System.Text.Encoding.UTF8;
                    byte[] postResult = webClient.UploadValues(url, "POST", parameters);
                    string responseResult = Encoding.UTF8.GetString(postResult);

                    var presignedRequest = GetObjectFromJSON<PresignedRequest_Json>(responseResult);
                    Console.Write(presignedRequest.url);

                    result.presignedRequest = presignedRequest;
                    result.result = "succeeded";
                }
            }
            catch (Exception e)
            {
                result.result = e.Message;
                Console.WriteLine(e.Message);
                Toolkit.Logging.GHLogUtil.WriteLog(string.Format("QueryPresignedRequestInfo, Post failed on {0}", url));
                Toolkit.Logging.GHLogUtil.WriteLog(string.Format("Exception Msg: {0}", e.Message));

            }

            return result;
        }

        /// <summary>
        /// Creation counterpart of UpdateModel_Glasshouse: the same fields and S3 key, but POSTed
        /// to the v2 model_containers.json collection.
        /// </summary>
        private CreateModelResponse CreateModel_Glasshouse(ProjectToken projToken, List<ModelFormParam> formParamList, string keyValue)
        {
            string upload_url = string.Format("https://app.modelhub.example/api/v2/projects/{0}/model_containers.json",
                projToken.ProjectId);

            try
            {
                NameValueCollection parameters = new NameValueCollection();

                using (WebClient webClient = new WebClient())
                {
                    webClient.Headers.Add("access-token", projToken.Token);
                    webClient.Encoding = System.Text.Encoding.UTF8;

                    // This again sets the process-wide protocol for every later connection in the
                    // process.
                    System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                    //For Param value for Form
                    foreach (var formParam in formParamList)
                    {
                        if (formParam.Type != ModelFormType.file)
                        {
                            parameters.Add(string.Format("model_container[{0}]", formParam.Type), formParam.Value.ToString());
                        }
                    }

                    //For uploading file to S3
                    parameters.Add(string.Format("model_container[{0}]", ModelFormType.s3_file_key), keyValue);

                    //send to server
                    byte[] postResult = webClient.UploadValues(upload_url, "POST", parameters);

                    //return the result
                    string responseResult = Encoding.UTF8.GetString(postResult);
                    var response = GetObjectFromJSON<CreateModelResponse>(responseResult);

                    return response;
                }

            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Toolkit.Logging.GHLogUtil.WriteLog(string.Format("Create model Glasshouse, Post failed on {0}", upload_url));
                Toolkit.Logging.GHLogUtil.WriteLog(string.Format("Exception Msg: {0}", e.Message));
                return new CreateModelResponse() { ErrorMessage = e.Message };
            }


        }
 
        /// <summary>
        /// Each FormField_Json property that has a DataMember attribute adds one form field. The
        /// attribute's Name is the field name, and the matching property value of form_fields is
        /// the field value. The file is then posted, the first Key element of the XML reply is
        /// returned, and any exception leaves the result null.
        /// </summary>
        public string UploadFile2S3(PresignedRequest_Json presignedInfo, string filePath, EventHandler<CustomEventArgs> progressInit = null, EventHandler<CustomEventArgs> progressChanged = null)
        {
            string result = null;
            try
            {
                NameValueCollection parameters = new NameValueCollection();

                //获取FormFiles对应的数组
                var type = typeof(FormField_Json);
                var propertyList = type.GetProperties();

                foreach (var item in propertyList)
                {
                    object[] attrs = item.GetCustomAttributes(typeof(System.Runtime.Serialization.DataMemberAttribute), true);
                    foreach (System.Runtime.Serialization.DataMemberAttribute dataPara in attrs)
                    {
                        var name = dataPara.Name;
                        // A null property value makes ToString throw, which ends in the catch and
                        // a null result.
                        var value = presignedInfo.form_fields.GetType().GetProperty(item.Name)
                                                  .GetValue(presignedInfo.form_fields, null).ToString();
                        parameters.Add(name, value);
                    }
                }

                byte[] postResult = null;
                using (FileStream fileStream = File.OpenRead(filePath))
                {
                    postResult = UploadFileSync(presignedInfo.url, "POST", parameters, fileStream, progressInit, progressChanged);
                }

                string responseResult = Encoding.UTF8.GetString(postResult);
                // A null postResult from a failed or cancelled UploadFileSync makes GetString
                // throw here, giving the null result.
                var xDocument = System.Xml.Linq.XDocument.Parse(responseResult);

                //KeyName
                var keyNode = xDocument.Descendants("Key").First();
                result = keyNode.Value;
            }
            catch (Exception e)
            {
                Console.Write(e.Message);
                Toolkit.Logging.GHLogUtil.WriteLog(string.Format("Upload S3, Post failed on {0}", presignedInfo.url));
                Toolkit.Logging.GHLogUtil.WriteLog(string.Format("Exception Msg: {0}", e.Message));
            }

            return result;
        }

        /// <summary>
        /// Builds the whole multipart body in memory, then writes it in 64 KB chunks and raises
        /// progress events. It returns the reply bytes, or null on any exception. Fields are
        /// written before the file part, since an S3 POST form ignores fields placed after the
        /// file.
        /// </summary>
        public byte[] UploadFileSync(string url, string method, NameValueCollection values, Stream fileStream,
                                        EventHandler<CustomEventArgs> progressInit, EventHandler<CustomEventArgs> progressChanged)
        {
            AsyncOperation asyncOp = AsyncOperationManager.CreateOperation(null);

            MemoryStream copyStream = new MemoryStream();
            // CopyTo leaves copyStream at its end, so Position is reset below before the bytes are
            // copied into the body.
            fileStream.CopyTo(copyStream);

            copyStream.Position = 0;

            try
            {
                var request = WebRequest.Create(url);
                request.Method = method;

                // The boundary comes from the current tick count in hex, e.g.
                // "---------------------------8d9f..." for each call.
                var boundary =
                    "---------------------------" +
                    DateTime.Now.Ticks.ToString("x", System.Globalization.NumberFormatInfo.InvariantInfo);
                request.ContentType = "multipart/form-data; boundary=" + boundary;
                // The header uses the bare boundary, while body delimiters need the -- prefix, so
                // the prefix is added after the header is set.
                boundary = "--" + boundary;

                MemoryStream bodyStream = new MemoryStream();

                // write values
                foreach (var key in values.Keys)
                {
                    byte[] part1 = Encoding.ASCII.GetBytes(boundary + "\r\n");
                    bodyStream.Write(part1, 0, part1.Length);

                    byte[] part2 = Encoding.ASCII.GetBytes(
                        string.Format("Content-Disposition: form-data; name=\"{0}\"\r\n\r\n", key));
                    bodyStream.Write(part2, 0, part2.Length);

                    // The NameValueCollection indexer joins repeated keys with commas. Each value
                    // ends with CRLF before the next delimiter.
                    byte[] part3 = Encoding.UTF8.GetBytes(values[key.ToString()] + "\r\n");
                    bodyStream.Write(part3, 0, part3.Length);
                }

                // write file
                byte[] dataBoundaryBuffer = Encoding.ASCII.GetBytes(boundary + "\r\n");
                bodyStream.Write(dataBoundaryBuffer, 0, dataBoundaryBuffer.Length);

                byte[] dataTypeBuffer =
                    Encoding.UTF8.GetBytes(
                        "Content-Disposition: form-data; name=\"file\"; filename=\"file\"\r\n");
                bodyStream.Write(dataTypeBuffer, 0, dataTypeBuffer.Length);

                byte[] dataPartBuffer = Encoding.ASCII.GetBytes(
                    string.Format("Content-Type: {0}\r\n\r\n", "application/octet-stream"));
                bodyStream.Write(dataPartBuffer, 0, dataPartBuffer.Length);

                copyStream.CopyTo(bodyStream);

                //end
                byte[] trailer = Encoding.ASCII.GetBytes("\r\n");
                bodyStream.Write(trailer, 0, trailer.Length);

                // The closing delimiter is the boundary plus --, with no trailing CRLF.
                byte[] dataEnd = Encoding.ASCII.GetBytes(boundary + "--");
                bodyStream.Write(dataEnd, 0, dataEnd.Length);

                // Rewinding is required; otherwise the read loop would start at the end and send
                // nothing.
                bodyStream.Position = 0;

                // ContentLength is set before GetRequestStream so the body is sent with a fixed
                // length rather than chunked.
                request.ContentLength = bodyStream.Length;
                var requestStream = request.GetRequestStream();

                var totalLength = bodyStream.Length;
                byte[] buffer = new byte[0x10000];
                long sendLength = 0;

                // progressInit fires once with 0 sent before any bytes go out. Both counts are
                // cast to int, so bodies above 2,147,483,647 bytes overflow in the events.
                CustomEventArgs args = new CustomEventArgs((int)sendLength, (int)totalLength);
                if (progressInit != null)
                {
                    progressInit(this, args);
                }

                //通过循环不断的将文件写入请求流中
                int bytesRead;
                while ((bytesRead = bodyStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    // Checked before each 64 KB chunk is written; a cancel aborts the request, so
                    // its connection is freed, and UploadFile2S3 then fails on decoding null and
                    // returns a null key, which callers report as a failed upload.
                    if (this.Canceled) { request.Abort(); return null; }
                    //将文件不断的写入请求流中
                    requestStream.Write(buffer, 0, bytesRead);

                    // For a 150,000-byte body, the chunks are 65,536, 65,536 and 18,928, so
                    // progressChanged reports 65,536, then 131,072, then 150,000.
                    sendLength += bytesRead;

                    CustomEventArgs args1 = new CustomEventArgs((int)sendLength, (int)totalLength);
                    if (progressChanged != null)
                    {
                        progressChanged(this, args1);
                    }
                }

                byte[] resultArray = null;
                // An HTTP error status makes GetResponse throw WebException, which ends in the
                // catch and a null return.
                using (var response = request.GetResponse())
                {
                    using (var responseStream = response.GetResponseStream())
                    {
                        using (MemoryStream dataStream = new MemoryStream())
                        {
                            responseStream.CopyTo(dataStream);
                            resultArray = dataStream.ToArray();
                        }
                    }
                }

                return resultArray;

            }
            catch (Exception e)
            {
                Console.WriteLine("UploadFileSync failed");
                Toolkit.Logging.GHLogUtil.WriteLog(string.Format("UploadFileSync failed {0}", ""));
                Toolkit.Logging.GHLogUtil.WriteLog(string.Format("Exception Msg: {0}", e.Message));
                return null;
            }
        }
                
        #endregion
    }
}
