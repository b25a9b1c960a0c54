/*
 * Bodies for the token calls. Mint ties a new token to a template and a player and takes typed
 * props. Mutate replaces props with an untyped object, and burn names only the token. Each
 * response carries just a TokenId.
 */
using Beldezo.Net.Client.Protocol.DTO;

namespace Beldezo.Net.Client.Protocol.RequestAndResponse.Token {
    public class TokenMintRequest<TProps> where TProps : IProps {
        public string TemplateId { get; set; }
        public string PlayerId { get; set; }
        public TProps Props { get; set; }
    }

    public class TokenMintResponse {
        public string TokenId { get; set; }
    }

    public class TokenMutateRequest {
        public string TokenId { get; set; }
        public object Props { get; set; }
    }

    public class TokenMutateResponse {
        public string TokenId { get; set; }
    }

    public class TokenBurnRequest {
        public string TokenId { get; set; }
    }

    public class TokenBurnResponse {
        public string TokenId { get; set; }
    }
}
