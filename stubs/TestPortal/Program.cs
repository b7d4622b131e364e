// Stands in for the ObviVan web API server (student services, practice tests, the validation-tool
// services under ObviVanTWS4/, the geo-IP lookup), the sample-document server and the web site's
// pages that the client shows in its windows (ObviVan4/ and ObviVanClientQuestions/: test and
// project results, project task lists, question help, validation-tool instructions and the static
// tips pages in tips/<lang>/), reached through RALBETO.Client.Common.Global.ClientUri, WebApiBaseUri,
// DocumentServerBaseUrl and WebSiteBaseUri. The pages the client opens in the outside browser are
// not served. It listens on the loopback address only and answers from seed.xml beside it plus what
// clients send: sign-ins are checked, codes are activated, runs create user tests, saves and
// completions are stored and read back. Usage: TestPortal.exe <port> [--secret <s>]
// With --secret every /api/ request must carry the HMAC signature of
// RALBETO.Client.Data.Handlers.HmacAuthenticationDelegatingHandler made with the same secret.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TestPortal
{
    internal class UserTestRecord
    {
        public long Id, StudentId, CodeId, CurrentQuestionId, Score;
        public XElement Test;
        public int Attempt, Hrs, Min, Sec, StatusScore, Status; // Status: 1 in process, 2 completed
        public DateTime Started;
        public XElement Guide;
    }

    internal static class Program
    {
        private static XElement _seed;
        private static string _secret, _docsRoot, _tipsRoot;
        private static readonly List<UserTestRecord> UserTests = new List<UserTestRecord>();
        private static long _nextUserTestId = 5000, _nextUserCodeId = 900;
        private static readonly object Gate = new object();

        private static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out var port))
            {
                Console.Error.WriteLine("usage: TestPortal.exe <port> [--secret <s>]");
                return 2;
            }
            var i = Array.IndexOf(args, "--secret");
            if (i > 0 && i + 1 < args.Length) _secret = args[i + 1];
            var baseDir = AppDomain.CurrentDomain.BaseDirectory;
            _seed = XElement.Load(Path.Combine(baseDir, "seed.xml"));
            _docsRoot = Path.Combine(baseDir, "docs");
            _tipsRoot = Path.Combine(baseDir, "tips");

            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Console.WriteLine($"TestPortal listening on http://127.0.0.1:{port}/");
            while (true)
            {
                var ctx = listener.GetContext();
                System.Threading.Tasks.Task.Run(() => Serve(ctx));
            }
        }

        private static void Serve(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            try
            {
                byte[] body;
                using (var ms = new MemoryStream()) { req.InputStream.CopyTo(ms); body = ms.ToArray(); }
                var raw = req.RawUrl;
                var q = raw.IndexOf('?');
                var path = Uri.UnescapeDataString(q < 0 ? raw : raw.Substring(0, q)).Trim('/');
                var query = q < 0 ? "" : raw.Substring(q + 1);
                Console.WriteLine($"{req.HttpMethod} {raw}");
                if (path.StartsWith("docs/")) { ServeFile(ctx, _docsRoot, path.Substring(5), "application/octet-stream"); return; }
                var tips = path.IndexOf("/Tips/", StringComparison.Ordinal);
                if (tips > 0) { ServeFile(ctx, _tipsRoot, path.Substring(tips + 6), "text/html"); return; }
                Reply r;
                if (!path.StartsWith("api/"))
                {
                    lock (Gate) r = Page(path, query);
                    Send(ctx, r.Status, r.Type, r.Text);
                    return;
                }
                // The geo-IP lookup stands for an outside service, which the client calls unsigned.
                if (_secret != null && path != "api/GeoIp/Ip" && !SignatureValid(req, raw, body)) { Send(ctx, 401, "text/plain", "signature refused"); return; }
                lock (Gate) r = Route(req.HttpMethod, path.Substring(4).Split('/'), query, body, req);
                Send(ctx, r.Status, r.Type, r.Text);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                try { Send(ctx, 500, "text/plain", ex.Message); } catch { }
            }
        }

        private struct Reply { public int Status; public string Type, Text; }
        private static Reply Xml(XElement x) => new Reply { Status = 200, Type = "application/xml", Text = x.ToString(SaveOptions.DisableFormatting) };
        private static Reply Json(object o) => new Reply { Status = 200, Type = "application/json", Text = o is string s ? s : JsonConvert.SerializeObject(o) };
        private static Reply NotFound(string why) => new Reply { Status = 404, Type = "text/plain", Text = why };
        private static Reply Forbidden(string why) => new Reply { Status = 403, Type = "text/plain", Text = why };
        // The reply for a record that was looked up: 404 when there is none.
        private static Reply Found<T>(T record, string what, Func<T, Reply> reply) where T : class =>
            record == null ? NotFound("no such " + what) : reply(record);
        // An XElement as Json.NET's XmlNodeConverter writes it, so that XElement members of the
        // client's wrapper types read it back.
        private static JRaw XJson(XElement x) => x == null ? null : new JRaw(JsonConvert.SerializeXNode(x));

        private static void Send(HttpListenerContext ctx, int status, string type, string text) =>
            Send(ctx, status, type + "; charset=utf-8", new UTF8Encoding(false).GetBytes(text ?? ""));

        private static void Send(HttpListenerContext ctx, int status, string type, byte[] bytes)
        {
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = type;
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        private static void ServeFile(HttpListenerContext ctx, string root, string relative, string type)
        {
            var full = Path.GetFullPath(Path.Combine(root, relative.Replace('/', Path.DirectorySeparatorChar)));
            if (!full.StartsWith(Path.GetFullPath(root)) || !File.Exists(full)) { Send(ctx, 404, "text/plain", "no such file"); return; }
            Send(ctx, 200, type, File.ReadAllBytes(full));
        }

        // Authorization: amx {appId}:{base64 HMAC-SHA256}:{nonce}:{unix seconds}; the HMAC covers
        // appId, method, lower-case path and query, time stamp, nonce and the Base64 MD5 of the body.
        private static bool SignatureValid(HttpListenerRequest req, string rawUrl, byte[] body)
        {
            var auth = req.Headers["Authorization"];
            if (auth == null || !auth.StartsWith("amx ")) return false;
            var parts = auth.Substring(4).Split(':');
            if (parts.Length != 4 || !long.TryParse(parts[3], out var ts)) return false;
            if (Math.Abs(DateTimeOffset.UtcNow.ToUnixTimeSeconds() - ts) > 300) return false;
            string bodyHash;
            using (var md5 = MD5.Create()) bodyHash = body.Length == 0 ? "" : Convert.ToBase64String(md5.ComputeHash(body));
            var data = parts[0] + req.HttpMethod.ToUpperInvariant() + rawUrl.ToLowerInvariant() + parts[3] + parts[2] + bodyHash;
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(_secret)))
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(data))) == parts[1];
        }

        private static string Arg(string query, string name)
        {
            foreach (var p in query.Split('&'))
            {
                var e = p.IndexOf('=');
                if (e > 0 && p.Substring(0, e) == name) return Uri.UnescapeDataString(p.Substring(e + 1));
            }
            return null;
        }

        private static long L(string s) => long.TryParse(s, out var v) ? v : -1;
        private static string A(XElement x, string n) => (string)x.Attribute(n) ?? "";
        private static IEnumerable<XElement> Seed(string list) => _seed.Element(list).Elements();
        private static XElement ById(string list, long id) => Seed(list).FirstOrDefault(e => L(A(e, "id")) == id);
        private static XElement Student(long id) => ById("students", id);
        private static XElement Test(long id) => ById("tests", id);
        private static UserTestRecord UserTest(long? id) => UserTests.FirstOrDefault(u => u.Id == id);
        private static IEnumerable<XElement> QuestionsOf(XElement test) => Seed("questions").Where(x => A(x, "testId") == A(test, "id"));
        private static XElement ProductOf(XElement test) => ById("products", L(A(test, "productId")));
        private static XElement CategoryOf(XElement product) => ById("categories", L(A(product, "categoryId")));
        private static string ModeName(string mode) => mode == "1" ? "Training" : mode == "2" ? "Testing" : "Both";
        private static bool Expired(XElement code) => DateTime.Parse(A(code, "expiration"), CultureInfo.InvariantCulture) < DateTime.Today;
        private static IEnumerable<XElement> Activations(long studentId) => Seed("activations").Where(a => L(A(a, "studentId")) == studentId);
        private static XElement Code(long codeId) => Seed("codes").FirstOrDefault(c => L(A(c, "codeId")) == codeId);
        private static int UsedRuns(long studentId, long codeId) => UserTests.Count(u => u.StudentId == studentId && u.CodeId == codeId);
        private static IEnumerable<XElement> TestsOfCode(XElement code) =>
            Seed("tests").Where(t => A(code, "products").Split(' ').Contains(A(t, "productId")));

        private static Reply Route(string verb, string[] s, string query, byte[] body, HttpListenerRequest req)
        {
            var route = string.Join("/", s.TakeWhile(p => !char.IsDigit(p.FirstOrDefault())));
            var ids = s.Skip(route.Split('/').Length).Select(L).ToArray();
            JObject json = body.Length > 0 && body[0] == (byte)'{' ? JObject.Parse(Encoding.UTF8.GetString(body)) : null;
            switch (verb + " " + route)
            {
                case "GET GeoIp/Ip": return new Reply { Status = 200, Type = "text/plain", Text = req.RemoteEndPoint.Address.ToString() };
                case "POST Authentication/Student": return AuthenticateStudent(json);
                case "GET AccessCode/Activated": return ActivatedCodes(ids[0]);
                case "GET AccessCode/PracticeTests":
                    {
                        var code = Code(ids[0]);
                        if (code == null || !Activations(ids[1]).Any(a => L(A(a, "codeId")) == ids[0])) return Forbidden("code not activated by this student");
                        return Json(new { Data = XJson(Catalogue(TestsOfCode(code))) });
                    }
                case "GET AccessCode/Validate": return ValidateCode(ids[0], query);
                case "GET Ralbeto/SampleDocuments/Test": return Found(Test(ids[0]), "test", t => Json(DocList(t)));
                case "GET Ralbeto/SampleDocuments/Question": return Found(ById("questions", ids[0]), "question", x => Json(DocList(x)));
                case "GET Ralbeto/Statistics":
                    if (Student(ids[0]) == null) return NotFound("no such student");
                    return Xml(new XElement("statistics", new XElement("c",
                        new XAttribute("tests", UserTests.Count(u => u.StudentId == ids[0] && u.Status == 1)),
                        new XAttribute("codes", Activations(ids[0]).Count()))));
                case "GET Ralbeto/Updates": return SearchUpdate(Arg(query, "version"));
                case "GET Ralbeto/FeedbackCategories": return Json(Seed("feedbackCategories").Select(c => c.Value).ToList());
                case "GET PracticeTest/TrialTests": return Json(new { Data = XJson(Catalogue(Seed("tests").Where(t => A(t, "trial") == "1"))) });
                case "GET PracticeTest/RunNew": return RunNew(ids[0], ids[1], ids[2], Arg(query, "ada") == "True");
                // A trial runs 3 minutes, as TestSelection shows it.
                case "GET PracticeTest/RunTrial": return Found(TrialTest(ids[0]), "trial test", t => Xml(Run(t, new UserTestRecord { Min = 3 })));
                case "GET PracticeTest/Note":
                    return Found(Test(ids[0]), "test", t => Xml(A(t, "note") == "" ? new XElement("nil") : new XElement("notes", new XElement("note", new XAttribute("Text", A(t, "note"))))));
                case "GET PracticeTest/Questions/TestTaken":
                    return Found(UserTest(ids[0]), "user test", ut =>
                    {
                        var order = ut.Guide.Elements("question").Select(g => A(g, "id")).ToList();
                        return Json(QuestionsOf(ut.Test).OrderBy(x => order.IndexOf(A(x, "id"))).Select(QuestionRow));
                    });
                case "GET PracticeTest/Questions/Trial": return Found(TrialTest(ids[0]), "trial test", t => Json(QuestionsOf(t).Select(QuestionRow)));
                case "GET PracticeTest/SavedTestData": return Found(UserTest(ids[0]), "user test", ut => Xml(new XElement("saved", TestData(ut.Test, ut))));
                case "GET PracticeTest/SavedTests": return SavedTests(ids[0]);
                case "GET PracticeTest/Guide/Trial": return Found(TrialTest(ids[0]), "trial test", t => Xml(NewGuide(t, QuestionsOf(t))));
                case "GET PracticeTest/Guide/UserTest": return Found(UserTest(ids[0]), "user test", ut => Xml(ut.Guide));
                case "POST PracticeTest/Save": return Store(json, false);
                case "POST PracticeTest/Complete": return Store(json, true);
                // Validation-tool services
                case "POST ObviVanTWS4/Tester/Authenticate":
                    {
                        var t = Seed("testers").FirstOrDefault(x => string.Equals(A(x, "email"), (string)json?["EmailAddress"], StringComparison.OrdinalIgnoreCase) && A(x, "pass") == (string)json["Password"]);
                        return Json(t == null
                            ? new { FirstName = "", LastName = "", EmailAddress = "", Password = "", CanUpdate = false }
                            : new { FirstName = A(t, "firstName"), LastName = A(t, "lastName"), EmailAddress = A(t, "email"), Password = A(t, "pass"), CanUpdate = A(t, "canUpdate") == "1" });
                    }
                case "POST ObviVanTWS4/Tester/CanUpdate":
                    return Json(Seed("testers").Any(t => A(t, "pass") == (string)json?["Password"] && A(t, "canUpdate") == "1"));
                case "GET ObviVanTWS4/Cultures": return Json(Seed("cultures").Select(c => new { Id = L(A(c, "id")), Name = A(c, "name"), Prefix = A(c, "prefix") }));
                case "GET ObviVanTWS4/Categories": return Json(Seed("categories").Select(c => new { Id = L(A(c, "id")), Name = A(c, "name"), Version = L(A(c, "version")) }));
                case "GET ObviVanTWS4/Products": return Json(Seed("products").Where(p => L(A(p, "categoryId")) == ids[0]).Select(p => new { Id = L(A(p, "id")), Name = A(p, "name") }));
                case "GET ObviVanTWS4/Tests":
                    return Json(Seed("tests").Where(t => L(A(t, "productId")) == ids[0] && L(A(t, "mode")) == ids[1])
                        .Select(t => new { Id = L(A(t, "id")), Name = A(t, "name"), TemplateFolder = A(t, "folder") }));
                case "GET ObviVanTWS4/TestType":
                    {
                        var test = Test(ids[0]);
                        return Json(test == null ? -1 : L(A(test, "typeTest")));
                    }
                case "GET ObviVanTWS4/QuestionNames":
                    return Found(Test(ids[0]), "test", t => Json(QuestionsOf(t).Select(x => new { Id = L(A(x, "id")), Name = A(x, "name"), Version = L(A(x, "ver")) })));
                case "GET ObviVanTWS4/QuestionInfo":
                    {
                        var question = ById("questions", ids[0]);
                        if (question == null || ById("cultures", ids[1]) == null) return NotFound("no such question or language");
                        return Json(QuestionRow(question));
                    }
                case "GET ObviVanTWS4/RunTest": return Found(Test(ids[0]), "test", t => Xml(Run(t, null)));
                case "POST ObviVanTWS4/QuestionsFromGuide": return Found(Test(ids[0]), "test", t => Json(GuideQuestions(t, json).Select(QuestionRow)));
                case "POST ObviVanTWS4/GuideFromUserTest": return Found(Test(ids[0]), "test", t => Xml(NewGuide(t, GuideQuestions(t, json))));
                case "POST ObviVanTWS4/UpdateScript/Live": return UpdateScript(json, "script");
                case "POST ObviVanTWS4/UpdateScript/Mirror": return UpdateScript(json, "mirrorScript");
            }
            return NotFound("no such route: " + verb + " " + string.Join("/", s));
        }

        // The site's pages that the client shows in its windows, as plain HTML.
        private static Reply Page(string path, string query)
        {
            switch (path)
            {
                case "ObviVan4/TestResults.aspx":
                case "ObviVan4/ProjectResults.aspx":
                    return Found(UserTests.FirstOrDefault(u => u.Id == L(Arg(query, "id")) && u.Status == 2), "completed user test", ResultsPage);
                case "ObviVan4/ProjectInstructions.aspx":
                case "ObviVan4/ProjectInstructionsV2.aspx":
                case "ObviVanClientQuestions/ProjectInstructions.aspx":
                case "ObviVanClientQuestions/ProjectInstructionsV2.aspx":
                    return Found(Test(L(Arg(query, "tid"))), "test", t => Html(A(t, "name"),
                        string.Concat(QuestionsOf(t).Select(x => "<h4>" + WebUtility.HtmlEncode(A(x, "name")) + "</h4>" + Tasks(x, true))) + TaskScript));
                case "ObviVan4/QuestionHelp.aspx":
                case "ObviVanClientQuestions/GetInstructions.aspx":
                    return Found(ById("questions", L(Arg(query, "qid"))), "question", x => Html(A(x, "name"), Tasks(x, false)));
            }
            return NotFound("no such page");
        }

        private static Reply Html(string title, string body) => new Reply
        {
            Status = 200, Type = "text/html",
            Text = $"<html><head><title>{WebUtility.HtmlEncode(title)}</title></head><body><h3>{WebUtility.HtmlEncode(title)}</h3>{body}</body></html>"
        };

        // A question's instruction texts (HTML), each with a checkbox on the project task list.
        private static string Tasks(XElement question, bool boxes) => string.Concat(question.Element("instructions").Elements("i").Select(i =>
            "<div>" + (boxes ? $"<input type=\"checkbox\" id=\"t{A(question, "id")}-{A(i, "Id")}\" onclick=\"store()\"> " : "") + A(i, "InstructionText") + "</div>"));

        // The ticked tasks' ids, comma separated, restored and stored through the project runner's
        // ScriptingHelper (window.external); the validation tool gives no such object.
        private const string TaskScript = "<script>function boxes(){return document.getElementsByTagName('input');}" +
            "function store(){var v=[],b=boxes();for(var i=0;i<b.length;i++)if(b[i].checked)v.push(b[i].id);try{window.external.SetSavedValues(v.join(','));}catch(e){}}" +
            "window.onload=function(){var s='';try{s=','+window.external.GetSavedValues()+',';}catch(e){}" +
            "var b=boxes();for(var i=0;i<b.length;i++)b[i].checked=s.indexOf(','+b[i].id+',')>=0;};</script>";

        // The score and pass or fail the client posted, the pass mark and each question's points in the stored guide.
        private static Reply ResultsPage(UserTestRecord ut) => Html(A(ut.Test, "name"),
            $"<p>Score: {ut.Score} pts. Pass mark: {A(ut.Test, "minScore")} pts. {(ut.StatusScore == 1 ? "Passed" : "Failed")}</p><table>" +
            string.Concat(ut.Guide.Elements("question").Select(g => $"<tr><td>{WebUtility.HtmlEncode((string)ById("questions", L(A(g, "id")))?.Attribute("name") ?? A(g, "id"))}</td>" +
                $"<td>{g.Elements("point").Count(p => A(p, "isCorrect") == "1")} / {g.Elements("point").Count()}</td></tr>")) + "</table>");

        private static Reply AuthenticateStudent(JObject b)
        {
            var st = Seed("students").FirstOrDefault(x => string.Equals(A(x, "user"), (string)b?["Uname"], StringComparison.OrdinalIgnoreCase) && A(x, "pass") == (string)b["Pass"]);
            if (st == null)
                return Json(new { Message = new { Success = 0, MessageSuccess = "The user name or password is not correct." }, Data = (object)null });
            return Json(new { Message = new { Success = 1, MessageSuccess = "Welcome " + A(st, "firstName") }, Data = new { Id = L(A(st, "id")), FirstName = A(st, "firstName"), LastName = A(st, "lastName") } });
        }

        private static Reply ActivatedCodes(long studentId)
        {
            if (Student(studentId) == null) return NotFound("no such student");
            var x = new XElement("codes");
            foreach (var a in Activations(studentId))
            {
                var c = Code(L(A(a, "codeId")));
                var used = UsedRuns(studentId, L(A(c, "codeId")));
                x.Add(new XElement("code",
                    new XElement("codeId", A(c, "codeId")), new XElement("userCodeId", A(a, "userCodeId")), new XElement("code", A(c, "code")),
                    new XElement("typeCodeId", A(c, "typeCodeId")), new XElement("mode", A(c, "mode")), new XElement("isAssociate", "0"),
                    new XElement("reviewResults", A(c, "reviewResults")), new XElement("ucExpirationDate", A(c, "expiration")),
                    new XElement("userCodeAvailable", L(A(c, "uses")) - used), new XElement("userCodeUsed", used),
                    new XElement("assocProdId", A(c, "products").Split(' ')[0]), new XElement("isProctor", A(c, "isProctor")), new XElement("isADA", A(c, "isADA"))));
            }
            return Xml(x);
        }

        // The code is the last query argument and is taken to the end of the address, so that
        // '&' or '=' typed inside it stay part of it.
        private static Reply ValidateCode(long studentId, string query)
        {
            if (Student(studentId) == null) return NotFound("no such student");
            var at = query.IndexOf("code=", StringComparison.Ordinal);
            var typed = at < 0 ? "" : Uri.UnescapeDataString(query.Substring(at + 5)).Trim();
            var code = Seed("codes").FirstOrDefault(c => string.Equals(A(c, "code"), typed, StringComparison.OrdinalIgnoreCase));
            string msgId, msg;
            XElement activation = null;
            if (code == null) { msgId = "#VC001"; msg = "The access code is not valid."; }
            else if (Expired(code)) { msgId = "#VC002"; msg = "The access code has expired."; }
            else
            {
                activation = Activations(studentId).FirstOrDefault(a => A(a, "codeId") == A(code, "codeId"));
                if (activation == null)
                {
                    activation = new XElement("activation", new XAttribute("studentId", studentId), new XAttribute("codeId", A(code, "codeId")), new XAttribute("userCodeId", ++_nextUserCodeId));
                    _seed.Element("activations").Add(activation);
                }
                msgId = "#VC000"; msg = "The access code is active.";
            }
            var used = code == null ? 0 : UsedRuns(studentId, L(A(code, "codeId")));
            return Xml(new XElement("validation", new XElement("data", new XAttribute("msgId", msgId), new XAttribute("msg", msg),
                new XAttribute("codeId", activation == null ? "0" : A(code, "codeId")), new XAttribute("userCodeId", activation == null ? "0" : A(activation, "userCodeId")),
                new XAttribute("available", activation == null ? 0 : L(A(code, "uses")) - used), new XAttribute("used", used),
                new XAttribute("isADA", code == null ? "0" : A(code, "isADA")))));
        }

        private static XElement Catalogue(IEnumerable<XElement> tests)
        {
            var list = tests.ToList();
            var products = list.Select(ProductOf).Distinct().Select(p => new XElement("Product",
                new XAttribute("productId", A(p, "id")), new XAttribute("product", A(p, "name")), new XAttribute("category", A(CategoryOf(p), "name")),
                new XAttribute("version", A(p, "version")), new XAttribute("mode", ModeName(A(p, "mode")))));
            return new XElement("catalogue", new XElement("Products", products), new XElement("Tests", list.Select(t => new XElement("Test",
                new XAttribute("testId", A(t, "id")), new XAttribute("testName", A(t, "name")), new XAttribute("productId", A(t, "productId")),
                new XAttribute("product", A(ProductOf(t), "name")), new XAttribute("version", A(ProductOf(t), "version")), new XAttribute("mode", ModeName(A(t, "mode"))),
                new XAttribute("totQuestions", QuestionsOf(t).Count()), new XAttribute("hrs", A(t, "hrs")), new XAttribute("min", A(t, "min")),
                new XAttribute("sec", A(t, "sec")), new XAttribute("minScore", A(t, "minScore")), new XAttribute("multiApp", A(t, "multiApp")),
                new XAttribute("typeTest", A(t, "typeTest")), new XAttribute("templateFolder", A(t, "folder"))))));
        }

        private static IEnumerable<object> DocList(XElement owner)
        {
            var folder = A(owner, "folder");
            return owner.Element("sampleDocs").Elements("doc").Select(d => new { FilePath = folder + "/" + d.Value });
        }

        private static XElement TrialTest(long id)
        {
            var t = Test(id);
            return t != null && A(t, "trial") == "1" ? t : null;
        }

        private static object QuestionRow(XElement x) => new
        {
            Id = L(A(x, "id")), App = A(x, "app"), Ver = L(A(x, "ver")), Name = A(x, "name"), Script = x.Element("script").Value,
            SampleDocs = x.Element("sampleDocs").ToString(SaveOptions.DisableFormatting),
            Instructions = x.Element("instructions").ToString(SaveOptions.DisableFormatting), SampleDocsFolder = A(x, "folder")
        };

        // The guide's id is the test's (ProjectTestRunner reads it for a resumed test).
        private static XElement NewGuide(XElement test, IEnumerable<XElement> questions) =>
            new XElement("guide", new XAttribute("id", A(test, "id")), questions.Select((x, n) => new XElement("question", new XAttribute("id", A(x, "id")), new XAttribute("displayOrder", n + 1),
                new XAttribute("current", n == 0 ? 1 : 0), new XAttribute("looked", 0), new XAttribute("marked", 0), new XAttribute("isCorrect", 0),
                new XAttribute("answered", 0), new XAttribute("skipped", 0), new XAttribute("lck", 0),
                new XAttribute("correct", 0), new XAttribute("obtained", 0),
                x.Element("instructions").Elements("i").Select(i => new XElement("point", new XAttribute("id", A(i, "Id")), new XAttribute("isCorrect", 0), new XAttribute("lck", 0))))));

        // The questions of the test that the posted guide lists (all of them without a guide).
        private static IEnumerable<XElement> GuideQuestions(XElement test, JObject b)
        {
            var text = (string)b?["Guide"];
            if (string.IsNullOrWhiteSpace(text)) return QuestionsOf(test);
            var chosen = new HashSet<string>(XElement.Parse(text).Elements("q").Select(e => A(e, "id")));
            return QuestionsOf(test).Where(x => chosen.Contains(A(x, "id")));
        }

        private static XElement Run(XElement test, UserTestRecord ut) => new XElement("run", new XElement("test", TestData(test, ut)));

        // test/data as RunNew, RunTrial, RunTest and SavedTestData give it; ut is null for a run
        // without a user test. A project's documents and points carry the names UserTest.AddSampleDocs
        // and ProjectFeedback read (the documents are the project's templates).
        private static XElement TestData(XElement t, UserTestRecord ut)
        {
            var p = ProductOf(t);
            var questions = QuestionsOf(t).ToList();
            var project = A(t, "typeTest") == "4" || A(t, "typeTest") == "6";
            var code = ut == null ? null : Code(ut.CodeId);
            var data = new XElement("data",
                new XAttribute("testId", A(t, "id")), new XAttribute("testName", A(t, "name")), new XAttribute("product", A(p, "name")),
                new XAttribute("category", A(CategoryOf(p), "name")), new XAttribute("version", A(p, "version")), new XAttribute("folder", A(t, "folder")),
                new XAttribute("type", A(t, "typeTest")), new XAttribute("status", ut?.Status ?? 0), new XAttribute("mode", A(t, "mode")),
                new XAttribute("minScore", A(t, "minScore")), new XAttribute("questions", questions.Count),
                new XAttribute("current", ut != null && ut.CurrentQuestionId > 0 ? ut.CurrentQuestionId : L(questions.Select(x => A(x, "id")).FirstOrDefault())),
                new XAttribute("hrs", ut?.Hrs.ToString() ?? A(t, "hrs")), new XAttribute("min", ut?.Min.ToString() ?? A(t, "min")), new XAttribute("sec", ut?.Sec.ToString() ?? A(t, "sec")),
                new XAttribute("attempt", ut?.Attempt ?? 0), new XAttribute("maxAttempt", code == null ? 0 : L(A(code, "uses"))),
                new XAttribute("canReview", code == null ? "0" : A(code, "reviewResults")),
                new XElement("sampleDocs", new XElement("sampledocs", t.Element("sampleDocs").Elements("doc").Select(d =>
                    new XElement("doc", new XAttribute("Resource", d.Value), new XAttribute("TypeId", 2), new XAttribute("IsTemp", 1))))));
            if (project)
                data.Add(new XElement("prjPoints", new XElement("points", questions.SelectMany(x => x.Element("instructions").Elements("i").Select(i =>
                    new XElement("p", new XAttribute("QuesId", A(x, "id")), new XAttribute("PntId", A(i, "Id")), new XAttribute("Pnt", Regex.Replace(A(i, "InstructionText"), "<[^>]*>", ""))))))));
            return data;
        }

        private static Reply RunNew(long userId, long testId, long codeId, bool ada)
        {
            string refusal = null;
            var test = Test(testId);
            var code = Code(codeId);
            if (Student(userId) == null) refusal = "Unknown student.";
            else if (test == null) refusal = "Unknown test.";
            else if (code == null || !Activations(userId).Any(a => L(A(a, "codeId")) == codeId)) refusal = "The access code is not active for this student.";
            else if (Expired(code)) refusal = "The access code has expired.";
            else if (!TestsOfCode(code).Contains(test)) refusal = "The access code does not cover this test.";
            else if (UsedRuns(userId, codeId) >= L(A(code, "uses"))) refusal = "No attempts left on this access code.";
            else if (ada && A(code, "isADA") != "1") refusal = "The access code has no ADA tools.";
            if (refusal != null)
                return Json(new { Data = (object)null, Message = new { Success = 0, MessageSuccess = refusal } });
            var ut = new UserTestRecord
            {
                Id = ++_nextUserTestId, StudentId = userId, CodeId = codeId, Test = test, Started = DateTime.Now, Status = 1,
                Attempt = UsedRuns(userId, codeId) + 1, // counted over the code's runs, as maxAttempt is
                Hrs = (int)L(A(test, "hrs")), Min = (int)L(A(test, "min")), Sec = (int)L(A(test, "sec")), Guide = NewGuide(test, QuestionsOf(test))
            };
            UserTests.Add(ut);
            var x = Run(test, ut);
            x.Add(new XElement("Result", new XAttribute("userTestId", ut.Id)));
            return Json(new { Data = XJson(x), Message = new { Success = 1, MessageSuccess = "Test created." } });
        }

        private static Reply SavedTests(long studentId)
        {
            if (Student(studentId) == null) return NotFound("no such student");
            return Xml(new XElement("tests", UserTests.Where(u => u.StudentId == studentId && u.Status == 1).Select(u =>
            {
                var p = ProductOf(u.Test);
                return new XElement("test", new XElement("testResultId", u.Id), new XElement("testId", A(u.Test, "id")),
                    new XElement("testName", A(u.Test, "name")), new XElement("started", u.Started.ToString("s")), new XElement("category", A(CategoryOf(p), "name")),
                    new XElement("product", A(p, "name")), new XElement("version", A(p, "version")), new XElement("typeTest", A(u.Test, "typeTest")),
                    new XElement("attempt", u.Attempt), new XElement("maxAttempt", A(Code(u.CodeId), "uses")));
            })));
        }

        private static Reply Store(JObject b, bool complete)
        {
            var ut = UserTest((long?)b?["userTestId"]);
            if (ut == null) return Json(new { Success = 0, MessageSuccess = "Unknown user test." });
            if (ut.Status == 2) return Json(new { Success = 0, MessageSuccess = "The test is already completed." });
            XElement guide;
            try { guide = XElement.Parse((string)b["guide"]); }
            catch (Exception) { return Json(new { Success = 0, MessageSuccess = "The guide is not valid XML." }); }
            ut.Hrs = (int)b["hrs"]; ut.Min = (int)b["min"]; ut.Sec = (int)b["sec"];
            ut.CurrentQuestionId = (long)b["currentQuestionId"];
            ut.Guide = guide;
            if (!complete) return Json(new { Success = 1, MessageSuccess = "Test saved." });
            ut.Status = 2; ut.Score = (long)b["score"]; ut.StatusScore = (int)b["statusScore"];
            return Json(new { Success = 1, MessageSuccess = "Test completed." });
        }

        private static Reply SearchUpdate(string version)
        {
            var latest = _seed.Element("clientVersion");
            var x = new XElement("updates");
            if (L(A(latest, "Version").Replace(".", "")) > L((version ?? "").Replace(".", "")))
                x.Add(new XElement("u", latest.Attributes().Select(a => new XAttribute(a))));
            return Xml(x);
        }

        private static Reply UpdateScript(JObject b, string target)
        {
            var question = ById("questions", (long?)b?["QuestionId"] ?? -1);
            var user = (string)b?["UserName"] ?? "";
            var tester = Seed("testers").FirstOrDefault(t => (A(t, "firstName") + " " + A(t, "lastName")) == user);
            if (question == null || tester == null || A(tester, "canUpdate") != "1" || string.IsNullOrWhiteSpace((string)b["Script"]))
                return Json(new { Success = false });
            question.SetElementValue(target, (string)b["Script"]);
            return Json(new { Success = true });
        }
    }
}
