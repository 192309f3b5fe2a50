// Stand-in of the REST back end that the app's services (Codes/Services, DocumentsService) call,
// serving the URL templates of Codes/Constants/RestApi.cs in the shapes those services read, and
// of the licence server (RestApi.License), which always refuses.
using System.Globalization;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StubApi;

public static class Backend
{
    /// <summary>The state of the back end started last.</summary>
    public static Db Db { get; private set; }

    public static void Main(string[] args)
    {
        string url = "http://localhost:5005";
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--urls" && i + 1 < args.Length) url = args[i + 1];
            else if (args[i].StartsWith("--urls=")) url = args[i].Substring(7);
        }
        var app = Start(url);
        Console.WriteLine("Api listening on " + string.Join(", ", app.Urls));
        app.WaitForShutdown();
    }

    /// <summary>Builds and starts the back end on url (non-blocking) with db, or a fresh copy of
    /// seed.json beside the program.</summary>
    public static WebApplication Start(string url, Db db = null)
    {
        db ??= Db.Load();
        Db = db;
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory, Args = Array.Empty<string>() });
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls(url);
        var app = builder.Build();
        app.Use(async (c, next) =>
        {
            try { await next(); }
            catch (Exception e) { Console.WriteLine("error: " + e.Message); if (!c.Response.HasStarted) c.Response.StatusCode = 500; }
            finally { Console.WriteLine($"{c.Request.Method} {c.Request.Path}{Uri.UnescapeDataString(c.Request.QueryString.Value ?? "")} {c.Response.StatusCode}"); }
        });
        Map(app, db);
        app.StartAsync().GetAwaiter().GetResult();
        return app;
    }

    static IResult Json(object o, int code = 200) =>
        Results.Content(JsonConvert.SerializeObject(o), "application/json", Encoding.UTF8, code);
    static IResult Ok(object data) => Json(new Result { status = 0, message = "", data = data });
    static IResult Fail(string message) => Json(new Result { status = 1, message = message });

    static async Task<T> Body<T>(HttpContext c)
    {
        using var reader = new StreamReader(c.Request.Body, Encoding.UTF8);
        try { return JsonConvert.DeserializeObject<T>(await reader.ReadToEndAsync()); }
        catch (JsonException) { return default; }
    }

    static string Q(HttpContext c, string name) => c.Request.Query[name].ToString();
    static decimal? Dec(string s) =>
        decimal.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : null;

    /// <summary>Basic credentials: the API user pair of RestApi.getApiUser()/getApiSifre(), or a
    /// driver's TCKN:password (DocumentsService sends Settings.Token, which TokenService builds
    /// from those).</summary>
    static bool BasicOk(HttpContext c, Db db)
    {
        var h = c.Request.Headers.Authorization.ToString();
        if (!h.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase)) return false;
        string pair;
        try { pair = Encoding.UTF8.GetString(Convert.FromBase64String(h.Substring(6).Trim())); }
        catch (FormatException) { return false; }
        if (pair == "YOUR_API_USER:YOUR_API_PASSWORD") return true;
        int i = pair.IndexOf(':');
        return i > 0 && db.Drivers.Any(d => d.TCKN == pair.Substring(0, i) && d.Password == pair.Substring(i + 1));
    }

    static void Map(WebApplication app, Db db)
    {
        // Licence server: no licence is ever granted here.
        app.MapGet("licence/connection", () => Json("Lisans bulunamadı.", 403));

        app.MapPost("token", async (HttpContext c) =>
        {
            var form = c.Request.HasFormContentType ? await c.Request.ReadFormAsync() : null;
            if (form?["grant_type"].ToString() != "password")
                return Json(new { error = "unsupported_grant_type", error_description = "grant_type=password bekleniyor." }, 400);
            string user = c.Request.Headers["username"], pass = c.Request.Headers["password"];
            lock (db)
            {
                if (!db.Drivers.Any(d => d.TCKN == user && d.Password == pass))
                    return Json(new { error = "invalid_grant", error_description = "Kullanıcı adı veya şifre hatalı." }, 400);
                var token = Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N");
                db.IssuedTokens.Add(token);
                return Json(new { access_token = token, token_type = "bearer", expires_in = 86400 });
            }
        });

        app.MapGet("api/drivers/search", (HttpContext c) =>
        {
            lock (db)
            {
                // Only active drivers are found; a passive driver still holds an account for the token.
                var d = db.Drivers.FirstOrDefault(x => x.Status == 1 && x.TCKN == Q(c, "tckn") && x.Password == Q(c, "password"));
                if (d == null) return Fail("TC kimlik no veya şifre hatalı.");
                if (Q(c, "deviceId") != "") d.DeviceId = Q(c, "deviceId");
                var o = JObject.FromObject(d);
                o.Remove("Password");
                return Ok(o);
            }
        });

        app.MapGet("api/drivers/{id:long}/vehicles", (long id) =>
        {
            lock (db)
            {
                if (!db.Drivers.Any(d => d.Id == id)) return Fail("Sürücü bulunamadı.");
                return Ok(db.Vehicles.Where(v => v.Driver_Id == id && !v.IsDeleted).ToList());
            }
        });

        app.MapGet("api/workorders/vehicle/{vehicleId:long}", (HttpContext c, long vehicleId) =>
        {
            var statuses = c.Request.Query["status"].Select(Dec).Where(s => s != null).ToList();
            long? userId = long.TryParse(Q(c, "userId"), out var u) ? u : null;
            lock (db)
                return Ok(db.WorkOrders
                    .Where(w => w.Vehicle_Id == vehicleId && (userId == null || w.User_Id == userId) && (statuses.Count == 0 || statuses.Contains(w.Status)))
                    .OrderBy(w => w.Id).Select(w => db.Order(w, false)).ToList());
        });

        app.MapGet("api/workorders/{id:long}", (long id) =>
        {
            lock (db)
            {
                var w = db.WorkOrders.FirstOrDefault(x => x.Id == id);
                return w == null ? Fail("İş emri bulunamadı.") : Ok(db.Order(w, false));
            }
        });

        app.MapGet("api/workorders/{id:long}/tasks", (long id) =>
        {
            lock (db)
            {
                var w = db.WorkOrders.FirstOrDefault(x => x.Id == id);
                return w == null ? Fail("İş emri bulunamadı.") : Ok(db.Order(w, true));
            }
        });

        app.MapGet("api/workorders/{id:long}/route", (HttpContext c, long id) =>
        {
            lock (db)
            {
                var w = db.WorkOrders.FirstOrDefault(x => x.Id == id);
                if (w == null) return Fail("İş emri bulunamadı.");
                decimal? lat = Dec(Q(c, "latitude")), lon = Dec(Q(c, "longitude"));
                if (lat == null || lon == null) lat = lon = null;
                var order = db.Route(w, lat, lon);
                var o = db.Order(w, false);
                // The open stops in route order, then the order's other stops (the app filters them).
                o.Tasks = order.Concat(db.TasksOf(id).Except(order)).Select(t => db.Task(t, false)).ToList();
                return Ok(o);
            }
        });

        app.MapPut("api/workorders/{id:long}", async (HttpContext c, long id) =>
        {
            var m = await Body<WorkOrder>(c);
            if (m == null) return Fail("Geçersiz iş emri.");
            lock (db)
            {
                var w = db.WorkOrders.FirstOrDefault(x => x.Id == id);
                if (w == null) return Fail("İş emri bulunamadı.");
                w.Status = m.Status;
                w.ActualDeliveryDate = m.ActualDeliveryDate ?? w.ActualDeliveryDate;
                w.TotalDistance = m.TotalDistance ?? w.TotalDistance;
                w.UpdatedBy = m.UpdatedBy;
                w.UpdatedAt = DateTime.Now;
                return Ok(db.Order(w, false));
            }
        });

        app.MapGet("api/tasks", (HttpContext c) =>
        {
            if (!long.TryParse(Q(c, "workOrderId"), out var wo)) return Fail("workOrderId gerekli.");
            lock (db) return Ok(db.TasksOf(wo).Select(t => db.Task(t, false)).ToList());
        });

        app.MapGet("api/tasks/byids", (HttpContext c) =>
        {
            var ids = c.Request.Query["taskIds"].Select(s => long.TryParse(s, out var v) ? v : 0).Distinct().ToList();
            long.TryParse(Q(c, "workorderId"), out var wo);
            lock (db)
                return Ok(ids.Select(i => db.Tasks.FirstOrDefault(t => t.Id == i && (wo == 0 || t.WorkOrder_Id == wo)))
                    .Where(t => t != null).Select(t => db.Task(t, false)).ToList());
        });

        app.MapGet("api/workorders/{wo:long}/tasks/{id:long}", (long wo, long id) =>
        {
            lock (db)
            {
                var t = db.Tasks.FirstOrDefault(x => x.Id == id && x.WorkOrder_Id == wo);
                return t == null ? Fail("Görev bulunamadı.") : Ok(db.Task(t, true));
            }
        });

        IResult OneTask(long id)
        {
            lock (db)
            {
                var t = db.Tasks.FirstOrDefault(x => x.Id == id);
                return t == null ? Fail("Görev bulunamadı.") : Ok(db.Task(t, true));
            }
        }
        app.MapGet("api/tasks/{id:long}", (long id) => OneTask(id));
        app.MapGet("api/tasks/{id:long}/details", (long id) => OneTask(id));

        app.MapPut("api/workorders/{wo:long}/tasks/{id:long}", async (HttpContext c, long wo, long id) =>
        {
            var m = await Body<WorkTask>(c);
            if (m == null) return Fail("Geçersiz görev.");
            lock (db)
            {
                var t = db.Tasks.FirstOrDefault(x => x.Id == id && x.WorkOrder_Id == wo);
                if (t == null) return Fail("Görev bulunamadı.");
                var error = UpdateTask(db, t, m);
                return error != null ? Fail(error) : Ok(db.Task(t, false));
            }
        });

        app.MapGet("api/taskdetails", (HttpContext c) =>
        {
            long.TryParse(Q(c, "taskId"), out var id);
            lock (db) return Json(db.Tasks.FirstOrDefault(t => t.Id == id)?.TaskDetails ?? new List<TaskLine>());
        });

        app.MapGet("api/tasks/{id:long}/documents", (long id) =>
        {
            lock (db)
                return db.Tasks.Any(t => t.Id == id) ? Ok(db.Documents.Where(d => d.Task_Id == id).ToList()) : Fail("Görev bulunamadı.");
        });

        app.MapPost("api/tasks/{id:long}/documents", async (HttpContext c, long id) =>
        {
            var m = await Body<Document>(c);
            lock (db)
            {
                if (!BasicOk(c, db))
                {
                    c.Response.Headers.WWWAuthenticate = "Basic";
                    return Json(new { message = "Yetkisiz erişim." }, 401);
                }
                if (!db.Tasks.Any(t => t.Id == id)) return Json(new { message = "Görev bulunamadı." }, 404);
                if (m == null || string.IsNullOrEmpty(m.Base64StringImage)) return Json(new { message = "Doküman içeriği boş." }, 400);
                try { Convert.FromBase64String(m.Base64StringImage); }
                catch (FormatException) { return Json(new { message = "Doküman içeriği Base64 değil." }, 400); }
                m.Id = Db.NextId(db.Documents, d => d.Id);
                m.Task_Id = id;
                m.CreatedAt = DateTime.Now;
                db.Documents.Add(m);
                return Json(m);
            }
        });

        app.MapGet("api/reasons/{kind}", (string kind) =>
        {
            lock (db) return db.Reasons.TryGetValue(kind, out var list) ? Json(list) : Json(new { message = "Bilinmeyen neden listesi." }, 404);
        });

        app.MapGet("api/sysparameters", () => { lock (db) return Ok(db.SysParameters.ToList()); });
        app.MapGet("api/sysparameters/{code}", (string code) =>
        {
            lock (db)
            {
                var p = db.SysParameters.FirstOrDefault(x => x.parametre_kod == code);
                return p == null ? Fail("Parametre bulunamadı: " + code) : Ok(p);
            }
        });

        app.MapPost("api/vehicletransactionlogs", async (HttpContext c) =>
        {
            var m = await Body<VehicleLog>(c);
            if (m == null) return Fail("Geçersiz kayıt.");
            lock (db)
            {
                if (!db.Vehicles.Any(v => v.Id == m.Vehicle_Id)) return Fail("Araç bulunamadı.");
                m.Id = Db.NextId(db.VehicleLogs, l => l.Id);
                if (m.CreatedAt == null || m.CreatedAt == default(DateTime)) m.CreatedAt = DateTime.Now;
                db.VehicleLogs.Add(m);
                return Ok(m);
            }
        });

        app.MapGet("api/vehicletransactionlogs/vehicle/{id:long}/last", (long id) =>
        {
            lock (db)
            {
                var l = db.VehicleLogs.Where(x => x.Vehicle_Id == id).OrderByDescending(x => x.Id).FirstOrDefault();
                return l == null ? Fail("Araca ait konum kaydı bulunamadı.") : Ok(l);
            }
        });

        app.MapPost("api/entcoordinates", async (HttpContext c) =>
        {
            var m = await Body<EntCoordinate>(c);
            if (m == null) return Json(new { message = "Geçersiz koordinat." }, 400);
            lock (db)
            {
                m.Id = Db.NextId(db.EntCoordinates, x => x.Id);
                if (m.CreatedAt == null || m.CreatedAt == default(DateTime)) m.CreatedAt = DateTime.Now;
                if (db.ApplyCoordinate(m) == 0) return Json(new { message = "Müşteri adresi bulunamadı." }, 404);
                db.EntCoordinates.Add(m);
                return Json(m);
            }
        });

        app.MapPut("api/entcoordinates/{id:long}", async (HttpContext c, long id) =>
        {
            var m = await Body<EntCoordinate>(c);
            if (m == null) return Json(new { message = "Geçersiz koordinat." }, 400);
            lock (db)
            {
                var e = db.EntCoordinates.FirstOrDefault(x => x.Id == id);
                if (e == null) return Json(new { message = "Koordinat bulunamadı." }, 404);
                e.Latitude = m.Latitude;
                e.Longitude = m.Longitude;
                e.Status = m.Status;
                db.ApplyCoordinate(e);
                return Json(e);
            }
        });

        app.MapPost("api/logs", (HttpContext c) =>
        {
            var l = new LogLine { At = DateTime.Now, Operation = Q(c, "operation"), Message = Q(c, "message"), IsError = Q(c, "isError").Equals("true", StringComparison.OrdinalIgnoreCase), DocumentNo = Q(c, "documentNo") };
            lock (db) db.Logs.Add(l);
            Console.WriteLine($"app log{(l.IsError ? " (error)" : "")}: {l.Operation}: {l.Message}{(l.DocumentNo == "" ? "" : " [" + l.DocumentNo + "]")}");
            return Ok(null);
        });
    }

    /// <summary>Takes the fields the app changes on a task (status, consignee, dates, delivery
    /// point, reasons, barcode flag) and, per SKU line, the delivered quantity, missing reason
    /// and status. Returns an error message, or null.</summary>
    static string UpdateTask(Db db, WorkTask t, WorkTask m)
    {
        if (m.LateDeliveryReason_Id != 0 && !db.Reasons["latedelivery"].Any(r => r.Id == m.LateDeliveryReason_Id))
            return "Geç teslim nedeni bulunamadı.";
        if (m.NotDeliveredReason_Id != 0 && !db.Reasons["notdelivered"].Any(r => r.Id == m.NotDeliveredReason_Id))
            return "Teslim edilememe nedeni bulunamadı.";
        var op = db.WorkOrders.FirstOrDefault(w => w.Id == t.WorkOrder_Id)?.OperationType;
        var missing = db.Reasons[op == 1 ? "missingcollection" : "missingorder"];
        foreach (var line in m.TaskDetails ?? new List<TaskLine>())
            if (line.MissingDetail_ReasonId != 0 && !missing.Any(r => r.Id == line.MissingDetail_ReasonId))
                return "Eksik ürün nedeni bulunamadı.";

        t.Status = m.Status;
        t.Consignee = m.Consignee;
        t.ActualDeliveryDate = m.ActualDeliveryDate;
        t.DeliveryPointLatitude = m.DeliveryPointLatitude;
        t.DeliveryPointLongitude = m.DeliveryPointLongitude;
        t.LateDeliveryReason_Id = m.LateDeliveryReason_Id;
        t.NotDeliveredReason_Id = m.NotDeliveredReason_Id;
        t.IsBarcodeRead = m.IsBarcodeRead;
        t.UpdatedAt = DateTime.Now;
        t.UpdatedBy = m.UpdatedBy;
        foreach (var line in m.TaskDetails ?? new List<TaskLine>())
        {
            var l = t.TaskDetails.FirstOrDefault(x => x.Id == line.Id);
            if (l == null) continue;
            l.Teslim_miktar = line.Teslim_miktar;
            l.MissingDetail_ReasonId = line.MissingDetail_ReasonId;
            l.MissingDetail_ReasonDesc = missing.FirstOrDefault(r => r.Id == line.MissingDetail_ReasonId)?.Description;
            l.Status = line.Status;
            l.UpdatedAt = DateTime.Now;
            l.UpdatedBy = line.UpdatedBy;
        }
        return null;
    }
}
