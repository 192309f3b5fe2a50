// Stand-in of the back end's database: the records in memory, seeded from seed.json, and the
// values the back end computes from them (counts, related tasks, route order).
using Newtonsoft.Json;

namespace StubApi;

public class Db
{
    public List<Driver> Drivers { get; set; } = new();
    public List<Vehicle> Vehicles { get; set; } = new();
    public List<WorkOrder> WorkOrders { get; set; } = new();
    public List<WorkTask> Tasks { get; set; } = new();
    public List<Document> Documents { get; set; } = new();
    public List<SysParameter> SysParameters { get; set; } = new();
    /// <summary>Keyed by the last segment of api/reasons/{kind}: latedelivery, notdelivered,
    /// missingorder, missingcollection, timeout, workordercancel.</summary>
    public Dictionary<string, List<Reason>> Reasons { get; set; } = new();
    public List<EntCoordinate> EntCoordinates { get; set; } = new();
    public List<VehicleLog> VehicleLogs { get; set; } = new();
    public List<LogLine> Logs { get; set; } = new();
    public List<string> IssuedTokens { get; set; } = new();

    public static string SeedPath => Path.Combine(AppContext.BaseDirectory, "seed.json");

    public static Db Load(string path = null) =>
        JsonConvert.DeserializeObject<Db>(File.ReadAllText(path ?? SeedPath));

    public static long NextId<T>(IEnumerable<T> items, Func<T, long> id) =>
        items.Select(id).DefaultIfEmpty(0).Max() + 1;

    /// <summary>Tasks at one delivery address share company, firm and address codes.</summary>
    public static string AddressKey(WorkTask t) => $"{t.CompanyCode}|{t.TargetFirmCode}|{t.TargetAddressCode}";

    public List<WorkTask> TasksOf(long workOrderId) =>
        Tasks.Where(t => t.WorkOrder_Id == workOrderId).OrderBy(t => t.ShippingOrder).ThenBy(t => t.Id).ToList();

    public WorkOrder Order(WorkOrder w, bool withTasks)
    {
        var tasks = TasksOf(w.Id);
        var o = w.Copy();
        o.TaskCount = tasks.Count;
        o.GroupedTaskCount = tasks.Select(AddressKey).Distinct().Count();
        o.TotalWeight = tasks.Sum(t => t.Weight);
        o.TotalVolumetricWeight = tasks.Sum(t => t.VolumetricWeight);
        o.TotalNumberOfPackages = tasks.Sum(t => t.NumberOfPackages);
        var last = tasks.LastOrDefault();
        o.TargetFirmState = last?.State;
        o.TargetFirmCity = last?.City;
        o.ent_LicencePlate = Vehicles.FirstOrDefault(v => v.Id == w.Vehicle_Id)?.LicencePlate;
        var d = Drivers.FirstOrDefault(x => x.Id == w.User_Id);
        o.ent_DriverName = d == null ? null : d.FirstName + " " + d.LastName;
        o.Tasks = withTasks ? tasks.Select(t => Task(t, false)).ToList() : new List<WorkTask>();
        return o;
    }

    /// <summary>A task as sent out: its lines, documents and their counts, the work order's
    /// operation type and start point, and the other tasks of the same order at the same address.</summary>
    public WorkTask Task(WorkTask t, bool withRelated)
    {
        var o = t.Copy();
        var w = WorkOrders.FirstOrDefault(x => x.Id == t.WorkOrder_Id);
        o.OperationType = w?.OperationType;
        o.StartFirm ??= w?.StartFirm;
        o.StartAddress ??= w?.StartAddress;
        o.StartFirmState ??= w?.State;
        o.StartFirmCity ??= w?.City;
        o.TaskDetails = t.TaskDetails ?? new List<TaskLine>();
        o.Documents = Documents.Where(d => d.Task_Id == t.Id).ToList();
        o.Document_Count = o.Documents.Count;
        o.ReqDocument_Count = o.Documents.Count(d => d.Type == 2);
        var related = TasksOf(t.WorkOrder_Id).Where(x => x.Id != t.Id && AddressKey(x) == AddressKey(t)).ToList();
        o.RelatedTaskIds = related.Select(x => x.Id).ToList();
        o.RelatedTasksCount = related.Count;
        o.RelatedTasksNo = string.Join(", ", related.Select(x => x.No));
        o.RelatedTasksVisibility = related.Count > 0;
        o.RelatedTasks = withRelated ? related.Select(x => Task(x, false)).ToList() : new List<WorkTask>();
        return o;
    }

    /// <summary>Orders the open stops nearest-first from the given point (the order's start point
    /// when none is given), greedily, numbering SequenceNumber from 1; stops without
    /// coordinates come last. The numbers are kept.</summary>
    public List<WorkTask> Route(WorkOrder w, decimal? lat, decimal? lon)
    {
        double curLat = (double)(lat ?? w.Latitude), curLon = (double)(lon ?? w.Longitude);
        var open = TasksOf(w.Id).Where(t => t.Status == 0).ToList();
        var left = open.Where(t => t.Latitude != 0 && t.Longitude != 0).ToList();
        var order = new List<WorkTask>();
        while (left.Count > 0)
        {
            var next = left.OrderBy(t => Metres(curLat, curLon, (double)t.Latitude, (double)t.Longitude)).ThenBy(t => t.ShippingOrder).First();
            order.Add(next);
            left.Remove(next);
            curLat = (double)next.Latitude;
            curLon = (double)next.Longitude;
        }
        order.AddRange(open.Where(t => t.Latitude == 0 || t.Longitude == 0));
        for (int i = 0; i < order.Count; i++) order[i].SequenceNumber = i + 1;
        return order;
    }

    public static double Metres(double lat1, double lon1, double lat2, double lon2)
    {
        double r = Math.PI / 180, dLat = (lat2 - lat1) * r, dLon = (lon2 - lon1) * r;
        double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1 * r) * Math.Cos(lat2 * r) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
        return 6371000 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
    }

    /// <summary>Gives the tasks at the coordinate's customer address (and the task it was taken
    /// at) the coordinate.</summary>
    public int ApplyCoordinate(EntCoordinate c)
    {
        var hit = Tasks.Where(t => t.Id == c.TaskId ||
            (c.FirmCode != null && t.CompanyCode == c.CompanyCode && t.TargetFirmCode == c.FirmCode && t.TargetAddressCode == c.AddressCode)).ToList();
        foreach (var t in hit) { t.Latitude = c.Latitude; t.Longitude = c.Longitude; }
        return hit.Count;
    }
}
