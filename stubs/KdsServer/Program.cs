// Stand-in for the restaurant's KDS server: posts and tickets in memory, loaded from data.json at start.
using System.Globalization;
using System.Text.Json;

namespace KdsServer
{
    public class Post { public int Id { get; set; } public string Name { get; set; } public int Kds_type { get; set; } }

    public class TicketPost { public bool Done { get; set; } public bool Canceled { get; set; } }

    public class Item
    {
        public int? Ticket_item_id { get; set; }
        public int Ticket_items_size_id { get; set; }
        public int Ticket_items_size_id_foreign { get; set; }
        public string Name { get; set; }
        public decimal Quantity { get; set; }
        public string Comment { get; set; }
        public List<string> Preferences { get; set; } = new();
        public bool Canceled { get; set; }
        public List<int> Posts { get; set; } = new();
        public List<int> Done { get; set; } = new();
        public int Round { get; set; } = 1;
        public Dictionary<int, TicketPost> PostStatus = new();
        public DateTime Changed;
        public int ChangedBy;
    }

    public class Ticket
    {
        public int? Ticket_id { get; set; }
        public int AA { get; set; }
        public string Table_name { get; set; }
        public string Shift_name { get; set; }
        public string Comment { get; set; }
        public int Kitchen_type_minutes { get; set; }
        public int Minutes_ago { get; set; }
        public DateTime Start_time { get; set; }
        public List<Item> Items { get; set; } = new();
    }

    public class Db { public List<Post> Posts { get; set; } = new(); public List<Ticket> Tickets { get; set; } = new(); }

    public class Ids { public List<int> Ticket_item_ids { get; set; } = new(); }

    public static class Server
    {
        public static void Main(string[] args) => Build(args).Run();

        public static WebApplication Build(string[] args, string dataFile = null)
        {
            var opt = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            var db = JsonSerializer.Deserialize<Db>(File.ReadAllText(dataFile ?? Path.Combine(AppContext.BaseDirectory, "data.json")), opt);
            foreach (var t in db.Tickets)
            {
                t.Start_time = DateTime.Now.AddMinutes(-t.Minutes_ago);
                t.Items.ForEach(i => Init(i, t.Start_time));
            }
            var builder = WebApplication.CreateBuilder(args);
            builder.Services.ConfigureHttpJsonOptions(o =>
            {
                o.SerializerOptions.PropertyNamingPolicy = null;
                o.SerializerOptions.PropertyNameCaseInsensitive = true;
            });
            var app = builder.Build();
            Post Find(int code) => db.Posts.FirstOrDefault(p => p.Id == code);
            IResult Mark(int code, Ids body, bool done)
            {
                lock (db)
                {
                    if (Find(code) == null)
                        return Results.NotFound();
                    foreach (var i in db.Tickets.SelectMany(t => t.Items))
                        if (body.Ticket_item_ids.Contains(i.Ticket_item_id.Value) && i.PostStatus.TryGetValue(code, out var s))
                        {
                            s.Done = done;
                            (i.Changed, i.ChangedBy) = (DateTime.UtcNow, code);
                        }
                    return Results.Ok(true);
                }
            }
            app.MapGet("api/connection", () => true);
            app.MapGet("api/posts/{code:int}", (int code) => Find(code) is Post p ? Results.Ok(p) : Results.NotFound());
            app.MapGet("api/posts/{code:int}/tickets", (int code, string since = null) =>
            {
                lock (db)
                {
                    var p = Find(code);
                    if (p == null)
                        return Results.NotFound();
                    DateTime? after = since == null ? null
                        : DateTime.Parse(since.Replace(' ', '+'), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind).ToUniversalTime();
                    var cards = new List<object>();
                    foreach (var t in db.Tickets)
                        foreach (var g in t.Items.Where(i => i.PostStatus.ContainsKey(code)).GroupBy(i => p.Kds_type == 1 ? i.Round : 0))
                            if (after == null ? g.Any(i => !i.PostStatus[code].Done && !i.PostStatus[code].Canceled) : g.Any(i => i.Changed > after && i.ChangedBy != code))
                                cards.Add(Card(t, g, code));
                    return Results.Ok(cards);
                }
            });
            app.MapPost("api/posts/{code:int}/delivered", (int code, Ids body) => Mark(code, body, true));
            app.MapPost("api/posts/{code:int}/undone", (int code, Ids body) => Mark(code, body, false));
            app.MapPost("api/tickets", (Ticket n) =>
            {
                lock (db)
                {
                    var items = n.Items;
                    var nextId = (db.Tickets.SelectMany(t => t.Items).Max(i => i.Ticket_item_id) ?? 0) + 1;
                    var t = db.Tickets.FirstOrDefault(x => n.Ticket_id != null && x.Ticket_id == n.Ticket_id);
                    if (t == null)
                    {
                        (t = n).Ticket_id = (db.Tickets.Max(x => x.Ticket_id) ?? 0) + 1;
                        (t.Start_time, t.Items) = (DateTime.Now, new());
                        db.Tickets.Add(t);
                    }
                    else if (n.Comment != null)
                        t.Comment = n.Comment;
                    var round = t.Items.Select(i => i.Round).DefaultIfEmpty().Max() + 1;
                    foreach (var i in items)
                    {
                        var e = t.Items.FirstOrDefault(x => x.Ticket_item_id == i.Ticket_item_id);
                        if (e == null)
                        {
                            (i.Ticket_item_id, i.Round) = (nextId++, round);
                            Init(i, DateTime.Now);
                            t.Items.Add(i);
                            continue;
                        }
                        if (i.Quantity != 0)
                            e.Quantity = i.Quantity;
                        e.Comment = i.Comment ?? e.Comment;
                        foreach (var s in e.PostStatus.Values)
                            s.Canceled |= i.Canceled;
                        (e.Changed, e.ChangedBy) = (DateTime.UtcNow, 0);
                    }
                    return Results.Created($"api/tickets/{t.Ticket_id}", t.Ticket_id);
                }
            });
            return app;
        }

        static void Init(Item i, DateTime changed)
        {
            i.Preferences ??= new();
            foreach (var code in i.Posts)
                i.PostStatus[code] = new TicketPost { Done = i.Done.Contains(code), Canceled = i.Canceled };
            (i.Changed, i.ChangedBy) = (changed.ToUniversalTime(), 0);
        }

        static object Card(Ticket t, IEnumerable<Item> items, int code) => new
        {
            OrderTicket = new { t.Ticket_id, t.AA, t.Table_name, t.Shift_name, t.Comment, t.Start_time, t.Kitchen_type_minutes },
            OrderTicketItems = items.Select(i => new
            {
                i.Ticket_item_id, i.Ticket_items_size_id, i.Ticket_items_size_id_foreign, i.Name, i.Quantity, i.Comment, i.Preferences,
                TicketPost = i.PostStatus[code],
                OtherTicketPosts = i.PostStatus.Where(s => s.Key != code).Select(s => s.Value)
            })
        };
    }
}
