// Stand-in for the app's servers: the files the program downloads by URL (route videos, AR files,
// route, category, event and CDN images, update installers).
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Net.Http.Headers;

namespace AppServer
{
    /// <summary>
    /// Files with a last-modified date and an entity tag, so that Range requests get 206 and
    /// If-None-Match / If-Modified-Since get 304. Images are one blank placeholder.
    /// </summary>
    public static class Files
    {
        private const string Placeholder = "routes-blank.png";

        private const string Installer = "installer.txt";

        public static void Map(WebApplication app, ServerState state)
        {
            var catalog = RouteCatalog.Of(state);

            // Only the clips the catalog's routes name.
            app.MapGet("/media/videos/{file}", (string file) =>
                catalog.All().Any(r => (string)r["video"]?["file"] == file) ? DataFile(state, file, "video/mp4") : Results.NotFound());

            // The route's ARData, gzipped JSON.
            app.MapGet("/media/ar/{id}.json.gz", (string id) =>
            {
                var name = (string)catalog.Find(id)?["ar"];
                if (name == null)
                {
                    return Results.NotFound();
                }
                var info = new FileInfo(state.Data.PathOf(name));
                return Results.Bytes(Api.Gzip(state.Data.Json(name).ToJsonString()), "application/gzip", lastModified: info.LastWriteTimeUtc, entityTag: Tag(info), enableRangeProcessing: true);
            });

            app.MapGet("/media/routes/{id}/{image}.png", (string id, string image) =>
                catalog.Find(id) != null && (image == "videoscreen" || image == "profile") ? DataFile(state, Placeholder, "image/png") : Results.NotFound());

            app.MapGet("/media/categories/{id}.png", (string id) =>
                state.Data.Json("routes-categories.json").AsArray().Any(c => ((int)c["id"]).ToString() == id) ? DataFile(state, Placeholder, "image/png") : Results.NotFound());

            // The catalog's pictures on the CDN (career badges, achievements, records, avatar icons,
            // new features, dialog pictures) are the placeholder whatever their image type; the
            // installers that app-versions.json names are the installer placeholder.
            app.MapGet("/cdn/{**path}", (string path) =>
                Path.GetExtension(path) is ".png" or ".jpg" or ".jpeg" ? DataFile(state, Placeholder, "image/png")
                : state.Data.Json("app-versions.json").AsObject().Any(v => (string)v.Value["install_url"] == "/cdn/" + path) ? DataFile(state, Installer, "application/octet-stream")
                : Results.NotFound());

            // The default place of an event's image when the event has none of its own.
            app.MapGet("/events/{type}/{id}.jpg", (string type, int id) =>
                type == "race" || type == "groupride" ? DataFile(state, Placeholder, "image/png") : Results.NotFound());
        }

        private static IResult DataFile(ServerState state, string name, string contentType)
        {
            var info = new FileInfo(state.Data.PathOf(name));
            return Results.File(info.FullName, contentType, lastModified: info.LastWriteTimeUtc, entityTag: Tag(info), enableRangeProcessing: true);
        }

        /// <summary>An entity tag that changes with the file's size or time.</summary>
        private static EntityTagHeaderValue Tag(FileInfo info)
        {
            return new EntityTagHeaderValue($"\"{info.Length:x}-{info.LastWriteTimeUtc.Ticks:x}\"");
        }
    }
}
