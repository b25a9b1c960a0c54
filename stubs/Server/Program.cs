// Stands in for the real back-end API that Client calls: an in-memory replacement of its routes,
// for trying and testing the library. State lives only as long as the process.
using System.Collections.Concurrent;
using System.Text.Json.Serialization;

var app = WebApplication.CreateBuilder(args).Build();
var apiKey = app.Configuration["ApiKey"] ?? throw new InvalidOperationException("Start with --ApiKey <key>");
var templates = new ConcurrentDictionary<string, Template>();
var playerIds = new ConcurrentDictionary<string, string>(); // unique id -> player id
var tokens = new ConcurrentDictionary<string, Token>();

app.Use(async (context, next) => {
    if (context.Request.Headers["x-api-key"] != apiKey) {
        context.Response.StatusCode = 401;
        return;
    }
    try {
        await next();
    } catch (Exception e) {
        context.Response.StatusCode = 500;
        await context.Response.WriteAsJsonAsync(new {message = e.Message});
    }
});

T Find<T>(ConcurrentDictionary<string, T> items, string id, string what) =>
    id != null && items.TryGetValue(id, out var item) ? item : throw new Exception($"Unknown {what} id '{id}'");
string PlayerId(string id) => playerIds.Values.Contains(id) ? id : throw new Exception($"Unknown player id '{id}'");
string NewId() => Guid.NewGuid().ToString("N");

app.MapPost("template/create", (TemplateBody body) => {
    if (string.IsNullOrEmpty(body.Name))
        throw new Exception("Name is empty");
    var template = new Template(NewId(), body.Name) {Props = body.Props};
    templates[template.TemplateId] = template;
    return new {templateId = template.TemplateId};
});
app.MapPut("template/mutate", (TemplateBody body) => {
    Find(templates, body.TemplateId, "template").Props = body.Props;
    return new {templateId = body.TemplateId};
});
app.MapGet("template/get-all", () => new {templates = templates.Values});

app.MapPost("player/create", (PlayerBody body) => {
    if (string.IsNullOrEmpty(body.UniqueId))
        throw new Exception("UniqueId is empty");
    var playerId = NewId();
    if (!playerIds.TryAdd(body.UniqueId, playerId))
        throw new Exception($"A player already has unique id '{body.UniqueId}'");
    return new {playerId};
});
app.MapGet("player/get-id", (string uniqueId) => new {playerId = playerIds.GetValueOrDefault(uniqueId)});
app.MapGet("player/get-inventory", (string playerId) => {
    PlayerId(playerId);
    return new {tokens = tokens.Values.Where(t => t.PlayerId == playerId).ToList()};
});

app.MapPost("token/mint", (TokenBody body) => {
    var token = new Token(NewId(), Find(templates, body.TemplateId, "template").TemplateId, PlayerId(body.PlayerId)) {
        Props = body.Props
    };
    tokens[token.TokenId] = token;
    return new {tokenId = token.TokenId};
});
app.MapPut("token/mutate", (TokenBody body) => {
    Find(tokens, body.TokenId, "token").Props = body.Props;
    return new {tokenId = body.TokenId};
});
app.MapPost("token/burn", (TokenBody body) => {
    tokens.TryRemove(Find(tokens, body.TokenId, "token").TokenId, out _);
    return new {tokenId = body.TokenId};
});

app.Run();

record TemplateBody(string TemplateId, string Name, object Props);
record PlayerBody(string UniqueId);
record TokenBody(string TokenId, string TemplateId, string PlayerId, object Props);

record Template(string TemplateId, string Name) {
    public object Props { get; set; }
}

record Token(string TokenId, string TemplateId, [property: JsonIgnore] string PlayerId) {
    public object Props { get; set; }
}
