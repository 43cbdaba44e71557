/*
 * Stand-in for the vendor's panel and web services, for trying the tool on this machine. It answers
 * only the routes that IPanelEvnovikService and IWebEvnovikService call, with their JSON names:
 * the sign-in knows the one user that it is started with (--UserName and --Password), and each
 * clearing call succeeds when it carries the api-token header and a DillerId. It clears nothing.
 * Start it on this machine: dotnet run --project stubs/VendorServices -- --urls http://127.0.0.1:5080 --UserName tech --Password secret
 */
var app = WebApplication.CreateBuilder(args).Build();
var userName = app.Configuration["UserName"] ?? throw new InvalidOperationException("Start it with --UserName and --Password");
var password = app.Configuration["Password"] ?? throw new InvalidOperationException("Start it with --UserName and --Password");

app.MapPost("/api/auth/login", (SignIn request) =>
    request.UserName == userName && request.Password == password
        ? Results.Json(new { success = true, value = new { id = 1, full_name = userName } })
        : Results.Json(new { success = false, error = "Неверный логин или пароль" }, statusCode: StatusCodes.Status401Unauthorized));

foreach (var route in new[] { "/api/tool/truncate-orders", "/api/tool/truncate-warehouse", "/api/tool/truncate-all" })
{
    app.MapPost(route, (HttpRequest request, Dealer dealer) =>
        !string.IsNullOrEmpty(request.Headers["api-token"]) && dealer.DillerId is > 0
            ? Results.Json(new { success = true })
            : Results.Json(new { success = false, error = "Нет api-token или DillerId" }, statusCode: StatusCodes.Status400BadRequest));
}

app.Run();

record SignIn(string UserName, string Password);

record Dealer(int? DillerId);
