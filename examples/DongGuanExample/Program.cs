// Does the labour real-name back end's part for the DongGuan provider: builds the host, creates
// RealNameService and runs one job on it, then prints the result, the entities and what was published.
// dotnet run -- project|personnel|attend|salary <file.json> | dictionary <dataType> | photo <url> [width height]
using VelraTro.CAP;
using VelraTro.Security.Model;
using VelraTro.Security.Upstream.DongGuan;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

var builder = WebApplication.CreateBuilder(args);
// Registers IHttpClientFactory in the container from which CreateInstance below draws constructor
// arguments.
builder.Services.AddHttpClient();
// One InMemoryCapPublisher is registered under its own type and, through the factory on the next
// line, as ICapPublisher. The messages the service publishes therefore land in the same queue the
// final loop prints; a second instance for ICapPublisher would leave that queue empty.
builder.Services.AddSingleton<InMemoryCapPublisher>();
builder.Services.AddSingleton<ICapPublisher>(p => p.GetRequiredService<InMemoryCapPublisher>());
using var app = builder.Build();

// Must be set before any file name is made absolute. If the ImageBaseUri key is missing, new Uri
// throws here; a value without a trailing slash loses its last path segment when names are
// resolved against it.
CommonExtensions.ImageBaseUri = new Uri(app.Configuration["ImageBaseUri"]);
// If the section is absent, Get returns null, and that null is passed to every job.
var auth = app.Configuration.GetSection("AuthInfo").Get<AuthInfo>();
// RealNameService is not registered in the container; ActivatorUtilities builds it and fills its
// constructor from app.Services.
var service = ActivatorUtilities.CreateInstance<RealNameService>(app.Services);

// Every file job reads the path in args[1], and CorpConverter makes each corp in it a Corp so that
// Email is kept.
T Read<T>() => JsonConvert.DeserializeObject<T>(File.ReadAllText(args[1]), new CorpConverter());

// entities stays null for the dictionary and photo jobs, which have no input file, so nothing is
// printed for them.
Object result, entities = null;
switch (args[0])
{
    // entities is the list that was pushed, so anything the push writes back into it shows when it
    // is printed.
    case "project": var projects = Read<List<Project>>(); entities = projects; result = await service.PushProjectAsync(projects, auth); break;
    case "personnel": var personnel = Read<List<PushPersonnelRequest>>(); entities = personnel; result = await service.PushPersonnelAsync(personnel, auth); break;
    case "attend": var item = Read<AttendanceItem>(); entities = item; result = await service.PushAttendAsync(item, auth); break;
    case "salary": var salaries = Read<List<PushSalaryRequest>>(); entities = salaries; result = await service.PushSalaryAsync(salaries, auth); break;
    // The dictionary call is synchronous, and its list is turned into JSON text so that Result
    // shows the entries rather than a type name.
    case "dictionary": result = JsonConvert.SerializeObject(service.GetDataDictionaryResults(Int32.Parse(args[1]), auth)); break;
    // A size is passed only when both a width and a height are given: photo, url, 120 and 160 give
    // 120×160. With only a width, args.Length is 3 and no size is passed.
    case "photo": result = await service.GetFileBase64StringByUrl(args[1], size: args.Length > 3 ? new Size(Int32.Parse(args[2]), Int32.Parse(args[3])) : null); break;
    // An unknown job prints usage to stderr and exits with code 1 before anything is pushed or
    // printed.
    default: Console.Error.WriteLine("job: project|personnel|attend|salary <file.json> | dictionary <dataType> | photo <url> [width height]"); return 1;
}

Console.WriteLine($"Result: {result}");
if (entities != null) Console.WriteLine($"Entities: {JsonConvert.SerializeObject(entities, Formatting.Indented)}");
// Messages are printed in the order they were published, because the queue keeps enqueue order.
foreach (var message in app.Services.GetRequiredService<InMemoryCapPublisher>().Messages) Console.WriteLine($"Published {message.Key}: {message.Value}");
return 0;

/// <summary>Corps in a project file are Corp, as RealNameService expects.</summary>
class CorpConverter : CustomCreationConverter<BaseCorp>
{
    /// <summary>
    /// This is an exact type match: PushPersonnelRequest also derives from BaseCorp, and a subtype
    /// test here would turn personnel entries into Corp objects.
    /// </summary>
    public override Boolean CanConvert(Type objectType) => objectType == typeof(BaseCorp);

    /// <summary>
    /// objectType is ignored, so every BaseCorp slot gets a Corp, which the serializer then fills.
    /// </summary>
    public override BaseCorp Create(Type objectType) => new Corp();
}
