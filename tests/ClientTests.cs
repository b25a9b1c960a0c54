using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json;
using Beldezo.Net.Client;
using Beldezo.Net.Client.Http;
using Beldezo.Net.Client.Protocol.DTO;
using Beldezo.Net.Client.Protocol.RequestAndResponse.Player;
using Beldezo.Net.Client.Protocol.RequestAndResponse.Template;
using Beldezo.Net.Client.Protocol.RequestAndResponse.Token;
using Xunit;

namespace Tests {
    /// <summary>
    /// Runs the stand-in server of stubs/Server on a free loopback port for the tests' life.
    /// </summary>
    public class StandIn {
        public const string ApiKey = "test-key";
        public readonly string BaseUrl;

        public StandIn() {
            // Port 0 makes the OS choose a free port. The listener is stopped at once, so the
            // server can then bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            BaseUrl = $"http://127.0.0.1:{port}/";
            // These become the server's configuration: --ApiKey is read as ApiKey, and the default
            // log level is raised to Warning to keep test output short.
            var args = new[] {"--urls", BaseUrl, "--ApiKey", ApiKey, "--Logging:LogLevel:Default", "Warning"};
            // Runs the Server assembly's entry point on a background thread, so its blocking run
            // neither holds up the fixture nor keeps the test process alive. The assembly must be
            // loadable by the name "Server".
            new Thread(() => Assembly.Load("Server").EntryPoint.Invoke(null, new object[] {args})) {IsBackground = true}.Start();
            // Polls until a TCP connect succeeds, for at most 20000 ms. The result of SpinUntil is
            // ignored, so a server that never starts shows up as failures on the first requests.
            SpinWait.SpinUntil(() => {
                try {
                    new TcpClient("127.0.0.1", port).Dispose();
                    return true;
                } catch (SocketException) {
                    return false;
                }
            }, 20000);
        }
    }

    public class Sword: IProps {
        public int Damage { get; set; }
    }

    /// <summary>
    /// One StandIn serves every test in this class, and xUnit passes it to the constructor of each
    /// test instance.
    /// </summary>
    public class ClientTests: IClassFixture<StandIn> {
        private readonly string _baseUrl;
        private readonly Client _client;

        public ClientTests(StandIn standIn) {
            _baseUrl = standIn.BaseUrl;
            _client = new Client(StandIn.ApiKey, _baseUrl);
        }

        private async Task<string> NewTemplate() =>
            (await _client.TemplateCreate(new TemplateCreateRequest<Sword> {Name = "Sword", Props = new Sword {Damage = 3}})).TemplateId;

        private async Task<string> NewPlayer(string uniqueId = null) =>
            (await _client.PlayerCreate(new PlayerCreateRequest {UniqueId = uniqueId ?? Guid.NewGuid().ToString()})).PlayerId;

        /// <summary>
        /// Single throws unless exactly one listed template has the id, so a missing template also
        /// fails the test.
        /// </summary>
        private async Task<TemplateDTO<Sword>> Typed(string templateId) =>
            (await _client.TemplateGetListTyped<Sword>(new TemplateGetRequest())).Templates.Single(t => t.TemplateId == templateId);

        private async Task<string> Mint(string templateId, string playerId) =>
            (await _client.TokenMint(new TokenMintRequest<Sword> {TemplateId = templateId, PlayerId = playerId, Props = new Sword {Damage = 1}})).TokenId;

        /// <summary>
        /// Untyped props arrive as a JsonElement, so Damage is read by property name and cast to
        /// int.
        /// </summary>
        private static int Damage(object props) => ((JsonElement)props).GetProperty("Damage").GetInt32();

        private async Task<TokenDTO[]> Inventory(string playerId) =>
            (await _client.PlayerGetInventory(new PlayerGetInventoryRequest {PlayerId = playerId})).Tokens.ToArray();

        [Fact]
        public async Task TemplateCreateIsListedUntypedAndTyped() {
            var id = await NewTemplate();
            var template = (await _client.TemplateGetList(new TemplateGetRequest())).Templates.Single(t => t.TemplateId == id);
            Assert.Equal(("Sword", 3), (template.Name, Damage(template.Props)));
            var typed = await Typed(id);
            Assert.Equal(("Sword", 3), (typed.Name, typed.Props.Damage));
        }

        [Fact]
        public async Task TemplateMutateReplacesProps() {
            var id = await NewTemplate();
            Assert.Equal(id, (await _client.TemplateMutate(new TemplateMutateRequest {TemplateId = id, Props = new Sword {Damage = 9}})).TemplateId);
            Assert.Equal(9, (await Typed(id)).Props.Damage);
        }

        [Fact]
        public async Task PlayerCreateThenLookUpUniqueIdWithSpaceAndAmpersand() {
            // The space, ampersand and equals sign test that the unique id reaches the server
            // intact when the client sends it in the lookup.
            var uniqueId = $"a b&c={Guid.NewGuid()}";
            var playerId = await NewPlayer(uniqueId);
            Assert.NotEmpty(playerId);
            Assert.Equal(playerId, await _client.GetPlayerIdForUniqueId(uniqueId));
        }

        [Fact]
        public async Task PlayerIdIsCachedOnlyOnceFound() {
            var uniqueId = Guid.NewGuid().ToString();
            // Looking up before the player exists must give null. The later lookup must still
            // return the new id, so a miss must not be remembered.
            Assert.Null(await _client.GetPlayerIdForUniqueId(uniqueId));
            var playerId = await NewPlayer(uniqueId);
            Assert.Equal(playerId, await _client.GetPlayerIdForUniqueId(uniqueId));
            // Console output is captured around the third lookup. The DoesNotContain check shows
            // that no request was made only if the client writes the route to the console whenever
            // it sends one. The finally block restores Console.Out even when the assert throws.
            var log = new StringWriter();
            var console = Console.Out;
            Console.SetOut(log);
            try {
                Assert.Equal(playerId, await _client.GetPlayerIdForUniqueId(uniqueId));
            } finally {
                Console.SetOut(console);
            }
            Assert.DoesNotContain("player/get-id", log.ToString());
        }

        [Fact]
        public async Task TokenMintPutsTokenInInventory() {
            var templateId = await NewTemplate();
            var playerId = await NewPlayer();
            var tokenId = await Mint(templateId, playerId);
            // The player is new, so its inventory holds exactly the one token, with Damage 1 as
            // Mint sets.
            var token = Assert.Single(await Inventory(playerId));
            Assert.Equal((tokenId, templateId, 1), (token.TokenId, token.TemplateId, Damage(token.Props)));
        }

        [Fact]
        public async Task TokenMutateReplacesProps() {
            var playerId = await NewPlayer();
            var tokenId = await Mint(await NewTemplate(), playerId);
            await _client.TokenMutate(new TokenMutateRequest {TokenId = tokenId, Props = new Sword {Damage = 5}});
            Assert.Equal(5, Damage(Assert.Single(await Inventory(playerId)).Props));
        }

        [Fact]
        public async Task TokenBurnTakesTokenOutOfInventory() {
            var templateId = await NewTemplate();
            var playerId = await NewPlayer();
            var kept = await Mint(templateId, playerId);
            var burnt = await Mint(templateId, playerId);
            Assert.Equal(burnt, (await _client.TokenBurn(new TokenBurnRequest {TokenId = burnt})).TokenId);
            // Two tokens were minted, so after burning one, exactly the other remains.
            Assert.Equal(kept, Assert.Single(await Inventory(playerId)).TokenId);
        }

        [Fact]
        public async Task ErrorStatusesBecomeClientException() {
            var error = await Assert.ThrowsAsync<BeldezoClientException>(() => _client.TokenBurn(new TokenBurnRequest {TokenId = "none"}));
            Assert.Equal("Unknown token id 'none'", error.Message);
            var wrongKey = new Client("wrong-key", _baseUrl);
            error = await Assert.ThrowsAsync<BeldezoClientException>(() => wrongKey.TemplateGetList(new TemplateGetRequest()));
            Assert.StartsWith("Invalid api response code. StatusCode=Unauthorized", error.Message);
        }
    }
}
