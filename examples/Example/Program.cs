// Uses Client as a game's back end would. Arguments: [base URL] [API key].
using System.Text.Json;
using Beldezo.Net.Client.Http;
using Beldezo.Net.Client.Protocol.DTO;
using Beldezo.Net.Client.Protocol.RequestAndResponse.Player;
using Beldezo.Net.Client.Protocol.RequestAndResponse.Template;
using Beldezo.Net.Client.Protocol.RequestAndResponse.Token;

// The arguments come as [base URL] [API key], but Client takes the key first and the URL second.
// If they are missing, the key falls back to "dev-key" and the URL to local port 5080, so a server
// started with that key on that port needs no arguments.
var client = new Client(args.Length > 1 ? args[1] : "dev-key", args.Length > 0 ? args[0] : "http://127.0.0.1:5080/");
try {
    // Show returns its argument unchanged, so TemplateId is read after the result is printed. The
    // template id feeds the mutate and both mint calls.
    var templateId = Show("TemplateCreate", await client.TemplateCreate(new TemplateCreateRequest<SwordProps> {Name = "Sword", Props = new SwordProps {Damage = 3}})).TemplateId;
    Show("TemplateGetList", await client.TemplateGetList(new TemplateGetRequest()));
    Show("TemplateGetListTyped", await client.TemplateGetListTyped<SwordProps>(new TemplateGetRequest()));
    Show("TemplateMutate", await client.TemplateMutate(new TemplateMutateRequest {TemplateId = templateId, Props = new SwordProps {Damage = 5}}));
    var uniqueId = Guid.NewGuid().ToString();
    Show("PlayerCreate", await client.PlayerCreate(new PlayerCreateRequest {UniqueId = uniqueId}));
    Show("GetPlayerIdForUniqueId", await client.GetPlayerIdForUniqueId(uniqueId));
    // The same unique id is looked up a second time, and this result becomes the player id used
    // for minting and for the inventory.
    var playerId = Show("GetPlayerIdForUniqueId, cached", await client.GetPlayerIdForUniqueId(uniqueId));
    // One request object is sent twice, giving two tokens of the same template for the same
    // player: the first is mutated and the second is burnt.
    var mint = new TokenMintRequest<SwordProps> {TemplateId = templateId, PlayerId = playerId, Props = new SwordProps {Damage = 5}};
    var changed = Show("TokenMint", await client.TokenMint(mint)).TokenId;
    var burnt = Show("TokenMint", await client.TokenMint(mint)).TokenId;
    Show("TokenMutate", await client.TokenMutate(new TokenMutateRequest {TokenId = changed, Props = new SwordProps {Damage = 8}}));
    Show("TokenBurn", await client.TokenBurn(new TokenBurnRequest {TokenId = burnt}));
    Show("PlayerGetInventory", await client.PlayerGetInventory(new PlayerGetInventoryRequest {PlayerId = playerId}));
    // Success exits with 0. Any exception, including the client's error exception, goes to the
    // catch below and exits with 1 after printing its message.
    return 0;
} catch (Exception e) {
    Console.WriteLine($"Failed: {e.Message}");
    return 1;
}

// Uses JsonSerializer's default options, so property names print as declared, for example
// {"TemplateId":"..."}.
static T Show<T>(string call, T result) {
    Console.WriteLine($"== {call}: {JsonSerializer.Serialize(result)}");
    return result;
}

/// <summary>
/// Implementing the empty IProps marker is what lets this class satisfy the TProps constraint on
/// the generic create and mint calls.
/// </summary>
class SwordProps: IProps {
    public int Damage { get; set; }
}
