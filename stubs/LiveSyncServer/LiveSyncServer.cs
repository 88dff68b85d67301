// Stands in for the school's live-sync server (the contract in Constants.API_LIVE_SYNC_*): it holds a school's records
// per list path as plain JSON objects and answers paged downloads, sync status, uploads, deleted objects, support
// tickets and the changelog, on 127.0.0.1 only. Sign-in is a stand-in too: there is no real authentication service,
// staffs/login checks the e-mail and password held in this server's own staff records.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace LiveSyncStub
{
    /// <summary>
    /// A small working live-sync server over <see cref="HttpListener"/>.
    /// </summary>
    public sealed class LiveSyncServer : IDisposable
    {
        #region Fields

        /// <summary>
        /// The date format of the contract (UTC).
        /// </summary>
        public const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff'Z'";

        private const string DeletedObjects = "deleted_objects";

        // Sync-status names (app, aplus) and the lists whose newest change by the app, and by the server, they report.
        private static readonly (string App, string Aplus, string[] Paths)[] StatusKinds =
        {
            ("last_updated_from_app_student", "last_updated_from_aplus_student", new[] { "students" }),
            ("last_updated_from_app_exam_result", "last_updated_from_aplus_exam_results", new[] { "exam_results" }),
            ("last_updated_from_app_courses", "last_updated_from_aplus_student_course_registers", new[] { "student_course_registers" }),
            ("last_updated_from_app_classes", "last_updated_from_aplus_student_clazz_registers", new[] { "student_clazz_registers" }),
            ("last_updated_from_app_document", "last_updated_from_aplus_document", new[] { "documents" }),
            ("last_updated_from_app_telephone", "last_updated_from_aplus_telephone", new[] { "telephones" }),
            ("last_updated_from_app_offer", "last_updated_from_aplus_offer", new[] { "offers" }),
            ("last_updated_from_app_application_form", "last_updated_from_aplus_application_form", new[] { "application_forms", "enrolment_settings" }),
            ("last_updated_from_app_deleted_objects", "last_updated_from_aplus_deleted_objects", new[] { DeletedObjects }),
        };

        // The lists whose download sends every record of a student that has one changed.
        private static readonly string[] PerStudentLists = { "student_course_registers", "student_clazz_registers", "exam_results", "telephones" };

        // DeletedObject.object_type per list path, as the program's SyncDeletedObjectData matches them.
        private static readonly Dictionary<string, string> ObjectTypes = new Dictionary<string, string>
        {
            ["students"] = "Student",
            ["exam_results"] = "ExamResult",
            ["student_course_registers"] = "StudentCourseRegister",
            ["student_clazz_registers"] = "StudentClazzRegister",
            ["documents"] = "Document",
            ["telephones"] = "Telephone",
            ["staffs"] = "Staff",
        };

        private readonly object _lock = new object();
        private readonly Dictionary<string, List<JObject>> _lists = new Dictionary<string, List<JObject>>();
        // Per list path, the updated_at of the newest record the app uploaded, and of the newest the server changed.
        private readonly Dictionary<string, DateTime> _appChanges = new Dictionary<string, DateTime>();
        private readonly Dictionary<string, DateTime> _aplusChanges = new Dictionary<string, DateTime>();
        private HttpListener _listener;
        private DateTime _lastStamp;
        private long _lastId = 100000;

        #endregion

        #region Properties

        /// <summary>
        /// The server's address, e.g. "http://127.0.0.1:5123/" (set by <see cref="Start"/>).
        /// </summary>
        public string BaseUrl { get; private set; }

        /// <summary>
        /// The school's API key that every call but sign-in and ping must send.
        /// </summary>
        public string ApiKey { get; set; } = "test-api-key";

        /// <summary>
        /// The school's API secret that every call but sign-in and ping must send.
        /// </summary>
        public string ApiSecret { get; set; } = "test-api-secret";

        /// <summary>
        /// The newest app version, answered on sign-in.
        /// </summary>
        public string AppLatestVersion { get; set; } = "1.0.0.0";

        /// <summary>
        /// The oldest app version allowed, answered on sign-in.
        /// </summary>
        public string AppMinimumVersion { get; set; } = "1.0.0.0";

        /// <summary>
        /// Whether offer contracts are on, answered on sign-in.
        /// </summary>
        public bool EnableOfferContract { get; set; }

        /// <summary>
        /// Whether the school's Admissions+ database is ready to sync, answered by database_status.
        /// </summary>
        public bool IsReady { get; set; }

        /// <summary>
        /// The results-received dates ("yyyy-MM-dd"), answered on sign-in.
        /// </summary>
        public List<string> ReceivedDates { get; set; } = new List<string>();

        /// <summary>
        /// When the school last asked every app to reset its database.
        /// </summary>
        public DateTime? LastResetAt { get; set; }

        /// <summary>
        /// When the school last reset its settings.
        /// </summary>
        public DateTime? LastResetSettingsAt { get; set; }

        /// <summary>
        /// The polling fields of the sync status (polling_time_interval, polling_per_page, polling_per_page_*).
        /// </summary>
        public JObject Polling { get; set; } = new JObject { ["polling_time_interval"] = 30 };

        /// <summary>
        /// The changelog entries (AppVersion JSON) that app_versions answers.
        /// </summary>
        public JArray AppVersions { get; set; } = new JArray();

        /// <summary>
        /// Admissions+ ids ("aplus_id") of students uploaded by the app that the school's Admissions+ site has not taken yet
        /// (ready_to_sync_students).
        /// </summary>
        public List<string> ReadyToSyncStudents { get; } = new List<string>();

        /// <summary>
        /// The support tickets received.
        /// </summary>
        public List<SupportTicket> SupportTickets { get; } = new List<SupportTicket>();

        /// <summary>
        /// A list page ("path?page=N") whose next request fails once with 500, as a server that drops one request.
        /// </summary>
        public string FailOnce { get; set; }

        #endregion

        #region Data

        /// <summary>
        /// Makes a server holding the school of a data file (format in <see cref="Load"/>).
        /// </summary>
        public static LiveSyncServer FromFile(string path)
        {
            var server = new LiveSyncServer();
            server.Load(ParseObject(File.ReadAllText(path)));
            return server;
        }

        /// <summary>
        /// Adds a school: { "api_key", "api_secret", "app_latest_version", "app_minimum_version", "enable_offer_contract",
        /// "is_ready", "received_dates", "last_reset_at", "last_reset_settings_at", "polling": {..}, "app_versions": [..],
        /// "lists": { path: [records] }, "deleted": { path: [ids] } }. Records keep their dates; missing ones are stamped.
        /// </summary>
        public void Load(JObject school)
        {
            lock (_lock)
            {
                ApiKey = (string)school["api_key"] ?? ApiKey;
                ApiSecret = (string)school["api_secret"] ?? ApiSecret;
                AppLatestVersion = (string)school["app_latest_version"] ?? AppLatestVersion;
                AppMinimumVersion = (string)school["app_minimum_version"] ?? AppMinimumVersion;
                EnableOfferContract = (bool?)school["enable_offer_contract"] ?? EnableOfferContract;
                IsReady = (bool?)school["is_ready"] ?? IsReady;
                ReceivedDates = school["received_dates"]?.Values<string>().ToList() ?? ReceivedDates;
                LastResetAt = ToDate(school["last_reset_at"]) ?? LastResetAt;
                LastResetSettingsAt = ToDate(school["last_reset_settings_at"]) ?? LastResetSettingsAt;
                Polling = school["polling"] as JObject ?? Polling;
                AppVersions = school["app_versions"] as JArray ?? AppVersions;
                foreach (var list in Properties(school["lists"]))
                {
                    foreach (var record in list.Value.OfType<JObject>())
                    {
                        Changed(_aplusChanges, list.Name, Upsert(list.Name, record, true));
                    }
                }
                foreach (var list in Properties(school["deleted"]))
                {
                    foreach (var id in list.Value.Values<string>())
                    {
                        Delete(list.Name, id);
                    }
                }
            }
        }

        /// <summary>
        /// Adds or changes a record of a list (by "id"; a new id when it has none), as a change made on the server:
        /// updated_at (and created_at when new) get the server time. Returns the stored record.
        /// </summary>
        public JObject Put(string path, JObject record)
        {
            lock (_lock)
            {
                return (JObject)Changed(_aplusChanges, path, Upsert(path, record, false)).DeepClone();
            }
        }

        /// <summary>
        /// Removes a record from its list and adds a deleted_objects record naming it. False when the list has no such id.
        /// </summary>
        public bool Delete(string path, string id)
        {
            lock (_lock)
            {
                var index = ListOf(path).FindIndex(r => (string)r["id"] == id);
                if (index < 0)
                {
                    return false;
                }
                ListOf(path).RemoveAt(index);
                Changed(_aplusChanges, DeletedObjects, Upsert(DeletedObjects, new JObject { ["object_type"] = ObjectType(path), ["object_ids"] = new JArray(id) }, false));
                return true;
            }
        }

        /// <summary>
        /// A copy of the records a list holds (with every field, passwords too).
        /// </summary>
        public List<JObject> Records(string path)
        {
            lock (_lock)
            {
                return ListOf(path).Select(r => (JObject)r.DeepClone()).ToList();
            }
        }

        private JObject Upsert(string path, JObject record, bool keepDates)
        {
            var list = ListOf(path);
            var id = (string)record["id"];
            var stored = string.IsNullOrEmpty(id) ? null : list.Find(r => (string)r["id"] == id);
            if (stored == null)
            {
                stored = new JObject { ["id"] = string.IsNullOrEmpty(id) ? (++_lastId).ToString(CultureInfo.InvariantCulture) : id };
                list.Add(stored);
            }
            if (long.TryParse(id, out var number))
            {
                _lastId = Math.Max(_lastId, number);
            }
            foreach (var field in record.Properties().Where(p => p.Name != "id" && (keepDates || (p.Name != "created_at" && p.Name != "updated_at"))))
            {
                stored[field.Name] = field.Value.DeepClone();
            }
            if (!keepDates || ToDate(stored["updated_at"]) == null)
            {
                stored["updated_at"] = Now();
            }
            if (ToDate(stored["created_at"]) == null)
            {
                stored["created_at"] = stored["updated_at"].DeepClone();
            }
            return stored;
        }

        // Keeps the stored record's updated_at as the newest change of its list in changes; returns the record.
        private static JObject Changed(Dictionary<string, DateTime> changes, string path, JObject stored)
        {
            var updatedAt = ToDate(stored["updated_at"]).Value;
            if (!changes.TryGetValue(path, out var newest) || updatedAt > newest)
            {
                changes[path] = updatedAt;
            }
            return stored;
        }

        private List<JObject> ListOf(string path)
        {
            if (!_lists.TryGetValue(path, out var list))
            {
                _lists[path] = list = new List<JObject>();
            }
            return list;
        }

        private static string ObjectType(string path)
        {
            if (ObjectTypes.TryGetValue(path, out var type))
            {
                return type;
            }
            var name = string.Concat(path.Split('_').Select(w => w.Length == 0 ? w : char.ToUpperInvariant(w[0]) + w.Substring(1)));
            return name.EndsWith("ies") ? name.Substring(0, name.Length - 3) + "y" : name.TrimEnd('s');
        }

        // Server time to the millisecond, always later than the last stamp so "updated after" never misses a change.
        private string Now()
        {
            var now = DateTime.UtcNow;
            now = now.AddTicks(-(now.Ticks % TimeSpan.TicksPerMillisecond));
            _lastStamp = now > _lastStamp ? now : _lastStamp.AddMilliseconds(1);
            return _lastStamp.ToString(DateFormat, CultureInfo.InvariantCulture);
        }

        #endregion

        #region Server

        /// <summary>
        /// Starts listening on 127.0.0.1, on the given port or a free one.
        /// </summary>
        public void Start(int port = 0)
        {
            for (var attempt = 1; _listener == null; attempt++)
            {
                var chosen = port != 0 ? port : FreePort();
                var listener = new HttpListener();
                listener.Prefixes.Add($"http://127.0.0.1:{chosen}/");
                try
                {
                    listener.Start();
                }
                catch (HttpListenerException) when (port == 0 && attempt < 5)
                {
                    listener.Close();
                    continue;
                }
                _listener = listener;
                BaseUrl = $"http://127.0.0.1:{chosen}/";
            }
            var started = _listener;
            Task.Run(() => Listen(started));
        }

        /// <summary>
        /// Stops listening.
        /// </summary>
        public void Stop()
        {
            _listener?.Close();
            _listener = null;
        }

        /// <summary>
        /// Stops listening.
        /// </summary>
        public void Dispose() => Stop();

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private async Task Listen(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            int status;
            JToken answer;
            try
            {
                (status, answer) = Answer(context.Request);
            }
            catch (Exception e)
            {
                (status, answer) = (500, Message(e.Message));
            }
            var bytes = Encoding.UTF8.GetBytes(answer.ToString(Formatting.None));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private (int, JToken) Answer(HttpListenerRequest request)
        {
            var path = request.Url.AbsolutePath.Trim('/');
            var query = request.QueryString;
            byte[] body;
            using (var stream = new MemoryStream())
            {
                request.InputStream.CopyTo(stream);
                body = stream.ToArray();
            }
            if (path.Length == 0)
            {
                return (200, new JObject { ["status"] = "ok" });
            }
            if (request.HttpMethod == "POST" && path == "staffs/login")
            {
                var credentials = body.Length > 0 ? ParseObject(Encoding.UTF8.GetString(body)) : new JObject();
                return (200, SignIn((string)credentials["email"], (string)credentials["password"]));
            }
            // The changelog and support tickets are open before sign-in (the splash screen, the reinstall window).
            if (request.HttpMethod == "GET" && path == "app_versions")
            {
                lock (_lock)
                {
                    return (200, new JObject { ["total_number"] = AppVersions.Count, ["enrolment_app_changelogs"] = AppVersions.DeepClone() });
                }
            }
            if (request.HttpMethod == "POST" && path == "support_tickets")
            {
                lock (_lock)
                {
                    return Ticket(request.ContentType, body);
                }
            }
            if (query["api_key"] != ApiKey || query["api_secret"] != ApiSecret)
            {
                return (401, Message("Invalid api_key or api_secret"));
            }
            lock (_lock)
            {
                if (FailOnce == $"{path}?page={query["page"]}")
                {
                    FailOnce = null;
                    return (500, Message("The request failed"));
                }
                switch ((request.HttpMethod, path))
                {
                    case ("GET", "school_systems/last_updated_time"):
                        return (200, SyncStatus());
                    case ("GET", "ready_to_sync_students"):
                        return (200, new JArray(ReadyToSyncStudents));
                    case ("GET", "database_status"):
                        return (200, new JObject { ["is_ready"] = IsReady });
                    case ("GET", _):
                        return Page(path, query);
                    case ("POST", "students"):
                    case ("POST", "students/submit_student_courses"):
                        return Upload(body);
                    default:
                        return (404, Message($"No route for {request.HttpMethod} {path}"));
                }
            }
        }

        #endregion

        #region Endpoints

        private JObject SignIn(string email, string password)
        {
            lock (_lock)
            {
                var staff = ListOf("staffs").Find(s => !string.IsNullOrEmpty(password) && (string)s["password"] == password
                    && string.Equals((string)s["email"], email?.Trim(), StringComparison.OrdinalIgnoreCase));
                if (staff == null)
                {
                    return new JObject { ["is_success"] = false, ["error_code"] = "e401" };
                }
                return new JObject
                {
                    ["is_success"] = true,
                    ["api_key"] = ApiKey,
                    ["api_secret"] = ApiSecret,
                    ["first_name"] = (string)staff["first_name"],
                    ["last_name"] = (string)staff["last_name"],
                    ["app_latest_version"] = AppLatestVersion,
                    ["app_minimum_version"] = AppMinimumVersion,
                    ["enable_offer_contract"] = EnableOfferContract,
                    ["received_dates"] = new JArray(ReceivedDates),
                };
            }
        }

        private (int, JToken) Page(string path, NameValueCollection query)
        {
            var page = int.TryParse(query["page"], out var p) && p > 0 ? p : 1;
            var perList = int.TryParse(query["per_list"], out var m) && m > 0 ? m : 1000;
            var since = ToDate(query["updated_after"]);
            if (!string.IsNullOrEmpty(query["updated_after"]) && since == null)
            {
                return (400, Message($"updated_after is not a date: {query["updated_after"]}"));
            }
            var records = _lists.TryGetValue(path, out var list) ? list.Where(r => since == null || ToDate(r["updated_at"]) > since).ToList() : new List<JObject>();
            // A student's rows of these lists go together: the app replaces all of a student's rows with what it gets.
            if (since != null && list != null && PerStudentLists.Contains(path))
            {
                var students = records.Select(r => (string)r["student_id"]).Where(id => !string.IsNullOrEmpty(id)).ToList();
                records = list.Where(r => records.Contains(r) || students.Contains((string)r["student_id"])).ToList();
            }
            return (200, new JObject
            {
                ["page"] = page,
                ["total_page"] = (records.Count + perList - 1) / perList,
                ["total_records"] = records.Count,
                ["data"] = new JArray(records.Skip((page - 1) * perList).Take(perList).Select(Public)),
            });
        }

        private JObject SyncStatus()
        {
            var status = (JObject)Polling.DeepClone();
            foreach (var (app, aplus, paths) in StatusKinds)
            {
                status[app] = Format(paths.Max(p => _appChanges.TryGetValue(p, out var at) ? at : (DateTime?)null));
                status[aplus] = Format(paths.Max(p => _aplusChanges.TryGetValue(p, out var at) ? at : (DateTime?)null));
            }
            status["server_time"] = Format(DateTime.UtcNow);
            status["last_reset_at"] = Format(LastResetAt);
            status["last_reset_settings_at"] = Format(LastResetSettingsAt);
            return status;
        }

        private (int, JToken) Upload(byte[] body)
        {
            JObject lists;
            try
            {
                lists = ParseObject(Encoding.UTF8.GetString(body));
            }
            catch (JsonException)
            {
                return (400, Message("The body must be a JSON object of lists of records"));
            }
            var wrong = lists.Properties().FirstOrDefault(l => !(l.Value is JArray records) || records.Any(r => !(r is JObject)));
            if (wrong != null)
            {
                return (400, Message($"'{wrong.Name}' must be an array of records"));
            }
            var answer = new JObject();
            // Deleted objects name records to remove, each leaving a deleted_objects record for downloads elsewhere.
            foreach (var deleted in lists[DeletedObjects]?.OfType<JObject>() ?? Enumerable.Empty<JObject>())
            {
                var path = ObjectTypes.FirstOrDefault(t => t.Value == (string)deleted["object_type"]).Key;
                foreach (var id in path == null ? Enumerable.Empty<string>() : deleted["object_ids"]?.Values<string>() ?? Enumerable.Empty<string>())
                {
                    if (Delete(path, id))
                    {
                        // The app's deletion moves the app time too; the server's time, which every app reads for
                        // deleted objects, moved with the delete.
                        Changed(_appChanges, DeletedObjects, ListOf(DeletedObjects).Last());
                    }
                }
            }
            // Records sent with one student and no student_id (a new student's grades and telephones) are that student's.
            string studentId = null;
            foreach (var list in lists.Properties().Where(l => l.Name != DeletedObjects).OrderBy(l => l.Name != "students"))
            {
                answer[list.Name] = new JArray(list.Value.Select(r =>
                {
                    if (studentId != null && string.IsNullOrEmpty((string)r["student_id"]))
                    {
                        r["student_id"] = studentId;
                    }
                    return Public(Changed(_appChanges, list.Name, Upsert(list.Name, (JObject)r, false)));
                }));
                studentId = list.Name == "students" && list.Value.Count() == 1 ? (string)answer[list.Name][0]["id"] : studentId;
            }
            foreach (var id in Properties(answer).Where(l => l.Name == "students").SelectMany(l => l.Value).Select(s => (string)s["aplus_id"]))
            {
                if (!string.IsNullOrEmpty(id) && !ReadyToSyncStudents.Contains(id))
                {
                    ReadyToSyncStudents.Add(id);
                }
            }
            return (200, answer);
        }

        private (int, JToken) Ticket(string contentType, byte[] body)
        {
            var boundary = Regex.Match(contentType ?? "", "boundary=\"?([^\";]+)\"?").Groups[1].Value;
            if (boundary.Length == 0)
            {
                return (400, Message("Expected multipart/form-data"));
            }
            // A leading CRLF lets the first delimiter match like the others.
            var data = new byte[] { 13, 10 }.Concat(body).ToArray();
            var delimiter = Encoding.ASCII.GetBytes("\r\n--" + boundary);
            var ticket = new SupportTicket();
            var position = IndexOf(data, delimiter, 0);
            while (position >= 0)
            {
                var start = position + delimiter.Length;
                if (start + 2 > data.Length || (data[start] == '-' && data[start + 1] == '-'))
                {
                    break;
                }
                start += 2;
                var next = IndexOf(data, delimiter, start);
                var headerEnd = IndexOf(data, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
                if (next < 0 || headerEnd < 0 || headerEnd > next)
                {
                    return (400, Message("Malformed multipart body"));
                }
                var headers = Encoding.UTF8.GetString(data, start, headerEnd - start);
                var content = data[(headerEnd + 4)..next];
                var name = HeaderAttribute(headers, "name");
                var fileName = HeaderAttribute(headers, "filename");
                if (fileName != null)
                {
                    ticket.Files.Add(new TicketFile(name, fileName, content));
                }
                else
                {
                    ticket.Fields[name ?? ""] = Encoding.UTF8.GetString(content);
                }
                position = next;
            }
            SupportTickets.Add(ticket);
            return (200, new JObject { ["status"] = "success" });
        }

        #endregion

        #region Helpers

        private static JObject ParseObject(string json)
        {
            using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
            {
                return JObject.Load(reader);
            }
        }

        private static IEnumerable<JProperty> Properties(JToken token) => (token as JObject)?.Properties() ?? Enumerable.Empty<JProperty>();

        // What lists and uploads send back: the record without its stand-in password.
        private static JObject Public(JObject record)
        {
            var copy = (JObject)record.DeepClone();
            copy.Remove("password");
            return copy;
        }

        private static JObject Message(string message) => new JObject { ["message"] = message };

        private static JToken Format(DateTime? date) => date == null ? JValue.CreateNull() : new JValue(date.Value.ToString(DateFormat, CultureInfo.InvariantCulture));

        private static DateTime? ToDate(JToken token)
        {
            if (token?.Type == JTokenType.Date)
            {
                var date = token.Value<DateTime>();
                return date.Kind == DateTimeKind.Local ? date.ToUniversalTime() : DateTime.SpecifyKind(date, DateTimeKind.Utc);
            }
            return token?.Type == JTokenType.String ? ToDate((string)token) : null;
        }

        private static DateTime? ToDate(string text)
        {
            return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var date) ? date : null;
        }

        private static int IndexOf(byte[] data, byte[] pattern, int start)
        {
            var index = data.AsSpan(start).IndexOf(pattern);
            return index < 0 ? -1 : index + start;
        }

        private static string HeaderAttribute(string headers, string key)
        {
            var match = Regex.Match(headers, $@"(?:^|;)\s*{key}=(?:""([^""]*)""|([^;\r\n]*))", RegexOptions.Multiline | RegexOptions.IgnoreCase);
            return !match.Success ? null : match.Groups[1].Success ? match.Groups[1].Value : match.Groups[2].Value.Trim();
        }

        #endregion
    }

    /// <summary>
    /// A support ticket as posted: its text fields and files.
    /// </summary>
    public sealed class SupportTicket
    {
        /// <summary>
        /// The text fields by name (subject, message, category, teacher fields, ...).
        /// </summary>
        public Dictionary<string, string> Fields { get; } = new Dictionary<string, string>();

        /// <summary>
        /// The attached files.
        /// </summary>
        public List<TicketFile> Files { get; } = new List<TicketFile>();
    }

    /// <summary>
    /// A file of a support ticket: its form field (support_form_files[]), file name and content.
    /// </summary>
    public sealed record TicketFile(string Field, string FileName, byte[] Content);
}
