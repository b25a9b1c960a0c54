/*
 * Declares the calls a game back end makes: create and list templates, create players and find
 * them, and mint, change and burn tokens made from a template for a player. The generic calls send
 * the caller's typed props. TemplateGetListTyped reads props back as TProps, while TemplateGetList
 * leaves them as object. BeldezoClientException carries only a message.
 */
using System;
using System.Threading.Tasks;
using Beldezo.Net.Client.Protocol.DTO;
using Beldezo.Net.Client.Protocol.RequestAndResponse.Player;
using Beldezo.Net.Client.Protocol.RequestAndResponse.Template;
using Beldezo.Net.Client.Protocol.RequestAndResponse.Token;

namespace Beldezo.Net.Client {
    public interface IClient {
        Task<TokenMintResponse> TokenMint<TProps>(TokenMintRequest<TProps> request) where TProps : IProps;
        Task<TokenMutateResponse> TokenMutate(TokenMutateRequest request);
        Task<TokenBurnResponse> TokenBurn(TokenBurnRequest request);
        Task<TemplateCreateResponse> TemplateCreate<TProps>(TemplateCreateRequest<TProps> request) where TProps : IProps;
        Task<TemplateMutateResponse> TemplateMutate(TemplateMutateRequest request);
        Task<TemplateGetResponse> TemplateGetList(TemplateGetRequest request);
        Task<TemplateGetResponse<TProps>> TemplateGetListTyped<TProps>(TemplateGetRequest request) where TProps : IProps;
        Task<PlayerCreateResponse> PlayerCreate(PlayerCreateRequest request);
        Task<PlayerGetInventoryResponse> PlayerGetInventory(PlayerGetInventoryRequest request);
        /// <summary>
        /// Takes the bare unique id rather than a request object. The tests expect null when no
        /// player has that id.
        /// </summary>
        Task<string> GetPlayerIdForUniqueId(string uniqueId);
    }

    public class BeldezoClientException: Exception {
        public BeldezoClientException(string message) : base(message) {
        }
    }
}
