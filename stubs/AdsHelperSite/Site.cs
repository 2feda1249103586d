/*
 * Stand-in for AdsHelper's own web site, which can't be reached here. It serves on loopback what
 * the program's settings point at:
 *   GET  /patterns/{code}  the search patterns JSON read from {data}/patterns/{code}.json ("null" when missing)
 *   GET  /version          the latest version text read from {data}/version.txt
 *   POST /report           stores each part of the multipart report in a new folder under {data}/reports
 *   GET  /actions/set_statistic.php  appends the query string it received as one line to {data}/statistics.txt
 *   GET  /howto            serves {data}/howto.html as text/html
 * Start: dotnet run --project stubs/AdsHelperSite -- [url] [data folder]
 */
using System;
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;

namespace AdsHelperSite
{
    public static class Site
    {
        public static WebApplication Start(string url, string dataFolder)
        {
            var app = WebApplication.CreateBuilder().Build();
            app.Urls.Add(url);

            app.MapGet("/patterns/{code}", (string code) =>
            {
                var path = Path.Combine(dataFolder, "patterns", Path.GetFileName(code) + ".json");
                return File.Exists(path) ? File.ReadAllText(path) : "null";
            });
            app.MapGet("/version", () => File.ReadAllText(Path.Combine(dataFolder, "version.txt")).Trim());
            app.MapPost("/report", async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                var folder = Directory.CreateDirectory(Path.Combine(dataFolder, "reports", DateTime.Now.ToString("yyyyMMddHHmmssfff"))).FullName;
                foreach (var field in form)
                    await File.WriteAllTextAsync(Path.Combine(folder, Path.GetFileName(field.Key)), field.Value.ToString());
                foreach (var file in form.Files)
                    using (var target = File.Create(Path.Combine(folder, Path.GetFileName(file.Name))))
                        await file.CopyToAsync(target);
                return Results.Ok();
            });
            app.MapGet("/actions/set_statistic.php", (HttpRequest request) =>
            {
                File.AppendAllText(Path.Combine(dataFolder, "statistics.txt"), request.QueryString.Value.TrimStart('?') + Environment.NewLine);
                return Results.Ok();
            });
            app.MapGet("/howto", () => Results.Text(File.ReadAllText(Path.Combine(dataFolder, "howto.html")), "text/html"));

            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        public static void Main(string[] args)
        {
            var app = Start(args.Length > 0 ? args[0] : "http://localhost:8765", args.Length > 1 ? args[1] : "site-data");
            Console.WriteLine("AdsHelper site stand-in on " + string.Join(", ", app.Urls));
            app.WaitForShutdown();
        }
    }
}
