// Working replacement of the LanveTro REST backend, which cannot be had here. It serves the routes the app's
// services call, under /api/, on http://localhost:5080 unless --urls says otherwise. Its answers are computed from
// seed.json beside it and from the request; tokens, carts, webshop carts and orders are kept in memory.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json;

namespace LanveTroServer;

public static class Server
{
    public static void Main(string[] args) => Build(args).Run();

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        if (builder.Configuration["urls"] == null)
            builder.WebHost.UseUrls("http://localhost:5080");
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var store = new Store(JsonSerializer.Deserialize<Seed>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")),
            new JsonSerializerOptions(JsonSerializerDefaults.Web)));
        builder.Services.AddSingleton(store);
        var app = builder.Build();
        store.Map(app.MapGroup("/api"));
        return app;
    }
}

public record Brand(string Code, string Name);
public record Device(string BrandCode, string Name, string KindName);
public record Tag(string PartNumber, int XPosition, int YPosition, int Radius, bool IsEmpty);
public record Drawing(int Width, int Height, List<Tag> Tags);
public record Part(string BrandCode, string DeviceName, string Code, string Name, Drawing ExplodedView);
public record SeedArticle(string ArticleNumber, string BrandCode, string SupplierNumber, string Gtin, string Description,
    decimal GrossPrice, int Stock, string DeliveryTime, int OrderUnit, bool IsOrderUnitMandatory, bool IsServiceArticle,
    int ProductStatus, string ArticleNumberOriginal, int ElasticSearchOrder);
public record Usage(string ArticleNumber, string BrandCode, string DeviceName, string PartCode, string PartNumber);
public record ErrorCode(string BrandCode, string DeviceName, string Code, string Description, string Reasons);
public record User(string DebtorNumber, int SequenceNumber, string Password, List<string> Rights, decimal Discount, string CartMigration);
public record DeliveryAddress(string DebtorNumber, string Code, string Name, string Address, string PostalCode, string City);
public record Message(int Id, string Os, string Title, string Text, bool Popup, bool Persistent);
public record Counter(string Code, string Name, string Address, string PostalCode, string City, string PhoneNumber,
    string WeekendServiceNumber, string EmailAddress, double Latitude, double Longitude);
public record CounterStock(string Code, string ArticleNumber, int Stock);
public record Seed(string Secret, List<Brand> Brands, List<Device> Devices, List<Part> Parts, List<SeedArticle> Articles,
    List<Usage> Usages, List<ErrorCode> ErrorCodes, List<User> Users, List<DeliveryAddress> Addresses, List<string> NoDeliveryWeekdays,
    List<string> NoDeliveryDays, List<Message> Messages, List<Counter> Counters, List<CounterStock> CounterStock);

public record TokenRequest(string DebtorNumber, int SequenceNumber, string Password, string Secret);
public record OrderRequest(DateTime DeliveryDate, string DeliveryAddressCode, string OrderReference, string OrderExtraReference);
public record CartLineRequest(string ArticleNumber, int Quantity);
public record CartRequest(List<CartLineRequest> ShoppingCartItems);
public record ShoppingCartRequest(EmailRequest UpdateEmailAddressRequest, FillRequest FillBridaniaShoppingCartRequest);
public record EmailRequest(string EmailAddress);
public record FillRequest(CartRequest ShoppingCart);
public record Order(string DebtorNumber, DateTime DeliveryDate, string DeliveryAddressCode, string OrderReference,
    string OrderExtraReference, List<CartLine> Lines);

public class CartLine
{
    public string ArticleNumber { get; set; }
    public int Quantity { get; set; }
}

public class Cart
{
    public List<CartLine> Lines { get; } = new();
    public string EmailAddress { get; set; }
}

public class Store(Seed seed)
{
    static readonly string BlankPng = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==";
    readonly ConcurrentDictionary<string, (User User, DateTime ValidUntil)> _tokens = new();
    readonly ConcurrentDictionary<string, Cart> _carts = new();
    readonly ConcurrentDictionary<string, List<CartLine>> _webshopCarts = new();
    public List<Order> Orders { get; } = new();

    public void Map(RouteGroupBuilder api)
    {
        api.MapPost("/connect", (TokenRequest request) => Login(request));
        api.MapGet("/brand", () => seed.Brands);
        api.MapGet("/device/{brand}", (string brand) => seed.Devices.Where(d => d.BrandCode == brand));
        api.MapGet("/device/{brand}/{device}", (string brand, string device) =>
            Found(seed.Devices.FirstOrDefault(d => d.BrandCode == brand && d.Name == device)));
        api.MapGet("/part/{brand}/{device}", (string brand, string device) =>
            seed.Parts.Where(p => p.BrandCode == brand && p.DeviceName == device).Select(PartJson));
        api.MapGet("/part/{partCode}", (string partCode) => Found(seed.Parts.Where(p => p.Code == partCode).Select(PartJson).FirstOrDefault()));
        api.MapGet("/article/{brand}/{device}", (HttpRequest http, string brand, string device) =>
            ArticlesOf(http, seed.Usages.Where(u => u.BrandCode == brand && u.DeviceName == device)));
        api.MapGet("/article/{brand}/{device}/{partCode}", (HttpRequest http, string brand, string device, string partCode) =>
            ArticlesOf(http, seed.Usages.Where(u => u.BrandCode == brand && u.DeviceName == device && u.PartCode == partCode)));
        api.MapGet("/article/{articleNumber}", (HttpRequest http, string articleNumber) =>
            Found(FullArticle(http, seed.Articles.FirstOrDefault(a => a.ArticleNumber == articleNumber))));
        api.MapGet("/article/supplier/{brand}/{supplierNumber}", (HttpRequest http, string brand, string supplierNumber) =>
            Found(FullArticle(http, seed.Articles.FirstOrDefault(a => a.BrandCode == brand && a.SupplierNumber == supplierNumber))));
        api.MapGet("/article/itemimage/{brand}/{supplierNumber}", (string brand, string supplierNumber) =>
            Png(seed.Articles.Any(a => a.BrandCode == brand && a.SupplierNumber == supplierNumber)));
        api.MapGet("/Image/{articleNumber}", (string articleNumber) => Png(seed.Articles.Any(a => a.ArticleNumber == articleNumber)));
        api.MapGet("/errorcode/{brand}/{device}", (string brand, string device) =>
            seed.ErrorCodes.Where(e => e.BrandCode == brand && e.DeviceName == device));
        api.MapGet("/explodedview/{partCode}", (string partCode) =>
        {
            var part = seed.Parts.FirstOrDefault(p => p.Code == partCode && p.ExplodedView != null);
            return Found(part == null ? null : new { PartCode = part.Code, Image = BlankPng, part.ExplodedView.Width, part.ExplodedView.Height, part.ExplodedView.Tags });
        });
        api.MapGet("/search", (HttpRequest http, string searchValue) => seed.Articles
            .Where(a => new[] { a.ArticleNumber, a.SupplierNumber, a.Gtin }.Contains(searchValue, StringComparer.OrdinalIgnoreCase)
                        || a.Description.Contains(searchValue ?? "\0", StringComparison.OrdinalIgnoreCase))
            .Select(a => ArticleJson(http, a, null)));
        api.MapGet("/nodeliverydates", (DateTime from, DateTime until) => NoDeliveryDates(from, until).Select(d => new { Date = d, DeliveryDate = false }));
        api.MapGet("/message/{os}/{version}", (string os, string version) =>
            seed.Messages.Where(m => m.Os == null || string.Equals(m.Os, os, StringComparison.OrdinalIgnoreCase)));
        api.MapGet("/RegionalWarehouse", () => seed.Counters.Select(c => CounterJson(c, null)));
        api.MapGet("/RegionalWarehouse/{articleNumber}", (string articleNumber) => seed.Counters.Select(c => CounterJson(c, articleNumber)));

        api.MapGet("/deliveryaddress", (HttpRequest http) => WithUser(http, user => Results.Ok(AddressesOf(user))));
        api.MapGet("/shoppingcart", (HttpRequest http) => WithUser(http, user => Results.Ok(CartJson(http, user))));
        api.MapPost("/shoppingcart/{articleNumber}", (HttpRequest http, string articleNumber, [Microsoft.AspNetCore.Mvc.FromBody] int quantity) =>
            WithUser(http, user => Results.Ok(ChangeLine(user, articleNumber, quantity, add: true))));
        api.MapPut("/shoppingcart/{articleNumber}", (HttpRequest http, string articleNumber, [Microsoft.AspNetCore.Mvc.FromBody] int quantity) =>
            WithUser(http, user => Results.Ok(ChangeLine(user, articleNumber, quantity, add: false))));
        api.MapDelete("/shoppingcart/{articleNumber}", (HttpRequest http, string articleNumber) =>
            WithUser(http, user => Results.Ok(CartOf(user).Lines.RemoveAll(l => l.ArticleNumber == articleNumber) > 0)));
        api.MapDelete("/shoppingcart", (HttpRequest http) => WithUser(http, user =>
        {
            CartOf(user).Lines.Clear();
            return Results.Ok(true);
        }));
        api.MapPost("/shoppingcart", (HttpRequest http, ShoppingCartRequest request) => WithUser(http, user => Results.Ok(CartRequest(user, request))));
        api.MapPost("/order", (HttpRequest http, OrderRequest request) => WithUser(http, user => Results.Ok(PlaceOrder(user, request))));
    }

    object Login(TokenRequest request)
    {
        var user = seed.Users.FirstOrDefault(u => u.DebtorNumber == request.DebtorNumber && u.SequenceNumber == request.SequenceNumber
                                                  && u.Password == request.Password);
        if (user == null || request.Secret != seed.Secret)
            return new { ValidLogin = false, request.DebtorNumber, ErrorMessage = "Onbekende combinatie van debiteurennummer, volgnummer en wachtwoord." };

        var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
        var validUntil = DateTime.Now.AddHours(8);
        _tokens[token] = (user, validUntil);
        return new
        {
            ValidLogin = true,
            user.DebtorNumber,
            SequenceNumber = user.SequenceNumber.ToString(),
            ErrorMessage = user.CartMigration == null ? null : "SCMOD|" + user.CartMigration,
            ValidUntil = validUntil,
            Token = token,
            Claims = user.Rights
        };
    }

    User UserOf(HttpRequest http)
    {
        var header = http.Headers.Authorization.ToString();
        return header.StartsWith("Bearer ") && _tokens.TryGetValue(header.Substring(7), out var entry) && entry.ValidUntil > DateTime.Now
            ? entry.User
            : null;
    }

    IResult WithUser(HttpRequest http, Func<User, IResult> answer)
    {
        var user = UserOf(http);
        return user == null ? Results.Unauthorized() : answer(user);
    }

    static IResult Found(object value) => value == null ? Results.NotFound() : Results.Ok(value);

    static IResult Png(bool known) => known ? Results.File(Convert.FromBase64String(BlankPng), "image/png") : Results.NotFound();

    object PartJson(Part part) => new { part.Code, part.Name, HasExplodedView = part.ExplodedView != null };

    /// <summary>
    /// The customer price follows the user's terms: the discount of a user with the right "Condities".
    /// </summary>
    decimal CustomerPrice(HttpRequest http, SeedArticle article)
    {
        var user = UserOf(http);
        var discount = user != null && user.Rights.Contains("Condities") ? user.Discount : 0;
        return Math.Round(article.GrossPrice * (100 - discount) / 100, 2);
    }

    Dictionary<string, object> ArticleJson(HttpRequest http, SeedArticle a, string partNumber) => new()
    {
        ["ArticleNumber"] = a.ArticleNumber, ["BrandCode"] = a.BrandCode, ["SupplierNumber"] = a.SupplierNumber, ["Gtin"] = a.Gtin,
        ["Description"] = a.Description, ["GrossPrice"] = a.GrossPrice, ["CustomerPrice"] = CustomerPrice(http, a), ["Stock"] = a.Stock,
        ["HasStock"] = a.Stock > 0, ["HasStockWarning"] = a.Stock == 0, ["DeliveryTime"] = a.DeliveryTime, ["OrderUnit"] = a.OrderUnit,
        ["IsOrderUnitMandatory"] = a.IsOrderUnitMandatory, ["IsServiceArticle"] = a.IsServiceArticle, ["ProductStatus"] = a.ProductStatus,
        ["ArticleNumberOriginal"] = a.ArticleNumberOriginal, ["ElasticSearchOrder"] = a.ElasticSearchOrder, ["PartNumber"] = partNumber,
        ["IsInMultipleDevices"] = seed.Usages.Where(u => u.ArticleNumber == a.ArticleNumber).Select(u => u.DeviceName).Distinct().Count() > 1
    };

    IEnumerable<object> ArticlesOf(HttpRequest http, IEnumerable<Usage> usages) => usages
        .Select(u => ArticleJson(http, seed.Articles.First(a => a.ArticleNumber == u.ArticleNumber), u.PartNumber));

    /// <summary>
    /// An article with where it is used and its revisions (the articles that name it as their original).
    /// </summary>
    object FullArticle(HttpRequest http, SeedArticle article)
    {
        if (article == null)
            return null;
        var json = ArticleJson(http, article, null);
        json["DevicePartArticles"] = seed.Usages.Where(u => u.ArticleNumber == article.ArticleNumber).Select(u => new
        {
            u.ArticleNumber, u.BrandCode, u.DeviceName, u.PartCode, u.PartNumber,
            DevicePart = seed.Parts.FirstOrDefault(p => p.Code == u.PartCode)?.Name
        });
        json["RevisionArticles"] = seed.Articles.Where(a => a.ArticleNumberOriginal == article.ArticleNumber).Select(a => ArticleJson(http, a, null));
        return json;
    }

    object CounterJson(Counter c, string articleNumber) => new
    {
        c.Code, c.Name, c.Address, c.PostalCode, c.City, c.PhoneNumber, c.WeekendServiceNumber, c.EmailAddress, c.Latitude, c.Longitude,
        Stock = articleNumber == null ? 0 : seed.CounterStock.Where(s => s.Code == c.Code && s.ArticleNumber == articleNumber).Sum(s => s.Stock)
    };

    IEnumerable<DeliveryAddress> AddressesOf(User user) => seed.Addresses.Where(a => a.DebtorNumber == user.DebtorNumber);

    /// <summary>
    /// The days within the range on which nothing is delivered: the seed's weekdays and yearly dates (MM-dd).
    /// </summary>
    IEnumerable<DateTime> NoDeliveryDates(DateTime from, DateTime until)
    {
        for (var day = from.Date; day <= until.Date; day = day.AddDays(1))
        {
            if (seed.NoDeliveryWeekdays.Contains(day.DayOfWeek.ToString()) || seed.NoDeliveryDays.Contains(day.ToString("MM-dd")))
                yield return day;
        }
    }

    Cart CartOf(User user) => _carts.GetOrAdd(user.DebtorNumber, _ => new Cart());

    object CartJson(HttpRequest http, User user)
    {
        var cart = CartOf(user);
        return new
        {
            cart.EmailAddress,
            ShoppingCartItems = cart.Lines.Select(l => new
            {
                l.ArticleNumber, l.Quantity, user.DebtorNumber, IndexNumber = user.SequenceNumber,
                Article = ArticleJson(http, seed.Articles.First(a => a.ArticleNumber == l.ArticleNumber), null)
            })
        };
    }

    /// <summary>
    /// Adds the quantity to the article's line, or sets the line to it; false for an unknown article or a
    /// quantity outside 1..9999.
    /// </summary>
    bool ChangeLine(User user, string articleNumber, int quantity, bool add)
    {
        var cart = CartOf(user);
        var line = cart.Lines.FirstOrDefault(l => l.ArticleNumber == articleNumber);
        var newQuantity = (add ? line?.Quantity ?? 0 : 0) + quantity;
        if (seed.Articles.All(a => a.ArticleNumber != articleNumber) || quantity < 1 || newQuantity > 9999)
            return false;
        if (line == null)
            cart.Lines.Add(line = new CartLine { ArticleNumber = articleNumber });
        line.Quantity = newQuantity;
        return true;
    }

    /// <summary>
    /// Either sets the cart's e-mail address, or copies the posted lines into the user's webshop cart (which
    /// leaves the app's cart as it is); false when there is nothing to copy.
    /// </summary>
    bool CartRequest(User user, ShoppingCartRequest request)
    {
        if (request.UpdateEmailAddressRequest != null)
        {
            CartOf(user).EmailAddress = request.UpdateEmailAddressRequest.EmailAddress;
            return true;
        }
        var lines = request.FillBridaniaShoppingCartRequest?.ShoppingCart?.ShoppingCartItems ?? new List<CartLineRequest>();
        _webshopCarts.GetOrAdd(user.DebtorNumber, _ => new List<CartLine>())
            .AddRange(lines.Select(l => new CartLine { ArticleNumber = l.ArticleNumber, Quantity = l.Quantity }));
        return lines.Count > 0;
    }

    public IReadOnlyList<CartLine> WebshopCartOf(string debtorNumber) => _webshopCarts.TryGetValue(debtorNumber, out var lines) ? lines : new List<CartLine>();

    /// <summary>
    /// Refused for an empty cart, for a date outside tomorrow (the day after from 18:00) up to the end of next
    /// month or on a no-delivery day, and for an address that is not the debtor's. A placed order empties the cart.
    /// </summary>
    bool PlaceOrder(User user, OrderRequest request)
    {
        var cart = CartOf(user);
        var now = DateTime.Now;
        var first = now.Date.AddDays(now.Hour <= 17 ? 1 : 2);
        var nextMonth = now.AddMonths(1);
        var last = new DateTime(nextMonth.Year, nextMonth.Month, DateTime.DaysInMonth(nextMonth.Year, nextMonth.Month));
        var date = request.DeliveryDate.Date;
        if (cart.Lines.Count == 0 || date < first || date > last || NoDeliveryDates(date, date).Any()
            || AddressesOf(user).All(a => a.Code != request.DeliveryAddressCode))
            return false;
        lock (Orders)
            Orders.Add(new Order(user.DebtorNumber, date, request.DeliveryAddressCode, request.OrderReference, request.OrderExtraReference,
                cart.Lines.ToList()));
        cart.Lines.Clear();
        return true;
    }
}
